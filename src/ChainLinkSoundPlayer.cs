/*
 * Plays a chain sound each time the object has moved more than soundDistance since the last sound.
 */
using UnityEngine;

public class ChainLinkSoundPlayer : MonoBehaviour
{
	private void Start()
	{
	}

	private void FixedUpdate()
	{
		// A zero lastPos is taken to mean no earlier position, so the first step is skipped, as is
		// any step that starts at the origin.
		if (this.lastPos != Vector3.zero)
		{
			this.travelledDistance += Vector3.Distance(base.transform.position, this.lastPos);
			if (this.travelledDistance > this.soundDistance)
			{
				// With soundDistance 0.5 and a movement of 0.2 per step, the sound plays on the
				// third step, at 0.6. The extra 0.1 is dropped on reset.
				this.travelledDistance = 0f;
				LansaTor.SoundController.PlaySoundEffect("ChainTingle", 0.1f, base.transform.position, 210);
			}
		}
		this.lastPos = base.transform.position;
	}

	public float soundDistance;

	private float travelledDistance;

	private Vector3 lastPos;
}
