// Stand-in for Unity's UnityEditor API (not Unity's code): only what the plug-in calls.
// Editor controls write transcript lines and take scripted input through UnityEngine.StandIn (StandInGui.cs).
using System;
using UnityEngine;

namespace UnityEditor
{
	public class EditorGUILayout
	{
		public static void Space() { }
		public static void LabelField(string label, params GUILayoutOption[] options) { StandIn.GuiLabel("Label", label, null); }
		public static void SelectableLabel(string text, GUIStyle style, params GUILayoutOption[] options) { StandIn.GuiLine("SelectableLabel", text, ""); }
		/// <summary>Label "" means: the last label drawn before it (as for every label-less control).</summary>
		public static string TextField(string label, string text, params GUILayoutOption[] options) { return StandIn.GuiText("TextField", label, text, false); }
		/// <summary>Written to the transcript as asterisks.</summary>
		public static string PasswordField(string label, string password, params GUILayoutOption[] options) { return StandIn.GuiText("PasswordField", label, password, true); }
		public static int IntField(int value, params GUILayoutOption[] options) { return (int)StandIn.GuiNumber("IntField", null, value, float.NaN, float.NaN, true); }
		public static float Slider(string label, float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return StandIn.GuiNumber("Slider", label, value, leftValue, rightValue, false);
		}
		public static bool Toggle(bool value, params GUILayoutOption[] options) { return StandIn.GuiToggle("Toggle", StandIn.GuiLabelFor(null), null, value); }
		public static bool Foldout(bool foldout, string content) { return StandIn.GuiToggle("Foldout", content, null, foldout); }
		public static int Popup(string label, int selectedIndex, string[] displayedOptions, GUIStyle style, params GUILayoutOption[] options)
		{
			return StandIn.GuiPopup(label, selectedIndex, displayedOptions);
		}
		public static Rect BeginHorizontal(params GUILayoutOption[] options) { GUILayout.BeginHorizontal(); return new Rect(); }
		public static Rect BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { GUILayout.BeginHorizontal(); return new Rect(); }
		public static void EndHorizontal() { GUILayout.EndHorizontal(); }
		/// <summary>Returns the scroll position unchanged (nothing scrolls here).</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { StandIn.GuiBegin('S', new Rect()); return scrollPosition; }
		public static void EndScrollView() { StandIn.GuiEnd('S', "EndScrollView"); }
	}

	public class EditorGUI
	{
		/// <summary>No label: matched by the last label drawn before it.</summary>
		public static float FloatField(Rect position, float value) { return StandIn.GuiNumber("FloatField", null, value, float.NaN, float.NaN, false); }

		/// <summary>Returns obj, or on a DragPerform event inside position the first of DragAndDrop.objectReferences
		/// that is an objType (the drop is accepted and the event used). Transcript label: the last label drawn.
		/// Typed input "None" clears the field, as Delete on the selected field does in Unity.</summary>
		public static UnityEngine.Object ObjectField(Rect position, UnityEngine.Object obj, Type objType, bool allowSceneObjects)
		{
			Event e = Event.current;
			UnityEngine.Object[] aDropped = DragAndDrop.objectReferences;
			if (GUI.enabled && e.type == EventType.DragPerform && position.Contains(e.mousePosition)
				&& aDropped != null && aDropped.Length > 0 && aDropped[0] != null && objType.IsInstanceOfType(aDropped[0]))
			{
				obj = aDropped[0];
				DragAndDrop.AcceptDrag();
				GUI.changed = true;
				e.Use();
			}
			bool bChanged = GUI.changed;
			GUI.changed = false;
			if (StandIn.GuiText("ObjectField", null, obj != null ? obj.name : "None", false) == "None" && GUI.changed)
				obj = null;
			GUI.changed |= bChanged;
			return obj;
		}

		public static void ProgressBar(Rect position, float value, string text) { StandIn.GuiLine("ProgressBar", text, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
	}

	public class EditorGUIUtility
	{
		public static float singleLineHeight { get { return 16f; } }
		/// <summary>No cursor here: does nothing.</summary>
		public static void AddCursorRect(Rect position, MouseCursor mouse) { }
		/// <summary>No Project/Hierarchy view here: does nothing.</summary>
		public static void PingObject(UnityEngine.Object obj) { }
	}

	public class EditorStyles
	{
		static GUIStyle s_kLabel, s_kBoldLabel, s_kPopup;
		public static GUIStyle label { get { return s_kLabel ?? (s_kLabel = new GUIStyle { name = "label" }); } }
		public static GUIStyle boldLabel { get { return s_kBoldLabel ?? (s_kBoldLabel = new GUIStyle { name = "boldLabel", fontStyle = FontStyle.Bold }); } }
		public static GUIStyle popup { get { return s_kPopup ?? (s_kPopup = new GUIStyle { name = "popup" }); } }
	}
}
