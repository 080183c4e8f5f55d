// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Transform: local pose stored, world pose computed from the parent chain on every read.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Position, rotation and scale of an object, and its place in the hierarchy.</summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform m_kParent;
		internal readonly List<Transform> m_kChildren = new List<Transform>();
		internal Vector3 m_kLocalPosition = Vector3.zero;
		internal Quaternion m_kLocalRotation = Quaternion.identity;
		internal Vector3 m_kLocalScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return m_kLocalPosition; } set { m_kLocalPosition = value; } }
		public Quaternion localRotation { get { return m_kLocalRotation; } set { m_kLocalRotation = value; } }
		public Vector3 localScale { get { return m_kLocalScale; } set { m_kLocalScale = value; } }

		public Vector3 position
		{
			get { return (object)m_kParent == null ? m_kLocalPosition : m_kParent.TransformPoint(m_kLocalPosition); }
			set { m_kLocalPosition = (object)m_kParent == null ? value : m_kParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_kParent == null ? m_kLocalRotation : m_kParent.rotation * m_kLocalRotation; }
			set { m_kLocalRotation = (object)m_kParent == null ? value : Quaternion.Inverse(m_kParent.rotation) * value; }
		}

		/// <summary>World scale (product of the local scales, rotation ignored as for Unity's approximation).</summary>
		public Vector3 lossyScale { get { return (object)m_kParent == null ? m_kLocalScale : Mul(m_kParent.lossyScale, m_kLocalScale); } }

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_kLocalRotation.eulerAngles; } set { m_kLocalRotation = Quaternion.Euler(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(m_kLocalPosition, m_kLocalRotation, m_kLocalScale);
				return (object)m_kParent == null ? m : m_kParent.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		/// <summary>Setting the parent keeps the world pose (as SetParent(p, true)).</summary>
		public Transform parent { get { return m_kParent; } set { SetParent(value, true); } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == null) p = null; // a destroyed parent counts as none
			if ((object)p == (object)m_kParent || (p != null && p.IsChildOf(this))) return;
			bool bActive = m_kGameObject.activeInHierarchy;
			Vector3 kPos = position, kScale = lossyScale;
			Quaternion kRot = rotation;
			if ((object)m_kParent != null) m_kParent.m_kChildren.Remove(this);
			m_kParent = p;
			if (p != null) p.m_kChildren.Add(this);
			if (worldPositionStays)
			{
				position = kPos;
				rotation = kRot;
				m_kLocalScale = p == null ? kScale : Div(kScale, p.lossyScale);
			}
			if (bActive != m_kGameObject.activeInHierarchy) StandIn.ActiveChanged(m_kGameObject);
		}

		public Transform root { get { Transform t = this; while ((object)t.m_kParent != null) t = t.m_kParent; return t; } }
		public int childCount { get { return m_kChildren.Count; } }
		public int GetChildCount() { return m_kChildren.Count; }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub; Unity
		/// throws a UnityException that reports the transform child as out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_kChildren[index]; }

		/// <summary>Finds a descendant by a slash-separated path of names (inactive objects included).</summary>
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string s in name.Split('/'))
			{
				Transform kNext = null;
				foreach (Transform c in t.m_kChildren) if (c.m_kGameObject.m_sName == s) { kNext = c; break; }
				if (kNext == null) return null;
				t = kNext;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		/// <summary>True when this is parent or one of its descendants (or parent itself).</summary>
		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; (object)t != null; t = t.m_kParent) if ((object)t == (object)parent) return true;
			return false;
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_kLocalRotation * Mul(m_kLocalScale, p) + m_kLocalPosition;
			return (object)m_kParent == null ? v : m_kParent.TransformPoint(v);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = (object)m_kParent == null ? p : m_kParent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(m_kLocalRotation) * (q - m_kLocalPosition), m_kLocalScale);
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }

		/// <summary>Rotates by Euler angles in local space.</summary>
		public void Rotate(Vector3 eulerAngles) { m_kLocalRotation = m_kLocalRotation * Quaternion.Euler(eulerAngles); }

		/// <summary>Moves along the object's own axes.</summary>
		public void Translate(Vector3 translation) { position = position + TransformDirection(translation); }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.x != 0f || d.y != 0f || d.z != 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		/// <summary>
		/// In this stub the loop runs over a copy of the child list made when the enumeration
		/// starts, so children reparented during a foreach are still each visited once. Unity's
		/// enumerator instead reads the live children by index through GetChild, so in Unity such
		/// changes shift or cut short the loop.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_kChildren.ToArray().GetEnumerator(); }

		static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z); }
	}
}
