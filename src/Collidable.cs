/*
 * Handles the player's contacts. In dream mode, touching a key destroys it, adds one to the state
 * machine's key count and lets the spawner make another. Staying in contact with an enemy or an
 * enemy head knocks the body away and costs one key, then blocks further knockback for 0.1 seconds
 * through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Collidable : MonoBehaviour
{

    bool canGetKnockedBack = true; 
    public KeySpawn KeySpawner;
    public int CurrentKeyAmount;

    [SerializeField]
    private StateMachine stateMachine;
    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
       
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Keys touched outside dream mode stay in place.
        if (other.gameObject.CompareTag("Key") && stateMachine.IsDreamMode)
        {
            Destroy(other.gameObject);
            stateMachine.CollectedKeys += 1;
            // Lowering keyAmount below 1 lets KeySpawn start its respawn timer.
            KeySpawner.keyAmount -= 1;
        }
        
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        float force =  550;
  
        // This runs every physics step while touching, so the canGetKnockedBack flag is what
        // limits hits to one per 0.1 seconds.
        if (other.gameObject.CompareTag("Enemy") && canGetKnockedBack)
        {
            Vector2 direction = other.transform.position - transform.position;
            direction = -direction.normalized;

            // Example: an enemy straight to the right gives direction (-1, 0), bumpDir (-4, 0.5)
            // and a force of (-2200, 275).
            Vector2 bumpDir = new Vector2(direction.x * 4, 0.5f);

            GetComponent<Rigidbody2D>().AddForceAtPosition((force * bumpDir), ((Vector2)transform.position + bumpDir / 4));

            HandleKey();

        }
        
         if (other.gameObject.CompareTag("EnemyHead") && canGetKnockedBack)
         {
            Vector2 direction = other.transform.position - transform.position;
            direction = -direction.normalized;

            // Head contacts always push 0.25 to the right, plus half the vertical direction away
            // from the head.
            Vector2 bumpDir = new Vector2(0.25f, direction.y/2);

            GetComponent<Rigidbody2D>().AddForce(bumpDir * force);


            HandleKey();
         }


    }

    private void HandleKey()
    {
        // Each hit costs one of the keys the state machine counts, with no floor; below zero the
        // state machine takes it as the loss.
        CurrentKeyAmount = stateMachine.CollectedKeys;
        CurrentKeyAmount -= 1;
        stateMachine.CollectedKeys = CurrentKeyAmount;
        canGetKnockedBack = false;
        StartCoroutine(Wait());
    }

    IEnumerator Wait()
    {
        yield return new WaitForSeconds(0.1f);
        canGetKnockedBack = true;
    }
}
