/*
 * Represents one breakable piece of a shield, with its own health. Damage subtracts the hit's
 * magnitude times GameController.ForceToDamageMultiplier and detaches the piece once health falls
 * below zero. A piece also detaches by itself when every chunk in parentChunks has detached.
 * Detaching unparents it, adds a Rigidbody, pushes it off and moves it to the OnlyColliderFloor
 * layer.
 */
using UnityEngine;

public class DamageableShieldChunk : MonoBehaviour {

	public float health;
	public bool detached;
	public DamageableShieldChunk[] parentChunks;
	bool haveEnabledColliders;
	public Collider col;
	public string breakSound = "ShieldChunkBreak";

	float colEnableDelay = 0.35f;

	void Awake()
	{
		col = GetComponentInChildren<Collider>();
	}

	void FixedUpdate()
	{
		// A chunk with no parents never detaches by itself; when it has several, all of them must
		// be detached.
		if(!detached && parentChunks.Length > 0)
		{
			bool haveDetachedParent = true;
			for(int i = 0; i < parentChunks.Length; i++)
			{
				if(!parentChunks[i].detached)
				{
					haveDetachedParent = false;
				}
			}

			if(haveDetachedParent)
			{
				// Zero force and no collision send Detach down its random-impulse branch, which
				// yields no push, so the piece simply falls.
				Detach(Vector3.zero, null);
			}
		}
	}

    internal bool Damage(Collision col, Vector3 velocity, Vector3 damage)
    {
        health -= damage.magnitude * GameController.ForceToDamageMultiplier;
        // Strictly below zero, so health that lands exactly on 0 holds. It returns true for any
        // hit that leaves health negative, including hits after the chunk has detached.
        if(health < 0)
        {
            Detach(velocity, col);
            return true;
        }
        return false;
	}

	public void Detach(Vector3 force, Collision collision, bool playSound = true)
	{
		// The detached flag makes detaching happen once; later calls do nothing.
		if (!detached)
		{
            if (playSound)
            {
                LansaTor.SoundController.PlaySoundEffect(breakSound, 0.5f, transform.position);
            }
            transform.parent = null;
			detached = true;
			// The Rigidbody is added after unparenting so the 0.75-mass piece simulates on its
			// own.
			Rigidbody rb = gameObject.AddComponent<Rigidbody>();


			rb.mass = 0.75f;

			rb.isKinematic = false;

			if (collision != null)
			{
				// The push direction blends the contact normal, the reverse of the hit velocity
				// and world up in equal parts. Its strength is the velocity's magnitude capped at
				// 50: a 30 m/s hit pushes with 30 and an 80 m/s hit with 50, applied as an impulse
				// at the contact point.
				Vector3 collisionNormal = collision.contacts[0].normal;
				Vector3 normalizedhitDirection = (
					(collisionNormal * 0.33f) -
					(force.normalized * 0.33f) +
					(Vector3.up * 0.33f)
					).normalized;
				float overrideStrength = Mathf.Clamp(force.magnitude, 0, 50f);
				GetComponent<Rigidbody>().AddForceAtPosition(normalizedhitDirection * overrideStrength, collision.contacts[0].point, ForceMode.Impulse);
			}
			else
			{
				GetComponent<Rigidbody>().AddForce(force * Random.value, ForceMode.Impulse);
			}
			gameObject.AddComponent<DespawnTracker>();
			// Broken pieces move to the OnlyColliderFloor layer and get a DespawnTracker.
			gameObject.layer = LayerMask.NameToLayer("OnlyColliderFloor");
		}
	}
}
