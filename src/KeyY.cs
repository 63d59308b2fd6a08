/*
 * Each key adds itself to the state machine's keysInMap when created and removes itself when
 * destroyed, shaking the key display; Show and Hide only toggle its renderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyY : MonoBehaviour
{
    [SerializeField] 
    private StateMachine statem;

    [SerializeField]
    private SpriteRenderer rend;

    public KeyUI keyUI;

    private void Awake()
    {
        statem.keysInMap.Add(this);
    }

    public void Show()
    {
        rend.enabled = true;
    }
    public void Hide()
    {
        rend.enabled = false;
    }

    private void OnDestroy()
    {
        statem.keysInMap.Remove(this);

        keyUI.TriggerShake();
    }

}
