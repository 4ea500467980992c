/*
 * Floating text: each physics step moves it along MoveDirection at Speed, lowers the TextMesh
 * alpha by 0.001 × opacitySpeed, and schedules its removal destroyTime seconds later.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlyingTextController : MonoBehaviour
{
    [Header("Fly")]
    public float Speed;
    public Vector3 MoveDirection;
    private bool destroyed;
    public float destroyTime = 1;

    [Header("Opacity")]
    public int opacitySpeed = 1;
    
    void FixedUpdate()
    {
        transform.Translate(MoveDirection * Time.deltaTime * Speed);
        Color color = gameObject.GetComponent<TextMesh>().color;
        color.a -= 0.001f * opacitySpeed;
        gameObject.GetComponent<TextMesh>().color = color;
        if (!destroyed)
        {
            Destroy(gameObject, destroyTime);
        }        
    }
}
