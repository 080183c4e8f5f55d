// Stand-in for Unity's UnityEditor API (not Unity's code): only what the plug-in calls.
// Editor windows, inspectors, the scene view and the editor attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	/// <summary>An editor window. Opened windows are kept in creation order (EditorStandIn.Windows).</summary>
	public class EditorWindow : ScriptableObject
	{
		internal static readonly List<EditorWindow> s_kOpen = new List<EditorWindow>();
		static EditorWindow s_kFocused;
		GUIContent m_kTitle = new GUIContent("");

		public Rect position { get; set; } = new Rect(0, 0, 640, 480);
		public Vector2 minSize { get; set; }
		public Vector2 maxSize { get; set; } = new Vector2(4000, 4000);
		public bool wantsMouseMove { get; set; }
		public bool autoRepaintOnSceneChange { get; set; }
		public GUIContent titleContent { get { return m_kTitle; } set { m_kTitle = value ?? new GUIContent(""); } }
		public string title { get { return m_kTitle.text; } set { m_kTitle = new GUIContent(value); } }
		/// <summary>Non-public as in Unity (read through reflection by the plug-in). Windows here float: false.</summary>
		internal bool docked { get; set; }
		internal bool m_bUtility;

		/// <summary>The window with keyboard focus, or null.</summary>
		public static EditorWindow focusedWindow { get { return s_kFocused ? s_kFocused : null; } }

		/// <summary>The first open window of type t, else a new one (Awake/OnEnable run once), shown; focused when focus is true.</summary>
		public static EditorWindow GetWindow(Type t, bool utility = false, string title = null, bool focus = true)
		{
			EditorWindow w = s_kOpen.Find(x => x && t.IsInstanceOfType(x));
			if (!w)
			{
				w = (EditorWindow)CreateInstance(t);
				w.m_bUtility = utility;
				w.Show();
			}
			if (title != null) w.title = title;
			if (focus) w.Focus();
			return w;
		}
		public static T GetWindow<T>() where T : EditorWindow { return (T)GetWindow(typeof(T)); }
		public static T GetWindow<T>(string title) where T : EditorWindow { return (T)GetWindow(typeof(T), false, title); }
		public static T GetWindow<T>(bool utility, string title) where T : EditorWindow { return (T)GetWindow(typeof(T), utility, title); }
		public static T GetWindow<T>(bool utility, string title, bool focus) where T : EditorWindow { return (T)GetWindow(typeof(T), utility, title, focus); }

		public void Show() { if (this && !s_kOpen.Contains(this)) { s_kOpen.Add(this); StandInOpened(); } }
		public void ShowUtility() { m_bUtility = true; Show(); }
		public void ShowPopup() { Show(); }
		public void ShowAuxWindow() { Show(); }

		/// <summary>Destroys the window (OnDisable, OnDestroy) and removes it from the open list; a focused window
		/// hands the focus on to the last opened window still open.</summary>
		public void Close()
		{
			bool bFocused = s_kFocused == this;
			if (bFocused) s_kFocused = null;
			if (s_kOpen.Remove(this)) StandInClosed();
			DestroyImmediate(this);
			// As in Unity, keyboard focus goes on to another open window (here the last opened one).
			EditorWindow[] aOpen = EditorStandIn.Windows;
			if (bFocused && aOpen.Length > 0) aOpen[aOpen.Length - 1].Focus();
		}

		/// <summary>Gives the window focus: the previously focused window gets OnLostFocus, this one OnFocus.</summary>
		public void Focus()
		{
			if (!this || s_kFocused == this) return;
			EditorWindow kOld = focusedWindow;
			s_kFocused = this;
			if (kOld) EditorStandIn.Send(kOld, "OnLostFocus");
			EditorStandIn.Send(this, "OnFocus");
			StandInFocused();
		}

		/// <summary>Nothing is drawn between host passes: does nothing.</summary>
		public void Repaint() { }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal virtual void StandInOpened() { }
		internal virtual void StandInClosed() { }
		internal virtual void StandInFocused() { }
	}

	// Built-in windows that the plug-in finds by type name through reflection.
	internal class GameView : EditorWindow { }
	internal class HierarchyWindow : EditorWindow { }
	internal class InspectorWindow : EditorWindow { }

	/// <summary>A scene view; open ones are listed in sceneViews. Its camera looks from pivot along rotation.</summary>
	public class SceneView : EditorWindow
	{
		public delegate void OnSceneFunc(SceneView sceneView);
		public static OnSceneFunc onSceneGUIDelegate;
		static readonly ArrayList s_aSceneViews = new ArrayList();
		static SceneView s_kLast;
		Camera m_kCamera;

		public static ArrayList sceneViews { get { return s_aSceneViews; } }
		public static SceneView lastActiveSceneView { get { return s_kLast ? s_kLast : null; } }
		public Vector3 pivot { get; set; }
		public Quaternion rotation { get; set; } = Quaternion.identity;

		/// <summary>A hidden camera, made on first use.</summary>
		public Camera camera
		{
			get
			{
				if (!m_kCamera)
				{
					GameObject go = new GameObject("SceneCamera");
					go.hideFlags = HideFlags.HideAndDontSave;
					m_kCamera = go.AddComponent<Camera>();
				}
				m_kCamera.transform.rotation = rotation;
				m_kCamera.transform.position = pivot - rotation * Vector3.forward * 10f;
				return m_kCamera;
			}
		}

		public static void RepaintAll() { }

		/// <summary>Ray through a GUI point of the view: 60° vertical field of view, eye 10 units behind the pivot.</summary>
		internal Ray GUIPointToRay(Vector2 p)
		{
			Rect r = position;
			float fTan = Mathf.Tan(30f * Mathf.Deg2Rad);
			float fH = r.height > 0 ? r.height : 1, fW = r.width > 0 ? r.width : 1;
			Vector3 d = new Vector3((p.x / fW * 2f - 1f) * fTan * fW / fH, (1f - p.y / fH * 2f) * fTan, 1f);
			return new Ray(pivot - rotation * Vector3.forward * 10f, rotation * d.normalized);
		}

		internal override void StandInOpened() { s_aSceneViews.Add(this); s_kLast = this; }
		internal override void StandInClosed()
		{
			s_aSceneViews.Remove(this);
			if (s_kLast == this) s_kLast = s_aSceneViews.Count > 0 ? (SceneView)s_aSceneViews[0] : null;
			if (m_kCamera) DestroyImmediate(m_kCamera.gameObject);
		}
		internal override void StandInFocused() { s_kLast = this; }
	}

	/// <summary>Base of custom inspectors. Made with CreateEditor: target is set before OnEnable.</summary>
	public class Editor : ScriptableObject
	{
		public Object target { get; set; }
		public Object[] targets { get { return new Object[] { target }; } }

		public virtual void OnInspectorGUI() { DrawDefaultInspector(); }
		/// <summary>No default inspector here: draws nothing, returns false.</summary>
		public bool DrawDefaultInspector() { return false; }
		public void Repaint() { }

		/// <summary>An inspector for the object: its [CustomEditor] class (or editorType), else a plain Editor.</summary>
		public static Editor CreateEditor(Object targetObject, Type editorType = null)
		{
			if (targetObject == null) return null;
			Editor e = (Editor)Activator.CreateInstance(editorType ?? EditorStandIn.FindCustomEditor(targetObject.GetType()) ?? typeof(Editor), true);
			e.target = targetObject;
			EditorStandIn.Send(e, "Awake");
			EditorStandIn.Send(e, "OnEnable");
			return e;
		}
	}

	/// <summary>A property of a serialized object (declared by the inspector, not used).</summary>
	public class SerializedProperty { }

	/// <summary>Names the inspected type of a custom Editor.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class CustomEditor : Attribute
	{
		internal Type m_InspectedType;
		internal bool m_EditorForChildClasses;
		public CustomEditor(Type inspectedType) { m_InspectedType = inspectedType; }
		public CustomEditor(Type inspectedType, bool editorForChildClasses) { m_InspectedType = inspectedType; m_EditorForChildClasses = editorForChildClasses; }
	}

	/// <summary>Puts a static method in the main menu (EditorApplication.ExecuteMenuItem runs it).</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class MenuItem : Attribute
	{
		public string menuItem;
		public bool validate;
		public int priority;
		public MenuItem(string itemName) : this(itemName, false, 1000) { }
		public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, 1000) { }
		public MenuItem(string itemName, bool isValidateFunction, int priority) { menuItem = itemName; validate = isValidateFunction; this.priority = priority; }
	}

	/// <summary>The class's static constructor runs when the editor loads (the host runs it).</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class InitializeOnLoad : Attribute { }
}
