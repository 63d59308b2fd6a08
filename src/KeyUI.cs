/*
 * Drives the collected-key counter: its text can be shown, hidden or replaced, and TriggerShake
 * does nothing when no animator is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KeyUI : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private TMP_Text text;

    public void ShowText()
    {
        text.enabled = true;
    }

    public void HideText()
    {
        text.enabled = false;
    }

    public void SetText(string txt)
    {
        text.text = txt;
    }

    public void TriggerShake()
    {
        if (anim)
        {
            anim.SetTrigger("shake");
        }
    }


}
