/*
 * Spurts blood from the surface of a skinned mesh attached to another transform. Start bakes the
 * mesh, stores its points and mean normal in attachedTo's space, and may add a gush or trail
 * particle system. Update spends currentSpurtPower on timed bursts of drops, otherwise counts
 * toward further batches, and destroys the object once attachedTo is gone. Spurt triggers a small
 * burst and ends the batches.
 */
using System.Collections.Generic;
using LansaTor;
using UnityEngine;

public class MeshBloodSpurter : MonoBehaviour
{
		private SkinnedMeshRenderer meshRenderer;

		private List<Vector3> verts = new List<Vector3>();

		private ParticleSystem bloodSpurtParticleSystem;

		public int totalVerts;

		private int spurtsLeft = 2;

		public bool showAllVerts;

		public int vertNo = -1;

		private Vector3 normalDirLocal;

		private Vector3 normalDirWorld;

		private float currentSpurtPower;

		public Transform attachedTo;

		private float spurtBatchCounter;

		private float spurtDropDelay;

		private Mesh mesh;

		public void Spurt()
		{
				// Power 5 yields 5 + 4 + 3 + 2 + 1 = 15 drops; clearing spurtsLeft stops any later
				// batch.
				currentSpurtPower = 5f;
				SoundController.PlaySoundEffect("BloodSquirtSmall", 0.035f, base.transform.position, 128);
				spurtsLeft = 0;
		}

		private void Start()
		{
				meshRenderer = GetComponent<SkinnedMeshRenderer>();
				mesh = new Mesh();
				meshRenderer.BakeMesh(mesh);
				Vector3[] vertices = mesh.vertices;
				int[] triangles = mesh.triangles;
				Vector3[] normals = mesh.normals;
				normalDirLocal = Vector3.zero;
				for (int i = 0; i < triangles.Length; i++)
				{
						// Normals are summed per triangle index, so a vertex shared by several
						// triangles weighs more in the average.
						normalDirLocal += normals[triangles[i]];
				}
				normalDirLocal /= triangles.Length;
				// The normal and the points are kept in attachedTo's space so they follow that
				// transform after baking.
				normalDirLocal = attachedTo.InverseTransformDirection(base.transform.TransformDirection(normalDirLocal));
				totalVerts = triangles.Length;
				for (int j = 0; j < triangles.Length; j++)
				{
						verts.Add(attachedTo.InverseTransformPoint(base.transform.TransformPoint(vertices[triangles[j]])));
				}
				// Starting at 1.25 brings the first batch 0.25 s later with power 10; the next
				// batch sets power 0 and only plays its sound.
				spurtBatchCounter = 1.25f;
				Enemy enemy = GetComponentInParent<Enemy>();
				if (Options.Instance.bloodGushes && enemy != null)
				{
						// Only an enemy that died less than 0.2 s ago gets the gush, parented to
						// attachedTo when set.
						if (enemy.IsDead && enemy.TimeSinceDeath < 0.2f)
						{
								bloodSpurtParticleSystem = Object.Instantiate(BloodController.BloodSpurtParticleSystem, (attachedTo != null) ? attachedTo : base.transform);
								bloodSpurtParticleSystem.transform.localPosition = Vector3.zero;
								bloodSpurtParticleSystem.transform.localRotation = Quaternion.identity;
								ParticleSystem.ShapeModule shape = bloodSpurtParticleSystem.shape;
								shape.skinnedMeshRenderer = meshRenderer;
								SoundController.PlaySoundEffect("BloodGush", 0.5f, base.transform.position, 128);
						}
				}
				else if (Options.Instance.bloodGushes && !Options.Instance.pinataMode)
				{
						bloodSpurtParticleSystem = Object.Instantiate(BloodController.BloodTrailParticleSystem, base.transform);
						ParticleSystem.ShapeModule shape = bloodSpurtParticleSystem.shape;
						shape.skinnedMeshRenderer = meshRenderer;
				}
		}

		private void Update()
		{
				if (attachedTo == null)
				{
						Object.Destroy(base.gameObject);
				}
				else if (currentSpurtPower > 0f)
				{
						spurtDropDelay -= Time.deltaTime;
						if (spurtDropDelay < 0f)
						{
								spurtDropDelay = 0.075f;
								// Each tick spawns currentSpurtPower drops at speed 10 + 3 ×
								// power, then power falls by one: power 10 gives 10, 9, … 1, which
								// is 55 drops over about 0.75 s.
								for (int i = 0; i < currentSpurtPower; i++)
								{
										int index = Random.Range(0, verts.Count);
										Vector3 position = attachedTo.TransformPoint(verts[index]);
										normalDirWorld = attachedTo.TransformDirection(normalDirLocal);
										BloodController.SpawnBlood(position, normalDirWorld, 10f + currentSpurtPower * 3f, 1f, 1, 1f, Vector3.zero);
								}
								currentSpurtPower -= 1f;
						}
				}
				else
				{
						spurtBatchCounter += Time.deltaTime;
						if (spurtBatchCounter > 1.5f && spurtsLeft > 0)
						{
								SoundController.PlaySoundEffect("BloodSquirt", 0.1f, base.transform.position, 128);
								spurtBatchCounter = 0f;
								spurtsLeft--;
								currentSpurtPower = 10 * spurtsLeft;
						}
				}
		}
}
