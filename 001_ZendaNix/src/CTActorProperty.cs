/*
 * Stores an imported actor's settings as serialized component fields: state flags, paths, scale,
 * version and shader options. Unity does not serialize a List<int[]>, so Serialize copies
 * m_kXYZMap into an array of ZendaNix.CIntArr wrappers, and GetSerialize rebuilds the list from
 * that array after loading. Serialize must therefore run before the object is saved for the map to
 * survive.
 */
using UnityEngine;
using System.Collections.Generic;

public class CTActorProperty : MonoBehaviour
{
    [HideInInspector]
    public bool m_bIsAutoRunUpdated = false;

    [SerializeField]
    [HideInInspector] public bool m_bStateRegister = false;
    [HideInInspector][SerializeField] public bool m_bStateExtension = false;
    [HideInInspector] [SerializeField] public bool m_bStatePlugin = false;
    [HideInInspector] [SerializeField] public bool m_bStateMachine = false;

    [HideInInspector][SerializeField] public bool m_bDemo = false;

    [SerializeField]
    [HideInInspector] public float m_BaseDistance = 0;

    [SerializeField]
    [HideInInspector] public bool m_bShowActor = true;

    [SerializeField]
    [HideInInspector] public string m_sProjectPath = "";

    [HideInInspector]
    [SerializeField] public string m_kMainFolderPath = "";

    #region ResourcePath
    [HideInInspector]
    [SerializeField] public Vector3 m_kActorBaseScale = Vector3.one;

    /// <summary>
    /// The SerializeField attribute alone does not persist this list; m_aIntarr is its stored form.
    /// </summary>
    [SerializeField] public List<int[]> m_kXYZMap = new List<int[]>();
    [SerializeField] public List<string> m_kMeshNameMap = new List<string>();
    [SerializeField]
    [HideInInspector] public string m_kMeterialFolderPath  = "";

    [SerializeField]
    [HideInInspector] public string m_kTextureFolderPath = "";

    #endregion ResourcePath

    [SerializeField]
    [HideInInspector] public bool m_bCommandFoemEditor = false;
    [SerializeField]
    [HideInInspector] public bool m_bIsLightShader = false;

    /// <summary>
    /// Read by AvatarShaderControl, which treats the actor as old unless this is exactly "1.2".
    /// </summary>
    [HideInInspector]
    [SerializeField] public string m_kVersion = "";

    [SerializeField]
    private ZendaNix.CIntArr[] m_aIntarr;
    
    [SerializeField]
    [HideInInspector] public bool m_bIlluminatedShader = false;

    [HideInInspector]
    [SerializeField] public float m_fActorScale    = 1.0f;

    [SerializeField]
    [HideInInspector] public int m_nAnimationListCount = 0;

    public void Serialize()
    {
        // Reallocated on each call, so an empty list yields a zero-length array and any earlier
        // contents are dropped.
        m_aIntarr = new ZendaNix.CIntArr[m_kXYZMap.Count];
        
        for (int nLoop=0; nLoop<m_kXYZMap.Count; ++nLoop)
        {
            m_aIntarr[nLoop] = new ZendaNix.CIntArr();
            m_aIntarr[nLoop].iarr = m_kXYZMap[nLoop];
        }
    }

    public void GetSerialize()
    {
        // With nothing stored yet, the current list is kept. Otherwise it is cleared and refilled
        // in array order, and a null element would throw at .iarr.
        if (m_aIntarr == null)
        {
            return;
        }

        m_kXYZMap.Clear();
        
        for (int nLoop = 0; nLoop < m_aIntarr.Length; nLoop ++)
        { 
             m_kXYZMap.Add( m_aIntarr[nLoop].iarr );
        }
    }

    void OnDestroy()
    {

    }
}
