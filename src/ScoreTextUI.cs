/*
 * Wraps the score label. StateMachine writes mm:ss into it, empties it through ResetTimer, and
 * disables or re-enables it.
 */
using TMPro;
using UnityEngine;

public class ScoreTextUI : MonoBehaviour
{
    [SerializeField] private TMP_Text text;

    public void SetText(string _text)
    {
        text.text = _text;
    }

    public void ResetTimer()
    {
        text.text = "";
    }

    public void DisableText()
    {
        text.enabled = false;
    }

    public void EnsureTextIsEnabled()
    {
        if (!text.enabled)
        {
            text.enabled = true;
        }
    }
}
