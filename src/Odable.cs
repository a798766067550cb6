using UnityEngine;

/// <summary>
/// Holds only references that are set in the inspector.
/// </summary>
public class Odable : MonoBehaviour {

    public Transform followTransform;
    public float followSpeed = 0.0f;

    public MeshRenderer meshRenderer;

    // Update is called once per frame
    void Update() {

    }
}
