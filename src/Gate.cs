/*
 * Shows one of three gate sprites, switched by public calls such as the state machine's
 * TransitGate. It reports to the state machine when any collider enters the trigger and on every
 * step it stays, with no tag check.
 */
using UnityEngine;

public class Gate : MonoBehaviour
{
    [SerializeField] private StateMachine statemachine;
   
    
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Sprite unlockedSprite;
    [SerializeField] private Sprite lockedSprite;
    [SerializeField] private Sprite night;

    public void SwitchSpriteToUnlocked()
    {
        spriteRenderer.sprite = unlockedSprite;
    }

    public void SwitchSpriteToLocked()
    {
        spriteRenderer.sprite = lockedSprite;
    }

    public void SwitchSpriteToNightmare()
    {
        spriteRenderer.sprite = night;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        statemachine.OnPlayerEnteredGate();
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        statemachine.OnPlayerEnteredGate();
    }
}
