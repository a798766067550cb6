// Stand-in for Unity's UnityEngine.Graphics, GL and Gizmos: draw calls that do nothing.
using UnityEngine.Rendering;

namespace UnityEngine {
	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void CopyTexture(Texture src, Texture dst) { }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows) { }
	}

	/// <summary>
	/// This MaterialPropertyBlock has no members, unlike Unity's, which offers setters such as
	/// SetFloat and SetColor.
	/// </summary>
	public class MaterialPropertyBlock { }

	public static class GL {
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
	}

	public static class Gizmos {
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
