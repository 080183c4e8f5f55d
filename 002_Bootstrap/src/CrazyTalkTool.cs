/*
 * An editor window that offers three tabs, one open at a time: login, actor loading and motion
 * loading. The open tab is kept in static flags mirrored to EditorPrefs, so the choice survives a
 * reload of the window. OnGUI draws a banner and a row of three tab buttons, then hands the body
 * to the LogTab, LoadTab or MotionTab instance for the open tab and calls NotShowThisTab on the
 * others. The editor callbacks pass selection, hierarchy, undo and destroy events to the tabs and
 * repaint. Update compares a static global selection against the editor's active object, and
 * RefreshWindow brings the two back in step.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using System;

public class CrazyTalkTool : EditorWindow
{
	/// <summary>
	/// Last selection stored by RefreshWindow; Update calls RefreshWindow again whenever the editor
	/// selection differs from this.
	/// </summary>
	private static GameObject m_kGlobalkSelectGameObj;
	/// <summary>
	/// Tab flags are static and also written to EditorPrefs; each tab button sets its own flag true
	/// and the other two false.
	/// </summary>
	private static bool m_bIsLogOpen;
	private static bool m_bIsLoadOpen;
	private static bool m_bIsLoadMotionOpen;
	[SerializeField]
	private Vector2 m_kScrollPosMenuBar;
	[SerializeField]
	private Vector2 m_kScrollPos;
	[SerializeField]
	private Texture2D m_CameraCTicon;
	[SerializeField]
	private EditorWindow m_kSceneWin;
	[SerializeField]
	private GameObject m_kSelectGameObj;
	/// <summary>
	/// Set after the one-time resize check in OnGUI, so the window is resized at most once per
	/// instance.
	/// </summary>
	private bool m_bHasDone;
	public static EditorWindow kCTWin;
	/// <summary>
	/// OnEnable adds LoadTab.UnDoReDoProcess; OnGUI invokes it with the command name when an undo
	/// or redo event arrives.
	/// </summary>
	private UnDoReDoDelegate m_kUnDoReDoDelegate;
	private MotionTab m_kMotionTab = new MotionTab();
	private LoadTab m_kLoadTab = new LoadTab();
	private LogTab m_kLogTab = new LogTab();
	/// <summary>
	/// -1 means no actor layer is known; while it stays negative the Load Motion button is
	/// disabled.
	/// </summary>
	private int m_LoadLayer = -1;
	[SerializeField]
	private Vector3 m_kTemPos = Vector3.zero;
	[SerializeField]
	private Vector3 m_kTemScale = Vector3.zero;

	public static CrazyTalkTool Instance { get; private set; }

	public static bool IsOpen
	{
		// The window counts as open when a window can be found under this class's type name.
		get { return CUnityGUIFunction.GetWindowByName(typeof(CrazyTalkTool).ToString()) != null; }
	}

	[MenuItem("Tools/CrazyTalk Avatar")]
	public static void ShowRLTab()
	{
		kCTWin = EditorWindow.GetWindow<CrazyTalkTool>("CrazyTalk");
	}

	/// <summary>
	/// Opens the window first when no handle is stored, so Focus always has a target.
	/// </summary>
	public static void FocusRLTab()
	{
		if (null == kCTWin)
		{
			ShowRLTab();
		}
		kCTWin.Focus();
	}

	/// <summary>
	/// Only keys already present in EditorPrefs are read; a missing key leaves the static flag
	/// unchanged.
	/// </summary>
	void OnEnable()
	{
		if (EditorPrefs.HasKey("IsLogOpen"))
		{
			m_bIsLogOpen = EditorPrefs.GetBool("IsLogOpen");
		}
		if (EditorPrefs.HasKey("IsLoadOpen"))
		{
			m_bIsLoadOpen = EditorPrefs.GetBool("IsLoadOpen");
		}
		if (EditorPrefs.HasKey("IsLoadMotionOpen"))
		{
			m_bIsLoadMotionOpen = EditorPrefs.GetBool("IsLoadMotionOpen");
		}
		m_kUnDoReDoDelegate += new UnDoReDoDelegate(m_kLoadTab.UnDoReDoProcess);
	}

	/// <summary>
	/// Does nothing unless the global selection exists and has an AvatarShaderControl component.
	/// </summary>
	void SetInspectorIsPreviewFalse()
	{
		if (m_kGlobalkSelectGameObj != null)
		{
			AvatarShaderControl kShaderControl = m_kGlobalkSelectGameObj.GetComponent<AvatarShaderControl>();
			if (kShaderControl != null)
			{
				kShaderControl.IsPreview = false;
			}
		}
	}

	public void OnGUI()
	{
		if (Event.current.commandName == "UndoRedoPerformed")
		{
			if (m_kUnDoReDoDelegate != null) m_kUnDoReDoDelegate(Event.current.commandName);
			Repaint();
		}

		CameraEditor.m_kMotherWindow = this;

		// On the first GUI pass that has a window handle, the non-public "docked" property is read
		// through reflection; only a floating window is resized to 450 by 650.
		if (!m_bHasDone && kCTWin != null)
		{
			const System.Reflection.BindingFlags kFlags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
			System.Reflection.MethodInfo kDockedGetter = typeof(EditorWindow).GetProperty("docked", kFlags).GetGetMethod(true);

			if (!(bool)kDockedGetter.Invoke(this, null))
			{
				kCTWin.position = new Rect(kCTWin.position.x, kCTWin.position.y, 450, 650);
			}
			m_bHasDone = true;
		}

		if (kCTWin == null)
		{
			kCTWin = this;
		}

		// A stored failed login forces the login tab open and closes the other two, in memory and
		// in EditorPrefs.
		if (EditorPrefs.HasKey("IsLogSuccess"))
		{
			if (!EditorPrefs.GetBool("IsLogSuccess"))
			{
				m_bIsLogOpen = true;
				m_bIsLoadOpen = false;
				m_bIsLoadMotionOpen = false;
				EditorPrefs.SetBool("IsLogOpen", true);
				EditorPrefs.SetBool("IsLoadOpen", false);
				EditorPrefs.SetBool("IsLoadMotionOpen", false);
			}
		}

		// If no tab is open, the saved flags are read again; if all of them are still false, the
		// login tab becomes the default below.
		if (!m_bIsLoadMotionOpen && !m_bIsLogOpen && !m_bIsLoadOpen)
		{
			if (EditorPrefs.HasKey("IsLogOpen"))
			{
				m_bIsLogOpen = EditorPrefs.GetBool("IsLogOpen");
			}
			if (EditorPrefs.HasKey("IsLoadOpen"))
			{
				m_bIsLoadOpen = EditorPrefs.GetBool("IsLoadOpen");
			}
			if (EditorPrefs.HasKey("IsLoadMotionOpen"))
			{
				m_bIsLoadMotionOpen = EditorPrefs.GetBool("IsLoadMotionOpen");
			}
		}

		if (!m_bIsLoadMotionOpen && !m_bIsLogOpen && !m_bIsLoadOpen)
		{
			m_bIsLogOpen = true;
			EditorPrefs.SetBool("IsLogOpen", m_bIsLogOpen);
		}

		// Caps the frame rate at 30 while a motion toggle or actor preview is active; -1 puts back
		// the platform default.
		if (m_kMotionTab.ToggleUpIndex != -1 || m_kLoadTab.LookPreview)
		{
			Application.targetFrameRate = 30;
		}
		else
		{
			Application.targetFrameRate = -1;
		}

		string sBannerName = "CrazyTalk7";
		// The alternate banner is shown only after a successful login when the plugin is not
		// registered.
		if (m_kLogTab.GetIsLogSuccess && !m_kLogTab.GetStatePluginInReg)
		{
			sBannerName = "CrazyTalk7_Free";
		}

		bool bBannerClicked = GUILayout.Button(CTPluginResource.GetResourceTexture(sBannerName), GUILayout.Height(80));
		if (bBannerClicked)
		{
			Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en01");
		}

		m_kScrollPosMenuBar = EditorGUILayout.BeginScrollView(m_kScrollPosMenuBar, GUILayout.Height(75));
		EditorGUILayout.BeginHorizontal();

		if (m_bIsLogOpen)
		{
			GUI.color = Color.grey;
		}

		if (Application.isPlaying)
		{
			GUI.enabled = false;
		}

		GUIStyle kButtonStyle = new GUIStyle("button");
		// Each button gets a third of the width less 15 pixels, with a floor of 133; a 465-pixel
		// window gives 150, and a 300-pixel window gives 95, raised to 133.
		int iButtonWidth = (int)((position.width - 15) / 3);
		iButtonWidth = iButtonWidth < 133 ? 133 : iButtonWidth;
		Color kNormalColor = kButtonStyle.normal.textColor;
		Color kActiveColor = Color.white;
		// Without the Pro editor skin, black marks the active tab and grey the others.
		if (!InternalEditorUtility.HasPro())
		{
			kActiveColor = Color.black;
			kNormalColor = Color.grey;
		}

		GUIContent kContent = new GUIContent();
		kContent.image = CTPluginResource.GetResourceTexture(m_bIsLogOpen ? "Login_Click" : "Login");
		kContent.text = "User LogIn";
		kButtonStyle.imagePosition = ImagePosition.ImageAbove;
		kButtonStyle.normal.textColor = m_bIsLogOpen ? kActiveColor : kNormalColor;
		bool bLogClicked = GUILayout.Button(kContent, kButtonStyle, GUILayout.Width(iButtonWidth), GUILayout.Height(60));
		if (bLogClicked)
		{
			RefreshWindow();
			m_bIsLogOpen = true;
			EditorPrefs.SetBool("IsLogOpen", m_bIsLogOpen);
			m_bIsLoadOpen = false;
			EditorPrefs.SetBool("IsLoadOpen", m_bIsLoadOpen);
			m_bIsLoadMotionOpen = false;
			EditorPrefs.SetBool("IsLoadMotionOpen", m_bIsLoadMotionOpen);
		}
		GUI.color = Color.white;
		// Load Actor is usable only after a successful login, and never in play mode.
		GUI.enabled = m_kLogTab.GetIsLogSuccess;

		if (m_bIsLoadOpen)
		{
			GUI.color = Color.gray;
		}

		if (Application.isPlaying)
		{
			GUI.enabled = false;
		}

		kContent.image = CTPluginResource.GetResourceTexture(m_bIsLoadOpen ? "Actor_Click" : "Actor");
		kContent.text = "Load Actor";
		kButtonStyle.normal.textColor = m_bIsLoadOpen ? kActiveColor : kNormalColor;
		bool bLoadClicked = GUILayout.Button(kContent, kButtonStyle, GUILayout.Width(iButtonWidth), GUILayout.Height(60));
		if (bLoadClicked)
		{
			RefreshWindow();
			m_bIsLoadOpen = true;
			EditorPrefs.SetBool("IsLoadOpen", m_bIsLoadOpen);
			m_bIsLogOpen = false;
			EditorPrefs.SetBool("IsLogOpen", m_bIsLogOpen);
			m_bIsLoadMotionOpen = false;
			EditorPrefs.SetBool("IsLoadMotionOpen", m_bIsLoadMotionOpen);
		}
		GUI.color = Color.white;

		if (m_bIsLoadMotionOpen)
		{
			GUI.color = Color.gray;
		}

		// Takes the layer from the motion tab's selection when no layer has been recorded yet.
		if (m_LoadLayer < 0 && m_kMotionTab != null)
		{
			if (m_kMotionTab.selectGameObject != null)
			{
				m_LoadLayer = m_kMotionTab.selectGameObject.layer;
			}
		}

		if (Application.isPlaying || m_LoadLayer < 0)
		{
			GUI.enabled = false;
		}

		kContent.image = CTPluginResource.GetResourceTexture(m_bIsLoadMotionOpen ? "Motion_Click" : "Motion");
		kContent.text = "Load Motion";
		kButtonStyle.normal.textColor = m_bIsLoadMotionOpen ? kActiveColor : kNormalColor;
		bool bMotionClicked = GUILayout.Button(kContent, kButtonStyle, GUILayout.Width(iButtonWidth), GUILayout.Height(60));
		if (bMotionClicked)
		{
			RefreshWindow();
			m_bIsLoadMotionOpen = true;
			EditorPrefs.SetBool("IsLoadMotionOpen", m_bIsLoadMotionOpen);
			m_bIsLogOpen = false;
			EditorPrefs.SetBool("IsLogOpen", m_bIsLogOpen);
			m_bIsLoadOpen = false;
			EditorPrefs.SetBool("IsLoadOpen", m_bIsLoadOpen);
		}
		GUI.color = Color.white;

		if (Application.isPlaying)
		{
			GUI.enabled = false;
		}

		// Resets color and enabled state so the tab body below is drawn enabled whatever the
		// buttons set.
		GUI.color = Color.white;
		GUI.enabled = true;
		EditorGUILayout.EndHorizontal();

		EditorGUILayout.EndScrollView();
		m_kScrollPos = EditorGUILayout.BeginScrollView(m_kScrollPos);

		if (m_bIsLogOpen)
		{
			m_kLogTab.CreatLogTab(position);
			// The login tab turns off any running preview.
			Autorun.m_bIsPreviewing = false;
		}

		// Keeps repainting while the login tab is connecting, so its state updates without user
		// input.
		if (m_bIsLogOpen && m_kLogTab.Connecting)
		{
			Repaint();
		}

		if (m_bIsLoadOpen)
		{
			if (m_kLoadTab.LookPreview)
			{
				Repaint();
			}
			m_kLoadTab.CreatLoadingTag(position);

			// The load tab's selection decides the layer; with nothing selected it returns to -1,
			// which disables Load Motion.
			if (m_kLoadTab.SelectGameObj != null)
			{
				m_LoadLayer = m_kLoadTab.SelectGameObj.layer;
			}
			else
			{
				m_LoadLayer = -1;
			}
		}

		if (m_bIsLoadMotionOpen)
		{
			if (m_kMotionTab.ToggleUpIndex != -1)
			{
				Repaint();
			}

			m_kMotionTab.LoadMotionTab(position);
		}

		// Each tab that is not open is told so on every GUI pass.
		if (!m_bIsLoadOpen)
		{
			m_kLoadTab.NotShowThisTab();
		}

		if (!m_bIsLoadMotionOpen)
		{
			m_kMotionTab.NotShowThisTab();
		}

		GUIStyle kLabelStyle = new GUIStyle("label");
		kLabelStyle.alignment = TextAnchor.MiddleRight;

		// Adds blank space at the end of the scrolled body before the footer.
		for (int iSpace = 0; iSpace < 12; iSpace++)
		{
			EditorGUILayout.Space();
		}
		EditorGUILayout.EndScrollView();

		EditorGUILayout.BeginHorizontal();
		GUILayout.Label("Version 1.03.1726.1", GUILayout.Width((position.width - 20) / 2));
		// The edition label appears only after a successful login.
		if (m_kLogTab.GetIsLogSuccess)
		{
			if (m_kLogTab.GetStatePluginInReg)
			{
				GUILayout.Label("Paid Version", kLabelStyle, GUILayout.Width((position.width - 20) / 2));
			}
			else
			{
				GUILayout.Label("Free Version", kLabelStyle, GUILayout.Width((position.width - 20) / 2));
			}
		}
		EditorGUILayout.EndHorizontal();
	}

	void Update()
	{
		// Refreshes only when the editor selection has moved away from the stored global
		// selection.
		if (m_kGlobalkSelectGameObj != UnityEditor.Selection.activeGameObject)
		{
			RefreshWindow();
		}

		// The login tab is updated on every editor tick, whichever tab is open.
		m_kLogTab.Update();
	}

	void OnInspectorUpdate()
	{
		// Checks whether any scene view is the focused window.
		bool bSceneViewFocused = false;
		if (UnityEditor.SceneView.sceneViews.Count > 0)
		{
			foreach (UnityEditor.SceneView kSceneView in UnityEditor.SceneView.sceneViews)
			{
				if (object.Equals(kSceneView, UnityEditor.EditorWindow.focusedWindow))
				{
					bSceneViewFocused = true;
					break;
				}
			}
		}

		// While the actor tab is open, the watched object follows the load tab's selection; if the
		// actor is moved or scaled while the Inspector has focus, the camera viewport is realigned
		// and the new transform stored.
		if (m_bIsLoadOpen)
		{
			if (m_kSelectGameObj != null)
			{
				if (object.Equals(m_kSelectGameObj, m_kLoadTab.SelectGameObj))
				{
					// The Inspector is recognised by comparing the focused window's string form.
					if (EditorWindow.focusedWindow != null && EditorWindow.focusedWindow.ToString() == " (UnityEditor.InspectorWindow)" && (!object.Equals(m_kSelectGameObj.transform.position, m_kTemPos) || !object.Equals(m_kSelectGameObj.transform.localScale, m_kTemScale)))
					{
						m_kLoadTab.CameEditor.SetInspectPosChangeViewPortPos();
						m_kTemPos = m_kSelectGameObj.transform.position;
						m_kTemScale = m_kSelectGameObj.transform.localScale;
					}
				}
				else
				{
					m_kSelectGameObj = m_kLoadTab.SelectGameObj;
				}
			}
			else
			{
				m_kSelectGameObj = m_kLoadTab.SelectGameObj;
			}
		}

		// Same check when a scene view has focus; an unchanged transform only repaints.
		if (m_bIsLoadOpen)
		{
			if (bSceneViewFocused)
			{
				if (m_kSelectGameObj != null)
				{
					if (object.Equals(m_kSelectGameObj, m_kLoadTab.SelectGameObj))
					{
						if (!object.Equals(m_kSelectGameObj.transform.position, m_kTemPos) || !object.Equals(m_kSelectGameObj.transform.localScale, m_kTemScale))
						{
							m_kLoadTab.CameEditor.SetInspectPosChangeViewPortPos();
							m_kTemPos = m_kSelectGameObj.transform.position;
							m_kTemScale = m_kSelectGameObj.transform.localScale;
						}
						else
						{
							Repaint();
						}
					}
					else
					{
						m_kSelectGameObj = m_kLoadTab.SelectGameObj;
					}
				}
				else
				{
					m_kSelectGameObj = m_kLoadTab.SelectGameObj;
				}
			}
		}
	}

	void OnSelectionChange()
	{
		m_kMotionTab.TabOnSelectChange();
		m_kLoadTab.TabOnSelectChange();

		// Repaints only when no motion toggle or actor preview is active, since OnGUI already
		// repaints in those states.
		if (m_kMotionTab.ToggleUpIndex == -1)
		{
			if (!m_kLoadTab.LookPreview)
			{
				Repaint();
			}
		}
	}

	void OnHierarchyChange()
	{
		if (m_bIsLoadOpen)
		{
			m_kLoadTab.TabOnHierachy();
		}

		if (m_bIsLoadMotionOpen)
		{
			m_kMotionTab.TabOnHierachy();
		}
	}

	/// <summary>
	/// Lets both tabs clean up, ends any preview and syncs the global selection before the window
	/// closes.
	/// </summary>
	void OnDestroy()
	{
		m_kLoadTab.TabOnDestroy();
		m_kMotionTab.TabOnDestroy();
		Autorun.m_bIsPreviewing = false;
		RefreshWindow();
	}

	/// <summary>
	/// Stores the editor selection as the global selection and repaints, so Update refreshes again
	/// only when the selection changes.
	/// </summary>
	void RefreshWindow()
	{
		m_kGlobalkSelectGameObj = Selection.activeGameObject;
		Repaint();
	}

	/// <summary>
	/// Converts a screen position to a window-relative one, e.g. (300,200) minus (100,50) gives
	/// (200,150).
	/// </summary>
	Vector2 TranMousePosOnWindow(Vector2 kScreenPos, Vector2 WindowPos)
	{
		return kScreenPos - WindowPos;
	}

	/// <summary>
	/// Mode 1 sizes the array and saves the alpha of every shared material of the object and its
	/// inactive children; mode 0 writes the saved alphas back in the same order.
	/// </summary>
	void SaveAndSetAlfa(GameObject kTargetObj, ref float[] fAlphaValue, int iMode)
	{
		Renderer[] kRenderers = kTargetObj.GetComponentsInChildren<Renderer>(true);

		if (iMode == 1)
		{
			int iMaterialCount = 0;
			foreach (Renderer kRenderer in kRenderers)
			{
				for (int iIndex = 0; iIndex < kRenderer.sharedMaterials.Length; iIndex++)
				{
					iMaterialCount++;
				}
			}
			// One slot per material slot plus one spare; renderers with 2 and 1 materials give an
			// array of length 4.
			fAlphaValue = new float[iMaterialCount + 1];
		}

		int iAlphaIndex = 0;
		foreach (Renderer kRenderer in kRenderers)
		{
			for (int iMaterial = 0; iMaterial < kRenderer.sharedMaterials.Length; iMaterial++)
			{
				if (kRenderer.sharedMaterials[iMaterial])
				{
					Color kColor = kRenderer.sharedMaterials[iMaterial].color;

					if (iMode == 1)
					{
						fAlphaValue[iAlphaIndex] = kColor.a;
					}

					if (iMode == 0)
					{
						kColor.a = fAlphaValue[iAlphaIndex];
						kRenderer.sharedMaterials[iMaterial].color = kColor;
					}
				}
				// The index also advances for empty material slots, so saved and restored values
				// stay aligned.
				iAlphaIndex++;
			}
		}
	}

	/// <summary>
	/// Static access to the global selection that RefreshWindow and Update keep in step.
	/// </summary>
	public static GameObject GlobalSelectGameObj
	{
		get { return m_kGlobalkSelectGameObj; }
		set { m_kGlobalkSelectGameObj = value; }
	}
}
