// Stand-in for Unity's engine: UnityEngine.Object, the base of engine objects (Unity's null rules, Destroy, Instantiate).
namespace UnityEngine
{
	public class Object
	{
		static int s_NextID;
		internal bool m_Destroyed;
		internal string m_Name = "";
		readonly int m_ID = ++s_NextID;

		public string name
		{
			get { return this is Component c ? c.m_GameObject.m_Name : m_Name; }
			set { if (this is Component c) c.m_GameObject.m_Name = value ?? ""; else m_Name = value ?? ""; }
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public static bool operator ==(Object x, Object y)
		{
			if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public override bool Equals(object other)
		{
			if (other == null) return IsNull(this);
			return other is Object o && this == o;
		}

		public override int GetHashCode() { return m_ID; }

		// Unity removes the object at the end of the frame (EngineHost.RunFrame)
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj)) EngineHost.s_Pending.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			// Assets are destroyed here like scene objects, while Unity refuses to destroy an
			// asset unless allowDestroyingAssets is passed.
			if (obj is GameObject go) go.DestroyNow();
			else if (obj is Component c) c.DestroyNow();
			else obj.m_Destroyed = true;
		}

		public static Object Instantiate(Object original) { return Prefab.Clone(original); }
	}
}
