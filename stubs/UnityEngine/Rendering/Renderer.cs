// Stand-in for Unity's UnityEngine.Renderer: keeps the materials and flags the game sets; draws nothing.
namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		Material[] shared = new Material[0];

		public Bounds bounds {
			// Centred on the transform, with the lossy scale as its size; Unity's bounds enclose
			// the rendered mesh in world space.
			get { return new Bounds(transform.position, transform.lossyScale); }
		}

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set {
				if (shared.Length == 0)
					shared = new Material[1];
				shared[0] = value;
			}
		}

		public Material[] sharedMaterials {
			get { return (Material[])shared.Clone(); }
			set {
				shared = value == null ? new Material[0] : (Material[])value.Clone();
			}
		}

		public Material material {
			get { return shared.Length > 0 ? materials[0] : null; }
			set {
				sharedMaterial = value;
				if (value != null)
					value.owner = this;
			}
		}

		public Material[] materials {
			get {
				Material[] own = (Material[])shared.Clone();
				for (int i = 0; i < own.Length; i++) {
					if (own[i] != null && own[i].owner != this) {
						own[i] = new Material(own[i]);
						own[i].owner = this;
					}
				}
				shared = own;
				return (Material[])own.Clone();
			}
			set { sharedMaterials = value; }
		}
	}

	public class MeshRenderer : Renderer { }
}
