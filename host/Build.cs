/*
 * Creates named GameObjects under a parent at a local position, and attaches common components
 * (rigidbody, box or sphere collider, renderer, Standard-shader material) with one setting each.
 * Each helper returns the new object or component so callers can wire it straight into fields.
 */
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// Small helpers for building scene and prefab objects in code.
	/// </summary>
	public static class Build {
		public static GameObject Object(string name, Transform parent, Vector3 localPos) {
			GameObject go = new GameObject(name);
			// The parent is set before the local position and rotation, so both end up relative to
			// the parent; with a null parent they are world values.
			go.transform.parent = parent;
			go.transform.localPosition = localPos;
			go.transform.localRotation = Quaternion.identity;
			return go;
		}

		public static GameObject Object(string name, Transform parent) {
			return Object(name, parent, Vector3.zero);
		}

		public static T Add<T>(GameObject go) where T : Component {
			return go.AddComponent<T>();
		}

		public static Rigidbody Body(GameObject go, float mass) {
			Rigidbody rb = go.AddComponent<Rigidbody>();
			rb.mass = mass;
			return rb;
		}

		public static BoxCollider Box(GameObject go, Vector3 size) {
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			return box;
		}

		public static SphereCollider Sphere(GameObject go, float radius) {
			SphereCollider sphere = go.AddComponent<SphereCollider>();
			sphere.radius = radius;
			return sphere;
		}

		/// <summary>
		/// A renderer with an empty mesh and a named placeholder material.
		/// </summary>
		public static MeshRenderer Visual(GameObject go, string materialName) {
			// Each call makes a fresh, empty Mesh, so the renderer has nothing to draw until some
			// other mesh is assigned.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			MeshRenderer renderer = go.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = Material(materialName);
			return renderer;
		}

		public static Material Material(string name) {
			Material material = new Material(Shader.Find("Standard"));
			material.name = name;
			return material;
		}
	}
}
