/*
 * Places a selected scene object by viewport position, given as percentages of the camera view,
 * and scales it by a factor of its base scale, all from an editor panel. Set3By3GridFramework runs
 * once per GUI pass. It draws a 3×3 grid of preset positions plus X, Y and Scale controls,
 * highlights the cell nearest the current position, and on an edit, a grid click or an undo it
 * records undo and writes the object's transform through CalculateDestination and SetScale.
 * Outside callers sync the panel through SetInspectPosChangeViewPortPos,
 * SetWorldPosChangeViewPortPos, UnDoReDoProcess, NewLoad and StopUpdateXYValue. These set flags
 * that the next Set3By3GridFramework pass, or the next SetXYValue or SetScaleValue call, reads and
 * then clears. A handler on the LoadTab saves the position and scale when a preview starts and
 * restores them when it ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
#pragma warning disable 0618
#pragma warning disable 0414
#pragma warning disable 0219

public partial class CameraEditor
{
    /// <summary>
    /// Fills the 4×4 node grid at a spacing of 200.6/6 ≈ 33.43, so each axis has nodes at 0, 33.4,
    /// 66.9 and 100.3 percent, stored at index j*4+i with row j growing upward. The nine cell
    /// centres are rounded thirds of 100, listed top row first (y 83) down to the bottom row (y
    /// 17), to match the grid's top-down index order used by the nearest-cell search.
    /// </summary>
    public CameraEditor()
    {
        if(m_k4by4RegionNode[15].x == 0 && m_k4by4RegionNode[15].y == 0)
        {
            for(int j = 0; j < 4; ++j)
            {
                for(int i = 0; i < 4; ++i)
                {
                    m_k4by4RegionNode[j * 4 + i] = new Vector3( i * (200.6f / 6f), j * (200.6f / 6f), 0);
                }
            }
        }
        m_kCellCentre[0] = new Vector2(17, 83);
        m_kCellCentre[1] = new Vector2(50, 83);
        m_kCellCentre[2] = new Vector2(83, 83);
        m_kCellCentre[3] = new Vector2(17, 50);
        m_kCellCentre[4] = new Vector2(50, 50);
        m_kCellCentre[5] = new Vector2(83, 50);
        m_kCellCentre[6] = new Vector2(17, 17);
        m_kCellCentre[7] = new Vector2(50, 17);
        m_kCellCentre[8] = new Vector2(83, 17);
    }

    /// <summary>
    /// Preview handler registered on the LoadTab. True saves the current viewport position and
    /// scale. False restores them and sets m_bWorldChangeViewPort, so the next grid pass does not
    /// write slider changes to the object.
    /// </summary>
    void SetXYValeOnPreviewStartAndEnd(bool bIsOn)
    {
        if (true == bIsOn)
        {
            PreviewStart = m_kCamTranV3;
            PreviewStartScale = m_fScale;
        }
        else
        {
            m_bWorldChangeViewPort = true;
            m_kCamTranV3 = PreviewStart;
            m_fScale = PreviewStartScale;
        }
    }

    /// <summary>
    /// Draws the same layout as Set3By3GridFramework with fixed values. Every control's return
    /// value is discarded, so only m_k3by3GridRect is rebuilt and nothing else changes.
    /// </summary>
    public void Set3By3FakeGridFramework(Rect kRect)
    {
        GUILayout.BeginArea(kRect);
        Texture2D temp;
        float fStartPosX = 25f;
        float fStartPosY = 100f;
        float iGridWidth = 40;
        float iGridHeight = iGridWidth;
        float fInterval = 0;
        GUIStyle KStyle = new GUIStyle("textfield");
        GUI.Box(new Rect(fStartPosX - 5f, fStartPosY - 5f, iGridWidth * 3 + 10, iGridHeight * 3 + 10), "", KStyle);
        m_k3by3GridRect.Clear();
        for (int y = 0; y < 3; ++y)
        {
            for (int x = 0; x < 3; ++x)
            {
                if (m_k3by3GridRect.Count < 9)
                    m_k3by3GridRect.Add(new Rect(fStartPosX + (iGridWidth + fInterval) * x, fStartPosY + (iGridHeight + fInterval) * y, iGridWidth, iGridHeight));
                GUILayout.BeginArea(m_k3by3GridRect[y * 3 + x]);
                {
                    // Cell textures are loaded by resource name with a one-based suffix, from
                    // position_01 for the top-left cell to position_09 for the bottom-right cell.
                    temp = Resources.Load<Texture2D>("position_0" + (y * 3 + x + 1));
                    GUILayout.Toggle(false, temp, "button", GUILayout.Width(iGridWidth), GUILayout.Height(iGridHeight));
                }
                GUILayout.EndArea();
            }
        }
        GUILayout.BeginArea(new Rect(fStartPosX + 155, fStartPosY - 15, kRect.width - 230, 200));
        {
            GUILayout.Label("X:", GUILayout.Width(15));
            GUILayout.HorizontalSlider(50, -100, 200, GUILayout.Width(165));
            EditorGUI.FloatField(new Rect(170, 17, 50, 17), 50);

            GUILayout.Label("Y:", GUILayout.Width(15));
            GUILayout.HorizontalSlider(50, -100, 200, GUILayout.Width(165));
            EditorGUI.FloatField(new Rect(170, 56, 50, 17), 50);

            GUILayout.Label("Scale:", GUILayout.Width(40));
            GUILayout.HorizontalSlider(1.0f, 0.0f, 10.0f, GUILayout.Width(165));
            EditorGUI.FloatField(new Rect(170, 95, 50, 17), 1.0f);
        }
        GUILayout.EndArea();
        GUILayout.EndArea();
    }

    /// <summary>
    /// One-shot switch: the next SetXYValue or SetScaleValue call returns without touching the
    /// position or scale, and clears the flag.
    /// </summary>
    public void StopUpdateXYValue()
    {
        m_bStopUpdateXYValue = true;
    }

    void SetXYValue(Camera kCTCam, GameObject kSelectGameObj)
    {
        if(true == m_bStopUpdateXYValue)
        {
            m_bStopUpdateXYValue = false;
            return;
        }    

        // Viewport coordinates times 100 give percentages, so the view centre becomes (50,50). The
        // z component becomes camera distance times 100, but CalculateDestination does not read
        // it.
        m_kCamTranV3 = kCTCam.WorldToViewportPoint(kSelectGameObj.transform.position);
        m_kCamTranV3 *= 100.0f;
        m_kCamTranV3.x = Mathf.Round(m_kCamTranV3.x);
        m_kCamTranV3.y = Mathf.Round(m_kCamTranV3.y);
        CTActorProperty property = kSelectGameObj.GetComponent<CTActorProperty>();
        Vector3 kBaseScale = (null != property) ? property.m_kActorBaseScale : Vector3.one;
        m_fScale = kSelectGameObj.transform.localScale.x / kBaseScale.x;

        // Takes the larger of X and Z scale as the single scale value, as a factor of the base
        // scale (SetScale writes base times factor).
        if (kSelectGameObj.transform.localScale.x < kSelectGameObj.transform.localScale.z)
            m_fScale = kSelectGameObj.transform.localScale.z / kBaseScale.z;
    }

    /// <summary>
    /// Same scale resync as SetXYValue, but it leaves m_kCamTranV3 alone. It is called when the
    /// selected object changes, and it consumes the same one-shot stop flag.
    /// </summary>
    void SetScaleValue(Camera kCTCam, GameObject kSelectGameObj)
    {
        if (true == m_bStopUpdateXYValue)
        {
            m_bStopUpdateXYValue = false;
            return;
        }    

        CTActorProperty property = kSelectGameObj.GetComponent<CTActorProperty>();
        Vector3 kBaseScale = (null != property) ? property.m_kActorBaseScale : Vector3.one;
        m_fScale = kSelectGameObj.transform.localScale.x / kBaseScale.x;

        if (kSelectGameObj.transform.localScale.x < kSelectGameObj.transform.localScale.z)
            m_fScale = kSelectGameObj.transform.localScale.z / kBaseScale.z;
    }

    /// <summary>
    /// 給其它地方呼叫, 因為他們修改了Inspector上的值.
    /// </summary>
    public void SetInspectPosChangeViewPortPos()
    {
        m_bWorldChangeViewPort = true;

        // m_kOurCam is set only by Set3By3GridFramework, so before the first pass this call only
        // raises the flag.
        if (null != m_kOurCam)
        {
            SetXYValue(m_kOurCam, m_kSelectGameObj);
        }    
    }

    /// <summary>
    /// 給其它地方呼叫, 因為他們修改世界座標後, 讓這邊改座標
    /// </summary>
    public void SetWorldPosChangeViewPortPos()
    {
        m_bWorldChangeViewPort = true;

        if (null != m_kOurCam)
        {
            SetXYValue(m_kOurCam, m_kSelectGameObj);
        }
    }

    /// <summary>
    /// Draws the grid and the controls, and writes changes back to kSelectGameObj. It expects to
    /// run on every GUI pass with the object and camera being edited.
    /// </summary>
    public void Set3By3GridFramework(GameObject kSelectGameObj, Camera kCTCam, Rect kRect)
    {
        // The handler is added only while the delegate is empty, so a LoadTab with another handler
        // already attached never receives this one.
        if(null == MotherWindow.PreviewDelegate)
            MotherWindow.PreviewDelegate += SetXYValeOnPreviewStartAndEnd;

        GUILayout.BeginArea(kRect);
        Texture2D temp;
        bool bStep1 = false;
        m_kSelectGameObj = kSelectGameObj;
        m_kOurCam = kCTCam;
        // On a new selection the scale factor is read back from the object so the slider reflects
        // it. The position is left as it was.
        if (false == object.Equals(m_PreGameObj, kSelectGameObj))
        {
            SetScaleValue(kCTCam, kSelectGameObj);
            m_PreGameObj = kSelectGameObj;
        }
        float fStartPosX = 25f;
        float fStartPosY = 100f;
        float iGridWidth = 40;
        float iGridHeight = iGridWidth;
        float fInterval = 0;
        // A newly created list has zero capacity, so the nine flags are added once. Later passes
        // keep the existing flags.
        if (0 == m_k3by3Grid.Capacity)
        { for (int i = 0; i < 9; ++i) m_k3by3Grid.Add(false); }
        GUIStyle KStyle = new GUIStyle("textfield");
        GUI.Box(new Rect(fStartPosX - 5f, fStartPosY - 5f, iGridWidth * 3 + 10, iGridHeight * 3 + 10), "", KStyle);

        int iDefaultMaxIndex = -1;
        m_k3by3GridRect.Clear();
        for (int y = 0; y < 3; ++y)
        {
            for (int x = 0; x < 3; ++x)
            {
                if (m_k3by3GridRect.Count < 9)
                    m_k3by3GridRect.Add(new Rect(fStartPosX + (iGridWidth + fInterval) * x, fStartPosY + (iGridWidth + fInterval) * y, iGridWidth, iGridWidth));
                // The hit test uses strict inequalities, so a click exactly on a cell border
                // selects nothing. It runs before the toggle is drawn, and a hit sets bStep1,
                // which forces the object to move this pass.
                if (Event.current.type == EventType.mouseDown)
                {
                    if (Event.current.mousePosition.x > m_k3by3GridRect[y * 3 + x].x && Event.current.mousePosition.x < m_k3by3GridRect[y * 3 + x].x + m_k3by3GridRect[y * 3 + x].width
                        && Event.current.mousePosition.y > m_k3by3GridRect[y * 3 + x].y && Event.current.mousePosition.y < m_k3by3GridRect[y * 3 + x].y + m_k3by3GridRect[y * 3 + x].height)
                    {
                        // A click on grid cell (x, y) sets the position to the midpoint of two 4×4
                        // nodes, flipping the row because grid rows run top-down while viewport Y
                        // runs bottom-up. Example: the top-left cell (0,0) averages nodes 12 and
                        // 9, (0,100.6) and (33.4,66.9), giving about (17,84) after rounding, close
                        // to m_kCellCentre[0].
                        m_kCamTranV3 = (m_k4by4RegionNode[(3 - y) * 4 + x] + m_k4by4RegionNode[(3 - y) * 4 + x - 3]) / 2;
                        m_kCamTranV3.x = Mathf.Round(m_kCamTranV3.x);
                        m_kCamTranV3.y = Mathf.Round(m_kCamTranV3.y);
                        bStep1 = true;
                    }
                }
                GUILayout.BeginArea(m_k3by3GridRect[y*3+x]);
                {
                    // A selected cell uses the texture with the _click suffix.
                    if (true == m_k3by3Grid[y * 3 + x])
                    {
                        temp = Resources.Load<Texture2D>("position_0" + (y * 3 + x + 1) + "_click");
                    }
                    else
                    {
                        temp = Resources.Load<Texture2D>("position_0" + (y * 3 + x + 1));
                    }
                    m_k3by3Grid[y * 3 + x] = GUILayout.Toggle(m_k3by3Grid[y * 3 + x], temp, "button", GUILayout.Width(iGridWidth), GUILayout.Height(iGridWidth));
                }
                GUILayout.EndArea();

                // Chooses the cell centre closest to the position by Manhattan distance. Example:
                // position (60,40) is 20 from centre 4 (50,50) and 33 from both (83,50) and
                // (50,17), so index 4 wins. Each improving candidate is flagged true along the
                // way, and the cleanup below leaves only the winner set. The highlight therefore
                // follows the position, not the toggle clicks.
                float fMinGapCount = 100000000000000000f;
                int iMinIndex = -1;
                for(int i = 0; i < 9; ++i)
                {
                    if (System.Math.Abs(m_kCamTranV3.x - m_kCellCentre[i].x) + System.Math.Abs(m_kCamTranV3.y - m_kCellCentre[i].y) < fMinGapCount)
                    {
                        fMinGapCount = System.Math.Abs(m_kCamTranV3.x - m_kCellCentre[i].x) + System.Math.Abs(m_kCamTranV3.y - m_kCellCentre[i].y);
                        iMinIndex = i;
                        m_k3by3Grid[i] = true;    
                    }
                }
                // The index stays at -1 only if no distance falls below the huge start value, for
                // example with NaN coordinates. In that case it falls back to the centre cell.
                if (-1 == iMinIndex)
                {
                    iMinIndex = 4;
                }
                if (m_k3by3Grid[iMinIndex])
                {
                    iDefaultMaxIndex = y * 3 + x;
                    for (int i = 0; i < 9; ++i)
                    {
                        if (i == iMinIndex)
                            continue;
                        m_k3by3Grid[i] = false;
                    }
                }
            }
        }
        // If no pass found its nearest cell flagged, the bottom-left cell is flagged as a default.
        if (-1 == iDefaultMaxIndex)
            m_k3by3Grid[6] = true;
        // Snapshot taken before the controls, used below to detect whether the user changed
        // position or scale in this pass.
        Vector3 kTempV3 = m_kCamTranV3;
        float fTempScale = m_fScale;
        GUILayout.BeginArea(new Rect(fStartPosX + 155, fStartPosY - 15, kRect.width - 230, 200));
        {
            GUILayout.Label("X:", GUILayout.Width(15));
            // X is rounded to two decimals before it goes to the slider. The slider and the float
            // field share the value, so whichever was edited last in the pass wins.
            m_kCamTranV3.x = (float)System.Math.Round(m_kCamTranV3.x, 2, System.MidpointRounding.AwayFromZero);
            m_kCamTranV3.x = GUILayout.HorizontalSlider(m_kCamTranV3.x, -100, 200, GUILayout.Width(165));
            m_kCamTranV3.x = EditorGUI.FloatField(new Rect(170, 17, 50, 17), m_kCamTranV3.x);

            // Position range is -100 to 200 percent, that is from one viewport width left of the
            // view to one width beyond its right edge. The same range holds for Y.
            if (m_kCamTranV3.x > 200) m_kCamTranV3.x = 200;
            if (m_kCamTranV3.x < -100) m_kCamTranV3.x = -100;

            GUILayout.Label("Y:", GUILayout.Width(15));
            m_kCamTranV3.y = GUILayout.HorizontalSlider(m_kCamTranV3.y, -100, 200, GUILayout.Width(165));
            m_kCamTranV3.y = EditorGUI.FloatField(new Rect(170, 56, 50, 17), m_kCamTranV3.y);

            if (m_kCamTranV3.y > 200) m_kCamTranV3.y = 200;
            if (m_kCamTranV3.y < -100) m_kCamTranV3.y = -100;

            GUILayout.Label("Scale:", GUILayout.Width(40));
            m_kCamTranV3.y = (float)System.Math.Round(m_kCamTranV3.y, 2, System.MidpointRounding.AwayFromZero);
            m_fScale = GUILayout.HorizontalSlider(m_fScale, 0.0f, 10.0f, GUILayout.Width(165));
            m_fScale = EditorGUI.FloatField(new Rect(170, 95, 50, 17), m_fScale);

            // Scale is kept within 0.001 to 10, so it never reaches zero or goes negative.
            if (m_fScale > 10) m_fScale = 10;
            if (m_fScale <= 0.001f) m_fScale = 0.001f;
        }
        GUILayout.EndArea();

        // On a fresh load the factor is re-read from the object and nothing is written to it for
        // this pass.
        if(true == m_bNewLoad)  //因為一開啟載入已有座標, 會又送資料來
        {
            CTActorProperty property = kSelectGameObj.GetComponent<CTActorProperty>();
            Vector3 kBaseScale = (null != property) ? property.m_kActorBaseScale : Vector3.one;
            m_fScale = kSelectGameObj.transform.localScale.x / kBaseScale.x; ;
            if (kSelectGameObj.transform.localScale.x < kSelectGameObj.transform.localScale.z)
                m_fScale = kSelectGameObj.transform.localScale.z / kBaseScale.z;
            m_bNewLoad = false;
        }
        else
        if ((false == m_bWorldChangeViewPort) && (!object.Equals(m_kCamTranV3, kTempV3) || (m_fScale != fTempScale))
            || ((true == bStep1) || (true == m_bUnDoReDo)))
        {
            // The object moves when there was an edit while no outside world or inspector change
            // is pending, or after a grid click or an undo. Scale is written only when the scale
            // changed while the position did not, or after an undo. So when both change in one
            // pass, only the move is applied.
            if((object.Equals(m_kCamTranV3, kTempV3) && (m_fScale != fTempScale))
                || (true == m_bUnDoReDo) )
            {
                SetScale(kSelectGameObj);
            }
            // Recorded before the position write so the editor's undo can revert the move.
            Undo.RecordObject(kSelectGameObj.transform, "CameraEditor");

            kSelectGameObj.transform.position = CalculateDestination(kSelectGameObj, kCTCam);
        }
        // Outside change flags last for a single pass only.
        m_bWorldChangeViewPort = false;

        GUILayout.EndArea();
        m_bUnDoReDo = false;
    }

    /// <summary>
    /// Writes base scale times the factor on X and Z, keeping the object's own Y. Example: base
    /// (2,1,2) with factor 1.5 gives (3, y, 3). The factor is also stored on the property so
    /// UnDoReDoProcess can read it back. Objects without CTActorProperty are left as they are.
    /// </summary>
    public void SetScale(GameObject kSelectGameObj)
    {
        CTActorProperty property = kSelectGameObj.GetComponent<CTActorProperty>();
        if (null != property)
        {
            Undo.RecordObject(property, "CameraEditor");
            property.m_fActorScale = m_fScale;
            kSelectGameObj.transform.localScale = new Vector3(property.m_kActorBaseScale.x * m_fScale, kSelectGameObj.transform.localScale.y, property.m_kActorBaseScale.z * m_fScale);
        }    
    }

    /// <summary>
    /// Converts the percentages back to viewport units. For example (50,50) becomes (0.5,0.5), the
    /// view centre, and the depth is a distance computed from the object and camera. The distance
    /// is cached in m_fBaseDistance.
    /// </summary>
    public Vector3 CalculateDestination(GameObject kSelectGameObj, Camera kOurCam)
    {
        m_fBaseDistance = CUnityGUIFunction.CalculateBaseDistance(kSelectGameObj, kOurCam);
        return kOurCam.ViewportToWorldPoint(new Vector3(m_kCamTranV3.x / 100f, m_kCamTranV3.y / 100f, m_fBaseDistance));
    }

    /// <summary>
    /// Pulls the scale and position back from the object after an undo or redo. It sets m_bUnDoReDo
    /// so the next grid pass reapplies both to the object.
    /// </summary>
    public void UnDoReDoProcess(string kCommand)
    {
        // Unity's bool conversion is false for a null or destroyed object, so a deleted selection
        // is ignored.
        if(false == m_kSelectGameObj)
        {
            return;
        }
        m_bUnDoReDo = true;

        CTActorProperty property = m_kSelectGameObj.transform.GetComponent<CTActorProperty>();
        if (null != property)
            m_fScale = property.m_fActorScale;

        Vector3 kWorldPos = m_kSelectGameObj.transform.position;

        Vector3 kTempViewPortV3 = m_kOurCam.WorldToViewportPoint(kWorldPos);
        // Unlike SetXYValue, these percentages are not rounded.
        m_kCamTranV3.x = kTempViewPortV3.x * 100f;
        m_kCamTranV3.y = kTempViewPortV3.y * 100f;
        return;
    }

    /// <summary>
    /// Takes the actors out of the editor selection so their inspectors close, and repaints the
    /// tool window. The actors are not destroyed here; the caller queues them.
    /// </summary>
    public static void DestoryCTActorEditor(GameObject[] aActors)
    {
        // Works on a copy of the selection. Actors that are not selected are skipped by Remove.
        List<Object> kSelection = new List<Object>(Selection.objects);
        foreach (GameObject kActor in aActors)
            kSelection.Remove(kActor);
        Selection.objects = kSelection.ToArray();
        if (null != m_kMotherWindow)
            m_kMotherWindow.Repaint();
    }

    /// <summary>
    /// Object last passed to Set3By3GridFramework, or null before the first pass.
    /// </summary>
    public GameObject GetSelectGameObject
    {
        get { return m_kSelectGameObj; }
    }

    public Camera GetOurCam
    {
        get { return m_kOurCam; }
    }

    /// <summary>
    /// The LoadTab whose PreviewDelegate Set3By3GridFramework hooks.
    /// </summary>
    public LoadTab MotherWindow
    {
        get { return m_MotherTab; }
        set { m_MotherTab = value; }
    }

    /// <summary>
    /// Set-only. The next grid pass consumes it and clears it.
    /// </summary>
    public bool NewLoad
    {
        set { m_bNewLoad = value; }
    }

    /// <summary>
    /// Viewport position in percent, where (50,50) is the view centre. It is shared by the
    /// controls, the grid and CalculateDestination.
    /// </summary>
    [SerializeField]
    Vector3 m_kCamTranV3 = new Vector3(50, 50, 0);
    [SerializeField]
    float m_fScale = 1;

    GameObject m_kSelectGameObj;
    Camera m_kOurCam;

    List<Rect> m_k3by3GridRect = new List<Rect>();
    /// <summary>
    /// One flag per grid cell in top-down, left-to-right order. After a pass, the cell nearest the
    /// position is normally the only one set.
    /// </summary>
    [SerializeField]
    List<bool> m_k3by3Grid = new List<bool>();

    Vector2[] m_kCellCentre = new Vector2[9];
    Vector3[] m_k4by4RegionNode = new Vector3[4 * 4];
     
    [SerializeField]
    Vector3 m_kDestinationWorldPos = new Vector3(0, 0, 0);
    [SerializeField]
    float m_fBaseDistance = 0;
    public bool bXYValueChanging = false;
    bool m_bWorldChangeViewPort = false;        //改過世界座標為true, 或Inspector改變. 主動喚醒之後給它改座標

    /// <summary>
    /// Values saved when a preview starts, restored when it ends.
    /// </summary>
    [SerializeField]
    Vector3 PreviewStart = Vector3.zero;
    [SerializeField]
    float PreviewStartScale = 1f;
    /// <summary>
    /// Object seen on the previous pass, compared to detect a selection change.
    /// </summary>
    [SerializeField]
    GameObject m_PreGameObj = null;
    LoadTab m_MotherTab = null;

    [SerializeField]
    bool m_bStopUpdateXYValue = false;
    bool m_bNewLoad = false;
    /// <summary>
    /// Static, so it is shared by all instances. DestoryCTActorEditor repaints it when it is set.
    /// </summary>
    public static EditorWindow m_kMotherWindow = null;
    bool m_bUnDoReDo = false;
}
