/*
 * Drains the Image fill by 0.001 × speed per physics step and hides the parent when it reaches
 * zero; at speed 1 that takes 1000 steps from full.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContinueScale : MonoBehaviour
{
    public int speed = 1;

    void FixedUpdate()
    {
        float fillAmount = gameObject.GetComponent<Image>().fillAmount;
        fillAmount -= 0.001f * speed;
        if (fillAmount <= 0) {
            transform.parent.gameObject.SetActive(false);
        }
        gameObject.GetComponent<Image>().fillAmount = fillAmount;
    }
}
