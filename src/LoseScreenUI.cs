/*
 * End-game window for a loss, using the EndGameWindowUI behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoseScreenUI : EndGameWindowUI
{
}
