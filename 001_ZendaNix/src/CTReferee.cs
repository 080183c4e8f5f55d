/*
 * Gates use of the actor objects at run time. Start copies flags from the CTActorProperty
 * component on the same object. Update then runs Validate once, or twice in one frame when the
 * editor command flag is set. If use is allowed, the component disables itself. If not, it
 * destroys every "CtActor" child it can find and OnGUI draws a banner on each frame.
 */
using UnityEngine;

/// <summary>
/// This script provide a plugin vertify.
/// </summary>

public class CTReferee : MonoBehaviour 
{
    bool      m_bStateRegister;
    bool      m_bStateExtension;
    bool      m_bStatePlugin;
    bool      m_bStateMachine;
    bool      m_bDemo;
    bool      m_bCommand;
    /// <summary>
    /// Starts true, so OnGUI draws nothing until a Validate call clears it.
    /// </summary>
    bool      m_bCanUseActor = true;
    /// <summary>
    /// The C and V flags each let their own Validate call run once.
    /// </summary>
    bool      m_bHasDoneC = false;
    bool      m_bHasDoneV = false;
    CTActorProperty m_kCTP;

    void Start ()
    {
        m_kCTP = this.gameObject.GetComponent<CTActorProperty>();
        if(m_kCTP != null)
        {
            m_bStateRegister = m_kCTP.m_bStateRegister;
            m_bStateExtension = m_kCTP.m_bStateExtension;
            m_bStatePlugin = m_kCTP.m_bStatePlugin;
            m_bStateMachine = m_kCTP.m_bStateMachine;
            m_bDemo = m_kCTP.m_bDemo;
        }
    }

    void Update()
    {
        // Read again on every frame, so Validate sees the current editor value.
        m_bCommand = m_kCTP.m_bCommandFoemEditor;

        // Only in the editor: nothing runs until the auto-run flag is set.
        if (Application.isEditor && !m_kCTP.m_bIsAutoRunUpdated)
        {
            return;
        }

        // With the command flag set, Validate always blocks the actor. The component stays
        // enabled, so the banner persists.
        if (m_bCommand)
        {
            if (!m_bHasDoneC)
            {
                Validate(m_bStateRegister, m_bStateExtension, m_bStatePlugin, m_bStateMachine, m_bDemo);
                m_bHasDoneC = true;
                if (m_bCanUseActor == true)
                {
                    this.enabled = false;
                }
            }
        }


        if (!m_bHasDoneV)
        {
            Validate(m_bStateRegister, m_bStateExtension, m_bStatePlugin, m_bStateMachine, m_bDemo);
            m_bHasDoneV = true;
            if (m_bCanUseActor == true)
            {
                this.enabled = false;
            }
        }   
    }

    void OnGUI()
    {
        if(!m_bCanUseActor)
        {
            GUIStyle kStyle = new GUIStyle("box");
            kStyle.richText = true;
            kStyle.wordWrap = true;
            // Example for 1920x1080: 360 * 1920 / 54 = 12800, and its square root gives a size of
            // 113.
            kStyle.fontSize = (int)Mathf.Sqrt(Screen.height/3.0f * Screen.width / 54.0f);
            // Covers the middle third of the screen: the top is at h/2 - h/6 = h/3 and the height
            // is h/3.
            GUILayout.BeginArea(new Rect(0, Screen.height/2.0f - Screen.height/6.0f, Screen.width, Screen.height/3));
            GUILayout.Box("Please upgrade to the paid version of CrazyTalk Unity Plug-in", kStyle, GUILayout.Width(Screen.width), GUILayout.Height(Screen.height/3));
            GUILayout.EndArea();
        }
    }

    /// <summary>
    /// This function is called to validate the input parameters.
    /// </summary>
    void Validate(bool bRegister,bool bExtension, bool bPlugin, bool bMachine, bool bDemo)
    {
        if (m_bCommand)
        {
            m_bCanUseActor = false;
            DestoryCTActor();
            return;
        }

        // When the plugin flag is false, the listed editor, desktop and web platforms are allowed
        // and every other platform is blocked.
        if (!bPlugin)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.WindowsWebPlayer ||
                Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.WebGLPlayer ||
                Application.platform == RuntimePlatform.OSXWebPlayer ||
                Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.WindowsPlayer
                )
            {
                m_bCanUseActor = true;
            }
            else
            {
                m_bCanUseActor = false;
                DestoryCTActor();
            }
        }
        else 
        {
            m_bCanUseActor = true;
        }
    }

    void DestoryCTActor()
    {
        // Only each "CtActor" child is destroyed; the found parent object stays.
        GameObject[] kFindAll = IdentifyCTObjectMono.FindCTActorGameObject();
        foreach(GameObject kCT in kFindAll)
        {
            Destroy(kCT.transform.FindChild("CtActor").gameObject);
        }
    }


}
