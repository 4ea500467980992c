/*
 * Moves the camera down with its target, keeping it offset above the lowest y reached; when the
 * target rises, the camera stays where it is.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	[HideInInspector]
    public Transform target;
    public float offset;
	[HideInInspector]
	public float maxY;
    private float currentY;
    
    void Start()
    {
    	// Start reads target, so target must be assigned before this component starts.
    	maxY = target.position.y;
    }

    void Update()
    {
    	currentY = target.position.y;
    	if (currentY < maxY) {
	    	transform.position = new Vector3(transform.position.x, currentY + offset, transform.position.z);
	        maxY = currentY;
    	}
    }
}
