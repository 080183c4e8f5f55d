// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Renderers hold materials and give world bounds; cameras give real projections from their
// transform (looking along +Z, left-handed). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Bones per vertex used in skinning.</summary>
	public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

	/// <summary>What a camera clears before drawing.</summary>
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>Base of the renderers: materials and world bounds.</summary>
	public class Renderer : Component
	{
		private Material[] m_aMaterials = new Material[0];
		private readonly List<Material> m_aInstances = new List<Material>();

		public bool enabled { get; set; } = true;

		/// <summary>First shared material, or null.</summary>
		public Material sharedMaterial
		{
			get { return m_aMaterials.Length > 0 ? m_aMaterials[0] : null; }
			set
			{
				m_aMaterials = m_aMaterials.Length == 0 ? new Material[1] : (Material[])m_aMaterials.Clone();
				m_aMaterials[0] = value;
			}
		}

		/// <summary>All shared materials (copy).</summary>
		public Material[] sharedMaterials
		{
			get { return (Material[])m_aMaterials.Clone(); }
			set { m_aMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		/// <summary>First material, replaced by this renderer's own copy on first access.</summary>
		public Material material { get { return Instance(0); } set { sharedMaterial = value; } }

		/// <summary>All materials, each replaced by this renderer's own copy on first access.</summary>
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_aMaterials.Length; i++) Instance(i);
				return (Material[])m_aMaterials.Clone();
			}
			set { sharedMaterials = value; }
		}

		private Material Instance(int i)
		{
			if (i >= m_aMaterials.Length) return null;
			Material kMat = m_aMaterials[i];
			if (kMat == null || m_aInstances.Contains(kMat)) return kMat;
			kMat = new Material(kMat);
			kMat.name = m_aMaterials[i].name + " (Instance)";
			m_aMaterials = (Material[])m_aMaterials.Clone();
			m_aMaterials[i] = kMat;
			m_aInstances.Add(kMat);
			return kMat;
		}

		/// <summary>World axis-aligned box around the mesh bounds placed by the transform.</summary>
		public Bounds bounds
		{
			get
			{
				Transform kSpace;
				Bounds kLocal = StandInLocalBounds(out kSpace);
				Vector3 e = kLocal.extents;
				Bounds kWorld = new Bounds(kSpace.TransformPoint(kLocal.center - e), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 c = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
					kWorld.Encapsulate(kSpace.TransformPoint(kLocal.center + c));
				}
				return kWorld;
			}
		}

		/// <summary>Stand-in: local box and the transform it is relative to.</summary>
		internal virtual Bounds StandInLocalBounds(out Transform kSpace)
		{
			kSpace = transform;
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	/// <summary>Holds the mesh a MeshRenderer shows.</summary>
	public sealed class MeshFilter : Component
	{
		private Mesh m_kMesh;
		private bool m_bOwnMesh;

		public Mesh sharedMesh { get { return m_kMesh; } set { m_kMesh = value; m_bOwnMesh = false; } }

		/// <summary>This filter's own copy of the shared mesh, made on first access.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_kMesh != null && !m_bOwnMesh)
				{
					string sName = m_kMesh.name;
					m_kMesh = Object.Instantiate(m_kMesh);
					m_kMesh.name = sName + " Instance";
					m_bOwnMesh = true;
				}
				return m_kMesh;
			}
			set { m_kMesh = value; m_bOwnMesh = true; }
		}
	}

	/// <summary>Shows the MeshFilter's mesh of the same object.</summary>
	public sealed class MeshRenderer : Renderer
	{
		internal override Bounds StandInLocalBounds(out Transform kSpace)
		{
			kSpace = transform;
			MeshFilter kFilter = GetComponent<MeshFilter>();
			return kFilter != null && kFilter.sharedMesh != null ? kFilter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	/// <summary>Shows a mesh deformed by bones. Bounds come from localBounds (default: the mesh bounds) around rootBone or this transform.</summary>
	public sealed class SkinnedMeshRenderer : Renderer
	{
		private Transform[] m_aBones = new Transform[0];
		private Bounds m_kLocalBounds;
		private bool m_bLocalBoundsSet;

		public Mesh sharedMesh { get; set; }
		public Transform rootBone { get; set; }
		public SkinQuality quality { get; set; } = SkinQuality.Auto;

		/// <summary>Bone transforms, indexed by BoneWeight (copy).</summary>
		public Transform[] bones
		{
			get { return (Transform[])m_aBones.Clone(); }
			set { m_aBones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
		}

		/// <summary>Box relative to rootBone (or this transform); the mesh bounds until set.</summary>
		public Bounds localBounds
		{
			get { return m_bLocalBoundsSet ? m_kLocalBounds : (sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero)); }
			set { m_kLocalBounds = value; m_bLocalBoundsSet = true; }
		}

		internal override Bounds StandInLocalBounds(out Transform kSpace)
		{
			kSpace = rootBone != null ? rootBone : transform;
			return localBounds;
		}
	}

	/// <summary>A view into the scene. Projection math is real; Render only sends OnPreRender/OnPostRender.</summary>
	public sealed class Camera : Behaviour
	{
		private float m_fAspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		[Obsolete("use Camera.fieldOfView instead.")]
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		/// <summary>Normalised viewport rectangle on the screen.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }

		/// <summary>The camera being rendered (only during Render).</summary>
		public static Camera current { get; private set; }

		/// <summary>Enabled cameras of active objects, by depth.</summary>
		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c != null && c.enabled && c.gameObject.activeInHierarchy).OrderBy(c => c.depth).ToArray(); }
		}

		/// <summary>First enabled camera tagged "MainCamera", or null.</summary>
		public static Camera main
		{
			get { return allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera"); }
		}

		/// <summary>Viewport rectangle in pixels of the screen (or of targetTexture).</summary>
		public Rect pixelRect
		{
			get
			{
				float fW = targetTexture != null ? targetTexture.width : Screen.width;
				float fH = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin), x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
				return new Rect(x0 * fW, y0 * fH, Math.Max(x1 - x0, 0f) * fW, Math.Max(y1 - y0, 0f) * fH);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		/// <summary>Width / height; the pixel rectangle's unless set.</summary>
		public float aspect
		{
			get
			{
				if (m_fAspect > 0f) return m_fAspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_fAspect = value; }
		}

		/// <summary>Back to the pixel rectangle's aspect.</summary>
		public void ResetAspect() { m_fAspect = -1f; }

		// Half the view height at distance fZ in front of the camera.
		private float HalfHeight(float fZ)
		{
			return orthographic ? orthographicSize : fZ * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		/// <summary>Viewport position (0..1 across the view) of a world point; z is its distance along the view axis.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(l.z);
			return new Vector3(0.5f + l.x / (2f * h * aspect), 0.5f + l.y / (2f * h), l.z);
		}

		/// <summary>World point at viewport position (x, y) and distance z along the view axis.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 l = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * l;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		/// <summary>Pixel position (from the bottom left) of a world point; z is its distance along the view axis.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		/// <summary>World point at pixel (x, y) and distance z along the view axis.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		/// <summary>Ray from the near plane through the pixel.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 kOrigin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(kOrigin, orthographic ? transform.forward : (kOrigin - transform.position).normalized);
		}

		/// <summary>Nothing is drawn: sends OnPreRender then OnPostRender to the MonoBehaviours of this object.</summary>
		public void Render()
		{
			Camera kPrevious = current;
			current = this;
			try
			{
				Send("OnPreRender");
				Send("OnPostRender");
			}
			finally
			{
				current = kPrevious;
			}
		}

		// Calls a parameterless method by name on enabled MonoBehaviours (in edit mode only [ExecuteInEditMode] ones).
		private void Send(string sMethod)
		{
			foreach (MonoBehaviour k in GetComponents<MonoBehaviour>())
			{
				if (k == null || !k.enabled) continue;
				if (!Application.isPlaying && !k.GetType().IsDefined(typeof(ExecuteInEditMode), true)) continue;
				MethodInfo m = k.GetType().GetMethod(sMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m != null) m.Invoke(k, null);
			}
		}
	}
}
