/*
 * Draws an editor tab for attaching animation assets to a selected avatar and for previewing one
 * of them. Each GUI pass runs LoadMotionTab, which does these steps in order: it follows the
 * selection to an avatar root, rebuilds the rows from that avatar's Animation clips when nothing
 * is previewing, loads a dropped or newly assigned asset, draws one row per clip slot, trims
 * surplus slots and then starts, updates or ends the preview. Row i of m_aListMotionScript and
 * m_aListButtonState corresponds to clip slot i on the avatar, so every add, swap or removal must
 * keep the two lists and the clip array aligned. A preview saves the bone pose, may create a
 * camera and marks the avatar as previewing. SetBoneToSelectGameObj, NotShowThisTab and
 * TabOnDestroy undo parts of that state.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.IO;
using System.Collections.Generic;


/// <summary>
/// Only fields marked SerializeField are serialized with the owner, so the saved bone pose, bone
/// transforms, cameras and selection references are kept; the other fields start again from their
/// initializers.
/// </summary>
[System.Serializable]
public class MotionTab
{
    /// <summary>
    /// Index of the row whose play toggle is on and being previewed, or -1 when nothing previews.
    /// While it is above -1, the count field, the browse buttons and the object fields are drawn
    /// disabled.
    /// </summary>
    private int m_iToggleUpIndex = -1;
    /// <summary>
    /// Number of rows drawn and clip slots kept; after an edit is committed it is capped at 100.
    /// </summary>
    private int m_iCountOfMotionList;
    /// <summary>
    /// Value shown in the count field; it becomes m_iCountOfMotionList only when Return or
    /// KeypadEnter is released.
    /// </summary>
    private int m_iTemCountOfMotionList;
    /// <summary>
    /// Bone positions, rotations and scales captured when a preview starts. Non-null arrays mean a
    /// pose is waiting to be restored through ResetBones.
    /// </summary>
    [SerializeField]
    Vector3[] m_aSaveBonesP;
    [SerializeField]
    Quaternion[] m_aSaveBonesR;
    [SerializeField]
    Vector3[] m_aSaveBonesS;
    private bool m_bShowAnimationFolder = true;
    [SerializeField]
    private GameObject m_kSelectGameObj;
    [SerializeField]
    private GameObject m_kSelectGameObj2;

    /// <summary>
    /// Asset in the top drop field; a change of its instance ID triggers a load.
    /// </summary>
    private UnityEngine.Object m_kMotionScriptObj;
    /// <summary>
    /// One entry per clip slot on the avatar, null for an empty slot; m_aListButtonState holds the
    /// toggle of the same row and must stay the same length.
    /// </summary>
    private List<UnityEngine.Object> m_aListMotionScript = new List<UnityEngine.Object>();
    private List<bool> m_aListButtonState = new List<bool>();

    [SerializeField]
    private Camera m_kPreviewCamera;
    [SerializeField]
    private GameObject m_kPreSelectGameObj;
    [SerializeField]
    private GameObject m_kPreSelectGameObj2;
    /// <summary>
    /// Game view window filled by GetGameViewMousePosInEditor; a null value at the start of a pass
    /// makes UnPlayAnimation run while previewing.
    /// </summary>
    private EditorWindow m_kGameView;
    [SerializeField]
    private Camera m_kOurCam;
    /// <summary>
    /// Parent of the avatar at the last toggle change, used by BindParentWithSelectGameObj to undo
    /// a re-parenting made during a preview.
    /// </summary>
    private Transform m_kParentOfSelectGameTran;
    /// <summary>
    /// Toggle index of the previous pass; a difference from m_iToggleUpIndex marks a preview start,
    /// switch or end.
    /// </summary>
    private int m_iPreToggleUpIndex = -1;
    /// <summary>
    /// Clip count last seen by UpdateAnimationList. The count field is overwritten only when this
    /// changes, so a typed but uncommitted value survives the rebuild that runs every pass.
    /// </summary>
    private int m_PreAnimationNum;
    private bool m_bUnDoReDo;
    private GUIStyle m_kStyle = new GUIStyle();
    /// <summary>
    /// Drives the previewed clip toward the game view mouse position.
    /// </summary>
    private EditorLookAtControl m_kEditorLookAt = new EditorLookAtControl();
    [SerializeField]
    Transform[] m_kBoneTrans;
    /// <summary>
    /// Row whose browse button was clicked last; its label is drawn with the blue style.
    /// </summary>
    private int m_iTurnBlueIndex = -1;
    /// <summary>
    /// The file picker is placed at the computed default position only the first time; later
    /// openings keep wherever the window was moved.
    /// </summary>
    private bool m_bUseDefaultFilterWindowPos = true;


    public MotionTab()
    {
    }

    /// <summary>
    /// Called on every GUI event with the tab's rect; kRect.width is read only to size the alert
    /// label, with a minimum of 400. Most of the layout uses fixed pixel positions, so the row and
    /// header coordinates below depend on each other.
    /// </summary>
    public void LoadMotionTab(Rect kRect)
    {
        m_kSelectGameObj2 = Selection.activeGameObject;
        // On a new raw selection, the avatar is put back under its remembered parent if it was
        // moved away during a preview.
        if (object.Equals(m_kSelectGameObj2, m_kPreSelectGameObj2) == false)
        {
            m_kPreSelectGameObj2 = m_kSelectGameObj2;
            BindParentWithSelectGameObj();
        }

        EditorGUILayout.LabelField("", GUILayout.MinWidth(400f));
        float fOffsetY = 0f;
        // Example: a 320-pixel-wide tab still lays out as 400, so the 25-to-400 drop zone stays
        // reachable.
        float fWidth = (kRect.width < 400f) ? 400f : kRect.width;
        // In play mode every control below is drawn disabled.
        if (Application.isPlaying == true)
        {
            GUI.enabled = false;
        }
        // Only while nothing previews: any preview camera is discarded and the rows are rebuilt
        // from the avatar's clips on every pass, so during a preview the rows stay as they were.
        if (m_iToggleUpIndex == -1)
        {
            if (m_kPreviewCamera != null)
            {
                GameObject.DestroyImmediate(m_kPreviewCamera.gameObject);
                m_kOurCam = null;
                Resources.UnloadUnusedAssets();
            }
            if (Application.isPlaying == false)
            {
                m_kSelectGameObj = IdentifyCTObjectMono.FindCTActorGameObjectFromRoot(Selection.activeGameObject);
                if (object.Equals(m_kSelectGameObj, m_kPreSelectGameObj) == false)
                {
                    // A different avatar clears the top drop field, so the previous avatar's asset
                    // is not shown against the new one.
                    m_kMotionScriptObj = null;
                    m_kPreSelectGameObj = m_kSelectGameObj;
                }
                UpdateAnimationList(m_kSelectGameObj);
            }
        }
        // Without an avatar the rows are emptied, any active toggle is switched off and the GUI is
        // disabled. The alert pushes the header down by 65 pixels through fOffsetY.
        if (m_kSelectGameObj == null)
        {
            m_iCountOfMotionList = 0;
            m_kStyle.normal.textColor = Color.red;
            // The button state is cleared before the index is reset, because the index is needed
            // to find the row.
            if (m_iToggleUpIndex != -1) { m_aListButtonState[m_iToggleUpIndex] = false; }
            m_iToggleUpIndex = -1;
            m_iPreToggleUpIndex = -1;

            GUI.enabled = false;
            Texture2D kIcon = CTPluginResource.GetResourceTexture("Alert");
            GUIStyle boldcenter = new GUIStyle("textfield");
            boldcenter.wordWrap = true;
            boldcenter.padding = new RectOffset(15 + kIcon.width + 5, 15, 15, 15);
            GUI.Label(new Rect(25f, 0f, fWidth - 50f, 58f), "Please select a CrazyTalk avatar to add animation.", boldcenter);
            GUI.Label(new Rect(40f, 15f, kIcon.width, kIcon.height), kIcon);
            fOffsetY = 65f;
        }

        GUI.Label(new Rect(25f, 15f + fOffsetY, 200f, 20f), " 1. Load Animation");
        CUnityGUIFunction.ShowRejectIcon(new Rect(25f, 35f, 400f, 20f), Event.current.mousePosition, 1);

        bool bLoadMotio = false;
        // A drop counts as a load only when released inside x 25 to 400 and y 38 to 56. Example: a
        // drop at (100, 45) loads, and a drop at (100, 60) does not.
        if (Event.current.type == EventType.DragPerform)
            if (Event.current.mousePosition.x > 25f)
                if (Event.current.mousePosition.x < 400f)
                    if (Event.current.mousePosition.y > 38f)
                        if (Event.current.mousePosition.y < 56f)
                            bLoadMotio = true;

        // The asset's instance ID is taken before the object field may change it and compared
        // afterwards; 0 stands for no asset.
        int iInstaceID = 0;
        if (m_kMotionScriptObj != null)
        {
            iInstaceID = m_kMotionScriptObj.GetInstanceID();
        }
        else
        {
            iInstaceID = 0;
        }
        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginArea(new Rect(25f, 37f + fOffsetY, 390f, 80f));
            GUILayout.BeginArea(new Rect(260f, 50f, 150f, 50f));
            Event kCurrentEvent = Event.current;
            // Every key-up reaching this point is consumed with Use, whichever key it was.
            if (kCurrentEvent.type == EventType.KeyUp)
            {
                if ((kCurrentEvent.keyCode == KeyCode.Return || kCurrentEvent.keyCode == KeyCode.KeypadEnter) && m_kSelectGameObj != null)
                {
                    CTActorProperty kCTAP = m_kSelectGameObj.GetComponent<CTActorProperty>();
                    Undo.RecordObject(kCTAP, "MotionTab");
                    // The IntField only edits m_iTemCountOfMotionList. The real list length
                    // changes only when Return or KeypadEnter is released, and that change is
                    // recorded for undo on CTActorProperty. Without an avatar nothing is committed.
                    m_iCountOfMotionList = m_iTemCountOfMotionList;
                }
                Event.current.Use();
            }
            GUILayout.BeginHorizontal();
            GUILayout.Label("Imported Files", GUILayout.Width(90f));
            // The count field is disabled while previewing, so rows cannot be removed under the
            // previewed index.
            if (m_iToggleUpIndex > -1)
            {
                GUI.enabled = false;
            }
            m_iTemCountOfMotionList = EditorGUILayout.IntField(m_iTemCountOfMotionList, GUILayout.Width(30));
            if (m_iToggleUpIndex > -1)
            {
                GUI.enabled = true;
            }
            GUILayout.EndHorizontal();
            // Applied after a commit: entering 150 becomes 100, while 99 stays 99.
            if (m_iCountOfMotionList > 99)
            {
                m_iCountOfMotionList = 100;
            }
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect(365f, 0f, 25f, 25f));
            if (m_iToggleUpIndex > -1)
            {
                GUI.enabled = false;
            }
            // The invisible 25x25 button opens the file picker in multi-select mode. SetOrder is
            // the current clip count, so the picked files go after the existing slots. The picker
            // calls back through SetMotionTab.
            if (GUILayout.Button("", GUIStyle.none, GUILayout.Width(25f), GUILayout.Height(25f)))
            {
                CTFilterList kCTFileList = EditorWindow.GetWindow<CTFilterList>(true, "Select CrazyTalk file", true);
                if (m_bUseDefaultFilterWindowPos)
                {
                    Vector2 Pos = CUnityGUIFunction.CTFilterWindowAdjust();

                    kCTFileList.position = new Rect(Pos.x, Pos.y, 200, 300);

                    m_bUseDefaultFilterWindowPos = false;
                }
                kCTFileList.SetFilterMode = 1;
                kCTFileList.SetSelectGameObj = m_kSelectGameObj;
                kCTFileList.SetOrder = m_kSelectGameObj.GetComponent<Animation>().GetClipCount();
                kCTFileList.MutiSelect = true;
                kCTFileList.SetMotionTab = this;
            }
            GUILayout.EndArea();
            m_kMotionScriptObj = EditorGUI.ObjectField(new Rect(20f, 0f, 363f, 17f), m_kMotionScriptObj, typeof(UnityEngine.Object), true);
            if (m_iToggleUpIndex > -1)
            {
                GUI.enabled = true;
            }
            GUILayout.EndArea();
        }
        GUILayout.EndHorizontal();


        string sAssetMotionPath = AssetDatabase.GetAssetPath(m_kMotionScriptObj);
        if (m_kMotionScriptObj != null)
        {
            if (iInstaceID != m_kMotionScriptObj.GetInstanceID())
            {
                bLoadMotio = true;
            }
        }

        // Only .uctMotion, .uctScript and .uctIdle paths pass, compared case-insensitively, so
        // "Walk.UCTMOTION" is accepted. Any other asset is cleared from the field and the pending
        // load is cancelled.
        if (string.Compare(Path.GetExtension(sAssetMotionPath), ".uctMotion", true) != 0)
        {
            if (string.Compare(Path.GetExtension(sAssetMotionPath), ".uctScript", true) != 0)
            {
                if (string.Compare(Path.GetExtension(sAssetMotionPath), ".uctIdle", true) != 0)
                {
                    m_kMotionScriptObj = null;
                bLoadMotio = false;

                }
            }
        }
        if (bLoadMotio == true)
        {
            sAssetMotionPath = AssetDatabase.GetAssetPath(m_kMotionScriptObj);
            // The clip count before loading shows afterwards whether the loader appended a slot.
            int iClipCount = m_kSelectGameObj.GetComponent<Animation>().GetClipCount();
            int iResult = CUnityGUIFunction.LoadScriptOrMotion(ref m_kSelectGameObj, m_kMotionScriptObj, sAssetMotionPath);
            // On -1 the new clip at the end moves into the first null slot, which is then dropped
            // from the end. On failure only a slot the loader appended is dropped.
            if (iResult == -1)
            {
                AnimationClip[] kAnimationClips = AnimationUtility.GetAnimationClips(m_kSelectGameObj);
                for (int i = 0; i < kAnimationClips.Length; i++)
                {
                    if (kAnimationClips[i] == null)
                    {
                        // Example: clips [A, null, B, New] with 4 slots. The swap of slots 3 and 1
                        // gives [A, New, B, null], and removing slot 3 leaves [A, New, B].
                        SwarpAnimaiton(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1, i);
                        RemoveAnimation(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1);
                        break;
                    }
                }
            }
            else
            {
                if (m_kSelectGameObj.GetComponent<Animation>().GetClipCount() > iClipCount) { RemoveAnimation(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1); }
                string sWarmingMessageMotion = "Motion:";
                sWarmingMessageMotion += m_kMotionScriptObj.name;
                sWarmingMessageMotion += " is invalid! You cannot parse this motion with the free version of CrazyTalk Unity Plug-in.";
                EditorUtility.DisplayDialog("CrazyTalk", sWarmingMessageMotion, "OK");
            }
        }

        GUI.Label(new Rect(45f, 55f + fOffsetY, 400f, 30f), "(Please drag and drop your CrazyTalk animations here.)");
        GUILayout.Space(65f + fOffsetY);

        GUILayout.BeginHorizontal();
        GUILayout.Space(45f);
        m_bShowAnimationFolder = EditorGUILayout.Foldout(m_bShowAnimationFolder, "Animation List");
        GUILayout.EndHorizontal();
        // Each row i draws at y = 120 + 20 * i and maps to clip slot i.
        if (m_bShowAnimationFolder)
        {
            bool bSetToggleUpIndex = false;
            for (int i = 0; i < m_iCountOfMotionList; ++i)
            {
                // The row's asset name before its object field runs; a different name afterwards
                // means a new asset was assigned.
                string sPreMotionName = "";
                if (m_aListMotionScript == null)
                {
                    m_aListMotionScript = new List<UnityEngine.Object>();
                }
                // A count raised past the list length grows the list, the toggle states and the
                // avatar's clip array together. Example: going from 2 to 4 rows appends two empty
                // clip slots.
                if (i + 1 > m_aListMotionScript.Count)
                {
                    m_aListMotionScript.Add(new UnityEngine.Object());
                    m_aListButtonState.Add(false);
                    AddEmptyAnimation(m_kSelectGameObj);
                }
                if (m_aListMotionScript[i] != null)
                {
                    sPreMotionName = m_aListMotionScript[i].name;
                }
                GUILayout.BeginArea(new Rect(15f, 120 + i * 20, 400f, 25f));
                GUILayout.BeginHorizontal();
                if (m_iToggleUpIndex > -1)
                {
                    GUI.enabled = false;
                }
                // The row's browse button opens the same picker aimed at slot i through SetOrder =
                // i, and marks this row blue.
                if (GUI.Button(new Rect(355f, 0f, 20f, 25f), "", GUIStyle.none))
                {
                    CTFilterList kCTFileList = EditorWindow.GetWindow<CTFilterList>(true, "Select CrazyTalk file", true);
                    if (m_bUseDefaultFilterWindowPos)
                    {
                        Vector2 Pos = CUnityGUIFunction.CTFilterWindowAdjust();

                        kCTFileList.position = new Rect(Pos.x, Pos.y, 200, 300);

                        m_bUseDefaultFilterWindowPos = false;
                    }
                    kCTFileList.SetFilterMode = 1;
                    kCTFileList.SetSelectGameObj = m_kSelectGameObj;

                    kCTFileList.SetMotionObj = m_aListMotionScript[i];
                    kCTFileList.SetOrder = i;
                    kCTFileList.SetMotionTab = this;
                    m_iTurnBlueIndex = i;
                }
                if (m_iToggleUpIndex > -1)
                {
                    if (Application.isPlaying == false)
                    {
                        GUI.enabled = true;
                    }
                }
                // The play toggle stays enabled during a preview in edit mode, so another row can
                // be picked; its icon follows the state.
                m_aListButtonState[i] = GUI.Toggle(new Rect(372f, 0f, 20f, 20f), m_aListButtonState[i], CTPluginResource.GetResourceTexture(m_aListButtonState[i] ? "playBT_icon_20x20_click" : "playBT_icon_20x20"), "button");
                if (m_iTurnBlueIndex == i)
                {
                    m_kStyle.normal.textColor = Color.blue;
                }
                GUILayout.Label("          Animation " + i.ToString() + ":", GUILayout.Width(120f));
                m_kStyle.normal.textColor = Color.black;
                CUnityGUIFunction.ShowRejectIcon(new Rect(120f, 0f, 250f, 20f), Event.current.mousePosition, 1);
                if (m_iToggleUpIndex > -1)
                {
                    GUI.enabled = false;
                }
                m_aListMotionScript[i] = EditorGUI.ObjectField(new Rect(120f, 0f, 250f, 17f), m_aListMotionScript[i], typeof(UnityEngine.Object), true);
                if (m_iToggleUpIndex > -1 || Application.isPlaying == false)
                {
                    GUI.enabled = true;
                }
                // When a row gets a different asset, that asset is loaded into slot i and the
                // row's toggle is switched off. When a row is emptied after holding a name, its
                // clip slot is removed.
                if (m_aListMotionScript[i] != null)
                {
                    if (string.Compare(sPreMotionName, m_aListMotionScript[i].name) != 0)
                    {
                        sAssetMotionPath = AssetDatabase.GetAssetPath(m_aListMotionScript[i]);
                        DoLoadMotinoByList(sAssetMotionPath, i);
                        m_aListButtonState[i] = false;
                    }
                }
                else if (sPreMotionName != "")
                {
                    RemoveAnimation(m_kSelectGameObj, i);
                }
                GUILayout.EndArea();

                // Turning one toggle on clears all the others. If the row has no asset, its toggle
                // is dropped and the preview index goes back to -1.
                if (m_aListButtonState[i])
                {
                    m_iToggleUpIndex = i;
                    for (int j = 0; j < m_aListButtonState.Count; ++j)
                    {
                        m_aListButtonState[j] = false;
                    }
                    if (m_aListMotionScript[m_iToggleUpIndex] != null)
                    {
                        m_aListButtonState[m_iToggleUpIndex] = true;
                        bSetToggleUpIndex = true;
                    }
                    else
                    {
                        m_aListButtonState[m_iToggleUpIndex] = false;
                        m_iToggleUpIndex = -1;
                    }
                }
                GUILayout.EndHorizontal();
                EditorGUILayout.Space();
                EditorGUILayout.Space();
                EditorGUILayout.Space();
                EditorGUILayout.Space();
            }

            // After the count is lowered, the surplus slots are taken off the end of the clip
            // array, one for each extra entry. Then both lists are cut to the count. Example:
            // going from 5 rows to 3 removes the last two clips.
            if (m_aListMotionScript.Count > m_iCountOfMotionList)
            {
                if (m_kSelectGameObj != null)
                {
                    for (int i = m_iCountOfMotionList; i < m_aListMotionScript.Count; ++i)
                    {
                        RemoveAnimation(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1);
                    }
                    m_aListMotionScript.RemoveRange(m_iCountOfMotionList, m_aListMotionScript.Count - m_iCountOfMotionList);
                    m_aListButtonState.RemoveRange(m_iCountOfMotionList, m_aListButtonState.Count - m_iCountOfMotionList);
                    Resources.UnloadUnusedAssets();
                }
            }

            // If no row kept its toggle during this pass, the preview ends.
            if (bSetToggleUpIndex == false) { m_iToggleUpIndex = -1; }
        }
        // Runs once per change of the previewed row: a start, a switch to another row or a stop.
        if (m_iToggleUpIndex != m_iPreToggleUpIndex)
        {
            // Starting a preview marks the shader control as previewing and sets up the look-at.
            // It also selects the avatar and updates m_kPreSelectGameObj2 so that the next pass
            // does not see a selection change.
            if (m_iToggleUpIndex != -1)
            {
                AvatarShaderControl kASCtempSetBehindFace = m_kSelectGameObj.GetComponent<AvatarShaderControl>();
                if (kASCtempSetBehindFace != null)
                {
                    kASCtempSetBehindFace.IsPreview = true;
                }
                m_kEditorLookAt.Initial(m_kSelectGameObj, ZendaNix.PreviewMode.certainAnim);
                Selection.activeGameObject = m_kSelectGameObj;
                m_kPreSelectGameObj2 = m_kSelectGameObj;
            }
            m_kParentOfSelectGameTran = m_kSelectGameObj.transform.parent;
            if (m_kPreviewCamera != null)
            {
                GameObject.DestroyImmediate(m_kPreviewCamera.gameObject);
                m_kOurCam = null;
            }
            m_iPreToggleUpIndex = m_iToggleUpIndex;
            // Any clip or audio already playing is stopped, so that only the preview moves the
            // avatar.
            if (m_kSelectGameObj.GetComponent<Animation>().clip)
            {
                m_kSelectGameObj.GetComponent<Animation>().Stop();
            }
            if (m_kSelectGameObj.GetComponent<AudioSource>())
            {
                m_kSelectGameObj.GetComponent<AudioSource>().Stop();
                m_kSelectGameObj.GetComponent<AudioSource>().playOnAwake = false;
            }

            if (m_iToggleUpIndex >= 0)
            {
                if (m_aListMotionScript[m_iToggleUpIndex] != null)
                {
                    // When switching from another row, the earlier saved pose is restored before a
                    // new one is saved, so the pose kept is always the avatar's pose from before
                    // any preview.
                    if (m_aSaveBonesP != null && m_aSaveBonesR != null && m_aSaveBonesS != null)
                    {
                        CUnityGUIFunction.ResetBones(ref m_kBoneTrans, ref m_aSaveBonesP, ref m_aSaveBonesR, ref m_aSaveBonesS);
                        m_aSaveBonesP = null;
                        m_aSaveBonesR = null;
                        m_aSaveBonesS = null;
                    }
                    CUnityGUIFunction.SaveBones(m_kSelectGameObj, ref m_kBoneTrans, ref m_aSaveBonesP, ref m_aSaveBonesR, ref m_aSaveBonesS);
                    

                    m_kSelectGameObj.GetComponent<Animation>().wrapMode = WrapMode.Loop;
                    // A camera under the avatar's parent is used when one is found. Otherwise one
                    // camera is created, placed at the avatar's local (0, -d, 0), where d comes
                    // from CalculateBaseDistance, and given a depth 0.01 above the highest camera.
                    if (m_kSelectGameObj.transform.parent != null)
                    {
                        m_kOurCam = IdentifyCTObjectMono.FindCTCameraFormmRoot(m_kSelectGameObj.transform.parent.gameObject);
                    }

                    if (m_kOurCam == null)
                    { // Set up preview camera
                        if (m_kPreviewCamera == null)
                        {
                            m_kPreviewCamera = CUnityGUIFunction.CreatRLCamera(m_kSelectGameObj, m_kSelectGameObj.layer).GetComponent<Camera>();
                            float fBaseDistance = CalculateBaseDistance(m_kPreviewCamera);
                            m_kPreviewCamera.transform.position = m_kSelectGameObj.transform.TransformPoint(0f, -fBaseDistance, 0f);
                            m_kPreviewCamera.depth = CUnityGUIFunction.FindMaxCameraDepth() + 0.01f;
                        }
                        m_kOurCam = m_kPreviewCamera;

                    }

                }
            }

            // Ending a preview clears the shader's preview mark and restores the saved bone pose.
            if (m_iToggleUpIndex == -1)
            {
                AvatarShaderControl kASCtempSetBehindFace = m_kSelectGameObj.GetComponent<AvatarShaderControl>();
                if (kASCtempSetBehindFace != null)
                {
                    kASCtempSetBehindFace.IsPreview = false;
                }

                if (m_aSaveBonesP != null && m_aSaveBonesR != null && m_aSaveBonesS != null)
                {
                    CUnityGUIFunction.ResetBones(ref m_kBoneTrans, ref m_aSaveBonesP, ref m_aSaveBonesR, ref m_aSaveBonesS);
                    m_aSaveBonesP = null;
                    m_aSaveBonesR = null;
                    m_aSaveBonesS = null;
                }
            }
        }
        // Checked before GetGameViewMousePosInEditor can fill m_kGameView.
        bool bGetGameView = (null == m_kGameView);
        if (m_iToggleUpIndex >= 0)
        {
            if (m_aListMotionScript[m_iToggleUpIndex] != null)
            {
                Nullable<Vector3> kNVec3 = CUnityGUIFunction.GetGameViewMousePosInEditor(ref m_kGameView);
                // With no game view mouse position, the animation stops and the preview ends.
                if (kNVec3.HasValue == false)
                {
                    m_kSelectGameObj.GetComponent<Animation>().Stop();
                    m_iToggleUpIndex = -1;
                }
                else
                {
                    if (m_kEditorLookAt.IsDataLost())
                    {
                        m_kEditorLookAt.Initial(m_kSelectGameObj, ZendaNix.PreviewMode.certainAnim);
                    }
                    // Samples the row's clip by its asset name and aims it at the mouse position
                    // as seen through m_kOurCam.
                    m_kEditorLookAt.UpdateAnimationWithLookAt(m_kOurCam.gameObject, kNVec3.Value, m_aListMotionScript[m_iToggleUpIndex].name);                    
                }
            }
        }

        if (m_iToggleUpIndex >= 0)
        {
            // Shared flag that tells other code a preview is running.
            Autorun.m_bIsPreviewing = true;
            if (bGetGameView == true)
            {
                UnPlayAnimation();
            }
        }
        else
        {
            Autorun.m_bIsPreviewing = false;
        }
    }    

    /// <summary>
    /// Undoes a re-parenting made during a preview. If the avatar was moved from its remembered
    /// parent O to a new parent P, the avatar goes back under O and O is placed under P, giving
    /// P/O/avatar.
    /// </summary>
    public void BindParentWithSelectGameObj()
    {
        // This does nothing unless an avatar is selected, a non-empty row is being previewed and
        // the avatar left its remembered parent.
        if (m_kSelectGameObj == null || (m_iToggleUpIndex < 0 || !(m_aListMotionScript[m_iToggleUpIndex] != null)) || m_kParentOfSelectGameTran == null || m_kSelectGameObj.transform.parent == m_kParentOfSelectGameTran)
        {
            return;
        }
        else
        {
            Transform kTransformCurSelectGameObjParent = m_kSelectGameObj.transform.parent;
            m_kSelectGameObj.transform.parent = m_kParentOfSelectGameTran;
            m_kSelectGameObj.transform.parent.transform.parent = kTransformCurSelectGameObjParent;
        }
    }

    /// <summary>
    /// Loads a row's asset into clip slot ListIndex. The path argument is replaced by the row
    /// asset's own path. Nothing happens if any clip already has the file's name without extension;
    /// for example, "Walk.uctMotion" is skipped when a clip "Walk" exists. The name comparison is
    /// case-sensitive.
    /// </summary>
    private void DoLoadMotinoByList(string sAssetMotionPath, int ListIndex)
    {
        sAssetMotionPath = AssetDatabase.GetAssetPath(m_aListMotionScript[ListIndex]);
        AnimationClip[] kAnimationClips = AnimationUtility.GetAnimationClips(m_kSelectGameObj);
        int iClipCount = kAnimationClips.Length;
        foreach (AnimationClip clip in kAnimationClips)
        {
            if (clip != null)
            {
                if (string.Compare(clip.name, Path.GetFileNameWithoutExtension(sAssetMotionPath)) == 0)
                {
                    return;
                }
            }
        }
        if (string.Compare(Path.GetExtension(sAssetMotionPath), ".uctMotion", true) == 0 || string.Compare(Path.GetExtension(sAssetMotionPath), ".uctIdle", true) == 0)
        {
            // The loader appends the new clip at the end, and the swap moves it into slot
            // ListIndex.
            if (CUnityGUIFunction.LoadMotion(ref m_kSelectGameObj, m_aListMotionScript[ListIndex], null) == true)
            {
                SwarpAnimaiton(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1, ListIndex);
            }
            else
            {
                string sWarmingMessageMotion = "Motion:";
                sWarmingMessageMotion += m_aListMotionScript[ListIndex].name + ", ";
                sWarmingMessageMotion += " is invalid!You cannot parse this motion with the free version of CrazyTalk Unity Plug-in.";
                EditorUtility.DisplayDialog("CrazyTalk", sWarmingMessageMotion, "OK");
            }
            // A clip the loader appended is removed from the end whether or not loading succeeded
            // (after a swap it holds the replaced entry). This keeps the clip count unchanged.
            if (m_kSelectGameObj.GetComponent<Animation>().GetClipCount() > iClipCount) { RemoveAnimation(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1); }
            Resources.UnloadUnusedAssets();
        }
        else if (string.Compare(Path.GetExtension(sAssetMotionPath), ".uctScript", true) == 0)
        {
            // Script assets follow the same append, swap and trim steps as motion assets.
            if (CUnityGUIFunction.LoadScript(ref m_kSelectGameObj, m_aListMotionScript[ListIndex], null) == true)
            {
                SwarpAnimaiton(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1, ListIndex);
            }
            else
            {
                string sWarmingMessageMotion = "Motion:";
                sWarmingMessageMotion += m_aListMotionScript[ListIndex].name + ", ";
                sWarmingMessageMotion += " is invalid!You cannot parse this motion with the free version of CrazyTalk Unity Plug-in.";
                EditorUtility.DisplayDialog("CrazyTalk", sWarmingMessageMotion, "OK");
            }
            if (m_kSelectGameObj.GetComponent<Animation>().GetClipCount() > iClipCount) { RemoveAnimation(m_kSelectGameObj, m_kSelectGameObj.GetComponent<Animation>().GetClipCount() - 1); }
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// m_kSelectGameObj = scaleOne
    /// </summary>
    private float CalculateBaseDistance(Camera kOurCam)
    {
        // Renderer bounds are in world space, so the avatar is set to unit scale for the
        // measurement and its scale is restored before returning.
        Vector3 scale = m_kSelectGameObj.transform.localScale;
        m_kSelectGameObj.transform.localScale = new Vector3(1f, 1f, 1f);
        GameObject kFace = m_kSelectGameObj.transform.FindChild("CtActor/CtmRoot/Face").gameObject;


        float fTopLoc = kFace.GetComponent<Renderer>().bounds.max.y;
        float fDbLoc = kFace.GetComponent<Renderer>().bounds.min.y;
        float fFaceHeight = fTopLoc - fDbLoc;
        // Distance at which the face height fills the vertical field of view, tripled. Example:
        // face height 0.3 and field of view 60: 0.3 / (2 * tan 30°) ≈ 0.26, times 3 ≈ 0.78.
        float fBaseD = fFaceHeight / (2f * Mathf.Tan(kOurCam.fieldOfView * 0.5f * Mathf.Deg2Rad));
        fBaseD *= 3f;
        m_kSelectGameObj.transform.localScale = scale;
        return fBaseD;
    }

    /// <summary>
    /// This rebuilds the entry list and the button states from the avatar's clips, one entry per
    /// clip, nulls included.
    /// </summary>
    private void UpdateAnimationList(GameObject kSelectObj)
    {
        // A null argument returns without touching the lists.
        if (kSelectObj == null)
            return;
        GameObject kRoot = IdentifyCTObjectMono.FindCTActorGameObjectFromRoot(kSelectObj);

        m_aListMotionScript.Clear();
        m_aListButtonState.Clear();
        if (kRoot != null)
        {
            // When the avatar root resolves, the count becomes the clip count, and empty slots
            // count too.
            m_iCountOfMotionList = 0;
            AnimationClip[] kAnimationClips = AnimationUtility.GetAnimationClips(kRoot);
            foreach (AnimationClip clip in kAnimationClips)
            {
                m_aListMotionScript.Add(clip);
                m_aListButtonState.Add(false);
                m_iCountOfMotionList += 1;
            }
            // The count field is synced only when the clip count changes, so an uncommitted typed
            // value survives later rebuilds.
            if (m_PreAnimationNum != m_iCountOfMotionList)
            {
                m_PreAnimationNum = m_iCountOfMotionList;
                m_iTemCountOfMotionList = m_iCountOfMotionList;
            }

        }
    }

    /// <summary>
    /// Writes back a clip array one longer than before, with the new last slot null. Example: 3
    /// clips become 4 slots, with slot 3 empty.
    /// </summary>
    private void AddEmptyAnimation(GameObject kGameObj)
    {
        AnimationClip[] kAnimationClips = AnimationUtility.GetAnimationClips(kGameObj);
        AnimationClip[] kAddAnimationClips = new AnimationClip[kAnimationClips.Length + 1];
        for (int i = 0; i < kAnimationClips.Length; ++i)
        {
            kAddAnimationClips[i] = kAnimationClips[i];
        }
        AnimationUtility.SetAnimationClips(kGameObj.GetComponent<Animation>(), kAddAnimationClips);
    }

    /// <summary>
    /// Swaps two slots and writes the whole array back; equal indices do nothing. Both indices must
    /// be within the clip array.
    /// </summary>
    private void SwarpAnimaiton(GameObject kGameObj, int iFrom, int iTo)
    {
        if (iFrom == iTo)
        {
            return;
        }
        AnimationClip[] kAnimationClips = AnimationUtility.GetAnimationClips(kGameObj);
        AnimationClip kTempAnimationClip = kAnimationClips[iTo];
        kAnimationClips[iTo] = kAnimationClips[iFrom];
        kAnimationClips[iFrom] = kTempAnimationClip;

        AnimationUtility.SetAnimationClips(kGameObj.GetComponent<Animation>(), kAnimationClips);
    }

    /// <summary>
    /// Removes the clip named kName from the selected avatar's Animation. Then it destroys every
    /// CTUBAnimation on kGameObj whose MotionName equals kName.
    /// </summary>
    private void RemoveAnimation(GameObject kGameObj, string kName)
    {
        m_kSelectGameObj.GetComponent<Animation>().RemoveClip(kName);

        ZendaNix.CTUBAnimation[] CAs = kGameObj.GetComponents<ZendaNix.CTUBAnimation>();
        foreach (ZendaNix.CTUBAnimation CA in CAs)
        {
            if (string.Compare(CA.MotionName, kName) == 0)
            {
                UnityEngine.Object.DestroyImmediate(CA);
            }
        }
        EditorUtility.UnloadUnusedAssets();
    }

    /// <summary>
    /// Removes clip slot iIndex, with undo recorded on the Animation. Example: [A, B, C] with
    /// iIndex 1 becomes [A, C]. iIndex must be a valid slot, and at least one clip must exist.
    /// </summary>
    private void RemoveAnimation(GameObject kGameObj, int iIndex)
    {
        Undo.RecordObject(m_kSelectGameObj.GetComponent<Animation>(), "MotionTab");
        AnimationClip[] kSrcAnimationClips = AnimationUtility.GetAnimationClips(kGameObj);
        AnimationClip[] kTemAnimationClips = new AnimationClip[(kGameObj.GetComponent<Animation>().GetClipCount() - 1)];
        int iAddIndex = 0;
        for (int i = 0; i < kGameObj.GetComponent<Animation>().GetClipCount(); ++i)
        {
            if (i != iIndex)
            {
                kTemAnimationClips[iAddIndex] = kSrcAnimationClips[i];
                iAddIndex++;
            }
        }
        ZendaNix.CTUBAnimation[] CAs = kGameObj.GetComponents<ZendaNix.CTUBAnimation>();
        // A null slot has no name, so no companion component is destroyed for it.
        if (kSrcAnimationClips[iIndex])
        {
            foreach (ZendaNix.CTUBAnimation CA in CAs)
            {
                if (string.Compare(CA.MotionName, kSrcAnimationClips[iIndex].name) == 0)
                {
                    UnityEngine.Object.DestroyImmediate(CA);
                }
            }
        }
        
        // If the removed clip is the Animation's default clip, the default is cleared, so the
        // component does not keep pointing at a clip that is no longer in its list.
        if (kGameObj.GetComponent<Animation>().clip != null && kSrcAnimationClips[iIndex] != null)
        {
            if (kSrcAnimationClips[iIndex].name == kGameObj.GetComponent<Animation>().clip.name)
            {
                kGameObj.GetComponent<Animation>().clip = null;
            }
        }
        AnimationUtility.SetAnimationClips(kGameObj.GetComponent<Animation>(), kTemAnimationClips);
        kSrcAnimationClips = null;
        EditorUtility.UnloadUnusedAssets();
    }

    /// <summary>
    /// Called when the tab is hidden. Audio is stopped only in edit mode, and only if a preview was
    /// running. Then any preview is ended.
    /// </summary>
    public void NotShowThisTab()
    {
        // The preview camera is destroyed first, whether or not a preview is running.
        if (m_kPreviewCamera != null)
        {
            GameObject.DestroyImmediate(m_kPreviewCamera.gameObject);
            Resources.UnloadUnusedAssets();
        }
        if (m_kSelectGameObj != null && m_kSelectGameObj.GetComponent<AudioSource>() != null)
        {
            if (Application.isPlaying == false && m_iToggleUpIndex != -1)
            {
                m_kSelectGameObj.GetComponent<AudioSource>().Stop();
            }
        }
        CUnityGUIFunction.ResetSingletonData();
        // This restores the saved pose, switches the toggle off and stops every actor's animation.
        SetBoneToSelectGameObj();
    }

    /// <summary>
    /// The top drop field is cleared only when no avatar is selected.
    /// </summary>
    public void InitialMotionObj()
    {
        if (null == m_kSelectGameObj)
        {
            m_kMotionScriptObj = null;
        }
    }

    public void TabOnHierachy()
    {
        CUnityGUIFunction.ResetSingletonData();
    }

    public void TabOnSelectChange()
    {
        CUnityGUIFunction.ResetSingletonData();
    }

    /// <summary>
    /// The preview state is read before the reset so that audio is stopped only if a preview was
    /// running in edit mode. Unlike NotShowThisTab, the bone pose is not restored here.
    /// </summary>
    public void TabOnDestroy()
    {
        bool bInPlay = false;
        if (m_iToggleUpIndex != -1)
        {
            bInPlay = true;
        }
        CUnityGUIFunction.ResetSingletonData();
        if (m_kSelectGameObj != null)
        {
            if (m_kSelectGameObj.GetComponent<AudioSource>() != null)
            {
                if (Application.isPlaying == false)
                {
                    if (bInPlay == true)
                    {
                        m_kSelectGameObj.GetComponent<AudioSource>().Stop();
                    }
                }
            }
        }

        if (m_kPreviewCamera != null)
        {
            GameObject.DestroyImmediate(m_kPreviewCamera.gameObject);
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Ends a preview by restoring the saved pose. Nothing happens without an avatar or without a
    /// saved pose. The toggle state is cleared only when the index is within the list, the preview
    /// camera is destroyed and all actors are stopped.
    /// </summary>
    public void SetBoneToSelectGameObj()
    {
        if (null == m_kSelectGameObj)
        {
            return;
        }
        if (null == m_aSaveBonesP || m_aSaveBonesR == null || m_aSaveBonesS == null)
        {
            return;
        }
        if (m_aSaveBonesP.Length == 0 || m_aSaveBonesR.Length == 0 || m_aSaveBonesS.Length == 0)
        {
            return;
        }
        CUnityGUIFunction.ResetBones(ref m_kBoneTrans, ref m_aSaveBonesP, ref m_aSaveBonesR, ref m_aSaveBonesS);
        m_aSaveBonesP = null;
        m_aSaveBonesR = null;
        m_aSaveBonesS = null;
        if (m_aListButtonState != null && m_iToggleUpIndex >= 0 && m_iToggleUpIndex < m_aListButtonState.Count)
        {
            m_aListButtonState[m_iToggleUpIndex] = false;
        }
        m_iToggleUpIndex = -1;
        if (m_kPreviewCamera != null) { GameObject.DestroyImmediate(m_kPreviewCamera.gameObject); }
        UnPlayAnimation();
    }

    /// <summary>
    /// Stops the Animation and AudioSource of every CT actor, so only the sampled preview moves them.
    /// </summary>
    private static void UnPlayAnimation()
    {
        foreach (GameObject kActor in IdentifyCTObjectMono.FindCTActorGameObject())
        {
            if (kActor.GetComponent<Animation>()) { kActor.GetComponent<Animation>().Stop(); }
            if (kActor.GetComponent<AudioSource>()) { kActor.GetComponent<AudioSource>().Stop(); }
        }
    }

    /// <summary>
    /// Row being previewed, or -1 when none is.
    /// </summary>
    public int ToggleUpIndex
    {
        get { return m_iToggleUpIndex; }
    }

    /// <summary>
    /// Forgets the remembered avatar, so that the next LoadMotionTab treats the current one as new
    /// and clears the top drop field; it returns true in every case.
    /// </summary>
    public bool InitialPreSelectGameObj()
    {
        m_kPreSelectGameObj = null;
        return true;
    }

    /// <summary>
    /// Any value assigned resets the blue row to -1.
    /// </summary>
    public int EditTurnBlueIndex
    {
        set { m_iTurnBlueIndex = -1; }
        get { return m_iTurnBlueIndex; }
    }

    /// <summary>
    /// Avatar root the tab works on; null when the selection has none.
    /// </summary>
    public GameObject selectGameObject
    {
        get { return m_kSelectGameObj; }
    }
}
