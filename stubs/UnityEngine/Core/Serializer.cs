// Stand-in for Unity's serializer: fills serialized fields as new objects get them and deep-copies them for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class Serializer {
		const int MaxDepth = 10;
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		static bool IsCore(Type t) {
			return t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
				|| t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
		}

		// The fields an Instantiate copies: the serialized ones of game types; every field of the engine stand-in's own types.
		static FieldInfo[] Fields(Type type) {
			FieldInfo[] fields;
			if (fieldCache.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; !IsCore(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Declared)) {
					if (t.Assembly == engine ? !f.IsLiteral : IsSerialized(f)) list.Add(f);
				}
			}
			return fieldCache[type] = list.ToArray();
		}

		static bool IsSerialized(FieldInfo f) {
			// A private field marked only with SerializeReference is never copied here, while
			// Unity serializes it.
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && CanSerialize(f.FieldType);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool IsValueClass(Type t) {
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.");
		}

		static bool CanSerialize(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
			if (t.IsValueType) return t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute), false);
			return IsValueClass(t);
		}

		static bool IsElement(Type t) { return !t.IsArray && !IsList(t) && CanSerialize(t); }

		// A new instance through its parameterless constructor, or one taking only a params array (given empty).
		static object New(Type t) {
			if (t.IsValueType || t.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null) {
				return Activator.CreateInstance(t, true);
			}
			foreach (ConstructorInfo c in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				ParameterInfo[] ps = c.GetParameters();
				if (ps.Length == 1 && ps[0].ParameterType.IsArray && ps[0].IsDefined(typeof(ParamArrayAttribute), false)) {
					return c.Invoke(new object[] { Array.CreateInstance(ps[0].ParameterType.GetElementType(), 0) });
				}
			}
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		// Non-null strings, arrays, lists and [Serializable] class fields, as a component or asset made by the engine has them.
		internal static void InitFields(object target) { InitFields(target, 0); }

		static void InitFields(object target, int depth) {
			// Deeper fields are skipped silently, while Unity logs a warning when the
			// serialization depth limit of 10 is exceeded.
			if (depth > MaxDepth) return;
			foreach (FieldInfo f in Fields(target.GetType())) {
				if (f.DeclaringType.Assembly == engine) continue;
				Type t = f.FieldType;
				object value = f.GetValue(target);
				if (value == null) {
					if (t == typeof(string)) value = "";
					else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
					else if (IsList(t) || IsValueClass(t)) value = New(t);
					else continue;
					f.SetValue(target, value);
				}
				if (IsValueClass(t)) InitFields(value, depth + 1);
			}
		}

		internal static void CopyFields(object source, object target, Dictionary<object, object> map, int depth) {
			foreach (FieldInfo f in Fields(source.GetType())) {
				f.SetValue(target, Copy(f.GetValue(source), map, depth));
			}
		}

		static object Copy(object value, Dictionary<object, object> map, int depth) {
			if (value == null) return null;
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || depth > MaxDepth) return value;
			Array array = value as Array;
			if (array != null) {
				if (array.Rank != 1) return value;
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (IsList(t)) {
				IList copy = (IList)New(t);
				foreach (object item in (IList)value) copy.Add(Copy(item, map, depth + 1));
				return copy;
			}
			if (t.IsValueType) {
				if (t.Assembly != engine) CopyFields(value, value, map, depth + 1);
				return value;
			}
			if (IsValueClass(t)) {
				object copy = New(t);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			if (t.Namespace == "System.Collections.Generic") return Activator.CreateInstance(t, value);
			return value;
		}
	}

	internal static class Cloner {
		internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 position, Quaternion rotation) {
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (!(original is GameObject) && !(original is Component)) {
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				Serializer.CopyFields(original, copy, map, 0);
				Serializer.InitFields(copy);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject root;
			Engine.building++;
			try {
				root = CopyTree(source, map);
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map)) {
					Component c = pair.Key as Component;
					if (c == null || c is Transform) continue;
					Serializer.CopyFields(c, pair.Value, map, 0);
					Serializer.InitFields(pair.Value);
				}
				root.name = source.name + "(Clone)";
				Transform t = root.transform;
				if (!hasPose && parent == null) {
					t.position = source.transform.position;
					t.rotation = source.transform.rotation;
				}
				if (parent != null) t.SetParent(parent, worldStays);
				if (hasPose) {
					t.position = position;
					t.rotation = rotation;
				}
			} finally {
				Engine.building--;
			}
			if (Engine.building == 0 && !root.m_template && root.activeInHierarchy) Engine.Activate(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map) {
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			copy.m_activeSelf = source.m_activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			Transform st = source.transform, ct = copy.transform;
			map[st] = ct;
			ct.m_localPosition = st.m_localPosition;
			ct.m_localRotation = st.m_localRotation;
			ct.m_localScale = st.m_localScale;
			foreach (Component c in source.m_components) {
				if (c is Transform) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)cc).m_enabled = b.m_enabled;
				copy.Attach(cc);
				map[c] = cc;
				Engine.ComponentAdded(cc);
			}
			foreach (Transform child in st.m_children) {
				GameObject cc = CopyTree(child.m_gameObject, map);
				cc.transform.m_parent = ct;
				ct.m_children.Add(cc.transform);
			}
			return copy;
		}
	}
}
