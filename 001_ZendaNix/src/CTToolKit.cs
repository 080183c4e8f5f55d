using RLData;
using ZendaNix;
using NorviVel;
using RLAudio;
using RLCompression;
using SolbeRixionTools;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using UnityEngine;

/// <summary>
/// CT BaseKit Module.
/// </summary>
class CTToolKit : RLBaseWebReader
{
    //////////////////////////////////////////////////////////////////////////
    private int m_nEdition;
    private int m_nTarget;

    private GameObject m_kRoot;
    private GameObject m_kPropBg;
    private GameObject m_kPropCtm;
    private GameObject m_kFace;
    private string m_sProjectName;
    private string m_sActorName;
    private string m_sMotionName;
    private Dictionary<string, int[]> m_kXYZMap = new Dictionary<string, int[]>();

    public string m_ProjectPath;

    // 비동기로딩을 위함
    private WWW m_kMainReader;

    // 페이스 모핑을 위한 변수
    private Mesh m_kMorphMesh;

    /// <summary>
    /// CT Base Kit의 생성 함수
    /// </summary>
    /// <param name="kRoot"> 배경을 포함하고 있는 루트 게임오브젝트 </param>
    public CTToolKit(GameObject kRoot)
    {
        m_kRoot = kRoot;

        if (m_kRoot)
        {
            // A scene object named Background is taken first. A direct child of kRoot with that
            // name replaces it. With no root, m_kPropBg stays null.
            m_kPropBg = GameObject.Find("Background");
            for (int i = 0; i < m_kRoot.transform.childCount; i++)
            {
                if (m_kRoot.transform.GetChild(i).name == "Background")
                    m_kPropBg = m_kRoot.transform.GetChild(i).gameObject;
            }
        }

        m_sActorName = ""; // 기본적으로 비어 있어야 함
        m_ProjectPath = "";
        m_sMotionName = ""; // 기본적으로 비어 있어야 함
        m_kXYZMap = new Dictionary<string, int[]>();
    }

    /// <summary>
    /// data decompressing.
    ///   - 툴 모듈에서 호출되는  함수는 이 함수를 무조건 호출함.
    /// </summary>
    private bool DecompressData()
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return false;
        }

        // Data CheckMode
        //   - 기본적으로 압축 파일이기 때문에 압축 해제를 한다.
        RLCompressor kCompress = new RLCompressor();
        try
        {
            m_aData = kCompress.LZMADeCompress(m_aData);
        }
        catch (Exception e)
        {
            Debug.Log("Parsing CTActor Error.: " + e.ToString());
            return false;
        }
        finally { kCompress = null; }
        return true;
    }

    /// <summary>
    /// 클래스가 종료될 때 오브젝트를 파괴 처리 함.
    ///   - Weak Pointer 오브젝트 처리
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        m_kXYZMap = new Dictionary<string, int[]>();
    }

    /// <summary>
    /// CTK Buffer에서 AudioClip을 가져옴
    /// </summary>
    public AudioClip GetAudio()
    {
        if (!CheckData())
            return null;

        return m_kReader.audioClip;
    }

    public GameObject GetCTProject(DrawProgressBar Dr, ref float? fProgress, float fActorAlpha = 1.0f, float fBGAlpha = 1.0f)
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return null;
        }
        
        if (!DecompressData())
            return null;
        
        if (!CheckData())
            return null;

        // The project layout is type tag, project name, background colour read as a, r, g, b,
        // face-morph flag, background mesh, actor, motion, audio, then the trailing metadata
        // blocks. The colour and flag are not used, but they must still be read to reach the next
        // block.
        string sFileType = new string(ReadChars(ReadInt32()));
        if (sFileType == "CT7Project")
        {
            m_sProjectName = new string(ReadChars(ReadInt32()));

            Color kBGColor = new Color();
            kBGColor.a = ReadFloat();
            kBGColor.r = ReadFloat();
            kBGColor.g = ReadFloat();
            kBGColor.b = ReadFloat();

            Dr.Invoke("Loading Actor... Hold On", 0.5f);

            bool bFaceMorph = ReadBoolean();

            // The new background is built before the old ones are removed, so its mesh block is
            // read at this point in the stream whatever the scene holds.
            GameObject kPropBg = GetBackGround(fBGAlpha);
            int i;
            for (i = 0; i < m_kRoot.transform.childCount; i++)
            {
                if (m_kRoot.transform.GetChild(i).name == "Background")
                    GameObject.DestroyImmediate(m_kRoot.transform.GetChild(i).gameObject);
            }
            kPropBg.transform.parent = m_kRoot.transform;
            m_kPropBg = kPropBg;

            GameObject kActor = ParseActor(fActorAlpha);
            if (!kActor)
            {
                Debug.LogWarning("Parsing CTActor Error.");
                return null;
            }

            Dr.Invoke("Loading Motion... Hold On", 0.75f);
            bool check = ParseMotion(kActor, "Script",  m_sProjectName + "_motion");
            bool check2 = ParseAudio(kActor);
            // Validation must come after the motion and audio blocks because the metadata follows
            // them in the stream. A failed motion or audio parse does not stop the load. Only a
            // failed validation does, and only outside the editor; in the editor the actor is
            // returned even when validation fails.
            if (!ValidateFileProcess())
            {
                if (!Application.isEditor)
                {
                    GameObject.DestroyImmediate(kActor);
                    Resources.UnloadUnusedAssets();
                    return null;
                }
            }
            
            Dr.Invoke("Saving... ", 1.0f);

            return kActor;
        }

        return null;
    }

    /// <summary>
    /// 액터 정보가 Root 정보를 가져옴
    /// </summary>
    /// <param name="fActorAlpha"> 액터 투명도 metric </param>
    /// <returns> 액터 게임오브젝트 </returns>
    public GameObject GetCTActor(DrawProgressBar Dr, float fActorAlpha = 1)
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return null;
        }

        Dr.Invoke("Loading Actor... Hold On", 0.3f);
        if (!DecompressData())
            return null;

        GameObject kTemp = ParseActor(fActorAlpha);
        if (!ValidateFileProcess())
        {
            GameObject.DestroyImmediate(kTemp);
            Resources.UnloadUnusedAssets();
            return null;
        }

        Dr.Invoke("Loading Actor... Hold On", 1.0f);
        return kTemp;
    }

    /// <summary>
    /// 모션 정보가 기록된 CTU 파일을 읽음
    /// </summary>
    /// <param name="kCharacter"> 대상되어질 캐릭터 </param>
    /// <param name="kMotionName"> 모션 명칭 </param>
    /// <returns> 등록 성공 여부 </returns>
    public bool LoadCTScript(GameObject kCharacter, string kMotionName)
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return false;
        }

        if (!DecompressData())
            return false;

        if (CheckData())
        {
            ParseMotion(kCharacter, "Script", kMotionName);
            ParseAudio(kCharacter);
            if (!ValidateFileProcess())
            {
                // Undoes the motion added by ParseMotion, which is the most recently added
                // CTUBAnimation, and then the audio clip set by ParseAudio.
                CTUBAnimation[] pkCTClipArray = kCharacter.GetComponents<CTUBAnimation>();
                GameObject.DestroyImmediate(pkCTClipArray[pkCTClipArray.Length - 1]);
                GameObject.DestroyImmediate(kCharacter.GetComponent<AudioSource>().clip);
                kCharacter.GetComponent<Animation>().RemoveClip(pkCTClipArray[pkCTClipArray.Length - 1].MotionName);
                Resources.UnloadUnusedAssets();
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 모션 정보가 기록된 CTU 파일을 읽음
    /// </summary>
    /// <param name="kCharacter"> 대상되어질 캐릭터 </param>
    /// <param name="sChannel"> CTMotion이 속하는 채널 </param>
    /// <param name="kMotionName"> 모션 명칭 </param>
    /// <returns> 등록 성공 여부 </returns>
    public bool LoadCTMotion(GameObject kCharacter, string sChannel, string kMotionName)
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return false;
        }

        if (!DecompressData())
            return false;

        if (!ParseMotion(kCharacter, sChannel, kMotionName))
            return false;

        if (!ValidateFileProcess())
        {
            CTUBAnimation[] pkCTClipArray = kCharacter.GetComponents<CTUBAnimation>();
            GameObject.DestroyImmediate(pkCTClipArray[pkCTClipArray.Length - 1]);
            AsyncOperation kUnloadTemp = Resources.UnloadUnusedAssets();
            return false;
        }

        return true;
    }

    /// <summary>
    /// 액터 정보 Parse
    /// </summary>
    /// <returns> Parsing 실패시 null, 성공시 RLcharacter </returns>
    private GameObject ParseActor(float fActorAlpha = 1)
    {
        GameObject kActor = new GameObject(m_sActorName);
        GameObject kRoot = new GameObject("CtActor");
        GameObject kCtmRoot = new GameObject("CtmRoot");

        // Add Character Property
        CTActorProperty kRLCharacter = kActor.AddComponent<CTActorProperty>();
        kRLCharacter.hideFlags = HideFlags.HideInInspector; // 인스팩터에서는 감춘다.
        // Add Animation Component. 이것이 모션으로 사용 될 것이다. Default는 3D Studio Max 모션을 재생한다.
        kActor.AddComponent<Animation>();
        // Add Audio Source
        kActor.AddComponent<AudioSource>();

        // Create Hierachy
        kCtmRoot.transform.parent = kRoot.transform;

        // Set some values
        int nObjectCount = 0;
        try
        {
            // Header & Actor Information Setting
            if (CheckData())
            {
                string sFileType = new string(ReadChars(ReadInt32()));
                m_sActorName = new string(ReadChars(ReadInt32()));
                kActor.name = m_sActorName;

                if (sFileType == "CT7Actor")
                {
                    nObjectCount = ReadInt32();

                    // Bone Data -------------------------------------------------
                    // - Parse Bone Data
                    CTBoneReader kBoneReader = new CTBoneReader();
                    if (!kBoneReader.LoadFile(ReadBytes(ReadInt32())))
                    {
                        // kRoot is not yet parented under kActor (that happens further down), so
                        // both must be destroyed. kCtmRoot is a child of kRoot and goes with it.
                        GameObject.DestroyImmediate(kActor);
                        GameObject.DestroyImmediate(kRoot);
                        return null;
                    }

                    // The object count from the header includes the bone block just read. After
                    // this, the loop reads exactly one mesh block for each remaining count.
                    nObjectCount--; // BoneData는 배제

                    // Get Bone Data
                    // - This bone Info is already setting the parent relationship
                    //   And convert the world coordinates to each local coordinates
                    List<CTBoneNode> kListBone = kBoneReader.GetBoneData();

                    // Attach Bone Control
                    // - Know that skin control module has the artist's mesh data and bones.
                    RLBoneSkinControl kBoneControl = new RLBoneSkinControl(kListBone, kRoot, kBoneReader.GetProductID());

                    // CTMesh Data ------------------------------------------------
                    // - Parse Mesh Data
                    MeshRenderer kActRenderer = null;
                    while (nObjectCount > 0)
                    {
                        CTMeshReader kMeshReader = new CTMeshReader();
                        if (!kMeshReader.LoadFile(ReadBytes(ReadInt32())))
                        {
                            GameObject.DestroyImmediate(kActor);
                            GameObject.DestroyImmediate(kRoot);
                            return null;
                        }

                        CTMeshData kRLMesh = kMeshReader.GetRLMesh();

                        // Mapping Mesh XYZ Map
                        kRLCharacter.m_kXYZMap.Add(kRLMesh.XYZMap);
                        kRLCharacter.m_kMeshNameMap.Add(kRLMesh.Name);

                        // Create Game Object
                        GameObject kMeshObj = new GameObject(kRLMesh.Name); // PropMesh.ct, ActMesh.ct, BGMesh.ct등의 기능이 추가됨 
                        if (kRLMesh.m_bSkinInfo)
                        {
                            // 부모 본에 영향을 받는 메쉬 데이터
                            // - 우리는 하나의 본에 영향을 받는 경우만을 사용한다.
                            kBoneControl.SetUseBones(kRLMesh);

                            // Set parent instance
                            kMeshObj.transform.parent = kCtmRoot.transform;

                            // Set Trasform
                            kMeshObj.transform.localRotation = kRLMesh.BasisR;
                            kMeshObj.transform.localPosition = kRLMesh.BasisT;
                            kMeshObj.transform.localScale = kRLMesh.BasisS;

                            // Add Skinned Mesh Component
                            SkinnedMeshRenderer kRenderer = kMeshObj.AddComponent<SkinnedMeshRenderer>();

                            //쿼리티 지정 - 계산된 값으로 조사함
                            kRenderer.quality = SkinQuality.Bone4;

                            // Set Meterial & Mesh
                            kRenderer.bones = kRLMesh.UseBones;
                            kRenderer.sharedMesh = kRLMesh.GetMesh();
                            Material[] akSrc = kRLMesh.GetMaterial();
                            AdjustMeshLayer(kRLMesh.Name, ref akSrc);
                            kRenderer.sharedMaterials = akSrc;
                            if (akSrc.Length == 0) kMeshObj.SetActive(false);

                            // Set Bound
                            kRenderer.sharedMesh.RecalculateBounds();
                            // Keyed by mesh name, and only skinned meshes are added. A duplicate
                            // name throws here, and the catch below then discards the whole actor.
                            m_kXYZMap.Add(kMeshObj.name, kRLMesh.XYZMap);

                            // Save to FaceObj
                            if (kRLMesh.Name == "Face")
                                m_kFace = kMeshObj;
                        }
                        else
                        {
                            // 이 메쉬는 한개의 본에 binding 되어 있다.
                            // - 뼈대구조를 만들지 않고 메쉬만 만들면 특정 위치 또는 회전축을 기반으로
                            //   회전하고 이동 및 위치하기 때문에 원하지 않은 경우가 생기므로
                            //   하나의 뼈를 사용한다.
                            // Add Mesh Filter
                            MeshRenderer kRenderer = kMeshObj.AddComponent<MeshRenderer>();
                            MeshFilter kFilter = kMeshObj.AddComponent<MeshFilter>();
                            kFilter.sharedMesh = kRLMesh.GetMesh();
                            Material[] akSrc = null;
                            if (kRLMesh.Name == "Teeth_Up" || kRLMesh.Name == "Teeth_Down")
                            {
                                // 보통 3DS Max의 Tooth up/down은 Material이 하나만 물려 있기 때문에
                                // 하나는 clone material을 쓰든지, 새로운 material을 쓰든지는 해야 하는데, 이
                                // case는 head material을 물리는 것으로 구현.
                                akSrc = kActRenderer ? kActRenderer.sharedMaterials : kRLMesh.GetMaterial();
                            }
                            else
                            {
                                akSrc = kRLMesh.GetMaterial();
                            }

                            // Adjust Material Layer Queue
                            AdjustMeshLayer(kRLMesh.Name, ref akSrc);

                            // Set Material
                            kRenderer.sharedMaterials = akSrc;
                            if (akSrc.Length == 0) kMeshObj.SetActive(false);

                            // Add Bone Ref.
                            kBoneControl.SetUseBones(kRLMesh, kListBone);

                            // Set parent.
                            kMeshObj.transform.parent = kRLMesh.UseBones[0].transform;

                            // Set Trasform
                            kMeshObj.transform.localRotation = kRLMesh.BasisR;
                            kMeshObj.transform.localPosition = kRLMesh.BasisT;
                            kMeshObj.transform.localScale = kRLMesh.BasisS;

                            // Mesh Bonudnary Update
                            // - Dependent on bone's world matrix
                            kFilter.sharedMesh.RecalculateBounds();
                        }

                        // Attach Mesh Control
                        AttachControl(kMeshObj, kRLMesh);

                        nObjectCount--;

                        // 처리할 메테리얼이 있어야지...
                        if (kMeshObj.GetComponent<Renderer>().sharedMaterials.Length != 0)
                        {
                            // The alpha is only ever lowered to fActorAlpha, never raised. The
                            // change is made on sharedMaterial, so every renderer using that
                            // material sees it.
                            if (kMeshObj.GetComponent<Renderer>().sharedMaterial.color.a > fActorAlpha)
                            {
                                Color kActorColor = kMeshObj.GetComponent<Renderer>().sharedMaterial.color;
                                kActorColor.a = fActorAlpha;
                                kMeshObj.GetComponent<Renderer>().sharedMaterial.color = kActorColor;
                            }
                        }

                        kMeshObj.AddComponent<RLMeshEffectControl>();
                    }

                    // 각 메쉬에 대한 CTReference 들이 모두 로딩 된후에 이것을 초기화 해야 한다. 한번에 다 안되면
                    // 두번 접근해도 되지만 일단, 자료 성향상 한번에 묶음.
                    ValidateControl(kCtmRoot);
                }
            }

            kRoot.transform.parent = kActor.transform;
            m_kPropCtm = kActor;

            // Attach Actor Management
            RLKeyframeControl kKeyControl = kActor.AddComponent<RLKeyframeControl>();
            kKeyControl.Channel = "SpriteRTS";
            kActor.AddComponent<CTMouseLookAt>();

            // Attach Action Management - Used Optimizer.
            kActor.AddComponent<CTPluginAPI>();
            CTReferee kReReferee = kActor.AddComponent<CTReferee>();
            kReReferee.hideFlags = HideFlags.HideInInspector; // 인스팩터에서는 감춘다.

            GameObject kActObj = kActor.transform.FindChild("CtActor/CtmRoot").gameObject;

            IdentifyCTObjectMono.SaveToKeyframeControl(kActor);

            kRLCharacter.Serialize();

            return kActor;
        }
        catch (Exception except)
        {
            Debug.Log(except.Message);
            GameObject.DestroyImmediate(kActor);
            GameObject.DestroyImmediate(kRoot);
            return null;
        }
    }

    private bool ParseAudio(GameObject kCharacter)
    {
        string sType = new string(ReadChars(ReadInt32()));
        if (sType != "CT7Audio") return false;

        // The length is unsigned in the file. A value above int.MaxValue becomes negative after
        // the cast.
        uint uLen = ReadUint32();
        byte[] aData = ReadBytes((int)uLen);

        // mp32로 데이터가 write 되었으니, audioclip으로 read 해야 함.
        AudioClip audioClip = null;
        RLMp32Audio kMP32 = new RLMp32Audio();
        if (!kMP32.ConvertToAudioClip(aData, ref audioClip))
            return false;

        AudioSource kAS = kCharacter.GetComponent<AudioSource>();
        kAS.clip = audioClip;
        // Clips from the file never loop, whatever the motion's wrap mode is.
        kAS.loop = false;

        return true;
    }

    /// <summary>
    /// 모션 정보 Parse
    /// </summary>
    /// <param name="kCharacter"> RLCharacter </param>
    /// <param name="kMotionName2"> ALC 모션 명칭 </param>
    /// <returns> 성공 여부 </returns>
    private bool ParseMotion(GameObject kCharacter, string sChannel, string kMotionName2)
    {
        if (!kCharacter) return false;

        string sType = new string(ReadChars(ReadInt32()));
        if (sType == "CT7Motion")
        {
            // The frame count and the stored motion name are read only to advance the stream. The
            // caller's name replaces the stored one.
            int nTotalFrame = ReadInt32();

            string kMotionName = new string(ReadChars(ReadInt32()));
            kMotionName = kMotionName2;

            // Regist ParsingMotion Data
            CTMotionReader kMotionReader = new CTMotionReader();
            kMotionReader.ImportCharacter(kCharacter); // IMPORTANT! - 대상 캐릭터 정보를 전달
            // Motion data is read against the character passed to ImportCharacter, so that call
            // must come before LoadFile.
            if (!kMotionReader.LoadFile(ReadBytes(ReadInt32())) || !kMotionReader.m_bMotionFile)
                return false;

            m_sMotionName = kMotionName;

            CTUBAnimation kAnimation = kCharacter.AddComponent<CTUBAnimation>();
            kAnimation.m_Channel = sChannel;

            // Add motion.
            CTMotionData kMotion = kMotionReader.GetMotionData();
            kAnimation.AddAnimationClip(kMotionName, kMotion);

            // Set Wrap as default
            if (sChannel == "Idle")
                kCharacter.GetComponent<Animation>()[m_sMotionName].wrapMode = WrapMode.Loop;

            return true;
        }

        return false;
    }

    // Optimizer의 함수
    public Texture2D GetTexture2D()
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return null;
        }

        return ReadTexture();
    }

    /// <summary>
    /// CTProject에서만 사용 됨.
    /// </summary>
    public GameObject ChangeActor(DrawProgressBar Dr, GameObject kOrigActor, int nBGFitMode = 0, float fActorAlpha = 255.0f)
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return null;
        }

        GameObject kActor = GetCTActor(Dr, fActorAlpha);
        CTUBAnimation[] akAnimation = kOrigActor.GetComponents<CTUBAnimation>();

        kActor.transform.localPosition = kOrigActor.transform.localPosition;
        kActor.transform.localScale = kOrigActor.transform.localScale;
        kActor.transform.localRotation = kOrigActor.transform.localRotation;
        for (int i = 0; i < akAnimation.Length; i++)
        {
            CTUBAnimation kAnimation = kActor.AddComponent<CTUBAnimation>();
            akAnimation[i].CopyTo(kAnimation);
            kAnimation.AddAnimationClip();

            if (kAnimation.m_Channel == "Idle")
                kActor.GetComponent<Animation>()[akAnimation[i].MotionName].wrapMode = WrapMode.Loop;
            else
                kActor.GetComponent<Animation>()[akAnimation[i].MotionName].wrapMode = WrapMode.Once;
        }

        kActor.GetComponent<AudioSource>().clip = kOrigActor.GetComponent<AudioSource>().clip;
        // The shared parent's rotation is reset to identity before the new actor is attached under
        // it.
        kOrigActor.transform.parent.transform.localRotation = Quaternion.Euler(new Vector3(0,0,0));

        kActor.transform.parent = kOrigActor.transform.parent;

        m_kPropCtm = kActor;

        Vector3 kPosition = m_kPropBg.transform.localPosition;


        m_kPropBg.transform.localPosition = kPosition;
        return kActor;
    }

    /// <summary>
    /// 배경 이미지가 기록된 CTB 파일을 읽음
    /// </summary>
    /// <param name="nFitMode"> 적용모드 </param>
    /// <param name="kCamera"> 적용되어질 카메라 </param>
    public bool ChangeBackGroundImage(GameObject kBgObj, int nFitMode, Camera kCamera, float fBGAlpha = 1.0f)
    {
        // 참조 될 CharController 가 없으면 Return False
        if (!CheckData()) return false;
        if (!kBgObj) return false;

        MeshRenderer kBGRenderer = kBgObj.GetComponent<MeshRenderer>();
        MeshFilter kBGFilter = kBgObj.GetComponent<MeshFilter>();
        if ((!kBGRenderer) || (!kBGFilter)) return false;

        // 쉐이더 로딩
        Material kMaterial = new Material(Shader.Find("EVRIVEL/Unlit-Transparent-Depth"));
        // The shader and texture are set on a new material assigned through .material, so this
        // background gets its own instance. A queue of 0 draws it before the actor materials
        // raised by AdjustMeshLayer.
        kMaterial.SetTexture("_MainTex", ReadTexture());
        kMaterial.renderQueue = 0;
        kBGRenderer.material = kMaterial;

        kBGFilter.sharedMesh.RecalculateBounds();

        // 이미지 투명화 메모리 . 초기 값은 1.0f의 알파값을 가지고 있다.
        if (kBgObj.GetComponent<Renderer>().materials.Length != 0)
        {
            Color kBackgroundColor = kBgObj.GetComponent<Renderer>().material.color;
            kBackgroundColor.a = fBGAlpha;
            kBgObj.GetComponent<Renderer>().material.color = kBackgroundColor;
        }

        ChangeBgDisplayMode(kBgObj, nFitMode, kCamera);

        return true;
    }

    /// <summary>
    /// Scales the background so its mesh matches the texture aspect, then fits it to the camera's
    /// visible area at the background's distance. Mode 0 and any other mode choose which axis
    /// follows the texture. The mesh's world height is measured on y but adjusted through
    /// localScale.z.
    /// </summary>
    public bool ChangeBgDisplayMode(GameObject kBg, int nMode, Camera kCamera)
    {
        if (!kBg || !kCamera)
            return false;

        if ((!kBg.GetComponent<Renderer>().sharedMaterial) || (!kBg.GetComponent<Renderer>().sharedMaterial.mainTexture))
            return false;

        MeshFilter kBGFilter = kBg.GetComponent<MeshFilter>();
        kBGFilter.sharedMesh.RecalculateBounds();

        float fTexWidth = kBg.GetComponent<Renderer>().material.mainTexture.width;
        float fTexHeight = kBg.GetComponent<Renderer>().material.mainTexture.height;


        // Step 01. 비율 유지한채로 창에 꽉차도록 크기 조정
        // 메쉬 크기에 따른 가로세로 거리 계산 --
        float fTotalWidth = kBg.GetComponent<Renderer>().bounds.max.x - kBg.GetComponent<Renderer>().bounds.min.x;
        float fTotalHeight = kBg.GetComponent<Renderer>().bounds.max.y - kBg.GetComponent<Renderer>().bounds.min.y;
        float fTotalRatio = fTotalWidth / fTotalHeight;

        // 비율 유지를 하지 않으면 이값이 그대로 나옴 --
        float fCameraRatio = 1;

        // Scaling before exact screen setting --
        Vector3 kOnBgScale = kBg.transform.localScale;

        if (fTexWidth <= fTexHeight)        // 텍스쳐 가로 <= 세로
        {
            if (0 == nMode)      // 꽉 찬 모드
            {
                // For a 2 x 1 mesh and a 500 x 1000 texture in mode 0: 1 / 2 / 2 = 0.25. This
                // quarters scale x, so the width becomes 0.5 and the mesh takes the texture's 1:2
                // aspect. A zero width or height in the bounds or the texture makes these ratios
                // infinite or NaN.
                fCameraRatio = fTotalHeight / fTotalWidth / (fTexHeight / fTexWidth);
                kOnBgScale.x = kOnBgScale.x * fCameraRatio;
            }
            else
            {
                fCameraRatio = fTotalWidth / fTotalHeight / (fTexWidth / fTexHeight);
                kOnBgScale.z = kOnBgScale.z * fCameraRatio;                
            }
        }
        else if (fTexWidth > fTexHeight)   // 텍스쳐 가로 > 세로
        {
            if (0 == nMode)       // 꽉 찬 모드
            {
                fCameraRatio = fTotalWidth / fTotalHeight / (fTexWidth / fTexHeight);
                kOnBgScale.z = kOnBgScale.z * fCameraRatio;
            }
            else
            {
                fCameraRatio = fTotalHeight / fTotalWidth / (fTexHeight / fTexWidth);
                kOnBgScale.x = kOnBgScale.x * fCameraRatio;
            }
        }

        // 조정 값을 적용 --
        kBg.transform.localScale = kOnBgScale;


        // Step 02. 창에 딱 맞도록 카메라 값 조정
        // 카메라 비율 체크 --
        float fCameraRatioFitX = 1;
        float fCameraRatioFitY = 1;
        float fCameraBottom = kCamera.rect.yMin;
        // Only the part of the screen above the camera rect's bottom edge counts. For 1600 x 900
        // with yMin 0.1 the ratio is 1600 / 810, about 1.975. The multiply by a float keeps this
        // from being integer division.
        float fScreenRatio = (Screen.width) / (Screen.height * (1 - fCameraBottom));
        float fZDistance = Mathf.Abs(kBg.transform.position.z - kCamera.transform.position.z);


        // 카메라 각도를 조금 올림. 안쓰는게 더 나은듯..
        if (Application.platform == RuntimePlatform.WindowsWebPlayer)
            kCamera.fov = kCamera.fov + 0.05f;

        // After scaling, calculate size of final mesh --
        kBGFilter.sharedMesh.RecalculateBounds();

        // 가로, 세로 거리 계산 --
        fTotalWidth = kBg.GetComponent<Renderer>().bounds.max.x - kBg.GetComponent<Renderer>().bounds.min.x;
        fTotalHeight = kBg.GetComponent<Renderer>().bounds.max.y - kBg.GetComponent<Renderer>().bounds.min.y;
        fTotalRatio = fTotalWidth / fTotalHeight;

        // 스케일에 따른 카메라 각도 조정 --
        if ((0 == nMode && fTotalRatio > fScreenRatio) || (1 == nMode && fTotalRatio < fScreenRatio))
        {
            // 3rd angle var description --
            fCameraRatioFitX = fZDistance * (2 * Mathf.Tan(kCamera.fov * 0.5f * Mathf.Deg2Rad) * fScreenRatio);  // Get width angle
            float fCameraRatioFitX_ = fCameraRatioFitX / fTotalWidth;                               // Adjust Ratio
            kOnBgScale.x = kOnBgScale.x * fCameraRatioFitX_;                                // Adjust scale x

            fCameraRatioFitX = fCameraRatioFitX * (fTexHeight / fTexWidth);                 // Get height angle
            fCameraRatioFitY = fCameraRatioFitX / fTotalHeight;                             // Adjust ratio
            kOnBgScale.z = kOnBgScale.z * fCameraRatioFitY;                                 // Adjust scale y
        }
        else
        {
            // 3rd angle var description --
            fCameraRatioFitY = fZDistance * (2 * Mathf.Tan(kCamera.fov * 0.5f * Mathf.Deg2Rad));   // Get height angle
            float fCameraRatioFitY_ = fCameraRatioFitY / fTotalHeight;                  // Adjust Ratio
            kOnBgScale.z = kOnBgScale.z * fCameraRatioFitY_;                    // Adjust scale x

            fCameraRatioFitY = fCameraRatioFitY * (fTexWidth / fTexHeight);       // Get height angle
            fCameraRatioFitX = fCameraRatioFitY / fTotalWidth;                  // Adjust ratio
            kOnBgScale.x = kOnBgScale.x * fCameraRatioFitX;                  // Adjust scale y
        }

        // 조정 값을 적용 --
        kBg.transform.localScale = kOnBgScale;

        // 카메라 각도를 조금 내림.
        if (Application.platform == RuntimePlatform.WindowsWebPlayer)
            kCamera.fov = kCamera.fov - 0.05f;

        kBGFilter.sharedMesh.RecalculateBounds();
        return true;
    }

    /// <summary>
    /// UV의 왼쪽,오른쪽,위쪽,아래쪽 범위를 구함.
    /// </summary>
    private float[] GetUVRange(Vector2[] akUV)
    {
        float[] afRange = new float[4];
        for (int i = 0; i < afRange.Length; i++)
            afRange[i] = (i % 2 == 0) ? float.MinValue : float.MaxValue;

        foreach (Vector2 k in akUV)
        {
            if (k.x > afRange[0]) afRange[0] = k.x;
            if (k.x < afRange[1]) afRange[1] = k.x;
            if (k.y > afRange[2]) afRange[2] = k.y;
            if (k.y < afRange[3]) afRange[3] = k.y;
        }

        return afRange;
    }

    private GameObject GetBackGround(float fBGAlpha = 1.0f)
    {
        // Create Game Object
        GameObject kMeshObj = new GameObject("Background");

        // Read Meterial
        int nLength = ReadInt32();
        CTMeshReader kMeshReader = new CTMeshReader();
        kMeshReader.LoadFile(ReadBytes(nLength));

        // Get CTData
        CTMeshData kRLMesh = kMeshReader.GetRLMesh();

        // Add MeshRenderer, Filter and Material
        MeshRenderer kRenderer = kMeshObj.AddComponent<MeshRenderer>();
        MeshFilter kFilter = kMeshObj.AddComponent<MeshFilter>();
        kFilter.sharedMesh = kRLMesh.GetMesh();
        Material[] akSrc = kRLMesh.GetMaterial();
        AdjustMeshLayer(kMeshObj.name, ref akSrc);
        kRenderer.sharedMaterials = akSrc;

        // Set Bound
        kFilter.sharedMesh.RecalculateBounds();
        if (kMeshObj.GetComponent<Renderer>().sharedMaterials.Length != 0)
        {
            Color kBGColor = kMeshObj.GetComponent<Renderer>().sharedMaterial.color;
            kBGColor.a = fBGAlpha;
            kMeshObj.GetComponent<Renderer>().sharedMaterial.color = kBGColor;
        }

        // Change Transform
        kMeshObj.transform.localRotation = kRLMesh.BasisR;
        kMeshObj.transform.localPosition = kRLMesh.BasisT;
        kMeshObj.transform.localScale = kRLMesh.BasisS;

        kMeshObj.AddComponent<RLMeshEffectControl>();
        return kMeshObj;
    }

    /// <summary>
    /// 배경과 actor 페이스의 비율을 구해서 배경 크기 조절해줌
    /// </summary>
    /// <returns>크기 조절 성공 여부</returns>
    public bool FitBgToActor()
    {
        // 게임 실행 중이면 그냥 retrun false
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return false;
        }

        // NullCheck! : nullcheck!
        if (!m_kPropBg || !m_kPropCtm || !m_kFace)
            return false;

        // 임시로 액터와 backgroudd 를 한 지점으로 가져다 둠(마고자 착용하고 있는 경우 등에서 중점 잡기 위해서)
        Vector3 kTempPosition = m_kPropCtm.transform.localPosition;
        Vector3 kTempScale = m_kPropCtm.transform.localScale;

        m_kPropCtm.transform.localPosition = Vector3.zero;
        m_kPropCtm.transform.localScale = Vector3.one;

        m_kPropBg.transform.localPosition = Vector3.zero;
        m_kPropBg.transform.localScale = Vector3.one;

        // 페이스 커스텀 값에 따른 루틴 변경
        SkinnedMeshRenderer kFaceMeshRenderer = m_kFace.GetComponent<SkinnedMeshRenderer>();
        MeshFilter kMeshFilter = m_kPropBg.GetComponent<MeshFilter>();
        if ((!kFaceMeshRenderer) || (!kMeshFilter))
            return false;

        kFaceMeshRenderer.sharedMesh.RecalculateBounds();

        // 현재 값을 이용해 Maxpoint, Minpoint 찾기
        Vector3 kActorCenter = m_kFace.GetComponent<Renderer>().bounds.center;
        Vector3 kActMax = m_kFace.GetComponent<Renderer>().bounds.max;
        Vector3 kActMin = m_kFace.GetComponent<Renderer>().bounds.min;

        kMeshFilter.sharedMesh.RecalculateBounds();
        Vector3 kPropCenter = m_kPropBg.GetComponent<Renderer>().bounds.center;
        Vector3 kBGMax = m_kPropBg.GetComponent<Renderer>().bounds.max;
        Vector3 kBGMin = m_kPropBg.GetComponent<Renderer>().bounds.min;

        Vector2[] akUV = kFaceMeshRenderer.sharedMesh.uv;
        float[] afRange = GetUVRange(akUV);


        // 핵심 : 비율을 구해 배경 비등비등하게 줄이기(축소//)
        // 배경 (비록 넙적해도) 만큼은 꼭! 얼굴을 채워 주자...그래야 자연스럽지...;
        // x로는 outer.. outer + inner을 구해서 비율을 구한다. 실제 길이를 구하고 그 길이를 비율로 나누면 된다/
        float fBackScaleXRange = (kActMax.x - kActMin.x) / (afRange[0] - afRange[1]);

        // 빛나던 아이디어 : z로 폭 구하기... 90도 이미지를 옆에서 볼 때 .. 이미지의 폭을 구함..
        float fBackScaleYRange = (kActMax.z - kActMin.z) / (afRange[2] - afRange[3]);

        // 위에서 구한 비율을 이용해 x,y값 변환해주자
        // low hanging fruit : x, y 구한 비율값 직접 대입해주기
        // 상하 벙벙 ex) -0.1346 v 0.1484 : 0.0138 ~~ => 0.2968(실 길이) * 비율(a) = 0.0138 => a = 0.04650
        float fMinX = kActMin.x + (-afRange[1] * fBackScaleXRange);
        float fMinZ = kActMin.z + (-afRange[3] * fBackScaleYRange);
        float fMaxX = fMinX + fBackScaleXRange;
        float fMaxZ = fMinZ + fBackScaleYRange;

        // Vector3 구성
        kActMin.x = fMinX;
        kActMin.z = fMinZ;
        kActMax.x = fMaxX;
        kActMax.z = fMaxZ;

        kActorCenter = (kActMax + kActMin) * 0.5f;      // 각 Vector 대입
        // The background is placed 0.1 along y from the face centre.
        Vector3 vBgPosition = new Vector3(kActorCenter.x, kActorCenter.y + 0.1f, kActorCenter.z); // 뒤로 돌리기..

        // x*x / z*z = Vector 변환(hig hanging fruit 방식에서 기반했다.)
        Vector3 vBgScale = new Vector3(fBackScaleXRange / (kBGMax.x - kBGMin.x),
                                      fBackScaleYRange / (kBGMax.z - kBGMin.z),
                                      fBackScaleYRange / (kBGMax.z - kBGMin.z));

        // 계산된 값들을 실제 레이어 조작을 위해 최종적인 대입부분 구현...
        m_kPropBg.transform.position = vBgPosition;
        m_kPropBg.transform.localScale = vBgScale;

        kActMax = new Vector3();
        kActMin = new Vector3();
        kActorCenter = new Vector3();
        vBgPosition = new Vector3();
        vBgScale = new Vector3();
        afRange = null;

        akUV = null; // 메모리 비우기..
        kActMax = new Vector3();
        kActMin = new Vector3();
        kActorCenter = new Vector3();
        kBGMax = new Vector3();
        kBGMin = new Vector3();
        kPropCenter = new Vector3();

        // 임시로 obj들의 위치, 크기를 이동시켜놨었던 거 다시 원 위치로 돌림
        m_kPropCtm.transform.localPosition = kTempPosition;
        m_kPropCtm.transform.localScale = kTempScale;

        return SetBgKeepImportRatio();
    }

    /// <summary>
    /// 배경 이미지의 원본 비율을 유지한채로 프로젝트에 맞추도록 크기 조정
    /// </summary>
    private bool SetBgKeepImportRatio()
    {
        if (!m_kPropBg)
            return false;

        MeshRenderer kMeshRenderer = m_kPropBg.GetComponent<MeshRenderer>();
        if (!kMeshRenderer)
            return false;

        if ((!kMeshRenderer.sharedMaterial) || (!kMeshRenderer.sharedMaterial.mainTexture))
            return false;

        Texture kTexture = kMeshRenderer.sharedMaterial.mainTexture;

        // 텍스처가 가로<세로 일때
        Vector3 kLocScale = m_kPropBg.transform.localScale;
        float fTotalWidth = m_kPropBg.GetComponent<Renderer>().bounds.max.x - m_kPropBg.GetComponent<Renderer>().bounds.min.x;
        float fTotalHeight = m_kPropBg.GetComponent<Renderer>().bounds.max.z - m_kPropBg.GetComponent<Renderer>().bounds.min.z;
        float fTotalRatio = fTotalWidth / fTotalHeight;
        float fTextureRatio = (float)kTexture.width / (float)kTexture.height;
        if (fTotalRatio < fTextureRatio)
        {
            kLocScale.z = kLocScale.z * (fTotalRatio / fTextureRatio);
        }
        else if (fTotalRatio > fTextureRatio)
        {
            kLocScale.x = kLocScale.x * (fTextureRatio / fTotalRatio);
        }

        m_kPropBg.transform.localScale = kLocScale;

        return true;
    }

    private bool AttachControl(GameObject kMeshObj, CTMeshData kRLMesh)
    {
        // Attach Connect Mesh Operation
        if (kRLMesh.ConnectXYZMap.Count != 0)
        {
            if (kRLMesh.Name != "Face")
            {
                RLConnectControl kCharaConnectMesh = kMeshObj.AddComponent<RLConnectControl>();
                kCharaConnectMesh.SetXYZIndexMap(kRLMesh.XYZMap, kRLMesh.ConnectXYZMap);
                kCharaConnectMesh.DstMeshName = kRLMesh.ConnectMeshName;
            }
        }

        // Attach Blink Morph Operation
        if (kRLMesh.BlinkMorphXYZMap.Length != 0)
        {
            RLBlinkMorphControl kCharaBlinkMorphMesh = kMeshObj.AddComponent<RLBlinkMorphControl>();
            kCharaBlinkMorphMesh.SetMapData(kRLMesh.XYZMap, kRLMesh.BlinkMorphXYZMap);
        }

        // Attach Character Property
        // - Must Last Component!!
        RLMeshPropertyControl kCharaMeshOper = kMeshObj.AddComponent<RLMeshPropertyControl>();

        // Opacity를 위해서 추가됨.
        if (kMeshObj.GetComponent<Renderer>() && kMeshObj.GetComponent<Renderer>().sharedMaterial)
            kCharaMeshOper.DefaultOpacity = kMeshObj.GetComponent<Renderer>().sharedMaterial.color.a;
        else
            kCharaMeshOper.DefaultOpacity = 1.0f;

        return true;
    }

    /// <summary>
    /// Pins the draw order of the face parts through the first material only. With the +1500 added
    /// below, the queues are Mouth_Mask 1571, Throat 1572, Teeth 1573 and Face 1575; any other mesh
    /// keeps its own queue plus 1500. "Face" and "Teeth" match by substring, and a name holding
    /// both ends up with the Teeth value. An empty array or a null first material returns false
    /// with nothing changed.
    /// </summary>
    private bool AdjustMeshLayer(string sMeshName, ref Material[] akSrc)
    {
        // 만약 zero length가 들어오면 reference함수에서 오류가 남.
        if ((0 == akSrc.Length) || (null == akSrc[0])) return false;
        
        // 페이스는 외곽뿐이다.
        // 만약 이름이 face가 이면 ...
        if (sMeshName.Contains("Face")) akSrc[0].renderQueue = 75;
        // 만약 이름이 Teeth_Up이나 down이면...
        if (sMeshName.Contains("Teeth")) akSrc[0].renderQueue = 73;
        // 만약 이름이 mouth mask이면...
        if (sMeshName == "Mouth_Mask") akSrc[0].renderQueue = 71;
        // 만약 이름이 Throat이면...
        if (sMeshName == "Throat") akSrc[0].renderQueue = 72;

        // 첫 번째 메테리얼의 renderQueue에 1500을 더함.
        // check whether it exist --
        if (akSrc.Length != 0)
        {
            if (akSrc[0])
                akSrc[0].renderQueue += 1500;
        }

        return true;
    }

    private bool ValidateControl(GameObject kRoot)
    {
        int nObjectCount = kRoot.transform.GetChildCount();
        for (int i = 0; i < nObjectCount; i++)
        {
            GameObject kObj = kRoot.transform.GetChild(i).gameObject;

            // Validate Connect Mesh Operation
            RLConnectControl kConnectMesh = kObj.GetComponent<RLConnectControl>();
            if (kConnectMesh)
            {
                string sDstMeshName = kConnectMesh.DstMeshName;
                // The destination is looked up by name among CtmRoot's direct children and in
                // m_kXYZMap. Both must hold that name, which means the target has to be a skinned
                // mesh.
                GameObject kDstObj = kRoot.transform.Find(sDstMeshName).gameObject;

                // Validate
                kConnectMesh.SetDstGameObject(ref kDstObj, m_kXYZMap[sDstMeshName]);
            }
        }

        // The map is only needed for this one pass over the children.
        m_kXYZMap = null;
        return true;
    }

    /// <summary>
    /// MetaData를 참조하여 PlugIn과 Access하는 구조체가 확인
    /// </summary>
    /// <returns>결과 확인</returns>
    private bool ValidateFileProcess()
    {
        try
        {
            // 1. Validate File Edition
            if (!ValidateFileEdition())
            {
                Debug.Log("CTToolKit : Edition Error!");
                return false;
            }

            // 2. Validate File Target
            if (!ValidateFileTarget())
            {
                Debug.Log("CTToolKit : ValidateTargetData Error.");
                return false;
            }
            
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Metadata의 Version이 맞는지 체크
    /// </summary>
    /// <returns>확인 결과</returns>
    private bool ValidateFileEdition()
    {
        // 파일 버젼
        byte bType = ReadByte();
        int nCheck = ReadInt32();
        if (0x01010000 != nCheck)
        {
            // -1 marks a failed check. Otherwise FileEdition holds the value that follows the
            // second type byte.
            m_nEdition = -1;
            return false;
        }

        ////////////////
        // 1. etcbyte
        // 2. low version
        // 3. high version
        // 4. type
        // 5. revision

        // 버젼 호환은 reserved에다가 막는다.

        bType = ReadByte();
        m_nEdition = ReadInt32();

        return true;
    }

    /// <summary>
    /// 타겟팅 체크
    /// </summary>
    private bool ValidateFileTarget()
    {
        // Every metadata block starts with a type byte and a fixed 32-bit tag. A tag that differs
        // fails validation and sets FileEdition to -1, even in this target check.
        int nPos = 0;
        string sClientHostSerial = string.Empty;

        // 머신 시리얼
        byte bType = ReadByte();
        int nCheck = ReadInt32();
        if (0x01020000 != nCheck)
        {
            m_nEdition = -1;
            return false;
        }

        bType = ReadByte();
        m_nTarget = ReadInt32();

        // HostID 잡기
        if (m_nTarget == 2)
        {
            // For targets 2 and 4 the serial is the current stream position as text, followed by
            // four Int16 values read at half that position. The stream is then moved back so the
            // supplement block that follows is read from the right place. For example, position
            // 1000 with values 1, 2, 3, 4 read at offset 500 gives "10001234" for target 2. Target
            // 4 adds 4 to each value, giving "10005678".
            nPos = GetCurrentPos();
            sClientHostSerial = nPos.ToString();

            int nSeek = nPos / 2;
            if (Seek(nSeek))
            {
                // hwid값을 추가해준다.
                int i;
                for (i = 0; i < 4; i++)
                    sClientHostSerial += ReadInt16().ToString();

                // 원래의 메타값으로 다시 이동.
                bool bCheck2 = Seek(nPos);
            }
        }

        if (m_nTarget == 4)
        {
            nPos = GetCurrentPos();
            sClientHostSerial = nPos.ToString();

            int nSeek = nPos / 2;
            if (Seek(nSeek))
            {

                // 해당값을 시리얼 값으로 넣어놓는다. 0xA1A2A3A4A5A6A7A8 << 이런구조
                int i;
                for (i = 0; i < 4; i++)
                    sClientHostSerial += (ReadInt16() + 4).ToString();

                bool check = Seek(nPos);
            }
        }
        ////////////////
        // 1. etcbyte
        // 2. low version
        // 3. high version
        // 4. type
        // 5. revision

        // 버젼 호환은 reserved에다가 막는다.

        // Supplement 항목확인
        bType = ReadByte();
        nCheck = ReadInt32();
        if (0x01030000 != nCheck)
        {
            m_nEdition = -1;
            return false;
        }
        
        // 서플리먼트 사이즈 긁어옴
        int nLen = ReadInt32();

        // 해당사이즈만큼 캐릭을 긁어옴
        char[] akSrc = ReadChars(nLen);

        // Decode
        SolbeRixRC4 kRC4 = new SolbeRixRC4();
        string sMetaData = kRC4.DecryptToString(akSrc, "RC4_KEY_PLACEHOLDER".ToCharArray());

        // ClientTarget Type은 According to 0
        if (m_nTarget == 0)
        {
            string sUrlPath;

            // /나 \가 있으면 Remove해줌
            sMetaData = sMetaData.Replace("%20", " ");
            sMetaData = sMetaData.Replace("/", "");
            sMetaData = sMetaData.Replace("\\", "");
            sMetaData = sMetaData.Replace(".", "");

            sUrlPath = FilePath.Replace("/", "");

            // 공백을 추가하여 urlpath를 추가해 준다.
            string sTemp = "";
            if (string.IsNullOrEmpty(sTemp))
                return false;
            int i = sTemp.LastIndexOf("/");
            sTemp = sTemp.Substring(0, i);
            sTemp = sTemp.Replace("\\", "");
            sTemp = sTemp.Replace("/", "");
            sUrlPath = sTemp + sUrlPath;

            if (sUrlPath.Substring(0, 21) == "file:localhostprivate")
            {
                sUrlPath = sUrlPath.Substring(21, sUrlPath.Length - 21);
            }
            else if (sUrlPath.Substring(0, 14) == "file:localhost")
            {
                sUrlPath = sUrlPath.Substring(14, sUrlPath.Length - 14);
            }
            else if (sUrlPath.Substring(0, 12) == "file:private")
            {
                sUrlPath = sUrlPath.Substring(12, sUrlPath.Length - 12);
            }
            else if (sUrlPath.Substring(0, 5) == "file:")
            {
                sUrlPath = sUrlPath.Substring(5, sUrlPath.Length - 5);
            }


            sUrlPath = sUrlPath.Replace("%20", " ");
            sUrlPath = sUrlPath.Replace("\\", "");
            sUrlPath = sUrlPath.Replace("/", "");
            sUrlPath = sUrlPath.Replace(".", "");

            int nCompare = string.Compare(sMetaData, sUrlPath, true);
            if (0 != nCompare) return false;

            return true;
        }
        else if (m_nTarget == 1)
        {
            // Throws on a path that is not an absolute URI. ValidateFileProcess catches that and
            // reports failure. The host must equal a CTDef.RL_SERVER_HOST entry exactly, with case
            // counted.
            System.Uri kUri = new System.Uri(FilePath);
            string sHost = kUri.Host;
            for (int i = 0; i < CTDef.RL_SERVER_HOST.Length; i++)
            {
                if (sHost == CTDef.RL_SERVER_HOST[i]) return true;
            }

            Debug.Log(sHost);
            return false;
        }
        else if (m_nTarget == 2 || m_nTarget == 4)
        {
            if (sMetaData == sClientHostSerial) return true;
            return false;
        }

        // Any other target value fails validation.
        return false;
    }


    /// <summary>
    /// Reads the input as hex, two characters per byte. A trailing odd character is ignored. The
    /// key and IV are both the ASCII bytes of sKey, which DES requires to be 8 bytes. Bad padding
    /// throws at FlushFinalBlock, and the text is decoded with the platform's default encoding.
    /// </summary>
    public string MD5Decrypt(string sToDecrypt, string sKey)
    {
        if (Application.isPlaying)
        {
            Debug.LogError("The version do not support for play mode");
            return null;
        }

        DESCryptoServiceProvider kProvider = new DESCryptoServiceProvider();

        byte[] aData = new byte[sToDecrypt.Length / 2];

        int z;
        for (z = 0; z < sToDecrypt.Length / 2; z++)
        {
            int x = Convert.ToInt32(sToDecrypt.Substring(z * 2, 2), 16);
            aData[z] = (byte)x;
        }
        kProvider.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
        kProvider.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        MemoryStream ms = new MemoryStream();
        CryptoStream cs = new CryptoStream(ms, kProvider.CreateDecryptor(), CryptoStreamMode.Write);

        cs.Write(aData, 0, aData.Length);
        cs.FlushFinalBlock();

        return Encoding.Default.GetString(ms.ToArray());
    }

    public string GetMotionName()
    {
        return m_sMotionName;
    }

    public int FileEdition
    {
        get { return m_nEdition; }
    }

    public int FileTarget
    {
        get { return m_nTarget; }
    }

    public GameObject BackGroundObject
    {
        get { return m_kPropBg; }
    }

    public byte[] RawData
    {
        get { return m_aData; }
    }
};
