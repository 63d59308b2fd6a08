/*
 * Swaps one renderer between a dream sprite and a nightmare sprite on request; it keeps no record
 * of the current mode.
 */
using UnityEngine;

public class SwitchableSprite : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Sprite dreamSprite;
    [SerializeField] private Sprite nightmareSprite;
    public void SwitchSpriteToDream()
    {
        spriteRenderer.sprite = dreamSprite;
    }

    public void SwitchSpriteToNightmare()
    {
        spriteRenderer.sprite = nightmareSprite;
    }
}
