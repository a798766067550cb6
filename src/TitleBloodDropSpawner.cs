/*
 * Spawns the blood drop prefab within 0.3 of this object every frequency seconds and passes it
 * growToSize and growSpeed.
 */
using UnityEngine;

public class TitleBloodDropSpawner : MonoBehaviour
{
		public float frequency;

		private float counter;

		public GameObject prefab;

		public float growToSize;

		public float growSpeed;

		private void Start()
		{
				// A random start phase staggers spawners that share one frequency.
				counter = Random.Range(0f, frequency);
		}

		private void Update()
		{
				counter += Time.deltaTime;
				if (counter > frequency)
				{
						counter -= frequency;
						BloodDropTitle bloodDrop = Object.Instantiate(prefab, base.transform.position + Random.insideUnitSphere * 0.3f, Quaternion.identity).GetComponent<BloodDropTitle>();
						bloodDrop.growToSize = growToSize;
						bloodDrop.growSpeed = growSpeed;
				}
		}
}
