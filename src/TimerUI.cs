/*
 * Displays the phase timer. StateMachine sets the slider from the elapsed fraction each dream
 * frame, switches all images on or off together, and sets the animator's shaking flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerUI : MonoBehaviour
{
    [SerializeField] private Slider slider;

    [SerializeField] private Image[] images;

    [SerializeField] private Animator animator;

    public void SetIsShaking(bool isShaking)
    {
        animator.SetBool("shaking", isShaking);
    }
    public void SetFillPercentage(float percentage)
    {
        slider.value = percentage;
    }
    public void ResetFill()
    {
        slider.value = 0;
    }

    public void SetImageEnabled(bool enabled)
    {
        foreach (var i in images)
        {
            i.enabled = enabled;
        }
            
    }
}
