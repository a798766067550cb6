/*
 * Stuns the Enemy found among its parents for 1 second whenever BeingGrabbedByTool_OnDestroy is
 * invoked.
 */
using UnityEngine;

public class StunOwnerWhenGripped : MonoBehaviour
{
	Enemy owner;

	void Start()
	{
		owner = GetComponentInParent<Enemy>();
	}

	void BeingGrabbedByTool_OnDestroy(object grabber)
	{
		if (owner != null)
		{
			owner.Stun(1);
		}
	}
}
