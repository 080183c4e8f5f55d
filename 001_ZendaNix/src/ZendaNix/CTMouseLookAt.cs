//====================================================
//  File Name      : CTMouseLookAt.cs
//  description    : CTMouseLookAt
//  version        : 3.0, 2018.12.09
//====================================================
using UnityEngine;
using System.Collections;
using CT = CTLookAtControl;

namespace ZendaNix
{

/// <summary>
/// Turns a screen point into head and eye rotations for a character rig each frame: the pointer in
/// play mode, a tracked object's projection, an editor-set point, or a point chosen by Gaze. Update
/// reports state changes to the delegates and decides activation. LateUpdate delays the point
/// through two queues (index 0 for the head, index 1 for the eyes), updates idle, view and blend
/// state, and calls LookAtMouse. LookAtMouse moves the actor and camera into a fixed pose, computes
/// clamped rotations, shifts brows and eyelids, then restores the pose. Awake and Start run again
/// when a gaze ends or a target is set.
/// </summary>
public class CTMouseLookAt : MonoBehaviour 
{
    //滑鼠看我，我四動的API變數
    public int m_nMode = (int)LookAtMode.FullScreen;//眼神模式
    /////////////////////////////////////////////////////
    [HideInInspector]
    public Vector2 m_kScreenWH = Vector2.zero;//Editor 模式下，輸入現在Game視窗的大小

    /////////
    //以下請勿動到
    /////////
    private LookAtStateChangedDelegate m_kLookAtDelegate = null;
    /// <summary>
    /// Both delegates are called only from Update. The look-at one gets Start or End when the eye
    /// channel's look state flips outside a gaze, and Looking on other frames while the last
    /// reported state is on. The gaze one gets Start, End, or Gazing on each frame of a gaze.
    /// </summary>
    private GazeStateChangedDelegate m_kGazeDelegate = null;
    /////////////////////////////////////////////////////
    [SerializeField]
    private GameObject m_kLookTarget = null;

    //Normal
    private bool[] m_bIsLookAt = new bool[2];//IsLookAt
    /* kMouseInView: 滑鼠是否碰到眼睛
     * kMouseSleep : 滑鼠看我時，有沒有動
     * kMouseEscape: 滑鼠眼神模式二有沒有脫離
    */
    private bool[] m_bMouseInView = new bool[] { false, false };
    /// <summary>
    /// In every two-element array here, index 0 is the head channel fed by the face queue and index
    /// 1 is the eye channel fed by the eye queue. Awake starts both channels as idle.
    /// </summary>
    private bool[] m_bMouseIsIdle = new bool[] { false, false };
    /// <summary>
    /// Set by CheckMouseLeave once the point has stayed outside the game view for m_fStopTime
    /// seconds. It is cleared when the point comes back, and that return starts a blend back in.
    /// </summary>
    private bool[] m_bMouseLeave = new bool[] { false, false };
    /////////
    private float[] m_afIdleElapsedTime = new float[2]; //滑鼠靜止計時器
    /// <summary>
    /// Counts how long the point has been outside the view in GameView mode. It is reset to zero on
    /// the frame the point leaves, and compared against m_fStopTime, the same 2 s used for idling.
    /// </summary>
    private float[] m_fLeaveElapsedTime = new float[2]; //滑鼠脫離計時器
    /// <summary>
    /// Time since the current blend began, per channel. UpdateBlendInfo ends the blend at
    /// m_fBlendTime + 0.5 s. LookAtMouse divides this time by m_fBlendTime to get the blend
    /// fraction, which Quaternion.Lerp clamps to 1 after the first second.
    /// </summary>
    private float[] m_fBlendElapsedTime = new float[2]; //筋骨眼睛轉眼球計時器
    /////////
    private float m_fStopTime = 2f;  //滑鼠靜止時間
    private float m_fBlendTime = 1f; //筋骨眼睛轉眼球時間
    /// <summary>
    /// Used only while the head channel blends and the eye channel does not. There the eye blend
    /// fraction is the head's elapsed time × this value × 0.25, so with 2 it reaches 0.5 after one
    /// second.
    /// </summary>
    private float m_fBlendSpeed = 2f;//線性差值來的，越大越快
    //看我出現瞬間或離開螢幕瞬間，一起作動
    private bool[] m_bBlendMode = new bool[2];
    //眉語
    private float m_fBrowSpeed = 0.000005f;//眉語
    /// <summary>
    /// Clamp for the horizontal brow offset, in local units. That offset is m_fBrowSpeed × look
    /// strength × pixels from center, so at strength 0.8 the clamp of 0.01 is reached 2500 px from
    /// center.
    /// </summary>
    private float m_fBrowOffsetConst = 0.01f;
    /// <summary>
    /// Cap on how far either brow may be raised above its keyframe rest height (LocalT.y) by the
    /// horizontal offset.
    /// </summary>
    private float m_fBrowConstraint = 0.006f;
    /// <summary>
    /// Scale for the vertical brow offset: 0.00001 × strength × pixels above or below center. At
    /// strength 0.8, a point 500 px above center gives 0.004.
    /// </summary>
    private float m_fEyeBrowSpeed = 0.00001f;
    /// <summary>
    /// Clamp for the vertical offset. It also sets the eyelid limits: lower lids may rise 0.25 ×
    /// 0.008 = 0.002 above rest, and upper lids may drop 0.4 × 0.008 = 0.0032 below rest.
    /// </summary>
    private float m_fEyeBrowOffsetConst = 0.008f;
    //紀錄骨頭資訊
    private UnityEngine.Quaternion[] m_akRecordStatus = new UnityEngine.Quaternion[15];
    //眼球&筋骨眼睛角度記錄值
    /* x：橫向，y：直向，z：偏移
     * x：最小值，y：最大值
    */
    private ConstraintValue m_HeadConst = new ConstraintValue() { X = new Vector2(355, 10), Y = new Vector2(355, 5), Z = new Vector2(355, 5) }; // cap2.0
    /// <summary>
    /// Eye limits in degrees; Start may replace each eye's X minimum through CalcEyeConstraint. A
    /// minimum above the maximum means the range wraps through 0: 345 to 20 allows 345–360 and
    /// 0–20, which CloseClamp handles.
    /// </summary>
    private ConstraintValue m_EyeLConst = new ConstraintValue() { X = new Vector2(345, 20), Y = new Vector2(333, 20), Z = new Vector2(355, 5) }; // cap2.0
    /// <summary>
    /// Right-eye limits, applied by ValidateEyeRotate whenever its side argument is anything other
    /// than 1.
    /// </summary>
    private ConstraintValue m_EyeRConst = new ConstraintValue() { X = new Vector2(345, 20), Y = new Vector2(333, 20), Z = new Vector2(355, 5) }; // cap2.0
    //真人延遲時間
    //FPS = 30 delaytime = 0.225s; FPS = 60 delaytime = 0.45s
    private float m_fFaceDelaySec = 0.225f;//筋骨延遲 cap2.0
    /// <summary>
    /// Each delay is multiplied by 60 to size its queue in frames. The face queue gets 0.225 × 60 =
    /// 13.5 slots, and the eye queue uses 10 fewer (3.5), before the extra slots from
    /// m_fLookDelayTime are added.
    /// </summary>
    private float m_fEyeDelaySec = 0.225f;//眼球延遲
    //C#
    private Vector2[] m_akMousePos = { Vector2.zero, Vector2.zero };//MousePosition    
    /// <summary>
    /// Last point seen while in view, per channel. CheckMouseIdle compares against it, GameView
    /// substitutes it while the point is outside, and a finished gaze reseeds it with the live
    /// pointer.
    /// </summary>
    private Vector2[] m_akLastMousePos = { Vector2.zero, Vector2.zero };//MousePosition
    /// <summary>
    /// Screen point computed by Gaze. The ease-in, hold and ease-out phases in UpdateMousePosition
    /// move toward it, stay on it, then move away from it.
    /// </summary>
    private Vector3 m_kGazePoint = Vector3.zero;
    /// <summary>
    /// Remaining seconds of the gaze's ease-in and ease-out phases. Gaze sets both to 0.333, and
    /// UpdateMousePosition counts them down by Time.deltaTime.
    /// </summary>
    private float m_fGazeInTime  = 1f;
    private float m_fGazeOutTime  = 1f;
    //GazeParam
    private int m_nVibratePara = -1; 
    /// <summary>
    /// Each Update multiplies this by m_nVibratePara, flipping it between 1 and -1. It is then
    /// added on all three axes to the tracked target's screen point. Consecutive frames therefore
    /// differ by two pixels, so a motionless target never reads as an unchanged point.
    /// </summary>
    private int m_nPara = 1;
    //Gaze function
    [SerializeField]
    private float m_fLookStrength = 0.8f;
    /// <summary>
    /// Replaces m_fLookStrength for the length of a gaze. Gaze saves the earlier strength in
    /// m_fCopyStrength, and the end of the gaze restores it.
    /// </summary>
    private float m_fGazeStrength = 0.8f;
    private float m_fGazeDuration;

    /// <summary>
    /// Frame time used to turn m_fLookDelayTime into queue slots. The first Update overwrites this
    /// default with that frame's Time.deltaTime, and it is not changed after that.
    /// </summary>
    private float m_fBaseDeltaTime = 0.03F;//基礎的更新頻率
    ////////////CTActor
    //To our own Camera.main
    [HideInInspector]
    public float m_fDeltatime;
    /// <summary>
    /// Set from outside for edit-mode use. EditorUpdate uses it when no camera is known, and
    /// LookAtMouse makes it the working camera after each edit-mode pass.
    /// </summary>
    [HideInInspector]
    public Camera m_kSceneCam;
    private Quaternion m_kQtem = Quaternion.identity;
    private Vector3 m_kPtem = Vector3.zero;
    // Character L&R Eyes
    //CTActor Tranform
    private Vector3 m_kEditorMousePos = Vector3.zero;
    /// <summary>
    /// Usable view size in pixels, computed in LateUpdate: the full width, and the screen height
    /// minus the part below the camera rect's yMin. Update's GameView test reads the values from
    /// the previous frame.
    /// </summary>
    private float m_fWidth;
    private float m_fHeight;
    /// <summary>
    /// Camera that defines screen space, found by UsePlugInCameraFind. Update and LateUpdate return
    /// early while it is null.
    /// </summary>
    private Camera m_kCamera;
    /// <summary>
    /// Set to this object on the first active LateUpdate. Its null state is what triggers the
    /// one-time bone and keyframe lookup there.
    /// </summary>
    private GameObject m_kCharacter;
    /// <summary>
    /// Its isPlaying flag decides whether a blend out heads for the animated pose or for the
    /// keyframe rest pose.
    /// </summary>
    private Animation m_kCharacterAnim;
    //Conatiner
    private GameObject m_kHead;
    private GameObject m_kEyeBallR;
    private GameObject m_kEyeBallL;
    private GameObject m_kEyeBallWR;
    private GameObject m_kEyeBallWL;
    private GameObject m_kFace;
    private GameObject m_kEyeBrowL;
    private GameObject m_kEyeBrowR;
    private GameObject m_kEyelidUpL;
    private GameObject m_kEyelidUpR;
    private GameObject m_kEyelidDownL;
    private GameObject m_kEyelidDownR;
    private GameObject m_kCP53;
    private GameObject m_kCP54;
    private GameObject m_kCP55;
    private GameObject m_kCP56;
    private GameObject m_kCP57;
    private GameObject m_kCP58;
    private GameObject m_kCP82;
    private GameObject m_kCP83;
    private GameObject m_kCP84;
    private GameObject m_kCP85;
    private GameObject m_kCP29;
    private GameObject m_kCP32;
    private GameObject m_kCP35;
    private GameObject m_kCP38;
    private GameObject m_kTeethUp;
    private GameObject m_kTeethDown;
    /// <summary>
    /// Fifteen controls in the fixed order set by FindKeyframeControls. LookAtMouse reads rest
    /// values by index: 0–1 brows, 2–5 and 10–11 the CP points, 6–9 eyelids, 12 head, 13–14
    /// eyeballs.
    /// </summary>
    private RLKeyframeControl[] m_akKeyframeCtrls;//KCS 2.0版不是一定需要

    
    /// <summary>
    /// Delay queues of boxed Vector3 screen points, one for the head channel and one for the eye
    /// channel; a queue's length is its delay in frames. Both are replaced with empty queues on a
    /// delay change, in Awake, and in the default branch of CheckCurrentStatus.
    /// </summary>
    private Queue m_qfMouseFaceQueue;
    private Queue m_qfMouseEyeQueue;
    /// <summary>
    /// Point recorded in Start. In FullScreen and GameView, Update activates the look only after
    /// the current point differs from it.
    /// </summary>
    private Vector3 m_kMouseStartPos = Vector3.zero;
    //
    private bool m_bActive = false;
    /// <summary>
    /// True from a successful Gaze call until the frame all three gaze timers have run out. While
    /// set, LateUpdate skips the idle and view checks.
    /// </summary>
    private bool m_bGazeMode = false;
    /// <summary>
    /// Remaining hold time of the gaze, set from Gaze's duration argument.
    /// </summary>
    private float m_fGazeTime = 0;
    private Vector2[] m_akCurrentPoint;
    /// <summary>
    /// Look strength saved by the first Gaze of a sequence. A Gaze issued during another gaze
    /// therefore does not overwrite it with the gaze strength.
    /// </summary>
    private float m_fCopyStrength = 0f;

    ////////////////緩衝延遲
    //只關心前面有延遲幾秒數
    [SerializeField]
    private float m_fLookDelayTime = 0f;
    /// <summary>
    /// Last delay value applied. When m_fLookDelayTime differs from it outside a gaze,
    /// UpdateMousePosition rebuilds both queues and turns the look off until Update activates it
    /// again.
    /// </summary>
    [SerializeField, HideInInspector]
    private float m_fPreLookDelayTime = 0f;
    /// <summary>
    /// Copy of the eye channel's look flag, taken at the start of each Update and exposed as
    /// IsLookAting.
    /// </summary>
    private bool m_bEyeLookAt = false;

    /// <summary>
    /// Last look and gaze states reported to the delegates. Update XORs them with the current
    /// states to detect changes.
    /// </summary>
    private bool m_bLookListener = false;
    private bool m_bGazeListener = false;

    /// <summary>
    /// Guards the one-time capture of m_fBaseDeltaTime.
    /// </summary>
    private bool m_bGetBaseDEeltaTime = false;

    //眼瞼初始位置
    private Vector3 m_kEyelidUpLPos;
    /// <summary>
    /// Rest eyelid positions, read in Awake from each lid's keyframe control. CheckBlinkEyelid
    /// measures the rest gap between the upper and lower lid from them.
    /// </summary>
    private Vector3 m_kEyelidDownLPos;
    private Vector3 m_kEyelidUpRPos;
    private Vector3 m_kEyelidDownRPos;
    //眼瞼保存位置
    private Vector3 m_kPreLidUpLPos;
    /// <summary>
    /// Eyelid positions captured by KeepEyeLidPos on the first still frame after animation.
    /// LookAtMouse writes them back on each still frame before adding brow-driven offsets, so the
    /// offsets do not build up frame after frame.
    /// </summary>
    private Vector3 m_kPreLidDownLPos;
    private Vector3 m_kPreLidUpRPos;
    private Vector3 m_kPreLidDownRPos;

    /// <summary>
    /// Resets both channels to idle with the idle timer already at m_fStopTime, so nothing counts
    /// as movement until the point changes. It is also called to reset state when a gaze ends and
    /// when a target is set.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < m_akMousePos.Length; i++)
        {
            m_akMousePos[i] = Vector2.zero;
            m_akLastMousePos[i] = Vector2.zero;
            m_bIsLookAt[i] = false;
            m_bMouseIsIdle[i] = true;
            m_afIdleElapsedTime[i] = m_fStopTime;
        }
        m_qfMouseFaceQueue = new Queue();
        m_qfMouseEyeQueue = new Queue();

        // Eye
        m_kEyelidUpLPos   = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Up").gameObject.GetComponent<RLKeyframeControl>().LocalT;
        m_kEyelidDownLPos = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Down").gameObject.GetComponent<RLKeyframeControl>().LocalT;
        m_kEyelidUpRPos = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Up").gameObject.GetComponent<RLKeyframeControl>().LocalT;
        m_kEyelidDownRPos = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Down").gameObject.GetComponent<RLKeyframeControl>().LocalT;
    }
    
    /// <summary>
    /// Outside play mode the size comes from m_kScreenWH, which is set from outside for that case;
    /// in play mode it comes from Screen.
    /// </summary>
    private void UsePlugINGetScreenWidthHeight()
    {    
        if(Application.isPlaying)
        {
            PlugINScreen.width = Screen.width;
            PlugINScreen.height = Screen.height;
        }
        else
        {
            PlugINScreen.width = m_kScreenWH.x;
            PlugINScreen.height = m_kScreenWH.y;
        }
    }

    /// <summary>
    /// Returns the first camera under this object's parent that IdentifyCTCamera accepts, or null
    /// if none does. The object must have a parent.
    /// </summary>
    private GameObject UsePlugInCameraFind()
    {
        GameObject kReturnObject = null;

        foreach (Camera kCameraControl in gameObject.transform.parent.transform.GetComponentsInChildren(typeof(Camera)))
        {
            GameObject kcameraObject = kCameraControl.gameObject;
            if (IdentifyCTObjectMono.IdentifyCTCamera(kcameraObject))
            {
                kReturnObject = kcameraObject;
                break;
            }
        }
        
        return kReturnObject;
    }
    

    /// <summary>
    /// Source of the screen point fed into the queues. In TargetTracking mode, with both a target
    /// and a camera, it is the target's projection offset by m_nPara. Otherwise play mode uses the
    /// live pointer, and edit mode uses m_kEditorMousePos.
    /// </summary>
    private Vector3 UsePlugInMousePos()
    {
        if (Application.isPlaying)
        {
            if(m_nMode == (int)LookAtMode.TargetTracking && m_kLookTarget != null && m_kCamera != null)
            {     
                return m_kCamera.WorldToScreenPoint(m_kLookTarget.transform.position) + Vector3.one * (float)m_nPara;
            }
            else
            {   
                return Input.mousePosition;
            }         
        }
        else
        {
            return m_kEditorMousePos;
        }
    }

    /// <summary>
    /// Without a camera, Start stops before anything else is set up. Update and LateUpdate then
    /// return early, and only Gaze, EditorUpdate or a later Start can supply a camera.
    /// </summary>
    void Start()
    {
        GameObject kTempObj = UsePlugInCameraFind();

        if (kTempObj && kTempObj.GetComponent<Camera>())
        {
            m_kCamera = kTempObj.GetComponent<Camera>();
        }

        if (m_kCamera == null) { return; }

        m_kMouseStartPos = UsePlugInMousePos();
        //滑鼠模式一開始Ｏｆｆ
        m_bActive = false;
        FindTargetBones();

        //IK firt
        Quaternion kTempRotation = transform.gameObject.transform.rotation;
        Vector3 kTempPosition = transform.gameObject.transform.position;
        Vector3 kTempForward = m_kCamera.transform.InverseTransformPoint(transform.gameObject.transform.position);//read IK pos

        Vector3 kCharacterPos = new Vector3(-kTempForward.x,kTempForward.y,0);
        transform.gameObject.transform.rotation = Quaternion.Euler(new Vector3(270, 0.0f, 0));
        transform.gameObject.transform.position = kCharacterPos;
        CalcEyeConstraint();
        transform.gameObject.transform.rotation = kTempRotation;
        transform.gameObject.transform.position = kTempPosition;
    }

    public void EditorStart()
    {
        Start();
    }

    public void EditorAwake()
    {
        Awake();
    }

    /// <summary>
    /// Fills in the scene camera when none is known, then runs the normal Update.
    /// </summary>
    public void EditorUpdate()
    {
        if(m_kCamera == null)
        {
            m_kCamera = m_kSceneCam;
        }

        Update(); 
    }

    public void EditorLateUpdate()
    {
        LateUpdate();   
    }

    /// <summary>
    /// Runs before LateUpdate each frame. It reports look and gaze changes to the delegates and
    /// flips the tracking offset. Then, if a camera exists, it refreshes the screen size, handles
    /// hot keys and decides activation.
    /// </summary>
    void Update()
    {      
        // The first frame's deltaTime becomes the base frame time used to size the delay queues.
        if (!m_bGetBaseDEeltaTime)
        {
            m_fBaseDeltaTime = Time.deltaTime;
            m_bGetBaseDEeltaTime = true;
        }
        
        if(m_bIsLookAt[1])
        {
            m_bEyeLookAt = true;
        }
        else
        {
            m_bEyeLookAt = false;
        }
        // XOR detects a change since the last notification. Look changes are reported only outside
        // a gaze; while gazing, the last reported state is held.
        if(m_bLookListener ^ m_bIsLookAt[1] && m_bGazeMode == false)
        {
            m_bLookListener = m_bIsLookAt[1];
            if(m_kLookAtDelegate != null)
            {
                if(m_bLookListener && m_kLookAtDelegate!= null)
                {
                    m_kLookAtDelegate(CT.LookatState.Start, m_kLookTarget);
                }
                else
                {
                    m_kLookAtDelegate(CT.LookatState.End, m_kLookTarget);
                }
            }
        }
        else if( m_kLookAtDelegate != null && m_bLookListener)
        {
            if(m_kLookAtDelegate != null)
            {
                m_kLookAtDelegate(CT.LookatState.Looking, m_kLookTarget);
            }
        }


        if(m_bGazeListener ^ m_bGazeMode)
        {
            m_bGazeListener = m_bGazeMode;
            if(m_kGazeDelegate!= null)
            {
                if(m_bGazeListener)
                {
                    m_kGazeDelegate(CT.GazeState.Start);
                }
                else
                {
                    m_kGazeDelegate(CT.GazeState.End);
                }
            }
        }
        else if(m_bGazeMode && m_kGazeDelegate != null)
        {
            m_kGazeDelegate(CT.GazeState.Gazing);
        }
        
        // Flips the sign of the tracking offset every frame; see m_nPara.
        m_nPara = m_nVibratePara * m_nPara;

        if(m_kCamera == null)
        {
            return;
        }

        //Getscreen width and height
        UsePlugINGetScreenWidthHeight();

        OnHotKey();
        // Activation only turns on here, never off. FullScreen activates after any movement from
        // the start point, GameView only when the point is inside the last measured view, and
        // TargetTracking whenever a target is set.
        if (UsePlugInMousePos() != m_kMouseStartPos)
        {
            if (m_nMode == (int)LookAtMode.FullScreen)
            {
                m_bActive = true;
            }
            else if (m_nMode == (int)LookAtMode.GameView)
            {
                if (UsePlugInMousePos().x <= m_fWidth && UsePlugInMousePos().x >= 0 && UsePlugInMousePos().y <= m_fHeight && UsePlugInMousePos().y >= 0)
                {
                    m_bActive = true;
                }
            }
        }
        //追蹤目標
        if(m_nMode == (int)LookAtMode.TargetTracking && m_kLookTarget != null)
        {
            m_bActive = true;
        }
    }

    /// <summary>
    /// Measures each eye's local pitch when aimed at points on its eyelids, in the keyframe rest
    /// layout, and uses it to tighten the lower X limit for that eye.
    /// </summary>
    private void CalcEyeConstraint()
    {                       
        RLKeyframeControl kTempL1 = m_kCP82.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempL2 = m_kCP83.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempR1 = m_kCP84.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempR2 = m_kCP85.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempL3 = m_kCP29.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempL4 = m_kCP32.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempR3 = m_kCP35.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempR4 = m_kCP38.GetComponent<RLKeyframeControl>();
        RLKeyframeControl kTempHead = m_kHead.GetComponent<RLKeyframeControl>();

        //CheckKeyframeControl
        if (kTempL1 == null || kTempL2 == null || kTempR1 == null || kTempR2 == null)
        {
            return;
        }

        //Stroge the basic position
        Vector3 kL6TempL1 = m_kCP82.transform.localPosition;
        Vector3 kL6TempL2 = m_kCP83.transform.localPosition;
        Vector3 kL6TempR1 = m_kCP84.transform.localPosition;
        Vector3 kL6TempR2 = m_kCP85.transform.localPosition;
        Vector3 kL2TempL3 = m_kCP29.transform.localPosition;
        Vector3 kL2TempL4 = m_kCP32.transform.localPosition;
        Vector3 kL2TempR3 = m_kCP35.transform.localPosition;
        Vector3 kL2TempR4 = m_kCP38.transform.localPosition;
        Quaternion kTempH = m_kHead.transform.rotation;
        Quaternion kTempEL = m_kEyeBallL.transform.rotation;
        Quaternion kTempER = m_kEyeBallR.transform.rotation;
        kTempL1.CoverLocaleRTS();
        kTempL2.CoverLocaleRTS();
        kTempR1.CoverLocaleRTS();
        kTempR2.CoverLocaleRTS();
        kTempL3.CoverLocaleRTS();
        kTempL4.CoverLocaleRTS();
        kTempR3.CoverLocaleRTS();
        kTempR4.CoverLocaleRTS();
        m_kHead.transform.localRotation = kTempHead.LocalR;
        //CalcMidPoint
        Vector3 kMidPointL1 = m_kCP82.transform.position;
        Vector3 kMidPointL2 = m_kCP83.transform.position;
        Vector3 kMidPointR1 = m_kCP84.transform.position;
        Vector3 kMidPointR2 = m_kCP85.transform.position;
        Vector3 kMidPointL3 = m_kCP29.transform.position;
        Vector3 kMidPointL4 = m_kCP32.transform.position;
        Vector3 kMidPointR3 = m_kCP35.transform.position;
        Vector3 kMidPointR4 = m_kCP38.transform.position;
        //CalcEyeMax
        m_kEyeBallL.transform.LookAt(kMidPointL1);
        Quaternion kTempELLocal = m_kEyeBallL.transform.localRotation;
        m_kEyeBallL.transform.LookAt(kMidPointL2);
        
        m_kEyeBallR.transform.LookAt(kMidPointR1);
        Quaternion kTempERLocal = m_kEyeBallR.transform.localRotation;
        m_kEyeBallR.transform.LookAt(kMidPointR2);

        m_kEyeBallL.transform.LookAt(kMidPointL3);
        m_kEyeBallL.transform.LookAt(kMidPointL4);
        
        m_kEyeBallR.transform.LookAt(kMidPointR3);
        m_kEyeBallR.transform.LookAt(kMidPointR4);
        
        // A measured pitch of 345 or more becomes the eye's X minimum. For example, 350 narrows
        // the range to 350–20, while a pitch of 30 or 340 leaves the minimum at 345.
        if (kTempELLocal.eulerAngles.x >= 345) { m_EyeLConst.X.x = kTempELLocal.eulerAngles.x; }
        if (kTempERLocal.eulerAngles.x >= 345) { m_EyeRConst.X.x = kTempERLocal.eulerAngles.x; }
        //ReturnOriginalValue
        m_kCP82.transform.localPosition = kL6TempL1;
        m_kCP83.transform.localPosition = kL6TempL2;
        m_kCP84.transform.localPosition = kL6TempR1;
        m_kCP85.transform.localPosition = kL6TempR2;
        m_kCP29.transform.localPosition = kL2TempL3;
        m_kCP32.transform.localPosition = kL2TempL4;
        m_kCP35.transform.localPosition = kL2TempR3;
        m_kCP38.transform.localPosition = kL2TempR4;
        m_kHead.transform.rotation = kTempH;
        m_kEyeBallL.transform.rotation = kTempEL;
        m_kEyeBallR.transform.rotation = kTempER;

    }

    /// <summary>
    /// Writes this frame's head and eye points into m_akMousePos and returns whether posing should
    /// go ahead. It returns false while both queues are still filling and on the frame a gaze ends.
    /// It returns true during a gaze and once either queue has reached its full delay.
    /// </summary>
    private bool UpdateMousePosition()
    {
        bool bfirst = false, bsecond = false;
        Vector3 kScreenPos = UsePlugInMousePos();
        // fHeight adds the strip below the camera rect, so kConstantPos is the middle of the
        // camera's part of the screen. For example, height 1000 with yMin 0.2 gives m_fHeight 800
        // and fHeight 400 + 200 = 600.
        float fWidth = m_fWidth * 0.5f;
        float fHeight = m_fHeight * 0.5f + PlugINScreen.height - m_fHeight;

        Vector3 kConstantPos = new Vector3(fWidth, fHeight, 0);
        //這是緩衝區，先設定
        #region

        if (m_fPreLookDelayTime != m_fLookDelayTime && !m_bGazeMode)
        {
            m_fPreLookDelayTime = m_fLookDelayTime;
            m_qfMouseFaceQueue = new Queue();
            m_qfMouseEyeQueue = new Queue();
            m_bActive = false;
        }

        if (m_bGazeMode)
        {
            bfirst = true;
            bsecond = true;
            //End Gaze
            if (m_fGazeInTime <= 0f && m_fGazeOutTime <= 0f && m_fGazeTime <= 0f)
            {
                // A finished gaze reruns Awake and Start, which empties the queues and resets both
                // channels. It also reseeds the last positions with the live pointer so the next
                // frames start from there.
                Awake();
                Start();
                m_akLastMousePos[0] = UsePlugInMousePos();
                m_akLastMousePos[1] = UsePlugInMousePos();
                m_fLookStrength = m_fCopyStrength;
                m_bGazeMode = false;
                return false;
            }
            //Gaze
            Vector3 kDoPointFace ;
            Vector3 kDoPointEye ;
            // Ease-in: each frame adds a point between the queue's oldest point and the gaze
            // point, with t = 1 − remaining time. Starting from 0.333 s, t climbs from about 0.67
            // toward 1.
            if (m_fGazeInTime > 0f)
            {
                kDoPointFace = Vector3.Lerp((Vector3)m_qfMouseFaceQueue.Peek(), m_kGazePoint, 1f - m_fGazeInTime);
                m_qfMouseFaceQueue.Enqueue(kDoPointFace);
                kDoPointEye = Vector3.Lerp((Vector3)m_qfMouseEyeQueue.Peek(), m_kGazePoint, 1f - m_fGazeInTime);
                m_qfMouseEyeQueue.Enqueue(kDoPointEye);
                m_fGazeInTime -= Time.deltaTime;
            }
            else if (m_fGazeTime > 0f)
            {
                m_qfMouseFaceQueue.Enqueue(m_kGazePoint);
                m_qfMouseEyeQueue.Enqueue(m_kGazePoint);
                m_fGazeTime -= Time.deltaTime;
            }
            else if (m_fGazeOutTime > 0f)
            {
                // Ease-out heads from the gaze point toward the view center. It marks both
                // channels as blending and not looking, so LookAtMouse blends the bones back.
                m_qfMouseFaceQueue.Enqueue(Vector3.Lerp(m_kGazePoint,kConstantPos, 1f - m_fGazeOutTime));
                m_qfMouseEyeQueue.Enqueue(Vector3.Lerp(m_kGazePoint,kConstantPos, 1f - m_fGazeOutTime));
                m_bBlendMode[0] = true;
                m_bBlendMode[1] = true;
                m_bIsLookAt[0] = false;
                m_bIsLookAt[1] = false;
                m_fGazeOutTime -= Time.deltaTime;
            }
            // One point goes in and one comes out on each gaze frame, so each queue keeps the
            // length Gaze gave it. The head queue holds eight points, so the head trails the eyes
            // by several frames; the eye queue holds one.
            kDoPointFace = (Vector3)m_qfMouseFaceQueue.Dequeue();
            m_akMousePos[0].Set(kDoPointFace.x, kDoPointFace.y);
            kDoPointEye = (Vector3)m_qfMouseEyeQueue.Dequeue();
            m_akMousePos[1].Set(kDoPointEye.x, kDoPointEye.y);
        }
        else
        {
            int nPos = 0;
            float fTime = m_fLookDelayTime;//輸入時間內的Queue，去計算當時幀數必須作用到的緩衝格子
            // Extra slots for the user delay. For example, 0.3 s with a base frame time of 0.03 s
            // adds 10 slots; the cast truncates.
            nPos = (int)(fTime / m_fBaseDeltaTime);
            // Filling phase: while Count + 1 is below 13.5 + nPos, it enqueues points that step
            // from the center toward the pointer by (Count + 1) / limit, and it outputs the
            // center. With nPos 0 the queue fills to 13 entries. After that, each frame dequeues
            // the oldest point and enqueues the live one, giving a 13-frame delay.
            if (m_qfMouseFaceQueue.Count + 1 < m_fFaceDelaySec * 60 + nPos)
            {
                float fDuration = (m_qfMouseFaceQueue.Count + 1) / (m_fFaceDelaySec * 60 + nPos);
                Vector3 kDoPoint = Vector3.Lerp(kConstantPos, kScreenPos, fDuration);
                //加新的進Mouse緩衝區
                m_qfMouseFaceQueue.Enqueue(kDoPoint);
                //輸出成image space的座標				
                m_akMousePos[0].Set(fWidth, fHeight);
            }
            else
            {
                bfirst = true;
                //最後用到的maouscount如果滿了，變成要輸出該矩陣格子座標
            	Vector3 kDoPoint = (Vector3)m_qfMouseFaceQueue.Dequeue();
                m_akMousePos[0].Set(kDoPoint.x, kDoPoint.y);
                m_qfMouseFaceQueue.Enqueue(kScreenPos);
            }

            // The eye queue works the same way with a limit 10 lower, 3.5 + nPos. With no user
            // delay it holds 3 points, so the eyes lead the head by about ten frames.
            if (m_qfMouseEyeQueue.Count + 1 < m_fEyeDelaySec * 60 + nPos - 10)
            {
                float fDuration = (m_qfMouseEyeQueue.Count + 1) / (m_fEyeDelaySec * 60 + nPos - 10);
                Vector3 kDoPoint01 = Vector3.Lerp(kConstantPos, kScreenPos, fDuration);
                m_qfMouseEyeQueue.Enqueue(kDoPoint01);
                m_akMousePos[1].Set(fWidth, fHeight);
            }
            else
            {
                bsecond = true;
                Vector3 kDoPoint01 = (Vector3)m_qfMouseEyeQueue.Dequeue();
                m_akMousePos[1].Set(kDoPoint01.x, kDoPoint01.y);
                m_qfMouseEyeQueue.Enqueue(kScreenPos);
            }
        }
        #endregion
        return bfirst||bsecond;
    }

    /// <summary>
    /// Per-frame driver. It computes the usable view size and skips inactive frames and
    /// out-of-range points. It then makes sure bones and camera are cached, advances the delay
    /// queues, updates channel state outside a gaze, and poses the bones.
    /// </summary>
    void LateUpdate()
    {
        if(m_kCamera == null)
        {   
            return;
        }

        m_fWidth = PlugINScreen.width;
        // Removes the part of the screen below the camera rect: height 1000 with yMin 0.25 gives
        // 750.
        m_fHeight = PlugINScreen.height * (1 - m_kCamera.rect.yMin);//去掉做下來時偏差的性質值
        if (!m_bActive)
        {
            return;
        }
        
        // Points beyond ±20000 px on either axis skip the whole frame.
        if(Mathf.Abs(UsePlugInMousePos().x)>20000||Mathf.Abs(UsePlugInMousePos().y)>20000){
            return; 
        }     
        
        // First active frame: it caches this object and its Animation, then the bones and the
        // keyframe controls. Later frames skip this block.
        if (!m_kCharacter)//textturebug
        {
            m_kCharacter = gameObject;
            m_kCharacterAnim = m_kCharacter.GetComponent<Animation>();
            if (!m_kCharacter)
            {
                return;
            }
            //設定並找骨頭，以上語法基本上分三個步驟：
            //1.宣告欲存取的blendshape物件 2.將該blendshape物件初化 3.找到該blendshape的頭節點               
            if (FindTargetBones() == false)
            {
                return;
            }

            //Find targets for keyframe control.
            FindKeyframeControls();                  
        }
        
        // If the camera or any head or eye object is missing, it searches again and skips the
        // frame when that search fails.
        if (m_kCamera == null || m_kHead == null || m_kEyeBallL == null || 
            m_kEyeBallR == null || m_kEyeBallWL == null || m_kEyeBallWR == null)//textturebug
        {
            GameObject kTempObj = UsePlugInCameraFind();
            if (kTempObj)
            {
                m_kCamera = kTempObj.GetComponent<Camera>();
            }
            if (m_kCamera == null || FindTargetBones() == false)
            {
                return;
            }
        }       

        // No posing happens while the delay queues are still filling.
        if (UpdateMousePosition() == false)
        {
            return;
        }

        if (!m_bGazeMode)
        {
            // The order matters. The idle state feeds CheckCurrentStatus, which sets the look and
            // blend flags that UpdateBlendInfo then advances. The last-position update comes
            // after, so the idle check compares against the previous frame.
            CheckMouseIdle();
            CheckCurrentStatus();
            UpdateBlendInfo();
            // When both channels are neither looking nor blending, the bones are left to the
            // animation.
            if (!m_bIsLookAt[0] && m_bBlendMode[0] == false && !m_bIsLookAt[1] && m_bBlendMode[1] == false)
            {
                return;
            }
            //Mouse outside the window.
            for (int i = 0; i < m_akMousePos.Length; ++i)
            {
                // In GameView a point outside the view is replaced by the last in-view point, so
                // the look holds its last direction while the leave timer runs.
                if (m_bMouseInView[i] == false && m_nMode == (int)LookAtMode.GameView)
                {
                    m_akMousePos[i] = m_akLastMousePos[i];
                }
                //
                if (m_bMouseInView[i] == true)
                {
                    m_akLastMousePos[i] = m_akMousePos[i];
                }
            }
        }
        else
        {
            UpdateBlendInfo();            
        }

        LookAtMouse();
    }
        
    /// <summary>
    /// Advances each blending channel's timer and ends the blend after m_fBlendTime + 0.5 s, which
    /// is 1.5 s with the defaults. Channels that are not blending keep their timer at zero.
    /// </summary>
    private void UpdateBlendInfo()
    {
        for (int i = 0; i < m_akMousePos.Length; ++i)
        {
            if (m_bBlendMode[i] == true)
            {
                m_fBlendElapsedTime[i] += Time.deltaTime;
                if (m_fBlendElapsedTime[i] >= m_fBlendTime + 0.5f)
                {
                    m_fBlendElapsedTime[i] = 0;
                    m_bBlendMode[i] = false;
                }
            }
            else
            {
                m_fBlendElapsedTime[i] = 0;
            }
        }//for end
    }

    /// <summary>
    /// Idle means the delayed point has not changed for m_fStopTime seconds: 2 s, about 120 frames
    /// at 60 fps. Entering idle turns looking off and starts a blend back. Leaving idle starts a
    /// blend in and records the current bone rotations as that blend's start.
    /// </summary>
    private void CheckMouseIdle()
    {        
        for (int i = 0; i < m_akMousePos.Length; ++i)
        {
            //static脆弱問題回戳 jira Bug.5066
            if (m_akMousePos[i] == m_akLastMousePos[i])
            {
                m_afIdleElapsedTime[i] += Time.deltaTime;
            }
            else
            {
                m_afIdleElapsedTime[i] = 0;
            }

            if (m_afIdleElapsedTime[i] >= m_fStopTime)
            {
                if (m_bMouseIsIdle[i] == false)
                {
                    m_bMouseIsIdle[i] = true;
                    m_bIsLookAt[i] = false;
                    m_bBlendMode[i] = true;
                    m_fBlendElapsedTime[i] = 0;
                }
            }
            else
            {
                if (m_bMouseIsIdle[i] == true)
                {
                    m_fBlendElapsedTime[i] = 0;
                    m_bBlendMode[i] = true;
                    SaveBonesRotation();
                }
                m_bMouseIsIdle[i] = false;
            }
        }//for end
    }

    /// <summary>
    /// Sets each channel's look and blend flags from the mode. GameView tracks entering and leaving
    /// the view. FullScreen and TargetTracking treat the point as always in view and look whenever
    /// the channel is not idle. Any other mode value clears both channels and empties the queues,
    /// which then refill from the center.
    /// </summary>
    private void CheckCurrentStatus()
    {
        switch (m_nMode)
        {
            case (int)LookAtMode.GameView:
                for (int i = 0; i < m_akMousePos.Length; ++i)
                {
                    // The y test uses height − y, so it checks the distance from the top against
                    // m_fHeight; x must lie within 0..m_fWidth.
                    if (m_akMousePos[i].x < 0 || 
                        m_akMousePos[i].x > m_fWidth ||
                        PlugINScreen.height - m_akMousePos[i].y < 0 ||
                        PlugINScreen.height - m_akMousePos[i].y > m_fHeight)
                    {
                        // On the first frame outside, the leave timer resets. After m_fStopTime
                        // seconds outside, CheckMouseLeave marks the leave, and the channel blends
                        // back and stops looking.
                        if (m_bMouseInView[i] == true)
                        {                            
                            m_fLeaveElapsedTime[i] = 0;
                        }
                        else if (m_bMouseInView[i] == false && 
                            m_bMouseLeave[i] == false && 
                            CheckMouseLeave(i) == true)
                        {
                            m_fBlendElapsedTime[i] = 0;
                            m_bBlendMode[i] = true;
                            m_bIsLookAt[i] = false;
                        }
                        m_bMouseInView[i] = false;
                    }
                    else
                    {
                        // Returning after a full leave, or entering for the first time, starts a
                        // blend in. The idle flag below then has the last word on looking.
                        if (m_bMouseLeave[i] == true)
                        {
                            m_bBlendMode[i] = true;
                            m_bIsLookAt[i] = true;
                            m_bMouseLeave[i] = false;
                            m_fBlendElapsedTime[i] = 0;
                        }
                        else 
                        {
                            if (m_bMouseInView[i] == false)
                            {
                                m_fBlendElapsedTime[i] = 0;
                                m_fLeaveElapsedTime[i] = 0;
                                m_bMouseInView[i] = true;
                                m_bIsLookAt[i] = true;
                                m_bBlendMode[i] = true;
                            }
                            else
                            {
                                m_bIsLookAt[i] = true;
                            }
                        }

                        if (m_bMouseIsIdle[i] == true)
                        {
                            m_bIsLookAt[i] = false;
                        }
                        else
                        {
                            m_bIsLookAt[i] = true;
                        }
                    }
                }//for end
                break;

            case (int)LookAtMode.FullScreen:
               
                for (int i = 0; i < m_akMousePos.Length; ++i)
                {
                    if (m_bMouseIsIdle[i] == true)
                    {
                        m_bIsLookAt[i] = false;
                    }
                    else
                    {
                        m_bIsLookAt[i] = true;
                    }

                    // The first frame in these modes starts a blend in, because the in-view flag
                    // begins false.
                    if (m_bMouseInView[i] == false)
                    {
                        m_bBlendMode[i] = true;
                        m_fBlendElapsedTime[i] = 0;
                    }
                    m_bMouseInView[i] = true;
                }//for end
                break;

            case (int)LookAtMode.TargetTracking:
                for (int i = 0; i < m_akMousePos.Length; ++i)
                {
                    if (m_bMouseIsIdle[i] == true)
                    {
                        m_bIsLookAt[i] = false;
                    }
                    else
                    {
                        m_bIsLookAt[i] = true;
                    }

                    if (m_bMouseInView[i] == false)
                    {
                        m_bBlendMode[i] = true;
                        m_fBlendElapsedTime[i] = 0;
                    }
                    m_bMouseInView[i] = true;
                }//for end
                break;

            default:
                for (int i = 0; i < m_akMousePos.Length; ++i)
                {
                    m_bIsLookAt[i] = false;
                    m_bBlendMode[i] = false;
                    m_afIdleElapsedTime[i] = m_fStopTime;
                }
                m_qfMouseFaceQueue = new Queue();
                m_qfMouseEyeQueue = new Queue();             
                break;
        }//switch end
    }

    /// <summary>
    /// Adds this frame's time to the channel's time outside the view and reports a leave once it
    /// reaches m_fStopTime. Until then it keeps the leave flag cleared.
    /// </summary>
    private bool CheckMouseLeave(int nMouseID)
    {
        m_fLeaveElapsedTime[nMouseID] += Time.deltaTime;
        if (m_fLeaveElapsedTime[nMouseID] >= m_fStopTime)
        {
            m_bMouseLeave[nMouseID] = true;
            return true;
        }
        else
        {
            m_bMouseLeave[nMouseID] = false;
            return false;
        }
    }
    
    /// <summary>
    /// 確認眼睛有沒有要眨眼
    /// </summary>
    private bool[] CheckBlinkEyelid()
    {
        // A side counts as blinking when its current vertical lid gap is under 20% of the rest gap
        // measured in Awake, or under 0.002. For example, a rest gap of 0.02 gives a threshold of
        // 0.004. LookAtMouse leaves a blinking side's eyelids untouched.
        bool[] bIsBlink = new bool[2];
        //Distancebetweentheeyelids
        float fEyelidDistanceL = Vector3.Distance(m_kEyelidUpLPos, m_kEyelidDownLPos);
        float fEyelidDistanceR = Vector3.Distance(m_kEyelidUpRPos, m_kEyelidDownRPos);

        float fTempUpToDown = Mathf.Abs(m_kEyelidUpL.transform.localPosition.y - m_kEyelidDownL.transform.localPosition.y);
        float fTempUpToDownR = Mathf.Abs(m_kEyelidUpR.transform.localPosition.y - m_kEyelidDownR.transform.localPosition.y);
        if (fTempUpToDown < (fEyelidDistanceL * 0.2f) || fTempUpToDown < 0.002f)//太接近，警告並且恢復大小
        {
            bIsBlink[0] = true;
        }
        if (fTempUpToDownR < (fEyelidDistanceR * 0.2f) || fTempUpToDownR < 0.002f)//太接近，警告並且恢復大小
        {
            bIsBlink[1] = true;
        }
        return bIsBlink;
    }

    /// <summary>
    /// Returns false when a teeth object is missing. Each teeth object is reparented away and back,
    /// then given its saved local position. The eye whites are placed under their eyeball's parent,
    /// and every eye object gets its saved local position back.
    /// </summary>
    private bool CorrectionTrasnform()
    {
        //Teeth Hierachy Correction.        
        if(m_kTeethUp == null || m_kTeethDown == null)
        {
            return false;
        }
        Transform kFaceBoneTransform = m_kHead.transform.parent;
        Transform kTempTransformUp = m_kTeethUp.transform.parent;
        Vector3 kTempTransformUpPos = m_kTeethUp.transform.localPosition;
        Transform kTempTransformDown = m_kTeethDown.transform.parent;
        Vector3 kTempTransformDownPos = m_kTeethDown.transform.localPosition;

        //僥倖地保證了在robot7前面，但牙齒會提早播放動作
        m_kTeethUp.transform.parent = kTempTransformDown;
        m_kTeethUp.transform.parent = kTempTransformUp;
        m_kTeethUp.transform.localPosition = kTempTransformUpPos;
        m_kTeethDown.transform.parent = kTempTransformUp;
        m_kTeethDown.transform.parent = kTempTransformDown;
        m_kTeethDown.transform.localPosition = kTempTransformDownPos;

        //Eyeball Hierarchy and Position Correction.
        Transform kEyeParentR = m_kEyeBallR.transform.parent;
        Vector3 kEyePosR = m_kEyeBallR.transform.localPosition;
        Vector3 kEyeWhitePosR = m_kEyeBallWR.transform.localPosition;
        Transform kEyeParentL = m_kEyeBallL.transform.parent;
        Vector3 kEyePosL = m_kEyeBallL.transform.localPosition;
        Vector3 kEyeWhitePosL = m_kEyeBallWL.transform.localPosition;
       
        m_kEyeBallR.transform.parent = kEyeParentR;
        m_kEyeBallL.transform.parent = kEyeParentL;
        m_kEyeBallWR.transform.parent = kEyeParentR;
        m_kEyeBallWL.transform.parent = kEyeParentL;

        m_kEyeBallR.transform.localPosition = kEyePosR;
        m_kEyeBallWR.transform.localPosition = kEyeWhitePosR;
        m_kEyeBallL.transform.localPosition = kEyePosL;
        m_kEyeBallWL.transform.localPosition = kEyeWhitePosL;
        
        return true;
    }

    //CTRobot7.x.x Compatibility.
    private bool FindTargetBones()
    {
        // Caches every driven bone by fixed paths under CtActor/CtmRoot, so the rig must contain
        // each of these paths. The result reports whether the head, both eyeballs and both whites
        // test as present.
        m_kHead = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head").gameObject;
        m_kEyeBallR = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_R").gameObject;
        m_kEyeBallL = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_L").gameObject;
        m_kEyeBallWR = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_white_R").gameObject;
        m_kEyeBallWL = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_white_L").gameObject;
        m_kCP53 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyebrows-L/CP_53").gameObject;
        m_kCP54 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyebrows-L/CP_54").gameObject;
        m_kCP55 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyebrows-L/CP_55").gameObject;
        m_kCP56 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyebrows-R/CP_56").gameObject;
        m_kCP57 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyebrows-R/CP_57").gameObject;
        m_kCP58 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyebrows-R/CP_58").gameObject;
        m_kEyeBrowL = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyebrows-L").gameObject;
        m_kEyeBrowR = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyebrows-R").gameObject;
        m_kEyelidUpL = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Up").gameObject;
        m_kEyelidUpR = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Up").gameObject;
        m_kEyelidDownL = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Down").gameObject;
        m_kEyelidDownR = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Down").gameObject;
        m_kTeethUp = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Supramaxilla/Teeth_up").gameObject;
        m_kTeethDown = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Jaw_offset/Bone_Jaw01/Teeth_down").gameObject;
        m_kFace = transform.FindChild("CtActor/CtmRoot/Face").gameObject;
        m_kCP82 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Up/CP_82").gameObject;
        m_kCP83 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Down/CP_83").gameObject;
        m_kCP84 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Up/CP_84").gameObject;
        m_kCP85 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Down/CP_85").gameObject;
        m_kCP29 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/CP_29").gameObject;
        m_kCP32 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/CP_32").gameObject;
        m_kCP35 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/CP_35").gameObject;
        m_kCP38 = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/CP_38").gameObject;

        if (!m_kHead || !m_kEyeBallL || !m_kEyeBallR || !m_kEyeBallWL || !m_kEyeBallWR)
        {
            return false;
        }

        return true;
    }

    private bool FindKeyframeControls()
    {
        try
        {
            // The order of this array is the index layout LookAtMouse relies on. Any exception is
            // logged and reported as false.
            m_akKeyframeCtrls = new RLKeyframeControl[15];
            m_akKeyframeCtrls[0] = m_kEyeBrowL.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[1] = m_kEyeBrowR.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[2] = m_kCP54.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[3] = m_kCP55.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[4] = m_kCP57.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[5] = m_kCP58.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[6] = m_kEyelidUpL.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[7] = m_kEyelidUpR.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[8] = m_kEyelidDownL.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[9] = m_kEyelidDownR.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[10] = m_kCP53.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[11] = m_kCP56.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[12] = m_kHead.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[13] = m_kEyeBallL.GetComponent<RLKeyframeControl>();
            m_akKeyframeCtrls[14] = m_kEyeBallR.GetComponent<RLKeyframeControl>();
            return true;
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log(e.ToString());
            return false;
        }
    }

    //older edition
    public bool Gaze(float fDegree, int nRadiusRatio, float fDuration)
    {
        // Starts a scripted gaze. The look eases toward a point at fDegree around the actor for
        // 0.333 s, holds for fDuration seconds, then eases back over 0.333 s before the normal
        // look resumes. nRadiusRatio is a percentage of half the shorter screen side. Returns
        // false only when no camera can be found.
        if (!m_bGazeMode)
        {
            m_fCopyStrength = m_fLookStrength;
        }
        m_fLookStrength = m_fGazeStrength;
        //Rewrite
        if(m_kCamera ==null)
        {
            GameObject kTempObj = UsePlugInCameraFind();
            if(kTempObj == null)
            {
                return false;
            }
            m_kCamera = kTempObj.GetComponent<Camera>();
        }
        if (m_kCamera == null)
        {
            return false;
        }
        float fWidth = 0f;
        float fHeight = 0f;
        float fApothem = 0f;
        float fRadiusTemp = 0f;
        float fRadian = fDegree * Mathf.Deg2Rad;
        Resolution kRes = Screen.currentResolution;
        Transform kCTActorRoot;
        Vector3 kCTActorScreenPos;
        //計算螢幕解析度
        fWidth = kRes.width;
        fHeight = Screen.currentResolution.height;

        if (fHeight >= fWidth)
        {
            fApothem = fWidth;
        }
        else
        {
            fApothem = fHeight;
        }

        // Example: a 1920×1080 resolution with ratio 50 gives 1080 × 0.5 × 0.5 = 270 px.
        fRadiusTemp = fApothem * 0.5f * ((float)nRadiusRatio * 0.01f);

        //更換為取得CTActor位置
        kCTActorRoot = transform.FindChild("CtActor/CtmRoot");
        // Centered on CtActor/CtmRoot when it exists, otherwise on this object.
        kCTActorScreenPos = m_kCamera.WorldToScreenPoint(transform.position);
        /////加上這個以防怪頭怪腳
        if (kCTActorRoot != null)
        {
            kCTActorScreenPos = m_kCamera.WorldToScreenPoint(kCTActorRoot.position);
        }
        Vector2 kScreenPoint = new Vector2(0, fRadiusTemp);

        // Rotates (0, r) clockwise by fDegree around the center: 0° points straight up and 90°
        // gives (cx + r, cy). With r 270 and 180°, the point lies 270 px below the center.
        m_kGazePoint.x = kScreenPoint.x * Mathf.Cos(fRadian) + kScreenPoint.y * Mathf.Sin(fRadian) + kCTActorScreenPos.x;
        m_kGazePoint.y = -kScreenPoint.x * Mathf.Sin(fRadian) + kScreenPoint.y * Mathf.Cos(fRadian) + kCTActorScreenPos.y;
        m_kGazePoint.z = 0f;
        m_fGazeTime = fDuration;

        m_akCurrentPoint = m_akLastMousePos;

        int nCountMax = 8;
        // Trims both queues to at most one point. The head queue is then padded to eight copies of
        // its remaining point, or of the actor's screen position when it was empty, and the eye
        // queue is given one point if empty. These lengths set the head and eye lag for the whole
        // gaze.
        while(m_qfMouseEyeQueue.Count>1)
        {
            m_qfMouseEyeQueue.Dequeue();
        }
        while (m_qfMouseFaceQueue.Count > 1)
        {
            m_qfMouseFaceQueue.Dequeue();
        }
        Vector3 kWorldPosToViewPosition = m_kCamera.WorldToViewportPoint(gameObject.transform.position);
        Vector3 kValue = new Vector3(kWorldPosToViewPosition.x * Screen.width, kWorldPosToViewPosition.y * Screen.height, 0);
        if (m_qfMouseFaceQueue.Count != 0)
        {
            kValue = (Vector3)m_qfMouseFaceQueue.Peek();
        }
        if (m_qfMouseEyeQueue.Count == 0)
        {
            m_qfMouseEyeQueue.Enqueue(kValue);
        }
        for (; m_qfMouseFaceQueue.Count < nCountMax; )
            m_qfMouseFaceQueue.Enqueue(kValue);

        // Forces both channels to look with no blend, so LookAtMouse applies the gaze directly.
        m_bActive = true;
        m_bIsLookAt[0] = true;
        m_bIsLookAt[1] = true;

        m_bBlendMode[0] = false;
        m_bBlendMode[1] = false;
        m_fBlendElapsedTime[0] = 0;
        m_fBlendElapsedTime[1] = 0;

        m_fGazeInTime = 0.333f;
        m_fGazeOutTime = 0.333f;
        m_bGazeMode = true;

        return true;

    }

    #region Slerp
    private Vector3 ShowLookAtDirection(Quaternion kWorldRot)
    {
        Transform[] kRoot = gameObject.transform.GetComponentsInChildren<Transform>();
        GameObject kTempObj = new GameObject();
        kTempObj.transform.position = kRoot[1].position;
        kTempObj.transform.rotation = kWorldRot;
        Vector3 kReturnVec = kTempObj.transform.TransformPoint(Vector3.forward);
        DestroyImmediate(kTempObj);

        return kReturnVec;
    }


    private GameObject m_ksphere;

    // Debug
    private void DebugDrowSeePoint(Quaternion lookrot)
    {// Find the See direction
        
        if (m_ksphere == null)
        {
            m_ksphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);        
        }
        m_ksphere.transform.position = ShowLookAtDirection(lookrot);//Check position for debugging only
        m_ksphere.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
    }

    private Vector3 GetCTActorPosOnScreen()
    {
        Transform[] kRoot = gameObject.transform.GetComponentsInChildren<Transform>();

        Vector3 v3DefaultPos = m_kCamera.ViewportToScreenPoint(new Vector3(0.5f, 0.5f, 0));//change for Screen can chage size in game 
        return m_kCamera.WorldToScreenPoint(kRoot[1].position) + new Vector3(m_kScreenWH.x / 2, m_kScreenWH.y / 2, 0) - v3DefaultPos;
    }
    #endregion
    #region Rotation

    private void LookAtMouse()
    {
        // Temporarily switches the camera to a 1° perspective with near plane 0.01, puts the actor
        // at the origin with rotation (270, 0, 0), and faces the camera back at it from the
        // actor's former depth. The math therefore comes out the same wherever the actor stands.
        // Every camera and actor setting changed here is restored before returning.
        float fOriNearClip = m_kCamera.nearClipPlane;
        bool bOriOrthm = m_kCamera.orthographic;
        float fOriFov = m_kCamera.fieldOfView;
        m_kCamera.orthographic = false;
        m_kCamera.fieldOfView = 1;
        m_kCamera.nearClipPlane = 0.01f;
        Quaternion kCTMotionRot = gameObject.transform.localRotation;
        Vector3 kCTMotionPos = gameObject.transform.localPosition;
        Quaternion kCamRot = m_kCamera.transform.localRotation;
        Vector3 kCamPos = m_kCamera.transform.localPosition;

        Vector3 CTActorCameraPos = m_kCamera.WorldToScreenPoint(gameObject.transform.position);
        // Pixel offset of the actor from the screen center. Subtracting it from both points below
        // makes them relative to the actor instead of the screen.
        float fCTActorDiffX = CTActorCameraPos.x - (Screen.width / 2 + 0.5f);
        float fCTActorDiffY = CTActorCameraPos.y - (Screen.height / 2 + 0.5f);

        Vector3 kTempForward = m_kCamera.transform.InverseTransformPoint(gameObject.transform.position);//read IK pos     
        // Set Character and Camera

        gameObject.transform.rotation = Quaternion.Euler(new Vector3(270, 0.0f, 0));
        Vector3 kCharacterPos = new Vector3(0,0,0); //Bug 4225

        gameObject.transform.position = kCharacterPos;

        m_kCamera.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
        m_kCamera.transform.position = new Vector3(0, 0, kTempForward.z);
        ///////////////////////////////////////////////////
        Vector3 kLookPointCharacter = Vector3.zero;
        Vector3 kLookPointCharacterEye = Vector3.zero;

        float fNear = m_kCamera.nearClipPlane;
        float fWidth = Screen.width / 2;
        float fHeight = Screen.height / 2;

        m_akMousePos[0] -= new Vector2(fCTActorDiffX, fCTActorDiffY);
        m_akMousePos[1] -= new Vector2(fCTActorDiffX, fCTActorDiffY);

        //scale
        //fValue
        float fValue = m_fLookStrength;
        // The head's strength is held within 0.6–1.2, while the eyes use the raw strength.
        if (fValue < 0.6f)
        {
            fValue = 0.6f;
        }
        else if (fValue > 1.2f)
        {
            fValue = 1.2f;
        }

        // Pixels from center are scaled into distant screen coordinates. At strength 0.8, 100 px
        // right gives 100 × 250 × 0.5 × 0.8 = 10000 for the head and 100 × 250 × 0.8 = 20000 for
        // the eyes, so the eyes turn further than the head.
        float fTempXFace = (m_akMousePos[0].x - fWidth) * 250f * 0.5f * fValue;
        float fTempYFace = (m_akMousePos[0].y - fHeight) * 250f * 0.5f * fValue;

        float fTempX = (m_akMousePos[1].x - fWidth) * 250f * m_fLookStrength;
        float fTempY = (m_akMousePos[1].y - fHeight)* 250f * m_fLookStrength;
        // Upward eye targets get extra reach at strengths below 0.5 and at exactly 0.8 or 1.2.
        if (fTempY > 0 && m_fLookStrength < 0.5f)
        {
            fTempY *= 1.5f;
        }
        if (fTempY > 0 && m_fLookStrength == 0.8f)
        {
            fTempY *= 1.2f;
        }
        if (fTempY > 0 && m_fLookStrength == 1.2f)
        {
            fTempY *= 1.2f;
        }
        Vector3 kLookPointCharacter2 = new Vector3(fTempXFace, fTempYFace, fNear);

        Vector3 kThisPos = m_kCamera.transform.position;
        float fOriFov2 = m_kCamera.fieldOfView;
        // Unprojection happens with the camera at z 3.8 and the RLCameraControl.PERSPECTIVE_CT7
        // field of view, at near-plane depth. The camera's position and field of view are put back
        // right after.
        m_kCamera.transform.position = new Vector3(kThisPos.x, kThisPos.y, 3.8f);
        m_kCamera.fieldOfView = RLCameraControl.PERSPECTIVE_CT7;
        kLookPointCharacter = m_kCamera.ScreenToWorldPoint(kLookPointCharacter2);

        Vector3 kLookPointCharacterEye2 = new Vector3(fTempX, fTempY, fNear);

        kLookPointCharacterEye = m_kCamera.ScreenToWorldPoint(kLookPointCharacterEye2);

        m_kCamera.transform.position = kThisPos;
        m_kCamera.fieldOfView = fOriFov2;

        Vector3 kUP = m_kHead.transform.up; // Head bone的向上

        Quaternion[] akBoneRot = new Quaternion[3];
        
        akBoneRot[0] = m_kHead.transform.rotation;
        akBoneRot[1] = m_kEyeBallL.transform.rotation;
        akBoneRot[2] = m_kEyeBallR.transform.rotation;

        // The head aims at its point using the head's up vector; the eyes aim using world up and
        // share one rotation. A channel aims while it looks, while it blends, or while it is
        // outside the view before the leave timer expires. Otherwise it keeps the bone's current
        // rotation.
        if (m_bIsLookAt[0] || m_bBlendMode[0] || ( m_bMouseInView[0] == false && m_bMouseLeave[0] == false) )
        {
            //不做算式處理：會讓算式增加有不必要DEBUG的可能性
            akBoneRot[0] = Quaternion.LookRotation(kLookPointCharacter, kUP);
        }

        if (m_bIsLookAt[1] || m_bBlendMode[1] || (m_bMouseInView[1] == false && m_bMouseLeave[1] == false))
        {            
            akBoneRot[1] = Quaternion.LookRotation(kLookPointCharacterEye);
            akBoneRot[2] = akBoneRot[1];
        }

        #region Match
        // Each channel takes one of three blends. Blending out with animation playing: lerp toward
        // the animated bone rotation. Blending out with animation stopped: lerp toward the
        // keyframe rest rotation. Blending in: lerp from m_akRecordStatus toward the target at a
        // quarter of the time fraction; since the result is stored back each frame, each frame
        // closes part of the remaining gap.
        for (int i = 0; i < m_akMousePos.Length; ++i)
        {
            float fElapsedTimePercent = m_fBlendElapsedTime[i] / m_fBlendTime;

            if (m_bBlendMode[i] == true)
            {
                if (m_bIsLookAt[i] == false && m_kCharacterAnim.isPlaying == true)
                {	                
                    switch (i)
                    {
                        case 0:
                        akBoneRot[i] = Quaternion.Lerp(akBoneRot[i], m_kHead.transform.rotation, fElapsedTimePercent);
         				ValidateHeadRotate(ref akBoneRot[i]);											
                        break;

                        case 1:
                        Quaternion kNewRotL = Quaternion.Lerp(akBoneRot[1], m_kEyeBallL.transform.rotation, fElapsedTimePercent);
                        Quaternion kNewRotR = Quaternion.Lerp(akBoneRot[2], m_kEyeBallR.transform.rotation, fElapsedTimePercent);
                        akBoneRot[1] = ValidateEyeRotate(kNewRotL, 1);
                        m_akRecordStatus[1] = akBoneRot[1];
                        akBoneRot[2] = ValidateEyeRotate(kNewRotR, 2);
                        m_akRecordStatus[2] = akBoneRot[2];
                        break;
                    }
                    m_akRecordStatus[i] = akBoneRot[i];
                }
                else if (m_bIsLookAt[i] == false && m_kCharacterAnim.isPlaying == false)
                {
                    
                    switch (i)
                    {
                        case 0:
                        // The keyframe rest rotation is set on the bone only to read its world
                        // rotation. The eyes get their earlier local rotation back, and the head's
                        // is overwritten by the final assignment below.
                        Quaternion kOld = m_kHead.transform.localRotation;
                        m_kHead.transform.localRotation = m_akKeyframeCtrls[12].LocalR;
                        akBoneRot[i] = Quaternion.Lerp(akBoneRot[i], m_kHead.transform.rotation, fElapsedTimePercent);
                        ValidateHeadRotate(ref akBoneRot[i]);
                        break;

                        case 1:
                        Quaternion kOldL = m_kEyeBallL.transform.localRotation;
                        m_kEyeBallL.transform.localRotation = m_akKeyframeCtrls[13].LocalR;
                        Quaternion kNewRotL = Quaternion.Lerp(akBoneRot[1], m_kEyeBallL.transform.rotation, fElapsedTimePercent);
                        akBoneRot[1] = ValidateEyeRotate(kNewRotL, 1);
                        m_kEyeBallL.transform.localRotation = kOldL;
                        m_akRecordStatus[1] = akBoneRot[1];     
                        Quaternion kOldR = m_kEyeBallR.transform.localRotation;
                        m_kEyeBallR.transform.localRotation = m_akKeyframeCtrls[14].LocalR;
                        Quaternion kNewRotR = Quaternion.Lerp(akBoneRot[2], m_kEyeBallR.transform.rotation, fElapsedTimePercent);
                        akBoneRot[2] = ValidateEyeRotate(kNewRotR, 2);
                        m_kEyeBallR.transform.localRotation = kOldR;
                        m_akRecordStatus[2] = akBoneRot[2];
                        break;
                    }
                    m_akRecordStatus[i] = akBoneRot[i];
                }
                else//in0 falseandnosave
                {                    
                    switch (i)
                    {
                        case 0:
                        akBoneRot[i] = Quaternion.Lerp(m_akRecordStatus[i], akBoneRot[i], fElapsedTimePercent * 0.25f);
         				ValidateHeadRotate(ref akBoneRot[i]);	
                        break;

                        case 1:
                        // The eye target is the eye look rotation composed with the head rotation,
                        // before clamping.
                        Quaternion kNewRotL = Quaternion.Lerp(m_akRecordStatus[1], akBoneRot[1] * akBoneRot[0], fElapsedTimePercent * 0.25f);
                        Quaternion kNewRotR = Quaternion.Lerp(m_akRecordStatus[2], akBoneRot[2] * akBoneRot[0], fElapsedTimePercent * 0.25f);
                        akBoneRot[1] = ValidateEyeRotate(kNewRotL, 1);
                        akBoneRot[2] = ValidateEyeRotate(kNewRotR, 2);
                        m_akRecordStatus[1] = akBoneRot[1];
                        m_akRecordStatus[2] = akBoneRot[2];
                        break;
                    }
                    m_akRecordStatus[i] = akBoneRot[i];
                }
            }
            else if (i == 1 && m_bBlendMode[0] == true)
            {
                // Eyes not blending while the head is. If the head is blending out with animation
                // playing, the eyes move only 10% of the head's fraction toward the animated pose.
                // If the head is blending in, the eyes follow from the record at elapsed ×
                // m_fBlendSpeed × 0.25.
                float fOldBlendElapsedTime = m_fBlendElapsedTime[0] / m_fBlendTime;
                if (m_bIsLookAt[0] == false)
                {
                    if (m_kCharacterAnim.isPlaying == true)
                    {
                        Quaternion kNewRotL = Quaternion.Lerp(akBoneRot[1], m_kEyeBallL.transform.rotation, fOldBlendElapsedTime * 0.1f);
                        Quaternion kNewRotR = Quaternion.Lerp(akBoneRot[2], m_kEyeBallR.transform.rotation, fOldBlendElapsedTime * 0.1f);
                        akBoneRot[1] = ValidateEyeRotate(kNewRotL, 1);
                        akBoneRot[2] = ValidateEyeRotate(kNewRotR, 2);
                    }
                }
                else
                {
                    Quaternion kNewRotL = Quaternion.Lerp(m_akRecordStatus[1], akBoneRot[1] * akBoneRot[0], m_fBlendElapsedTime[0] * m_fBlendSpeed * 0.25f);
                    Quaternion kNewRotR = Quaternion.Lerp(m_akRecordStatus[2], akBoneRot[2] * akBoneRot[0], m_fBlendElapsedTime[0] * m_fBlendSpeed * 0.25f);
                    akBoneRot[1] = ValidateEyeRotate(kNewRotL, 1);
                    akBoneRot[2] = ValidateEyeRotate(kNewRotR, 2);
                }
            }
            //眼球的那邊
            else
            {
                switch (i)
                {
                    case 0:
                    // No blend: the head is clamped, and both eyes get the eye rotation composed
                    // with the head rotation, clamped per eye.
                    ValidateHeadRotate(ref akBoneRot[0]);
                    break;

                    case 1:
                    Quaternion kNewRot = akBoneRot[1] * akBoneRot[0];
                    akBoneRot[1] = ValidateEyeRotate(kNewRot, 1);
                    akBoneRot[2] = ValidateEyeRotate(kNewRot, 2);
                    break;
                }
            }            
        }//for
        #endregion
        m_kHead.transform.rotation = akBoneRot[0];
        m_kEyeBallL.transform.rotation = akBoneRot[1];
        m_kEyeBallR.transform.rotation = akBoneRot[2];
        // Eye whites take the same rotation as their eyeballs.
        m_kEyeBallWL.transform.rotation = akBoneRot[1];
        m_kEyeBallWR.transform.rotation = akBoneRot[2];

        #region Branch-----------------------------------------
        // When the eye channel is neither looking nor blending, brows and eyelids are skipped and
        // only the restore runs.
        if (!m_bIsLookAt[1] && !m_bBlendMode[1])
        {
            //只有 m_bIsLookAt[0] true 就會進來了都還有機會
            CorrectionTrasnform();
            m_kCamera.transform.localRotation = kCamRot;
            m_kCamera.transform.localPosition = kCamPos;
            gameObject.transform.localRotation = kCTMotionRot;
            gameObject.transform.localPosition = kCTMotionPos;
            m_kCamera.nearClipPlane = fOriNearClip;
            m_kCamera.orthographic = bOriOrthm;//正交
            m_kCamera.fieldOfView = fOriFov;
            if (!Application.isPlaying)
            {
                m_kCamera = m_kSceneCam;//SceneCamera
            }
            return;
        }

        bool bPlaying=false;
        // Outside play mode, the editor preview decides whether animation counts as playing.
        if (!Application.isPlaying)
        {           
            bPlaying = m_kEditorPreview.IsAnimationPreview();
        }
        else{
            bPlaying = m_kCharacterAnim.isPlaying;
        }
        // The first still frame after playback captures the eyelid baselines, and any playing
        // frame re-arms that capture.
        if (bPlaying == false)
        {
            KeepEyeLidPos();
        }
        else
        {
            m_bNeedKeepEyeLid = true;
        }
        #region Eyelid
        // Blink state is read from the lids as they stand now, before they are reset to the
        // baseline below.
        bool[] bIsBlink = CheckBlinkEyelid();
        // 先將眼瞼還原成 blink 前的狀態，再針對這一次的角度 blink 一次
        if (bPlaying == false && m_akKeyframeCtrls != null)
        {
            transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Up").gameObject.transform.localPosition = m_kPreLidUpLPos;
            transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Down").gameObject.transform.localPosition = m_kPreLidDownLPos;
            transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Up").gameObject.transform.localPosition = m_kPreLidUpRPos;
            transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Down").gameObject.transform.localPosition = m_kPreLidDownRPos;
        }
        #endregion
        Vector2 kTempMouse = Vector2.zero;

        #region Eyebrow
        // Horizontal brow lift: a positive offset (eye point right of center) raises the left
        // brow, and a negative one raises the right. At strength 0.8 and 1000 px right, 0.000005 ×
        // 0.8 × 1000 = 0.004, under the 0.006 cap. The left brow's target is then rest + 0.004,
        // and it moves half the way there each frame.
        float fEyeBrowConstOffset = m_fBrowSpeed * m_fLookStrength * (m_akMousePos[1].x - fWidth);
        // While the eyes blend out, the point used here eases toward the center over 1.5 s.
        if(m_bBlendMode[1]&&!m_bIsLookAt[1])
        {
            Vector2 kCenterPoint = new Vector2(fWidth, fHeight);
            kTempMouse = Vector2.Lerp(m_akMousePos[1], kCenterPoint, m_fBlendElapsedTime[1] / 1.5f);
            fEyeBrowConstOffset = m_fBrowSpeed * m_fLookStrength * (kTempMouse.x - fWidth);
        }

        fEyeBrowConstOffset = Mathf.Clamp(fEyeBrowConstOffset, -m_fBrowOffsetConst, m_fBrowOffsetConst);
        if (Mathf.Sign(fEyeBrowConstOffset) > 0)
        {
            Vector3 kNewVec3 = m_kEyeBrowL.transform.localPosition;
            kNewVec3.y = m_akKeyframeCtrls[0].LocalT.y;
            if (kNewVec3.y + fEyeBrowConstOffset < m_akKeyframeCtrls[0].LocalT.y + m_fBrowConstraint)
            {
                kNewVec3.y = kNewVec3.y + fEyeBrowConstOffset;
            }
            else
            {
                kNewVec3.y = m_akKeyframeCtrls[0].LocalT.y + m_fBrowConstraint;
            }
            m_kEyeBrowL.transform.localPosition = Vector3.Lerp(m_kEyeBrowL.transform.localPosition, kNewVec3, 0.5f);
        }
        else if (Mathf.Sign(fEyeBrowConstOffset) < 0)
        {
            Vector3 kNewVec3 = m_kEyeBrowR.transform.localPosition;
            kNewVec3.y = m_akKeyframeCtrls[1].LocalT.y;
            if (kNewVec3.y - fEyeBrowConstOffset < m_akKeyframeCtrls[1].LocalT.y + m_fBrowConstraint)
            {
                kNewVec3.y = kNewVec3.y - fEyeBrowConstOffset;
            }
            else
            {
                kNewVec3.y = m_akKeyframeCtrls[1].LocalT.y + m_fBrowConstraint;
            }
            m_kEyeBrowR.transform.localPosition = Vector3.Lerp(m_kEyeBrowR.transform.localPosition, kNewVec3, 0.5f);

        }

        // The vertical offset moves the CP brow points from their keyframe rest heights. Moving
        // up, CP54 and CP57 take the full offset and CP53, CP55, CP56 and CP58 take half. Moving
        // down, the factors are 0.7 and 0.5. At strength 0.8, 500 px up gives 0.004, so CP54 rises
        // 0.004 and CP53 rises 0.002.
        float fEyeBrowOffset = 0;
        if (m_bBlendMode[1]&&!m_bIsLookAt[1])
        {
            fEyeBrowOffset = m_fEyeBrowSpeed * m_fLookStrength * (kTempMouse.y- fHeight);
        }
        else
            fEyeBrowOffset = m_fEyeBrowSpeed * m_fLookStrength * (m_akMousePos[1].y - fHeight);
        fEyeBrowOffset = Mathf.Clamp(fEyeBrowOffset, -m_fEyeBrowOffsetConst, m_fEyeBrowOffsetConst);

        Vector3 kTempVec3 = m_kCP54.transform.localPosition;
        Vector3 kTempVec3_2 = m_kCP55.transform.localPosition;
        Vector3 kTempVec3_3 = m_kCP57.transform.localPosition;
        Vector3 kTempVec3_4 = m_kCP58.transform.localPosition;

        Vector3 kTempVec3_5 = m_kCP53.transform.localPosition;
        Vector3 kTempVec3_6 = m_kCP56.transform.localPosition;
        if (Mathf.Sign(fEyeBrowOffset) > 0)
        {
            kTempVec3_5.y = m_akKeyframeCtrls[10].LocalT.y + fEyeBrowOffset * 0.5f;
            kTempVec3_6.y = m_akKeyframeCtrls[11].LocalT.y + fEyeBrowOffset * 0.5f;
            kTempVec3.y = m_akKeyframeCtrls[2].LocalT.y + fEyeBrowOffset;
            kTempVec3_2.y = m_akKeyframeCtrls[3].LocalT.y + fEyeBrowOffset * 0.5f;
            kTempVec3_3.y = m_akKeyframeCtrls[4].LocalT.y + fEyeBrowOffset;
            kTempVec3_4.y = m_akKeyframeCtrls[5].LocalT.y + fEyeBrowOffset * 0.5f;
            m_kCP53.transform.localPosition = kTempVec3_5;
            m_kCP56.transform.localPosition = kTempVec3_6;
            m_kCP54.transform.localPosition = kTempVec3;
            m_kCP55.transform.localPosition = kTempVec3_2;
            m_kCP57.transform.localPosition = kTempVec3_3;
            m_kCP58.transform.localPosition = kTempVec3_4;
            //貼合
            Vector3 kEyelidPosL = m_kEyelidDownL.transform.localPosition;
            Vector3 kEyelidPosR = m_kEyelidDownR.transform.localPosition;
            kEyelidPosL.y += fEyeBrowOffset * 0.25f;
            kEyelidPosR.y += fEyeBrowOffset * 0.25f;
            float fOriEyelidPosY = m_akKeyframeCtrls[8].LocalT.y + m_fEyeBrowOffsetConst * 0.25f;
            float fOriEyelidPosYR = m_akKeyframeCtrls[9].LocalT.y + m_fEyeBrowOffsetConst * 0.25f;
            if (bIsBlink[0] == false)
            {
                if (kEyelidPosL.y < fOriEyelidPosY)
                {
                    m_kEyelidDownL.transform.localPosition = kEyelidPosL;
                }
                else
                {
                    kEyelidPosL.y = fOriEyelidPosY;
                    m_kEyelidDownL.transform.localPosition = kEyelidPosL;
                }
            }

            if(bIsBlink[1] == false)
            {
                if (kEyelidPosR.y < fOriEyelidPosYR)
                {
                    m_kEyelidDownR.transform.localPosition = kEyelidPosR;
                }
                else
                {
                    kEyelidPosR.y = fOriEyelidPosYR;
                    m_kEyelidDownR.transform.localPosition = kEyelidPosR;
                }
            }

        }
        else if (Mathf.Sign(fEyeBrowOffset) < 0)
        {
            kTempVec3_5.y = m_akKeyframeCtrls[10].LocalT.y + fEyeBrowOffset * 0.5f;
            kTempVec3_6.y = m_akKeyframeCtrls[11].LocalT.y + fEyeBrowOffset * 0.5f;
            kTempVec3.y = m_akKeyframeCtrls[2].LocalT.y + fEyeBrowOffset * 0.7f;
            kTempVec3_2.y = m_akKeyframeCtrls[3].LocalT.y + fEyeBrowOffset * 0.5f;
            kTempVec3_3.y = m_akKeyframeCtrls[4].LocalT.y + fEyeBrowOffset * 0.7f;
            kTempVec3_4.y = m_akKeyframeCtrls[5].LocalT.y + fEyeBrowOffset * 0.5f;
            m_kCP53.transform.localPosition = kTempVec3_5;
            m_kCP56.transform.localPosition = kTempVec3_6;
            m_kCP54.transform.localPosition = kTempVec3;
            m_kCP55.transform.localPosition = kTempVec3_2;
            m_kCP57.transform.localPosition = kTempVec3_3;
            m_kCP58.transform.localPosition = kTempVec3_4;
            //貼合
            Vector3 kEyelidPosL = m_kEyelidUpL.transform.localPosition;
            Vector3 kEyelidPosR = m_kEyelidUpR.transform.localPosition;
            kEyelidPosL.y += fEyeBrowOffset;
            kEyelidPosR.y += fEyeBrowOffset;
            float fOriEyelidPosY = m_akKeyframeCtrls[6].LocalT.y - m_fEyeBrowOffsetConst * 0.4f;
            float fOriEyelidPosR = m_akKeyframeCtrls[7].LocalT.y - m_fEyeBrowOffsetConst * 0.4f;
            if(bIsBlink[0] == false && kEyelidPosL.y > fOriEyelidPosY)
            {
                m_kEyelidUpL.transform.localPosition = kEyelidPosL;
            }
            else if (bIsBlink[0] == false && kEyelidPosL.y < fOriEyelidPosY && m_kEyelidUpL.transform.localPosition.y >= fOriEyelidPosY)
            {
                kEyelidPosL.y = fOriEyelidPosY;
                m_kEyelidUpL.transform.localPosition = kEyelidPosL;
            }

            if(bIsBlink[1] == false && kEyelidPosR.y > fOriEyelidPosR)
            {
                m_kEyelidUpR.transform.localPosition = kEyelidPosR;
            }
            else if (bIsBlink[1] == false && kEyelidPosR.y < fOriEyelidPosR && m_kEyelidUpR.transform.localPosition.y >= fOriEyelidPosR)
            {
                kEyelidPosR.y = fOriEyelidPosR;
                m_kEyelidUpR.transform.localPosition = kEyelidPosR;
            }
        }
        #endregion
        #endregion
        #region Re
        //Teeth Hierachy Correction.
        CorrectionTrasnform();
        //還原
        m_kCamera.transform.localRotation = kCamRot;
        m_kCamera.transform.localPosition = kCamPos;
        gameObject.transform.localRotation = kCTMotionRot;
        gameObject.transform.localPosition = kCTMotionPos;
        m_kCamera.nearClipPlane = fOriNearClip;
        m_kCamera.orthographic = bOriOrthm;//正交
        m_kCamera.fieldOfView = fOriFov;
        // In the editor, the working camera is replaced by the scene camera once the settings are
        // written back, so later frames use the scene camera.
        if (!Application.isPlaying)
        {
            m_kCamera = m_kSceneCam;//SceneCamera
        }
        #endregion
    }

    //Convert each vector from global back to local.
    private Vector3 DoWorldToLocal(Vector3 kWorldPos)
    {
        Transform[] kRoot = gameObject.transform.GetComponentsInChildren<Transform>();
        Vector3 kReturnVec = kRoot[1].InverseTransformPoint(kWorldPos);
        float fTemp = kReturnVec.y;
        kReturnVec.y = kReturnVec.z;
        kReturnVec.z = -fTemp;
        return kReturnVec;
    }

    /// <summary>
    /// Clamps head pitch and yaw to m_HeadConst with CloseClamp and replaces roll with the parent's
    /// world roll, so the look adds no roll of its own.
    /// </summary>
    private void ValidateHeadRotate(ref Quaternion kRot)
    {
        Vector3 kNewRot = kRot.eulerAngles;
        kNewRot.x = CloseClamp(kNewRot.x, m_HeadConst.X.x, m_HeadConst.X.y);
        kNewRot.y = CloseClamp(kNewRot.y, m_HeadConst.Y.x, m_HeadConst.Y.y);
        kNewRot.z = m_kHead.transform.parent.rotation.eulerAngles.z;
        kRot = Quaternion.Euler(kNewRot);       
    }

    /// <summary>
    /// Clamps eye pitch and yaw to the left limits when nLorR is 1 and to the right limits
    /// otherwise; roll is kept.
    /// </summary>
    private Quaternion ValidateEyeRotate(Quaternion kRot, int nLorR)
    {
        Vector3 kNewRot = kRot.eulerAngles;
        ConstraintValue kConstraint;
        if (nLorR == 1)
            kConstraint = m_EyeLConst;
        else
            kConstraint = m_EyeRConst;
        kNewRot.x = CloseClamp(kNewRot.x, kConstraint.X.x, kConstraint.X.y);
        kNewRot.y = CloseClamp(kNewRot.y, kConstraint.Y.x, kConstraint.Y.y);

        return Quaternion.Euler(kNewRot);
    }
    
   
    #endregion

    #region <功能性API>    
        #region Hot Key

        //做熱鍵觀察，三種模式的切換：Ctrl+F1 為 mode1，Ctrl+F2 為 mode2（看著你滑鼠走），Ctrl+F3 關閉
        private void OnHotKey()
        {
        // Hot keys need the left Control key. The early return skips the checks on frames with no
        // new key press.
        if (Input.anyKeyDown == false) { return; }
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F1))
        {
            m_nMode = (int)LookAtMode.GameView;
            return;
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F2))
        {
            m_nMode = (int)LookAtMode.FullScreen;
            return;
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F3))
        {
            m_nMode = (int)LookAtMode.Off;
        }
        }

        //拉長恢復位置
    private void RecoverBonesRotation()
    {
        m_kHead.transform.rotation = m_akRecordStatus[0];
        m_kEyeBallL.transform.rotation = m_akRecordStatus[1];
        m_kEyeBallR.transform.rotation = m_akRecordStatus[2];
        m_kEyeBallWL.transform.rotation = m_akRecordStatus[3];
        m_kEyeBallWR.transform.rotation = m_akRecordStatus[4];
    }
    //紀錄當下的凝視角度
    private void SaveBonesRotation()
    {
        // Records head, eyeball and white rotations with the actor in the (270, 0, 0) pose that
        // LookAtMouse computes in, so they can serve as the start of a blend in. The actor's
        // rotation is put back right after.
        Quaternion kTempRotation = transform.rotation;
		transform.rotation = Quaternion.Euler(new Vector3(270, 0.0f, 0));//即ik機制的額外一層EuelerAngles
        //Record the Head Bones
        m_akRecordStatus[0] = m_kHead.transform.rotation;
        m_akRecordStatus[1] = m_kEyeBallL.transform.rotation;
        m_akRecordStatus[2] = m_kEyeBallR.transform.rotation;        
        m_akRecordStatus[3] = m_kEyeBallWL.transform.rotation;
        m_akRecordStatus[4] = m_kEyeBallWR.transform.rotation;
        transform.rotation = kTempRotation;
    }

    /// <summary>
    /// 保存眼瞼目前的位置作為修正基準
    /// </summary>
    private void KeepEyeLidPos()
    {        
        // Captures once each time it is armed; LookAtMouse re-arms it on every frame with
        // animation playing.
        if(m_bNeedKeepEyeLid)
        {
            m_kPreLidUpLPos = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Up").gameObject.transform.localPosition;
            m_kPreLidDownLPos = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Bone_Eyelid-L-Down").gameObject.transform.localPosition;
            m_kPreLidUpRPos = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Up").gameObject.transform.localPosition;
            m_kPreLidDownRPos = transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Bone_Eyelid-R-Down").gameObject.transform.localPosition;
            m_bNeedKeepEyeLid = false;
        }
    }
    
    //餵mouse參數進來
    public void TriggerMouseIdle()//用在只有一幀的時候
    {
        // Forces both channels into idle and starts blending back; it does nothing when both are
        // already idle and not looking. Empty queues get the current point, so they are not empty
        // afterwards. If the delayed point moves on a later frame, CheckMouseIdle resets the timer
        // and, seeing the idle flag, blends back in.
        if (m_bMouseIsIdle[0] == true && m_bMouseIsIdle[1] == true && m_bIsLookAt[0] == false && m_bIsLookAt[1] == false)//防禦機制
        {
            return;
        }
        m_bMouseIsIdle[0] = true;
        m_bMouseIsIdle[1] = true;

        m_bBlendMode[0] = true;
        m_bBlendMode[1] = true;
        m_fBlendElapsedTime[0] = 0;
        m_fBlendElapsedTime[1] = 0;
        m_afIdleElapsedTime[0] = m_fStopTime;
        m_afIdleElapsedTime[1] = m_fStopTime;

        Vector3 kScreenPos = UsePlugInMousePos();
        if (m_qfMouseFaceQueue.Count == 0)
        {
            m_qfMouseFaceQueue.Enqueue(kScreenPos);
            m_akLastMousePos[0] = kScreenPos;
        }
        else
        {
            Vector3 kTempQueueRecordFace = (Vector3)m_qfMouseFaceQueue.Peek();
            Vector3 kTempRecordPosFace = (Vector3)m_akLastMousePos[0];
        }

        if (m_qfMouseEyeQueue.Count == 0)
        {
            m_qfMouseEyeQueue.Enqueue(kScreenPos);
            m_akLastMousePos[1] = kScreenPos;

        }
        else
        {
            Vector3 kTempQueueRecordEye = (Vector3)m_qfMouseEyeQueue.Peek();
            Vector3 kTempRecordPosEye = (Vector3)m_akLastMousePos[1];
        }
    }
    #endregion
    #region getset
    public LookAtStateChangedDelegate LookAtDelegate
    {
        get { return m_kLookAtDelegate; }
        set
        {
            m_kLookAtDelegate = value;
        }
    }

    public GazeStateChangedDelegate GazeDelegate
    {
        get { return m_kGazeDelegate; }
        set
        {
            m_kGazeDelegate = value;
        }
    }
    #region Validate Rotation

    /// <summary>
    /// Clamps within wrap-around ranges such as 355..10 by checking the nearer bound. For (355,
    /// 10): 30 is nearer 10 and above it, so it becomes 10; 200 is nearer 355 and below it, so it
    /// becomes 355; 5 and 358 are kept. Distances are plain rather than circular, so 182 goes to
    /// 10, the numerically closer bound.
    /// </summary>
    private float CloseClamp(float fValue, float fMin, float fMax)
    {
        float fMaxValue = Mathf.Abs(fValue - fMax);
        float fMinValue = Mathf.Abs(fValue - fMin);
        if (fMaxValue < fMinValue)
        {
            if (fValue > fMax)
            {
                return fMax;
            }
        }
        else if (fValue < fMin)
        {
            return fMin;
        }
        return fValue;
    }

    #endregion
    /// <summary>
    /// Lapse 0.0f - 2.0f, default 0.8f
    /// </summary>
    public void SetLookStrength(float fStrength)
    {
        // Look strength is limited to 0..2, and LookAtMouse further limits the head's share to
        // 0.6..1.2.
        if (fStrength < 0f) { fStrength = 0f; } else if (fStrength > 2f) { fStrength = 2f; }
        m_fLookStrength = fStrength;
    }
    public float GetLookStrength()
    {
        return m_fLookStrength;
    }

    /// <summary>
    /// Stores any integer; values other than the three handled modes fall into the reset branch of
    /// CheckCurrentStatus.
    /// </summary>
    public void SetLookAtMode(int nMode)
    {
        m_nMode = nMode;
    }
    public Vector3 SetEditorMousePos
    {
        set { m_kEditorMousePos = value; }
        get { return m_kEditorMousePos; }
    }

    /// <summary>
    /// Remaining hold seconds of the current gaze; it does not count down during the ease phases.
    /// </summary>
    public float GetGazeTime { get { return m_fGazeTime;}}

    public float GazeDuration { get { return m_fGazeDuration; } set { m_fGazeDuration = value; } }

    /// <summary>
    /// Switches to tracking and reruns Awake and Start, which resets the queues, channel state and
    /// eye limits and looks the camera up again.
    /// </summary>
    public void SetLookAtTarget(GameObject kTarget)
    {
        m_nMode = (int)LookAtMode.TargetTracking;
        m_kLookTarget = kTarget;
        Awake();
        Start();
    }
    /// <summary>
    /// The delay is limited to 0..1 s. UpdateMousePosition notices the change and restarts the
    /// queues, but only once any gaze has ended.
    /// </summary>
    public void SetLookDelayTime(float DelayTime)
    {
        if(DelayTime > 1f)
        {
            DelayTime = 1f;
        }
        if (DelayTime < 0f)
        {
            DelayTime = 0f;
        }
        m_fLookDelayTime = DelayTime;
    }
    /// <summary>
    /// Eye channel look flag, as copied at the start of Update.
    /// </summary>
    public bool IsLookAting { get { return m_bEyeLookAt; } }
    public bool IsGazing { get { return m_bGazeMode; } }

    /// <summary>
    /// Consulted only outside play mode, where its IsAnimationPreview result replaces the
    /// Animation.isPlaying check.
    /// </summary>
    private EditorPreviewInitialInfo m_kEditorPreview= new EditorPreviewInitialInfo();

    //EditorForCTActor
    public void SetEditorPreviewMode(EditorPreviewInitialInfo kEditorPreviewDataInfo)
    {
        m_kEditorPreview = kEditorPreviewDataInfo;   
    }

    /// <summary>
    /// Starts true so that the first still frame captures the eyelid baselines.
    /// </summary>
    private bool m_bNeedKeepEyeLid = true;
    #endregion
#endregion
}
}
