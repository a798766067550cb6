using UnityEngine;

public class SlowlyRotate : MonoBehaviour
{
    public float speed;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void FixedUpdate()
    {
        // Spins about the local Y axis at speed degrees per second, using the physics timestep.
        transform.Rotate(new Vector3(0, Time.deltaTime * speed, 0));
    }
}
