/*
 * Turns a virtual camera object on while the player's solid collider is inside this trigger and
 * off when it leaves; player trigger colliders are ignored.
 */
using UnityEngine;

public class CameraSwitcher : MonoBehaviour
{
    public GameObject vcam;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player") && !other.isTrigger)
        {
            vcam.SetActive(true);
            Debug.Log("Player has been detected by: " + other.name);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player") && !other.isTrigger)
        {
            vcam.SetActive(false);
        }
    }
}
