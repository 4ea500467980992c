/*
 * Turns the spinner while the pointer is held: each frame it compares the viewport x with the
 * previous frame's value and rotates by a fixed speed in degrees, opposite to the drag, ignoring
 * input while pause is set.
 */
using UnityEngine;

public class TouchController : MonoBehaviour
{
    public Transform spinner;
    public float speed;
    [HideInInspector]
    public bool pause;
    private Camera cam;
    private Vector2 startPos;

    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void Update()
    {
        if (!pause)
        {
            if (Input.GetMouseButtonDown(0))
            {
                startPos = cam.ScreenToViewportPoint(Input.mousePosition);
            }
            if (Input.GetMouseButton(0))
            {
                if (cam.ScreenToViewportPoint(Input.mousePosition).x > startPos.x)
                {
                    spinner.Rotate(new Vector3(0, -1 * speed, 0));
                }
                if (cam.ScreenToViewportPoint(Input.mousePosition).x < startPos.x)
                {
                    spinner.Rotate(new Vector3(0, 1 * speed, 0));
                }
                // Resetting the reference each frame makes the direction follow the latest
                // movement, not the press point.
                startPos = cam.ScreenToViewportPoint(Input.mousePosition);
            }
        }
    }
}
