/*
 * Drives a bouncing ball that scores by landing on platforms of its own color. Each collision
 * flags a landing, and the next Update turns that flag into one upward impulse. A same-colored
 * platform queues its section for destruction and awards points. Any other platform tag ends the
 * game, and a "Finish" tag completes the level. The ball takes a random color each time it leaves
 * a surface, unless the game is over.
 */
using System.Collections;
using UnityEngine;

public class BallController : MonoBehaviour {

    [Header("Jump")]
    public float impuls;
    /// <summary>
    /// Set by every collision and cleared by Update, so each contact produces exactly one jump.
    /// </summary>
    [HideInInspector] public bool onGround;

    [Space(1)]
    [Header("Colors for ball")]
    public Color[] colors;
    MeshRenderer meshRenderer;

    [Header("Sound")]
    public AudioClip jumpSound;

    [HideInInspector] public MainController mainController;

    Rigidbody rb;
    GameObject flyingText;

    [HideInInspector] public bool gameOver;

    AudioSource aS;
    int level = 1;
    /// <summary>
    /// Grows by one per consecutive matching hit and is reset by "Neutral" platforms.
    /// </summary>
    int scoreMultiplier = 1;

    void Start() {
        mainController = GameObject.Find("MainCamera").GetComponent<MainController>();
        flyingText = mainController.flyingText;
        rb = GetComponent<Rigidbody>();
        meshRenderer = GetComponent<MeshRenderer>();
        aS = gameObject.GetComponent<AudioSource>();
        level = mainController.level;
    }

    void Update() {
        if (onGround) {
            onGround = false;
            Jump();
        }
    }

    void Jump() {
        aS.clip = jumpSound;
        aS.Play();
        rb.AddForce(transform.up * impuls, ForceMode.Impulse);
    }

    void OnCollisionEnter(Collision collision) {
        onGround = true;
        GameObject target = collision.gameObject;
        string targetTag = target.tag;

        // Colors are compared at impact, before OnCollisionExit recolors the ball.
        if ((targetTag != "Neutral") && (targetTag != "Finish") && gameObject.GetComponent<MeshRenderer>().material.color == target.GetComponent<MeshRenderer>().material.color) {
            StartCoroutine(StartDestroy(target));
        }
        else if (targetTag == "Neutral") {
            scoreMultiplier = 1;
            gameOver = false;
        }
        else if (targetTag == "Finish") {
            aS.mute = true;
            mainController.ShowProgress(true);
            // Paints the finish platform with the ball's current color.
            target.GetComponent<MeshRenderer>().material.color = gameObject.GetComponent<MeshRenderer>().material.color;
            mainController.LevelFinished();
        }
        else {
            gameOver = true;
            mainController.GameOver();
        }

    }

    public void DestroyPlatforms(Transform section) {
        int childCount = section.childCount;
        for (int x = 0; x < childCount; x++) {
            Transform child = section.GetChild(x);
            if (child.name.Contains("Platform") & child.name!="PlatformTrigger") {
                child.gameObject.GetComponent<Rigidbody>().useGravity = true;
                child.gameObject.GetComponent<Rigidbody>().isKinematic = false;
                // The impulse pushes outward from the world origin in XZ; a child at x=1, z=-2
                // gets (10, 0, -20).
                child.gameObject.GetComponent<Rigidbody>().AddForce(new Vector3(child.position.x * 10, 0, child.position.z * 10), ForceMode.Impulse);
                Destroy(child.gameObject, 1);
            }
            else Destroy(child.gameObject);
        }
        Destroy(section.gameObject, 3);
    }

    private void OnCollisionExit(Collision collision) {
        if (!gameOver) meshRenderer.material.color = colors[(Random.Range(0, colors.Length))];

    }

    IEnumerator StartDestroy(GameObject platform) {
        yield return new WaitForSeconds(Time.deltaTime);
        // Checked after the delay because a collision in the meantime may have ended the game.
        if (!gameOver) {
            mainController.PlayDestroySound();
            // At level 2, three matching hits in a row score +2, +4 and +6.
            mainController.score += (level * scoreMultiplier);
            mainController.ShowScore();
            GameObject flyingTextGO = Instantiate(flyingText, platform.transform.position, Quaternion.identity);
            flyingTextGO.GetComponent<TextMesh>().text = "+" + (level * scoreMultiplier).ToString();
            scoreMultiplier++;
            mainController.totalSectionBase--;
            Transform section = platform.transform.parent;
            DestroyPlatforms(section);
            mainController.ShowProgress(false);
        }
    }
}
