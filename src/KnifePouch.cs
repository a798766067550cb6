/*
 * Works as a holster that keeps ThrowingKnife instances in fixed slots, where heldKnives[i] sits
 * at knifeHolders[i]. Start fills every slot, and FixedUpdate refills at most one empty slot every
 * 5 seconds. GrabKnife parents a knife to the pouch, freezes it kinematic at the first free slot
 * and links it back through holsteredTo; LetGoOfKnife reverses those steps when a knife is taken.
 */
using UnityEngine;

public class KnifePouch : WeaponBase
{

    public Transform[] knifeHolders;
    public ThrowingKnife[] heldKnives;
    public PrefabHolder prefabHolder;

    float restockCooldown;


	protected override void Start ()
    {
        base.Start();
        // The slot array is sized before spawning so that GrabKnife finds every slot free.
        heldKnives = new ThrowingKnife[knifeHolders.Length];
        grabbable = GetComponent<Grabbable>();
        foreach (Transform holder in knifeHolders)
        {
            GameObject prefab = prefabHolder.GetPrefab(PlayerInventoryItem.ThrowingKnife);
            GameObject ob = Instantiate(prefab, holder.transform.position, holder.rotation);
            // GrabKnife places each new knife in the first free slot; because slots fill in order
            // here, that is this holder's slot.
            GrabKnife(ob.GetComponent<ThrowingKnife>());
        }
    }

    /// <summary>
    /// True when at least one slot holds a knife.
    /// </summary>
    public bool HasAmmo
    {
        get
        {
            for(int i = 0; i < heldKnives.Length; i++)
            {
                if(heldKnives[i] != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
	
	protected override void FixedUpdate ()
    {
        base.FixedUpdate();
        // The cooldown starts at 0, so the first step restocks immediately; after that it restocks
        // every 5 seconds.
        restockCooldown -= Time.deltaTime;
        if(restockCooldown < 0)
        {
            restockCooldown = 5f;
            bool havSpawned = false;
            for (int i = 0; i < heldKnives.Length; i++)
            {
                // havSpawned limits each restock to the first empty slot.
                if (heldKnives[i] == null && !havSpawned)
                {
                    havSpawned = true;
                    GameObject prefab = prefabHolder.GetPrefab(PlayerInventoryItem.ThrowingKnife);
                    GameObject ob = Instantiate(prefab, knifeHolders[i].transform.position, knifeHolders[i].rotation);
                    GrabKnife(ob.GetComponent<ThrowingKnife>());
                }
            }
        }
    }

    //  Always grab to the first available slot. Don't want to have to manage which specific slot a knife should go into
    public void GrabKnife(ThrowingKnife knife)
    {
        // When every slot is full, the knife is left as it was: not parented, not kinematic and
        // with no holsteredTo link.
        int holderIndex = -1;
        for(int i = 0; i < heldKnives.Length; i++)
        {
            if(heldKnives[i] == null)
            {
                holderIndex = i;
                break;
            }
        }

        if(holderIndex >= 0)
        {
            knife.IgnoreEnemyCollisions();

            Grabbable grabbable = knife.grabbable;
            // The knife is made kinematic before it is moved so that physics does not pull it away
            // from the slot.
            grabbable.grabRigidbody.isKinematic = true;
            grabbable.grabRigidbody.transform.position = knifeHolders[holderIndex].position;
            grabbable.grabRigidbody.transform.rotation = knifeHolders[holderIndex].rotation;

            // A holstered knife stays grabbable so it can be drawn straight from the pouch.
            grabbable.isCurrentlyGrabbale = true;
            knife.transform.parent = transform;
            heldKnives[holderIndex] = knife;

            knife.holsteredTo = this;
        }
    }

    public void LetGoOfKnife(ThrowingKnife knife)
    {
        int index = -1;
        for(int i = 0; i < heldKnives.Length; i++)
        {
            // Clears every slot that holds this knife.
            if(heldKnives[i] == knife)
            {
                index = i;
                heldKnives[i] = null;
            }
        }

        if(index == -1)
        {
            // The error is only logged; the knife is still released below.
            Debug.LogError("Knife pouch somehow trying to let go of knife its not currently holding");
        }

        knife.EnableEnemyCollision();

        Grabbable grabbable = knife.grabbable;
        // Physics is restored and the knife is unparented so that it moves freely once drawn.
        grabbable.grabRigidbody.isKinematic = false;
        knife.transform.parent = null;

        knife.holsteredTo = null;
    }
}
