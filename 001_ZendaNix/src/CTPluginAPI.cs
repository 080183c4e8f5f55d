/*
 * Drives a character rig's playback and presentation from one MonoBehaviour. Public calls such as
 * Play, Pause, Stop, ShowActor, ActorTransform and ActorGaze each start a coroutine that waits the
 * given delay and then runs a private worker, so their effects land on a later frame rather than
 * at call time. Playback state lives in shared fields: current and paused motion names, pause
 * time, the play queue and a two-slot progress array, which PrivatePlay, PrivatePause and
 * PrivateStop read and rewrite in turn. Each Update derives m_bCTIsPlaying from the legacy
 * Animation component, and ListenPlayState turns its changes into Start, Playing, Pause, Stop and
 * Eof callbacks; an Eof moves PlayQueue's list forward through AutoPlay. Awake must run first,
 * because it caches the Animation component and borrows the stencil mask IDs that OnDestroy hands
 * back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GazeState = CTLookAtControl.GazeState;
using LookatState = CTLookAtControl.LookatState;
using TranState = CTKeyframeControl.TranState;
using ShowState = CTMaterialControl.ShowState;
//-------------------------------------------------------------------------------------------------

public class CTPluginAPI:MonoBehaviour
{	
	/// <summary>
	/// Set true by PrivatePlay when it starts a clip, and false by UpdateProjectTime once that clip
	/// stops or by PrivateStop; PrivatePlay also reads it to decide whether to stop a clip before
	/// restarting it.
	/// </summary>
	private bool m_bisPlaying;
	/// <summary>
	/// Idle clip name read by SetWrapMode, UpdateProjectTime, PrivatePlay and PrivateStop; when it
	/// is empty those steps skip idle crossfades, and PrivateStop stops the motion outright instead
	/// of returning to idle.
	/// </summary>
	private string		m_sIdleName;
	/// <summary>
	/// Clip time captured by PrivatePause; a nonzero value makes the next PrivatePlay of the same
	/// clip resume from here. Zero doubles as "not paused", so a pause at exactly time 0 simply
	/// restarts the clip.
	/// </summary>
	private float		m_fPauseTime;
	/// <summary>
	/// Two-slot progress pair kept by UpdateProjectTime and PrivateStop: [0] is clip time times two
	/// and [1] is clip length times two. It stays null until first allocated, and PrivateStop
	/// treats null or a zero first slot as nothing left to stop.
	/// </summary>
	private float[] 	m_afProjectTime;
	/// <summary>
	/// Single field holding every play-state subscriber, including the queue callback PlayQueue
	/// adds; ListenPlayState, PrivatePlay and PrivateStop invoke it only when it is non-null.
	/// </summary>
	private PlayStateChangedDelegate		m_kPlayDelegate;
	private TranStateChangedDelegate		m_kTranDelegate;
	private ShowStateChangedDelegate		m_kShowDelegate;
	private GazeStateChangedDelegate		m_kGazeDelegate;
	private LookAtStateChangedDelegate 	m_kLookDelegate;
	private FadingAlphaListenerDelegate   m_kFaceAlphaListener;
	/// <summary>
	/// Clip that PrivatePlay last started from the beginning; PrivateStop clears it. Update and
	/// ListenPlayState base all play-state detection on it, so while it is null ListenPlayState
	/// sends no callbacks.
	/// </summary>
	private string		m_kPlayingMotion;
	/// <summary>
	/// Set by PrivatePause and cleared by each PrivatePlay and PrivateStop; PrivateStop prefers it
	/// over m_kPlayingMotion when choosing the clip to stop, and Play(delay) resumes it.
	/// </summary>
	private string		m_kPauseMotion;

	/// <summary>
	/// Recomputed every Update. It is true only while the tracked clip plays with nonzero speed, so
	/// a paused clip at speed 0 reads as not playing; isPlaying exposes it.
	/// </summary>
	private bool		m_bCTIsPlaying;
	/// <summary>
	/// Keyframe controls registered through AddKeyFrameControl and serialized with the object;
	/// BackToOriPos and SetDefaultPos treat entries by index, so registration order decides which
	/// ones they skip.
	/// </summary>
	[SerializeField()]
	[HideInInspector()]
	private List<ZendaNix.RLKeyframeControl> m_kRLkeys;
	private List<ZendaNix.RLKeyframeControl> m_kRLkeysForPlayMode;

	/// <summary>
	/// Wrap mode that SetWrapMode applies to a clip; Loop also loops the audio, and any other value
	/// queues the idle clip behind the motion.
	/// </summary>
	public WrapMode m_WrapMode = WrapMode.Once;
	/// <summary>
	/// Shared materials of child renderers whose names contain Face, Eyeball, Teeth or Throat,
	/// gathered once in Awake.
	/// </summary>
	private List<Material>			m_kActorAllMaterials = new List<Material>();

	/// <summary>
	/// Turns changes of m_bCTIsPlaying into callbacks by comparing it with m_bStartListen, the
	/// value seen on the previous call. A rise sends Start; while the flag stays true, each frame
	/// samples the clip time into m_fTime and sends Playing; a fall is classed as Eof, Pause or
	/// Stop. m_bEof is cleared here, so it stays true only from an Eof until the next Update.
	/// </summary>
	void ListenPlayState()
	{
		m_bEof = false;
		// XOR is true only on a change: false last frame and true now gives Start, while true on
		// both frames falls to the Playing branch.
		if(m_bStartListen ^ m_bCTIsPlaying)
		{
			m_bStartListen = m_bCTIsPlaying;
			if(m_kPlayDelegate != null && m_kPlayingMotion != null)
			{
				if(m_bStartListen)
				{
					m_kPlayDelegate(PlayState.Start,m_kPlayingMotion,m_kAnimation[m_kPlayingMotion].time);
				}else{
					// A fall counts as the end when the last sampled time is within 0.1 s of the
					// clip length. A 3 s clip last sampled at 2.95 s gives 0.05 and reports Eof,
					// while one stopped at 1.2 s does not. m_fTime is sampled only while a play
					// delegate exists.
					if(Mathf.Abs(m_fTime - m_kAnimation[m_kPlayingMotion].length) < 0.1f)
					{
						// Eof is raised first so PlayQueue's callback runs AutoPlay before the
						// checks below. With entries left, it schedules the next clip and leaves
						// m_iCount above zero, so nothing is stopped. After the last entry,
						// AutoPlay nulls the list and this code stops the actor.
						m_kPlayDelegate(PlayState.Eof,m_kPlayingMotion,m_kAnimation[m_kPlayingMotion].time);
						m_bEof = true;
						if(m_kAnimationlist != null && m_kAnimationlist.Length != 0)
						{
							if(m_iCount==0)
							{
								PrivateStop();
							}
						}else{
							PrivateStop();
						}
		                m_fTime = 0;
					}else{
						// A fall at speed 0 comes from PrivatePause, which zeroes the speed but
						// leaves the clip in the playing state; any other early fall is reported
						// as Stop and clears the sampled time.
						if(m_kAnimation[m_kPlayingMotion].speed == 0)
						{
							m_kPlayDelegate(PlayState.Pause,m_kPlayingMotion,m_kAnimation[m_kPlayingMotion].time);
						}else
						{
							m_kPlayDelegate(PlayState.Stop,m_kPlayingMotion,m_kAnimation[m_kPlayingMotion].time);
			                m_fTime = 0;
						}
					}
				}
			}
		}else
		{
			if(m_bCTIsPlaying)
			{
				if(m_kPlayDelegate != null && m_kPlayingMotion != null)
				{
					m_fTime = m_kAnimation[m_kPlayingMotion].time;
					m_kPlayDelegate(PlayState.Playing,m_kPlayingMotion,m_kAnimation[m_kPlayingMotion].time);
				}
			}
		}
	}

	//--------------------------------------------------------
	void Awake()
	{
		// Each mask's _MaskID is borrowed and recorded in the order left eye, right eye, mouth, so
		// OnDestroy can return all three; a missing mask records -1.
		int iRefMaskID_L = this.BorrowRefMaskID("CtActor/CtmRoot/Eye_Mask_L");
		int iRefMaskID_R = this.BorrowRefMaskID("CtActor/CtmRoot/Eye_Mask_R");
		int iRefMaskID_M = this.BorrowRefMaskID("CtActor/CtmRoot/Mouth_Mask");
		m_aIDRecord = new int[3];
		m_aIDRecord[0] = iRefMaskID_L;
		m_aIDRecord[1] = iRefMaskID_R;
		m_aIDRecord[2] = iRefMaskID_M;

		IdentifyCTObjectMono.SetStencilRefID(iRefMaskID_L, iRefMaskID_R, iRefMaskID_M, this.gameObject);


		//--------------------------------------------------------
		Renderer[] kRdrs = GetComponentsInChildren<Renderer>();
		// Only renderers whose names contain one of these four words are collected; all others are
		// skipped.
		for ( int i=0 ; i < kRdrs.Length ; ++i )
		{
			if(kRdrs[i].name.Contains("Face") == false &&
			   kRdrs[i].name.Contains("Eyeball") == false &&
			   kRdrs[i].name.Contains("Teeth") == false &&
			   kRdrs[i].name.Contains("Throat") == false )
			   continue;
			
			m_kActorAllMaterials.Add(kRdrs[i].sharedMaterial);
		}

		// The look-at, keyframe and face mesh-effect components report state changes through these
		// handlers, which relay them to the public delegates; if a component is absent, its events
		// are simply not relayed.
		ZendaNix.CTMouseLookAt kFacial = this.GetComponent<ZendaNix.CTMouseLookAt>();
		if(kFacial != null)
		{
			kFacial.LookAtDelegate += new LookAtStateChangedDelegate(APILookAtDelegate);
			kFacial.GazeDelegate += new GazeStateChangedDelegate(APIgazeDelegate);
		}
		    
		
		ZendaNix.RLKeyframeControl kKeyTool = this.GetComponent<ZendaNix.RLKeyframeControl>();
		if(kKeyTool != null)
		{
			kKeyTool.TranDelegate += new TranStateChangedDelegate(APItranDelegate);
		}
		
		// The child CtActor/CtmRoot/Face must exist, because its gameObject is read before the
		// component null check.
		ZendaNix.RLMeshEffectControl kFaceEffect = this.transform.FindChild("CtActor/CtmRoot/Face").gameObject.GetComponent<ZendaNix.RLMeshEffectControl>();
		if(kFaceEffect != null)
		{
			kFaceEffect.showDelegate += new ShowStateChangedDelegate(APIshowDelegate);
		}

		// Direct children named Background are destroyed, then unused assets are unloaded so their
		// resources can be released.
		for(int i = 0; i < this.transform.childCount; i++)
		{
			GameObject kObj = this.transform.GetChild(i).gameObject;
			if(kObj.name == "Background")
			{
				Destroy(kObj);
				Resources.UnloadUnusedAssets();
			}
		}

		// Cached last; Update and the playback methods use this reference, so they depend on Awake
		// having run.
		m_kAnimation = GetComponent<Animation>();
	}

	//--------------------------------------------------------
	void Start()
	{		
	}
	//--------------------------------------------------------
	void Update()
	{
		// The blink-morph and connect arrays are passed by reference every frame, so the helper
		// can assign them and keep them across frames.
		IdentifyCTObjectMono.BlinkMorphANDConnectExecuter(ref m_aBCs, ref m_aCCs, this.gameObject);
		
		// With a tracked clip, the flag follows that clip alone. With none, the flag is only
		// cleared, and only when nothing at all is playing; otherwise it keeps its last value.
		if(m_kPlayingMotion != null)
		{
			if(m_kAnimation.IsPlaying(m_kPlayingMotion))
			{
				if(m_kAnimation[m_kPlayingMotion].speed == 0)
				{
					m_bCTIsPlaying = false;
				}else
				{
					m_bCTIsPlaying = true;
				}
			}else
			{
				m_bCTIsPlaying = false;
			}
		}else
		{
			if(m_kAnimation.isPlaying==false)
			{
				m_bCTIsPlaying = false;
			}
		}
		ListenPlayState();	
	}

	//--------------------------------------------------------
    void OnApplicationQuit()
    {
		// On quit the actor is snapped, with zero duration, to full opacity if
		// CTActorProperty.m_bShowActor is set and to zero otherwise, using the smart-fade show
		// path in both cases.
		CTActorProperty kActorProperty = this.gameObject.GetComponent<CTActorProperty>();
		if(kActorProperty)
		{
			float fOpacity = kActorProperty.m_bShowActor?1:0;
			PrivateShowActor(0f,fOpacity,true,true);
		}
    }

	void OnDestroy()
	{
		// Null when Awake never ran; then no IDs were borrowed and none are returned.
		if(m_aIDRecord == null)
		{
			return;
		}

		// All three recorded IDs are handed back, including -1 entries; a refused return is only
		// logged.
		for ( int i = 0 ; i < 3 ; ++i )
		{
			if(IdentifyCTObjectMono.TurnBackMaskID(m_aIDRecord[i])== false)
			{
				Debug.Log("TurnBackMaskID Fail");
			}
		}
	}


	
	//--------------------------------------------------------
	void APIgazeDelegate(GazeState state)
	{
		// Gaze events from CTMouseLookAt are dropped while nobody is subscribed; the look-at,
		// keyframe and show relays below work the same way.
		if(m_kGazeDelegate == null)
		{
			return;
		}
		
		m_kGazeDelegate(state);		
	}

	/// <summary>
	/// Setting replaces the whole delegate; use += and -= to keep other subscribers.
	/// </summary>
	public GazeStateChangedDelegate gazeStateChanged {
		get {
			return m_kGazeDelegate;
		}
		set {
			m_kGazeDelegate = 
				value;
		}
	}

	void APILookAtDelegate(LookatState state,GameObject target)
	{
		if(m_kLookDelegate == null)
		{
			return;
		}
		m_kLookDelegate(state, target);
	}

	public LookAtStateChangedDelegate lookatStateChanged {
		get {
			return m_kLookDelegate;
		}
		set {
			m_kLookDelegate = value;
		}
	}	
	
	/// <summary>
	/// Assigning with = replaces every subscriber, including the PlayCallBackFunction that
	/// PlayQueue adds, and then the queue no longer advances on Eof; += and -= keep it.
	/// </summary>
	public PlayStateChangedDelegate playStateChanged {
		get {
			return m_kPlayDelegate;
		}
		set {
			m_kPlayDelegate = value;
		}
	}
	
	void APItranDelegate(TranState state)
	{
		if(m_kTranDelegate == null)
		{
			return;
		}
		m_kTranDelegate(state);
	}

	public TranStateChangedDelegate transformStateChanged {
		get {
			return m_kTranDelegate;
		}
		set {
			m_kTranDelegate = value;
		}
	}	
	
	void APIshowDelegate(ShowState state)
	{
		if(m_kShowDelegate == null)
		{
			return;
		}
		
		m_kShowDelegate(state);
	}

	public ShowStateChangedDelegate showStateChanged {
		get {
			return m_kShowDelegate;
		}
		set {
			m_kShowDelegate = value;
		}
	}

	/// <summary>
	/// The masks stay enabled only above alpha 0.02: an alpha of 0.01 hides the eye and mouth
	/// masks, while 0.5 shows them.
	/// </summary>
	void APIMaskActContol(GameObject kActor,float fAlpha)
	{
		EnableMasks(this.transform, (fAlpha > 0.02f));
	}

	//--------------------------------------------------------
	private System.Collections.IEnumerator MPivatePlayQueue(float waitTime)
	{	
		// Each of these coroutines waits with WaitForSeconds and then runs one worker, so even a
		// delay of 0 defers the work past the current call. Overlapping calls are not cancelled,
		// and each runs after its own delay.
		yield return new WaitForSeconds(waitTime);
		// Resumes m_kPauseMotion without looping; if nothing is paused the name is null, and
		// PrivatePlay then plays the component's default clip.
		PrivatePlay(m_kPauseMotion,false);
		StopCoroutine("MPivatePlay");
	}

	//--------------------------------------------------------
	private System.Collections.IEnumerator MPivatePlay(string sMotionName,bool bLoop,float waitTime)
	{	
		yield return new WaitForSeconds(waitTime);
		PrivatePlay(sMotionName,bLoop);
		StopCoroutine("MPivatePlay");
	}
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPivatePause(float waitTime)
	{	
		yield return new WaitForSeconds(waitTime);
		PrivatePause();
		StopCoroutine("MPivatePause");
	}
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPivateStop(float waitTime)
	{	
		yield return new WaitForSeconds(waitTime);
		PrivateStop();
		StopCoroutine("MPivateStop");
	}
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPivateShowActor(bool show,float waitTime,float duration)
	{
		yield return new WaitForSeconds(waitTime);
		// Hiding targets opacity 0 and showing targets 1, with smart fade off; the opacity variant
		// below uses smart fade and always the show mode.
		float fEndOpacity = show?1:0;
		PrivateShowActor(duration,fEndOpacity,false,show);
		StopCoroutine("MPivateShowActor");
	}
	
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPivateShowActorOpacity(float Opacity,float waitTime,float duration)
	{
		yield return new WaitForSeconds(waitTime);
		PrivateShowActor(duration,Opacity,true,true);
		StopCoroutine("MPivateShowActorOpacity");
	}
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPrivateActor3DTran(Vector3 position,float scale,float waitTime,float duration)
	{		
		yield return new WaitForSeconds(waitTime);
		// The single scale value is made uniform on all three axes before it reaches the keyframe
		// control.
		AddSpriteRTSTarget(position,Vector3.one*scale,duration);
		StopCoroutine("MPrivateActor3DTran");
	}
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPrivateActor3DTranLocal(Vector3 position,float scale,float waitTime,float duration)
	{		
		yield return new WaitForSeconds(waitTime);
		// The position is read relative to the actor and turned into world space when the delay
		// ends, so the actor's pose at that moment decides the target.
		position = this.gameObject.transform.TransformPoint(position);
		AddSpriteRTSTarget(position,Vector3.one*scale,duration);
		StopCoroutine("MPrivateActor3DTran");
	}
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPrivateActorTran(Vector2 position,float scale,float waitTime,float duration)
	{	
		yield return new WaitForSeconds(waitTime);
		PrivateActorTransform(position,scale,duration);
		StopCoroutine("MPrivateActorTran");
	}
	//--------------------------------------------------------
	private System.Collections.IEnumerator MPrivateActorGaze(float degree,int radius,float waitTime,float duration)
	{		
		yield return new WaitForSeconds(waitTime);
		PrivateActorGaze(degree,radius,duration);
		StopCoroutine("MPrivateActorGaze");
	}

	/// <summary>
	/// Only Eof advances the queue; Start, Playing, Pause and Stop are ignored here.
	/// </summary>
	private void PlayCallBackFunction(PlayState state,string animation,float sec)
	{
		if(state == PlayState.Eof)
		{
			AutoPlay();
		}
	}

	/// <summary>
	/// Index of the next queue entry; AutoPlay increments it as soon as it schedules a clip, before
	/// that clip actually starts.
	/// </summary>
	int m_iCount = 0;
	string[]	m_kAnimationlist;
	/// <summary>
	/// Optional per-entry delays; entries past the end of this list play with no delay.
	/// </summary>
	float[] 	m_kDelaylist;

	/// <summary>
	/// Plays m_kAnimationlist[m_iCount] and then advances. When either list is missing or the queue
	/// is exhausted, it resets the queue and removes the queue callback from playStateChanged.
	/// </summary>
	void AutoPlay()
	{
		if(m_kAnimationlist == null || m_kDelaylist == null)
		{
			m_iCount = 0;
			playStateChanged -= new PlayStateChangedDelegate(this.PlayCallBackFunction);
			m_kAnimationlist = null;
			m_kDelaylist = null;
			return;
		}

		// An empty list ends the queue at once, without playing anything.
		if(m_iCount >= m_kAnimationlist.Length || m_iCount <0)
		{
			m_iCount = 0;
			playStateChanged -= new PlayStateChangedDelegate(this.PlayCallBackFunction);
			m_kAnimationlist = null;
			m_kDelaylist = null;
			return;
		}else
		{
			// With animations A, B, C and delays 0.5 and 1, the entries start after 0.5 s, 1 s and
			// 0 s; the last gets 0 because index 2 is past the delay list.
			if(m_iCount<=(m_kDelaylist.Length-1) && m_iCount>=0)
			{
				Play(m_kAnimationlist[m_iCount],false,m_kDelaylist[m_iCount]);
			}else
			{
				Play(m_kAnimationlist[m_iCount],false,0);
			}
			m_iCount ++;
		}
	}

	/// <summary>
	/// Adds PlayCallBackFunction to the delegate once, however often it is called. Only the reset in
	/// AutoPlay removes it.
	/// </summary>
	public void PlayQueue(string[] animationlist,float[] delaylist)
	{
		// The arrays are stored by reference, so changing them afterwards changes what the queue
		// plays.
		m_iCount = 0;
		m_kAnimationlist = animationlist;
		m_kDelaylist = delaylist;
		playStateChanged -= new PlayStateChangedDelegate(this.PlayCallBackFunction);
		playStateChanged += new PlayStateChangedDelegate(this.PlayCallBackFunction);
		// The first entry is scheduled at once; each later entry waits for the previous one's Eof.
		AutoPlay();
	}
	/// <summary>
	/// Duplicates are not checked, so adding the same control twice makes the reset methods process
	/// it twice.
	/// </summary>
	public void AddKeyFrameControl(ZendaNix.RLKeyframeControl kRLKey)
	{
		if(m_kRLkeys == null)
		{
			m_kRLkeys = new List<ZendaNix.RLKeyframeControl>();
		}

		m_kRLkeys.Add(kRLKey);
	}

	/// <summary>
	/// Restores each registered control's stored local rotation and scale, and its position for
	/// every entry except index 0, which keeps its current position; m_kRLkeys must already be set.
	/// </summary>
	public void BackToOriPos()
	{
		for(int i = 0;i<m_kRLkeys.Count;i++)
		{
			ZendaNix.RLKeyframeControl kZendaNix = m_kRLkeys[i];
			kZendaNix.gameObject.transform.localRotation = kZendaNix.LocalR;
			kZendaNix.gameObject.transform.localScale = kZendaNix.LocalS;
			
			if(i!=0)
			{
				kZendaNix.gameObject.transform.localPosition = kZendaNix.LocalT;
			}
		}
	}

	/// <summary>
	/// Actor Gaze 
	/// </summary>
	/// <param name="degree">Degree.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="duration">Duration.</param>
	public void ActorGaze(float degree,int radius,float delay,float duration)
	{
		StartCoroutine(MPrivateActorGaze(degree,radius,delay,duration));
	}
	
	public void Pause(float delay)
	{
		StartCoroutine(MPivatePause(delay));
	}

	public void Play(string animation,bool loop,float delay)
	{
		StartCoroutine(MPivatePlay(animation,loop,delay));
	} 	
	
	/// <summary>
	/// A non-empty name puts the clip on layer -1, so clips on the default layer 0 take precedence
	/// over it. The clip is looped and started, stopping others on its layer. A null or empty name
	/// stops the idle clip stored by an earlier call and forgets it.
	/// </summary>
	public void SetIdleMotion(string animation)
	{
		if(!string.IsNullOrEmpty(animation))
		{
			this.gameObject.GetComponent<Animation>()[animation].layer = -1;
			this.gameObject.GetComponent<Animation>()[animation].wrapMode = UnityEngine.WrapMode.Loop;
			
			this.gameObject.GetComponent<Animation>().Play(animation,PlayMode.StopSameLayer);
			m_strIdleMotion = animation;
		}else if(string.IsNullOrEmpty(animation) && m_strIdleMotion!=null)
		{
			if( this.gameObject.GetComponent<Animation>().IsPlaying(m_strIdleMotion))
			{
				this.gameObject.GetComponent<Animation>().Stop(m_strIdleMotion);
			}
			m_strIdleMotion = null;
		}
	}
	
	/// <summary>
	/// Stop CTActor
	/// </summary>
	/// <param name="delay">Delay.</param>
	/// 
	public void Stop(float delay)
	{
		StartCoroutine(MPivateStop(delay));

	}

	/// <summary>
	/// Returns false without changing anything when the actor has no CTMouseLookAt; the delay
	/// setter below behaves the same way.
	/// </summary>
	public bool SetLookAtStrength(float strength)
	{
		ZendaNix.CTMouseLookAt kFacial = this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>();
		if(kFacial == null)
		{
			return false;
		}else
		{
			kFacial.SetLookStrength(strength);
			return true;
		}
	}
	
	public bool SetLookAtDelay(float delay)
	{
		ZendaNix.CTMouseLookAt kFacial = this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>();
		if(kFacial == null)
		{
			return false;
		}else
		{
			kFacial.SetLookDelayTime(delay);
			return true;
		}
	}
	
	/// <summary>
	/// Maps Off, GameView and FullScreen to CTMouseLookAt modes 0, 1 and 2; any other value,
	/// TargetTracking included, returns false and leaves the mode unchanged.
	/// </summary>
	public bool SetLookAtMode(LookAtMode mode)
	{
		ZendaNix.CTMouseLookAt kFacial = this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>();
		if(kFacial == null)
		{
			return false;
		}else
		{
			switch(mode)
			{
			case LookAtMode.Off:
				kFacial.m_nMode = 0;
				break;
			case LookAtMode.GameView:
				kFacial.m_nMode = 1;
				break;
			case LookAtMode.FullScreen:
				kFacial.m_nMode = 2;
				break;
			default:
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Same mapping plus TargetTracking as mode 3, the only case that passes the target on.
	/// </summary>
	public bool SetLookAtMode(LookAtMode mode,GameObject target)
	{
		ZendaNix.CTMouseLookAt kFacial = this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>();
		if(kFacial == null)
		{
			return false;
		}else
		{
			switch(mode)
			{
			case LookAtMode.Off:
				kFacial.m_nMode = 0;
				break;
			case LookAtMode.GameView:
				kFacial.m_nMode = 1;
				break;
			case LookAtMode.FullScreen:
				kFacial.m_nMode = 2;
				break;
			case LookAtMode.TargetTracking:
				kFacial.m_nMode = 3;
				kFacial.SetLookAtTarget(target);
				break;
			default:
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Show or Hide Actor.
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="duration">Duration.</param>
	public void ShowActor(bool show ,float delay , float duration)
	{
		StartCoroutine(MPivateShowActor(show,delay,duration));
	}	
	
	/// <summary>
	/// Force some opacity of the Actor.
	/// </summary>
	/// <param name="Opacity">Opacity.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="duration">Duration.</param>
	public void ShowActor(float Opacity,float delay,float duration)
	{	
		// Opacity fading needs stencil support. Without it, this overload only logs a warning,
		// while the bool overload still works because PrivateShowActor then drops the duration to
		// zero.
		if(SystemInfo.supportsStencil != 1)
		{
			Debug.LogWarning("The function, ShowActor(Opacity - float, Delay - float, Duration - float), is "+
			                 "only available on Unity Pro version; Please use ShowActor(Show - bool, Delay - float, Duration - float) instead.");
			return;
		}
		StartCoroutine(MPivateShowActorOpacity(Opacity,delay,duration));
	}
	
	/// <summary>
	/// Actors the transform.
	/// </summary>
	/// <param name="position">Position.</param>
	/// <param name="scale">Scale.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="duration">Duration.</param>
	public void Actor3DTransform(Vector3 position, float scale , float delay , float duration)
	{
		StartCoroutine(MPrivateActor3DTran(position, scale,  delay , duration));
	}
	
	/// <summary>
	/// Screen Position and Scale Transform.
	/// </summary>
	/// <param name="position"></param>
	/// <param name="scale">Note that scale affects zoom-in level of actor, NOT pixel size in screen space..</param>
	/// <param name="delay">Delay.</param>
	/// <param name="duration">Duration.</param>
	public void ActorTransform(Vector2 position, float scale , float delay , float duration)
	{
		StartCoroutine(MPrivateActorTran( position,  scale ,  delay , duration));
	}
	
	/// <summary>
	/// Set Depth of Actor
	/// </summary>
	/// <returns></returns>
	public bool SetActorDepth(float depth)
	{
		// The render camera is looked up under the parent object. An actor without a parent, or
		// whose parent has no recognised camera, keeps its depth and returns false.
		if(this.transform.parent==null)
		{
			return false;
		}

		Camera kCamera = IdentifyCTObjectMono.FindCTCameraFormmRoot(this.transform.parent.gameObject);
		if(kCamera == null)
		{
			return false;
		}else
		{
			kCamera.depth = depth;
			return true;
		}
	}
	
	
	/// <summary>
	/// Actors the screen target.
	/// </summary>
	/// <param name="kScreenTargetT">Screen target position in percent.</param>
	/// <param name="kScreenTargetS">Screen target scale.</param>
	/// <param name="fDuration">F duration.</param>
	private bool AddSpriteScreenTarget(Vector2? kScreenTargetT
	                                   , Vector2? kScreenTargetS
	                                   , float fDuration
	                                   )
	{
		// Takes a target position as screen percentages and a target scale pair, both required,
		// converts them to world space and returns AddSpriteRTSTarget's result.
		GameObject kActor = this.gameObject;
		Camera kExternUICamera = null;
		// transform.parent must be non-null here. When several cameras pass IdentifyCTCamera, the
		// last one found is used.
		Component[] kCameras = this.gameObject.transform.parent.gameObject.GetComponentsInChildren<Camera>();
		for(int i = 0 ; i < kCameras.Length ; i++)
		{
			if(IdentifyCTObjectMono.IdentifyCTCamera(kCameras[i].gameObject) == true)
			{
				kExternUICamera = kCameras[i].GetComponent<Camera>();
			}			
		}
		
		if(kExternUICamera == null)
		{
			return false;
		}
		if(!kActor)
		{			
			return false;
		}
		
		if(kScreenTargetT.HasValue == false || kScreenTargetS.HasValue == false)
		{
			return false;
		}
		

		// The actor's present screen depth, computed next, is reused below so the world target
		// stays at the same distance from the camera.
		Vector3? kWorldTargetT = null;
		Vector3? kWorldTargetS = null;
		
		//---------------------------------------------------------------------
		Vector3 kIniScreenPosition = 
			kExternUICamera.GetComponent<Camera>().WorldToScreenPoint(kActor.transform.position);
		
		
		// Each CTUBAnimation whose MotionName matches a clip in the Animation component has its
		// local keys refreshed before the move, once per matching clip.
		ZendaNix.CTUBAnimation[] kScripts = kActor.GetComponents<ZendaNix.CTUBAnimation>();
		for(int i=0;i<kScripts.Length;i++)
		{
			IEnumerator itr = kActor.GetComponent<Animation>().GetEnumerator();
			while(itr.MoveNext())
			{
				AnimationState state = (AnimationState)(itr.Current);
				string sMotionName = state.clip.name;
				if(kScripts[i].MotionName == sMotionName)
				{
					kScripts[i].UpdateActorLocalKeys();
				}
			}
		}
		
		//---------------------------------------------------------------------
		
		//-------------------------------------------
		//Convert 2D screen coordinates to 3D world coordinates for dest Translation
		if(kScreenTargetT.HasValue == true)
		{
			// Percent to pixels: on a 1920x1080 screen with camera rect yMin 0, x 50 gives 960 and
			// y 25 gives 1080 - 1080*0.25 = 810. So y runs from the top (0) down to the bottom of
			// the camera area (100).
			float fScreenHeight = 
				(1.0f - kExternUICamera.GetComponent<Camera>().rect.yMin) * Screen.height;
			float fX = (Screen.width) * (kScreenTargetT.Value.x / 100.0f);
			float fY = (Screen.height) - fScreenHeight * (kScreenTargetT.Value.y / 100.0f);
			
			Vector3 kScreenPositionT = new Vector3(
				fX,fY,kIniScreenPosition.z);
		    Vector3 kWorldPositionT = 
				kExternUICamera.GetComponent<Camera>().ScreenToWorldPoint(kScreenPositionT);
			// Only x and y come from the camera conversion; z is kept at the actor's own depth.
			kWorldTargetT = new Vector3(kWorldPositionT.x,kWorldPositionT.y,kActor.transform.position.z);

		}
		
		if(kScreenTargetS.HasValue == true)
		{
			// The smaller of the two values becomes the middle component when it is at most 1;
			// otherwise that component is 1. A scale of 0.8 on both gives (0.8, 0.8, 0.8), and 2
			// gives (2, 1, 2).
			float GScale = 1f;
			if(kScreenTargetS.Value.x < kScreenTargetS.Value.y)//Unify the length in Height and Width
			{
				if(kScreenTargetS.Value.x <= 1)
				{
					GScale = kScreenTargetS.Value.x;
				}
			}else
			{
				if(kScreenTargetS.Value.y <= 1)
				{
					GScale = kScreenTargetS.Value.y;
				}
			}
			kWorldTargetS = new Vector3(kScreenTargetS.Value.x,GScale,kScreenTargetS.Value.y);
		}
		
		return AddSpriteRTSTarget(kWorldTargetT,kWorldTargetS,fDuration);	
	}	
	
	//===========================get world position end=======================
	private bool AddSpriteRTSTarget(Vector3? kWorldTargetT
	                                ,Vector3? kWorldTargetS
	                                ,float fDuration
	                                )
	{
		// Before the move, each named clip's root localRotation curves are replaced by flat curves
		// holding the current rotation, so playing clips cannot turn the root while the keyframe
		// control moves it. Returns true whenever the actor exists.
		GameObject kActor = this.gameObject;
		if(!kActor)
		{			
			return false;
		}

		IEnumerator itr = 
			kActor.GetComponent<Animation>().GetEnumerator();
		while(itr.MoveNext())
		{
			AnimationState state = (AnimationState)(itr.Current);
			string sMotionName = state.clip.name;
			//clip can't fetch if name is null
			if(!string.IsNullOrEmpty(sMotionName))
			{
				//only set localRotation because lacking of video information
				AnimationClip kclip = kActor.GetComponent<Animation>().GetClip(sMotionName);
				
				
				AnimationCurve kcurveRotateX = new AnimationCurve();
				AnimationCurve kcurveRotateY = new AnimationCurve();
				AnimationCurve kcurveRotateZ = new AnimationCurve();
				AnimationCurve kcurveRotateW = new AnimationCurve();
				
				// Two keys, at time 0 and at the clip length, give each curve a constant value
				// over the whole clip.
				for(int i=0;i<2;i++)
				{
					Keyframe kKeyframeRotateX = new Keyframe();
					Keyframe kKeyframeRotateY = new Keyframe();
					Keyframe kKeyframeRotateZ = new Keyframe();
					Keyframe kKeyframeRotateW = new Keyframe();
					
					if(i==0)
					{
						kKeyframeRotateX.time = 0;
						kKeyframeRotateY.time = 0;
						kKeyframeRotateZ.time = 0;
						kKeyframeRotateW.time = 0;
					}
					else
					{
						kKeyframeRotateX.time = state.clip.length;
						kKeyframeRotateY.time = state.clip.length;
						kKeyframeRotateZ.time = state.clip.length;
						kKeyframeRotateW.time = state.clip.length;
					}
					
					
					kKeyframeRotateX.value = 
						kActor.transform.localRotation.x;
					kKeyframeRotateY.value =  
						kActor.transform.localRotation.y;
					kKeyframeRotateZ.value = 
						kActor.transform.localRotation.z;
					kKeyframeRotateW.value = 
						kActor.transform.localRotation.w;
					
					kcurveRotateX.AddKey(kKeyframeRotateX);
					kcurveRotateY.AddKey(kKeyframeRotateY);
					kcurveRotateZ.AddKey(kKeyframeRotateZ);
					kcurveRotateW.AddKey(kKeyframeRotateW);

				}
				
				// An empty path targets the Transform of the object that carries the Animation
				// component.
				kclip.SetCurve("",typeof(Transform),"localRotation.x",kcurveRotateX);
				kclip.SetCurve("",typeof(Transform),"localRotation.y",kcurveRotateY);
				kclip.SetCurve("",typeof(Transform),"localRotation.z",kcurveRotateZ);
				kclip.SetCurve("",typeof(Transform),"localRotation.w",kcurveRotateW);
				
			}
			
		}
		// An RLKeyframeControl must be on the actor; it performs the move toward the position and
		// scale over fDuration.
		ZendaNix.RLKeyframeControl kKeyTool = kActor.GetComponent<ZendaNix.RLKeyframeControl>();
		kKeyTool.SetTarget3D(fDuration,kWorldTargetT,kWorldTargetS);
		
		return true;
		
	}
	
	
	private bool ActorTranslate(float[] afPos)
	{
		if(afPos.Length == 0)
		{
			return false;
		}
		int fX = (int)afPos[0];
		int fY = (int)afPos[1];
		return true;
	}
	
	//---------------------------------------------
	private bool SetWrapMode(string sMotionName)
	{
		// Applies m_WrapMode to the clip and sets audio looping to match Loop; for any other mode
		// it also queues a crossfade to the idle clip at speed 1. PrivatePlay calls this and then
		// overwrites the wrap mode and audio loop from its own argument. Requires an AudioSource.
		bool bLoop = false;
		if(!this.gameObject ||  string.IsNullOrEmpty(sMotionName))
		{
			return false;
		}
		
		if(m_WrapMode == WrapMode.Loop)
		{
			bLoop = true;
		}else
		{
			if(!string.IsNullOrEmpty(m_sIdleName))
			{
				AnimationState kIdle = this.gameObject.GetComponent<Animation>().CrossFadeQueued(m_sIdleName);
				kIdle.speed = 1f;
			}
		}

		this.gameObject.GetComponent<Animation>()[sMotionName].wrapMode = m_WrapMode;
		this.gameObject.GetComponent<AudioSource>().loop = bLoop;
		
		return true;
	}
	
	/// <summary>
	/// Keeps m_afProjectTime in step with the clip: it is reset when there is no name, tracks time
	/// while the clip plays, marks completion when the clip stops, and otherwise mirrors a stored
	/// pause time.
	/// </summary>
	private void UpdateProjectTime(string sMotionName)
	{
		if(!this.gameObject ||  string.IsNullOrEmpty(sMotionName))
		{
			m_bisPlaying = false;
			m_afProjectTime = null;
		}else
		{
			if(m_bisPlaying == false)
			{
				// The playing flag is raised here only once the AudioSource reports playing.
				if(this.gameObject.GetComponent<AudioSource>().isPlaying == true)
				{
					m_bisPlaying = true;
				}
			}

			if(m_bisPlaying == true)
			{
				m_bisPlaying = this.gameObject.GetComponent<Animation>().IsPlaying(sMotionName);
				//Handling jumping states
				if(!m_bisPlaying)//current animation is not playing any more
				{
					// Once the clip has stopped, both slots read length times two, marking it
					// complete. The Idle-channel clip is refreshed to loop, and the idle clip is
					// crossfaded in over 0.1 s when one is set.
					m_afProjectTime[0] = this.gameObject.GetComponent<Animation>()[sMotionName].length*2.0f;
					m_afProjectTime[1] = this.gameObject.GetComponent<Animation>()[sMotionName].length*2.0f;

					ZendaNix.CTUBAnimation [] kRLUBAnimations = gameObject.GetComponents<ZendaNix.CTUBAnimation>();
					for ( int i = 0 ; i < kRLUBAnimations.Length ; ++i )
					{
						if(kRLUBAnimations[i].m_Channel == "Idle")
						{
							kRLUBAnimations[i].UpdateActorClip(this.gameObject.transform,WrapMode.Loop);
						}
					}

					if(!string.IsNullOrEmpty(m_sIdleName))//cross fade to idle
					{
						this.gameObject.GetComponent<Animation>().CrossFade(m_sIdleName,0.1f);
					}
				}else//current action is playing
				{
					if(m_afProjectTime==null)
					{
						m_afProjectTime = new float[2];
					}
					m_afProjectTime[0] = this.gameObject.GetComponent<Animation>()[sMotionName].time*2.0f;
					m_afProjectTime[1] = this.gameObject.GetComponent<Animation>()[sMotionName].length*2.0f;
					
					// After looping, time can exceed length: a 3 s clip at 7 s gives 14 and 6, and
					// 14 % 6 = 2, so [0] never exceeds [1].
					if((m_afProjectTime[0]-m_afProjectTime[1])>0)
					{
						m_afProjectTime[0] = m_afProjectTime[0] % m_afProjectTime[1];
					}
					
				}
			}else if(m_fPauseTime!=0)
			{
				// The % is applied before the *2, so a pause at 7 s on a 3 s clip gives (7 % 3) *
				// 2 = 2.
				m_afProjectTime[0] = 
					m_fPauseTime%this.gameObject.GetComponent<Animation>()[sMotionName].length*2.0f;
				m_afProjectTime[1] = this.gameObject.GetComponent<Animation>()[sMotionName].length*2.0f;
			}
		}
	}
	
	
	/// <summary>
	/// Play the paused animation.
	/// </summary>
	/// <param name="delay">Delay.</param>
	public void Play(float delay)
	{
		StartCoroutine(MPivatePlayQueue(delay));
	}
	
	private void PrivatePlay(string sMotionName,bool bLoop)
	{
		// With no name, the component's default clip plays. Otherwise the clip's audio is loaded,
		// looping is set, a stored pause is resumed or the clip restarts, and the idle clip is
		// queued behind it. Finally the time is sampled and progress refreshed. Requires
		// CTActorProperty and CTMouseLookAt on the actor.
		if(!this.gameObject ||  string.IsNullOrEmpty(sMotionName))
		{
			m_kAnimation.Play();
		}else
		{			
			
			if(this.gameObject.GetComponent<Animation>()[sMotionName] == null)
			{
				Debug.LogWarning("Missing Animation :"+sMotionName);
				// When a queued clip is missing, Eof is raised with time 0 so PlayCallBackFunction
				// schedules the next entry and the missing one is skipped. AutoPlay has already
				// incremented m_iCount by the time this delayed call runs, so the length test
				// holds for every entry. The name falls back to an empty string when nothing has
				// played.
				if(m_kAnimationlist != null && m_kAnimationlist.Length>=m_iCount)
				{
					if(m_kPlayDelegate != null)
					{
						if(m_kPlayingMotion == null )
						{
							m_kPlayingMotion = "";
						}
						m_kPlayDelegate(PlayState.Eof,m_kPlayingMotion,0);
					}
				}
				return;
			}
			
			AudioSource kAudioSource = this.gameObject.GetComponent<AudioSource>();
			if(kAudioSource == null)
			{
				kAudioSource = this.gameObject.AddComponent<AudioSource>();
			}
			// spatialBlend 0 plays the clip as 2D sound, independent of the actor's position.
			kAudioSource.spatialBlend = 0;
			string kPath = this.gameObject.GetComponent<CTActorProperty>().m_kMainFolderPath;
			string kDir = "Assets/Resources/";
			// Audio is looked up only when the actor's folder lies under Assets/Resources/. That
			// prefix is stripped because Resources.Load takes paths relative to a Resources
			// folder: Assets/Resources/Actors/A1 with motion Wave loads Actors/A1/Audio/WaveAudio.
			// Any other folder leaves no clip.
			if(kPath.IndexOf(kDir)!=0)
			{
				kAudioSource.clip = null;
			}else
			{
				string kFileName = kPath.Substring(kDir.Length,kPath.Length - kDir.Length);
				kAudioSource.clip = Resources.Load(kFileName+"/Audio/"+sMotionName+"Audio") as AudioClip;
			}
			this.gameObject.GetComponent<AudioSource>().clip = kAudioSource.clip;
			
			SetWrapMode(sMotionName);
			
			ZendaNix.CTMouseLookAt kLookAtMouse = this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>();
	        if (bLoop)
			{
				m_kAnimation[sMotionName].wrapMode = WrapMode.Loop;     
				kAudioSource.loop = bLoop;     
	        }  
	        else 
			{
				m_kAnimation[sMotionName].wrapMode = WrapMode.Once;        
				kAudioSource.loop = bLoop;     
	        }
			

			// A stored pause time is kept only when the clip to play is the paused one. Otherwise the
			// clip is started from the beginning.
			if(m_kPauseMotion!=null)
			{
				if(m_kPauseMotion!=sMotionName)
				{
					m_fPauseTime = 0;
				}
			}
			
			if(m_fPauseTime != 0)
			{
				if(string.IsNullOrEmpty(m_sIdleName))
				{
					m_kAnimation[sMotionName].speed = 1;
				}
				
				// A pause time beyond the clip length can follow looped playback; the clip and its
				// audio are switched to loop before that time is restored.
				if(m_fPauseTime > base.GetComponent<Animation>()[sMotionName].length)
				{
					m_kAnimation[sMotionName].wrapMode = WrapMode.Loop;  
					kAudioSource.loop = true;  	
				}
				m_kAnimation[sMotionName].time = m_fPauseTime;
				m_kAnimation.CrossFade(sMotionName, 0.01f);
					
				kAudioSource.Play();
				m_fPauseTime = 0;	
				kLookAtMouse.TriggerMouseIdle();
			}else{
				
				// A clip that is still playing is stopped first, so the crossfade below starts it
				// again from the beginning.
				if(m_bisPlaying)
				{
					m_kAnimation.Stop(sMotionName);
				}
				if(bLoop && gameObject.GetComponent<AudioSource>().clip != null)
				{
					// When looping with audio, the speed is stretched so one animation cycle lasts
					// as long as the audio: a 4 s clip with 5 s of audio plays at 0.8.
					m_kAnimation[sMotionName].speed = (base.GetComponent<Animation>()[sMotionName].length / 
					                                   gameObject.GetComponent<AudioSource>().clip.length);
				}else
				{
					m_kAnimation[sMotionName].speed = 1;
				}
				this.gameObject.GetComponent<Animation>().CrossFade(sMotionName, 0.01f);
				
				kAudioSource.Play();
				m_kPlayingMotion = sMotionName;
				if(! string.IsNullOrEmpty(m_sIdleName) )
				{
				 	// The idle clip is queued to start once the other clips complete, at normal
				 	// speed.
				 	AnimationState kIdle = this.gameObject.GetComponent<Animation>().CrossFadeQueued(m_sIdleName,0.01f,QueueMode.CompleteOthers);
					kIdle.speed = 1f;
				}
				kLookAtMouse.TriggerMouseIdle();
			}	
			// This time is the baseline ListenPlayState uses for its end-of-clip test.
			m_fTime = m_kAnimation[sMotionName].time;
	        m_bisPlaying = true; 
			m_kPauseMotion = null;
			UpdateProjectTime(sMotionName);
		}
	}
	
	private void PrivatePause()
	{
		// Speed 0 freezes the clip while it stays in the playing state; Update reads that as not
		// playing, and ListenPlayState reports Pause. Nothing happens unless the tracked clip is
		// playing.
		if(this.GetComponent<Animation>().IsPlaying(m_kPlayingMotion))
		{
			m_kPauseMotion = m_kPlayingMotion;
			m_kAnimation[m_kPlayingMotion].speed = 0;
			m_fPauseTime = m_kAnimation[m_kPlayingMotion].time;
			this.GetComponent<AudioSource>().Pause();
		}
	}

	/// <summary>
	/// Resets position, rotation and scale only from index 3 on; the first three registered
	/// controls keep their current transforms, unlike in BackToOriPos.
	/// </summary>
	public void SetDefaultPos()
	{
		for(int i = 0;i<m_kRLkeys.Count;i++)
		{
			if(i!=0)
			{
				if(i!= 1 && i!=2)
				{
					m_kRLkeys[i].gameObject.transform.localRotation = m_kRLkeys[i].LocalR;
					m_kRLkeys[i].gameObject.transform.localPosition = m_kRLkeys[i].LocalT;
					m_kRLkeys[i].gameObject.transform.localScale = m_kRLkeys[i].LocalS;
				}
			}
		}
	}

	/// <summary>
	/// Stop CT Actor
	/// </summary>
	private void PrivateStop()
	{		
		// The clip to stop is the paused one first, then the tracked one, else the first playing
		// clip not on layer -1; if none is found, only the default pose is restored.
		string sMotionName=null;
		GameObject kActor= this.gameObject;
		if(kActor == null)
		{
			return;
		}
		
		if(m_kPauseMotion != null)
		{
			sMotionName = m_kPauseMotion;
		}
		else if(m_kPlayingMotion != null)
		{
			sMotionName = m_kPlayingMotion;
		}
		
		if(sMotionName == null)
		{
			IEnumerator kItr = kActor.GetComponent<Animation>().GetEnumerator();
			while(kItr.MoveNext())
			{
				AnimationState state = (AnimationState)(kItr.Current);
				if(m_kAnimation.IsPlaying(state.clip.name))
				{
					// Layer -1 is where SetIdleMotion puts the idle clip, so that clip is never
					// picked here.
					if(m_kAnimation[state.clip.name].layer != -1)
					{
						sMotionName = state.clip.name;
						break;
					}
				}
			}
		}
		
		if(string.IsNullOrEmpty(sMotionName))
		{
			SetDefaultPos();
			return;
		}
		
		ZendaNix.CTMouseLookAt kFacial = kActor.GetComponent<ZendaNix.CTMouseLookAt>();
		// With an idle clip, stopping means returning to idle. If the idle clip already plays and
		// progress is missing or at 0, the method returns before any reset, audio stop or
		// callback.
		if(!string.IsNullOrEmpty(m_sIdleName))
		{
			//If idle animation is Playing
			if(kActor.GetComponent<Animation>().IsPlaying(m_sIdleName))
			{
				if((m_afProjectTime==null)||(m_afProjectTime[0]==0))
				{
					return;
				}
			}
			
			
			ZendaNix.CTUBAnimation[] kRLUBAnimations = kActor.GetComponents<ZendaNix.CTUBAnimation>();
			ZendaNix.CTUBAnimation kScriptChannel = null;
			ZendaNix.CTUBAnimation kIdleChannel = null;
			// When several components share a channel, the last one found is used.
			for(int i = 0;i<kRLUBAnimations.Length;i++)
			{
				if(kRLUBAnimations[i].m_Channel == "Script")
				{
					kScriptChannel = kRLUBAnimations[i];
				}
				
				if(kRLUBAnimations[i].m_Channel == "Idle")
				{
					kIdleChannel = kRLUBAnimations[i];
				}
			}
			
			if(kScriptChannel)
			{
				SetDefaultPos();
			}
			
			if(kIdleChannel)
			{
				kIdleChannel.UpdateActorClip(kActor.transform,WrapMode.Loop);
			}
			
			// Play uses the default StopSameLayer mode, stopping other clips on the idle clip's
			// layer; CTMouseLookAt must be present on both paths.
			kActor.GetComponent<Animation>().Play(m_sIdleName);
			kFacial.TriggerMouseIdle();
		}else
		{
			// Without an idle clip, the motion is stopped and its speed reset to 1, undoing a
			// pause's 0.
			kActor.GetComponent<Animation>().Stop(sMotionName);
			kActor.GetComponent<Animation>()[sMotionName].speed = 1;
			kFacial.TriggerMouseIdle();
		}

		
		kActor.GetComponent<AudioSource>().Stop();
		m_fPauseTime = 0;
		m_bisPlaying = false;
        if (m_afProjectTime == null)
        {
            m_afProjectTime = new float[2];
        }
        // Progress is left as 0 over length times two, which the early return above reads as
        // nothing left to stop.
        m_afProjectTime[0] = 0;
        m_afProjectTime[1] = kActor.GetComponent<Animation>()[sMotionName].length*2.0f;
		m_kPauseMotion = null;
		
        // After an Eof, ListenPlayState has already reported the end, so m_bEof suppresses a
        // second, Stop, callback.
        if (m_kPlayDelegate != null && !m_bEof)
        {
            m_kPlayDelegate(PlayState.Stop, sMotionName, m_kAnimation[sMotionName].time);
        }

		SetDefaultPos();
        // The queue lists are dropped, but PlayCallBackFunction stays subscribed until the next
        // Eof reaches AutoPlay, which then finds them null and unsubscribes; m_iCount is not reset
        // here.
        m_kAnimationlist = null;
        m_kDelaylist = null;
		m_kPlayingMotion = null;
	}
	
	private void PrivateShowActor(float duration,float Opacity,bool bSmartFade=false,bool show=true)
	{
		// Without stencil support, any fade becomes instant.
		if(SystemInfo.supportsStencil != 1)
		{
			duration = 0f;
		}

		// show selects the fade-in mode and otherwise fade-out; Opacity is the target handed to
		// every mesh.
		int iMode = -1;
		if(show == true)
		{
			iMode = CTMaterialControl.MODE_FADE_IN;//Show
		}else
		{
			iMode = CTMaterialControl.MODE_FADE_OUT;//Hide
		}
		
		GameObject kActor = this.gameObject;
		
		if(!kActor)
		{
			return;
		}
		ZendaNix.RLMeshEffectControl[] kRLMEs = this.gameObject.GetComponentsInChildren<ZendaNix.RLMeshEffectControl>();
		//Separating Eyeball_white_L and Eyeball_white_R
		List<ZendaNix.RLMeshEffectControl> kRLMEls = new List<ZendaNix.RLMeshEffectControl>();
		List<ZendaNix.RLMeshEffectControl> kRLMErs = new List<ZendaNix.RLMeshEffectControl>();
		List<ZendaNix.RLMeshEffectControl> kRLMEOthers = new List<ZendaNix.RLMeshEffectControl>();
		// Meshes are split into the left and right white eyeball meshes and everything else,
		// including other Eyeball meshes, and processed as others, then right, then left.
		for(int i = 0 ;i < kRLMEs.Length ; i++)
		{
			if(!kRLMEs[i].name.Contains("Eyeball"))
			{
				kRLMEOthers.Add(kRLMEs[i]);
			}else
			{
				string sName = kRLMEs[i].name;
				if(sName == "Eyeball_white_L")
				{
					kRLMEls.Add(kRLMEs[i]);
				}else if(sName == "Eyeball_white_R")
				{
					kRLMErs.Add(kRLMEs[i]);
				}else
				{
					kRLMEOthers.Add(kRLMEs[i]);
				}
			}
		}
		
		// With no mesh-effect components under the actor, nothing happens.
		if(kRLMEs.Length != 0)
		{//largest step : first the head
			for(int i = 0;i<kRLMEOthers.Count;i++)
			{
				//seize the property of the eyelash and make_up ,to make them appear more soft
				bool bislash = kRLMEOthers[i].name.Contains("Eyelash");
				bool bisMake_up = kRLMEOthers[i].name.Contains("Make_up");

				// Eyelash and Make_up meshes get reduced alpha while fading, with ceilings of 0.8
				// and 5; a name containing both ends at 0.8 because the eyelash value is set last.
				if(bislash || bisMake_up)
				{
					kRLMEOthers[i].DecreaseAplhaInFading(true);
					if(bisMake_up)
					{
						kRLMEOthers[i].AlphaRoof = 5f;
					}
					if(bislash)
					{
						kRLMEOthers[i].AlphaRoof = 0.8f;
					}
				}
				kRLMEOthers[i].ShowHideMesh(iMode ,duration ,bSmartFade , Opacity);

			}
			
			for(int i = 0;i<kRLMErs.Count;i++)
			{
				kRLMErs[i].ShowHideMesh(iMode ,duration ,bSmartFade , Opacity);
				
			}
			
			for(int i = 0;i<kRLMEls.Count;i++)
			{
				kRLMEls[i].ShowHideMesh(iMode ,duration ,bSmartFade , Opacity);
			}
		}
		
	}
	
	private void PrivateActorGaze(float degree,int radius,float duration)
	{
		if(!this.gameObject)
		{
			return;
		}
		
		// Nothing happens when the actor has no CTMouseLookAt.
		ZendaNix.CTMouseLookAt kFacial = this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>();
		if(kFacial == null)
		{
			return;
		}else
		{
			kFacial.Gaze(degree,radius,duration);
		}
			
		
	}
	

	
	private void PrivateActorTransform(Vector2? kScreenTargetT
	                                   ,float fScale
	                                   ,float fDuration
	                                   )
	{
		// The caller's y is flipped to 100 - y before AddSpriteScreenTarget flips it again, so
		// with yMin 0 a y of 75 lands 75% up from the bottom. The scale is used on both axes, and
		// the position must have a value.
		kScreenTargetT = new Vector2(kScreenTargetT.Value.x,100.0f-kScreenTargetT.Value.y);
		Vector2? kScreenTargetS = new Vector2(fScale,fScale);
		AddSpriteScreenTarget(kScreenTargetT,kScreenTargetS,fDuration);
	}
	
	private int BorrowRefMaskID(string kRefMaskPath)
	{
		// Returns -1 when the child, its renderer or its material is missing; otherwise it reads
		// the material's _MaskID and returns whatever QueryAndBorrowMaskID gives for it.
		Transform kRefTransform = this.transform.FindChild(kRefMaskPath);
		int iRefMaskID = -1;
		if(kRefTransform)
		if(kRefTransform.GetComponent<Renderer>())
		if(kRefTransform.GetComponent<Renderer>().material)
		{
        	iRefMaskID = this.transform.FindChild(kRefMaskPath).GetComponent<Renderer>().material.GetInt("_MaskID");
			iRefMaskID = IdentifyCTObjectMono.QueryAndBorrowMaskID(iRefMaskID);
		}	

		return iRefMaskID;
	}

	private void EnableMasks(Transform kCTActor, bool bEnable)
	{
		if(kCTActor == null)
		{
			return;
		}

		// The three mask renderers are found once and cached; a missing one stays null, is
		// searched for again on the next call and is skipped when toggling.
		SkinnedMeshRenderer[] kLRMs = new SkinnedMeshRenderer[3];
		if(m_kLEyeMask == null)
		{
			Transform kLEyeMask = 
				kCTActor.FindChild("CtActor/CtmRoot/Eye_Mask_L");
			m_kLEyeMask  = 
				kLEyeMask==null?null:kLEyeMask.GetComponent<SkinnedMeshRenderer>();
		}

		
		if(m_kREyeMask == null)
		{
			Transform kREyeMask = 
				kCTActor.FindChild("CtActor/CtmRoot/Eye_Mask_R");
			m_kREyeMask = 
				kREyeMask==null?null:kREyeMask.GetComponent<SkinnedMeshRenderer>();
		}

		
		if(m_kMouthMask == null)
		{
			Transform kMouthMask = kCTActor.FindChild("CtActor/CtmRoot/Mouth_Mask");
			m_kMouthMask = 
				kMouthMask==null?null:kMouthMask.GetComponent<SkinnedMeshRenderer>();
		}

		kLRMs[0] = m_kLEyeMask;
		kLRMs[1] = m_kREyeMask;
		kLRMs[2] = m_kMouthMask;

		for(int i = 0 ;i < 3; i++)
		{
			if(kLRMs[i] == null) continue;

			kLRMs[i].enabled = bEnable;
		}
	}

	/// <summary>
	/// Mask renderers cached by EnableMasks.
	/// </summary>
	private SkinnedMeshRenderer m_kLEyeMask;
	private SkinnedMeshRenderer m_kREyeMask;
	private SkinnedMeshRenderer m_kMouthMask;
	/// <summary>
	/// Play state seen on the previous ListenPlayState call.
	/// </summary>
	private bool m_bStartListen = false;
	/// <summary>
	/// Clip time sampled while playing; on a fall, ListenPlayState compares it with the clip
	/// length.
	/// </summary>
	private float m_fTime = 0;

	/// <summary>
	/// Gets a value indicating whether this instance is playing.
	/// </summary>
	/// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
	public bool isPlaying {
		get {
			// Updated in Update, so it changes only after a Play or Stop call's delay has passed
			// and a later frame has run.
			return m_bCTIsPlaying;
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is looking at.
	/// </summary>
	/// <value><c>true</c> if this instance is looking at; otherwise, <c>false</c>.</value>
	public bool isLookingAt {
		get {
			// This and the transform, show and gaze properties below assume their component exists
			// on the actor.
			return this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>().IsLookAting;
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is transforming.
	/// </summary>
	/// <value><c>true</c> if this instance is transforming; otherwise, <c>false</c>.</value>
	public bool isTransforming {
		get {
			return this.gameObject.GetComponent<ZendaNix.RLKeyframeControl>().IsTransforming;
		}
	}
	
	public bool isShowing {
		get {
			// Requires the Face child with an RLMeshEffectControl, and reports whether that mesh's
			// fade is running.
			return this.gameObject.transform.FindChild("CtActor/CtmRoot/Face").gameObject.GetComponent<ZendaNix.RLMeshEffectControl>().IsFading;
		}
	}
	
	public bool isGazing {
		get {
			return this.gameObject.GetComponent<ZendaNix.CTMouseLookAt>().IsGazing;
		}
	}

	/// <summary>
	/// Idle clip name stored by SetIdleMotion, used to stop that clip when the idle is cleared.
	/// </summary>
	private string		m_strIdleMotion;
	/// <summary>
	/// True from an Eof until the next ListenPlayState call clears it.
	/// </summary>
	private bool		m_bEof = false;
    private Animation	m_kAnimation;
	/// <summary>
	/// Borrowed mask IDs in the order left eye, right eye, mouth.
	/// </summary>
	private int[]		m_aIDRecord;
	/// <summary>
	/// Filled by reference through IdentifyCTObjectMono on each Update.
	/// </summary>
	private ZendaNix.RLBlinkMorphControl[] m_aBCs;
	private ZendaNix.RLConnectControl[] m_aCCs;
}
