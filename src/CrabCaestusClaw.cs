/*
 * Keeps a list of the rigidbodies touching one jaw, which CrabCaestus intersects with the other
 * jaw's list when choosing what to grip. Contact with otherClaw is not listed; it plays a click
 * whose volume follows impact speed instead. Bodies are added on collision enter, removed on exit,
 * and entries for destroyed bodies are pruned each physics step.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrabCaestusClaw : MonoBehaviour
{
    public ConfigurableJoint joint;
    /// <summary>
    /// The Contains check keeps each body in the list at most once.
    /// </summary>
    public List<Rigidbody> collidingRigidbodies;
    public Rigidbody otherClaw;

    void Awake()
    {
        joint = GetComponent<ConfigurableJoint>();
    }

    void Start()
    {
        Collider[] cols = GetComponentsInChildren<Collider>();
        foreach (Collider col in cols)
        {
            // Every collider under this jaw is registered with GameController to ignore the
            // player's colliders.
            GameController.IgnorePlayerCollisions(col);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        if(col.rigidbody == otherClaw)
        {
            // Volume is 1.5% of the impact speed, clamped to 0.05..0.3: a 10 m/s click plays at
            // 0.15, and anything above 20 m/s plays at 0.3.
            float vol = Mathf.Clamp(col.relativeVelocity.magnitude * 0.015f, 0.05f, 0.3f);
            LansaTor.SoundController.PlaySoundEffect("CrabClawClick", vol, transform.position);
        }
        else if(col.rigidbody != null)
        {
            if (!collidingRigidbodies.Contains(col.rigidbody))
            {
                collidingRigidbodies.Add(col.rigidbody);
            }
        }
    }

    void OnCollisionExit(Collision col)
    {
        if (col.rigidbody != null)
        {
            if (collidingRigidbodies.Contains(col.rigidbody))
            {
                collidingRigidbodies.Remove(col.rigidbody);
            }
        }
    }

    void FixedUpdate()
    {
        if(collidingRigidbodies.Count > 0)
        {
            // Walks backwards so that RemoveAt does not shift entries not yet visited; it removes
            // entries whose body has been destroyed, which Unity's null comparison reports as
            // null.
            for (int i = collidingRigidbodies.Count - 1; i >= 0; i--)
            {
                if (collidingRigidbodies[i] == null)
                {
                    collidingRigidbodies.RemoveAt(i);
                }
            }
        }
    }
}
