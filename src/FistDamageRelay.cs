/*
 * Adds parry and disarm handling to a fist's damage. Hits over 10 damage from a weapon wielded by
 * the player count as a parry if the fist attacked recently. If the fist's AI does not respond to
 * input, such a hit also makes the hand drop what it holds.
 */
using UnityEngine;

public class FistDamageRelay : DamageRelay
{
	public FisticuffFist fist;
	
	protected override void Start()
	{
		base.Start();
		
		if(fist == null)
			fist = GetComponent<FisticuffFist>();
	}
	
	protected override void DamageInternal(float damage, GameObject sender)
	{
		base.DamageInternal(damage, sender);
		
		// Only hits over 10 damage can parry or disarm. blockedWithWeapon holds only when the
		// sender's DamagerRigidbody has a weaponBase wielded by the player.
		if(damage > 10f)
		{
			bool blockedWithWeapon = sender.GetComponent<DamagerRigidbody>() != null && sender.GetComponent<DamagerRigidbody>().weaponBase != null && sender.GetComponent<DamagerRigidbody>().weaponBase.wieldedByPlayer;
			
			if(blockedWithWeapon && fist.RecentlyAttacked)
			{
				GameController.NotifyStyleAction(StyleAction.Parry, transform.position);
				fist.owner.NotifyParried();
			}
			
			if(fist != null && fist.owner.AI.respondToInput == false)
			{
				if(blockedWithWeapon && fist.GetComponent<GrabHand>().GrabbedObject != null)
					GameController.NotifyStyleAction(StyleAction.Disarm, transform.position);
				fist.GetComponent<GrabHand>().LetGo();
			}
		}
	}
}
