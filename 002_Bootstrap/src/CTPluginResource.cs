/*
 * Holds the editor's display text as static string fields grouped by the tab or dialog that uses
 * them, and loads editor textures from Resources through a name-keyed cache. None of the strings
 * has an initializer, so each stays null until other code assigns it. Texture lookup tries a
 * shared folder first, then a subfolder chosen by InternalEditorUtility.HasPro().
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditorInternal;

/// <summary>
/// Derives from MonoBehaviour yet declares only static members, so every field and the texture
/// loader are used without an instance.
/// </summary>
public class CTPluginResource : MonoBehaviour
{

    //general
    #region General
    public static string CTPLUGIN_SN;
    /// <summary>
    /// Being static, each string is shared process-wide; any assignment is seen by every reader
    /// until the next assignment.
    /// </summary>
    public static string LINKCOUNT_CRAZYTALK;
    public static string LINKCOUNT_REGISTER;
    public static string LINKCOUNT_BUYSEATS;
    public static string LINKCOUNT_DEAVTIVATE;
    public static string LINKCOUNT_TUTORIAL;
    public static string LINKCOUNT_BUY;
    public static string LINKCOUNT_HELP;



    public static string CTPLUGIN_VERSION;

    public static string CTPLUGIN_FREEVERSION;
    public static string CTPLUGIN_PAIDVERSION;

    public static string CTPLUGIN_WINDOW;
    public static string CTPLUGIN_SELECTFILE;
    public static string CTPLUGIN_LOGTAB;
    public static string CTPLUGIN_LOADTAB;
    public static string CTPLUGIN_MOTIONTAB;
    public static string CTPLUGIN_GAMEVIEWMODE;
    public static string CTPLUGIN_PAGEMODE;
    public static string CTPLUGIN_OFF;

    #endregion
    //LoginTab
    #region LoginTab
    public static string CTPLUGIN_LOGTAB_ID;
    public static string CTPLUGIN_LOGTAB_PASSWORD;
    public static string CTPLUGIN_LOGTAB_RESISTINFO;
    public static string CTPLUGIN_LOGTAB_BRIEF;
    public static string CTPLUGIN_LOGTAB_WELCOME;
    public static string CTPLUGIN_LOGTAB_NOTE;
    public static string CTPLUGIN_LOGTAB_NOTE1;
    public static string CTPLUGIN_LOGTAB_NOTEFREE;
    public static string CTPLUGIN_LOGTAB_NOTEPAID;
    public static string CTPLUGIN_LOGTAB_LOGIN;
    public static string CTPLUGIN_LOGTAB_CONNECTING;
    public static string CTPLUGIN_LOGTAB_LOGOUT;
    public static string CTPLUGIN_LOGTAB_REGIST;
    public static string CTPLUGIN_LOGTAB_TUTORIAL;
    public static string CTPLUGIN_LOGTAB_HELP;
    public static string CTPLUGIN_LOGTAB_BUY;
    public static string CTPLUGIN_LOGTAB_DEMO; 



    #endregion
    //LoadTab
    #region LoadTab
    public static string CTPLUGIN_LOADTAB_WARNING; 
    public static string CTPLUGIN_LOADTAB_SELECTLAYER;
    public static string CTPLUGIN_LOADTAB_ADDPROJECT;
    public static string CTPLUGIN_LOADTAB_ADDPROJECTPS;
    public static string CTPLUGIN_LOADTAB_ACTORNAME;
    public static string CTPLUGIN_LOADTAB_FOLDENAME;     
    public static string CTPLUGIN_LOADTAB_FOLDERPATH;
    public static string CTPLUGIN_LOADTAB_VISIBILITY; 
    public static string CTPLUGIN_LOADTAB_SHOWACTOR;    
    public static string CTPLUGIN_LOADTAB_LIGHTSHADER;

	public static string CTPLUGIN_LOADTAB_SCALEDEPTH;
    public static string CTPLUGIN_LOADTAB_LOOKATMODE;
	public static string CTPLUGIN_LOADTAB_LOOKATSTRENGTH;

    public static string CTPLUGIN_LOADTAB_PREVIEWLOOKAT;
    public static string CTPLUGIN_LOADTAB_EDITACTORPOS;
    public static string CTPLUGIN_LOADTAB_X;
    public static string CTPLUGIN_LOADTAB_Y;
    public static string CTPLUGIN_LOADTAB_SCALE;
    public static string CTPLUGIN_LOADTAB_ACTORDEPTH;
    #endregion


    //animationTab
    #region motionTab
    public static string CTPLUGIN_MOTIONTAB_WARNING;
    public static string CTPLUGIN_MOTIONTAB_LOADANIMATION;
    public static string CTPLUGIN_MOTIONTAB_LOADANIMATIONPS; 
    public static string CTPLUGIN_MOTIONTAB_ANIMATIONLIST;
    public static string CTPLUGIN_MOTIONTAB_IMPORTFILES;
    public static string CTPLUGIN_MOTIONTAB_ANIMATION;
    #endregion

    #region Error message	
    /// <summary>
    /// Dialog, error and progress texts; like the groups above they start as null, so readers see
    /// null until the strings are assigned.
    /// </summary>
    public static string CTPLUGIN_DIALOGUETITE;
    public static string CTPLUGIN_STRUCTERROR;
    public static string CTPLUGIN_REPLACE;        
    public static string CTPLUGIN_FREEUSERWARNING;
    public static string CTPLUGIN_FREEUSERWARNING3;
    public static string CTPLUGIN_FREEUSERWARNING2;     
    public static string CTPLUGIN_REMINDTOLOGIN;
    public static string CTPLUGIN_LOGINFAIL_CONECTERROR;
    public static string CTPLUGIN_LOGINFAIL_CONECTERRORWEB;
    public static string CTPLUGIN_LOGINFAIL_LOGINERROR;
    public static string CTPLUGIN_LOGINFAIL_LOGINERROR2;
    public static string CTPLUGIN_OK;
    public static string CTPLUGIN_BUY;
    public static string CTPLUGIN_DEACTIVATE;
    public static string CTPLUGIN_CLOSE;
    public static string CTPLUGIN_EMAILFORMATERROR;
    public static string CTPLUGIN_EMPTYID;
    public static string CTPLUGIN_EMPTYPW;
    public static string CTPLUGIN_LOGINFREEUSER;

    public static string CTPLUGIN_PREVIEWWARNNING;
    public static string CTPLUGIN_RESOURCEMISSING;
    public static string CTPLUGIN_PARSEERROR1;

    public static string CTPLUGIN_LOADPROGRESS_DONE;
    public static string CTPLUGIN_LOADPROGRESS_ACTOR;
    public static string CTPLUGIN_LOADPROGRESS_ACTOR_PREPARE;
    public static string CTPLUGIN_LOADPROGRESS_AUDIO;
    public static string CTPLUGIN_LOADPROGRESS_MOTION;
    public static string CTPLUGIN_LOADPROGRESS_SCRIPT;
    public static string CTPLUGIN_LOADPROGRESS_MATERIAL;
    public static string CTPLUGIN_LOADPROGRESS_MATERIAL_TEXTURE;

    public static string CTPLUGIN_SAVEPROGRESS_DONE;
    public static string CTPLUGIN_SAVEPROGRESS_AUDIO;
    public static string CTPLUGIN_SAVEPROGRESS_ANIMATION;
    public static string CTPLUGIN_SAVEPROGRESS_MATERIAL;
	public static string CTPLUGIN_SAVEPROGRESS_MATERIAL_TEXTURE;
	public static string CTPLUGIN_SAVEPROGRESS_MATERIAL_CONVERT_TEXTURE;

	public static string CTPLUGIN_SAVEPROGRESS_MESH;
	public static string CTPLUGIN_SAVEPROGRESS_SKINMESH;

    public static string CTPLUGIN_ANIMATIONERROR;
    public static string CTPLUGIN_PATHMISS;
    public static string CTPLUGIN_LOOKATMISS;
    public static string CTPLUGIN_UNKNOWNERROR;

    #region demo
    public static string CTPLUGIN_SAVEDEMO;
    public static string CTPLUGIN_DOWNLOADDEMO;
    public static string CTPLUGIN_DEMONAME;
    public static string CTPLUGIN_DEMOEXT;
	#endregion

	public static string CTPLUGIN_SHADERCONTROL_WARNING;
    #endregion
    /// <summary>
    /// Cache shared by all callers. Only textures that loaded are stored, so a missing name is
    /// looked up again on every call.
    /// </summary>
    static Dictionary<string, Texture2D> m_kTaxtures = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Returns the cached texture if there is one. Otherwise it loads
    /// CTResources/Editor/&lt;name&gt; and, if that is missing, the Pro or Free subfolder. Example:
    /// "icon" is tried as CTResources/Editor/icon, then as CTResources/Editor/Pro/icon or
    /// CTResources/Editor/Free/icon.
    /// </summary>
    public static Texture2D GetResourceTexture(string kName)
    {
        if( m_kTaxtures.ContainsKey(kName) )
        {
            return m_kTaxtures[kName];
        }
        // Resources.Load takes the path inside a Resources folder without a file extension. The
        // as-cast yields null both when the asset is missing and when it is not a Texture2D.
        Texture2D texure = Resources.Load("CTResources/Editor/" + kName) as Texture2D;
		if( null == texure ) 
		{
			// The fallback folder depends on InternalEditorUtility.HasPro(), so the same name can
			// resolve to different images in different editors.
			if (InternalEditorUtility.HasPro())
			{
	            texure = Resources.Load("CTResources/Editor/Pro/" + kName) as Texture2D;
			}
			else
			{
	            texure = Resources.Load("CTResources/Editor/Free/" + kName) as Texture2D;
			}
		}
        // Unity's implicit bool check rejects null textures. The ContainsKey test above means Add
        // never receives a duplicate key.
        if (texure)
        {
            m_kTaxtures.Add(kName, texure);                
        }
        // Null is returned when none of the tried paths holds a texture, so callers must handle a
        // missing image.
        return texure;
    }
}
