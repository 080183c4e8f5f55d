// Stand-in for Unity's UnityEngine API (not Unity's code): the host's side of the immediate-mode GUI
// (scripted input queue, GUI passes, transcript of the last Repaint pass).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// GUI frame, as the host runs it for a window (Unity's editor sends one event per pass):
	///   1. BeginGUIPass(EventType.Layout); OnGUI(); EndGUIPass();
	///   2. only while PendingInput is not empty: BeginGUIPass(InputPassType); OnGUI(); EndGUIPass();
	///      (MouseUp, the event on which Unity's buttons fire; KeyDown when only Type input is queued)
	///   3. BeginGUIPass(EventType.Repaint); OnGUI(); string[] lines = EndGUIPass();
	/// RunGUIFrame(onGUI) does exactly that. A queued input is taken by the first enabled control that
	/// matches it in the first pass whose event is not Layout; a control takes at most one input per pass.
	/// A matching control drawn disabled drops the input, as Unity's does ("Ignored: … (disabled)" is printed).
	/// What nothing took stays queued (PendingInput) for the later passes of the frame; the host drops it at
	/// the frame's end (DropInput: "Ignored: … (no such control)"), so no input fires in a later frame.
	/// Transcript line per control in a Repaint pass: "kind | text-or-label | value | enabled|disabled".
	/// Controls without a label of their own (GUILayout.HorizontalSlider, EditorGUI.FloatField, label ""…)
	/// use the text of the last label drawn before them in the pass, for matching and in the transcript.
	/// Labels are matched ignoring case, surrounding blanks and a trailing ':'; images by texture name.
	/// Mouse positions are relative to the innermost GUILayout.BeginArea, as in Unity (scroll views and
	/// horizontal/vertical groups do not shift them here).
	/// </summary>
	public static partial class StandIn
	{
		class GuiInput
		{
			public string m_sKind;
			public string m_sLabel;
			public string m_sText;
			public bool m_bOn;
			public string m_sWindow;
			public override string ToString()
			{
				string s = m_sKind + " \"" + m_sLabel + "\"";
				if (m_sKind == "Toggle") return s + " = " + m_bOn;
				return m_sText == null ? s : s + " = \"" + m_sText + "\"";
			}
		}

		struct GuiGroup { public char m_cKind; public Vector2 m_kOffset; }

		static readonly List<GuiInput> s_aGuiInput = new List<GuiInput>();
		static readonly List<string> s_aGuiLines = new List<string>();
		static readonly List<GuiGroup> s_aGuiGroups = new List<GuiGroup>();
		static string[] s_aGuiTranscript = new string[0];
		static bool s_bGuiPass;
		static EventType s_eGuiPass = EventType.Ignore;
		static string s_sGuiLastLabel = "";

		/// <summary>Queues a click on the button (or flips the toggle) whose text or image name is given.</summary>
		public static void Click(string textOrImageName) { s_aGuiInput.Add(new GuiInput { m_sKind = "Click", m_sLabel = textOrImageName ?? "", m_sWindow = InputWindow }); }
		/// <summary>Queues text for the text/number field or slider with that label.</summary>
		public static void Type(string label, string text) { s_aGuiInput.Add(new GuiInput { m_sKind = "Type", m_sLabel = label ?? "", m_sText = text ?? "", m_sWindow = InputWindow }); }
		/// <summary>Queues the choice of an item (by its text) in the popup with that label.</summary>
		public static void Pick(string label, string item) { s_aGuiInput.Add(new GuiInput { m_sKind = "Pick", m_sLabel = label ?? "", m_sText = item ?? "", m_sWindow = InputWindow }); }
		/// <summary>Queues a value for the toggle or foldout whose text (or image name, or preceding label) is given.</summary>
		public static void Toggle(string label, bool on) { s_aGuiInput.Add(new GuiInput { m_sKind = "Toggle", m_sLabel = label ?? "", m_bOn = on, m_sWindow = InputWindow }); }

		/// <summary>Queued input no control has taken yet, e.g. <c>Click "Log In"</c>.</summary>
		public static string[] PendingInput { get { return s_aGuiInput.ConvertAll(i => i.ToString()).ToArray(); } }
		/// <summary>Drops all queued input.</summary>
		public static void ClearInput() { s_aGuiInput.Clear(); }
		/// <summary>Drops the queued input no control took, printing "Ignored: &lt;input&gt; (no such control)" for each.</summary>
		public static void DropInput()
		{
			foreach (GuiInput k in s_aGuiInput)
				Console.WriteLine("Ignored: " + k + " (no such control)");
			s_aGuiInput.Clear();
		}
		/// <summary>Event type for the input pass: MouseUp, or KeyDown when only Type input is queued.</summary>
		public static EventType InputPassType { get { return s_aGuiInput.Exists(i => i.m_sKind != "Type") ? EventType.MouseUp : EventType.KeyDown; } }
		/// <summary>Mouse position (window GUI coordinates) given to the events BeginGUIPass(EventType) makes.</summary>
		public static Vector2 GUIMousePosition { get; set; }
		/// <summary>Title of the window the input queued from now on is meant for (null: any window), as Unity sends an
		/// event to one window; a pass takes only input meant for any window or for GUIWindow.</summary>
		public static string InputWindow { get; set; }
		/// <summary>Title of the window whose GUI passes run now (set by the host).</summary>
		public static string GUIWindow { get; set; }
		/// <summary>Screen position of the window's GUI origin, used by GUIUtility.GUIToScreenPoint.</summary>
		public static Vector2 GUIOrigin { get; set; }
		/// <summary>Lines of the last Repaint pass.</summary>
		public static string[] GUITranscript { get { return s_aGuiTranscript; } }

		/// <summary>Starts a GUI pass with a new Event.current of that type at GUIMousePosition; returns the event
		/// so the host can set commandName, keyCode, modifiers … before calling OnGUI.</summary>
		public static Event BeginGUIPass(EventType type)
		{
			Event e = new Event();
			e.type = type;
			e.mousePosition = GUIMousePosition;
			BeginGUIPass(e);
			return e;
		}

		/// <summary>Starts a GUI pass for the given event (becomes Event.current); resets GUI.enabled, color, changed.</summary>
		public static void BeginGUIPass(Event e)
		{
			Event.current = e;
			s_eGuiPass = e.type;
			GUI.enabled = true;
			GUI.color = Color.white;
			GUI.changed = false;
			s_aGuiLines.Clear();
			s_aGuiGroups.Clear();
			GuiAreaOffset = new Vector2(0f, 0f);
			s_sGuiLastLabel = "";
			s_bGuiPass = true;
		}

		/// <summary>Ends the pass; returns its transcript lines (empty unless it was a Repaint pass).</summary>
		public static string[] EndGUIPass()
		{
			if (s_aGuiGroups.Count > 0)
				GuiError(s_aGuiGroups.Count + " layout group(s)/area(s) not closed");
			Event.current.mousePosition += GuiAreaOffset;
			GuiAreaOffset = new Vector2(0f, 0f);
			s_aGuiGroups.Clear();
			s_bGuiPass = false;
			string[] aLines = s_aGuiLines.ToArray();
			if (s_eGuiPass == EventType.Repaint)
				s_aGuiTranscript = aLines;
			return aLines;
		}

		/// <summary>Runs one GUI frame: Layout, the input pass when input is queued, Repaint; returns the Repaint lines.</summary>
		public static string[] RunGUIFrame(Action onGUI)
		{
			GuiRunPass(EventType.Layout, onGUI);
			if (s_aGuiInput.Count > 0)
				GuiRunPass(InputPassType, onGUI);
			return GuiRunPass(EventType.Repaint, onGUI);
		}

		static string[] GuiRunPass(EventType type, Action onGUI)
		{
			string[] aLines = null;
			BeginGUIPass(type);
			try { onGUI(); }
			finally { aLines = EndGUIPass(); }
			return aLines;
		}

		// ---- used by the GUI / GUILayout / EditorGUI stand-ins ----

		/// <summary>Sum of the open areas' corners (mouse positions are shifted by it).</summary>
		internal static Vector2 GuiAreaOffset { get; private set; }

		/// <summary>The label a control is matched by: its own, else the last label drawn before it.</summary>
		internal static string GuiLabelFor(string label) { return string.IsNullOrEmpty(label) ? s_sGuiLastLabel : label; }

		/// <summary>Writes a transcript line when the pass is a Repaint pass.</summary>
		internal static void GuiLine(string kind, string text, string value)
		{
			if (s_bGuiPass && s_eGuiPass == EventType.Repaint)
				s_aGuiLines.Add(kind + " | " + GuiEsc(text) + " | " + GuiEsc(value) + " | " + (GUI.enabled ? "enabled" : "disabled"));
		}

		/// <summary>Label or box: text (remembered as the last label), or image (text null) written as "Texture".</summary>
		internal static void GuiLabel(string kind, string text, Texture image)
		{
			if (text == null)
			{
				GuiLine("Texture", image != null ? image.name : "(none)", "");
			}
			else if (text.Trim().Length > 0)
			{
				if (kind == "Label")
					s_sGuiLastLabel = text;
				GuiLine(kind, text, "");
			}
		}

		internal static bool GuiButton(string text, Texture image)
		{
			bool bClicked = GuiTake(i => i.m_sKind == "Click" && GuiNames(i.m_sLabel, text, image)) != null;
			if (bClicked)
				GUI.changed = true;
			GuiLine("Button", GuiShow(text, image), "");
			return bClicked;
		}

		internal static bool GuiToggle(string kind, string text, Texture image, bool value)
		{
			GuiInput k = GuiTake(i => (i.m_sKind == "Toggle" || i.m_sKind == "Click") && GuiNames(i.m_sLabel, text, image));
			if (k != null)
			{
				bool bNew = k.m_sKind == "Toggle" ? k.m_bOn : !value;
				if (bNew != value)
					GUI.changed = true;
				value = bNew;
			}
			GuiLine(kind, GuiShow(text, image), value.ToString());
			return value;
		}

		internal static string GuiText(string kind, string label, string value, bool masked)
		{
			string sLabel = GuiLabelFor(label);
			GuiInput k = GuiTake(i => i.m_sKind == "Type" && GuiSame(i.m_sLabel, sLabel));
			if (k != null)
			{
				if (k.m_sText != value)
					GUI.changed = true;
				value = k.m_sText;
			}
			GuiLine(kind, sLabel, masked ? new string('*', (value ?? "").Length) : value);
			return value;
		}

		/// <summary>Number field or slider; min/max NaN = no clamp; whole numbers when isInt.</summary>
		internal static float GuiNumber(string kind, string label, float value, float min, float max, bool isInt)
		{
			string sLabel = GuiLabelFor(label);
			GuiInput k = GuiTake(i => i.m_sKind == "Type" && GuiSame(i.m_sLabel, sLabel));
			float f;
			if (k != null && float.TryParse(k.m_sText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				if (isInt)
					f = (float)Math.Round(f);
				if (!float.IsNaN(min))
					f = Math.Min(Math.Max(f, Math.Min(min, max)), Math.Max(min, max));
				if (f != value)
					GUI.changed = true;
				value = f;
			}
			GuiLine(kind, sLabel, value.ToString(CultureInfo.InvariantCulture));
			return value;
		}

		internal static int GuiPopup(string label, int index, string[] items)
		{
			string sLabel = GuiLabelFor(label);
			GuiInput k = GuiTake(i => i.m_sKind == "Pick" && GuiSame(i.m_sLabel, sLabel) && Array.FindIndex(items, s => GuiSame(s, i.m_sText)) >= 0);
			if (k != null)
			{
				int n = Array.FindIndex(items, s => GuiSame(s, k.m_sText));
				if (n != index)
					GUI.changed = true;
				index = n;
			}
			GuiLine("Popup", sLabel, index >= 0 && index < items.Length ? items[index] : index.ToString(CultureInfo.InvariantCulture));
			return index;
		}

		/// <summary>Opens an area ('A', shifts mouse positions by its corner) or a group ('H' horizontal, 'S' scroll view).</summary>
		internal static void GuiBegin(char kind, Rect area)
		{
			if (!s_bGuiPass)
				return;
			Vector2 kOffset = kind == 'A' ? new Vector2(area.x, area.y) : new Vector2(0f, 0f);
			s_aGuiGroups.Add(new GuiGroup { m_cKind = kind, m_kOffset = kOffset });
			GuiAreaOffset += kOffset;
			Event.current.mousePosition -= kOffset;
		}

		internal static void GuiEnd(char kind, string call)
		{
			if (!s_bGuiPass)
				return;
			if (s_aGuiGroups.Count == 0)
			{
				GuiError(call + " without a matching Begin");
				return;
			}
			GuiGroup g = s_aGuiGroups[s_aGuiGroups.Count - 1];
			s_aGuiGroups.RemoveAt(s_aGuiGroups.Count - 1);
			// as in Unity, EndArea pops the innermost layout group whatever its kind and ends the innermost area's clip
			int nArea = kind == 'A' && g.m_cKind != 'A' ? s_aGuiGroups.FindLastIndex(x => x.m_cKind == 'A') : -1;
			if (nArea >= 0)
			{
				GuiGroup kArea = s_aGuiGroups[nArea];
				s_aGuiGroups[nArea] = g;
				g = kArea;
			}
			else if (g.m_cKind != kind)
				GuiError(call + " closes a group opened by another Begin ('" + g.m_cKind + "')");
			GuiAreaOffset -= g.m_kOffset;
			Event.current.mousePosition += g.m_kOffset;
		}

		static void GuiError(string message)
		{
			if (s_bGuiPass && s_eGuiPass == EventType.Repaint)
				s_aGuiLines.Add("Error | " + message + " |  | ");
		}

		/// <summary>Takes the first queued input for this window that matches; a disabled control drops it and takes nothing.</summary>
		static GuiInput GuiTake(Predicate<GuiInput> match)
		{
			if (!s_bGuiPass || s_eGuiPass == EventType.Layout)
				return null;
			GuiInput k = s_aGuiInput.Find(i => (i.m_sWindow == null || i.m_sWindow == GUIWindow) && match(i));
			if (k == null)
				return null;
			s_aGuiInput.Remove(k);
			if (GUI.enabled)
				return k;
			Console.WriteLine("Ignored: " + k + " (disabled)");
			return null;
		}

		static string GuiNorm(string s) { return (s ?? "").Trim().TrimEnd(':').Trim(); }
		static bool GuiSame(string a, string b) { return string.Equals(GuiNorm(a), GuiNorm(b), StringComparison.OrdinalIgnoreCase); }
		static string GuiEsc(string s) { return (s ?? "").Trim().Replace("\r", "").Replace("\n", "\\n"); }

		/// <summary>Matches by text (unless it is an image-only control) or by image name.</summary>
		static bool GuiNames(string wanted, string text, Texture image)
		{
			if ((image == null || !string.IsNullOrEmpty(text)) && GuiSame(wanted, text))
				return true;
			return image != null && GuiSame(wanted, image.name);
		}

		/// <summary>Transcript text of a content: text, image name, or "text [image]".</summary>
		static string GuiShow(string text, Texture image)
		{
			if (image == null)
				return text ?? "";
			return string.IsNullOrEmpty(text) ? image.name : text + " [" + image.name + "]";
		}
	}
}
