/*
 * Holds an integer health, starting at maxHealth, and copies it to the meter each physics step;
 * Increase and Decrease shift it by 10 with no clamp of their own.
 */
using UnityEngine;

public class MeterButtons : MonoBehaviour
{
    public MeterScript healthMeter;

    public int maxHealth = 80;
    public int currentHealth;

    // Start is called before the first frame update
    void Start()
    {
        currentHealth = maxHealth;
        healthMeter.SetMaxHealth(maxHealth);
    }

    private void FixedUpdate()
    {
        healthMeter.SetHealth(currentHealth);
    }

    public void Increase()
    {
        currentHealth += 10;
    }

    public void Decrease()
    {
        currentHealth -= 10;
    }
}
