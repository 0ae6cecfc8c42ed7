// Stand-in for the Unity engine: Instantiate's deep copy of a hierarchy, with the references inside the
// copy remapped to the copy. Scripts keep what Unity serializes (public or [SerializeField] fields);
// the engine's own components keep all their state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	static class Cloner {
		internal static GameObject GoOf(Object original) {
			return original as GameObject ?? ((Component)original).gameObject;
		}

		internal static Object Same(Object original, GameObject copy) {
			// Gives the copy's first component of the original's type. With several components of
			// one type, this may not be the counterpart Unity returns.
			return original is GameObject ? copy : copy.GetComponent(original.GetType());
		}

		internal static GameObject Clone(GameObject original, Vector3? position = null, Quaternion? rotation = null) {
			var map = new Dictionary<object, object>();
			GameObject copy = null;
			Engine.Load(() => {
				copy = Copy(original, map);
				copy.name = original.name + "(Clone)";
				if (position.HasValue) copy.transform.position = position.Value;
				if (rotation.HasValue) copy.transform.rotation = rotation.Value;
				foreach (var pair in map.ToArray())
					if (pair.Key is Component c && !(c is Transform)) Fill(c, (Component)pair.Value, map);
			});
			return copy;
		}

		static GameObject Copy(GameObject source, Dictionary<object, object> map) {
			GameObject go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			go.SetActive(source.activeSelf);
			map[source] = go;
			Transform st = source.transform;
			if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
			Fill(st, go.transform, map);
			map[st] = go.transform;
			foreach (Component c in source.components.Where(c => !(c is Transform) && !c.destroyed).ToArray()) {
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				map[c] = nc;
				go.Attach(nc);
			}
			foreach (Transform child in st.children.ToArray()) Copy(child.gameObject, map).transform.SetParent(go.transform, false);
			foreach (Component c in go.components.ToArray()) if (!(c is Transform)) Engine.Added(c);
			return go;
		}

		static void Fill(Component source, Component target, Dictionary<object, object> map) {
			bool script = source is MonoBehaviour;
			if (source is Behaviour b) ((Behaviour)target).enabled = b.enabled;
			for (Type t = source.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (script && !Serialized(f)) continue;
					if (t == typeof(Transform) && (f.Name == "parentTr" || f.Name == "children")) continue;
					f.SetValue(target, Value(f.GetValue(source), map, script));
				}
			}
		}

		// Unity's serializer leaves no script field of a serialized type null: strings are empty,
		// arrays and lists empty, serializable classes made.
		internal static void Defaults(object target, int depth = 0) {
			if (depth > 3) return;
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					Type ft = f.FieldType;
					if (f.GetValue(target) != null || !Serialized(f) || typeof(Object).IsAssignableFrom(ft)) continue;
					if (ft == typeof(string)) f.SetValue(target, "");
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (!ft.IsValueType && ft.GetConstructor(Type.EmptyTypes) != null) {
						object value = Activator.CreateInstance(ft);
						if (!(value is IList)) Defaults(value, depth + 1);
						f.SetValue(target, value);
					}
				}
			}
		}

		// A script field Unity serializes: public or [SerializeField], writable, of a serialized type.
		static bool Serialized(FieldInfo f) {
			return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType);
		}

		static bool Serialized(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			return t.IsValueType ? t.Namespace == "UnityEngine" || t.IsSerializable : t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType);
		}

		static object Value(object v, Dictionary<object, object> map, bool script) {
			if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
			if (v is Object o) return map.TryGetValue(o, out object copied) ? copied : o;
			if (v is Array a) {
				Array na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(Value(a.GetValue(i), map, script), i);
				return na;
			}
			if (v is IList list && v.GetType().IsGenericType) {
				IList nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (object item in list) nl.Add(Value(item, map, script));
				return nl;
			}
			if (v is IDictionary dict) {
				IDictionary nd = (IDictionary)Activator.CreateInstance(v.GetType());
				foreach (DictionaryEntry e in dict) nd[e.Key] = Value(e.Value, map, script);
				return nd;
			}
			if (!script || !v.GetType().IsSerializable) return v;
			object copy = Activator.CreateInstance(v.GetType(), true);
			foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!f.IsNotSerialized) f.SetValue(copy, Value(f.GetValue(v), map, script));
			return copy;
		}
	}
}
