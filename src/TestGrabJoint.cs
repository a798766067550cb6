/*
 * Inspector toggles for testing a GrabHand: grab triggers one grab of rigidbodyToGrab and resets
 * itself, while letGo calls LetGo on every frame it stays set and grab is off.
 */
using UnityEngine;

public class TestGrabJoint : MonoBehaviour
{
	public Grabbable rigidbodyToGrab;
	public bool grab;
	public bool letGo;

	public GrabHand grabber;

	void Awake()
	{
		if (grabber == null)
		{
			grabber = GetComponent<GrabHand>();
		}
	}

	void Update()
	{
		if (grab)
		{
			grab = false;

			if (grabber.GrabbedObject != rigidbodyToGrab)
			{
				grabber.GrabObject(rigidbodyToGrab);
			}
		}
		else
		{
			if (letGo)
			{
				grabber.LetGo();
			}
		}
	}
}
