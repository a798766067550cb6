/*
 * Every LateUpdate, turns each live particle of the attached system to face along its velocity
 * plus a fixed Euler offset, by reading, editing and writing back the particles.
 */
using UnityEngine;

public class Particle3DRotation : MonoBehaviour
{
		public Vector3 rotationOffset;

		private ParticleSystem particleSystem;

		private ParticleSystem.Particle[] particles;

		private void Start()
		{
				particleSystem = GetComponent<ParticleSystem>();
		}

		private void LateUpdate()
		{
				InitIfNeeded();
				int particleCount = particleSystem.GetParticles(this.particles);
				for (int i = 0; i < particleCount; i++)
				{
						Vector3 velocity = this.particles[i].velocity;
						this.particles[i].rotation3D = Quaternion.LookRotation(velocity).eulerAngles + rotationOffset;
				}
				particleSystem.SetParticles(this.particles, particleCount);
		}

		private void InitIfNeeded()
		{
				if (particleSystem == null)
				{
						particleSystem = GetComponent<ParticleSystem>();
				}
				// The buffer grows to maxParticles so that GetParticles can return every live
				// particle.
				if (particles == null || particles.Length < particleSystem.maxParticles)
				{
						particles = new ParticleSystem.Particle[particleSystem.maxParticles];
				}
		}
}
