/*
 * Paints colored circles into a per-character blend texture that the renderer's material reads as
 * "_BlendTex", and limits how often floor damage is shown. Setup must run before anything else. It
 * either keeps an assigned texture or makes a private copy of a shared blank texture of the same
 * size, and it fetches the material instance. The draw methods only change pixels on the CPU and
 * set a dirty flag; LateUpdate then uploads them once per frame with Apply. OnDestroy releases the
 * material, and releases the blend texture only when Setup created it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterDamageDisplay : MonoBehaviour
{
	public Texture2D blendTex;
	public Texture2D pinyataBloodTex;

	bool isDirty;
	public int blendTexWidth;
	public int blendTexHeight;

	public float UVToWorldScale;
	public bool alphaIn;

	float lastFloorDamageDisplayTime = 0.0f;
	float lastFloorDamageDisplayAmount = 0.0f;

	Material material;
	bool ownsBlendTex;

	/// <summary>
	/// Blank start textures are shared across instances and keyed by width and height.
	/// </summary>
	static Dictionary<string, Texture2D> blankTexDict = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Returns true when more than 2 seconds have passed since the last recorded display, or when
	/// the new damage is larger than the last recorded amount. For example, after 5 damage is
	/// recorded at time 10, damage 3 at time 11 gives false and damage 6 gives true. Only
	/// UpdateLastFloorDamage changes the recorded time and amount.
	/// </summary>
	public bool ShouldDisplayFloorDamage(float damage)
	{
		if (Time.time - lastFloorDamageDisplayTime > 2.0f)
		{
			return true;
		}
		if (lastFloorDamageDisplayAmount < damage)
		{
			return true;
		}
		return false;
	}

	public void UpdateLastFloorDamage(float damage)
	{
		lastFloorDamageDisplayTime = Time.time;
		lastFloorDamageDisplayAmount = damage;
	}

	public void Setup()
	{
		if (blendTex == null)
		{
			Texture2D baseTex;
			// A key such as "256x256" gives each texture size its own shared blank.
			string blankTexKey = blendTexWidth + "x" + blendTexHeight;
			if (!blankTexDict.ContainsKey(blankTexKey))
			{
				baseTex = new Texture2D(blendTexWidth, blendTexHeight, TextureFormat.ARGB32, false);
				Color32[] colors = new Color32[blendTexWidth * blendTexHeight];
				// Every blank pixel starts as black with alpha 128, roughly half.
				Color32 clearColor = new Color32(0, 0, 0, 128);
				for (int f = 0; f < (blendTexWidth * blendTexHeight); f++)
				{
					colors[f] = clearColor;
				}
				baseTex.SetPixels32(colors);
				baseTex.Apply();

				blankTexDict.Add(blankTexKey, baseTex);
			}
			else
			{
				baseTex = blankTexDict[blankTexKey];
			}

			// Each instance paints into its own texture, so its circles never reach the shared
			// blank; ownsBlendTex marks the texture for destruction in OnDestroy.
			blendTex = new Texture2D(blendTexWidth, blendTexHeight, TextureFormat.ARGB32, false);
			blendTex.filterMode = FilterMode.Bilinear;
			ownsBlendTex = true;
			// The copy works because both textures were created with the same width, height and
			// ARGB32 format.
			Graphics.CopyTexture(baseTex, blendTex);
		}

		// Renderer.material returns a per-renderer instance, which is why OnDestroy destroys it.
		material = GetComponent<Renderer>().material;
		material.SetTexture("_BlendTex", blendTex);

		if (BloodController.IsPinataMode)
		{
			material.SetTexture("_BloodTex", pinyataBloodTex);
		}
	}

	/// <summary>
	/// Fills a circle of radius pixels around uv scaled to pixel coordinates. The loop walks a 2r
	/// by 2r square row by row. For radius 3, i runs 0 to 35 and gives dx = i%6 - 3 and dy = i/6 -
	/// 3, each from -3 to 2, so the square stops one pixel short on the positive side. Additive
	/// mode adds to the existing color and other modes overwrite it. A radius of 0 gives a loop
	/// bound of 0, so nothing is drawn and the modulo by zero is never reached.
	/// </summary>
	public void DrawCircle(Vector2 uv, int radius, float r, float g, float b, float a, bool additive)
	{
		int usx = (int)(uv.x * blendTexWidth);
		int usy = (int)(uv.y * blendTexHeight);
		int area = radius * radius;
		int largeArea = area << 2;
		int largeRadius = radius << 1;

		for (int i = 0; i < largeArea; i++)
		{
			int dx = (i % largeRadius) - radius;
			int dy = (i / largeRadius) - radius;

			if ((dx * dx) + (dy * dy) <= area)
			{
				if (additive)
				{
					Color blendColor = blendTex.GetPixel(usx + dx, usy + dy);
					blendColor.r += r;
					blendColor.g += g;
					blendColor.b += b;
					blendColor.a += a;
					blendTex.SetPixel(usx + dx, usy + dy, blendColor);
				}
				else
				{
					blendTex.SetPixel(usx + dx, usy + dy, new Color(r, g, b, a));
				}
			}
		}

		isDirty = true;
	}

	/// <summary>
	/// Does the same, but the radius is a fraction of the texture width. For example, 0.05 on a
	/// 256-wide texture gives 12.8, which truncates to 12 pixels. A radius under one pixel
	/// truncates to 0 and draws nothing.
	/// </summary>
	public void DrawCircleUVSpace(Vector2 uv, float radiusUV, float r, float g, float b, float a, bool additive)
	{
		int usx = (int) (uv.x * blendTexWidth);
		int usy = (int) (uv.y * blendTexHeight);
		int uvRadius = (int) (radiusUV * blendTexWidth);
		int area = uvRadius * uvRadius;
		int largeArea = area << 2;
		int largeRadius = uvRadius << 1;

		for (int i = 0; i < largeArea; i++)
		{
			int dx = (i % largeRadius) - uvRadius;
			int dy = (i / largeRadius) - uvRadius;

			if ((dx * dx) + (dy * dy) <= area)
			{
				if (additive)
				{
					Color blendColor = blendTex.GetPixel(usx + dx, usy + dy);
					blendColor.r += r;
					blendColor.g += g;
					blendColor.b += b;
					blendColor.a += a;
					blendTex.SetPixel(usx + dx, usy + dy, blendColor);
				}
				else
				{
					blendTex.SetPixel(usx + dx, usy + dy, new Color(r, g, b, a));
				}
			}
		}

		isDirty = true;
	}

	public void LateUpdate()
	{
		// Uploads all circles drawn since the last frame with one Apply call, instead of one call
		// per circle.
		if (isDirty)
		{
			isDirty = false;
			blendTex.Apply();
		}
	}

	void OnDestroy()
	{
		Destroy(material);
		if (ownsBlendTex)
		{
			Destroy(blendTex);
		}
	}
}
