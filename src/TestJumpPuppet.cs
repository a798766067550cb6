using UnityEngine;

public class TestJumpPuppet : MonoBehaviour
{
	public Rigidbody puppetBody;
	public float jumpForce = 100;

	void Start()
	{
	
	}

	// Update is called once per frame
	void Update()
	{
		// Space applies a single upward impulse of jumpForce to the puppet body.
		if (Input.GetKeyDown(KeyCode.Space))
		{
			puppetBody.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
		}
	}
}
