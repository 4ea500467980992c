/*
 * Spawns bubbles endlessly at random intervals: Spawn waits a random delay, CreateBublle places
 * one prefab copy with a random offset, size, color and fall speed, and Repeat starts the next
 * Spawn, so one wait is pending at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BublleGenerator : MonoBehaviour
{
	public GameObject dotPrefab;
	public Color[] colors;
    public int opacity;

    public float minSize;
	public float maxSize;
	public float minDropSpeed;
	public float maxDropSpeed;

	public float minDelay;
	public float maxDelay;
	public float minXpos;
	public float maxXpos;

    private void Start()
    {
    	StartCoroutine(Spawn());
    }

    private void Repeat()
    {
    	StartCoroutine(Spawn());
    }

    private void CreateBublle()
    {
    	float x = Random.Range(minXpos, maxXpos);
    	// Pushes x out of the band from -0.2 to 0.2: 0.1 becomes 0.3, -0.1 becomes -0.3, and 0
    	// becomes -0.2.
    	if (x < 0.2f & x > -0.2f) {
    		x = (x <= 0) ? x - 0.2f : x + 0.2f;
    	}
    	
    	// The integer overload of Random.Range makes the vertical offset a whole number from -5 to
    	// 1.
    	GameObject dot = Instantiate(dotPrefab, new Vector3(transform.position.x + x, transform.position.y + Random.Range(-5, 2), 5), Quaternion.identity);
    	float size = Random.Range(minSize, maxSize);
        dot.transform.localScale = new Vector3(size, size, size);
        Color color = colors[Random.Range(0, colors.Length)];
        color.a = opacity;
        dot.GetComponent<MeshRenderer>().material.color = color;
        dot.GetComponent<BublleController>().speed = Random.Range(minDropSpeed, maxDropSpeed);
    }

    private IEnumerator Spawn()
    {
        yield return new WaitForSeconds(
        	Random.Range (minDelay, maxDelay));
        CreateBublle();
        Repeat();
    }
}
