// Stand-in for Unity's UnityEngine.ParticleSystem: play state and module values kept; no particles are simulated.
namespace UnityEngine {
	public class ParticleSystem : Component {
		public int maxParticles = 1000;
		bool playing;
		SkinnedMeshRenderer shapeSkinnedMeshRenderer;
		float mainStartDelay;

		public bool isPlaying {
			// Stays true once Play is called, because nothing here ends playback; Unity's turns
			// false when a non-looping system finishes.
			get { return playing; }
		}

		public void Play() { playing = true; }

		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }

		public MainModule main {
			get { return new MainModule(this); }
		}

		public ShapeModule shape {
			get { return new ShapeModule(this); }
		}

		public struct MainModule {
			ParticleSystem system;

			internal MainModule(ParticleSystem system) {
				this.system = system;
			}

			public float startDelay {
				get { return system.mainStartDelay; }
				set { system.mainStartDelay = value; }
			}
		}

		public struct ShapeModule {
			ParticleSystem system;

			internal ShapeModule(ParticleSystem system) {
				this.system = system;
			}

			public SkinnedMeshRenderer skinnedMeshRenderer {
				get { return system.shapeSkinnedMeshRenderer; }
				set { system.shapeSkinnedMeshRenderer = value; }
			}
		}

		public struct Particle {
			public Vector3 velocity;
			public Vector3 rotation3D;
		}
	}
}
