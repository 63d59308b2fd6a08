/*
 * Drives a Rigidbody2D enemy toward the player along A* paths from a Seeker. Start registers the
 * enemy with the state machine and schedules UpdatePath every pathUpdateSeconds. A new path is
 * requested only when following is on, the player is within activateDistance and the previous
 * search is done. OnPathComplete swaps in a successful path and restarts at its first waypoint.
 * FixedUpdate pushes the body toward the current waypoint, hops when that waypoint lies steeply
 * above and the body is grounded, and flips the sprite to match horizontal velocity.
 */
using Pathfinding;
using System;
using UnityEngine;

public class EnemyPathfindingAIScript : MonoBehaviour
{
    //What to chase?
    [Header("Pathfinding")]
    public Transform playerTransform;


    //Ai's speed per secound
    [Header("Physics")]
    public float speed = 200f;
    public float nextWaypointDistance = 3f;
    public float jumpNodeHeightRequirement = 0.8f;
    public float jumpModifier = 0.3f;
    public float jumpChechOffset = 0.1f;

    public float activateDistance = 50f;
    public float pathUpdateSeconds = 0.5f;

    //enable switches
    [Header("Custom Behavior")]
    public bool followEnable = true;
    public bool jumpEnabled = true;
    public bool directionLookEnable = true;

    //pathfinding stuff

    [Header("___________________")]
    private Path path;
    private int currentWayPoint = 0;

    private Seeker seeker;

    [SerializeField]
    private Rigidbody2D playerRigidbody2D;
    private Rigidbody2D rb2d;

    private Collider2D coll;

    [SerializeField]
    private StateMachine stateMachine;

    void Start()
    {
        seeker = GetComponent<Seeker>();
        rb2d = GetComponent<Rigidbody2D>();
        coll = GetComponent<Collider2D>();
        stateMachine.PathfindingEnemy = gameObject;


        InvokeRepeating("UpdatePath", 0f, pathUpdateSeconds);
    }

    private void FixedUpdate()
    {
        if (TargetInDistance() && followEnable)
        {
            PathFollow();
        }
    }

    void UpdatePath()
    {
        // Checking IsDone means a request is never issued while a search is still pending.
        if (followEnable && TargetInDistance() && seeker.IsDone() )
            seeker.StartPath(rb2d.position, playerTransform.position, OnPathComplete);
    }

    private void PathFollow()
    {
        if (path == null)
        {
            return;
        }

        //reached the end of path
        if (currentWayPoint >= path.vectorPath.Count)
        {
            return;

        }


    // The ground test casts the collider's box jumpChechOffset (0.1) downward and checks only the
    // PlayableGround layer.
    RaycastHit2D isGrounded = Physics2D.BoxCast(coll.bounds.center, coll.bounds.size, 0f, Vector2.down, jumpChechOffset, 1 << LayerMask.NameToLayer("PlayableGround"));

    //Direction calculation
    Vector2 direction = ((Vector2)path.vectorPath[currentWayPoint] - rb2d.position).normalized;
    // Example: speed 200 with a 0.02 s physics step gives a push of magnitude 4 per step.
    Vector2 force = direction * speed * Time.deltaTime;

        if(jumpEnabled && isGrounded)
        {
            // direction is normalized, so 0.8 means the waypoint lies mostly above, about 53
            // degrees or more from horizontal.
            if(direction.y > jumpNodeHeightRequirement)
                rb2d.AddForce(Vector2.up * speed * jumpModifier);
        }
          

        //movement

        rb2d.AddForce(force);

        //Nest waypoint
        float distance = Vector2.Distance(rb2d.position, path.vectorPath[currentWayPoint]);
        // Waypoints within 3 units count as reached; once the index passes the last one, the early
        // return above stops movement until a new path arrives.
        if(distance < nextWaypointDistance)
        {
            currentWayPoint++;
        }

        //Direction Graphics Handling
        if (directionLookEnable)
        {
            // The 0.05 dead zone keeps the current facing while the body is nearly still; moving
            // right makes the x scale negative.
            if(rb2d.velocity.x > 0.05f)
            {
                transform.localScale = new Vector3(-1f * Math.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);

            }
            else if(rb2d.velocity.x < -0.05f)
            {
                transform.localScale = new Vector3 (Math.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            }
        }
    }
    private bool TargetInDistance()
    {
        return Vector2.Distance(transform.position, playerTransform.transform.position) < activateDistance;
    }

    private void OnPathComplete(Path p)
    {
        if (!p.error)
        {
            path = p;
            currentWayPoint = 0;
        }
    }
}
