// Stand-in for Unity's UnityEngine.LayerMask: layer names from the game's layer table (ProjectSettings/Layers.txt) and bit masks.
using System;
using System.IO;

namespace UnityEngine {
	[Serializable]
	public struct LayerMask {

		static string[] names;

		int m_Mask;

		public int value {
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int value) {
			LayerMask mask = new LayerMask();
			mask.m_Mask = value;
			return mask;
		}

		public static int NameToLayer(string layerName) {
			string[] table = Names;
			for (int i = 0; i < table.Length; i++) {
				if (table[i] == layerName) return i;
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string layerName in layerNames) {
				int layer = NameToLayer(layerName);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}

		static string[] Names {
			get {
				if (names == null) names = ReadTable();
				return names;
			}
		}

		static string[] ReadTable() {
			string[] table = new string[32];
			for (int i = 0; i < table.Length; i++) table[i] = "";
			// Names are read from this file once and then cached. A missing file or a malformed
			// line throws on the first lookup, which Unity's NameToLayer does not do.
			using (StreamReader reader = new StreamReader(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt"))) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#")) continue;
					int space = line.IndexOf(' ');
					table[int.Parse(line.Substring(0, space))] = line.Substring(space + 1).Trim();
				}
			}
			return table;
		}
	}
}
