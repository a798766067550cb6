/*
 * Leg gait asset: for each joint, two rotations plus a curve that maps cycle time 0–1 to their
 * blend.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WalkAnim", menuName = "Badger Anims/List", order = 1)]
public class BadgerLegAnim : ScriptableObject
{
    public AnimationCurve upperLegRotationM;
    public Quaternion upperLegRotation0;
    public Quaternion upperLegRotation1;

    public AnimationCurve lowerLegRotationM;
    public Quaternion lowerLegRotation0;
    public Quaternion lowerLegRotation1;
}
