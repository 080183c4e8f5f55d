/*
 * Editor hooks, loaded with the editor, that mark the plugin's files and actors in the Project and
 * Hierarchy windows, accept drag-and-drop of those files onto actors, and reapply actor shaders
 * when the scene or the DirectX 11 setting changes. The static constructor resets shared state,
 * subscribes every callback, and wires the change events to the shader update. Drops from the
 * Scene view and the Hierarchy both go through ClasifyAndParse, which checks the mix of file
 * types. They then go to ParseObj, which needs a logged-in state and then loads scripts and
 * motions onto the target actor or opens AddLayerWindow to create a new one. Polling callbacks on
 * EditorApplication.update compare stored values with current ones to raise the change events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Security;
using UnityEditor;
using Bootstrap;

[InitializeOnLoad]
public class Autorun {
	
	static Autorun()
	{
		kLoadTab = new LoadTab();
		
		m_bIsPreviewing = false;
		m_kPreSceneName = "";
		m_bSceneFlag = false;	
		SceneChanged = null;
		
		DXChanged = null;
		
		m_bPreDx11Used = PlayerSettings.useDirect3D11;
		// Within the first six seconds of the editor session the stored plugin states and the
		// login flag are cleared, so ParseObj asks for a login again; a later reload of this class
		// keeps them.
		if (EditorApplication.timeSinceStartup < 6)
		{
			EditorPrefs.SetBool("StateRegister", false);
			EditorPrefs.SetBool("StateExtension", false);		
			EditorPrefs.SetBool("StatePlugin", false);
			EditorPrefs.SetBool("StateMachine", false);

			EditorPrefs.SetBool("IsLogSuccess", false);
			
		}

		// ShaderChecker runs on each Project window change; the two detectors poll on every editor
		// update.
		EditorApplication.projectWindowItemOnGUI += ProjectItemCB;
		EditorApplication.hierarchyWindowItemOnGUI += HierarchyItemCB;		
		SceneView.onSceneGUIDelegate += SceneviewGUI;		
		EditorApplication.playmodeStateChanged += DoPlayModeChange;
		EditorApplication.hierarchyWindowChanged += DeleteFolders;		
		EditorApplication.update += DetectBuildPlatform;
		
		EditorApplication.projectWindowChanged += ShaderChecker;
		EditorApplication.update += SceneChangeDetector;
		EditorApplication.update += DXChangeDetector;

		// The detectors invoke these events directly, so each needs the handler attached here.
		SceneChanged += RLOnSceneShange;
		DXChanged += RLOnDXChange;
	}
	
    /// Gets the major, minor, and build numbers of the Unity editor
    public static int UnityBigVersion
        { get { return m_nUnityBigVer; } }
    public static int UnityMiddleVersion
        { get { return m_nUnityMidVer; } }
    public static int UnitySmallVersion
        { get { return m_nUnitySmallVer; } }
	public static String UnityVersionPatch
		{ get { return m_kUnityVerPatch; } }
		
	private static void DetectUnityVersion()
	{
		// detect unity version, eg. BigVersion 3, MiddleVersion 5, SmallVersion 2, UnityVersionPatch "f2"
		String version = Application.unityVersion;
		// Any version string not made of exactly three dot-separated parts leaves the stored
		// numbers and patch unchanged.
		String[] aVersionParts = version.Split(new char[1] { '.' });
		if( aVersionParts.Length != 3 )
			return;
		
		// detect patch version, eg. "f2"
		if( aVersionParts[2].Length >= 2 )
		{
			// For "2f2" the patch becomes "f2" and the small version 2; all leading digits are
			// read, so "12f1" gives 12 and "f1".
			int nDigits = aVersionParts[2].Length - aVersionParts[2].TrimStart("0123456789".ToCharArray()).Length;
			m_kUnityVerPatch = aVersionParts[2].Substring(nDigits);			
			int.TryParse( aVersionParts[2].Substring(0, nDigits), out m_nUnitySmallVer );
		}			
		
		// big, middle
		int.TryParse( aVersionParts[0], out m_nUnityBigVer );
		int.TryParse( aVersionParts[1], out m_nUnityMidVer );
	}	

    /// <summary>
    /// Runs on every play mode state change and resets the actors' state.
    /// </summary>
    private static void DoPlayModeChange () {
        
		CUnityGUIFunction.ResetCTActorsState();
    }
    private static void DetectBuildPlatform () {
		
		// Outside play mode this returns at once and stays subscribed; the first update during
		// play mode adjusts every actor and then removes itself.
		if( Application.isPlaying )
		{
			bool bUnityPluginInstall = false;
	        if (EditorPrefs.HasKey("StatePlugin"))
	            bUnityPluginInstall = EditorPrefs.GetBool("StatePlugin");
	        
	        BuildTargetGroup buildTargetGroup = EditorUserBuildSettings.selectedBuildTargetGroup;
	        GameObject[] kALLtestObjs = IdentifyCTObjectMono.FindCTActorGameObject();
			CTActorProperty kCTActor;
			foreach (GameObject kTestObj in kALLtestObjs)
	        {		
				kCTActor = kTestObj.GetComponent <CTActorProperty>();
				// Standalone and WebPlayer targets leave the actor as is; any other target, when
				// the plugin is not marked installed, switches the actor to editor commands.
				if( buildTargetGroup == BuildTargetGroup.Standalone )///pc platform
	            {
				}
				else if( buildTargetGroup == BuildTargetGroup.WebPlayer )
	            {
				}
	            else if(!bUnityPluginInstall && kCTActor!=null)
	            {
					//Adjust m_bStatePlugin at the beginning
					kCTActor.m_bStatePlugin = false;
					kCTActor.m_bCommandFoemEditor = true;
	            }
				kCTActor.m_bIsAutoRunUpdated = true;
			}
	        EditorApplication.update -= DetectBuildPlatform;
		}
    }

    /// <summary>
    /// Runs on each hierarchy change through the shared LoadTab.
    /// </summary>
    private static void DeleteFolders () {
        
        kLoadTab.DestoryUselessGameObject();
    }
    private static void SceneviewGUI (SceneView sceneView) {
		
		// Only DragUpdated events refresh the stored position, so the DragPerform that follows is
		// resolved at the last position seen while dragging.
		Vector2 mousePosition = Event.current.mousePosition;
        if (Event.current.type == EventType.DragUpdated) {
            m_kPosBeforeDragExitScene = mousePosition;
        }
        Ray ray = HandleUtility.GUIPointToWorldRay(m_kPosBeforeDragExitScene);
        RaycastHit hit;
        Transform trans = null;
        // The hit transform's third ancestor becomes the drop target; with no hit or fewer than
        // three ancestors, trans stays null and the drop counts as a new actor.
        if (Physics.Raycast(ray, out hit)) {
            Transform t = hit.transform;
            if (t != null && t.parent != null) {
                trans = t.parent;
                for (int i = 0; i < 2; ++i) {
                    if (trans.parent != null) {
                        trans = trans.parent;
                    }
                    else {
                        trans = null;
                        break;
                    }
                }
            }
        }
        DragAndDrop.visualMode = DragAndDropVisualMode.Copy; //Always activate the copy mode during the drag-drop process (when the mouse cursor is over the window).
        // The first dragged object's extension picks the branch. Project and model files go to the
        // actor under the cursor or, with none found, to a new actor. A hit whose ancestor is not
        // an actor ends the drag without loading.
        if (Event.current.type == EventType.DragPerform && DragAndDrop.objectReferences.Length > 0) {
			UnityEngine.Object[] kDragObjs = DragAndDrop.objectReferences;
            string path = AssetDatabase.GetAssetPath(kDragObjs[0]);
			string ext = System.IO.Path.GetExtension(path);
            if (string.Compare(ext, ".uctProject", true) == 0 || string.Compare(ext, ".uctModel", true) == 0) {
                if (trans != null) {
                    if (IdentifyCTObjectMono.IdentifyCTActor(trans.gameObject)) {
                        ClasifyAndParse(trans.gameObject, kDragObjs);
                    }
                }
                else {
                    ClasifyAndParse(null, kDragObjs);
                }
                DragAndDrop.AcceptDrag();
                Event.current.Use();
            }
            else if (string.Compare(ext, ".uctMotion", true) == 0 || string.Compare(ext, ".uctScript", true) == 0 || string.Compare(ext, ".uctIdle", true) == 0) {
				if (trans != null && IdentifyCTObjectMono.IdentifyCTActor(trans.gameObject))
					ClasifyAndParse(trans.gameObject, kDragObjs);
                DragAndDrop.AcceptDrag();
                Event.current.Use();
            }
        }
			
		return;
	}

    /// <summary>
    /// Outside play mode, resets the window flags and login state in EditorPrefs and closes the
    /// tool window; it removes itself from update after one call.
    /// </summary>
    private static void RunOnce () {
        if (!EditorApplication.isPlaying)
        {
	        EditorPrefs.SetBool("IsLogOpen", true) ;
	        EditorPrefs.SetBool("IsLoadOpen", false) ;
	        EditorPrefs.SetBool("IsLoadMotionOpen", false) ;
       
	        EditorPrefs.SetBool("IsLogSuccess", false) ;
	        EditorWindow.GetWindow(typeof(CrazyTalkTool)).Close();        
      	}
        EditorApplication.update -= RunOnce;
    }

    /// <summary>
    /// Receives an asset GUID and draws the matching icon over the top-left quarter of the item's
    /// rectangle; other extensions draw nothing.
    /// </summary>
    private static void ProjectItemCB (string instanceString, Rect selectionRect) {
        if (instanceString != "") {
            String path = AssetDatabase.GUIDToAssetPath(instanceString);
            String ext = Path.GetExtension(path).ToLower();
            Rect tr = new Rect(selectionRect);
            tr.width = tr.width / 2;
            tr.height = tr.height / 2;
            if (string.Compare(ext, ".uctproject", true) == 0) {
                GUI.Label(tr, CTPluginResource.GetResourceTexture("Project_icon"), EditorStyles.label);
            }
            else if (string.Compare(ext, ".uctmodel", true) == 0) {
                GUI.Label(tr, CTPluginResource.GetResourceTexture("Model_icon"), EditorStyles.label);
            }
            else if (string.Compare(ext, ".uctscript", true) == 0) {
                GUI.Label(tr, CTPluginResource.GetResourceTexture("Script_icon"), EditorStyles.label);
            }
            else if (string.Compare(ext, ".uctmotion", true) == 0) {
                GUI.Label(tr, CTPluginResource.GetResourceTexture("Motion_icon"), EditorStyles.label);
            }
			else if (string.Compare(ext, ".uctIdle", true) == 0) {
                GUI.Label(tr, CTPluginResource.GetResourceTexture("Idle_icon"), EditorStyles.label);
            }			
        }
    }

    /// <summary>
    /// Runs for each visible Hierarchy row. The icon goes in an 18 by 18 box placed 36 pixels in
    /// from the row's right edge.
    /// </summary>
    private static void HierarchyItemCB (int instanceID, Rect kSelectionRect) {
		
		Vector2 mousePosition = Event.current.mousePosition;
        if (Event.current.type == EventType.DragUpdated) {
            m_kPosBeforeDragExit = mousePosition;
        }
        GameObject gameObj = EditorUtility.InstanceIDToObject(instanceID) as GameObject;
        if( gameObj == null )
            return;
        Rect tr = new Rect(kSelectionRect);
        tr.x += (kSelectionRect.width - 36);
        tr.width = 18;
        tr.height = 18;
        // A row that is itself an actor takes drops as the target actor.
        if (IdentifyCTObjectMono.IdentifyCTActor(gameObj)) {
            GUI.Label(tr, CTPluginResource.GetResourceTexture("crazytalk_icon"));
            if (kSelectionRect.Contains(m_kPosBeforeDragExit)) {
                DragAndDrop.visualMode = DragAndDropVisualMode.Copy;
                if (Event.current.type == EventType.DragPerform) {
                    UnityEngine.Object[] kDragObjs = DragAndDrop.objectReferences;
                    ClasifyAndParse(gameObj, kDragObjs);
                }
            }
        }
        else {
            // GetComponentsInChildren includes the object itself, so the icon appears when any
            // object in this subtree is an actor, yet drops on this row always create a new actor.
            Transform[] allTraverssals = gameObj.GetComponentsInChildren<Transform>();
            foreach (Transform traverssal in allTraverssals) {
                if (IdentifyCTObjectMono.IdentifyCTActor(traverssal.gameObject)) {
                    GUI.Label(tr, CTPluginResource.GetResourceTexture("crazytalk_icon"));
                    break;
                }
            }
            // The row whose rectangle holds the position recorded at the last DragUpdated handles
            // the DragPerform.
            if (kSelectionRect.Contains(m_kPosBeforeDragExit)) {
                DragAndDrop.visualMode = DragAndDropVisualMode.Copy;
                if (Event.current.type == EventType.DragPerform) {
                    UnityEngine.Object[] kDragObjs = DragAndDrop.objectReferences;
                    ClasifyAndParse(null, kDragObjs);
                }
            }
        }
    }

    /// <summary>
    /// Hands the whole dragged array, unfiltered, to ParseObj when it is all motions and idles, all
    /// scripts, exactly one project, or exactly one model. For instance, two motions and one script
    /// give motionNum 2 and scriptNum 1 against a length of 3, so nothing loads. One project plus
    /// one script passes through zipNum == 1.
    /// </summary>
    static void ClasifyAndParse (GameObject kTestGameObj, UnityEngine.Object[] kDragObjs) {
        // m_bIsPreviewing blocks every drop while set.
        if (m_bIsPreviewing) {
            EditorUtility.DisplayDialog("CrazyTalk", "Please turn off previewing.", "OK");
            return;
        }
        List<UnityEngine.Object> testList = new List<UnityEngine.Object>();
        bool zipOrMotionScript = false;
        int scriptNum = 0;
        int motionNum = 0;
        int zipNum = 0;
        int modelNum = 0;
        foreach (UnityEngine.Object kDragObj in kDragObjs) {
            String path = AssetDatabase.GetAssetPath(kDragObj);
            String ext = System.IO.Path.GetExtension(path);
            if (string.Compare(ext, ".uctScript", true) == 0) {
                scriptNum += 1;
                testList.Add(kDragObj);
            }
            if (string.Compare(ext, ".uctMotion", true) == 0 || string.Compare(ext, ".uctIdle", true) == 0) {
                motionNum += 1;
                testList.Add(kDragObj);
            }
            if (string.Compare(ext, ".uctProject", true) == 0) {
                zipNum += 1;
                testList.Add(kDragObj);
            }
            if (string.Compare(ext, ".uctModel", true) == 0) {
                modelNum += 1;
                testList.Add(kDragObj);
            }
        }
        if ((scriptNum + motionNum + zipNum + modelNum) == 0)
            return;
        if (motionNum == kDragObjs.Length || scriptNum == kDragObjs.Length || zipNum == 1 || modelNum == 1)
            zipOrMotionScript = true;
        else
            testList.Clear();
        if (zipOrMotionScript) {
            ParseObj(kTestGameObj, kDragObjs);
        }
    }
    
    /// <summary>
    /// Loads each dropped file in order and collects the names of scripts and motions that failed,
    /// then reports them and pings the target actor.
    /// </summary>
    static void ParseObj (GameObject kSelectGameObj, UnityEngine.Object[] kObjs) {
        List<string> list = new List<string>();
        // A missing or false IsLogSuccess key shows the login dialog and loads nothing.
        if (EditorPrefs.HasKey("IsLogSuccess")) {
            if (EditorPrefs.GetBool("IsLogSuccess") == false) {
                bool bCheckLogin = EditorUtility.DisplayDialog("CrazyTalk", " You need to login CrazyTalk Unity Plug-in", "OK");
                return;
            }
        }
        else {
            bool bCheckLogin = EditorUtility.DisplayDialog("CrazyTalk", " You need to login CrazyTalk Unity Plug-in", "OK");
            return;
        }
        EditorWindow.focusedWindow.Focus();
        foreach (UnityEngine.Object kObj in kObjs) {
            String path = AssetDatabase.GetAssetPath(kObj);
            String ext = System.IO.Path.GetExtension(path);
            if (kSelectGameObj != null && string.Compare(ext, ".uctScript", true) == 0) {
                // A false result counts as a failure; the last clip slot is then checked so that
                // an empty slot left by the attempt is removed.
                if (!CUnityGUIFunction.LoadScript(ref kSelectGameObj, kObj, null)) {
                    list.Add(kObj.name);
					DoImportedCheck (kSelectGameObj, kSelectGameObj.GetComponent<Animation>().GetClipCount()-1);
                }
            }
            if (kSelectGameObj != null && (string.Compare(ext, ".uctMotion", true) == 0 || string.Compare(ext, ".uctIdle", true) == 0)) {
                if (!CUnityGUIFunction.LoadMotion(ref kSelectGameObj, kObj, null)) {
                    list.Add(kObj.name);
					DoImportedCheck (kSelectGameObj, kSelectGameObj.GetComponent<Animation>().GetClipCount()-1);
                }
            }
            // Scripts, motions and idles stop here; only project and model files continue to the
            // layer choice.
            if (string.Compare(ext, ".uctProject", true) != 0 && string.Compare(ext, ".uctModel", true) != 0)
                continue;
            Camera camera = new Camera();
            int iNowLayer = 0;
            if ( kSelectGameObj != null )
                iNowLayer = kSelectGameObj.layer;

            // With no target, loading waits for AddLayerWindow's Apply. GetWindow returns an open
            // window of this type if there is one, so a later file in the same drop replaces the
            // earlier UCTFile.
            if ( kSelectGameObj == null )
            {
                AddLayerWindow window = EditorWindow.GetWindow<AddLayerWindow>(true, "Select Layer");
                Vector2 kMousePos = GetFocusedWindowPositionXY();
                window.position = new Rect(kMousePos.x, kMousePos.y, 300, 100);
                window.Camera = camera;
                window.UCTFile = kObj;
            }
            else
                kLoadTab.Loading( ref kSelectGameObj, ref camera, kObj, iNowLayer );
        }
        CUnityGUIFunction.ShowMotionInvalid(list);
		EditorGUIUtility.PingObject(kSelectGameObj);
    }
	
	private static void TestGetPrefab(){
		List<string> list = new List<string>();
		string[] files = Directory.GetFiles(Application.dataPath + "/", "*.prefab", SearchOption.AllDirectories);
		list.AddRange(files);
		string fullPath = Application.dataPath;
		int i = fullPath.Length;
		// Cutting at the data path length minus 6 keeps the "Assets" folder name, giving a path
		// relative to the project.
		string actualPath = files[0].Substring(i-6);//get relative directoties in stead of absolutely one
		UnityEngine.Object kObj = AssetDatabase.LoadAssetAtPath(actualPath, typeof(UnityEngine.Object));
		GameObject kActor = (GameObject)kObj;
		CTActorProperty kCTActor = kActor.GetComponent<CTActorProperty>();
		kCTActor.m_bStateRegister = true;
		GameObject[] kALLtestObjs = IdentifyCTObjectMono.FindCTActorGameObject();
		foreach (GameObject kTestObj in kALLtestObjs)
	  	{  
		   kCTActor = kTestObj.GetComponent<CTActorProperty>();
		if(kCTActor!=null)
		   {
			   kCTActor.m_bStateRegister = true;
			   kCTActor.m_bStateExtension = false;
			   kCTActor.m_bStateMachine = true;         
		   }
	  	}
	}

    public static Dictionary<GameObject, String> m_kCTActorList = new Dictionary<GameObject, String>();
    /// <summary>
    /// Outside play mode, rebuilds m_kCTActorList from the actors in the scene, mapping each to its
    /// main folder path. It also checks each actor's shader type for the current DirectX 11
    /// setting.
    /// </summary>
    private static void ShaderChecker () {
        if (Application.isPlaying) {
            EditorApplication.update -= ShaderChecker;
            return;
        }
        m_kCTActorList.Clear();
        GameObject[] kTestObjs = IdentifyCTObjectMono.FindCTActorGameObject();
		CTActorProperty kCTActor;
        foreach (GameObject kTestObj in kTestObjs) {
            kCTActor = kTestObj.GetComponent<CTActorProperty>();
            m_kCTActorList.Add(kTestObj, kCTActor.m_kMainFolderPath);
            IdentifyCTObjectMono.CheckShaderTypeAndProperty(kTestObj, kCTActor, PlayerSettings.useDirect3D11);
        }
        EditorApplication.update -= ShaderChecker;
    }

    static EditorWindow m_kNowFocusWindow = null;
    static EditorWindow m_kHierachyWindow = null;
    /// <summary>
    /// Last mouse positions seen during DragUpdated in the Hierarchy and Scene view, read back when
    /// the drop is performed.
    /// </summary>
    static Vector2 m_kPosBeforeDragExit = Vector2.zero;
	static Vector2 m_kPosBeforeDragExitScene = Vector2.zero;
	
	static LoadTab kLoadTab;
    /// <summary>
    /// While true, ClasifyAndParse refuses every drop with a dialog.
    /// </summary>
    public static bool m_bIsPreviewing = false;
	
	static string		m_kPreSceneName = "";
	static bool			m_bSceneFlag = false;

	/// <summary>
	/// DirectX 11 setting at the last poll, compared by DXChangeDetector on each update.
	/// </summary>
	static bool			m_bPreDx11Used = false;
	
	static SceneChangedDelegate	SceneChanged;
	static DXChangedDelegate	DXChanged;
	
	static int			m_nUnityBigVer;
	static int			m_nUnityMidVer;
	static int			m_nUnitySmallVer;
	static string		m_kUnityVerPatch;
	
	/// <summary>
	/// Screen position (x, y) of the focused editor window.
	/// </summary>
	static Vector2 GetFocusedWindowPositionXY()
	{
		return new Vector2(EditorWindow.focusedWindow.position.x, EditorWindow.focusedWindow.position.y);
	}

	/// <summary>
	/// Removes the clip slot iIndex when it is empty (left by a refused import).
	/// </summary>
	static void DoImportedCheck(GameObject kGameObj, int iIndex)
	{
		// Example: after a failed load on an actor with three clips, iIndex is 2, and slot 2 is
		// removed only if its clip is null. An actor with no clips gives -1, and nothing happens.
		if (iIndex >= 0 && AnimationUtility.GetAnimationClips(kGameObj)[iIndex] == null)
			CUnityGUIFunction.RemoveAnimation(kGameObj, iIndex);
	}

	/// <summary>
	/// Re-applies each actor's lit or unlit shader path for the current DirectX 11 setting.
	/// </summary>
	static void UpdateTexObjList()
	{
		foreach (GameObject kActor in IdentifyCTObjectMono.FindCTActorGameObject())
			IdentifyCTObjectMono.CheckShaderTypeAndProperty(kActor, kActor.GetComponent<CTActorProperty>(), PlayerSettings.useDirect3D11);
	}
	
	static void RLOnSceneShange()
	{
		UpdateTexObjList();
	}
	
	static void RLOnDXChange()
	{
		UpdateTexObjList();
	}
	
	static void DXChangeDetector()
	{
		// The new value is stored before raising the event, so each switch fires DXChanged once.
		if (m_bPreDx11Used != PlayerSettings.useDirect3D11)
		{
			m_bPreDx11Used = PlayerSettings.useDirect3D11;
			
			DXChanged();
		}
	}
	
	static void SceneChangeDetector()
	{
		String kSceneName = EditorApplication.currentScene;
		
		// The first poll only records the scene, so opening the editor does not count as a change;
		// later polls raise SceneChanged each time the name differs from the stored one.
		if (m_bSceneFlag == false)
		{
			m_bSceneFlag = true;
			m_kPreSceneName = kSceneName;
		}
		else
		{
			if (m_kPreSceneName != kSceneName)
			{
				m_kPreSceneName = kSceneName;
				SceneChanged();
			}
		}
	}
	
}
