// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Component, Behaviour, MonoBehaviour (coroutines, Invoke), yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Base class for everything attached to a GameObject.</summary>
	public class Component : Object
	{
		internal GameObject m_kGameObject;

		public GameObject gameObject { get { return m_kGameObject; } }
		public Transform transform { get { return (object)m_kGameObject != null ? m_kGameObject.m_kTransform : null; } }
		public string tag { get { return m_kGameObject.tag; } set { m_kGameObject.tag = value; } }
		public bool CompareTag(string tag) { return m_kGameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return m_kGameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_kGameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_kGameObject.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return m_kGameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_kGameObject.GetComponents<T>(); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) { return m_kGameObject.GetComponentsInChildren(t, includeInactive); }
		public Component[] GetComponentsInChildren(Type t) { return m_kGameObject.GetComponentsInChildren(t, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_kGameObject.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_kGameObject.GetComponentsInChildren<T>(false); }
		public Component GetComponentInChildren(Type t) { return m_kGameObject.GetComponentInChildren(t); }
		public T GetComponentInChildren<T>() { return m_kGameObject.GetComponentInChildren<T>(); }

		/// <summary>Called by StandIn.Frame on every component of an active GameObject, after the script messages (Animation/AudioSource advance playback here).</summary>
		internal virtual void StandInTick(float dt) { }
	}

	/// <summary>A component that can be enabled or disabled.</summary>
	public class Behaviour : Component
	{
		internal bool m_bEnabled = true;

		/// <summary>Enabling/disabling a script sends OnEnable/OnDisable as in Unity.</summary>
		public bool enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value) return;
				m_bEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb == null || (object)m_kGameObject == null || !m_kGameObject.activeInHierarchy) return;
				if (value) StandIn.Activate(mb); else StandIn.Deactivate(mb, false);
			}
		}

		public bool isActiveAndEnabled { get { return m_bEnabled && (object)m_kGameObject != null && m_kGameObject.activeInHierarchy; } }
	}

	/// <summary>Base class for scripts; messages (Awake, Start, Update, ...) are called by reflection.</summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_bAwoken, m_bStarted, m_bOnEnabled;
		internal readonly List<Coroutine> m_kCoroutines = new List<Coroutine>();
		internal readonly List<Coroutine> m_kInvokes = new List<Coroutine>();

		public bool useGUILayout { get; set; } = true;

		/// <summary>Starts a coroutine; it runs up to its first yield at once.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = StandIn.FindMethod(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Begin((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }), methodName);
		}

		Coroutine Begin(IEnumerator routine, string sName)
		{
			if (routine == null) return null;
			if (!m_kGameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_kOwner = this;
			c.m_kRoutine = routine;
			c.m_sMethod = sName;
			c.m_kStack.Push(routine);
			m_kCoroutines.Add(c);
			StandIn.Step(c);
			return c;
		}

		/// <summary>Stops the coroutine started with this enumerator.</summary>
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_kCoroutines.ToArray()) if (c.m_kRoutine == routine) StandIn.Finish(c); }

		/// <summary>Stops the coroutines started by name (as in Unity, not those started with an IEnumerator).</summary>
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_kCoroutines.ToArray()) if (c.m_sMethod == methodName) StandIn.Finish(c); }

		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_kOwner == this) StandIn.Finish(routine); }

		public void StopAllCoroutines() { foreach (Coroutine c in m_kCoroutines.ToArray()) StandIn.Finish(c); }

		/// <summary>Calls the method after time seconds (play mode frames).</summary>
		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Coroutine c = new Coroutine();
			c.m_kOwner = this;
			c.m_sMethod = methodName;
			c.m_dWaitUntil = StandIn.s_dTime + time;
			c.m_fRepeat = repeatRate;
			m_kInvokes.Add(c);
		}

		public void CancelInvoke() { m_kInvokes.Clear(); }
		public void CancelInvoke(string methodName) { m_kInvokes.RemoveAll(c => c.m_sMethod == methodName); }
		public bool IsInvoking() { return m_kInvokes.Count > 0; }
		public bool IsInvoking(string methodName) { return m_kInvokes.Exists(c => c.m_sMethod == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	/// <summary>Base class of the objects a coroutine can yield.</summary>
	public class YieldInstruction { }

	/// <summary>Suspends a coroutine for the given scaled time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_fSeconds;
		public WaitForSeconds(float seconds) { m_fSeconds = seconds; }
	}

	/// <summary>A running coroutine (also used for pending Invoke calls).</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_kOwner;
		internal IEnumerator m_kRoutine;
		internal string m_sMethod;
		internal readonly Stack<IEnumerator> m_kStack = new Stack<IEnumerator>();
		internal double m_dWaitUntil;
		internal float m_fRepeat;
		internal Coroutine m_kWaitFor, m_kWaiter;
		internal int m_nLastFrame = -1;
		internal bool m_bDone;
		internal Coroutine() { }
	}

	/// <summary>An asynchronous operation; in the stand-in every operation is already complete.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}
}
