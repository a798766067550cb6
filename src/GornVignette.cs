/*
 * Image effect that sets the material's _intensity from intensity every frame, then renders the
 * source through that material.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class GornVignette : PostEffectsBase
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
