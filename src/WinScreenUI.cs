/*
 * Extends the end-game window with your-time and best-time texts. Show and Hide also toggle both
 * texts, and StateMachine fills them through the two setters before calling Show.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WinScreenUI : EndGameWindowUI
{
    [SerializeField] TMP_Text yourScoreText;
    [SerializeField] TMP_Text bestScoreText;


    public override void Show()
    {
        base.Show();
        yourScoreText.enabled = true;
        bestScoreText.enabled = true;
    }

    /// <summary>
    /// The extra texts are hidden before the base window, the reverse of the order Show uses.
    /// </summary>
    public override void Hide()
    {
        bestScoreText.enabled = false;
        yourScoreText.enabled = false;
        base.Hide();
    }
    public void SetYourScoreText(string newText)
    {
        yourScoreText.text = newText;
    }
    public void SetBestScoreText(string newText)
    {
        bestScoreText.text = newText;
    }
}
