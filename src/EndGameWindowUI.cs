/*
 * Shared window shown when a run ends. Show and Hide switch the panel image, the accompanying text
 * and both buttons on or off together. They are virtual so a subclass can toggle extra elements
 * alongside them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EndGameWindowUI : MonoBehaviour
{
    [SerializeField] private Button restartButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private TMP_Text sprievodnyText;
    [SerializeField] private Image panelImage;

    public virtual void Show()
    {
        panelImage.enabled = true;
        restartButton.gameObject.SetActive(true);
        quitButton.gameObject.SetActive(true);
        sprievodnyText.enabled = true;
    }

    public virtual void Hide()
    {
        sprievodnyText.enabled = false;
        restartButton.gameObject.SetActive(false);
        quitButton.gameObject.SetActive(false);
        panelImage.enabled = false;
    }

    


    public void OnQuitButtonClicked()
    {
        // Application.Quit has no effect while running inside the Unity Editor.
        Application.Quit();
    }
    public void OnRestartButtonClicked()
    {
        // Reloads the active scene by its build index, so every object starts again from its scene
        // state.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
