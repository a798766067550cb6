/*
 * Sets the HitGong animator trigger; OnGongHit rings the shared Gong.
 */
using UnityEngine;
using LansaTor;
public class GongImp : MonoBehaviour {
	public Animator animator;

	public void HitGong () {
		animator.SetTrigger ("HitGong");
	}

	public void OnGongHit () {
		//ring the big gong
		Gong.Ring ();
	}
}
