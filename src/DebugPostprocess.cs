/*
 * Makes a screen-sized RGB565 texture and renders each frame into it through the sketch material.
 */
using UnityEngine;

public class DebugPostprocess : MonoBehaviour {

	public RenderTexture OutputTexture;
	public Material SketchMaterial;

	void Start ()
	{
		OutputTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.RGB565);
	}
	void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		Graphics.Blit(src, OutputTexture, SketchMaterial);
	}
}
