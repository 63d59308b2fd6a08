/*
 * Shows or hides a panel image together with a list of texts. StateMachine uses two instances of
 * it, one for the intro screen and one for the controls screen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IntroScreenUI : MonoBehaviour
{
    [SerializeField] private List<TMP_Text> texts;
    [SerializeField] private Image panelImage;

    /// <summary>
    /// The panel is toggled only inside the loop, so with an empty text list the panel is left as
    /// it was.
    /// </summary>
    public void Show()
    {
        for (int i = 0; i < texts.Count; i++)
        {
            panelImage.enabled = true;
            texts[i].enabled = true;
        }

    }

    public void Hide()
    {
        for (int i = 0; i < texts.Count; i++)
        {
            texts[i].enabled = false;
            panelImage.enabled = false;

        }
    }
}
