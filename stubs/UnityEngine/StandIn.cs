// Stand-in for Unity's UnityEngine API (not Unity's code): the host's side of the engine
// (play mode, frames, scene registry, log, screen/mouse/keys) and the message plumbing of the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static partial class StandIn
	{
		/// <summary>Every live GameObject in creation order.</summary>
		internal static readonly List<GameObject> Scene = new List<GameObject>();
		internal static readonly List<Object> s_kPendingDestroy = new List<Object>();
		internal static readonly HashSet<KeyCode> s_kKeysHeld = new HashSet<KeyCode>(), s_kKeysDown = new HashSet<KeyCode>();
		internal static double s_dTime, s_dRealtime;
		internal static float s_fDeltaTime;
		internal static int s_nFrameCount;
		static readonly Dictionary<(Type, string), MethodInfo> s_kMethods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Hook for UnityEditor's AssetDatabase stand-in: (path as given to Resources.Load, without extension; type) → asset or null. Asked before the disk.</summary>
		internal static Func<string, Type, Object> AssetLoader;

		/// <summary>Debug output lines ("Log: …", "Warning: …", "Error: …"); the host drains it.</summary>
		public static readonly List<string> Log = new List<string>();

		/// <summary>Application.dataPath (the project's Assets folder).</summary>
		public static string DataPath { get { return Application.s_sDataPath; } set { Application.s_sDataPath = value.Replace('\\', '/').TrimEnd('/'); } }

		/// <summary>Input.mousePosition (pixels, origin bottom-left).</summary>
		public static Vector2 MousePosition { get; set; }

		/// <summary>Screen.width/height (game view).</summary>
		public static Vector2 ScreenSize { get; set; } = new Vector2(1280f, 720f);

		/// <summary>Screen.currentResolution (the monitor).</summary>
		public static Vector2 MonitorSize { get; set; } = new Vector2(1920f, 1080f);

		/// <summary>Presses or releases a key (KeyCode.Mouse0.. for mouse buttons); a press is "down" until the end of the next Frame.</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && s_kKeysHeld.Add(key)) s_kKeysDown.Add(key);
			if (!pressed) s_kKeysHeld.Remove(key);
		}

		/// <summary>Live root objects in creation order.</summary>
		public static IEnumerable<GameObject> Roots { get { return Scene.FindAll(g => (object)g.m_kTransform.m_kParent == null); } }

		/// <summary>Object by hierarchy path "Root/Child/…" (inactive objects included), or null.</summary>
		public static GameObject Find(string path)
		{
			string[] a = path.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (GameObject g in Roots)
			{
				if (g.m_sName != a[0]) continue;
				Transform t = a.Length == 1 ? g.m_kTransform : g.m_kTransform.Find(a[1]);
				if (t != null) return t.m_kGameObject;
			}
			return null;
		}

		/// <summary>Enters play mode (Awake/OnEnable for the scripts of active objects not awakened yet) or leaves it (OnApplicationQuit, then a flag flip: nothing is reset).</summary>
		public static void SetPlaying(bool playing)
		{
			if (playing == Application.s_bPlaying) return;
			if (!playing)
			{
				foreach (MonoBehaviour mb in Behaviours(true)) Message(mb, "OnApplicationQuit");
				FlushDestroy();
				Application.s_bPlaying = false;
				return;
			}
			Application.s_bPlaying = true;
			foreach (GameObject g in Roots) if (g.activeInHierarchy) Walk(g, true, true);
		}

		/// <summary>
		/// One frame of dt seconds: clocks; Start (first frame of a script), Update; in play mode coroutines and Invoke;
		/// StandInTick on the components of active objects; LateUpdate; in play mode the enabled cameras render by depth
		/// (OnPreRender/OnPostRender), then OnGUI (one RunGUIFrame when a script has OnGUI);
		/// then objects passed to Destroy are destroyed. In edit mode only [ExecuteInEditMode] scripts get messages.
		/// </summary>
		public static void Frame(float dt)
		{
			s_nFrameCount++;
			s_fDeltaTime = dt * Time.timeScale;
			s_dTime += s_fDeltaTime;
			s_dRealtime += dt;
			List<MonoBehaviour> kAll = Behaviours(false), kRun = kAll.FindAll(Running);
			foreach (MonoBehaviour mb in kRun) if (!mb.m_bStarted && Running(mb)) { mb.m_bStarted = true; Message(mb, "Start"); }
			foreach (MonoBehaviour mb in kRun) if (Running(mb)) Message(mb, "Update");
			if (Application.s_bPlaying)
				foreach (MonoBehaviour mb in kAll)
				{
					foreach (Coroutine c in mb.m_kCoroutines.ToArray())
					{
						if (c.m_bDone || c.m_nLastFrame == s_nFrameCount || mb.m_bDestroyed || !mb.m_kGameObject.activeInHierarchy) continue;
						if (c.m_kWaitFor != null && !c.m_kWaitFor.m_bDone) continue;
						c.m_kWaitFor = null;
						if (s_dTime >= c.m_dWaitUntil) Step(c);
					}
					foreach (Coroutine c in mb.m_kInvokes.ToArray())
					{
						if (s_dTime < c.m_dWaitUntil || mb.m_bDestroyed || !mb.m_kInvokes.Contains(c)) continue;
						if (c.m_fRepeat > 0f) c.m_dWaitUntil += c.m_fRepeat; else mb.m_kInvokes.Remove(c);
						Call(mb, FindMethod(mb.GetType(), c.m_sMethod), null);
					}
				}
			foreach (GameObject g in Scene.ToArray())
				if (!g.m_bDestroyed && g.activeInHierarchy)
					foreach (Component c in g.m_kComponents.ToArray()) if (!c.m_bDestroyed) c.StandInTick(s_fDeltaTime);
			foreach (MonoBehaviour mb in kRun) if (Running(mb)) Message(mb, "LateUpdate");
			if (Application.s_bPlaying)
			{
				foreach (Camera k in Camera.allCameras) k.Render();
				List<MonoBehaviour> kGUI = Behaviours(true).FindAll(mb => FindMethod(mb.GetType(), "OnGUI") != null);
				if (kGUI.Count > 0) RunGUIFrame(() => { foreach (MonoBehaviour mb in kGUI) if (Running(mb)) RunOnGUI(mb); });
			}
			FlushDestroy();
			s_kKeysDown.Clear();
		}

		/// <summary>Calls OnGUI of one script (exceptions are logged).</summary>
		internal static void RunOnGUI(MonoBehaviour mb) { Message(mb, "OnGUI"); }

		static void FlushDestroy()
		{
			Object[] a = s_kPendingDestroy.ToArray();
			s_kPendingDestroy.Clear();
			foreach (Object o in a) Object.DestroyImmediate(o);
		}

		/// <summary>Scripts on active objects in scene order; bRunning: only those that currently get messages.</summary>
		static List<MonoBehaviour> Behaviours(bool bRunning)
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject g in Scene)
				if (g.activeInHierarchy)
					foreach (Component c in g.m_kComponents)
						if (c is MonoBehaviour && (!bRunning || Running((MonoBehaviour)c))) l.Add((MonoBehaviour)c);
			return l;
		}

		/// <summary>Whether scripts of this class get messages now: play mode, or [ExecuteInEditMode].</summary>
		internal static bool Runs(MonoBehaviour mb) { return Application.s_bPlaying || mb.GetType().IsDefined(typeof(ExecuteInEditMode), false); }

		/// <summary>Awake-ed, enabled, on an active object, and allowed to run in the current mode.</summary>
		internal static bool Running(MonoBehaviour mb) { return !mb.m_bDestroyed && mb.m_bAwoken && mb.m_bEnabled && mb.m_kGameObject.activeInHierarchy && Runs(mb); }

		/// <summary>The object (and its active descendants) just became active or inactive in the hierarchy.</summary>
		internal static void ActiveChanged(GameObject g) { Walk(g, g.activeInHierarchy, true); }

		/// <summary>Sends Awake/OnEnable to the scripts of a new active hierarchy (Instantiate).</summary>
		internal static void Activate(GameObject g) { if (g.activeInHierarchy) Walk(g, true, true); }

		static void Walk(GameObject g, bool bActive, bool bRoot)
		{
			if (!bRoot && !g.m_bActiveSelf) return;
			foreach (Component c in g.m_kComponents.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				if (bActive) Activate(mb); else Deactivate(mb, true);
			}
			foreach (Transform t in g.m_kTransform.m_kChildren.ToArray()) Walk(t.m_kGameObject, bActive, false);
		}

		/// <summary>Awake (once) and OnEnable (when enabled) for a script whose object is active, if it runs in this mode.</summary>
		internal static void Activate(MonoBehaviour mb)
		{
			if (mb.m_bDestroyed || !Runs(mb)) return;
			if (!mb.m_bAwoken) { mb.m_bAwoken = true; Message(mb, "Awake"); }
			if (mb.m_bEnabled && !mb.m_bOnEnabled && !mb.m_bDestroyed && mb.m_kGameObject.activeInHierarchy) { mb.m_bOnEnabled = true; Message(mb, "OnEnable"); }
		}

		/// <summary>OnDisable if OnEnable was sent; bStopCoroutines when the object goes inactive or is destroyed.</summary>
		internal static void Deactivate(MonoBehaviour mb, bool bStopCoroutines)
		{
			if (bStopCoroutines) foreach (Coroutine c in mb.m_kCoroutines.ToArray()) Finish(c);
			if (mb.m_bOnEnabled) { mb.m_bOnEnabled = false; Message(mb, "OnDisable"); }
		}

		/// <summary>Calls the parameterless instance method of that name (any access level, declared in a class derived from the Unity base) if the object has one; an IEnumerator result starts as a coroutine; exceptions are logged as Unity does. Returns whether the method exists.</summary>
		internal static bool Message(Object o, string sName)
		{
			MethodInfo m = FindMethod(o.GetType(), sName);
			if (m == null || m.GetParameters().Length != 0) return false;
			object r = Call(o, m, null);
			if (r is IEnumerator && o is MonoBehaviour) ((MonoBehaviour)o).StartCoroutine((IEnumerator)r);
			return true;
		}

		static object Call(Object o, MethodInfo m, object[] aArgs)
		{
			if (m == null) return null;
			try { return m.Invoke(o, aArgs); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException, o); return null; }
		}

		/// <summary>Instance method by name on the type or its bases up to the Unity base classes (fewest parameters first), cached.</summary>
		internal static MethodInfo FindMethod(Type type, string sName)
		{
			(Type, string) sKey = (type, sName);
			MethodInfo kFound;
			if (s_kMethods.TryGetValue(sKey, out kFound)) return kFound;
			for (Type t = type; kFound == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == sName && (kFound == null || m.GetParameters().Length < kFound.GetParameters().Length)) kFound = m;
			s_kMethods[sKey] = kFound;
			return kFound;
		}

		/// <summary>Runs a coroutine until its next yield: null/WWW/AsyncOperation = next frame, WaitForSeconds = scaled time, IEnumerator = nested, Coroutine = until it ends (the waiter resumes as soon as it does).</summary>
		internal static void Step(Coroutine c)
		{
			c.m_nLastFrame = s_nFrameCount;
			while (!c.m_bDone)
			{
				if (c.m_kStack.Count == 0)
				{
					Finish(c);
					Coroutine w = c.m_kWaiter;
					if (w != null && !w.m_bDone && w.m_kWaitFor == c) { w.m_kWaitFor = null; Step(w); }
					return;
				}
				IEnumerator e = c.m_kStack.Peek();
				bool bMore;
				try { bMore = e.MoveNext(); }
				catch (Exception x) { Debug.LogException(x, c.m_kOwner); Finish(c); return; }
				if (c.m_bDone) return;
				if (!bMore) { c.m_kStack.Pop(); continue; }
				object y = e.Current;
				if (y is WaitForSeconds) { c.m_dWaitUntil = s_dTime + ((WaitForSeconds)y).m_fSeconds; return; }
				if (y is IEnumerator) { c.m_kStack.Push((IEnumerator)y); continue; }
				if (y is Coroutine && !((Coroutine)y).m_bDone) { c.m_kWaitFor = (Coroutine)y; c.m_kWaitFor.m_kWaiter = c; return; }
				if (!(y is Coroutine)) return;
			}
		}

		internal static void Finish(Coroutine c)
		{
			c.m_bDone = true;
			c.m_kOwner.m_kCoroutines.Remove(c);
		}

		/// <summary>Reads an asset file: .png/.jpg/.jpeg → Texture2D, .wav → AudioClip; other files → null. Named after the file.</summary>
		internal static Object LoadAssetFile(string sFile)
		{
			string sExt = Path.GetExtension(sFile).ToLowerInvariant(), sName = Path.GetFileNameWithoutExtension(sFile);
			if (sExt == ".png" || sExt == ".jpg" || sExt == ".jpeg")
			{
				Texture2D t = new Texture2D(2, 2);
				if (!t.LoadImage(File.ReadAllBytes(sFile))) return null;
				t.name = sName;
				return t;
			}
			return sExt == ".wav" ? LoadWav(File.ReadAllBytes(sFile), sName) : null;
		}

		/// <summary>PCM 16-bit RIFF/WAVE bytes → AudioClip (AudioClip.Create + SetData), else null.</summary>
		internal static AudioClip LoadWav(byte[] a, string sName)
		{
			if (a == null || a.Length < 12 || Encoding.ASCII.GetString(a, 0, 4) != "RIFF" || Encoding.ASCII.GetString(a, 8, 4) != "WAVE") return null;
			int nFormat = 0, nChannels = 0, nRate = 0, nBits = 0;
			for (int p = 12; p + 8 <= a.Length;)
			{
				string sId = Encoding.ASCII.GetString(a, p, 4);
				int n = BitConverter.ToInt32(a, p + 4), d = p + 8;
				if (n < 0) return null;
				if (sId == "fmt " && d + 16 <= a.Length)
				{
					nFormat = BitConverter.ToUInt16(a, d);
					nChannels = BitConverter.ToInt16(a, d + 2);
					nRate = BitConverter.ToInt32(a, d + 4);
					nBits = BitConverter.ToInt16(a, d + 14);
				}
				else if (sId == "data")
				{
					if ((nFormat != 1 && nFormat != 0xFFFE) || nBits != 16 || nChannels <= 0) return null;
					int nCount = Math.Min(n, a.Length - d) / 2 / nChannels * nChannels;
					float[] f = new float[nCount];
					for (int i = 0; i < nCount; i++) f[i] = BitConverter.ToInt16(a, d + 2 * i) / 32768f;
					AudioClip kClip = AudioClip.Create(sName, nCount / nChannels, nChannels, nRate, false);
					kClip.SetData(f, 0);
					return kClip;
				}
				p = d + n + (n & 1);
			}
			return null;
		}
	}
}
