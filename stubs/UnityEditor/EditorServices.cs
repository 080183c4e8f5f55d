// Stand-in for Unity's UnityEditor API (not Unity's code): only what the plug-in calls.
// Editor services: prefs, application events, dialogs, selection, undo, drag and drop, and small utilities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	/// <summary>Editor preferences, kept in the file set by EditorStandIn.SetPrefsFile ("key\ttype\tvalue" lines;
	/// loaded on first use, written on each change). Without a file they live in memory only.</summary>
	public sealed class EditorPrefs
	{
		static Dictionary<string, object> s_kValues;
		internal static string s_sFile;

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_kValues != null) return s_kValues;
				s_kValues = new Dictionary<string, object>();
				if (s_sFile == null || !File.Exists(s_sFile)) return s_kValues;
				foreach (string sLine in File.ReadAllLines(s_sFile))
				{
					string[] a = sLine.Split('\t');
					if (a.Length != 3) continue;
					string k = Unescape(a[0]), v = Unescape(a[2]);
					switch (a[1])
					{
						case "bool": s_kValues[k] = v == "1"; break;
						case "int": s_kValues[k] = int.Parse(v, CultureInfo.InvariantCulture); break;
						case "float": s_kValues[k] = float.Parse(v, CultureInfo.InvariantCulture); break;
						default: s_kValues[k] = v; break;
					}
				}
				return s_kValues;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			Save();
		}

		static void Save()
		{
			if (s_sFile == null) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in s_kValues)
			{
				object v = kv.Value;
				string sType = v is bool ? "bool" : v is int ? "int" : v is float ? "float" : "string";
				string sValue = v is bool ? ((bool)v ? "1" : "0") : Convert.ToString(v, CultureInfo.InvariantCulture);
				sb.Append(Escape(kv.Key)).Append('\t').Append(sType).Append('\t').Append(Escape(sValue)).Append('\n');
			}
			string sDir = Path.GetDirectoryName(Path.GetFullPath(s_sFile));
			Directory.CreateDirectory(sDir);
			File.WriteAllText(s_sFile, sb.ToString());
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>Switches to another prefs file; it is read on next use.</summary>
		internal static void UseFile(string sPath) { s_sFile = sPath; s_kValues = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static bool GetBool(string key, bool defaultValue = false) { object v; return Values.TryGetValue(key, out v) && (v is bool || v is int) ? (v is bool ? (bool)v : (int)v != 0) : defaultValue; }
		public static void SetBool(string key, bool value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
	}

	/// <summary>Editor-wide events and state. The host raises the events (they are public fields, as in Unity).</summary>
	public sealed class EditorApplication
	{
		public delegate void CallbackFunction();
		public delegate void ProjectWindowItemCallback(string guid, Rect selectionRect);
		public delegate void HierarchyWindowItemCallback(int instanceID, Rect selectionRect);

		public static CallbackFunction update;
		public static CallbackFunction playmodeStateChanged;
		public static CallbackFunction hierarchyWindowChanged;
		public static CallbackFunction projectWindowChanged;
		public static ProjectWindowItemCallback projectWindowItemOnGUI;
		public static HierarchyWindowItemCallback hierarchyWindowItemOnGUI;

		/// <summary>Path of the open scene ("" for an unsaved one); the host sets it.</summary>
		public static string currentScene { get; set; } = "";
		/// <summary>Seconds since the editor started: Time.realtimeSinceStartup plus EditorStandIn.AdvanceTime.</summary>
		public static double timeSinceStartup { get { return Time.realtimeSinceStartup + EditorStandIn.s_dTimeOffset; } }
		/// <summary>Setting it enters or leaves play mode at once and raises playmodeStateChanged.</summary>
		public static bool isPlaying
		{
			get { return Application.isPlaying; }
			set
			{
				if (value == Application.isPlaying) return;
				StandIn.SetPlaying(value);
				if (playmodeStateChanged != null) playmodeStateChanged();
			}
		}
		public static bool isPlayingOrWillChangePlaymode { get { return Application.isPlaying; } }
		public static bool isPaused { get; set; }
		public static bool isCompiling { get { return false; } }

		static readonly string[] s_aBuiltInMenus = { "Edit/Project Settings/Tags and Layers", "Edit/Project Settings/Player", "Edit/Project Settings/Editor", "File/Save Scene", "File/Save Project" };

		/// <summary>Runs the static [MenuItem] method with that path; a built-in menu is only recorded. Both return true;
		/// an unknown path returns false. Each call writes "Menu: path" to EditorStandIn.Output.</summary>
		public static bool ExecuteMenuItem(string menuItemPath)
		{
			if (Array.IndexOf(s_aBuiltInMenus, menuItemPath) >= 0) { EditorStandIn.Print("Menu: " + menuItemPath + " (built-in)"); return true; }
			MethodInfo m = EditorStandIn.FindMenuItem(menuItemPath);
			if (m == null) { EditorStandIn.Print("Menu: " + menuItemPath + " (not found)"); return false; }
			EditorStandIn.Print("Menu: " + menuItemPath);
			m.Invoke(null, null);
			return true;
		}

		public static void RepaintHierarchyWindow() { }
		public static void RepaintProjectWindow() { }
		public static void Beep() { EditorStandIn.Print("Beep"); }
	}

	/// <summary>Dialogs, progress bars and file panels are written to EditorStandIn.Output and answered from
	/// EditorStandIn.Answer's queue. Unscripted: DisplayDialog answers ok (true), DisplayDialogComplex 0 (ok),
	/// the file panels "" (cancelled).</summary>
	public sealed class EditorUtility
	{
		static bool s_bProgress;

		public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
		{
			int n = Ask(title, message, ok, cancel);
			return n == 0;
		}

		/// <summary>0 = ok, 1 = cancel, 2 = alt (an answer matching no button counts as cancel).</summary>
		public static int DisplayDialogComplex(string title, string message, string ok, string cancel, string alt)
		{
			return Ask(title, message, ok, cancel, alt);
		}

		static int Ask(string sTitle, string sMessage, params string[] aButtons)
		{
			string sAnswer = EditorStandIn.TakeAnswer();
			int n = 0;
			if (sAnswer != null)
			{
				n = -1;
				for (int i = 0; i < aButtons.Length && n < 0; i++)
					if (aButtons[i] != "" && string.Equals(aButtons[i].Trim(), sAnswer.Trim(), StringComparison.OrdinalIgnoreCase)) n = i;
			}
			string sButtons = string.Join(" | ", Array.FindAll(aButtons, b => b != ""));
			EditorStandIn.Print("Dialog: " + sTitle + " | " + OneLine(sMessage) + " | " + sButtons + " -> " + (n < 0 ? sAnswer + " (no such button)" : aButtons[n].Trim()));
			return n < 0 ? 1 : n;
		}

		static string OneLine(string s) { return (s ?? "").Replace("\r", "").Replace("\n", "\\n"); }

		public static void DisplayProgressBar(string title, string info, float progress)
		{
			s_bProgress = true;
			EditorStandIn.Print("Progress: " + title + " | " + info + " | " + (progress * 100f).ToString("0", CultureInfo.InvariantCulture) + "%");
		}
		/// <summary>Never cancelled: false.</summary>
		public static bool DisplayCancelableProgressBar(string title, string info, float progress) { DisplayProgressBar(title, info, progress); return false; }
		public static void ClearProgressBar() { if (s_bProgress) EditorStandIn.Print("Progress: cleared"); s_bProgress = false; }

		public static string SaveFilePanel(string title, string directory, string defaultName, string extension) { return Panel("SaveFilePanel", title, directory, defaultName + "." + extension); }
		public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message) { return Panel("SaveFilePanelInProject", title, "Assets", defaultName + "." + extension); }
		public static string OpenFilePanel(string title, string directory, string extension) { return Panel("OpenFilePanel", title, directory, "*." + extension); }

		static string Panel(string sKind, string sTitle, string sDir, string sName)
		{
			string s = EditorStandIn.TakeAnswer() ?? "";
			EditorStandIn.Print(sKind + ": " + sTitle + " | " + sDir + " | " + sName + " -> " + (s == "" ? "(cancelled)" : s));
			return s;
		}

		public static void SetDirty(Object target) { }
		public static void UnloadUnusedAssets() { }
		public static void UnloadUnusedAssetsIgnoreManagedReferences() { }
		public static void FocusProjectWindow() { }
		public static void RevealInFinder(string path) { EditorStandIn.Print("RevealInFinder: " + path); }

		/// <summary>The live object with that instance id, or null.</summary>
		public static Object InstanceIDToObject(int instanceID)
		{
			foreach (Object o in Resources.FindObjectsOfTypeAll(typeof(Object))) if (o.GetInstanceID() == instanceID) return o;
			return null;
		}

		/// <summary>Copies the fields of source into dest (the types below Object; for script types only the
		/// serialized ones), and the name. Arrays and lists are copied, object references shared.</summary>
		public static void CopySerialized(Object source, Object dest)
		{
			EditorStandIn.CopyFields(source, dest, typeof(Object));
			dest.name = source.name;
		}
	}

	/// <summary>The editor's selection. A change reaches OnSelectionChange of the open windows when the host
	/// calls EditorStandIn.DeliverSelectionChange (Unity, too, delivers it on a later editor tick).</summary>
	public sealed class Selection
	{
		static Object[] s_aObjects = new Object[0];
		internal static bool s_bChanged;

		public static Object[] objects
		{
			get { return Array.FindAll(s_aObjects, o => o != null); }
			set
			{
				Object[] a = value == null ? new Object[0] : Array.FindAll(value, o => o != null);
				if (a.Length == s_aObjects.Length && Array.TrueForAll(a, o => Array.IndexOf(s_aObjects, o) >= 0)) return;
				s_aObjects = a;
				s_bChanged = true;
			}
		}
		public static Object activeObject { get { Object[] a = objects; return a.Length > 0 ? a[0] : null; } set { objects = value != null ? new[] { value } : null; } }
		public static GameObject activeGameObject { get { return activeObject as GameObject; } set { activeObject = value; } }
		public static Transform activeTransform { get { GameObject go = activeGameObject; return go != null ? go.transform : null; } set { activeObject = value != null ? value.gameObject : null; } }
		public static GameObject[] gameObjects { get { return Array.ConvertAll(Array.FindAll(objects, o => o is GameObject), o => (GameObject)o); } }
		public static Transform[] transforms { get { return Array.ConvertAll(gameObjects, g => g.transform); } }

		internal static bool HasDead() { return Array.Exists(s_aObjects, o => o == null); }
	}

	/// <summary>Undo history: RecordObject keeps a copy of the object's fields (as EditorStandIn.CopyFields copies them; a
	/// script's own fields only, not its play state), the records of one editor frame are one step. PerformUndo puts the
	/// last step back and sends every open window the "UndoRedoPerformed" command (a Layout, then an ExecuteCommand pass
	/// of OnGUI). No redo history.</summary>
	public sealed class Undo
	{
		sealed class Record { public int m_nFrame; public Object m_kObject; public object m_kCopy; }
		static readonly List<Record> s_aRecords = new List<Record>();

		public static void RecordObject(Object objectToUndo, string name)
		{
			if (objectToUndo == null) return;
			object k = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectToUndo.GetType());
			EditorStandIn.CopyFields(objectToUndo, k, objectToUndo is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Object));
			s_aRecords.Add(new Record { m_nFrame = Time.frameCount, m_kObject = objectToUndo, m_kCopy = k });
		}
		public static void RecordObjects(Object[] objectsToUndo, string name) { foreach (Object o in objectsToUndo) RecordObject(o, name); }
		public static void RegisterCompleteObjectUndo(Object objectToUndo, string name) { }
		public static void RegisterCreatedObjectUndo(Object objectToUndo, string name) { }
		public static void DestroyObjectImmediate(Object objectToUndo) { Object.DestroyImmediate(objectToUndo); }
		public static void SetTransformParent(Transform transform, Transform newParent, string name) { transform.parent = newParent; }
		public static void IncrementCurrentGroup() { }
		public static void CollapseUndoOperations(int groupIndex) { }
		public static void PerformUndo()
		{
			EditorStandIn.Print("Undo");
			int nFrame = s_aRecords.Count > 0 ? s_aRecords[s_aRecords.Count - 1].m_nFrame : -1;
			while (s_aRecords.Count > 0 && s_aRecords[s_aRecords.Count - 1].m_nFrame == nFrame)
			{
				Record r = s_aRecords[s_aRecords.Count - 1];
				s_aRecords.RemoveAt(s_aRecords.Count - 1);
				if (r.m_kObject) EditorStandIn.CopyFields(r.m_kCopy, r.m_kObject, r.m_kObject is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Object));
			}
			foreach (EditorWindow w in EditorStandIn.Windows)
				foreach (EventType t in new[] { EventType.Layout, EventType.ExecuteCommand })
				{
					Event e = StandIn.BeginGUIPass(t);
					if (t == EventType.ExecuteCommand) e.commandName = "UndoRedoPerformed";
					EditorStandIn.Send(w, "OnGUI");
					StandIn.EndGUIPass();
				}
		}
		public static void PerformRedo() { EditorStandIn.Print("Redo"); }
	}

	public enum DragAndDropVisualMode { None = 0, Copy = 1, Link = 2, Generic = 4, Move = 16, Rejected = 32 }

	/// <summary>The current drag: the host fills it with EditorStandIn.SetDragObjects before a DragUpdated/DragPerform pass.</summary>
	public sealed class DragAndDrop
	{
		public static Object[] objectReferences { get; set; } = new Object[0];
		public static string[] paths { get; set; } = new string[0];
		public static DragAndDropVisualMode visualMode { get; set; }
		public static int activeControlID { get; set; }
		/// <summary>Writes "Drag: accepted" to EditorStandIn.Output.</summary>
		public static void AcceptDrag() { EditorStandIn.Print("Drag: accepted"); }
		public static void PrepareStartDrag() { objectReferences = new Object[0]; paths = new string[0]; }
		public static void StartDrag(string title) { EditorStandIn.Print("Drag: start " + title); }
	}

	public sealed class HandleUtility
	{
		/// <summary>With an object set by EditorStandIn.SetPickedObject: a ray along +z onto the centre of its first renderer's
		/// bounds (or its position). Else the ray through the GUI point of the last active scene view (+z from the origin without one).</summary>
		public static Ray GUIPointToWorldRay(Vector2 position)
		{
			GameObject go = EditorStandIn.s_kPicked;
			if (go != null)
			{
				Renderer r = go.GetComponentInChildren<Renderer>();
				Vector3 p = r != null ? r.bounds.center : go.transform.position;
				return new Ray(p - Vector3.forward * 100f, Vector3.forward);
			}
			SceneView v = SceneView.lastActiveSceneView;
			return v != null ? v.GUIPointToRay(position) : new Ray(Vector3.zero, Vector3.forward);
		}
		/// <summary>The object set by EditorStandIn.SetPickedObject (null when none).</summary>
		public static GameObject PickGameObject(Vector2 position, bool selectPrefabRoot) { return EditorStandIn.s_kPicked != null ? EditorStandIn.s_kPicked : null; }
		public static void Repaint() { }
	}

	public sealed class PrefabUtility
	{
		/// <summary>Writes a small stand-in file at path and registers go as the asset there; returns go.</summary>
		public static GameObject CreatePrefab(string path, GameObject go)
		{
			AssetDatabase.Save(go, path, false);
			return go;
		}
	}

	public sealed class AnimationUtility
	{
		/// <summary>The clip slots of the GameObject's Animation in order (empty slots are null).</summary>
		public static AnimationClip[] GetAnimationClips(GameObject gameObject)
		{
			Animation a = gameObject != null ? gameObject.GetComponent<Animation>() : null;
			return a != null ? a.GetClipSlots() : new AnimationClip[0];
		}
		public static void SetAnimationClips(Animation animation, AnimationClip[] clips) { animation.SetClipSlots(clips); }
	}

	public sealed class ShaderUtil
	{
		public enum ShaderPropertyType { Color = 0, Vector = 1, Float = 2, Range = 3, TexEnv = 4 }

		/// <summary>Fixed property lists by shader name: masks have _MaskID; others _Color and _MainTex, plus _BumpMap for
		/// "Bumped", _AlphaMap/_Cutoff/_Offset/_OffsetMin for opacity and transparent shaders, _MaskID/_RefMaskID for stencil ones.</summary>
		static List<KeyValuePair<string, ShaderPropertyType>> Properties(Shader s)
		{
			string n = s != null ? s.name : "";
			List<KeyValuePair<string, ShaderPropertyType>> l = new List<KeyValuePair<string, ShaderPropertyType>>();
			Action<string, ShaderPropertyType> add = (p, t) => l.Add(new KeyValuePair<string, ShaderPropertyType>(p, t));
			if (n.Contains("Mask")) { add("_MaskID", ShaderPropertyType.Float); return l; }
			add("_Color", ShaderPropertyType.Color);
			add("_MainTex", ShaderPropertyType.TexEnv);
			if (n.Contains("Bumped")) add("_BumpMap", ShaderPropertyType.TexEnv);
			if (n.Contains("Opacity") || n.Contains("Transparent"))
			{
				add("_AlphaMap", ShaderPropertyType.TexEnv);
				add("_Cutoff", ShaderPropertyType.Range);
				add("_Offset", ShaderPropertyType.Float);
				add("_OffsetMin", ShaderPropertyType.Float);
			}
			if (n.Contains("Stencil")) { add("_MaskID", ShaderPropertyType.Float); add("_RefMaskID", ShaderPropertyType.Float); }
			return l;
		}

		public static int GetPropertyCount(Shader s) { return Properties(s).Count; }
		public static string GetPropertyName(Shader s, int propertyIdx) { return Properties(s)[propertyIdx].Key; }
		public static ShaderPropertyType GetPropertyType(Shader s, int propertyIdx) { return Properties(s)[propertyIdx].Value; }
	}

	public sealed class PlayerSettings
	{
		public static bool useDirect3D11 { get; set; }
	}

	public enum BuildTargetGroup { Unknown = 0, Standalone = 1, WebPlayer = 2, iPhone = 4, iOS = 4, Android = 7, WebGL = 13 }

	public sealed class EditorUserBuildSettings
	{
		public static BuildTargetGroup selectedBuildTargetGroup { get; set; } = BuildTargetGroup.Standalone;
	}

	/// <summary>File operations on paths relative to the project folder (the working directory) or absolute.</summary>
	public sealed class FileUtil
	{
		public static bool DeleteFileOrDirectory(string path)
		{
			if (File.Exists(path)) { File.Delete(path); return true; }
			if (Directory.Exists(path)) { Directory.Delete(path, true); return true; }
			return false;
		}
		public static void CopyFileOrDirectory(string source, string dest)
		{
			if (File.Exists(source)) { File.Copy(source, dest); return; }
			Directory.CreateDirectory(dest);
			foreach (string f in Directory.GetFiles(source)) File.Copy(f, Path.Combine(dest, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(source)) CopyFileOrDirectory(d, Path.Combine(dest, Path.GetFileName(d)));
		}
		public static void MoveFileOrDirectory(string source, string dest)
		{
			if (File.Exists(source)) File.Move(source, dest); else Directory.Move(source, dest);
		}
	}
}
