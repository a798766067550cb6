using UnityEngine;
using LansaTor;

/// <summary>
/// Destroys the object once its timer runs out, but only if nothing is still using it.
/// </summary>
public class DespawnTracker : MonoBehaviour
{

	public float despawnDelay = 60;
	
	// Update is called once per frame
	void Update ()
	{
		// The timer never runs in the editor, so objects there never despawn.
		if(!Application.isEditor)
		{
			despawnDelay -= Time.deltaTime;
		}
		// Each check below pushes the timer back to 30 seconds: a recent grab, a body within 20
		// units of the player, or a limb whose owner is still alive.
		if(despawnDelay<0)
		{
			//check to see if it shouldn't be deleted
			foreach(var grab in GetComponentsInChildren<Grabbable>())
			{
				if(grab.IsGrabbed || (Time.time-grab.lastGrabbedTime)<30)
				{
					despawnDelay = 30;//more than 10 time buffer because it may have just been dropped 
				}
			}
			if(despawnDelay<0)
			{
				foreach(var rb in GetComponentsInChildren<Rigidbody>())
				{
					var playerHead = GameController.PlayerHead;
					if(Vector3.Distance(playerHead.position,rb.position)<20)
					{
						despawnDelay = 30;
					}
				}
			}
			if(despawnDelay<0)
			{
				foreach(var limb in GetComponentsInChildren<SeverableLimb>())
				{
					if(limb.owner!=null && !limb.owner.dead)
					{
						despawnDelay = 30;
					}
				}
			}

			if (despawnDelay < 0)
			{
				DespawnNow();
			}
		}
	}

	public void DespawnNow()
	{
		BloodController.CreateWeaponDisappearPuff(gameObject, 0f);
		Destroy(gameObject);
	}
}
