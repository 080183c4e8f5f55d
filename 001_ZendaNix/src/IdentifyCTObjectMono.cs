/*
 * Recognizes the parts of a character rig in a Unity scene by the components they carry and
 * prepares them for rendering. An actor has both CTPluginAPI and CTActorProperty, a camera has
 * RLCameraControl, and a mesh or background object has RLMeshEffectControl plus a MeshRenderer.
 * The finder methods walk a hierarchy or the whole scene with these tests.
 * CheckShaderTypeAndProperty chooses the lit or unlit variant, and ChangeShader then swaps
 * shaders, render queues and stencil mask IDs according to each renderer's name. Mask IDs in 0–255
 * are lent and returned through one static table. ResetMaskID instead picks IDs that no other
 * actor in the scene holds, and SetStencilRefID writes them.
 */
using UnityEngine;

public class IdentifyCTObjectMono : MonoBehaviour
{
    /// <summary>
    /// Created on the first QueryAndBorrowMaskID call with keys 0–255, where true means lent out.
    /// It is static, so every caller shares it until the app domain reloads.
    /// </summary>
    private static System.Collections.Generic.Dictionary<int, bool> kStencilIDCheckList;
    /// <summary>
    /// Returns false only when the property component is missing, using Unity's bool conversion. In
    /// every other case it rewrites the actor's shaders and returns true.
    /// </summary>
    public static bool CheckShaderTypeAndProperty(GameObject kActor, CTActorProperty kProperty, bool bD3D11Used)
    {
        if (!kProperty)
            return false;

        if (kProperty.m_bIlluminatedShader)
            ChangeToLightShaderPath(kActor, bD3D11Used);
        else
            ChangeToUnLightShaderPath(kActor, bD3D11Used);

        return true;
    }

    /// <summary>
    /// The root must contain an actor that has a parent, and each mesh object checked must have a
    /// parent, because both parents are dereferenced. The method returns the first mesh object that
    /// shares the actor's parent.
    /// </summary>
    public static GameObject FindCTBackGroundGameObject(GameObject kTestRoot)
    {
        GameObject kBackground = null;
        //Find Actor first
        GameObject kActor = FindCTActorGameObjectFromRoot(kTestRoot);

        //find the draw actor BG out
        //使用遍历的方式获取.
        Transform[] aAllTransform = kTestRoot.GetComponentsInChildren<Transform>();
        // GetComponentsInChildren lists the root first and then its descendants depth-first, so
        // the earliest match in that order wins.
        foreach (Transform kAToB in aAllTransform)
        {
            if (IdentifyCTMeshObj(kAToB.gameObject))
            {
                if (kAToB.parent.gameObject.Equals(kActor.transform.parent.gameObject))
                {
                    kBackground = kAToB.gameObject;
                    break;
                }
            }
        }
        return kBackground;
    }

    /// <summary>
    /// By default GetComponentsInChildren skips inactive objects, so a disabled camera object is
    /// never returned. Returns null when no camera matches.
    /// </summary>
    public static Camera FindCTCameraFormmRoot(GameObject kRoot)
    {
        //使用遍历的方式获取.
		Camera[] aAllCamera = kRoot.GetComponentsInChildren<Camera>();
        foreach (Camera kAToB in aAllCamera)
        {
            if (IdentifyCTCamera(kAToB.gameObject))
            {
                return kAToB;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for a null root or when no descendant, including the root itself, passes
    /// IdentifyCTActor.
    /// </summary>
    public static GameObject FindCTActorGameObjectFromRoot(GameObject kTestRoot)
    {
        if (kTestRoot == null)
            return null;

        GameObject kObj = null;
        //使用遍历的方式获取.
        Transform[] aAllTransform = kTestRoot.GetComponentsInChildren<Transform>();
        foreach (Transform kAToB in aAllTransform)
        {
            if (IdentifyCTActor(kAToB.gameObject))
            {
                kObj = kAToB.gameObject;
                break;
            }
        }

        return kObj;
    }

    /// <summary>
    /// Scans every active object in the loaded scenes, so the cost grows with scene size.
    /// ResetMaskID uses this to find the other actors.
    /// </summary>
    public static GameObject[] FindCTActorGameObject()
    {
        System.Collections.Generic.List<GameObject> kList = new System.Collections.Generic.List<GameObject>();
        GameObject[] aAllObj = FindObjectsOfType<GameObject>();
        foreach (GameObject kAToB in aAllObj)
        {
            if (IdentifyCTActor(kAToB))
                kList.Add(kAToB);
        }
        return kList.ToArray();
    }

    /// <summary>
    /// Applies the same test as IdentifyCTMeshObj.
    /// </summary>
    static public bool IdentifyCTBackGroundObj(GameObject kTestGameObj)
    {
        if (kTestGameObj == null)
            return false;

        if (kTestGameObj.GetComponent<ZendaNix.RLMeshEffectControl>())
        {
            if (kTestGameObj.GetComponent<MeshRenderer>())
            {
                return true;
            }
        }
        return false;

    }
    /// <summary>
    /// Counts actors and cameras only; mesh and background objects return false.
    /// </summary>
    static public bool IdentifyCTGameObj(GameObject kTestGameObj)
    {
        if (kTestGameObj == null)
            return false;

        if (IdentifyCTActor(kTestGameObj) ||
            IdentifyCTCamera(kTestGameObj))
        {
            return true;
        }
        return false;

    }

    /// <summary>
    /// Both components must be on the same object. Having only one of them is not enough.
    /// </summary>
    static public bool IdentifyCTActor(GameObject kTestGameObj)
    {
        if (kTestGameObj == null)
            return false;

        if (kTestGameObj.GetComponent<CTPluginAPI>() && kTestGameObj.GetComponent<CTActorProperty>())
        {
            return true;
        }
        return false;

    }

    static public bool IdentifyCTCamera(GameObject kTestCam)
    {
        if (kTestCam == null)
            return false;

        if (kTestCam.GetComponent<ZendaNix.RLCameraControl>())
        {
            return true;
        }
        return false;

    }

    /// <summary>
    /// Requires a child at "CtActor/CtmRoot" that has RLKeyframeControl, and a CTPluginAPI on
    /// kGobj. It stores the CtmRoot scale, reorients kGobj, and adds a new BonePose control that
    /// records kGobj's resulting local pose. Finally it registers controls with the API.
    /// </summary>
    static public void SaveToKeyframeControl(GameObject kGobj)
    {
        //update the CtmRoot to the identity
        GameObject kCtmRoot = kGobj.transform.FindChild("CtActor/CtmRoot").gameObject;
        //save the transform of original charater
        ZendaNix.RLKeyframeControl kCtmRootKfCon = kCtmRoot.GetComponent<ZendaNix.RLKeyframeControl>();
        kCtmRootKfCon.LocalS = kCtmRoot.transform.localScale;
        //Rotate CtActor to standard Unity eular value
        kGobj.transform.up = new Vector3(0, 0, 1);
        kGobj.transform.forward = new Vector3(0, 1, 0);

        ZendaNix.RLKeyframeControl kKeyFramControl = kGobj.AddComponent<ZendaNix.RLKeyframeControl>();
        kKeyFramControl.Channel = "BonePose";
        // The pose is captured after the reorientation above, so the stored rotation is the
        // reoriented one.
        kKeyFramControl.LocalR = kGobj.transform.localRotation;
        kKeyFramControl.LocalT = kGobj.transform.localPosition;
        kKeyFramControl.LocalS = kGobj.transform.localScale;

        CTPluginAPI kCTAPI = kGobj.GetComponent<CTPluginAPI>();

        // The list includes kGobj itself, so the BonePose control added above is registered too.
        Transform[] aAllTransform = kGobj.GetComponentsInChildren<Transform>();
        foreach(Transform kAToB in aAllTransform)
        {
            ZendaNix.RLKeyframeControl[] aConAToB = kAToB.GetComponents<ZendaNix.RLKeyframeControl>();
            foreach(ZendaNix.RLKeyframeControl kConA in aConAToB)
            {
                // Uses an exact ordinal match. Because of the break, at most one control is
                // registered per transform: whichever Deform or BonePose control comes first in
                // component order.
                if (string.Compare(kConA.Channel, "Deform") == 0)
                {
                    kCTAPI.AddKeyFrameControl(kConA);
                    break;
                }
                else if (string.Compare(kConA.Channel, "BonePose") == 0)
                {
                    kCTAPI.AddKeyFrameControl(kConA);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// An out-of-range input is returned unchanged and is not recorded. Otherwise it returns nRefID
    /// if that ID is free, or else the lowest free ID from 1 up, and marks the result as lent.
    /// Example: if 5 and 1 are lent, asking for 5 returns 2. If IDs 1–255 are all lent, nRefID
    /// itself is returned again. ID 0 is never handed out as a replacement.
    /// </summary>
    public static int QueryAndBorrowMaskID(int nRefID)
    {
        //check the value rang is valid or not
        if (nRefID < 0 || nRefID > 255)
            return nRefID;
        //pick a free mask id
        int nNextCheckID = nRefID;
        if (kStencilIDCheckList == null)
        {
            //create the list first
            kStencilIDCheckList = new System.Collections.Generic.Dictionary<int, bool>();
            // Every key from 0 to 255 is present, so the indexer below cannot miss for an in-range
            // ID.
            for(int i=0;i<256;i++)
                kStencilIDCheckList.Add(i, false);

        }

        //check the mask id is used or not
        if (kStencilIDCheckList[nNextCheckID])
        {
            //used
            //find another no used mask id
            for (int i = 1; i < 256; i++)
            {
                if (kStencilIDCheckList[i] == false)
                {
                    nNextCheckID = i;
                    break;
                }
            }
        }
        kStencilIDCheckList[nNextCheckID] = true;
        return nNextCheckID;
    }
    /// <summary>
    /// Returns false only for an out-of-range ID or before any borrow has happened. Freeing an ID
    /// that was never lent still returns true.
    /// </summary>
    public static bool TurnBackMaskID( int nRefID)
    {
        if (nRefID < 0 || nRefID > 255 || kStencilIDCheckList == null)
            return false;

        kStencilIDCheckList[nRefID] = false;
        return true;
    }

    /// <summary>
    /// Writes only _MaskID, choosing renderers by name. In play mode, .material gives this renderer
    /// its own instance, so other objects that share the material keep their value. In edit mode
    /// the shared material asset itself changes.
    /// </summary>
    public static void SetStencilRefID(int nLEye, int nREye, int nMouth, GameObject kCTActor)
    {
        if (!kCTActor)
            return;

        MeshRenderer[] aAllMeshRender = kCTActor.GetComponentsInChildren<MeshRenderer>();
        SkinnedMeshRenderer[] aAllSkinRender = kCTActor.GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (MeshRenderer kAToB in aAllMeshRender)
        {
            if (kAToB.sharedMaterial == null)
                continue;

            if (kAToB.name.Contains("Background"))
                continue;

            Material kMat = Application.isPlaying ? kAToB.material : kAToB.sharedMaterial;
            if (kAToB.name == "Eyeball_light_R" ||
                kAToB.name == "Eyeball_light_L" ||
                kAToB.name == "Eyeball_white_R" ||
                kAToB.name == "Eyeball_white_L")
            {
                // The test is a case-sensitive substring check, and R is tested before L. Each of
                // the four exact names contains only one of these capitals.
                if (kAToB.name.Contains("R"))
                {
                    kMat.SetInt("_MaskID", nREye);
                }
                else if (kAToB.name.Contains("L"))
                {
                    kMat.SetInt("_MaskID", nLEye);
                }
            }
            else if (kAToB.name.Contains("Teeth"))
            {
                kMat.SetInt("_MaskID", nMouth);
            }
        }
        foreach (SkinnedMeshRenderer kAToB in aAllSkinRender)
        {
            if (kAToB.sharedMaterial == null)
                continue;
            Material kMat = Application.isPlaying ? kAToB.material : kAToB.sharedMaterial;
            if (kAToB.name.Contains("Eye_Mask") ||
                kAToB.name.Contains("Eyeball_shadow"))
            {
                // For skinned names, any capital R anywhere in the name wins over L. For example,
                // "Eye_Mask_L" has no R, so it gets the left-eye ID.
                if (kAToB.name.Contains("R"))
                {
                    kMat.SetInt("_MaskID", nREye);
                }
                else if (kAToB.name.Contains("L"))
                {
                    kMat.SetInt("_MaskID", nLEye);
                }
            }
            else if (kAToB.name.Contains("Mouth_Mask") || kAToB.name.Contains("Throat"))
            {
                kMat.SetInt("_MaskID", nMouth);
            }
        }
    }

    /// <summary>
    /// Picks one of four shader sets from stencil support and the lit flag. It reads the current
    /// eye and mouth mask IDs and then sets a shader, render queue and _MaskID on each renderer. It
    /// uses instance materials in play mode and shared ones in edit mode.
    /// </summary>
    private static void ChangeShader(GameObject kCTActor, bool bIsLight, bool bD3D11Used)
    {
        if (!kCTActor)
            return;

        string BG_StandShaderPath, BG_LightMaskShaderPath, Actor_FaceShaderPath, Actor_EyeLashShaderPath,
            Actor_MaskShaderPath, Head_StandShaderPath, Head_MaskShaderPath, Actor_MakeUpShaderPath;

        // Here supportsStencil is an int, and only the value 1 selects the stencil shader set.
        if (SystemInfo.supportsStencil == 1)
        {
            if (bIsLight)
            {
                BG_StandShaderPath = "EVRIVEL/Stencil/Transparent_StencilAttach";
                BG_LightMaskShaderPath = "EVRIVEL/Stencil/Transparent_StencilAttach";
                Actor_FaceShaderPath = "EVRIVEL/Transparent";
                Actor_EyeLashShaderPath = "EVRIVEL/Transparent";
                Actor_MaskShaderPath = "EVRIVEL/Transparent";
                Head_StandShaderPath = "EVRIVEL/Stencil/Transparent_StencilAttach";
                Head_MaskShaderPath = "EVRIVEL/Stencil/Transparent_StencilAttach";
                Actor_MakeUpShaderPath = "EVRIVEL/Transparent";
            }
            else
            {
                BG_StandShaderPath = "EVRIVEL/Stencil/UnLitTransparent_StencilAttach";
                BG_LightMaskShaderPath = "EVRIVEL/Stencil/UnLitTransparent_StencilAttach";
                Actor_FaceShaderPath = "EVRIVEL/UnLitTransparent";
                Actor_EyeLashShaderPath = "EVRIVEL/UnLitTransparent";
                Actor_MaskShaderPath = "EVRIVEL/UnLitTransparent";
                Head_StandShaderPath = "EVRIVEL/Stencil/UnLitTransparent_StencilAttach";
                Head_MaskShaderPath = "EVRIVEL/Stencil/UnLitTransparent_StencilAttach";
                Actor_MakeUpShaderPath = "EVRIVEL/UnLitTransparent_ZWriteOff";
            }

        }
        else
        {
            if (bIsLight)
            {
                BG_StandShaderPath = "EVRIVEL/Transparent_ZWriteOff";
                BG_LightMaskShaderPath = "EVRIVEL/Transparent_ZWriteOff";
                Actor_FaceShaderPath = "EVRIVEL/Transparent";
                Actor_EyeLashShaderPath = "EVRIVEL/Transparent";
                Actor_MaskShaderPath = "EVRIVEL/Transparent";
                Head_StandShaderPath = "EVRIVEL/Stencil/Transparent_StencilAttach";
                Head_MaskShaderPath = "EVRIVEL/Stencil/Transparent_StencilAttach";
                Actor_MakeUpShaderPath = "EVRIVEL/Transparent";
            }
            else
            {
                BG_StandShaderPath = "EVRIVEL/UnLitTransparent_ZWriteOff";
                BG_LightMaskShaderPath = "EVRIVEL/UnLitTransparent_ZWriteOff";
                Actor_FaceShaderPath = "EVRIVEL/UnLitTransparent";
                Actor_EyeLashShaderPath = "EVRIVEL/UnLitTransparent";
                Actor_MaskShaderPath = "EVRIVEL/UnLitTransparent";
                Head_StandShaderPath = "EVRIVEL/Stencil/UnLitTransparent_StencilAttach";
                Head_MaskShaderPath = "EVRIVEL/Stencil/UnLitTransparent_StencilAttach";
                Actor_MakeUpShaderPath = "EVRIVEL/UnLitTransparent";
            }
        }


        // GetMaskID returns -1 when a part is missing. The checks below replace any value of 0 or
        // less with the defaults 1, 2 and 3. For example, a left eye mask holding 0 becomes 1.
        int nEyeMaskIDL = GetMaskID(kCTActor, "CtActor/CtmRoot/Eye_Mask_L");
        int nEyeMaskIDR = GetMaskID(kCTActor, "CtActor/CtmRoot/Eye_Mask_R");
        int nMouthMskID = GetMaskID(kCTActor, "CtActor/CtmRoot/Mouth_Mask");
        nEyeMaskIDL = nEyeMaskIDL <= 0 ? 1 : nEyeMaskIDL;
        nEyeMaskIDR = nEyeMaskIDR <= 0 ? 2 : nEyeMaskIDR;
        nMouthMskID = nMouthMskID <= 0 ? 3 : nMouthMskID;


        MeshRenderer[] aAllMeshRender = kCTActor.GetComponentsInChildren<MeshRenderer>();
        SkinnedMeshRenderer[] aAllSkinRender = kCTActor.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (MeshRenderer kAToB in aAllMeshRender)
        {
            Material kMaterial = Application.isPlaying ? kAToB.material : kAToB.sharedMaterial;
            // In Unity a render queue of -1 means "use the shader's own queue." Mesh renderers
            // that match none of the names below keep this value.
            int nBG_RenQueen = -1;
            if (kMaterial == null)
                continue;

            if (kAToB.name.Contains("Background"))
                continue;

            Material kMat = kMaterial;
            if (kAToB.name == "Eyeball_light_R" ||
                kAToB.name == "Eyeball_light_L")
            {
                kMat.shader = Shader.Find(BG_LightMaskShaderPath);
                if (SystemInfo.supportsStencil != 1)
                {
                    nBG_RenQueen = 3006;
                }
                else
				{       
                    nBG_RenQueen = 3006;
                }
            }
            else if (kAToB.name == "Eyeball_white_R" ||
                kAToB.name == "Eyeball_white_L")
            {
                if (SystemInfo.supportsStencil == 1)
                {
                    nBG_RenQueen = 3004;
                }
                kMat.shader = Shader.Find(BG_StandShaderPath);
            }
            else if (kAToB.name == "Teeth_up" ||
                    kAToB.name == "Teeth_down")
            {
                kMat.shader = Shader.Find(Head_StandShaderPath);
                kMat.SetFloat("_Cutoff", 0.9f);
                if (SystemInfo.supportsStencil != 1)
                {
                    kMat.SetFloat("_Offset", 10f);
                }
                else
                {
                    nBG_RenQueen = 3002;
                }
                
            }

            // This runs for every mesh renderer not named Background, not only the named ones. A
            // name with neither capital, such as "Teeth_up", gets the mouth ID.
            if (kAToB.name.Contains("R"))
            {
                kMat.SetInt("_MaskID", nEyeMaskIDR);
            }
            else if (kAToB.name.Contains("L"))
            {
                kMat.SetInt("_MaskID", nEyeMaskIDL);
            }
            else
            {
                kMat.SetInt("_MaskID", nMouthMskID);
            }
            kMat.renderQueue = nBG_RenQueen;


        }
        foreach (SkinnedMeshRenderer kAToB in aAllSkinRender)
        {
            // A renderer with no material is disabled and skipped. Any other renderer is
            // re-enabled first, which undoes an earlier disable, such as the Make_up case, when
            // this runs again.
            Material kMaterial = Application.isPlaying ? kAToB.material : kAToB.sharedMaterial;
            int nActorRenQueen = -1;

            if (kMaterial == null)
            {
                kAToB.enabled = false;
                continue;
            }
            else
            {
                kAToB.enabled = true;
            }

            // This checks the current shader's name, not the object's name. Such materials keep
            // their shader. With stencil support their queue goes back to the shader default;
            // without it they are left untouched.
            if (kMaterial.shader.name.Contains("Mask"))
            {

                if (SystemInfo.supportsStencil == 1)
                {
                    kAToB.enabled = true;
                    kMaterial.renderQueue = -1;
                }
                continue;
            }
            if (kAToB.name.Contains("Face"))
            {
                kMaterial.shader = Shader.Find(Actor_FaceShaderPath);
                // The D3D11 flag only changes the _OffsetMin values set for the face and make-up
                // materials.
                if (bD3D11Used)
                {
                    kMaterial.SetFloat("_OffsetMin", 200.0f);
                }
                else
                {
                    kMaterial.SetFloat("_OffsetMin", 10.0f);
                }
                if (SystemInfo.supportsStencil != 1)
                {
                    nActorRenQueen = 3020;
                }
                
            }
            else if (kAToB.name.Contains("Eyelash"))
            {
                kMaterial.shader = Shader.Find(Actor_EyeLashShaderPath);
                if (SystemInfo.supportsStencil != 1)
                {
                    nActorRenQueen = 3022;
                }
                else
                {
                    // A lowercase "back" anywhere in the eyelash name selects 3009; every other
                    // eyelash gets 3003.
                    if (kAToB.name.Contains("back"))
                    {
                        nActorRenQueen = 3009;
                    }
                    else
                    {
                        nActorRenQueen = 3003;
                    }
                }
            }
            else if (kAToB.name.Contains("Make_up"))
            {
                kMaterial.shader = Shader.Find(Actor_MakeUpShaderPath);

                if (SystemInfo.supportsStencil == 1)
                {
                    nActorRenQueen = 3002;
                    kMaterial.SetFloat("_OffsetMin", -50.0f);
                }
                else
                {
                    nActorRenQueen = 3021;
                    if (bD3D11Used)
                    {
                        kMaterial.SetFloat("_OffsetMin", 100.0f);
                    }
                    else
                    {
                        kMaterial.SetFloat("_OffsetMin", 10.0f);
                    }
                }
            	
                // GetTexture returns null when no texture is assigned. In that case the make-up
                // renderer is hidden even though its shader was changed.
                if (!kMaterial.GetTexture("_AlphaMap"))
                {
                    kAToB.enabled = false;
                }
            }
			else if (kAToB.name.Contains("Eyeball_shadow"))
			{
				kMaterial.shader = Shader.Find(Actor_MaskShaderPath);
                if (SystemInfo.supportsStencil != 1)
                {
                    nActorRenQueen = 3005;
                }
                else
                {
					nActorRenQueen = 3005;
                }

				if(kAToB.name.Contains("R"))
				{
					kMaterial.SetInt("_MaskID", nEyeMaskIDR);
				}
				else if(kAToB.name.Contains("L"))
				{
					kMaterial.SetInt("_MaskID", nEyeMaskIDL);
				}
			}
			else if (kAToB.name.Contains("Throat"))
			{
				kMaterial.shader = Shader.Find(Head_MaskShaderPath);
				kMaterial.SetInt("_MaskID", nMouthMskID);
                if (SystemInfo.supportsStencil != 1)
                {
                    nActorRenQueen = 2999;
                }
			}
            
            // Skinned renderers that match no name, and Face or Throat when stencil is supported,
            // end up with -1, the shader's own queue.
            kMaterial.renderQueue = nActorRenQueen;
            

           
        }
    }

    static public void ChangeToLightShaderPath(GameObject kCTActor, bool bD3D11Used)
    {
        ChangeShader(kCTActor, true, bD3D11Used);
    }

    static public void ChangeToUnLightShaderPath(GameObject kCTActor, bool bD3D11Used)
    {
        ChangeShader(kCTActor, false, bD3D11Used);
    }

    /// <summary>
    /// The path is looked up relative to the actor. The value is read from the shared material, not
    /// an instance, so it reflects the asset in both modes. Returns -1 when the transform, the
    /// skinned renderer or its material is missing.
    /// </summary>
    static private int GetMaskID(GameObject kCTActor, string kMaskPath)
    {
        Transform kTrans = kCTActor.transform.FindChild(kMaskPath);
        if (!kTrans)
            return -1;

        SkinnedMeshRenderer kSkiRen = kTrans.GetComponent<SkinnedMeshRenderer>();
        if (!kSkiRen || !kSkiRen.sharedMaterial)
            return -1;

        return kSkiRen.sharedMaterial.GetInt("_MaskID");
    }

    /// <summary>
    /// Applies the same component test as IdentifyCTBackGroundObj.
    /// </summary>
    static public bool IdentifyCTMeshObj(GameObject kTestGameObj)
    {
        if (kTestGameObj == null)
            return false;

        if (kTestGameObj.GetComponent<ZendaNix.RLMeshEffectControl>())
        {
            if (kTestGameObj.GetComponent<MeshRenderer>())
            {
                return true;
            }
        }
        return false;

    }

    /// <summary>
    /// Does nothing unless the object has CTPluginAPI. It bans every mask ID held by the other
    /// actors in the scene. It then keeps 1, 2 and 3 for left eye, right eye and mouth where they
    /// are free, replacing any taken one, and writes the results with SetStencilRefID.
    /// </summary>
    static public void ResetMaskID(GameObject kCTActor)
    {
        CTPluginAPI kAPI = kCTActor.GetComponent<CTPluginAPI>();
        if (!kAPI)
            return;

        int nMaskIDEyeL = 1;
        int nMaskIDEyeR = 2;
        int nMaskIDMouth = 3;

        GameObject[] aAllCharactor = IdentifyCTObjectMono.FindCTActorGameObject();

        //get all eye and mouth ID form other actors
        bool[] aIsBanID = new bool[256];
        foreach(GameObject kAToB in aAllCharactor)
        {
            // This compares object references, so only the actor being reset is skipped.
            if (kCTActor.Equals(kAToB))
                continue;

            int ID = GetMaskID(kAToB, "CtActor/CtmRoot/Eye_Mask_L");
            if (ID != -1)
                aIsBanID[ID] = true;

            ID = GetMaskID(kAToB, "CtActor/CtmRoot/Eye_Mask_R");
            if (ID != -1)
                aIsBanID[ID] = true;

            ID = GetMaskID(kAToB, "CtActor/CtmRoot/Mouth_Mask");
            if (ID != -1)
                aIsBanID[ID] = true;
        }

        {
            // A banned number is swapped for the lowest free one from 1 up; the number kept or taken
            // is then banned. Example: if another actor holds 1, 2 and 3, this actor gets left eye 4,
            // right eye 5 and mouth 6; if it holds only 2, left eye 1, right eye 3 and mouth 4.
            PickFreeIDDelegate Pick_Free_ID = delegate (int nID)
            {
                if (aIsBanID[nID])
                {
                    for (int i = 1; i < aIsBanID.Length; i++)
                    {
                        if (aIsBanID[i] == false)
                        {
                            aIsBanID[i] = true;
                            return i;
                        }
                    }
                }
                aIsBanID[nID] = true;
                return nID;
            };

            nMaskIDEyeL = Pick_Free_ID(nMaskIDEyeL);
            nMaskIDEyeR = Pick_Free_ID(nMaskIDEyeR);
            nMaskIDMouth = Pick_Free_ID(nMaskIDMouth);

            SetStencilRefID(nMaskIDEyeL, nMaskIDEyeR, nMaskIDMouth, kCTActor);
        }
    }

    /// <summary>
    /// The ref arrays act as a cache. If an array is null or holds a destroyed or null entry, it is
    /// fetched again from the actor's children and handed back to the caller. The method then runs
    /// each control's editor Awake, Start, Update and LateUpdate in that order, doing blink
    /// controls before connect controls.
    /// </summary>
    static public void BlinkMorphANDConnectExecuter(ref ZendaNix.RLBlinkMorphControl[] aBCs, ref ZendaNix.RLConnectControl[] aCCs, GameObject kCTActor)
    {
        if (kCTActor == null)
            return;

        bool bIsNUll = aBCs == null;
        // Unity's overloaded == treats destroyed components as null, so one removed control forces
        // the array to be fetched again.
        if (!bIsNUll) for (int i = 0; i < aBCs.Length; i++) { if (aBCs[i] == null) { bIsNUll = true; break; } }
        aBCs = bIsNUll ? kCTActor.transform.GetComponentsInChildren<ZendaNix.RLBlinkMorphControl>() : aBCs;
        if (aBCs == null)
            return;

        bIsNUll = aCCs == null;
        if (!bIsNUll) for (int i = 0; i < aCCs.Length; i++) { if (aCCs[i] == null) { bIsNUll = true; break; } }
        aCCs = bIsNUll ? kCTActor.transform.GetComponentsInChildren<ZendaNix.RLConnectControl>() : aCCs;
        if (aCCs == null)
            return;

        //Do the effectors self init in here for EDIT mode
        foreach(ZendaNix.RLBlinkMorphControl kBC in aBCs)
        {
            kBC.EditorAwake();
            kBC.EditorStart();
            kBC.EditorUpdate();
            kBC.EditorLateUpdate();
        }
        foreach (ZendaNix.RLConnectControl kCC in aCCs)
        {
            kCC.EditorAwake();
            kCC.EditorStart();
            kCC.EditorUpdate();
            kCC.EditorLateUpdate();
        }
    }

    public delegate Mesh GetMeshDelegate(string kPath);
    /// <summary>
    /// Signature of the local ID picker that ResetMaskID builds over its array of banned IDs.
    /// </summary>
    private delegate int PickFreeIDDelegate(int nID);
}
