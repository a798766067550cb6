/*
 * Drives one badger leg's two ConfigurableJoints through a looping gait taken from a
 * BadgerLegAnim. It holds a fixed pose instead while overRideCounter is set. Activate and
 * Deactivate stiffen or slacken both springs.
 */
using UnityEngine;

public class BadgerLegWalker : MonoBehaviour
{
    public float phase;
    public BadgerLegAnim anim;
    public Rigidbody upperLeg;
    public Rigidbody lowerLeg;
    private ConfigurableJoint upperLegJoint;
    private ConfigurableJoint lowerLegJoint;
    public float speed;
    float counter;

    public bool overRideCounter;
    public float overrideValue;

    public float positionSpringActivated;
    public float positionSpringDeactivated;

    public void Activate()
    {
        // The upper joint's drive is copied with only the spring changed, then applied to both
        // joints. Activate also releases any held pose.
        JointDrive drive = upperLegJoint.slerpDrive;
        drive.positionSpring = positionSpringActivated;
        upperLegJoint.slerpDrive = drive;
        lowerLegJoint.slerpDrive = drive;

        overRideCounter = false;
    }

    public void Deactivate()
    {
        JointDrive drive = upperLegJoint.slerpDrive;
        drive.positionSpring = positionSpringDeactivated;
        upperLegJoint.slerpDrive = drive;
        lowerLegJoint.slerpDrive = drive;
    }

    void Start()
    {
        upperLegJoint = upperLeg.GetComponent<ConfigurableJoint>();
        lowerLegJoint = lowerLeg.GetComponent<ConfigurableJoint>();
    }

    void Update()
    {
        counter += Time.deltaTime * speed;
        if (counter >= 1f)
            counter -= 1;

        // phase shifts each leg within the shared cycle. For example, counter 0.8 with phase 0.5
        // gives t 0.3.
        float t = (counter + phase) % 1f;
        if (overRideCounter)
            t = overrideValue;

        upperLegJoint.targetRotation = Quaternion.Slerp(anim.upperLegRotation0, anim.upperLegRotation1, anim.upperLegRotationM.Evaluate(t));
        lowerLegJoint.targetRotation = Quaternion.Slerp(anim.lowerLegRotation0, anim.lowerLegRotation1, anim.lowerLegRotationM.Evaluate(t));
    }
}
