using UnityEngine;

/// <summary>
/// The player's hand model: each pose is a state of its Animator with the pose's name.
/// </summary>
public class HandAnimator : MonoBehaviour
{
	public enum HandPose { Zap, Peace, Vygie, ThumbsUp, Open, GrabAnticipate, Point, Grab, Fist }

	public HandPose currentPose = HandPose.Open;

	Animator animator;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	/// <summary>
	/// The hands call this every frame, so the Animator is only told when the pose changes.
	/// </summary>
	public void SetPose(HandPose pose)
	{
		if (pose != currentPose)
		{
			currentPose = pose;
			PlayCurrentPose();
		}
	}

	// An Animator restarts from its default state when its object is switched back on (the fist
	// hides the hand model while a caestus is worn), so the pose is played again.
	void OnEnable()
	{
		PlayCurrentPose();
	}

	void PlayCurrentPose()
	{
		if (animator != null)
			animator.Play(currentPose.ToString());
	}
}
