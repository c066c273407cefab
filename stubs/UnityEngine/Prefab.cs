// Stand-in for Unity's engine: prefab files (.prefab.json) and Instantiate's cloning of a hierarchy with its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	static class Prefab
	{
		const BindingFlags kFields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		// {"name", "active", "layer", "tag", "position", "rotation" (euler), "scale", "components":[{"type", field: value}], "children":[...]}
		internal static Object Load(string file)
		{
			var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), options))
			{
				var fields = new List<KeyValuePair<Component, JsonElement>>();
				GameObject root = Build(doc.RootElement, null, fields);
				foreach (var pair in fields)
					foreach (JsonProperty prop in pair.Value.EnumerateObject())
						if (prop.Name != "type") SetMember(pair.Key, prop.Name, prop.Value, root, file);
				return root;
			}
		}

		static GameObject Build(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> fields)
		{
			var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", true);
			Transform t = go.transform;
			if (parent != null) t.SetParent(parent, false);
			foreach (JsonProperty prop in e.EnumerateObject())
			{
				JsonElement v = prop.Value;
				switch (prop.Name)
				{
					case "active": go.m_ActiveSelf = v.GetBoolean(); break;
					case "layer": go.layer = v.GetInt32(); break;
					case "tag": go.tag = v.GetString(); break;
					case "position": t.localPosition = (Vector3)Read(typeof(Vector3), v, null); break;
					case "rotation": t.localEulerAngles = (Vector3)Read(typeof(Vector3), v, null); break;
					case "scale": t.localScale = (Vector3)Read(typeof(Vector3), v, null); break;
					case "components":
						foreach (JsonElement c in v.EnumerateArray())
						{
							string typeName = c.GetProperty("type").GetString();
							Type type = FindType(typeName) ?? throw new InvalidDataException("prefab component type not found: " + typeName);
							// a component that RequireComponent already added is taken for its entry
							Component comp = go.m_Components.Find(x => x.GetType() == type && !fields.Exists(f => f.Key == x)) ?? go.AddComponent(type);
							fields.Add(new KeyValuePair<Component, JsonElement>(comp, c));
						}
						break;
					case "children":
						foreach (JsonElement c in v.EnumerateArray()) Build(c, t, fields);
						break;
				}
			}
			return go;
		}

		// C# type name, global or full, in any loaded assembly
		internal static Type FindType(string name)
		{
			if (s_Types.TryGetValue(name, out Type found)) return found;
			found = Search(name);
			if (found == null)
			{
				// the assemblies that the loaded ones reference but the runtime has not loaded yet
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
					foreach (AssemblyName an in asm.GetReferencedAssemblies())
						try { Assembly.Load(an); } catch (Exception) { }
				found = Search(name);
			}
			if (found != null) s_Types[name] = found;
			return found;
		}

		static Type Search(string name)
		{
			Type found = null;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.FullName == name || (t.Name == name && (found == null || t.Namespace == null)))) found = t;
			}
			return found;
		}

		static void SetMember(Component comp, string name, JsonElement v, GameObject root, string file)
		{
			if (name == "enabled" && comp is Behaviour b) { b.m_Enabled = v.GetBoolean(); return; }
			for (Type t = comp.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, kFields);
				if (f != null) { f.SetValue(comp, Read(f.FieldType, v, root)); return; }
				PropertyInfo p = t.GetProperty(name, kFields);
				if (p != null && p.CanWrite) { p.SetValue(comp, Read(p.PropertyType, v, root)); return; }
			}
			throw new InvalidDataException(file + ": " + comp.GetType().Name + " has no field " + name);
		}

		// a JSON value as a field's type: paths inside the prefab for GameObject/Component, asset paths for other engine objects
		static object Read(Type t, JsonElement v, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				Transform target = root.transform.Find(v.GetString()) ?? throw new InvalidDataException("prefab path not found: " + v.GetString());
				if (t == typeof(GameObject)) return target.gameObject;
				return target.gameObject.GetComponent(t) ?? throw new InvalidDataException("prefab path " + v.GetString() + " has no " + t.Name);
			}
			if (typeof(Object).IsAssignableFrom(t)) return Resources.Load(v.GetString(), t);
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(v.GetDouble(), t);
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var list = new List<object>();
				foreach (JsonElement item in v.EnumerateArray()) list.Add(Read(et, item, root));
				return MakeList(t, et, list);
			}
			// structs and serializable classes: an array of their fields in order, or an object by field name
			object obj = Activator.CreateInstance(t, true);
			FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (v.ValueKind == JsonValueKind.Array)
			{
				int i = 0;
				foreach (JsonElement item in v.EnumerateArray()) { fs[i].SetValue(obj, Read(fs[i].FieldType, item, root)); ++i; }
			}
			else
				foreach (JsonProperty prop in v.EnumerateObject())
				{
					FieldInfo f = t.GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f != null) f.SetValue(obj, Read(f.FieldType, prop.Value, root));
					else t.GetProperty(prop.Name).SetValue(obj, Read(t.GetProperty(prop.Name).PropertyType, prop.Value, root));
				}
			return obj;
		}

		static object MakeList(Type t, Type et, List<object> items)
		{
			if (t.IsArray)
			{
				Array a = Array.CreateInstance(et, items.Count);
				for (int i = 0; i < items.Count; ++i) a.SetValue(items[i], i);
				return a;
			}
			var list = (IList)Activator.CreateInstance(t);
			foreach (object o in items) list.Add(o);
			return list;
		}

		// Object.Instantiate: a copy of the hierarchy, serialized fields copied, references inside it remapped to the copy
		internal static Object Clone(Object original)
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// Other objects get only a shallow copy here. The clone keeps the original's name
			// without "(Clone)", shares its reference-type fields (a Material's texture
			// dictionary, for one) and keeps its m_ID, so both hash alike. Unity gives the copy a
			// new instance ID, "(Clone)" in its name and its own copy of the data.
			if (src == null)
				return (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
			var map = new Dictionary<Object, Object>();
			var objects = new List<GameObject>();
			// The root's local position, rotation and scale are copied unchanged. A clone of an
			// object that has a parent therefore takes the parent-relative values as its world
			// ones, while Unity's Instantiate keeps the original's world position and rotation.
			GameObject root = CopyTree(src, map, objects);
			root.m_Name = src.m_Name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			foreach (GameObject go in objects)
			{
				go.m_IsAsset = false;
				EngineHost.s_Objects.Add(go);
				foreach (Component c in go.m_Components) EngineHost.Register(c);
			}
			if (root.activeInHierarchy) EngineHost.Propagate(root, true);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> objects)
		{
			var dst = new GameObject(src.m_Name, true) { layer = src.layer, tag = src.tag };
			dst.m_ActiveSelf = src.m_ActiveSelf;
			objects.Add(dst);
			map[src] = dst;
			Transform st = src.transform, dt = dst.transform;
			map[st] = dt;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = dst;
				dst.m_Components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in st.m_Children)
			{
				Transform ct = CopyTree(child.m_GameObject, map, objects).transform;
				ct.m_Parent = dt;
				dt.m_Children.Add(ct);
			}
			return dst;
		}

		// engine components copy their whole state, scripts their serialized fields (public or [SerializeField])
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			if (src is Behaviour b) ((Behaviour)dst).m_Enabled = b.m_Enabled;
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool engine = t.Namespace == "UnityEngine" && !typeof(MonoBehaviour).IsAssignableFrom(t);
				foreach (FieldInfo f in t.GetFields(kFields))
					if (engine) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
					else if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth) ?? Default(f.FieldType, depth));
			}
		}

		// Unity's serializer leaves no serialized string, array, list or serializable class null
		internal static void FillDefaults(object obj, int depth = 0)
		{
			for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(kFields))
					if (IsSerialized(f) && f.GetValue(obj) == null) f.SetValue(obj, Default(f.FieldType, depth));
		}

		static object Default(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			// Nested serializable classes stop being created after seven levels here, leaving
			// deeper fields null; Unity's serializer goes down to a depth of 10.
			if (typeof(Object).IsAssignableFrom(t) || depth > 6 || t.IsAbstract || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			object obj = Activator.CreateInstance(t, true);
			if (!(obj is IList)) FillDefaults(obj, depth + 1);
			return obj;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializable(f.FieldType);
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// Nested containers such as int[][] or List<int[]> pass this check, while Unity's
			// serializer skips fields whose element type is itself an array or list.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Namespace == "UnityEngine")) return v;
			if (v is IList list)
			{
				var items = new List<object>();
				foreach (object item in list) items.Add(CopyValue(item, map, depth));
				return MakeList(t, t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0], items);
			}
			if (depth > 7) return null;
			object copy = Activator.CreateInstance(t, true);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(kFields))
					if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1) ?? Default(f.FieldType, depth + 1));
			return copy;
		}
	}
}
