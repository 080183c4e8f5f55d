// Stand-in for Unity's UnityEditor API (not Unity's code): the host-facing surface of the editor stand-in.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	/// <summary>
	/// What a host (playing the Unity editor's part) reads and drives: the output lines (dialogs, progress bars,
	/// menus, drags), scripted dialog answers, the prefs file, open windows and inspectors, selection delivery,
	/// the current drag, the editor clock, assets and layer names.
	/// </summary>
	public static partial class EditorStandIn
	{
		static readonly Queue<string> s_kAnswers = new Queue<string>();
		internal static double s_dTimeOffset;

		/// <summary>Lines written by the editor: "Dialog: title | message | buttons -> answer", "Progress: ...",
		/// "SaveFilePanel: ...", "Menu: path", "Drag: accepted". The host prints and clears them.</summary>
		public static readonly List<string> Output = new List<string>();

		/// <summary>Returns the output lines and clears them.</summary>
		public static string[] TakeOutput() { string[] a = Output.ToArray(); Output.Clear(); return a; }

		internal static void Print(string sLine) { Output.Add(sLine); }

		/// <summary>EditorPrefs live in this file from now on (read on next use, rewritten on each change).</summary>
		public static void SetPrefsFile(string path) { EditorPrefs.UseFile(path); }

		/// <summary>Queues the answer to the next dialog (a button text) or file panel (a path; "" = cancel).
		/// Unscripted, DisplayDialog answers ok, DisplayDialogComplex 0 and the panels "".</summary>
		public static void Answer(string buttonText) { s_kAnswers.Enqueue(buttonText ?? ""); }

		/// <summary>The answers not yet used.</summary>
		public static string[] PendingAnswers { get { return s_kAnswers.ToArray(); } }

		internal static string TakeAnswer() { return s_kAnswers.Count > 0 ? s_kAnswers.Dequeue() : null; }

		/// <summary>The open editor windows in the order they were opened.</summary>
		public static EditorWindow[] Windows { get { return EditorWindow.s_kOpen.FindAll(w => w).ToArray(); } }

		/// <summary>Calls a parameterless method (public or not, e.g. "OnGUI", "Update", "OnInspectorUpdate",
		/// "OnHierarchyChange") on a window, an inspector or any object; an exception is logged as Unity does
		/// (Debug.LogException). False when it has no such method.</summary>
		public static bool Send(object target, string methodName)
		{
			for (Type t = target != null ? target.GetType() : null; t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try { m.Invoke(target, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target as Object); }
				return true;
			}
			return false;
		}

		/// <summary>Delivers a pending selection change (or the loss of a destroyed selected object): OnSelectionChange on
		/// every open window. The host calls it once per editor frame; true when something was delivered.</summary>
		public static bool DeliverSelectionChange()
		{
			if (!Selection.s_bChanged && !Selection.HasDead()) return false;
			Selection.objects = Selection.objects;
			Selection.s_bChanged = false;
			foreach (EditorWindow w in Windows) if (w) Send(w, "OnSelectionChange");
			return true;
		}

		static readonly List<Editor> s_kInspectors = new List<Editor>();

		/// <summary>The inspectors of the selected GameObject's components that have a [CustomEditor]: made (target set,
		/// then OnEnable) when a component appears, dropped (OnDisable, OnDestroy) when it goes or the selection changes.</summary>
		public static Editor[] Inspectors
		{
			get
			{
				GameObject go = Selection.activeGameObject;
				List<Component> l = new List<Component>();
				if (go != null) foreach (Component c in go.GetComponents<Component>()) if (c != null && FindCustomEditor(c.GetType()) != null) l.Add(c);
				for (int i = s_kInspectors.Count - 1; i >= 0; i--)
				{
					Editor e = s_kInspectors[i];
					if (e && e.target != null && l.Remove((Component)e.target)) continue;
					s_kInspectors.RemoveAt(i);
					Object.DestroyImmediate(e);
				}
				foreach (Component c in l) s_kInspectors.Add(Editor.CreateEditor(c));
				return s_kInspectors.ToArray();
			}
		}

		/// <summary>Sets the current drag before a DragUpdated/DragPerform pass (visualMode back to None).</summary>
		public static void SetDragObjects(Object[] objs, string[] paths)
		{
			DragAndDrop.objectReferences = objs ?? new Object[0];
			DragAndDrop.paths = paths ?? new string[0];
			DragAndDrop.visualMode = DragAndDropVisualMode.None;
		}

		internal static GameObject s_kPicked;

		/// <summary>"The object under the mouse" in the scene view (null: none): HandleUtility.PickGameObject returns it and
		/// GUIPointToWorldRay aims at it, so Physics.Raycast hits its collider.</summary>
		public static void SetPickedObject(GameObject go) { s_kPicked = go; }

		/// <summary>Moves EditorApplication.timeSinceStartup on (it is Time.realtimeSinceStartup plus these seconds).</summary>
		public static void AdvanceTime(double seconds) { s_dTimeOffset += seconds; }

		/// <summary>The asset at an "Assets/..." path, as AssetDatabase.LoadAssetAtPath(path, typeof(Object)).</summary>
		public static Object LoadAsset(string path) { return AssetDatabase.LoadAssetAtPath(path, typeof(Object)); }

		/// <summary>Set when assets were created, deleted, imported or refreshed; the host raises
		/// EditorApplication.projectWindowChanged on a later frame and clears it.</summary>
		public static bool ProjectChanged { get; set; }

		/// <summary>Names user layer 8..31 (as Edit/Project Settings/Tags and Layers would); LayerMask agrees.</summary>
		public static void SetLayerName(int layer, string name) { LayerMask.SetLayerName(layer, name); }

		/// <summary>The static [MenuItem] method with this exact path in the loaded assemblies, or null.</summary>
		internal static MethodInfo FindMenuItem(string sPath)
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.IsDynamic || asm.FullName.StartsWith("System", StringComparison.Ordinal) || asm.FullName.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
				foreach (Type t in Types(asm))
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
						foreach (MenuItem a in m.GetCustomAttributes(typeof(MenuItem), false))
							if (!a.validate && a.menuItem == sPath) return m;
			}
			return null;
		}

		static Type[] Types(Assembly asm)
		{
			try { return asm.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
		}

		/// <summary>The Editor class whose [CustomEditor] names this type (or a base type, with editorForChildClasses).</summary>
		internal static Type FindCustomEditor(Type kTarget)
		{
			if (s_kEditors == null)
			{
				s_kEditors = new List<KeyValuePair<CustomEditor, Type>>();
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (asm.IsDynamic || asm.FullName.StartsWith("System", StringComparison.Ordinal) || asm.FullName.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
					foreach (Type t in Types(asm))
						if (typeof(Editor).IsAssignableFrom(t))
							foreach (CustomEditor a in t.GetCustomAttributes(typeof(CustomEditor), false)) s_kEditors.Add(new KeyValuePair<CustomEditor, Type>(a, t));
				}
			}
			foreach (KeyValuePair<CustomEditor, Type> kv in s_kEditors)
				if (kv.Key.m_InspectedType == kTarget || (kv.Key.m_EditorForChildClasses && kv.Key.m_InspectedType.IsAssignableFrom(kTarget))) return kv.Value;
			return null;
		}
		static List<KeyValuePair<CustomEditor, Type>> s_kEditors;

		/// <summary>Copies the instance fields declared below stopAt from src to dst: all of them for engine types,
		/// the serialized ones (public or [SerializeField]) for script types. Arrays and lists are copied.</summary>
		internal static void CopyFields(object src, object dst, Type stopAt)
		{
			for (Type t = src.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
			{
				bool bEngine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!bEngine && (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
					object v = f.GetValue(src);
					if (v is Array) v = ((Array)v).Clone();
					else if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(v.GetType(), v);
					f.SetValue(dst, v);
				}
			}
		}

		/// <summary>Resources.Load looks in the asset database first (so Resources and AssetDatabase give the same instance).</summary>
#pragma warning disable CA2255
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void HookResources() { StandIn.AssetLoader = AssetDatabase.LoadResource; }
#pragma warning restore CA2255
	}
}
