/*
 * Holds references to a hand's fifteen finger bones and a follow speed, serving both as a live rig
 * and as a target pose.
 */
using UnityEngine;

public class HandPoseTracker : MonoBehaviour 
{
	public Transform index1;
	public Transform index2;
	public Transform index3;
	public Transform middle1;
	public Transform middle2;
	public Transform middle3;
	public Transform ring1;
	public Transform ring2;
	public Transform ring3;
	public Transform pinky1;
	public Transform pinky2;
	public Transform pinky3;
	public Transform thumb1;
	public Transform thumb2;
	public Transform thumb3;

	public float followSpeed = 1080;
}
