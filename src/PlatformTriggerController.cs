/*
 * When the ball enters a section's trigger, this waits one frame's deltaTime and then, unless the
 * ball's gameOver is set, asks the ball to break the parent section.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformTriggerController : MonoBehaviour
{
    [HideInInspector]
    public MainController mainController;

    [HideInInspector]
    public bool gameOver;
   
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Ball")
        {
            StartCoroutine(StartDestroy(other.gameObject));
        }
    }

    private IEnumerator StartDestroy(GameObject ball)
    {
        yield return new WaitForSeconds(Time.deltaTime);
        if (!ball.GetComponent<BallController>().gameOver)
        {
            Transform section = transform.parent;
            ball.GetComponent<BallController>().DestroyPlatforms(section);
            if (gameObject.tag == "TrapTrigger")
            {
                mainController.ShowProgress(false);
                // Trap sections also advance the progress bar and lower totalSectionBase, which
                // sets how high CreateContinueSection places the new start section.
                mainController.totalSectionBase--;
            }
        }
        
    }
}
