/*
 * Poses a grapple head's model. Open turns every claw to 45 degrees about Y, Close returns them to
 * identity, and ReturnToBase restores the local position captured in Start with identity rotation.
 */
using UnityEngine;

public class GrappleHeadVisual : MonoBehaviour
{
    public Transform[] claws;
    Vector3 basePos;

    void Start()
    {
        basePos = transform.localPosition;
    }

    public void Open()
    {
        foreach (Transform claw in claws)
        {
            claw.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
        }
    }

    public void ReturnToBase()
    {
        transform.localPosition = basePos;
        transform.localRotation = Quaternion.identity;
    }

    public void Close()
    {
        foreach (Transform claw in claws)
        {
            claw.transform.localRotation = Quaternion.identity;
        }
    }
}
