/*
 * Paints up to three drying blood splats onto a weapon's materials. Start caches the weapon's
 * meshes, renderers and material instances, stores mesh-space vertex positions in UV2 and clears
 * the splat slots. SplatterWeapon places a splat in a slot and sends it to the shader vectors.
 * Each Update shrinks every splat by time and movement, resends it and drips blood as it dries.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponBlood : MonoBehaviour
{
		private class SplatterInfo
		{
				public string name;

				public List<Vector3> pos;

				public float size;

				public SplatterInfo(string name)
				{
						this.name = name;
						pos = new List<Vector3>();
				}
		}

		private List<Mesh> weaponMeshes;

		private List<Material> materials;

		private MeshRenderer[] meshRenderers;

		private SkinnedMeshRenderer[] skinnedMeshesRenderers;

		public Transform velocityTrackTransform;

		public Vector3 lastTransformPosition;

		public float testSprayAmount;

		public float SplatterScaleFactor = 1f;

		/// <summary>
		/// Three slots, each named after the shader vector it drives; size 0 marks an empty or
		/// dried slot, which Update skips.
		/// </summary>
		private SplatterInfo[] splatters;

		private void Start()
		{
				if (Options.Instance.pinataMode)
				{
						base.enabled = false;
						Object.Destroy(this);
						return;
				}
				weaponMeshes = new List<Mesh>();
				materials = new List<Material>();
				MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
				foreach (MeshFilter meshFilter in meshFilters)
				{
						// meshFilter.mesh gives this object its own mesh instance; skinned meshes
						// are used through sharedMesh.
						if (meshFilter.mesh != null)
						{
								weaponMeshes.Add(meshFilter.mesh);
						}
				}
				SkinnedMeshRenderer[] skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
				foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedRenderers)
				{
						if (skinnedMeshRenderer.sharedMesh != null)
						{
								weaponMeshes.Add(skinnedMeshRenderer.sharedMesh);
						}
				}
				if (weaponMeshes.Count < 1)
				{
						// Disabling the component also stops Update, which relies on splatters and
						// velocityTrackTransform being set below.
						base.enabled = false;
						return;
				}
				SaveObjPosToUV();
				skinnedMeshesRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
				meshRenderers = GetComponentsInChildren<MeshRenderer>();
				foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshesRenderers)
				{
						Material[] rendererMaterials = skinnedMeshRenderer.materials;
						foreach (Material material in rendererMaterials)
						{
								this.materials.Add(material);
						}
				}
				foreach (MeshRenderer meshRenderer in meshRenderers)
				{
						Material[] rendererMaterials = meshRenderer.materials;
						foreach (Material material in rendererMaterials)
						{
								this.materials.Add(material);
						}
				}
				if (velocityTrackTransform == null)
				{
						if (skinnedMeshesRenderers.Length > 0)
						{
								velocityTrackTransform = skinnedMeshesRenderers[0].transform;
						}
						else
						{
								velocityTrackTransform = meshRenderers[0].transform;
						}
				}
				lastTransformPosition = velocityTrackTransform.position;
				ResetSplatterPatterns();
		}

		private void Update()
		{
				RaycastHit hitInfo;
				// Editor-only test: a left click splatters the point under the cursor with
				// testSprayAmount scaled by 0.75–1.25.
				if ((Application.isEditor && Input.GetMouseButtonDown(0) && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hitInfo)))
				{
						SplatterWeapon(hitInfo.point, testSprayAmount * Random.Range(0.75f, 1.25f));
				}
				if (Time.deltaTime <= 0f)
				{
						return;
				}
				Vector3 moved = velocityTrackTransform.position - lastTransformPosition;
				Vector3 velocity = Vector3.ClampMagnitude(moved / Time.deltaTime, 1000f);
				lastTransformPosition = velocityTrackTransform.position;
				for (int j = 0; j < splatters.Length; j++)
				{
						SplatterInfo splatterInfo = splatters[j];
						if (!(splatterInfo.size <= 0f))
						{
								int dripStepsBefore = Mathf.FloorToInt(splatterInfo.size / 0.1f);
								// A size-2 splat on a still weapon loses 0.025 + 0.09 = 0.115 per
								// second; moving at 10 units/s adds 0.05 more.
								splatterInfo.size -= (0.025f + velocity.magnitude * 0.005f + splatterInfo.size * 0.045f) * Time.deltaTime;
								if (splatterInfo.size < 0f)
								{
										splatterInfo.size = 0f;
								}
								int dripStepsAfter = Mathf.FloorToInt(splatterInfo.size / 0.1f);
								SetSplatterMaterial(splatterInfo);
								// A drip falls each time size crosses a 0.1 step downward, for
								// example from 0.31 to 0.29, at the splat's first stored point and
								// with half the weapon's velocity.
								if (dripStepsAfter < dripStepsBefore)
								{
										Vector3 wSpawnPos = velocityTrackTransform.TransformPoint(splatterInfo.pos[0]);
										BloodController.SpawnBlood(wSpawnPos, Vector3.zero, 0f, 0f, 1, Mathf.Clamp(splatterInfo.size * 0.2f, 0.1f, 1f), velocity * 0.5f);
								}
						}
				}
		}

		/// <summary>
		/// Reuses the slot with the smallest size, taking the first one on ties, so empty slots
		/// fill before a new splat replaces the most dried one.
		/// </summary>
		public void SplatterWeapon(Vector3 position, float size)
		{
				SplatterInfo splatterInfo = null;
				float smallestSize = float.PositiveInfinity;
				for (int i = 0; i < splatters.Length; i++)
				{
						if (splatters[i].size < smallestSize)
						{
								splatterInfo = splatters[i];
								smallestSize = splatterInfo.size;
						}
				}
				if (splatterInfo != null)
				{
						splatterInfo.pos.Clear();
						// Each skinned renderer stores the point on its bounds nearest the hit, in
						// mesh space; each plain mesh renderer stores the hit in its local space.
						for (int j = 0; j < skinnedMeshesRenderers.Length; j++)
						{
								Vector3 closestPoint = skinnedMeshesRenderers[j].bounds.ClosestPoint(position);
								splatterInfo.pos.Add(PosedWorldSpaceToLocalMeshSpace(closestPoint, skinnedMeshesRenderers[j]));
						}
						for (int k = 0; k < meshRenderers.Length; k++)
						{
								splatterInfo.pos.Add(meshRenderers[k].transform.InverseTransformPoint(position));
						}
						splatterInfo.size = Mathf.Clamp(size, 0.1f, 5f);
						SetSplatterMaterial(splatterInfo);
				}
		}

		/// <summary>
		/// Writes the splat into the materials as a vector, with xyz the stored position and w the
		/// size times SplatterScaleFactor, reading pos in the order SplatterWeapon filled it.
		/// </summary>
		private void SetSplatterMaterial(SplatterInfo info)
		{
				int posIndex = 0;
				foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshesRenderers)
				{
						Material[] rendererMaterials = skinnedMeshRenderer.materials;
						foreach (Material material in rendererMaterials)
						{
								material.SetVector(info.name, new Vector4(info.pos[posIndex].x, info.pos[posIndex].y, info.pos[posIndex].z, info.size * SplatterScaleFactor));
								posIndex++;
						}
				}
				foreach (MeshRenderer meshRenderer in meshRenderers)
				{
						Material[] rendererMaterials = meshRenderer.materials;
						foreach (Material material in rendererMaterials)
						{
								material.SetVector(info.name, new Vector4(info.pos[posIndex].x, info.pos[posIndex].y, info.pos[posIndex].z, info.size * SplatterScaleFactor));
								posIndex++;
						}
				}
		}

		/// <summary>
		/// Copies each mesh's vertex positions into UV channel 2, which puts them in the same mesh
		/// space as the splat positions; UploadMeshData(false) keeps the data readable.
		/// </summary>
		private void SaveObjPosToUV()
		{
				foreach (Mesh weaponMesh in weaponMeshes)
				{
						List<Vector3> vertices = new List<Vector3>(weaponMesh.vertices);
						weaponMesh.SetUVs(2, vertices);
						weaponMesh.UploadMeshData(false);
				}
		}

		/// <summary>
		/// Clears all three slots and zeroes their shader vectors on every collected material; it
		/// needs materials to be filled, so Start calls it last.
		/// </summary>
		public void ResetSplatterPatterns()
		{
				splatters = new SplatterInfo[3]
				{
						new SplatterInfo("_Blood1"),
						new SplatterInfo("_Blood2"),
						new SplatterInfo("_Blood3")
				};
				foreach (Material material in materials)
				{
						material.SetVector("_Blood1", Vector4.zero);
						material.SetVector("_Blood2", Vector4.zero);
						material.SetVector("_Blood3", Vector4.zero);
				}
		}

		/// <summary>
		/// Maps a world point into the skinned mesh's bind-pose space through the bone whose origin
		/// is nearest, first into that bone's local space and then through the inverse bindpose.
		/// </summary>
		private Vector3 PosedWorldSpaceToLocalMeshSpace(Vector3 worldSpacePos, SkinnedMeshRenderer skin)
		{
				Transform[] bones = skin.bones;
				Matrix4x4[] bindposes = skin.sharedMesh.bindposes;
				int index = 0;
				float nearestDistance = float.PositiveInfinity;
				for (int i = 0; i < bones.Length; i++)
				{
						float distance = Vector3.Distance(bones[i].position, worldSpacePos);
						if (distance < nearestDistance)
						{
								nearestDistance = distance;
								index = i;
						}
				}
				Vector3 boneLocalPos = bones[index].InverseTransformPoint(worldSpacePos);
				// boneLocalPos widens to a Vector4 with w 0, so this product applies only rotation
				// and scale; adding the product with (0,0,0,1), the translation column, completes
				// the point transform.
				Vector4 rhs = bindposes[index].inverse * boneLocalPos;
				Vector4 translation = bindposes[index].inverse * new Vector4(0f, 0f, 0f, 1f);
				return rhs + translation;
		}
}
