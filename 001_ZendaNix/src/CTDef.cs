/*
 * Gathers shared constants for the actor pipeline: host names, version text, scene tags, object
 * and bone names, shader names, layer numbers, and enums for file types, editions and targets.
 * Every field is public static but neither readonly nor const, so any code can reassign a value at
 * run time and every later reader sees the change. Names here must match scene objects, tags and
 * shaders exactly, including case, spaces and ".001" suffixes, because string comparison and
 * Transform.Find match nothing on any difference.
 */
using UnityEngine;

internal class CTDef
{
    public static string[] RL_SERVER_HOST = { "files2.vendor.example", "files3.vendor.example" };
    public static string CT_WEBPLAYER_VER = "";

    /// <summary>
    /// This is not the value AvatarShaderControl checks. That check compares
    /// CTActorProperty.m_kVersion with the literal "1.2", so changing this string does not affect
    /// the old-version flag.
    /// </summary>
    public static string RLVERSION = "1.2.0";
    public static string RLWebUrl = "";

    /// <summary>
    /// Because "_morph" begins with "_m", a substring test for RLMorphTag also matches every name
    /// carrying RLMorphMesh.
    /// </summary>
    public static string RLMorphMesh = "_morph";
    public static string RLMorphTag = "_m";


    public static int CT7SPEEDCONVERT = 1000;
    public static int RL_CT_TOTAL_NODES = 1242;
    public static byte RL_PRODUCT_ICLONE = 0;
    public static byte RL_PRODUCT_CT7 = 1;

    /// <summary>
    /// MainCamera and Player are Unity's built-in tags. The others must exist in the project's tag
    /// list, or assigning or comparing them raises an error.
    /// </summary>
    public static string RL_TAG_GUI = "RL_GUI";
    public static string RL_TAG_RLROOT = "RLRoot";
    public static string RL_TAG_CTROOT = "CTRoot";
    public static string RL_TAG_CAMERA = "MainCamera";
    public static string RL_TAG_PLAYER = "Player";
    public static string RL_TAG_FG = "FG";
    public static string RL_TAG_BG = "BG";
    public static string RL_TAG_MESH = "Mesh";
    public static string RL_TAG_SKINMESH = "SkinMesh";
    public static string RL_NODE_WMK = "WatermarkTexture";
    public static string RL_NODE_GUI = "SELLADEX_GUI";
    public static string CT_PROJECT_HEADER = "CrazyTalkProject";
    public static string CT_ACTOR_HEADER = "CrazyTalkModel";
    public static string CT_MOTION_HEADER = "CrazyTalkMotion";
    public static string CT_AUDIO_HEADER = "Audio Clip";
    /// <summary>
    /// Sixteen exact strings. "face_adger_mesh_l.001" here does not cover "face_adger_mesh_l", and
    /// "face_adger_mesh" is absent because it sits only in CT_SKINMESH_OBJ. "_MeshBG" repeats
    /// CT_MESH_BACKGROUND as a separate literal that will not follow that field if it changes.
    /// </summary>
    public static string[] CT_MESH_OBJ = new string[]
    {
        "face_adger_eyebrow",
        "face_adger_throat",
        "face_adger_eyeball",
        "face_adger_eyelashBfd",
        "face_adger_teeth",
        "face_adger_make_up",
        "face_adger_mouth_mask",
        "face_adger_eye_mask",
        "face_adger_eyelashAfd",
        "body_spring",
        "face_adger_mesh_light",
        "face_adger_mesh_shadow",
        "face_adger_mesh_l.001",
        "face_adger_eyewhite",
        "_MeshBG",
        "_MeshFG"
    };

    /// <summary>
    /// One entry, the same text as CT_MESH_FACE.
    /// </summary>
    public static string[] CT_SKINMESH_OBJ = new string[]
    {
        "face_adger_mesh",
    };


    public static string CT_CTM_ROOT        = "CTM_Root";
    public static string CT_SPRITE_ROOT = "Root";
    public static string CT_ACTOR_ROOT = "face_adger_skin";
    public static string CT_MESH_BACKGROUND = "_MeshBG";
    public static string CT_MESH_FACE = "face_adger_mesh";
    /// <summary>
    /// The upper and lower teeth differ only by the ".001" suffix, so a StartsWith test on the
    /// upper name also catches the lower one.
    /// </summary>
    public static string CT_MESH_TEETH_UP = "face_adger_teeth";
    public static string CT_MESH_TEETH_DOWN = "face_adger_teeth.001";
    // For the folder process
    public static string CT_MOTION_SCRIPT = "Script";
    public static string CT_MOTION_IDLE = "Idle";
    public static string CT_MOTION_SPRITE = "SpriteMotion";
    // CT_MOTION_SCRIPT == animation layer is 0 and CT_MOTION_IDLE == animation layer is 1 
    public static int CT_MOT_LAYER_SCRIPT = 0;
    /// <summary>
    /// Index 1 sits above CT_MOT_LAYER_SCRIPT's 0. These are plain ints, so nothing ties them to
    /// the folder names above if either changes.
    /// </summary>
    public static int CT_MOT_LAYER_IDLE = 1;
    /// <summary>
    /// Channel names compared as strings; the space in "Bone Pose" is part of the value.
    /// </summary>
    public static string CT_DEFORM_CHANNEL = "Deformer";
    public static string CT_BONEPOSE_CHANNEL = "Bone Pose";

    /// <summary>
    /// Implicit values run 0 to 4 in declaration order, so UCT_IDLE is 4. Inserting a member shifts
    /// every later value and changes what any stored number maps to.
    /// </summary>
    public enum EFileType
    {
        UCT_PROJECT = 0,
        UCT_MODEL,
        UCT_MOTION,
        UCT_SCRIPT,
        UCT_IDLE
    }
    /// <summary>
    /// Explicit values, so reordering the members leaves their numbers unchanged.
    /// </summary>
    public enum EUnityDataID
    {
        CT_UNITY_EDITION = 0x1010000,
        CT_UNITY_TARGET = 0x1020000,
        CT_UNITY_FILEPATH = 0x1030000,
    }
    /// <summary>
    /// Implicit values: CT_UNITY_STD 0, CT_UNITY_PRO 1, CT_UNITY_TRAIL 2, CT_UNITY_EXTTRAILPREVIEW
    /// 3.
    /// </summary>
    public enum EUnityEDTION
    {
        CT_UNITY_STD = 0,
        CT_UNITY_PRO,
        CT_UNITY_TRAIL,
        CT_UNITY_EXTTRAILPREVIEW
    }
    /// <summary>
    /// Written out explicitly, though they equal the implicit order 0 to 4.
    /// </summary>
    public enum EUnityTarget
    {
        CT_DEVICE_WEBPREVIEW = 0,
        CT_DEVICE_CLOUD = 1,
        CT_DEVICE_EXTENSION = 2,
        CT_DEVICE_EXTPREVIEW = 3,
        CT_DEVICE_CTPLUGINDEMO =4
    }

    // For the mouse operation
    public static float RL_MOUSE_SENSX = 15f;
    /// <summary>
    /// Both axes share the value 15; as non-readonly statics, either can be changed on its own at
    /// run time.
    /// </summary>
    public static float RL_MOUSE_SENSY = 15f;

    // For the shader name
    public static string RL_SHADER_ST_OPACITY = "RL/SurfaceShader/AlphaFullyLit";
    /// <summary>
    /// Shader names in the form Shader.Find takes. Shader.Find returns null for a shader missing
    /// from the build, so each named shader must be included or referenced by a material.
    /// </summary>
    public static string RL_SHADER_ST_OPACITY_DEP = "RL/SurfaceShader/AlphaFullyLitDep";
    public static string RL_SHADER_ST_MASK = "RL/SurfaceShader/AlphaFullyLitMask";
    public static string RL_SHADER_SOFTOPACITY_DEP = "RL/NoShader/SoftOpacityDep";
    public static string RL_SHADER_OPACITY = "RL/SurfaceShader/Opacity";
    public static string RL_SHADER_OPACITY_DEP = "RL/SurfaceShader/OpacityDep";
    public static string RL_SHADER_TRANSPARENT_DEP = "RL/NoShader/TransparentDep";
    // For the lit shared material. 
    public static string RL_LITSHADER_EYELIGHT = "RL/LitShader/EyelashLight"; 
    public static string RL_LITSHADER_EYEWHITE = "RL/LitShader/EyeballLit";
    public static string RL_LITSHADER_EYELASH = "RL/LitShader/EyelashLit";
    /// <summary>
    /// FACE and THROAT name the same shader. The unlit, demo unlit and demo lit sets repeat this
    /// pairing.
    /// </summary>
    public static string RL_LITSHADER_FACE = "RL/LitShader/SkinLit";
    public static string RL_LITSHADER_THROAT = "RL/LitShader/SkinLit";
    public static string RL_LITSHADER_TEETH = "RL/LitShader/UnifiedLitBF";
    public static string RL_LITSHADER_EYESHADOW = "RL/LitShader/EyeShadow";
    public static string RL_LITSHADER_MAKE_UP = "RL/LitShader/MakeupLit";
    // For the unlit shared material.
    public static string RL_UNLITSHADER_EYELIGHT = "RL/UnlitShader/EyelashNoLit";
    public static string RL_UNLITSHADER_EYEWHITE = "RL/UnlitShader/EyeballUnlit";
    public static string RL_UNLITSHADER_EYELASH = "RL/UnlitShader/EyelashUnlit";
    public static string RL_UNLITSHADER_FACE = "RL/UnlitShader/SkinUnlit";
    public static string RL_UNLITSHADER_THROAT = "RL/UnlitShader/SkinUnlit";
    public static string RL_UNLITSHADER_TEETH = "RL/UnlitShader/UnifiedUnlit";
    public static string RL_UNLITSHADER_EYESHADOW = "RL/UnlitShader/EyeShadowNoLit";
    public static string RL_UNLITSHADER_MAKE_UP = "RL/UnlitShader/MakeupUnlit";
    // For the demo mode unlit shader material.
    public static string RL_FREE_UNLITSHADER_EYELIGHT = "RL/UnlitShader/EyelashNoLitLLD";
    /// <summary>
    /// Every demo unlit name ends in "LLD". The eyelight and eyeshadow entries lack the "Free_"
    /// prefix that the other six carry.
    /// </summary>
    public static string RL_FREE_UNLITSHADER_EYEWHITE = "RL/UnlitShader/Free_EyeballUnlitLLD";
    public static string RL_FREE_UNLITSHADER_EYELASH = "RL/UnlitShader/Free_EyelashUnlitLLD";
    public static string RL_FREE_UNLITSHADER_FACE = "RL/UnlitShader/Free_SkinUnlitLLD";
    public static string RL_FREE_UNLITSHADER_THROAT = "RL/UnlitShader/Free_SkinUnlitLLD";
    public static string RL_FREE_UNLITSHADER_TEETH = "RL/UnlitShader/Free_UnifiedUnlitLLD";
    public static string RL_FREE_UNLITSHADER_EYESHADOW = "RL/UnlitShader/EyeShadowNoLitLLD";
    public static string RL_FREE_UNLITSHADER_MAKE_UP = "RL/UnlitShader/Free_MakeupUnlitLLD";
    // For the demo mode lit shader material.
    public static string RL_FREE_LITSHADER_EYELIGHT     = "RL/LitShader/EyelashNoLit";
    /// <summary>
    /// Only EYELIGHT and TEETH differ from the non-demo lit set: "EyelashNoLit" against
    /// "EyelashLight", and "UnifiedLit" against "UnifiedLitBF". The other six name the same
    /// shaders.
    /// </summary>
    public static string RL_FREE_LITSHADER_EYEWHITE     = "RL/LitShader/EyeballLit";
    public static string RL_FREE_LITSHADER_EYELASH      = "RL/LitShader/EyelashLit";
    public static string RL_FREE_LITSHADER_FACE         = "RL/LitShader/SkinLit";
    public static string RL_FREE_LITSHADER_THROAT       = "RL/LitShader/SkinLit";
    public static string RL_FREE_LITSHADER_TEETH        = "RL/LitShader/UnifiedLit";
    public static string RL_FREE_LITSHADER_EYESHADOW    = "RL/LitShader/EyeShadow";
    public static string RL_FREE_LITSHADER_MAKE_UP      = "RL/LitShader/MakeupLit";

    // For the imported script mesh
    public static string RL_MESH_ANIMATION_MAP = "_anim";
    /// <summary>
    /// The range 0 to 31 matches Unity's 32 layers, and 27 and 28 lie inside it. As a camera
    /// culling mask bit, layer 27 is 1 &lt;&lt; 27 = 134217728.
    /// </summary>
    public static int RL_LAYER_MAX = 31;
    public static int RL_LAYER_MIN = 0;
    public static int RL_LAYER_WATERMARK = 27;
    public static int RL_LAYER_FOREGROUND = 28;

    // For the RC4 password
    public static string RL_RC4_PASSWORD    = "YOUR_RC4_PASSWORD";

    // For the Bone Path
    public static string BONEPATH_HEAD          =    "Base/head";
    /// <summary>
    /// Slash-separated paths below "Base", the form Transform.Find accepts for a nested child. Each
    /// segment must match a child name exactly.
    /// </summary>
    public static string BONEPATH_EYEBALL_R     =    "Base/head/Eye_R";
    public static string BONEPATH_EYEBALL_L     =    "Base/head/Eye_L";
    public static string BONEPATH_EYEBALLW_R    =    "Base/head/Pivot_EyeWhite_R";
    public static string BONEPATH_EYEBALLW_L    =    "Base/head/Pivot_EyeWhite_L";
    public static string BONEPATH_TEETH_UP      =    "Base/head/Teeth_Up";
    public static string BONEPATH_TEETH_DOWN    =    "Base/head/Teeth_Down";
    public static string BONEPATH_EYEBROW_L     =    "Base/head/lft_eyebrow_pivot";
    public static string BONEPATH_EYEBROW_R     =    "Base/head/rt_eyebrow_pivot";
    public static string BONEPATH_EYELID_LUP    =    "Base/head/eyelid_left_top_pivot";
    public static string BONEPATH_EYELID_RUP    =    "Base/head/eyelid_right_top_pivot";
    public static string BONEPATH_EYELID_LDOWN     =    "Base/head/eyelid_left_bottom_pivot";
    public static string BONEPATH_EYELID_RDOWN    =      "Base/head/eyelid_right_bottom_pivot";
    /// <summary>
    /// Each tongue path adds one segment. CP58 ends at Tongue02, CP57 at Tongue03, and so on down
    /// to CP53 at Tongue07; CP82 through CP85 then continue from Tongue08 to Tongue11.
    /// </summary>
    public static string BONEPATH_CP53             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04/Tongue05/Tongue06/Tongue07";
    public static string BONEPATH_CP54             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04/Tongue05/Tongue06";
    public static string BONEPATH_CP55             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04/Tongue05";
    public static string BONEPATH_CP56             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04";
    public static string BONEPATH_CP57             = "Base/head/Tongue01/Tongue02/Tongue03";
    public static string BONEPATH_CP58             = "Base/head/Tongue01/Tongue02";
    public static string BONEPATH_CP82             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04/Tongue05/Tongue06/Tongue07/Tongue08";
    public static string BONEPATH_CP83             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04/Tongue05/Tongue06/Tongue07/Tongue08/Tongue09";
    public static string BONEPATH_CP84             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04/Tongue05/Tongue06/Tongue07/Tongue08/Tongue09/Tongue10";
    public static string BONEPATH_CP85             = "Base/head/Tongue01/Tongue02/Tongue03/Tongue04/Tongue05/Tongue06/Tongue07/Tongue08/Tongue09/Tongue10/Tongue11";
    /// <summary>
    /// CP35 and CP21 below hold the same path to ext_eyebrow_L, and CP38 and CP07 the same path to
    /// ext_eyebrow_R, so each pair resolves to one transform.
    /// </summary>
    public static string BONEPATH_CP29             = "Base/head/int_eyebrow_L";
    public static string BONEPATH_CP32             = "Base/head/int_eyebrow_R";
    public static string BONEPATH_CP35             = "Base/head/ext_eyebrow_L";
    public static string BONEPATH_CP38             = "Base/head/ext_eyebrow_R";
    /// <summary>
    /// This path starts at "Base/body" rather than "Base/head", and BONEPATH_CTMROOT starts at
    /// "Character", so both resolve under different parents from the head bones.
    /// </summary>
    public static string BONEPATH_FACE             = "Base/body/face";
    public static string BONEPATH_CTMROOT          = "Character/Origin";

    /// <summary>
    /// Paths under avatar_general_outline. For eyeballs, eye whites, lights, shadows and the lower
    /// teeth, the second object adds ".001". For eye masks and eyelashes, the left name carries
    /// "_l" and the right has no suffix.
    /// </summary>
    public static string MESHPATH_EYEBALL_L        = "avatar_general_outline/face_adger_eyeball";
    public static string MESHPATH_EYEBALLW_L       = "avatar_general_outline/face_adger_eyewhite";
    public static string MESHPATH_EYEBALLL_L       = "avatar_general_outline/face_adger_mesh_l";
    public static string MESHPATH_EYEBALL_R        = "avatar_general_outline/face_adger_eyeball.001";
    public static string MESHPATH_EYEBALLW_R       = "avatar_general_outline/face_adger_eyewhite.001";
    public static string MESHPATH_EYEBALLL_R       = "avatar_general_outline/face_adger_mesh_l.001";
    public static string BONEPATH_CP21             = "Base/head/ext_eyebrow_L";
    public static string BONEPATH_CP07             = "Base/head/ext_eyebrow_R";
    public static string MESHPATH_TEETH_UP         = "avatar_general_outline/face_adger_teeth";
    public static string MESHPATH_TEETH_DOWN       = "avatar_general_outline/face_adger_teeth.001";
    public static string MESHPATH_MAKE_UP          = "avatar_general_outline/face_adger_make_up";
    public static string MASKPATH_MOUTH_MASK       = "avatar_general_outline/face_adger_mouth_mask";
    public static string MASKPATH_EYE_MASK_L       = "avatar_general_outline/face_adger_eye_mask_l";
    public static string MASKPATH_EYE_MASK_R       = "avatar_general_outline/face_adger_eye_mask";
    /// <summary>
    /// The only mesh path here outside avatar_general_outline.
    /// </summary>
    public static string MESHPATH_THROAT           = "MeshBody/Body_Connector/face_adger_throat";
    public static string MESHPATH_EYELASHBACK_L    = "avatar_general_outline/face_adger_eyelashBfd_l";
    public static string MESHPATH_EYELASHBACK_R    = "avatar_general_outline/face_adger_eyelashBfd";
    public static string MESHPATH_EYELASHFRONT_L   = "avatar_general_outline/face_adger_eyelashAfd_l";
    public static string MESHPATH_EYELASHFRONT_R   = "avatar_general_outline/face_adger_eyelashAfd";
    public static string MESHPATH_EYEBALLLIGHT_L   = "avatar_general_outline/face_adger_mesh_light";
    public static string MESHPATH_EYEBALLLIGHT_R   = "avatar_general_outline/face_adger_mesh_light.001";
    public static string MESHPATH_EYEBALLSHADOW_L  = "avatar_general_outline/face_adger_mesh_shadow";
    public static string MESHPATH_EYEBALLSHADOW_R  = "avatar_general_outline/face_adger_mesh_shadow.001";

    public static string UNDO_SHADERCONTROLER = "Shader Controller";
}
