/*
 * Builds the level tower under this transform: a finish section at the bottom, totalSectionsBase
 * base or trap sections stacked sectionsStep apart, a start section on top and the ball above it,
 * with all cylinders sharing one random color. It then hands the ball to MainController and
 * CameraController. CreateContinueSection later adds a start section and lifts the ball and camera
 * for a continue.
 */
using UnityEngine;

public class SpinnerController : MonoBehaviour
{
    public Camera mainCamera;
    public int sectionsStep = 2;
    [Space(1f)]
    [Header("Spawn")]
    public GameObject ballPrefab;
    public GameObject sectionStart;
    public GameObject sectionFinish;
    public GameObject[] baseSections;
    public GameObject[] trapSections;
    public Color[] cylindersColors;
    [HideInInspector]
    public GameObject ball;
    public bool pause;

    /// <summary>
    /// Picked once in CreateLevel and reused by CreateContinueSection, so CreateLevel must run
    /// first.
    /// </summary>
    private Color cylinderColor;

    public void CreateLevel(int totalSectionsBase, int level)
    {
        cylinderColor = cylindersColors[Random.Range(0, cylindersColors.Length)];       
        GameObject first = Instantiate(
            sectionFinish, 
            new Vector3(0,0,0), 
            Quaternion.identity, 
            transform
         );
        first.transform.Find("Cylinder").gameObject.GetComponent<MeshRenderer>().material.color = cylinderColor;
        // With totalSectionsBase 13 and sectionsStep 2, sections sit at y 2 to 26, the start
        // section at 28 and the ball at 28.5.
        for (int i = 1; i <= totalSectionsBase; i++)
        {
            // From level 3, every seventh slot becomes a trap except the topmost: with 14
            // sections, slot 7 becomes a trap but slot 14 does not.
            if (level >= 3 && i % 7 == 0 && i != totalSectionsBase)
            {
                GameObject trapGO = Instantiate(
                    trapSections[Random.Range(0, trapSections.Length)],
                    new Vector3(0, i * sectionsStep, 0),
                    Quaternion.identity,
                    transform
                );
                // Traps spin one degree per physics step, left or right with equal odds.
                trapGO.GetComponent<SectionController>().rotateAngle = (Random.Range(0,10) < 5)?-1:1;
                trapGO.transform.Find("Cylinder").gameObject.GetComponent<MeshRenderer>().material.color = cylinderColor;
                // Only trap sections get a MainController reference, which their trigger uses to
                // report progress.
                trapGO.transform.Find("PlatformTrigger").gameObject.GetComponent<PlatformTriggerController>().mainController = mainCamera.GetComponent<MainController>();
            }
            else
            {
                // Base sections stay still and are turned i × 60 degrees, so neighbours are
                // offset; slot 3 turns 180.
                GameObject baseGO = Instantiate(
                    baseSections[Random.Range(0, baseSections.Length)],
                    new Vector3(0, i * sectionsStep, 0),
                    Quaternion.Euler(0, i * 60, 0),
                    transform
                );
                baseGO.GetComponent<SectionController>().rotateAngle = 0;
                baseGO.transform.Find("Cylinder").gameObject.GetComponent<MeshRenderer>().material.color = cylinderColor;
            }            
        }
        GameObject last = Instantiate(
            sectionStart,
            new Vector3(0, totalSectionsBase * sectionsStep + sectionsStep, 0), 
            Quaternion.identity, 
            transform
        );
        last.transform.Find("Cylinder").gameObject.GetComponent<MeshRenderer>().material.color = cylinderColor;
        ball = Instantiate(
            ballPrefab, 
            new Vector3(0, totalSectionsBase * sectionsStep + sectionsStep + 0.5f, -1f), 
            Quaternion.identity
        );
        ball.GetComponent<BallController>().jumpSound = mainCamera.GetComponent<MainController>().jumpSound;
        mainCamera.GetComponent<CameraController>().target = ball.transform;
        mainCamera.GetComponent<CameraController>().enabled = true;
        mainCamera.GetComponent<MainController>().ball = ball;
    }
    
    public void CreateContinueSection(int curentTotalSectionBase)
    {
        GameObject last = Instantiate(
            sectionStart,
            new Vector3(0, curentTotalSectionBase * sectionsStep + sectionsStep, 0),
            Quaternion.identity,
            transform
        );
        last.transform.Find("Cylinder").gameObject.GetComponent<MeshRenderer>().material.color = cylinderColor;
        // The ball is lifted one step plus 0.5 and marked airborne, and maxY is reset so
        // CameraController follows from the new height, not from its old lowest point.
        ball.GetComponent<BallController>().onGround = false;
        ball.transform.position = ball.transform.position + new Vector3(0, sectionsStep + 0.5f, 0);
        mainCamera.transform.position = mainCamera.transform.position + new Vector3(0, sectionsStep, 0);
        mainCamera.GetComponent<CameraController>().maxY = ball.transform.position.y;
    }
}
