/*
 * Swaps one material slot on this object's renderer: the UI material once ShowUI has been called,
 * otherwise an Oculus or Vive variant chosen in Start.
 */
using UnityEngine;

public class CellMainScroll : MonoBehaviour
{
	public int materialIndex;

	public Material oculusMaterial;

	public Material viveMaterial;

	public Material UIRenderMaterial;

	private bool showUI;

	public void ShowUI()
	{
		showUI = true;
		SetMaterial(UIRenderMaterial);
	}

	private void Start()
	{
		// CellController's Awake can call ShowUI before this Start runs, so this check keeps the
		// UI material from being overwritten.
		if (showUI)
		{
			SetMaterial(UIRenderMaterial);
		}
		else if (InputReader.IsUsingOculus)
		{
			SetMaterial(oculusMaterial);
		}
		else
		{
			SetMaterial(viveMaterial);
		}
	}

	private void SetMaterial(Material newmat)
	{
		Material[] sharedMaterials = GetComponent<Renderer>().sharedMaterials;
		sharedMaterials[materialIndex] = newmat;
		GetComponent<Renderer>().sharedMaterials = sharedMaterials;
	}
}
