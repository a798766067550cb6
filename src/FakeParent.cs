/*
 * Copies the target's world position and rotation every frame, following it without being parented
 * to it.
 */
using UnityEngine;

public class FakeParent : MonoBehaviour
{
    public Transform fakeParentTo;

    void Start()
    {
    }

    void Update()
    {
        transform.position = fakeParentTo.position;
        transform.rotation = fakeParentTo.rotation;
    }
}
