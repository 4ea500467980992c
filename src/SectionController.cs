/*
 * Spins a section about its Y axis by rotateAngle degrees each physics step; a zero angle leaves
 * it still.
 */
using UnityEngine;

public class SectionController : MonoBehaviour
{
    [Header("Rotation")]
    public float rotateAngle;

    void FixedUpdate()
    {
        if (rotateAngle != 0)
        {
            transform.Rotate(new Vector3(0, rotateAngle, 0));
        }
    }
}
