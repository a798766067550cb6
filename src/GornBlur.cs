using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class GornBlur : PostEffectsBase {


	// Begin Property
	public Material mat;
	public float intensity = 0;
	// End Property


	private void OnRenderImage (RenderTexture src, RenderTexture dest) {
		// Each rendered frame is drawn through mat into dest, with the intensity set first.
		mat.SetFloat("_intensity", intensity);
		Graphics.Blit(src, dest, mat);
	}

	public override bool CheckResources () {
		return true;
	}
}
