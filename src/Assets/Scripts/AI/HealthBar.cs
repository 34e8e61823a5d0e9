/*
 * Each frame sets the bar image's fill amount to healthDisplay, 1 being full.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    public float healthDisplay = 1;
    public Image bar;

    private void Update()
    {
        bar.fillAmount = healthDisplay;
    }
}
