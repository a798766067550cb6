/*
 * Emits flame effects as children of this object every flameRate seconds, starting on the first
 * frame, each turned about Y by 80–120% of spawnRotationIncrement more than the last.
 */
using UnityEngine;

public class TorchFlameEmitter : MonoBehaviour
{
		public float spawnRotationIncrement = 60f;

		public float flameRate = 0.066f;

		public FlameRiseEffect flameEffectPrefab;

		private float spawnRotation;

		private float counter;

		private void Start()
		{
				counter = flameRate;
		}

		private void Update()
		{
				counter += Time.smoothDeltaTime;
				if (counter > flameRate)
				{
						counter -= flameRate;
						spawnRotation += spawnRotationIncrement * (0.8f + Random.value * 0.4f);
						Object.Instantiate(flameEffectPrefab, base.transform.position, Quaternion.Euler(0f, spawnRotation, 0f), base.transform);
				}
		}
}
