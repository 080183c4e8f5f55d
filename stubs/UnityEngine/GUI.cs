// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Immediate-mode GUI: nothing is drawn. Controls write one transcript line per Repaint pass and take
// scripted input from StandIn (see StandInGui.cs for the host's side and the pass sequence).
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEditor")]

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
		Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12,
		ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15,
		[Obsolete("Use MouseDown instead (UnityUpgradable) -> MouseDown", false)] mouseDown = 0,
	}

	[Flags]
	public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

	public enum MouseCursor { Arrow = 0 }

	/// <summary>The event a GUI pass handles; the host sets it through StandIn.BeginGUIPass.</summary>
	public class Event
	{
		static Event s_kCurrent = new Event();

		public static Event current { get { return s_kCurrent; } set { s_kCurrent = value ?? new Event(); } }

		public EventType type { get; set; } = EventType.Ignore;
		public Vector2 mousePosition { get; set; }
		public KeyCode keyCode { get; set; }
		public EventModifiers modifiers { get; set; }
		public string commandName { get; set; } = "";

		/// <summary>Marks the event as handled: its type becomes Used.</summary>
		public void Use() { type = EventType.Used; }
	}

	public class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		static GUIStyle s_kNone;
		public static GUIStyle none { get { return s_kNone ?? (s_kNone = new GUIStyle()); } }

		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		public ImagePosition imagePosition { get; set; }
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset border { get; set; } = new RectOffset();

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
			wordWrap = other.wordWrap; richText = other.richText; imagePosition = other.imagePosition;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
		}

		/// <summary>A skin style by name ("button", "textfield" …): a plain style carrying the name.</summary>
		public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str }; }
	}

	/// <summary>A layout option (Width, Height …); the stand-in keeps it only for GetRect.</summary>
	public sealed class GUILayoutOption
	{
		internal readonly string m_sKind;
		internal readonly float m_fValue;
		internal GUILayoutOption(string kind, float value) { m_sKind = kind; m_fValue = value; }
	}

	public class GUI
	{
		/// <summary>False marks the following controls disabled: they write "disabled" and take no input.</summary>
		public static bool enabled { get; set; } = true;
		public static Color color { get; set; } = Color.white;
		public static bool changed { get; set; }

		public static void Label(Rect position, string text) { StandIn.GuiLabel("Label", text, null); }
		public static void Label(Rect position, string text, GUIStyle style) { StandIn.GuiLabel("Label", text, null); }
		public static void Label(Rect position, Texture image) { StandIn.GuiLabel("Label", null, image); }
		public static void Label(Rect position, Texture image, GUIStyle style) { StandIn.GuiLabel("Label", null, image); }
		public static void Box(Rect position, string text, GUIStyle style) { StandIn.GuiLabel("Box", text, null); }
		public static bool Button(Rect position, string text, GUIStyle style) { return StandIn.GuiButton(text, null); }
		public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return StandIn.GuiToggle("Toggle", null, image, value); }
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }

		/// <summary>Opens an area: mouse positions inside it are relative to its corner, as in Unity.</summary>
		public static void BeginArea(Rect screenRect) { StandIn.GuiBegin('A', screenRect); }
		public static void EndArea() { StandIn.GuiEnd('A', "EndArea"); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { StandIn.GuiBegin('H', new Rect()); }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { StandIn.GuiBegin('H', new Rect()); }
		public static void EndHorizontal() { StandIn.GuiEnd('H', "EndHorizontal"); }
		public static void Space(float pixels) { }

		public static void Label(string text, params GUILayoutOption[] options) { StandIn.GuiLabel("Label", text, null); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { StandIn.GuiLabel("Label", text, null); }
		public static void Label(Texture image, params GUILayoutOption[] options) { StandIn.GuiLabel("Label", null, image); }
		public static void Box(string text, params GUILayoutOption[] options) { StandIn.GuiLabel("Box", text, null); }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { StandIn.GuiLabel("Box", text, null); }
		public static void Box(Texture image, params GUILayoutOption[] options) { StandIn.GuiLabel("Box", null, image); }
		public static bool Button(string text, params GUILayoutOption[] options) { return StandIn.GuiButton(text, null); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return StandIn.GuiButton(text, null); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return StandIn.GuiButton(null, image); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return StandIn.GuiButton(content.text, content.image); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return StandIn.GuiToggle("Toggle", text, null, value); }
		public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options) { return StandIn.GuiToggle("Toggle", null, image, value); }
		/// <summary>No label of its own: matched by the text of the last label drawn before it.</summary>
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return StandIn.GuiNumber("Slider", null, value, leftValue, rightValue, false);
		}
	}

	public class GUILayoutUtility
	{
		/// <summary>A rect of the asked size (or the Width/Height options) at the current area's corner.</summary>
		public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options)
		{
			foreach (GUILayoutOption o in options)
			{
				if (o.m_sKind == "Width") width = o.m_fValue;
				if (o.m_sKind == "Height") height = o.m_fValue;
			}
			return new Rect(0f, 0f, width, height);
		}
	}

	public class GUIUtility
	{
		/// <summary>GUI point (inside the open areas) to screen: adds the areas' corners and StandIn.GUIOrigin.</summary>
		public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return guiPoint + StandIn.GuiAreaOffset + StandIn.GUIOrigin; }
	}
}
