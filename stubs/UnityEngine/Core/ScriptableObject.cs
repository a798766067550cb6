// Stand-in for Unity's UnityEngine.ScriptableObject: a data asset; CreateInstance fills its serialized fields.
namespace UnityEngine {
	public partial class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject {
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(System.Type type) {
			ScriptableObject so = (ScriptableObject)System.Activator.CreateInstance(type, true);
			so.name = type.Name;
			Serializer.InitFields(so);
			return so;
		}
	}
}
