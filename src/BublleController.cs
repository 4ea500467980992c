/*
 * Moves a bubble straight down at speed units per second and destroys it once it falls below y =
 * -13.
 */
using UnityEngine;

public class BublleController : MonoBehaviour
{
	public float speed;

    void Start()
    {
    }

    void Update()
    {
    	Vector3 dropMove = new Vector3(0, -1f, 0);
    	transform.Translate(dropMove * Time.deltaTime * speed);

        if (transform.position.y < -13)
        {
        	Destroy (gameObject);
        }
    }
}
