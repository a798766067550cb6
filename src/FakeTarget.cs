/*
 * Reports a targetable object for AI that is never a player and never dead, has both arms, and has
 * no renderer. Its body and both arm positions are all this object's transform position.
 */
using UnityEngine;

public class FakeTarget : MonoBehaviour, AITargetable {
    public bool IsPlayer() {
        return false;
    }

    public bool HasRightArm() {
        return true;
    }

    public bool HasLeftArm() {
        return true;
    }

    public Renderer Renderer {
        get {
            // Callers reading Renderer get null here and must handle that.
            return null;
        }
    }

    public Vector3 position { 
        get {
            return transform.position;
        }
    }

    public Vector3 leftArmPos {
        get {
            return transform.position;
        }
    }

    public Vector3 rightArmPos {
        get {
            return transform.position;
        }
    }

    public bool IsDead {
        get {
            return false;
        }
    }
}
