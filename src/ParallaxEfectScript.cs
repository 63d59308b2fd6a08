/*
 * Moves a background sprite by a fraction parallaxEffect of the camera's x, and shifts its anchor
 * by one sprite width when the camera outruns it, so the background tiles endlessly.
 */
using UnityEngine;

public class ParallaxEfectScript : MonoBehaviour
{
    //variables
    private float length;
    private float startPos;
    public GameObject cam;
    public float parallaxEffect;
    
    void Start()
    {
        startPos = transform.position.x;
        length = GetComponent<SpriteRenderer>().bounds.size.x;
    }

    void FixedUpdate()
    {
        // Example: effect 0.5, width 20, anchor 0: the camera at 42 gives a distance of 21, above
        // 20, so the anchor moves to 20.
        float distance = cam.transform.position.x * (1 - parallaxEffect);
        float movement = cam.transform.position.x * parallaxEffect;

        transform.position = new Vector3(startPos + movement, transform.position.y, transform.position.z);

        if (distance > startPos + length)
        {
            startPos = startPos + length;
        }
        else if (distance < startPos - length)
        {
            startPos = startPos - length;
        }

    }
}
