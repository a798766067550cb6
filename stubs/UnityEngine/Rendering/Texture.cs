// Stand-in for Unity's UnityEngine.Texture, Texture2D and RenderTexture: size and pixels kept; no GPU.
namespace UnityEngine {
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { ARGB32 = 5 }
	public enum RenderTextureFormat { RGB565 = 4, RG16 = 25 }
	public enum RenderTextureReadWrite { Default, Linear }

	public class Texture : Object {
		public int width;
		public int height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture {
		Color[] pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public static Texture2D blackTexture {
			// A new texture on every read; Unity returns one shared built-in texture.
			get { return new Texture2D(4, 4, TextureFormat.ARGB32, false); }
		}

		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels[y * width + x] = color;
		}

		public Color GetPixel(int x, int y) {
			// Out-of-range coordinates are always clamped here; Unity clamps or repeats them by
			// wrapMode.
			x = System.Math.Max(0, System.Math.Min(x, width - 1));
			y = System.Math.Max(0, System.Math.Min(y, height - 1));
			return pixels[y * width + x];
		}

		public void SetPixels32(Color32[] colors) {
			for (int i = 0; i < pixels.Length && i < colors.Length; i++)
				pixels[i] = colors[i];
		}

		public void Apply() { }
	}

	public class RenderTexture : Texture {
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
			this.width = width;
			this.height = height;
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
	}
}
