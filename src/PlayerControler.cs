/*
 * Player controller built on Collidable, so it also takes key pickups and enemy knockback. Update
 * reads horizontal input, draws the ground rays and handles the Space jump, since key presses are
 * caught per frame. FixedUpdate then sets horizontal velocity, flips the sprite and casts two
 * downward rays from the left and right check points to refresh isGrounded and the jump count.
 */
using UnityEngine;

public class PlayerControler : Collidable
{
    //Public Variables
    public float MoveSpeed;
    public float JumpFroce;
    public Transform CheckPointLeft;
    public Transform CheckPointRight;
    public float RayLength;
    private int jumpsAmount = 1;
    private int jumpsLeft;
    public LayerMask GroundLayer;
    RaycastHit2D leftCheckHit;
    RaycastHit2D rightCheckHit;

    [SerializeField]
    private bool isGrounded;
    private float moveInput;
    private Rigidbody2D rb;
    private float scaleX;
    
    [SerializeField]
    private Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        //componenty
        rb = GetComponent<Rigidbody2D>();
        // The starting x scale is kept so that flipping mirrors from it rather than from the
        // current, possibly flipped, scale.
        scaleX = transform.localScale.x;

    }

    // Update is called once per frame
    void Update()
    {
        if (rb && animator)
        {
            animator.SetFloat("VelocityX", rb.velocity.x);
        }
        

        
        SeeRays(leftCheckHit, rightCheckHit);

        moveInput = Input.GetAxisRaw("Horizontal");

        Jump();
	}

    private void FixedUpdate()
    {
        Move();
        CheckIfGrounded();
    }

    private void Move()
    {
        Flip();

        // Horizontal velocity is replaced outright each step while vertical velocity is kept, so
        // jumps and falls carry on unaffected.
        rb.velocity = new Vector2(moveInput * MoveSpeed, rb.velocity.y);
    }

    private void Flip()
    {
        if (moveInput > 0)
        {
            transform.localScale = new Vector3(scaleX, transform.localScale.y, transform.localScale.z);

        }

        // Zero input leaves facing as it was.
        if (moveInput < 0)
        {
            transform.localScale = new Vector3(-1*scaleX, transform.localScale.y, transform.localScale.z);
        }
    }

    private void Jump()
    {
        // A jump needs both the grounded flag and a jump left; since jumpsLeft refills only when
        // grounded, a jumpsAmount of 1 gives one jump per landing.
        if (Input.GetKeyDown(KeyCode.Space) && jumpsLeft > 0 && isGrounded)
        {
            rb.velocity = new Vector2(rb.velocity.x, JumpFroce);

            Debug.Log("Jumps left: " + jumpsLeft);
            if (animator && rb)
            {
                Debug.Log("skocil jsem");
                animator.SetTrigger("jump");
            }

            jumpsLeft--;
        }
    }

    void CheckIfGrounded()
    {
        //This will check if player is on ground using Raycast
        leftCheckHit = Physics2D.Raycast(CheckPointLeft.position, Vector2.down, RayLength, GroundLayer);
        rightCheckHit = Physics2D.Raycast(CheckPointRight.position, Vector2.down, RayLength, GroundLayer);

        // Either ray touching GroundLayer counts, so standing with one edge over a drop still
        // counts as grounded.
        if (leftCheckHit || rightCheckHit)
        {
            isGrounded = true;
            ResetJump();
        }
        else
        {
            isGrounded = false;
        }
    }

    //This will reset the jumping, making him able to jump again
    private void ResetJump()
    {
        if (isGrounded)
        {
            jumpsLeft = jumpsAmount;
        }
        
            
    }

    //This will just visualize the Raycasts using color for better understanding of what is going on
    void SeeRays(RaycastHit2D leftCheckHit, RaycastHit2D rightCheckHit)
    {
        Color lineColorL = leftCheckHit ? Color.green : Color.red;
        Color lineColorR = rightCheckHit ? Color.green : Color.red;

        Debug.DrawRay(CheckPointLeft.position, Vector2.down * RayLength, lineColorL);
        Debug.DrawRay(CheckPointRight.position, Vector2.down * RayLength, lineColorR);

    }
}
