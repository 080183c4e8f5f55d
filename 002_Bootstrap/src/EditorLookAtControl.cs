/*
 * Drives an actor's CTMouseLookAt component outside play mode, so the editor preview follows the
 * mouse. Initial binds the actor, finds the component and passes it the preview mode.
 * UpdateAnimationWithLookAt must then be called repeatedly. It runs EditorAwake and EditorStart
 * once, then EditorUpdate and EditorLateUpdate on each call with a fixed 0.004 step. In animation
 * mode it also starts the matching audio and samples the clip, timed by the audio when a clip is
 * set, else by its own timer.
 */
using UnityEngine;
using UnityEditor;
using ZendaNix;

class EditorLookAtControl
{
    private float m_fStartTime;

    private GameObject m_kCTActor;
    private CTMouseLookAt m_kLookAtControl;
    private PreviewMode m_ePreviewMode;

    private RLBlinkMorphControl[] m_aBCs;
    private RLConnectControl[] m_aCCs;

    /// <summary>
    /// Set by Initial and cleared after the first update, so EditorAwake and EditorStart run once
    /// per Initial.
    /// </summary>
    private bool m_bIsLookAtNeedAwake = true;

	public void Initial(GameObject kCTActor, PreviewMode ePreviewMode)
	{
		m_bIsLookAtNeedAwake = true;
		m_fStartTime = 0;
		m_kCTActor = kCTActor;
		m_ePreviewMode = ePreviewMode;

		m_kLookAtControl = kCTActor.GetComponent<CTMouseLookAt>();

		// Without the component the field stays null, every update returns at once, and IsDataLost
		// reports true.
		if(!m_kLookAtControl)
			return;

		EditorPreviewInitialInfo tempInfo = new EditorPreviewInitialInfo();
		tempInfo.SetPreviewDataInfo(ePreviewMode);

		m_kLookAtControl.SetEditorPreviewMode(tempInfo);

		// Drops arrays from any earlier actor; updates pass these fields by ref to
		// BlinkMorphANDConnectExecuter.
		m_aBCs = null;
		m_aCCs = null;
	}

    public void UpdateAnimationWithLookAt(GameObject kCameraObj, Vector3 MousePos, string kAnimationName)
    {
        // Does nothing in play mode, or when Initial found no actor or look-at component.
        if (EditorApplication.isPlaying || !m_kCTActor || !m_kLookAtControl)
            return;
        IdentifyCTObjectMono.BlinkMorphANDConnectExecuter(ref m_aBCs, ref m_aCCs, m_kCTActor);

        if (m_bIsLookAtNeedAwake)
        {
            m_kLookAtControl.m_kSceneCam = kCameraObj.GetComponent<Camera>();
            m_fStartTime = 0;
            m_kLookAtControl.m_fDeltatime = 0.004f;
            m_kLookAtControl.SetEditorMousePos = MousePos;
            m_kLookAtControl.m_kScreenWH.x = kCameraObj.GetComponent<Camera>().pixelWidth;
            m_kLookAtControl.m_kScreenWH.y = kCameraObj.GetComponent<Camera>().pixelHeight;

            m_kLookAtControl.EditorAwake();
            m_kLookAtControl.EditorStart();

            m_bIsLookAtNeedAwake = false;
        }

        // Set again on every call because the mouse position and camera size can change between
        // calls.
        m_kLookAtControl.m_fDeltatime = 0.004f;
        m_kLookAtControl.SetEditorMousePos = MousePos;
        m_kLookAtControl.m_kScreenWH.x = kCameraObj.GetComponent<Camera>().pixelWidth;
        m_kLookAtControl.m_kScreenWH.y = kCameraObj.GetComponent<Camera>().pixelHeight;

		m_kLookAtControl.EditorUpdate();

        // Audio is started before sampling so that SetAnimaiton can time the clip from the audio
        // position.
        if (m_ePreviewMode == PreviewMode.Animation)
        {
            SetAudio(kAnimationName);
            SetAnimaiton(kAnimationName, ref m_fStartTime);
        }

        IdentifyCTObjectMono.BlinkMorphANDConnectExecuter(ref m_aBCs, ref m_aCCs, m_kCTActor);
        m_kLookAtControl.EditorLateUpdate();
    }

    private void SetAudio(string sAudioName)
    {
        if (m_kCTActor == null || m_kCTActor.GetComponent<AudioSource>() == null)
        {
            return;
        }

        // While audio plays, only looping is set and the clip is not reloaded, so a new name takes
        // effect only once playback has stopped.
        if (m_kCTActor.GetComponent<AudioSource>().isPlaying == true)
        {
            m_kCTActor.GetComponent<AudioSource>().loop = true;
            return;
        }
        else
        {
            // With folder "Assets/A" and name "Talk", this loads "Assets/A/Audio/TalkAudio.wav".
            m_kCTActor.GetComponent<AudioSource>().clip = AssetDatabase.LoadAssetAtPath(m_kCTActor.GetComponent<CTActorProperty>().m_kMainFolderPath + "/Audio/" + sAudioName + "Audio.wav", typeof(AudioClip)) as AudioClip;
            m_kCTActor.GetComponent<AudioSource>().Play();
        }

    }

    private void SetAnimaiton(string kAnimaitonName, ref float fHasBeenPlayedTime)
    {
        // The timer advances a fixed 0.004 per call, even when the method then returns early.
        fHasBeenPlayedTime = fHasBeenPlayedTime + 0.004f;
        if (m_kCTActor == null || m_kCTActor.GetComponent<Animation>() == null)
        {
            return;
        }

        AnimationClip kAnimationClip = m_kCTActor.GetComponent<Animation>()[kAnimaitonName].clip;

        if (kAnimationClip == null)
        {
            return;
        }

        if (m_kCTActor.GetComponent<AudioSource>() != null)
        {
            if (m_kCTActor.GetComponent<AudioSource>().clip != null)
            {
                // Audio time is scaled to clip time: with 10 s of audio and a 5 s clip, audio at 4
                // s samples the clip at 2 s.
                kAnimationClip.SampleAnimation(m_kCTActor, m_kCTActor.GetComponent<AudioSource>().time / (m_kCTActor.GetComponent<AudioSource>().clip.length / m_kCTActor.GetComponent<Animation>()[kAnimaitonName].clip.length));
            }
        }

        if (m_kCTActor.GetComponent<AudioSource>() == null || m_kCTActor.GetComponent<AudioSource>().clip == null)
        {
            kAnimationClip.SampleAnimation(m_kCTActor, fHasBeenPlayedTime);
            // With no audio clip, the timer wraps to 0 once it passes the state length, which
            // loops the preview.
            if (fHasBeenPlayedTime > m_kCTActor.GetComponent<Animation>()[kAnimaitonName].length)
            {
                fHasBeenPlayedTime = 0;
            }
        }

    }

    public bool IsDataLost()
    {
        if (m_kCTActor == null || m_kLookAtControl == null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

}
