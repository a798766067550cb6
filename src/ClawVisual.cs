/*
 * Animates claw blend shape 0 toward 0 when extended and toward 100 when not, moving 500 weight
 * per second, so a full change takes 0.2 seconds.
 */
using UnityEngine;

public class ClawVisual : MonoBehaviour
{
	private void Start()
	{
		this.rend = base.GetComponent<SkinnedMeshRenderer>();
	}

	private void Update()
	{
		float weight = this.rend.GetBlendShapeWeight(0);
		if (this.extended)
		{
			weight = Mathf.MoveTowards(weight, 0f, 500f * Time.deltaTime);
		}
		else
		{
			weight = Mathf.MoveTowards(weight, 100f, 500f * Time.deltaTime);
		}
		this.rend.SetBlendShapeWeight(0, weight);
	}

	public bool IsFullyExtended()
	{
		// Counts as fully extended once the weight is below 5.
		return this.rend.GetBlendShapeWeight(0) < 5f;
	}

	public bool extended;

	private SkinnedMeshRenderer rend;
}
