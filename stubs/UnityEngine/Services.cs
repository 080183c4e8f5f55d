// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Engine services: Time, Application, Screen, Input, SystemInfo, Debug, Resources, WWW, Physics, RenderSettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace UnityEngine
{
	/// <summary>Clocks advanced by StandIn.Frame.</summary>
	public sealed class Time
	{
		public static float time { get { return (float)StandIn.s_dTime; } }
		public static float deltaTime { get { return StandIn.s_fDeltaTime; } }
		public static float realtimeSinceStartup { get { return (float)StandIn.s_dRealtime; } }
		public static int frameCount { get { return StandIn.s_nFrameCount; } }
		public static float timeScale { get; set; } = 1f;
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

	/// <summary>Run-time data: always the editor, on this machine's platform; play mode set by StandIn.SetPlaying.</summary>
	public sealed class Application
	{
		internal static bool s_bPlaying;
		internal static string s_sDataPath = Directory.GetCurrentDirectory().Replace('\\', '/') + "/Assets";

		public static bool isPlaying { get { return s_bPlaying; } }
		/// <summary>
		/// Fixed at true in this stub, whereas a built Unity player reports false.
		/// </summary>
		public static bool isEditor { get { return true; } }
		public static RuntimePlatform platform { get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor; } }
		/// <summary>The project's Assets folder (set by the host through StandIn.DataPath).</summary>
		public static string dataPath { get { return s_sDataPath; } }
		/// <summary>
		/// A fixed string in this stub, whereas Unity reports the version of the engine actually
		/// running.
		/// </summary>
		public static string unityVersion { get { return "5.6.0f1"; } }
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>Opens nothing; the URL is only logged.</summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}

	/// <summary>Screen (game view) size and monitor resolution, set by the host through StandIn.</summary>
	public sealed class Screen
	{
		public static int width { get { return (int)StandIn.ScreenSize.x; } }
		public static int height { get { return (int)StandIn.ScreenSize.y; } }
		/// <summary>
		/// The refresh rate is fixed at 60 here, whereas Unity reports the monitor's actual rate.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = (int)StandIn.MonitorSize.x, height = (int)StandIn.MonitorSize.y, refreshRate = 60 }; } }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127, KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279, F1 = 282, F2 = 283, F3 = 284,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	/// <summary>Keyboard/mouse state set by the host (StandIn.SetKey, StandIn.MousePosition); a key is "down" for one frame.</summary>
	public sealed class Input
	{
		public static Vector3 mousePosition { get { return new Vector3(StandIn.MousePosition.x, StandIn.MousePosition.y, 0f); } }
		public static bool GetKey(KeyCode key) { return StandIn.s_kKeysHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return StandIn.s_kKeysDown.Contains(key); }
		public static bool anyKeyDown { get { return StandIn.s_kKeysDown.Count > 0; } }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
	}

	public sealed class SystemInfo
	{
		/// <summary>Stencil support as Unity 5 reports it: an int, 1 = supported.</summary>
		public static int supportsStencil { get { return 1; } }
		public static string deviceName { get { return Environment.MachineName; } }
		/// <summary>
		/// Derived here only from a hash of the machine name, so two machines with the same name
		/// get the same identifier, unlike Unity's hardware-based value.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); } }
	}

	/// <summary>Console output with "Log: ", "Warning: ", "Error: " prefixes; every line also goes to StandIn.Log.</summary>
	public sealed class Debug
	{
		static void Write(string s) { Console.WriteLine(s); lock (StandIn.Log) StandIn.Log.Add(s); }
		static string Text(object o) { return o == null ? "Null" : o.ToString(); }
		public static void Log(object message) { Write("Log: " + Text(message)); }
		/// <summary>
		/// The context object is dropped in this stub, whereas in Unity it links the console entry
		/// to that object.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write("Warning: " + Text(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write("Error: " + Text(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write("Error: " + exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		/// <summary>
		/// These draw nothing in this stub, whereas Unity draws the line or ray in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	/// <summary>Loads from every "Resources" folder under Application.dataPath (images, .wav) or through StandIn.AssetLoader.</summary>
	public sealed class Resources
	{
		static readonly Dictionary<string, Object> s_kCache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = StandIn.AssetLoader != null ? StandIn.AssetLoader(path, systemTypeInstance) : null;
			if (o != null && systemTypeInstance.IsInstanceOfType(o)) return o;
			string[] aDirs;
			try { aDirs = Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories); }
			catch (Exception) { return null; }
			foreach (string sDir in aDirs)
			{
				string sBase = Path.Combine(sDir, path), sFolder = Path.GetDirectoryName(sBase);
				if (!Directory.Exists(sFolder)) continue;
				foreach (string sFile in Directory.GetFiles(sFolder, Path.GetFileName(sBase) + ".*"))
				{
					if (Path.GetFileNameWithoutExtension(sFile) != Path.GetFileName(sBase)) continue;
					if (!s_kCache.TryGetValue(sFile, out o) || o == null) s_kCache[sFile] = o = StandIn.LoadAssetFile(sFile);
					if (o != null && systemTypeInstance.IsInstanceOfType(o)) return o;
				}
			}
			return null;
		}

		/// <summary>Nothing is unloaded; the operation is complete at once.</summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		/// <summary>All live objects of the type, inactive and non-scene ones included.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.AllLive().FindAll(o => type.IsInstanceOfType(o)).ToArray(); }
	}

	/// <summary>Reads file:// URLs and plain paths from disk; any other URL fails (no network).</summary>
	public class WWW : IDisposable
	{
		readonly byte[] m_aBytes;
		readonly string m_sError, m_sUrl;

		public WWW(string url)
		{
			m_sUrl = url;
			string sPath = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				sPath = url.Substring(7);
				if (!File.Exists(sPath)) sPath = Uri.UnescapeDataString(sPath);
			}
			else if (url.Contains("://"))
			{
				m_sError = "Couldn't resolve host name (no network in the stand-in)";
				m_aBytes = new byte[0];
				return;
			}
			try { m_aBytes = File.ReadAllBytes(sPath); }
			catch (Exception) { m_sError = "Couldn't open file " + sPath; m_aBytes = new byte[0]; }
		}

		public string url { get { return m_sUrl; } }
		public string error { get { return m_sError; } }
		public byte[] bytes { get { return m_aBytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_aBytes); } }
		/// <summary>
		/// The file is read synchronously in the constructor, so isDone is always true and progress
		/// always 1, whereas in Unity a download completes over later frames.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }

		/// <summary>A new texture decoded from the bytes on every call, as in Unity.</summary>
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(m_aBytes); return t; } }

		/// <summary>The bytes as a PCM .wav clip, or null.</summary>
		public AudioClip audioClip { get { return StandIn.LoadWav(m_aBytes, Path.GetFileNameWithoutExtension(m_sUrl)); } }

		/// <summary>Unity's escaping: '+' for blanks, lower-case hex.</summary>
		public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s, Encoding.UTF8); }

		/// <summary>
		/// Does nothing in this stub, whereas Unity's Dispose aborts a running download and frees
		/// its data.
		/// </summary>
		public void Dispose() { }
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, Exception innerException) : base(message, innerException) { }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	/// <summary>Ray casts against the colliders of active objects (box/sphere/capsule shapes, mesh triangles).</summary>
	public sealed class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance); }

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float fLen = direction.magnitude;
			if (fLen == 0f) return false;
			Vector3 d = direction / fLen;
			bool bHit = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				float t;
				Vector3 n;
				if (!c.enabled || !c.StandInRaycast(origin, d, out t, out n) || t > maxDistance || (bHit && t >= hitInfo.distance)) continue;
				bHit = true;
				hitInfo = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
			}
			return bHit;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>World-space ray (unit direction) test; t is the distance to the entry point. Rays starting inside miss.</summary>
		internal virtual bool StandInRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n) { t = 0f; n = Vector3.zero; return false; }

		/// <summary>Ray against a box given in this object's local space.</summary>
		internal bool RayBox(Vector3 o, Vector3 d, Vector3 kCenter, Vector3 kSize, out float t, out Vector3 n)
		{
			Transform tr = transform;
			Vector3 lo = tr.InverseTransformPoint(o), ld = tr.InverseTransformPoint(o + d) - lo;
			float fNear = float.NegativeInfinity, fFar = float.PositiveInfinity;
			int nAxis = 0;
			bool bInside = true;
			for (int i = 0; i < 3; i++)
			{
				float fMin = kCenter[i] - Math.Abs(kSize[i]) * 0.5f, fMax = kCenter[i] + Math.Abs(kSize[i]) * 0.5f;
				bInside &= lo[i] > fMin && lo[i] < fMax;
				if (ld[i] == 0f) { if (lo[i] < fMin || lo[i] > fMax) fFar = -1f; continue; }
				float a = (fMin - lo[i]) / ld[i], b = (fMax - lo[i]) / ld[i];
				if (a > b) { float s = a; a = b; b = s; }
				if (a > fNear) { fNear = a; nAxis = i; }
				if (b < fFar) fFar = b;
			}
			t = fNear;
			Vector3 ln = Vector3.zero;
			ln[nAxis] = ld[nAxis] > 0f ? -1f : 1f;
			n = tr.TransformDirection(ln);
			return !bInside && fNear <= fFar && fNear >= 0f;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;
		internal override bool StandInRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n) { return RayBox(o, d, center, size, out t, out n); }

		/// <summary>As in Unity, a box added to an object with a mesh (MeshFilter or SkinnedMeshRenderer) takes the mesh's bounds.</summary>
		internal void StandInFit()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			SkinnedMeshRenderer r = GetComponent<SkinnedMeshRenderer>();
			Mesh m = f != null ? f.sharedMesh : r != null ? r.sharedMesh : null;
			if (m == null) return;
			center = m.bounds.center;
			size = m.bounds.size;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		internal override bool StandInRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			Vector3 s = transform.lossyScale, c = transform.TransformPoint(center), oc = o - c;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r, fDisc = b * b - cc;
			t = fDisc < 0f ? -1f : -b - (float)Math.Sqrt(fDisc);
			n = (oc + d * t).normalized;
			return cc > 0f && t >= 0f;
		}
	}

	/// <summary>Capsule along local y, tested as its bounding box.</summary>
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>
		/// The hit test uses the capsule's bounding box, so a ray passing its rounded ends can hit
		/// here where Unity's capsule would be missed. The axis is always local y.
		/// </summary>
		internal override bool StandInRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n) { return RayBox(o, d, center, new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius), out t, out n); }
	}

	/// <summary>Mesh collider: front faces of the mesh triangles; the mesh defaults to the object's MeshFilter/SkinnedMeshRenderer mesh.</summary>
	public class MeshCollider : Collider
	{
		Mesh m_kMesh;
		bool m_bMeshSet;

		public Mesh sharedMesh
		{
			get
			{
				if (!m_bMeshSet && (object)m_kGameObject != null)
				{
					m_bMeshSet = true;
					MeshFilter f = GetComponent<MeshFilter>();
					SkinnedMeshRenderer r = GetComponent<SkinnedMeshRenderer>();
					m_kMesh = f != null ? f.sharedMesh : r != null ? r.sharedMesh : null;
				}
				return m_kMesh;
			}
			set { m_kMesh = value; m_bMeshSet = true; }
		}

		internal override bool StandInRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			t = float.PositiveInfinity;
			n = Vector3.zero;
			Mesh m = sharedMesh;
			if (m == null) return false;
			Vector3[] v = m.vertices;
			int[] tri = m.triangles;
			for (int i = 0; i < v.Length; i++) v[i] = transform.TransformPoint(v[i]);
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, nrm = Vector3.Cross(e1, e2);
				if (Vector3.Dot(nrm, d) >= 0f) continue;
				Vector3 p = Vector3.Cross(d, e2), s = o - a, q = Vector3.Cross(s, e1);
				float fInv = 1f / Vector3.Dot(e1, p), u = Vector3.Dot(s, p) * fInv, w = Vector3.Dot(d, q) * fInv, f = Vector3.Dot(e2, q) * fInv;
				if (u < 0f || w < 0f || u + w > 1f || f < 0f || f >= t) continue;
				t = f;
				n = nrm.normalized;
			}
			return !float.IsPositiveInfinity(t);
		}
	}

	public sealed class RenderSettings
	{
		public static bool fog { get; set; }
	}
}
