// Stand-in for Unity's UnityEngine.Material and Shader: a name, a shader and the property values the game sets.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		public Shader shader;
		internal Renderer owner;
		Dictionary<string, object> values = new Dictionary<string, object>();

		public Material(Shader shader) {
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			values = new Dictionary<string, object>(source.values);
		}

		public Color color {
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		T Get<T>(string property) {
			object value;
			return values.TryGetValue(property, out value) && value is T ? (T)value : default(T);
		}

		public void SetColor(string property, Color value) { values[property] = value; }
		public Color GetColor(string property) { return Get<Color>(property); }
		public void SetFloat(string property, float value) { values[property] = value; }
		public void SetVector(string property, Vector4 value) { values[property] = value; }
		public void SetTexture(string property, Texture value) { values[property] = value; }
	}

	public class Shader : Object {
		/// <summary>
		/// Any name gives a new shader here, even a name that no shader has; Unity's Shader.Find
		/// gives null then.
		/// </summary>
		public static Shader Find(string name) {
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}
}
