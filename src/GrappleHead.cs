/*
 * Acts as the projectile head fired by a Grapple. When it strikes a body that has a Rigidbody
 * while isSticky is set, it stops, moves to the OnlyColliderFloor layer and reports the body and
 * the collision to firedBy; contact with geometry that has no Rigidbody is ignored. LetGo
 * unparents it and sets the same layer.
 */
using UnityEngine;

public class GrappleHead : MonoBehaviour
{
    public Grapple firedBy;
    bool hit;
    public bool isSticky;

    void Awake()
    {
        
    }

    public void LetGo()
    {
        transform.parent = null;
        gameObject.layer = LayerMask.NameToLayer("OnlyColliderFloor");
    }

    void OnCollisionEnter(Collision col)
    {
        if (col.rigidbody != null && isSticky)
        {
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            gameObject.layer = LayerMask.NameToLayer("OnlyColliderFloor");
            firedBy.GrappleHeadHit(col.rigidbody, col);
        }
    }
}
