/*
 * Keeps the chosen caestus for each hand in two static fields and lights the matching buttons on
 * the child slabs. Start collects the child slabs and syncs their buttons. Each slab reports a
 * press back through CaestusButtonPressed, which updates the choice and resyncs. Because the
 * choices are static, they outlive this panel, and the battle starters in CellController read them
 * when they build a match.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaestusSelectPanel : MonoBehaviour
{
	public static CaestusType leftCaestusType = CaestusType.None;

	public static CaestusType rightCaestusType;

	private List<CaestusSlab> slabs;

	public void Start()
	{
		slabs = new List<CaestusSlab>();
		CaestusSlab[] childSlabs = GetComponentsInChildren<CaestusSlab>();
		foreach (CaestusSlab caestusSlab in childSlabs)
		{
			slabs.Add(caestusSlab);
		}
		SetupButtons();
	}

	private void SetupButtons()
	{
		foreach (CaestusSlab slab in slabs)
		{
			if (slab.caestusType == leftCaestusType)
			{
				slab.leftButton.Lit = true;
			}
			else
			{
				slab.leftButton.Lit = false;
			}
			if (slab.caestusType == rightCaestusType)
			{
				slab.rightbutton.Lit = true;
			}
			else
			{
				slab.rightbutton.Lit = false;
			}
		}
	}

	private CaestusSlab GetSlabForCaestus(CaestusType type)
	{
		foreach (CaestusSlab slab in slabs)
		{
			if (slab.caestusType == type)
			{
				return slab;
			}
		}
		Debug.LogError("Could not find slab for caestus " + type);
		return null;
	}

	/// <summary>
	/// Pressing the caestus already chosen for that hand clears the hand to None; pressing any
	/// other caestus replaces the choice.
	/// </summary>
	public void CaestusButtonPressed(CaestusType caestus, bool left)
	{
		if (left)
		{
			if (caestus == leftCaestusType)
			{
				leftCaestusType = CaestusType.None;
			}
			else
			{
				leftCaestusType = caestus;
			}
		}
		else if (caestus == rightCaestusType)
		{
			rightCaestusType = CaestusType.None;
		}
		else
		{
			rightCaestusType = caestus;
		}
		SetupButtons();
	}
}
