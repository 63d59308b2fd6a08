using UnityEngine;

public class KeySpawn : MonoBehaviour
{
    public Transform playerTransform;
    public Transform[] SpawnPoints;
    public GameObject KeyPrefab;
    public int keyAmount;
    float timer;
    [SerializeField]
    private float distanceFromKey;
    [SerializeField]
    private StateMachine stateMachine;

    [SerializeField]
    private KeyUI keyUI;

    // Start is called before the first frame update
    void Start()
    {
      
    }

    // Update is called once per frame
    void Update()
    {
        // A key spawns only while keyAmount is below 1; a pickup lowers it again (Collidable).
        if (keyAmount < 1)
        {
            timer += Time.deltaTime;
            if (timer > 5) //Key Respawn time
            {
                // Integer Range excludes the maximum, so any index of SpawnPoints can be picked.
                int randomInt = UnityEngine.Random.Range(0, SpawnPoints.Length);
                // A spawn point too close to the player is skipped. The timer is kept, so another
                // random point is tried next frame.
                if (Vector2.Distance(SpawnPoints[randomInt].position, playerTransform.position) < distanceFromKey)
                    return;

               //Spawn the key
                var key = Instantiate(KeyPrefab, SpawnPoints[randomInt].position, this.transform.rotation);
                
                key.GetComponent<KeyY>().keyUI = keyUI;
                stateMachine.CurrentKey = key;
                keyAmount = 1;
                timer = 0;
            }
        }
    }
}
