/*
 * Holds per-avatar shader flags and a z-depth value for other code to read and set. Awake also
 * runs in the editor because of ExecuteInEditMode. It marks the avatar as old-version unless its
 * actor property reports version "1.2".
 */
using UnityEngine;

[ExecuteInEditMode]
public class AvatarShaderControl : MonoBehaviour
{
    [SerializeField]
    private bool m_bIlluminatedShader = false;

    [SerializeField]
    private bool m_bIsPreview = false;

    [SerializeField]
    private bool m_bIsOldVersion = false;

    [SerializeField]
    private CTActorProperty m_kCTProperty;
    [SerializeField]
    private float m_fzDepth = 0.05f;
     
    private void EnableChecker( CTActorProperty kCTProperty )
    {
        // A missing property counts as old. Any other string, including "1.2.0" or an empty
        // m_kVersion, also sets the flag, because only an exact "1.2" match clears it.
        if ( kCTProperty == null || kCTProperty.m_kVersion != "1.2" )
        {
            m_bIsOldVersion = true;
        }
        else
        {
            m_bIsOldVersion = false;
        }
    }

    private void Awake()
    {
        if ( m_kCTProperty == null )
        {
            m_kCTProperty = GetComponent<CTActorProperty>();
        }

        EnableChecker( m_kCTProperty );
    }

    #region Function

    public bool IsIlluminatedShder
    {
        get { return m_bIlluminatedShader; }
        set { m_bIlluminatedShader = value; }
    }

    public float ZDepth
    {
        get { return m_fzDepth;  }
        set { m_fzDepth = value; }
    }

    public bool IsPreview
    {
        get { return m_bIsPreview;  }
        set { m_bIsPreview = value; }
    }

    public bool IsOldVersion
    {
        get { return m_bIsOldVersion;  }
        set { m_bIsOldVersion = value; }
    }
    #endregion

}
