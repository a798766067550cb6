/*
 * Eases a hand rig's finger bones toward one of several reference poses. The public methods only
 * change poseToFollow; Update then lerps, every frame, the local rotation of each of the fifteen
 * finger joints (three per finger) toward the matching joint of that pose. Nothing moves while
 * poseToFollow is null.
 */
using UnityEngine;

public class HandPoseFollower : MonoBehaviour
{
	public HandPoseTracker myPose;
	public HandPoseTracker openPose;
	public HandPoseTracker closedPose;
	public HandPoseTracker grabPose;
	public HandPoseTracker readyToGrabPose;
	public HandPoseTracker pointPose;
	public HandPoseTracker zapPose;

	private Animator anim;
	public HandPoseTracker poseToFollow;

	public void Open()
	{
		poseToFollow = openPose;
	}
	public void Zap()
	{
		poseToFollow = zapPose;
	}
	public void Close()
	{
		poseToFollow = closedPose;
	}
	public void Grab()
	{
		poseToFollow = grabPose;
	}
	public void GrabAnticipate()
	{
		poseToFollow = readyToGrabPose;
	}
	public void Point()
	{
		poseToFollow = pointPose;
	}
	void Update()
	{
		if(poseToFollow != null)
		{
			BoneFollow(myPose.index1, poseToFollow.index1);
			BoneFollow(myPose.index2, poseToFollow.index2);
			BoneFollow(myPose.index3, poseToFollow.index3);
			BoneFollow(myPose.middle1, poseToFollow.middle1);
			BoneFollow(myPose.middle2, poseToFollow.middle2);
			BoneFollow(myPose.middle3, poseToFollow.middle3);
			BoneFollow(myPose.ring1, poseToFollow.ring1);
			BoneFollow(myPose.ring2, poseToFollow.ring2);
			BoneFollow(myPose.ring3, poseToFollow.ring3);
			BoneFollow(myPose.thumb1, poseToFollow.thumb1);
			BoneFollow(myPose.thumb2, poseToFollow.thumb2);
			BoneFollow(myPose.thumb3, poseToFollow.thumb3);
			BoneFollow(myPose.pinky1, poseToFollow.pinky1);
			BoneFollow(myPose.pinky2, poseToFollow.pinky2);
			BoneFollow(myPose.pinky3, poseToFollow.pinky3);
		}
	}

	private void BoneFollow(Transform myTranform, Transform otherTransform) {
		// Quaternion.Lerp clamps t to 1, so with the default followSpeed of 1080 at 60 fps (t =
		// 18) the bones snap to the pose, and only speeds below about 60 give visible easing.
		myTranform.localRotation = Quaternion.Lerp(myTranform.localRotation, otherTransform.localRotation, Time.deltaTime * poseToFollow.followSpeed);
	}
}
