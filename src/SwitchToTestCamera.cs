/*
 * On Start, activates testCamera and moves this object away from playerHead by their horizontal
 * offset.
 */
using UnityEngine;

public class SwitchToTestCamera : MonoBehaviour
{
    public GameObject normalCamera;
    public GameObject testCamera;
    public Transform playerHead;

    void Start()
    {
        testCamera.SetActive(true);

        Vector3 toPlayer = playerHead.position - transform.position;
        toPlayer.y = 0f;
        // Object at the origin with the head at (2,1.7,3) moves to (-2,0,-3).
        transform.position = transform.position - toPlayer; 
    }
}
