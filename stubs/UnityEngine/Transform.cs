// Stand-in for Unity's engine: Transform (hierarchy, local and world position, rotation and scale, Find by path).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_Position;
		Quaternion m_Rotation = Quaternion.identity;
		Vector3 m_Scale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return m_Position; } set { m_Position = value; } }
		public Quaternion localRotation { get { return m_Rotation; } set { m_Rotation = value; } }
		public Vector3 localScale { get { return m_Scale; } set { m_Scale = value; } }
		public Vector3 localEulerAngles { get { return m_Rotation.eulerAngles; } set { m_Rotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_Position : m_Parent.TransformPoint(m_Position); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_Rotation : m_Parent.rotation * m_Rotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 lossyScale { get { return m_Parent == null ? m_Scale : Vector3.Scale(m_Parent.lossyScale, m_Scale); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(m_Position, m_Rotation, m_Scale);
				return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_Position + m_Rotation * Vector3.Scale(m_Scale, position);
			return m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
			return Div(Quaternion.Inverse(m_Rotation) * (p - m_Position), m_Scale);
		}

		static Vector3 Div(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		internal void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			for (Transform t = p; t != null; t = t.m_Parent) if (t == this) return;
			GameObject go = m_GameObject;
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale = p == null ? ws : Div(ws, p.lossyScale);
			}
			if (!go.m_IsAsset && was != go.activeInHierarchy) EngineHost.Propagate(go, !was);
		}

		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }

		public Transform Find(string n)
		{
			Transform t = this;
			if (n.Length == 0) return t;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.m_GameObject.m_Name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		/// <summary>
		/// Enumerates a copy of the child list, so every child is visited even if children are
		/// reparented or destroyed during a foreach. Unity's enumerator reads the live children by
		/// index, so such changes make it skip some.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		// depth-first from this object, as GetComponent(s)InChildren
		internal void Collect<T>(List<T> list, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !m_GameObject.activeInHierarchy) return;
			foreach (Component c in m_GameObject.m_Components)
				if (c is T t) { list.Add(t); if (firstOnly) return; }
			foreach (Transform child in m_Children)
			{
				child.Collect(list, includeInactive, firstOnly);
				if (firstOnly && list.Count > 0) return;
			}
		}
	}
}
