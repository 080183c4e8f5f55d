/// <summary>
/// Declares the shared static text fields: folder names, resource paths, progress-bar and status
/// labels, and error messages. None has an initializer here, so each one reads as null until some
/// code assigns it.
/// </summary>
public class CTPluginStrings
{
    /**
     *@brief folder
     */

    public static string CTPLUGIN_ANIMATIONFOLDER;
    public static string CTPLUGIN_AUDIOFOLDER;
    public static string CTPLUGIN_MATERIALFOLDER;
    public static string CTPLUGIN_RESOURCEFOLDER;
    public static string CTPLUGIN_EDITORRESOURCEFOLDER;

    /**
     *@brief Path
     */
    public static string CTPLUGIN_CTRESOURCEPATH;
    /// <summary>
    /// Names are used exactly as spelled, including METERIAL, so any code that refers to these
    /// fields must use the same spelling.
    /// </summary>
    public static string CTPLUGIN_MATERIALFOLDER_METERIAL;
    public static string CTPLUGIN_MATERIALFOLDER_TEXTURE;
    public static string CTPLUGIN_RESOURCE_MESH;
    public static string CTPLUGIN_RESOURCE_MAT;
    public static string CTPLUGIN_RESOURCE_TEXTURE;

    /**
     *@brief Actor Status
     */
    public static string CTPLUGINPROGRESSBARTITLE;
    public static string CTPLUGIN_LOADACTOR;
    public static string CTPLUGIN_LOADMOTION;
    public static string CTPLUGIN_LOADSCRIPT;
    public static string CTPLUGIN_SVAEMATERIAL;
    public static string CTPLUGIN_DONE;

    /**
     *@brief Log out Wrong
     */
    public static string CTPLUGIN_NOTSUPPORTINPLAYMODE;
    public static string CTPLUGIN_PARSEERROR;
    public static string CTPLUGIN_MISSANIMAITON;
    public static string CTTOOLKIT_EDITIONERROR;
    public static string CTTOOLKIT_VALIDATEERROR;
    public static string CTPLUGIN_INTERNAL_ERROR;
    public static string CTUBA_ADDANIMATIONERROR;
    public static string CTUBA_CANNOTFINDPATH;
    public static string CTBLINKCONTROL_ERROR;
    public static string CTPLUGIN_CANTFINDAUDIO;
    public static string CTPLUGIN_SHOWACTORERROR;


    /// <summary>
    /// Grouped apart from the error block above, but it is otherwise declared the same way, with no
    /// value here.
    /// </summary>
    public static string CTPLUGIN_UNVALIDUSE;
}
