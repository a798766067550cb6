/*
 * Holds per-weapon arrays of character action clips plus a set of individually named clips
 * assigned in the inspector. GetClipForBinding looks through the bindings list in order for the
 * first entry that matches the weapon and has a clip at the requested index. If none qualifies, it
 * falls back to the default binding's array at the same index.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ActionClipBinding {
	public WeaponType weaponType;
	public CharacterActionClip[] clips;
}

public class ActionClipHolder : MonoBehaviour {
	
	public List<ActionClipBinding> bindings;
	public ActionClipBinding defaultBinding;

	public CharacterActionClip GetClipForBinding(WeaponType weapon, int index) {
		foreach (ActionClipBinding binding in bindings) {
			if (binding.weaponType == weapon) {
				// A matching binding whose array is too short is skipped rather than ending the
				// search. A later binding for the same weapon can still supply the clip; for
				// example, index 2 against a first match of length 2 moves on.
				if (index < binding.clips.Length) {
					return binding.clips[index];
				}
			}
		}
		// Reached when no binding both matches the weapon and holds the index. The index is not
		// range-checked here, so an index beyond the default array throws
		// IndexOutOfRangeException.
		return defaultBinding.clips[index];
	}
	
	public CharacterActionClip rightArmOverhead;
	public CharacterActionClip rightArmSide;
	public CharacterActionClip rightArmBackhand;
	public CharacterActionClip rightArmSweepClip;
	public CharacterActionClip rightArmOverhead2;
	public CharacterActionClip rightArmStabQuick;
	public CharacterActionClip leftArmStabQuick;
	public CharacterActionClip hammerOverhead;
	public CharacterActionClip hammerSideSwipe;
	public CharacterActionClip twoHandedStab;
	public CharacterActionClip twoHandedOverheadLeap;
	public CharacterActionClip twoHandedSpin;
	public CharacterActionClip twoHandedFlailSwipe;
	public CharacterActionClip fireBowClip;
	public CharacterActionClip throwKnifeClip;
	
	public CharacterActionClip rightArmPunch;
	public CharacterActionClip leftArmPunch;
	
	public TakeStepClip takeStepClip;
	public TakeBalanceStepClip balanceStepClip;
	public CrawlClip crawlClip;
	public RollOverClip rollOverClip;
	public GetUpClip getUpClip;
	public IdleAction idleClip;
	public SaluteClip saluteClip;
	
	public CharacterActionClip leftHandQuickAttack;
	public CharacterActionClip rightHandQuickAttack;
	public CharacterActionClip playerControlledClip;
	
	public CharacterActionClip dodgeClip;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
