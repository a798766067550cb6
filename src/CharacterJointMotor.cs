/*
 * While applyTorque is set, each physics step adds torqueAxis times torqueStr to the rigidbody as
 * torque in its local space.
 */
using UnityEngine;

public class CharacterJointMotor : MonoBehaviour
{
	CharacterJoint joint;

	public bool applyTorque = false;
	public float torqueStr;
	public Vector3 torqueAxis;

	void Start()
	{
		joint = GetComponent<CharacterJoint>();
	}

	void FixedUpdate()
	{
		if (applyTorque)
		{
			GetComponent<Rigidbody>().AddRelativeTorque(torqueAxis * torqueStr );
		}
	}
}
