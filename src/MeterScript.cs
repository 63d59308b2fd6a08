/*
 * Drives a slider health bar and tints its fill from a gradient by the filled fraction; with a
 * maximum of 80, health 40 picks the gradient's midpoint colour.
 */
using UnityEngine.UI;
using UnityEngine;

public class MeterScript : MonoBehaviour
{

    public Slider slider;
    public Gradient gradient;
    public Image fill;

    public void SetMaxHealth(float health)
    {
            slider.maxValue = health;
            slider.value = health;

            fill.color = gradient.Evaluate(1f);
    }

    public void SetHealth(float health)
    {
        slider.value = health;

        fill.color = gradient.Evaluate(slider.normalizedValue);
    }
}
