// EditorHost: plays the Unity editor's part for the plug-in, on the stand-ins (not Unity).
//
//   dotnet run --project examples/EditorHost -- <unity-project-folder> [<actions-file>]
//
// The folder becomes a Unity project (Assets/ with the plug-in's Resources, EditorPrefs.txt), the editor
// assembly is loaded and its [InitializeOnLoad] classes are started. Then actions are read, one a line, from
// the file (or standard input); blank lines and lines starting with '#' are skipped:
//   menu <path>                    run the [MenuItem] with that path (or the only one starting with it)
//   frames <n>                     n editor frames; prints the last Repaint of each window
//   click <text>                   the button or toggle with that text or image name is pressed
//   type <label> <text>            the text, password or number field after that label gets the text
//   pick <label> <item>            the popup after that label picks the item
//   toggle <label> on|off          the toggle with that text (or label) is set
//   answer <button>                the next dialog returns that button (a file panel: that path)
//   select <hierarchy path>        selects the object
//   inspect <hierarchy path>       selects it and shows the inspectors of its components
//   drop <asset path> on scene [<hierarchy path>] | on hierarchy <hierarchy path> | on window <title> <x> <y>
//                                  (on scene with a path: that object is under the mouse in the scene view)
//   play | stop                    enters or leaves play mode
//   send <hierarchy path> <Component>.<Method> <args>   calls the method as a game script would; from then on
//                                  the component's public delegate properties (playStateChanged …) print
//                                  "Event: <property> <arguments>" when raised. Vector2/3 and arrays as "1,2,3"
//   mouse <x> <y>                  puts the mouse at that game-view pixel (Input.mousePosition)
//   keys <KeyCode> …               the game's Input has those keys pressed in the next frame; released after it
//   dump                           the scene and the files under Assets/
//   layer <n> <name>               names user layer n, as the Tags and Layers settings do
//   key <KeyCode>                  the focused window (or the one named by `in`) gets that key pressed and
//                                  released: KeyDown and KeyUp passes with Event.keyCode set
//   undo                           Edit/Undo: the last frame's recorded changes go back, windows get "UndoRedoPerformed"
//   press <title> <x> <y>          the mouse goes down at (x, y) in the window (which gets the focus) and stays there
//   in <window title> <action>     click/type/pick/toggle meant for that window only (Unity sends an event to
//                                  one window); the titles are those of the transcript ("Select Layer", ...)
//   drag <label> <value>           drags the inspector's slider with that label: MouseDown, MouseDrag (the
//                                  slider takes the value) and MouseUp passes to the inspectors
// Quoting: words are split at blanks; double quotes group words into one ("User ID" is one word, "" an empty
// one). The last argument of an action takes the rest of the line, so `click Log In` needs no quotes.
// click/type/pick/toggle go to the controls drawn in the next frame: one drawn disabled, or none matching by that
// frame's end, prints "Ignored: <input> (disabled)" or "(no such control)" and the input is gone, as in Unity.
// In play mode the scripts' OnGUI lines of a frame are printed as "[Game] …".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EditorHost
{
	public static class Program
	{
		const float k_fStep = 1f / 30f;
		static readonly CultureInfo k_kInv = CultureInfo.InvariantCulture;
		static readonly List<string> s_aTranscript = new List<string>();
		/// <summary>The Hierarchy rows of the last frame; when they differ, hierarchyWindowChanged is raised as in Unity.</summary>
		static List<GameObject> s_aRows = new List<GameObject>();
		/// <summary>EditorApplication.update as the [InitializeOnLoad] constructors left it.</summary>
		static EditorApplication.CallbackFunction s_kUpdate;
		/// <summary>Keys the `keys` action pressed; released after the next engine frame.</summary>
		static readonly List<KeyCode> s_aKeys = new List<KeyCode>();

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: EditorHost <unity-project-folder> [<actions-file>]");
				return 2;
			}
			string sProject = Path.GetFullPath(args[0]);
			string sActions = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
			string sOldDir = Directory.GetCurrentDirectory();
			CopyFolder(ResourcesFolder(), Path.Combine(sProject, "Assets", "Resources"));
			Directory.SetCurrentDirectory(sProject);
			try
			{
				StandIn.DataPath = Path.Combine(sProject, "Assets");
				EditorStandIn.SetPrefsFile(Path.Combine(sProject, "EditorPrefs.txt"));
				SceneView kScene = ScriptableObject.CreateInstance<SceneView>();
				kScene.title = "Scene";
				kScene.Show();

				foreach (Type t in Assembly.Load("Bootstrap").GetTypes())
					if (t.IsDefined(typeof(InitializeOnLoad), false))
						RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				// Each run is a new editor session: the update callbacks are those the constructors set, as after Unity's
				// domain reload, also when one removed itself in an earlier run in this process.
				if (s_kUpdate == null)
					s_kUpdate = EditorApplication.update;
				else
					EditorApplication.update = s_kUpdate;
				Flush();

				foreach (string sRead in sActions != null ? File.ReadLines(sActions) : Lines(Console.In))
				{
					string sLine = sRead.Trim();
					if (sLine.Length == 0 || sLine.StartsWith("#", StringComparison.Ordinal))
						continue;
					Console.WriteLine("> " + sLine);
					try { Act(Words(sLine)); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
					catch (Exception e) { Console.WriteLine("Error: " + e.Message); }
					Flush();
				}
				foreach (EditorWindow w in EditorStandIn.Windows)
					w.Close();
				Flush();
				return 0;
			}
			finally { Directory.SetCurrentDirectory(sOldDir); }
		}

		static IEnumerable<string> Lines(TextReader r)
		{
			for (string s = r.ReadLine(); s != null; s = r.ReadLine())
				yield return s;
		}

		/// <summary>The plug-in's Resources folder, whose path the build writes into the assembly.</summary>
		static string ResourcesFolder()
		{
			foreach (AssemblyMetadataAttribute a in typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
				if (a.Key == "PluginResources")
					return a.Value;
			throw new InvalidOperationException("no PluginResources path in the assembly");
		}

		/// <summary>Copies the files that are not there yet.</summary>
		static void CopyFolder(string sFrom, string sTo)
		{
			foreach (string f in Directory.GetFiles(sFrom, "*", SearchOption.AllDirectories))
			{
				string d = Path.Combine(sTo, Path.GetRelativePath(sFrom, f));
				Directory.CreateDirectory(Path.GetDirectoryName(d));
				if (!File.Exists(d))
					File.Copy(f, d);
			}
		}

		static List<string> Words(string sLine)
		{
			List<string> a = new List<string>();
			StringBuilder sb = null;
			bool bQuoted = false;
			foreach (char c in sLine)
			{
				if (c == '"') { bQuoted = !bQuoted; sb = sb ?? new StringBuilder(); }
				else if (char.IsWhiteSpace(c) && !bQuoted) { if (sb != null) a.Add(sb.ToString()); sb = null; }
				else (sb = sb ?? new StringBuilder()).Append(c);
			}
			if (sb != null)
				a.Add(sb.ToString());
			return a;
		}

		static string Rest(List<string> a, int nFrom, int nEnd = 0) { return string.Join(" ", a.GetRange(nFrom, Math.Max(0, a.Count - nEnd - nFrom))); }

		static void Act(List<string> a)
		{
			switch (a[0])
			{
				case "menu": Menu(Rest(a, 1)); break;
				case "frames": int n = int.Parse(a[1], k_kInv); for (int i = 0; i < n; i++) Frame(i == n - 1); break;
				case "click": StandIn.Click(Rest(a, 1)); break;
				case "type": StandIn.Type(a[1], Rest(a, 2)); break;
				case "pick": StandIn.Pick(a[1], Rest(a, 2)); break;
				case "toggle": StandIn.Toggle(Rest(a, 1, 1), a[a.Count - 1] == "on"); break;
				case "answer": EditorStandIn.Answer(Rest(a, 1)); break;
				case "select": Selection.activeGameObject = Find(Rest(a, 1)); break;
				case "inspect":
					Selection.activeGameObject = Find(Rest(a, 1));
					foreach (Editor e in EditorStandIn.Inspectors)
						Console.WriteLine("Inspector: " + e.GetType().Name + " on " + e.target.name);
					break;
				case "drop": Drop(a); break;
				case "play": EditorApplication.isPlaying = true; break;
				case "stop": EditorApplication.isPlaying = false; break;
				case "send": Send(a); break;
				case "dump": Dump(); break;
				case "layer": EditorStandIn.SetLayerName(int.Parse(a[1], k_kInv), Rest(a, 2)); break;
				case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
				case "undo": Undo.PerformUndo(); break;
				case "press": Press(a); break;
				case "in": StandIn.InputWindow = a[1]; try { Act(a.GetRange(2, a.Count - 2)); } finally { StandIn.InputWindow = null; } break;
				case "drag": Drag(a[1], Rest(a, 2)); break;
				case "keys": foreach (string k in a.GetRange(1, a.Count - 1)) s_aKeys.Add((KeyCode)Enum.Parse(typeof(KeyCode), k, true)); s_aKeys.ForEach(e => StandIn.SetKey(e, true)); break;
				case "mouse": StandIn.MousePosition = new Vector2(float.Parse(a[1], k_kInv), float.Parse(a[2], k_kInv)); break;
				default: Console.WriteLine("unknown action: " + a[0]); break;
			}
		}

		/// <summary>Runs the [MenuItem] declared with that path, or the only one whose path starts with it.</summary>
		static void Menu(string sPath)
		{
			List<string> aFound = new List<string>();
			foreach (Type t in Assembly.Load("Bootstrap").GetTypes())
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					foreach (MenuItem k in m.GetCustomAttributes<MenuItem>())
						if (!k.validate && k.menuItem.StartsWith(sPath, StringComparison.Ordinal))
							aFound.Add(k.menuItem);
			string sRun = aFound.Contains(sPath) ? sPath : aFound.Count == 1 ? aFound[0] : null;
			if (sRun == null)
				Console.WriteLine("menu: " + (aFound.Count == 0 ? "no item " : "more than one item ") + "starts with " + sPath);
			else
				EditorApplication.ExecuteMenuItem(sRun);
		}

		static GameObject Find(string sPath)
		{
			GameObject go = StandIn.Find(sPath);
			if (go == null)
				throw new ArgumentException("no object at " + sPath);
			return go;
		}

		/// <summary>One editor frame: pending async work lands, then editor events, engine frame, windows, scene view,
		/// Project and Hierarchy rows, inspectors; input no control took is dropped. The last frame of an action keeps
		/// the Repaint transcripts.</summary>
		static void Frame(bool bLast)
		{
			for (int i = 0; i < 200 && SignInPending(); i++)
				Thread.Sleep(10);
			Thread.Sleep(1);
			s_aTranscript.Clear();
			EditorStandIn.DeliverSelectionChange();
			if (EditorStandIn.ProjectChanged)
			{
				EditorStandIn.ProjectChanged = false;
				Safe(() => EditorApplication.projectWindowChanged?.Invoke());
			}
			List<GameObject> aRows = HierarchyObjects();
			if (aRows.Count != s_aRows.Count || aRows.Exists(go => !ReferenceEquals(go, s_aRows[aRows.IndexOf(go)])))
				Safe(() => EditorApplication.hierarchyWindowChanged?.Invoke());
			s_aRows = aRows;
			Safe(() => EditorApplication.update?.Invoke());
			string[] aGame = StandIn.GUITranscript;
			StandIn.Frame(k_fStep);
			s_aKeys.ForEach(k => StandIn.SetKey(k, false));
			s_aKeys.Clear();
			if (StandIn.GUITranscript != aGame)
				foreach (string s in StandIn.GUITranscript)
					s_aTranscript.Add("[Game] " + s);

			foreach (EditorWindow w in EditorStandIn.Windows)
			{
				if (!w)
					continue;
				EditorStandIn.Send(w, "Update");
				EditorStandIn.Send(w, "OnInspectorUpdate");
				SceneView sv = w as SceneView;
				if (sv != null)
					Gui(w.title, () => SceneView.onSceneGUIDelegate?.Invoke(sv));
				else
					Gui(w.title, () => EditorStandIn.Send(w, "OnGUI"));
			}
			List<string> aFiles = AssetFiles();
			Gui("Project", () =>
			{
				for (int i = 0; i < aFiles.Count; i++)
					EditorApplication.projectWindowItemOnGUI?.Invoke(AssetDatabase.AssetPathToGUID(aFiles[i]), Row(i));
			});
			List<GameObject> aObjects = HierarchyObjects();
			Gui("Hierarchy", () =>
			{
				for (int i = 0; i < aObjects.Count; i++)
					EditorApplication.hierarchyWindowItemOnGUI?.Invoke(aObjects[i].GetInstanceID(), Row(i));
			});
			foreach (Editor e in EditorStandIn.Inspectors)
				Gui("Inspector " + e.target.name, e.OnInspectorGUI);
			StandIn.DropInput();

			Flush();
			if (bLast)
				foreach (string s in s_aTranscript)
					Console.WriteLine(s);
		}

		/// <summary>Layout, input (when input is queued) and Repaint passes; the Repaint lines go to the transcript.</summary>
		static void Gui(string sTitle, Action onGUI)
		{
			StandIn.GUIWindow = sTitle;
			string[] aLines = StandIn.RunGUIFrame(() => Safe(onGUI));
			StandIn.GUIWindow = null;
			foreach (string s in aLines)
				s_aTranscript.Add("[" + sTitle + "] " + s);
		}

		static void Safe(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException ? e.InnerException : e); }
		}

		/// <summary>True while the tool window's sign-in request is on its way (its answer comes on a thread-pool callback).</summary>
		static bool SignInPending()
		{
			FieldInfo kStatus = typeof(LogTab).GetField("m_eConnectStatus", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (EditorWindow w in EditorStandIn.Windows)
			{
				FieldInfo kTab = w.GetType().GetField("m_kLogTab", BindingFlags.Instance | BindingFlags.NonPublic);
				if (kTab != null && (ConnectStatus)kStatus.GetValue(kTab.GetValue(w)) == ConnectStatus.Connecting)
					return true;
			}
			return false;
		}

		static Rect Row(int i) { return new Rect(0f, i * 16f, 300f, 16f); }

		/// <summary>"Assets/..." paths of the files under Assets (no .meta files), sorted.</summary>
		static List<string> AssetFiles()
		{
			List<string> a = new List<string>();
			foreach (string f in Directory.GetFiles(Application.dataPath, "*", SearchOption.AllDirectories))
				if (!f.EndsWith(".meta", StringComparison.Ordinal))
					a.Add("Assets/" + Path.GetRelativePath(Application.dataPath, f).Replace('\\', '/'));
			a.Sort(StringComparer.Ordinal);
			return a;
		}

		/// <summary>The objects of the Hierarchy window in row order (objects hidden from it left out).</summary>
		static List<GameObject> HierarchyObjects()
		{
			List<GameObject> a = new List<GameObject>();
			foreach (GameObject go in StandIn.Roots)
				AddTree(go.transform, a);
			return a;
		}

		static void AddTree(Transform t, List<GameObject> a)
		{
			if ((t.gameObject.hideFlags & HideFlags.HideInHierarchy) != 0)
				return;
			a.Add(t.gameObject);
			for (int i = 0; i < t.childCount; i++)
				AddTree(t.GetChild(i), a);
		}

		/// <summary>drop &lt;asset&gt; on scene [&lt;path&gt;] | on hierarchy &lt;path&gt; | on window &lt;title&gt; &lt;x&gt; &lt;y&gt;:
		/// a DragUpdated and a DragPerform pass (each after a Layout pass) with the asset dragged;
		/// prints "Drag: rejected" when the DragUpdated pass leaves the reject icon.</summary>
		static void Drop(List<string> a)
		{
			Object kAsset = AssetDatabase.LoadAssetAtPath<Object>(a[1]);
			if (kAsset == null)
				throw new ArgumentException("no asset at " + a[1]);
			Action onGUI;
			if (a[3] == "scene")
			{
				SceneView sv = SceneView.lastActiveSceneView;
				StandIn.GUIMousePosition = new Vector2(1f, 1f);
				EditorStandIn.SetPickedObject(a.Count > 4 ? Find(Rest(a, 4)) : null);
				onGUI = () => SceneView.onSceneGUIDelegate?.Invoke(sv);
			}
			else if (a[3] == "hierarchy")
			{
				GameObject go = Find(Rest(a, 4));
				Rect r = Row(HierarchyObjects().IndexOf(go));
				StandIn.GUIMousePosition = r.center;
				onGUI = () => EditorApplication.hierarchyWindowItemOnGUI?.Invoke(go.GetInstanceID(), r);
			}
			else
			{
				string sTitle = Rest(a, 4, 2);
				EditorWindow w = Array.Find(EditorStandIn.Windows, x => x.title == sTitle);
				if (w == null)
					throw new ArgumentException("no window " + sTitle);
				StandIn.GUIMousePosition = new Vector2(float.Parse(a[a.Count - 2], k_kInv), float.Parse(a[a.Count - 1], k_kInv));
				onGUI = () => EditorStandIn.Send(w, "OnGUI");
			}
			EditorStandIn.SetDragObjects(new Object[] { kAsset }, new string[] { a[1] });
			foreach (EventType e in new EventType[] { EventType.DragUpdated, EventType.DragPerform })
			{
				DragAndDrop.visualMode = DragAndDropVisualMode.None;
				StandIn.BeginGUIPass(EventType.Layout);
				Safe(onGUI);
				StandIn.EndGUIPass();
				StandIn.BeginGUIPass(e);
				Safe(onGUI);
				StandIn.EndGUIPass();
				if (e == EventType.DragUpdated && DragAndDrop.visualMode == DragAndDropVisualMode.Rejected)
					Console.WriteLine("Drag: rejected");
			}
			EditorStandIn.SetDragObjects(null, null);
			EditorStandIn.SetPickedObject(null);
			StandIn.GUIMousePosition = new Vector2(0f, 0f);
		}

		/// <summary>drag &lt;label&gt; &lt;value&gt;: MouseDown, MouseDrag and MouseUp passes (each after a Layout pass) to
		/// the inspectors; the value is queued for the MouseDrag pass, as a slider takes it while dragged.</summary>
		static void Drag(string sLabel, string sValue)
		{
			foreach (EventType e in new EventType[] { EventType.MouseDown, EventType.MouseDrag, EventType.MouseUp })
			{
				if (e == EventType.MouseDrag)
					StandIn.Type(sLabel, sValue);
				foreach (Editor k in EditorStandIn.Inspectors)
				{
					StandIn.BeginGUIPass(EventType.Layout);
					Safe(k.OnInspectorGUI);
					StandIn.EndGUIPass();
					StandIn.BeginGUIPass(e);
					Safe(k.OnInspectorGUI);
					StandIn.EndGUIPass();
				}
			}
		}

		/// <summary>press &lt;title&gt; &lt;x&gt; &lt;y&gt;: the window gets the focus, then a Layout and a MouseDown pass with the
		/// mouse there; later passes keep that mouse position.</summary>
		static void Press(List<string> a)
		{
			string sTitle = Rest(a, 1, 2);
			EditorWindow w = Array.Find(EditorStandIn.Windows, x => x.title == sTitle);
			if (w == null)
				throw new ArgumentException("no window " + sTitle);
			w.Focus();
			SceneView sv = w as SceneView;
			Action onGUI = sv != null ? () => SceneView.onSceneGUIDelegate?.Invoke(sv) : () => EditorStandIn.Send(w, "OnGUI");
			StandIn.GUIMousePosition = new Vector2(float.Parse(a[a.Count - 2], k_kInv), float.Parse(a[a.Count - 1], k_kInv));
			foreach (EventType e in new EventType[] { EventType.Layout, EventType.MouseDown })
			{
				StandIn.BeginGUIPass(e);
				Safe(onGUI);
				StandIn.EndGUIPass();
			}
		}

		/// <summary>key &lt;KeyCode&gt;: a KeyDown and a KeyUp pass (each after a Layout pass) to the focused window
		/// (after `in &lt;title&gt;`: to that window).</summary>
		static void Key(KeyCode eKey)
		{
			EditorWindow w = StandIn.InputWindow != null ? Array.Find(EditorStandIn.Windows, x => x.title == StandIn.InputWindow) : EditorWindow.focusedWindow;
			if (w == null)
				throw new ArgumentException("no window has focus");
			foreach (EventType e in new EventType[] { EventType.KeyDown, EventType.KeyUp })
			{
				StandIn.BeginGUIPass(EventType.Layout);
				Safe(() => EditorStandIn.Send(w, "OnGUI"));
				StandIn.EndGUIPass();
				StandIn.BeginGUIPass(e).keyCode = eKey;
				Safe(() => EditorStandIn.Send(w, "OnGUI"));
				StandIn.EndGUIPass();
			}
		}

		/// <summary>send &lt;path&gt; &lt;Component&gt;.&lt;Method&gt; &lt;args&gt;: the first public overload with as many
		/// parameters whose arguments all convert.</summary>
		static void Send(List<string> a)
		{
			GameObject go = Find(a[1]);
			string[] aName = a[2].Split('.');
			Component c = Array.Find(go.GetComponents<Component>(), x => x != null && x.GetType().Name == aName[0]);
			if (c == null)
				throw new ArgumentException("no " + aName[0] + " on " + a[1]);
			List<string> aArgs = a.GetRange(3, a.Count - 3);
			Listen(c);
			foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				ParameterInfo[] aParams = m.GetParameters();
				if (m.Name != aName[1] || aParams.Length != aArgs.Count)
					continue;
				object[] aValues = new object[aParams.Length];
				try
				{
					for (int i = 0; i < aParams.Length; i++)
						aValues[i] = Arg(aArgs[i], aParams[i].ParameterType);
				}
				catch (Exception) { continue; }
				object r = m.Invoke(c, aValues);
				Console.WriteLine(a[2] + (m.ReturnType == typeof(void) ? " done" : " returned " + r));
				return;
			}
			throw new ArgumentException("no " + a[2] + " taking these " + aArgs.Count + " arguments");
		}

		static object Arg(string s, Type t)
		{
			if (t == typeof(string)) return s;
			if (t == typeof(int)) return int.Parse(s, k_kInv);
			if (t == typeof(float)) return float.Parse(s, k_kInv);
			if (t == typeof(bool)) return bool.Parse(s);
			if (t.IsEnum) return Enum.Parse(t, s, true);
			if (t == typeof(GameObject)) return Find(s);
			if (t == typeof(Vector2)) { float[] f = (float[])Arg(s, typeof(float[])); return new Vector2(f[0], f[1]); }
			if (t == typeof(Vector3)) { float[] f = (float[])Arg(s, typeof(float[])); return new Vector3(f[0], f[1], f[2]); }
			if (t.IsArray)
			{
				string[] aItems = s.Split(',');
				Array r = Array.CreateInstance(t.GetElementType(), aItems.Length);
				for (int i = 0; i < aItems.Length; i++)
					r.SetValue(Arg(aItems[i], t.GetElementType()), i);
				return r;
			}
			throw new ArgumentException("cannot pass a " + t.Name);
		}

		static readonly Dictionary<(Component, string), Delegate> s_kListeners = new Dictionary<(Component, string), Delegate>();

		/// <summary>Adds a printer to each public delegate property of the component that lacks it (the component may
		/// have reset the property since).</summary>
		static void Listen(Component c)
		{
			foreach (PropertyInfo p in c.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!typeof(Delegate).IsAssignableFrom(p.PropertyType) || !p.CanRead || !p.CanWrite)
					continue;
				Delegate d;
				if (!s_kListeners.TryGetValue((c, p.Name), out d))
				{
					ParameterExpression[] aParams = Array.ConvertAll(p.PropertyType.GetMethod("Invoke").GetParameters(), x => Expression.Parameter(x.ParameterType, x.Name));
					Expression kArgs = Expression.NewArrayInit(typeof(object), Array.ConvertAll(aParams, x => (Expression)Expression.Convert(x, typeof(object))));
					MethodInfo kPrint = typeof(Program).GetMethod("PrintEvent", BindingFlags.Static | BindingFlags.NonPublic);
					d = s_kListeners[(c, p.Name)] = Expression.Lambda(p.PropertyType, Expression.Call(kPrint, Expression.Constant(p.Name), kArgs), aParams).Compile();
				}
				Delegate kNow = (Delegate)p.GetValue(c);
				if (kNow == null || Array.IndexOf(kNow.GetInvocationList(), d) < 0)
					p.SetValue(c, Delegate.Combine(kNow, d));
			}
		}

		static void PrintEvent(string sName, object[] aArgs)
		{
			Console.WriteLine("Event: " + sName + " " + string.Join(" ", Array.ConvertAll(aArgs, x => x is float ? F((float)x) : x is Object ? ((Object)x).name : x + "")));
		}

		/// <summary>The scene hierarchy (components, local transform, materials, clips) and the files under Assets/.</summary>
		static void Dump()
		{
			Console.WriteLine("Scene:");
			foreach (GameObject go in StandIn.Roots)
				DumpTree(go.transform, "  ");
			Console.WriteLine("Assets:");
			foreach (string f in AssetFiles())
				Console.WriteLine("  " + f);
		}

		static void DumpTree(Transform t, string sIndent)
		{
			GameObject go = t.gameObject;
			List<string> aTypes = new List<string>();
			foreach (Component c in go.GetComponents<Component>())
				aTypes.Add(c != null ? c.GetType().Name : "(missing)");
			Console.WriteLine(sIndent + go.name + (go.activeSelf ? "" : " (inactive)") + " [" + string.Join(", ", aTypes) + "]"
				+ " pos " + V(t.localPosition) + " rot " + V(t.localRotation.eulerAngles) + " scale " + V(t.localScale));
			Renderer kRenderer = go.GetComponent<Renderer>();
			if (kRenderer != null)
				foreach (Material m in kRenderer.sharedMaterials)
					Console.WriteLine(sIndent + "  material " + (m != null ? m.name + " (" + (m.shader != null ? m.shader.name : "no shader") + ")" : "none"));
			foreach (AnimationClip k in AnimationUtility.GetAnimationClips(go))
				if (k != null)
					Console.WriteLine(sIndent + "  clip " + k.name + " " + F(k.length) + " s");
			AudioSource kAudio = go.GetComponent<AudioSource>();
			if (kAudio != null && kAudio.clip != null)
				Console.WriteLine(sIndent + "  audio " + kAudio.clip.name + " " + F(kAudio.clip.length) + " s");
			for (int i = 0; i < t.childCount; i++)
				DumpTree(t.GetChild(i), sIndent + "  ");
		}

		static string F(float f) { return f.ToString("0.###", k_kInv); }
		static string V(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }

		/// <summary>Prints what the editor wrote (dialogs, progress bars, menus, drags); Debug lines are already printed.</summary>
		static void Flush()
		{
			foreach (string s in EditorStandIn.TakeOutput())
				Console.WriteLine(s);
			StandIn.Log.Clear();
		}
	}
}
