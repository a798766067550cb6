/*
 * Image effect that passes intensity to its material's _intensity property each frame and blits
 * the screen through it.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class GornColorTint : PostEffectsBase
{
		public Material mat;

		public float intensity;

		private void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
				mat.SetFloat("_intensity", intensity);
				Graphics.Blit(src, dest, mat);
		}

		public override bool CheckResources()
		{
				return true;
		}
}
