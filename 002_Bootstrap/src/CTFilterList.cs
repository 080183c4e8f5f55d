/*
 * Editor popup that scans the project's Assets folder for files in one of two extension groups and
 * lists them under two foldouts. On Apply it either loads the chosen file as an actor through a
 * caller-supplied delegate or loads it as an animation clip onto a selected GameObject. Callers
 * configure it through the write-only properties at the bottom, and setting the filter mode runs
 * the scan. The path list and the per-row selection flags are parallel lists indexed together, and
 * the first group always comes before the second. Losing focus, or finishing Apply, closes the
 * window.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using UnityEditorInternal;



public class CTFilterList : EditorWindow
{

	/// <summary>
	/// Set after the first OnGUI pass so the window is moved into screen bounds only once.
	/// </summary>
	bool m_bHasInItial = false;
	/// <summary>
	/// Invoked in actor mode by DoApply. While it is null the call is skipped, but the load tab
	/// cleanup and refresh still run.
	/// </summary>
	Loadingdelegate m_kLoadingActorFun;
	GameObject m_kSelectGameObj;
	MotionTab m_kMotionTag;

	/// <summary>
	/// Raised by OnLostFocus; Update performs the actual Close on its next tick.
	/// </summary>
	bool m_bClose = false;
	LoadTab kLoadTab;
    GUIStyle m_kStyleHightlight;

	/// <summary>
	/// Entries of the first extension group. Its Length marks where the second group starts inside
	/// m_aListFilePath.
	/// </summary>
	private string[] m_kFilePath1;
	private string[] m_kFilePath2;
    bool m_bMutiSelect = false;

	/// <summary>
	/// Full file paths: all of m_kFilePath1 followed by all of m_kFilePath2. m_aListButtonState
	/// holds one flag per entry at the same index.
	/// </summary>
	private List<string> m_aListFilePath = new List<string>();
	private List<bool> m_aListButtonState = new List<bool>();

	private Vector2 m_kScrollPosMenuBar = Vector2.zero;
	GUIStyle m_kStyle = new GUIStyle();

	/// <summary>
	/// Index of the selected row, or -1 when none is chosen; DoApply does nothing while it is -1.
	/// </summary>
	int m_iNowToggle = -1;
	/// <summary>
	/// 0 lists actor files and 1 lists motion files; it is -1 until SetFilterMode is assigned.
	/// </summary>
	int m_iFilterMode = -1;
	/// <summary>
	/// Clip slot the loaded motion should occupy. In multi-select mode DoApply overwrites it with
	/// the current clip count, so each motion is appended.
	/// </summary>
	int m_iOrder = -1;

	bool m_bShowFolder1 = true;
	bool m_bShowFolder2 = true;

	string m_kPath1Title = "";
	string m_kPath2Title = "";

  	/// <summary>
  	/// Recursively collects .uctProject files into m_kFilePath1 and .uctModel files into
  	/// m_kFilePath2, then returns them concatenated in that order.
  	/// </summary>
  	List<string> GetCTActorFile()
    { 
		// On the macOS editor every file is enumerated and its extension compared
		// case-insensitively; other platforms pass the extension as a search pattern.
		if (Application.platform == RuntimePlatform.OSXEditor)
		{
			List<string> folderList = new List<string>();
			List<string> list1 = new List<string>();
			List<string> lisst2 = new List<string>();
			string[] files = Directory.GetFiles(Application.dataPath+"/",  "*", SearchOption.AllDirectories);
			foreach (string file in files)    
			{   
				string extension = Path.GetExtension(file);
				if (string.Compare(extension, ".uctProject", true) == 0)
				{
					list1.Add(file);
				}
				else if (string.Compare(extension, ".uctModel", true) == 0)
				{
					lisst2.Add(file);
				}
			}
			m_kFilePath1 = new string[list1.Count];
			m_kFilePath2 = new string[lisst2.Count];
			list1.CopyTo(m_kFilePath1);
			lisst2.CopyTo(m_kFilePath2);
			folderList.AddRange(m_kFilePath1);
			folderList.AddRange(m_kFilePath2);
			return folderList;
		}
		else
		{
			List<string> folderList = new List<string>();
			m_kFilePath1 = Directory.GetFiles(Application.dataPath+"/",  "*.uctProject", SearchOption.AllDirectories);
			m_kFilePath2 = Directory.GetFiles(Application.dataPath+"/",  "*.uctModel", SearchOption.AllDirectories);
			folderList.AddRange(m_kFilePath1);
			folderList.AddRange(m_kFilePath2);
        	return folderList;
		}
    }

  	/// <summary>
  	/// Same scan as GetCTActorFile, with .uctMotion and .uctIdle files in the first group and
  	/// .uctScript files in the second.
  	/// </summary>
  	List<string> GetCTMotionFile()
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
		{
			List<string> folderList = new List<string>();
			List<string> list1 = new List<string>();
			List<string> lisst2 = new List<string>();
			string[] files = Directory.GetFiles(Application.dataPath+"/",  "*", SearchOption.AllDirectories);
			foreach (string file in files)    
			{   
				string extension = Path.GetExtension(file);
				if (string.Compare(extension, ".uctMotion", true) == 0 || string.Compare(extension, ".uctIdle", true) == 0)
				{
					list1.Add(file);
				}
				else if (string.Compare(extension, ".uctScript", true) == 0)
				{
					lisst2.Add(file);
				}
			}
			m_kFilePath1 = new string[list1.Count];
			m_kFilePath2 = new string[lisst2.Count];
			list1.CopyTo(m_kFilePath1);
			lisst2.CopyTo(m_kFilePath2);
			folderList.AddRange(m_kFilePath1);
			folderList.AddRange(m_kFilePath2);
			return folderList;
		}
		else
		{
			List<string> folderList = new List<string>();
        	string[] filesMotion = Directory.GetFiles(Application.dataPath+"/",  "*.uctMotion", SearchOption.AllDirectories);
			m_kFilePath2 = Directory.GetFiles(Application.dataPath+"/",  "*.uctScript", SearchOption.AllDirectories);
			string[] idleMotion = Directory.GetFiles(Application.dataPath+"/",  "*.uctIdle", SearchOption.AllDirectories);
			// Motion files come before idle files in the first group. For example, 3 motions and 2
			// idles give a 5-entry array with the idles at indices 3 and 4.
			m_kFilePath1 = new string[filesMotion.Length + idleMotion.Length];
			filesMotion.CopyTo(m_kFilePath1, 0);
			idleMotion.CopyTo(m_kFilePath1, filesMotion.Length);
			folderList.AddRange(m_kFilePath1);
        	folderList.AddRange(m_kFilePath2);
        	return folderList;
		}
    }

	public void ConnectLoadingActorFunction(Loadingdelegate kLoadingFun)
	{
		m_kLoadingActorFun = kLoadingFun;
	}

	/// <summary>
	/// Before closing, clears the motion tab's highlighted index so nothing stays marked after the
	/// popup goes away.
	/// </summary>
	void Update()
	{
		if (m_bClose)
		{
			if (m_kMotionTag != null)
			{
				m_kMotionTag.EditTurnBlueIndex = -1;
			}
			Close();
		}
	}
	void OnLostFocus()
	{
		m_bClose = true;
	}

	void Initial()
	{

		// Any other mode leaves the lists and titles unchanged.
		switch (m_iFilterMode)
		{
			case 0:	//actor	
				m_aListFilePath = GetCTActorFile();
				m_kPath1Title = "Project List";
                m_kPath2Title = "Model List";
				break;
			case 1:	//motion
				m_aListFilePath = GetCTMotionFile();
				m_kPath1Title = "Motion List";
                m_kPath2Title = "Script List";
				break;
			default:
				break;
		}
	}
	/// <summary>
	/// Keeps the 200x300 popup inside the screen, with the rule of CUnityGUIFunction.CTFilterWindowAdjust:
	/// a position already off screen is left as it is.
	/// </summary>
	static void ResizeCTAView(EditorWindow kWindow)
	{
		Rect kRect = kWindow.position;
		Resolution kResolution = Screen.currentResolution;
		if (kRect.x > kResolution.width || kRect.x < 0f || kRect.y > kResolution.height || kRect.y < 0f)
			return;
		if (kRect.x + 200f > kResolution.width)
			kRect.x = kResolution.width - 200f;
		if (kRect.y + 300f > kResolution.height)
			kRect.y = kResolution.height - 300f;
		kWindow.position = kRect;
	}

	void OnGUI()
	{
		if (!m_bHasInItial)
		{
			ResizeCTAView(this);
			m_bHasInItial = true;
		}

		m_kScrollPosMenuBar = EditorGUILayout.BeginScrollView(m_kScrollPosMenuBar);

		// The flag list is rebuilt, all false, whenever its length differs from the path list, as
		// after a scan. This keeps index access in OnItemGUI and DoApply in range.
		int currentCount = m_aListFilePath.Count;
		int wasCount = m_aListButtonState.Count;
		if (currentCount != wasCount)
		{
			m_aListButtonState.Clear();
			for (int i = 0; i < m_aListFilePath.Count; i++)
			{
				m_aListButtonState.Add(false);
			}
		}

		if (m_aListFilePath.Count == m_aListButtonState.Count)
		{
			m_bShowFolder1 = EditorGUILayout.Foldout(m_bShowFolder1, m_kPath1Title);
			if (m_bShowFolder1)
			{
				// Rows 0 to m_kFilePath1.Length-1 belong to the first foldout and the rest to the
				// second, so one index space serves both.
				for (int i = 0; i < m_kFilePath1.Length; i++)
				{
					OnItemGUI(i);				
				}
			}

			m_bShowFolder2 = EditorGUILayout.Foldout(m_bShowFolder2, m_kPath2Title);
			if (m_bShowFolder2)
			{
				for (int i = m_kFilePath1.Length; i < m_aListFilePath.Count; i++)
				{
					OnItemGUI(i);
				}
            }
		}

		EditorGUILayout.Space();
		EditorGUILayout.EndScrollView();
		EditorGUILayout.Space();

		if (GUILayout.Button("Apply"))
		{
			// Focus goes back to the tool window held in a static field, if it is open, before the
			// load runs.
			if (CrazyTalkTool.kCTWin != null)
			{
				CrazyTalkTool.kCTWin.Focus();
			}
			DoApply();
		}
	}
	/// <summary>
	/// Draws one row. In single-select mode the row is a flat button and the selected row sits on a
	/// gray bar; in multi-select mode the row is a toggle.
	/// </summary>
	void OnItemGUI(int i)
	{
		if (!m_bMutiSelect)
		{
			// The 600x1 gray texture is built once and reused as the highlight background.
			if (m_kStyleHightlight == null)
			{
                m_kStyleHightlight = new GUIStyle();
                m_kStyleHightlight.normal.background = MakeTex(600, 1, Color.gray);
			}
			if (m_iNowToggle == i)
			{
				EditorGUILayout.BeginHorizontal(m_kStyleHightlight);
				m_kStyle.normal.textColor = Color.white;
			}
			else
			{
				// Each non-selected row's flag is cleared on every pass. The row selected before a
				// click is therefore cleared on the next pass, leaving only the selected row's
				// flag true.
				m_aListButtonState[i] = false;
				EditorGUILayout.BeginHorizontal();
				// Text is grey when InternalEditorUtility.HasPro() returns true, otherwise black.
				m_kStyle.normal.textColor = (InternalEditorUtility.HasPro() ? Color.grey : Color.black);
			}
			GUILayout.Space(20);
			if (GUILayout.Button(Path.GetFileNameWithoutExtension(m_aListFilePath[i]), m_kStyle,GUILayout.Height(17)))
			{
				m_iNowToggle = i;
				m_aListButtonState[i] = true;
			}
			EditorGUILayout.EndHorizontal();
        }
		else
		{
		    EditorGUILayout.BeginHorizontal();

            if (!m_bMutiSelect && i != m_iNowToggle)
			{
				m_aListButtonState[i] = false;
			}
			GUILayout.Space(20);
			m_aListButtonState[i] = GUILayout.Toggle(m_aListButtonState[i], Path.GetFileNameWithoutExtension(m_aListFilePath[i]));
			// The last checked row becomes m_iNowToggle so the -1 guard in DoApply passes; DoApply
			// still loads every checked row.
			if (m_aListButtonState[i])
			{
				m_iNowToggle = i;
			}
            EditorGUILayout.EndHorizontal();
        }
	}
	
	/// <summary>
	/// Loads every row whose flag is set, reports motion files that failed, and closes the window.
	/// </summary>
	void	 DoApply()
	{
		if (m_iNowToggle == -1)
		{
			return;
		}


		List<string> loadFailList = new List<string>();
		for (int i = 0; i < m_aListFilePath.Count; i++)
		{


			if (m_aListButtonState[i])
			{
				string file = m_aListFilePath[i];
				string dataPath = Application.dataPath;
				int length = dataPath.Length;
				// Application.dataPath ends in "Assets", so cutting at its length minus 6 keeps
				// the project-relative path. Example: dataPath "/p/Assets" (length 9) and file
				// "/p/Assets/a.uctMotion" give Substring(3) = "Assets/a.uctMotion".
				string assetPath = file.Substring(length - 6);
				UnityEngine.Object obj = AssetDatabase.LoadAssetAtPath(assetPath, typeof(UnityEngine.Object));
	
				if (obj != null)
				{
					switch (m_iFilterMode)
					{
						case 0:	//actor	
							// The load tab's selected object is passed by ref, together with a
							// null camera and the layer number. Afterwards the load tab removes
							// leftovers and refreshes its selection.
							GameObject kActorObj = kLoadTab.SelectGameObj;
							Camera kMainCamera = null;

							if (m_kLoadingActorFun != null) m_kLoadingActorFun(ref kActorObj, ref kMainCamera, obj, kLoadTab.NowLayerNum);
							kLoadTab.DestoryUselessGameObject();
							kLoadTab.TabOnSelectChange();
							break;
						case 1:	//motion
							if (m_bMutiSelect)
							{
								m_iOrder = m_kSelectGameObj.GetComponent<Animation>().GetClipCount();
							}
							// Status 1 (already present) and -1 (loaded) are not failures; only
							// other codes, namely 2, are listed as failed.
							int exitStatus = LoadMotion(m_kSelectGameObj, obj, m_iOrder);
							if (exitStatus != -1 && exitStatus != 1)
							{
								loadFailList.Add(obj.name);
							}
							if (m_kMotionTag != null) m_kMotionTag.EditTurnBlueIndex = -1;
							break;
						default:
							break;
					}
				}
			}
		}
		CUnityGUIFunction.ShowMotionInvalid(loadFailList);
		Close();
	}

	/// <summary>
	/// Returns 1 without loading when a clip with the same name is already on the object, 2 when
	/// the motion or script loader reports failure, and -1 otherwise. After the load, the new clip
	/// is expected in the last slot and is moved to iOrder.
	/// </summary>
	int LoadMotion(GameObject kSelectGameObj, UnityEngine.Object kMotionObj, int iOrder)
	{
		int exitStatus = -1;
		bool findMotion =false;
		AnimationClip[] leftClips = AnimationUtility.GetAnimationClips(kSelectGameObj);
		foreach (AnimationClip auClip in leftClips)
		{
			if (auClip != null)
			{
				if( auClip.name == kMotionObj.name)
				{
					return 1;
				}
			}
		}

		string path = AssetDatabase.GetAssetPath(kMotionObj);
		// Only the motion/idle and script extensions load anything; any other extension goes
		// straight to the reordering below.
		if( string.Compare(Path.GetExtension(path), ".uctMotion", true) == 0 || string.Compare(Path.GetExtension(path), ".uctIdle", true) == 0)
		{
	//		load Animation
			if (!CUnityGUIFunction.LoadMotion(ref kSelectGameObj, kMotionObj, null))
			{
				exitStatus = 2;
			}
		}
		if( string.Compare(Path.GetExtension(path), ".uctScript", true) == 0)
		{
	//		load Animation script
			if (!CUnityGUIFunction.LoadScript(ref kSelectGameObj, kMotionObj, null))
			{
				exitStatus = 2;
			}
		}
		leftClips = AnimationUtility.GetAnimationClips(kSelectGameObj);
		int nLastClipIndex = kSelectGameObj.GetComponent<Animation>().GetClipCount()-1;
		// Example: clips [A, B], iOrder 0, load C gives [A, B, C]. C is last and 0 differs from 2,
		// so A and C swap to [C, B, A] and findMotion is set; the trailing A is then removed,
		// leaving [C, B].
		if (nLastClipIndex >= 0 && leftClips[nLastClipIndex] != null)
		{
			if( leftClips[nLastClipIndex].name == kMotionObj.name)
			{
				if(iOrder != kSelectGameObj.GetComponent<Animation>().GetClipCount()-1)
				{
					AnimationLoadSwap(kSelectGameObj, kSelectGameObj.GetComponent<Animation>().GetClipCount()-1, iOrder);
					findMotion = true;
				}
				else
				{
					// When the new clip already sits at iOrder, it is swapped into the first empty
					// slot instead, which leaves the trailing slot empty for removal.
					for(int i = 0; i < leftClips.Length; i ++)
					{
						if( leftClips[i] == null )
						{
							AnimationLoadSwap(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount()-1, i );

							break;
						}
					}
				}
			}
		}
		leftClips = AnimationUtility.GetAnimationClips(kSelectGameObj);
		// The trailing slot is dropped either when it is empty or when it holds the clip displaced
		// by the swap. With no clip left there is no slot to drop.
		if (nLastClipIndex >= 0 && (leftClips[kSelectGameObj.GetComponent<Animation>().GetClipCount()-1] == null || findMotion))
		{
			RemoveAnimation(kSelectGameObj, kSelectGameObj.GetComponent<Animation>().GetClipCount()-1);
		}

		// Frees assets that are no longer referenced now that the clip list has changed.
		Resources.UnloadUnusedAssets();
		return exitStatus;
	}

    /// <summary>
    /// Rebuilds the clip list without slot iIndex and destroys components whose MotionName equals
    /// the removed clip's name. The object must hold at least one clip, or the kept array's length
    /// goes negative.
    /// </summary>
    void RemoveAnimation(GameObject kGameObj, int iIndex)
    {
        AnimationClip[] leftClips = AnimationUtility.GetAnimationClips(kGameObj);
        AnimationClip[] keptClips = new AnimationClip[kGameObj.GetComponent<Animation>().GetClipCount()-1];
        int j = 0;
        for (int i = 0; i < kGameObj.GetComponent<Animation>().GetClipCount(); i++)
        {
            if (i != iIndex)
            {
                keptClips[j] = leftClips[i];
                j++;
            }
        }

         //remove CTAnimation in gameObj
        ZendaNix.CTUBAnimation[] kAllCTAnimations = kGameObj.GetComponents<ZendaNix.CTUBAnimation>();
        // An empty slot has no name to match, so no component is destroyed for it.
        if (leftClips[iIndex])
        {
            foreach (ZendaNix.CTUBAnimation anima in kAllCTAnimations)
            {
                if (string.Compare(anima.MotionName, (leftClips[iIndex]).name) == 0)
                {
                    DestroyImmediate(anima);
                }
            }
        }
        AnimationUtility.SetAnimationClips(kGameObj.GetComponent<Animation>(), keptClips);
    }

	/// <summary>
	/// Exchanges two clip slots and writes the list back. A null object, an index outside the list,
	/// or equal indices leave the clips unchanged.
	/// </summary>
	void AnimationLoadSwap(GameObject kGameObj, int iFrom, int iTo)
	{
		if (kGameObj == null)
		{
			return;
		}
		AnimationClip[] leftClips = AnimationUtility.GetAnimationClips(kGameObj);
		if(iFrom < 0 || iFrom >= leftClips.Length || iTo < 0 || iTo >= leftClips.Length)
		{
			return;
		}
		if ( iFrom == iTo )
		{
			return ;
		}
		AnimationClip hold = leftClips[iTo];
		leftClips[iTo] = leftClips[iFrom];
		leftClips[iFrom] = hold;
		AnimationUtility.SetAnimationClips(kGameObj.GetComponent<Animation>(), leftClips);
	}
	
	//讀取指定目錄下的所有特定類型的檔案
	T[] GetAtPath<T>(string path) {
		
		// Lists files directly inside Assets/path without recursion, rebuilds each one's asset
		// path from the part after its last '/', and keeps only those that load as T.
		ArrayList al = new ArrayList();
		string[] fileEntries = Directory.GetFiles(Application.dataPath+ "/" + path);
		foreach(string fileName in fileEntries)
		{
			int index = fileName.LastIndexOf("/");
			string localPath = "Assets/" + path;
			
			if (index > 0)	
				localPath += fileName.Substring(index);
			
			UnityEngine.Object t = AssetDatabase.LoadAssetAtPath(localPath, typeof(T));
			
			if(t != null)	
				al.Add(t);
		}
		T[] result = new T[al.Count];
		for(int i=0;i<al.Count;i++)
			result[i] = (T)al[i];
		
		return result;
	}

    /// <summary>
    /// Fills nWidth*nHeight pixels with one colour (600 for the highlight bar) and uploads them
    /// with Apply.
    /// </summary>
    Texture2D MakeTex(int nWidth, int nHeight, Color kColor)
    {
		Color[] pix = new Color[nWidth * nHeight];
		for(int i = 0; i < pix.Length; i++)
			pix[i] = kColor;

		Texture2D result = new Texture2D(nWidth, nHeight);
		result.SetPixels(pix);
		result.Apply();

		return result;
    }

    #region CommonSetting

	public int SetFilterMode
	{
		// Assigning a mode immediately rescans the project through Initial, so the lists exist
		// before the first OnGUI pass.
		set{ m_iFilterMode = value; Initial(); }
	}

	public UnityEngine.Object SetMotionObj
	{
		set{ }
	}

	public GameObject SetSelectGameObj
	{
		set{ m_kSelectGameObj = value; }	 
	}

	public int SetOrder
	{
		// Ignored in multi-select mode, where DoApply replaces it with the clip count.
		set{ m_iOrder = value; }
	}

	public  MotionTab SetMotionTab
	{
		set{ m_kMotionTag = value; }
	}

	public  LoadTab SetLoadTab
	{
		set{ kLoadTab = value; }
	}

    public bool MutiSelect
    {
        set { m_bMutiSelect = value; }
    }

	#endregion

}
