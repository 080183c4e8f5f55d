// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// GameObject: component list, activation, lookup by name/path, primitives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	/// <summary>Base class for all entities in a scene: a Transform plus components.</summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_kComponents = new List<Component>();
		internal Transform m_kTransform;
		internal bool m_bActiveSelf = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			m_sName = name;
			m_kTransform = new Transform();
			m_kTransform.m_kGameObject = this;
			m_kComponents.Add(m_kTransform);
			StandIn.Scene.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_kTransform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any value is stored as it is; Unity rejects a layer outside 0..31 with an error, but
		/// this stub does no range check.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// This is a plain string comparison, so a tag that was never defined just gives false
		/// here; Unity also logs an error for an undefined tag.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }
		public bool activeSelf { get { return m_bActiveSelf; } }
		public bool activeInHierarchy { get { return m_bActiveSelf && ((object)m_kTransform.m_kParent == null || m_kTransform.m_kParent.m_kGameObject.activeInHierarchy); } }

		/// <summary>Activates/deactivates the object; components get Awake/OnEnable or OnDisable as in Unity.</summary>
		public void SetActive(bool value)
		{
			if (m_bActiveSelf == value) return;
			bool bBefore = activeInHierarchy;
			m_bActiveSelf = value;
			if (bBefore != activeInHierarchy) StandIn.ActiveChanged(this);
		}

		/// <summary>Adds a component (and the components its [RequireComponent] asks for).</summary>
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type q in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (q != null && GetComponent(q) == null) AddComponent(q);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_kGameObject = this;
			m_kComponents.Add(c);
			if (c is BoxCollider) ((BoxCollider)c).StandInFit();
			if (c is MonoBehaviour && activeInHierarchy) StandIn.Activate((MonoBehaviour)c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_kComponents) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_kComponents) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_kComponents) if (c is T) return (T)(object)c;
			return default(T);
		}

		public Component[] GetComponents(Type type)
		{
			return m_kComponents.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> l = new List<T>();
			foreach (Component c in m_kComponents) if (c is T) l.Add((T)(object)c);
			return l.ToArray();
		}

		/// <summary>Components of the type on this object and its descendants, depth first; inactive objects only when asked.</summary>
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> l = new List<Component>();
			Collect(this, type, includeInactive, l);
			return l.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			Component[] a = GetComponentsInChildren(typeof(T), includeInactive);
			T[] r = new T[a.Length];
			for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i];
			return r;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public Component GetComponentInChildren(Type type)
		{
			Component[] a = GetComponentsInChildren(type, false);
			return a.Length > 0 ? a[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		static void Collect(GameObject go, Type type, bool bInactive, List<Component> l)
		{
			if (!bInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_kComponents) if (type.IsInstanceOfType(c)) l.Add(c);
			foreach (Transform t in go.m_kTransform.m_kChildren) Collect(t.m_kGameObject, type, bInactive, l);
		}

		/// <summary>Finds an active object by name, or by a path "a/b" matched from the end ("/a/b" anchors at a root).</summary>
		public static GameObject Find(string name)
		{
			string[] a = name.Split('/');
			bool bRoot = name.StartsWith("/");
			int n0 = bRoot ? 1 : 0;
			foreach (GameObject go in StandIn.Scene)
			{
				if (!go.activeInHierarchy) continue;
				Transform t = go.m_kTransform;
				int i = a.Length - 1;
				while (i >= n0 && (object)t != null && t.m_kGameObject.m_sName == a[i]) { t = t.m_kParent; i--; }
				if (i < n0 && (!bRoot || (object)t == null)) return go;
			}
			return null;
		}

		/// <summary>Creates a primitive with a MeshFilter, MeshRenderer and the collider Unity gives it (no material is assigned).</summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh m = PrimitiveMesh(type);
			go.AddComponent<MeshFilter>().sharedMesh = m;
			go.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
			else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
			else go.AddComponent<MeshCollider>().sharedMesh = m;
			return go;
		}

		/// <summary>Unit-sized primitive meshes (coarse tessellation), triangles wound so that they face outwards.</summary>
		static Mesh PrimitiveMesh(PrimitiveType type)
		{
			List<Vector3> v = new List<Vector3>();
			List<int> tri = new List<int>();
			// The cylinder takes the same path as the capsule: its mesh gets rounded hemisphere
			// ends, 2 units tall overall. Unity's cylinder has flat end caps.
			float h = type == PrimitiveType.Sphere ? 0f : 0.5f;
			if (type == PrimitiveType.Cube)
			{
				Vector3[] aN = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };
				foreach (Vector3 n in aN)
				{
					Vector3 u = Vector3.Cross(n, Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up), w = Vector3.Cross(n, u);
					int b = v.Count;
					v.Add((n - u - w) * 0.5f); v.Add((n - u + w) * 0.5f); v.Add((n + u + w) * 0.5f); v.Add((n + u - w) * 0.5f);
					tri.AddRange(new int[] { b, b + 1, b + 2, b, b + 2, b + 3 });
				}
			}
			else if (type == PrimitiveType.Quad || type == PrimitiveType.Plane)
			{
				float s = type == PrimitiveType.Quad ? 0.5f : 5f;
				for (int i = 0; i < 4; i++)
				{
					float x = (i == 1 || i == 2) ? s : -s, y = i >= 2 ? s : -s;
					v.Add(type == PrimitiveType.Quad ? new Vector3(x, y, 0f) : new Vector3(x, 0f, y));
				}
				tri.AddRange(new int[] { 0, 1, 2, 0, 2, 3 });
			}
			else
			{
				const int N = 12, M = 16;
				List<float> kTheta = new List<float>(), kOff = new List<float>();
				for (int i = 0; i <= N; i++)
				{
					if (i == N / 2 && h > 0f) { kTheta.Add((float)Math.PI / 2f); kOff.Add(h); }
					kTheta.Add((float)Math.PI * i / N); kOff.Add(i < N / 2 ? h : -h);
				}
				for (int r = 0; r < kTheta.Count; r++)
					for (int j = 0; j <= M; j++)
					{
						float p = 2f * (float)Math.PI * j / M, s = (float)Math.Sin(kTheta[r]) * 0.5f;
						v.Add(new Vector3(s * (float)Math.Cos(p), (float)Math.Cos(kTheta[r]) * 0.5f + kOff[r], s * (float)Math.Sin(p)));
					}
				for (int r = 0; r + 1 < kTheta.Count; r++)
					for (int j = 0; j < M; j++)
					{
						int a = r * (M + 1) + j, b = a + M + 1;
						tri.AddRange(new int[] { a, b, b + 1, a, b + 1, a + 1 });
					}
			}
			for (int i = 0; i < tri.Count; i += 3)
			{
				Vector3 a = v[tri[i]], b = v[tri[i + 1]], c = v[tri[i + 2]], ctr = (a + b + c) / 3f;
				Vector3 kOut = type == PrimitiveType.Quad ? -Vector3.forward : type == PrimitiveType.Plane ? Vector3.up
					: type == PrimitiveType.Cube ? ctr : ctr - new Vector3(0f, Mathf.Clamp(ctr.y, -h, h), 0f);
				if (Vector3.Dot(Vector3.Cross(b - a, c - a), kOut) < 0f) { int t = tri[i + 1]; tri[i + 1] = tri[i + 2]; tri[i + 2] = t; }
			}
			Mesh m = new Mesh();
			m.name = type.ToString();
			m.vertices = v.ToArray();
			m.triangles = tri.ToArray();
			// No UVs or tangents are assigned. Unity's built-in primitive meshes carry UVs.
			m.RecalculateNormals();
			m.RecalculateBounds();
			return m;
		}
	}
}
