/*
 * Editor helpers that import face actors from packaged model, project, motion and script files,
 * then adjust and save the imported scene objects. LoadActor and LoadProj call
 * LoadingCTModelPreProcess to create or clear a root and resolve a file path. They parse the bytes
 * with CTToolKit and pass the result to LoadingCTModelPostProcess, which saves audio, clips,
 * meshes, materials and textures as assets and then runs a fixed chain of mesh, eye, teeth and
 * normal adjustments. LoadMotion and LoadScript add clips to an existing actor; they snapshot
 * every transform first and put the pose back on every exit. Camera, scene-view, layer and window
 * helpers place preview cameras and read mouse positions for editor UI, while static fields cache
 * one actor's meshes and controls between calls until ResetSingletonData clears them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZendaNix;
using UnityEditor;
using UnityEngine;

internal class CUnityGUIFunction
{
    /// <summary>
    /// Blink controls found by EditorControlerAwake, or on first use by the Start, Update and
    /// LateUpdate helpers. The cache is shared across calls and not tied to one actor, so switching
    /// actors needs EditorControlerAwake or ResetSingletonData.
    /// </summary>
    private static RLBlinkMorphControl[] m_kRLBlinkMorphControls;
    /// <summary>
    /// Connect controls, cached and refreshed under the same rules as m_kRLBlinkMorphControls.
    /// </summary>
    private static RLConnectControl[] m_kRLConnectControls;
    /// <summary>
    /// MeshFilters under m_kPreActorSARN, read again only when ScaleMeshAndRecalculateNormal
    /// receives a different actor.
    /// </summary>
    private static MeshFilter[] m_aMeshFilter;
    /// <summary>
    /// Skinned renderers under m_kPreActorSARN, cached together with m_aMeshFilter.
    /// </summary>
    private static SkinnedMeshRenderer[] m_kSkinnrender;
    /// <summary>
    /// The actor ScaleMeshAndRecalculateNormal last cached components for; it is compared with the
    /// next actor to decide whether the caches must be rebuilt.
    /// </summary>
    private static GameObject m_kPreActorSARN;
    /// <summary>
    /// Property of the cached actor, holding the mesh name list and the parallel list of per-mesh
    /// vertex group maps.
    /// </summary>
    private static CTActorProperty m_kCTActorProperty;

    /// <summary>
    /// Gives every vertex the average of the recalculated normals of all vertices that kXYZMap puts
    /// in the same group. kXYZMap holds one group index per vertex, and the group count is read
    /// from its last entry plus one, so the map must end with its highest group. Example: map {0,
    /// 0, 1} with recalculated normals (0,0,1), (1,0,0) and (0,1,0) gives (0.5,0,0.5) to the first
    /// two vertices and (0,1,0) to the third. Averages are not renormalized.
    /// </summary>
    private static void CaculateSharedVertexNormal(Mesh kMesh, int[] kXYZMap)
    {
        // The normals read below come from this recalculation, which uses the vertex positions the
        // caller has just set.
        kMesh.RecalculateNormals();
        // Meshes whose name contains "Throat" keep the plain recalculated normals and skip the
        // group averaging.
        if (kMesh.name.Contains("Throat"))
        {
            return;
        }
        int nSharedCount = kXYZMap[kXYZMap.Length - 1] + 1;
        // One list of normals per group; ArrayList stores the Vector3 values boxed, and they are
        // unboxed when summed.
        ArrayList[] aGroups = new ArrayList[nSharedCount];
        Vector3[] aSharedNormals = new Vector3[nSharedCount];
        for (int i = 0; i < aGroups.Length; i++)
        {
            aGroups[i] = new ArrayList();
        }
        for (int i = 0; i < kMesh.vertices.Length; i++)
        {
            // Each vertex's normal goes into the list of the group named by its map entry.
            aGroups[kXYZMap[i]].Add(kMesh.normals[i]);
        }
        for (int i = 0; i < nSharedCount; i++)
        {
            for (int j = 0; j < aGroups[i].Count; j++)
            {
                aSharedNormals[i] += (Vector3)aGroups[i][j];
            }
            // Every group index up to the last map entry needs at least one vertex; an empty group
            // would divide a zero sum by zero.
            aSharedNormals[i] /= (float)aGroups[i].Count;
        }
        // Every vertex takes its group's average, so all members of a group end with identical
        // normals.
        Vector3[] aNormals = new Vector3[kMesh.vertices.Length];
        for (int i = 0; i < kMesh.vertices.Length; i++)
        {
            aNormals[i] = aSharedNormals[kXYZMap[i]];
        }
        // Only normals are written here; positions stay as the caller set them.
        kMesh.normals = aNormals;
    }

    /// <summary>
    /// Recomputes the actor's normals as if its meshes were scaled by kScale, while keeping vertex
    /// positions unchanged. Each mesh gets scaled positions, its normals are rebuilt from them, and
    /// then the original positions are written back. Only meshes whose object name appears in
    /// m_kMeshNameMap get new normals; the position of that name picks the matching vertex group
    /// map. LoadingCTModelPostProcess passes (1, 1, CtmRoot y scale / 4), so a y scale of 2
    /// rebuilds normals on meshes squashed to half depth.
    /// </summary>
    public static void ScaleMeshAndRecalculateNormal(GameObject kCTActor, Vector3 kScale)
    {
        if (kCTActor == null)
        {
            return;
        }
        // Components are cached per actor. Passing the same actor again reuses the arrays found
        // the first time, even if its children have changed since.
        if (!object.Equals(kCTActor, m_kPreActorSARN))
        {
            m_kPreActorSARN = kCTActor;
            m_aMeshFilter = kCTActor.GetComponentsInChildren<MeshFilter>();
            m_kSkinnrender = kCTActor.GetComponentsInChildren<SkinnedMeshRenderer>();
            m_kCTActorProperty = kCTActor.GetComponent<CTActorProperty>();
        }
        // Covers a cached actor whose property was missing when the cache was built.
        if (m_kCTActorProperty == null)
        {
            m_kCTActorProperty = kCTActor.GetComponent<CTActorProperty>();
        }
        if (m_kCTActorProperty == null)
        {
            return;
        }
        // An empty map list is filled by GetSerialize before the lookups below index into it.
        if (m_kCTActorProperty.m_kXYZMap.Count == 0)
        {
            m_kCTActorProperty.GetSerialize();
        }
        // Scale only, with no translation or rotation; MultiplyPoint3x4 applies it to each
        // position.
        Matrix4x4 kScaleMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, kScale);
        foreach (MeshFilter kFilter in m_aMeshFilter)
        {
            // Copy of the current positions, written back once the normals are rebuilt.
            Vector3[] aOriginal = new Vector3[kFilter.sharedMesh.vertices.Length];
            Vector3[] aScaled = new Vector3[kFilter.sharedMesh.vertices.Length];
            for (int i = 0; i < aOriginal.Length; i++)
            {
                aOriginal[i] = kFilter.sharedMesh.vertices[i];
            }
            for (int i = 0; i < kFilter.sharedMesh.normals.Length; i++)
            {
                aScaled[i] = kScaleMatrix.MultiplyPoint3x4(kFilter.sharedMesh.vertices[i]);
            }
            // CaculateSharedVertexNormal recalculates normals from these scaled positions.
            kFilter.sharedMesh.vertices = aScaled;
            int nIndex = 0;
            // m_kMeshNameMap and m_kXYZMap are parallel lists: the position of the matching name
            // is the index of this mesh's map. For example, a filter named like the third entry
            // uses m_kXYZMap[2].
            foreach (string sName in m_kCTActorProperty.m_kMeshNameMap)
            {
                if (sName == kFilter.name)
                {
                    CaculateSharedVertexNormal(kFilter.sharedMesh, m_kCTActorProperty.m_kXYZMap[nIndex]);
                    break;
                }
                nIndex++;
            }
            // Restoring the positions keeps the mesh's shape, while the normals computed from the
            // scaled shape stay.
            kFilter.sharedMesh.vertices = aOriginal;
        }
        // Skinned meshes go through the same steps, and face meshes also pass through CheckNormal.
        foreach (SkinnedMeshRenderer kSkin in m_kSkinnrender)
        {
            Vector3[] aOriginal = new Vector3[kSkin.sharedMesh.vertices.Length];
            Vector3[] aScaled = new Vector3[kSkin.sharedMesh.vertices.Length];
            for (int i = 0; i < aOriginal.Length; i++)
            {
                aOriginal[i] = kSkin.sharedMesh.vertices[i];
            }
            for (int i = 0; i < kSkin.sharedMesh.normals.Length; i++)
            {
                aScaled[i] = kScaleMatrix.MultiplyPoint3x4(kSkin.sharedMesh.vertices[i]);
            }
            kSkin.sharedMesh.vertices = aScaled;
            int nIndex = 0;
            foreach (string sName in m_kCTActorProperty.m_kMeshNameMap)
            {
                if (sName == kSkin.name)
                {
                    CaculateSharedVertexNormal(kSkin.sharedMesh, m_kCTActorProperty.m_kXYZMap[nIndex]);
                    // Face meshes additionally have zero or negative-z normals replaced by +Z.
                    if (kSkin.sharedMesh.name.Contains("Face"))
                    {
                        CheckNormal(kSkin.sharedMesh);
                    }
                    break;
                }
                nIndex++;
            }
            kSkin.sharedMesh.vertices = aOriginal;
        }
    }

    /// <summary>
    /// Moves the eyeball parts along their local z by the average distance from four face vertices
    /// to the left eye white, measured with raycasts. A MeshCollider is added to the left eye white
    /// for the rays to hit, because Physics.Raycast only finds colliders, and it is removed at the
    /// end. Nothing moves when none of the four rays hits.
    /// </summary>
    public static void AdjustEyePosition(GameObject kCTActor)
    {
        // The three parts of each eye, all shifted by the same amount.
        string[] aEyePaths = new string[]
        {
            "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_L/Eyeball_L",
            "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_white_L/Eyeball_white_L",
            "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_light_L/Eyeball_light_L",
            "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_R/Eyeball_R",
            "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_white_R/Eyeball_white_R",
            "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_light_R/Eyeball_light_R"
        };
        GameObject kWhiteL = kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_white_L/Eyeball_white_L").gameObject;
        SkinnedMeshRenderer kFace = kCTActor.transform.FindChild("CtActor/CtmRoot/Face").gameObject.GetComponent<SkinnedMeshRenderer>();
        // Indices of the face vertices sampled; their skinned world positions are computed just
        // below.
        int[] aVertexIdx = new int[] { 1387, 963, 1410, 940 };
        Vector3[] aVertices = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
        // Uses the bones' current pose, so the result follows any pose applied before this call.
        GetSkinnedMeshWorldPosition(kFace, aVertexIdx, ref aVertices);
        int nHits = 0;
        float fDistance = 0f;
        RaycastHit kHit;
        MeshCollider kCollider = kWhiteL.AddComponent<MeshCollider>();
        for (int i = 0; i < aVertexIdx.Length; i++)
        {
            // Each ray starts at a face vertex, runs along world -Z for up to 100 units and counts
            // whatever collider it meets first.
            if (Physics.Raycast(aVertices[i], Vector3.back, out kHit, 100f))
            {
                fDistance += kHit.distance;
                nHits++;
            }
        }
        if (nHits > 0)
        {
            // Average of the hits; hits of 0.01 and 0.03 give 0.02.
            fDistance /= nHits;
            // Converts the world distance to CtmRoot's local units through its y scale; with y
            // scale 2, the 0.02 above becomes 0.01.
            fDistance /= kCTActor.transform.FindChild("CtActor/CtmRoot").localScale.y;
            for (int i = 0; i < aEyePaths.Length; i++)
            {
                // Parts missing from the hierarchy are skipped rather than stopping the loop.
                Transform kEye = kCTActor.transform.FindChild(aEyePaths[i]);
                if (kEye != null)
                {
                    Vector3 kPos = kEye.localPosition;
                    kPos.z = kPos.z + fDistance;
                    kEye.localPosition = kPos;
                }
            }
        }
        // The temporary collider is removed with DestroyImmediate, as edit-mode code requires.
        Object.DestroyImmediate(kCollider);
    }

    /// <summary>
    /// Moves the upper and lower teeth together along local z, so the upper teeth mesh's largest z
    /// extent reaches a point on the upper lip bone. That point lies two thirds of the way from
    /// CP_21 toward CP_07.
    /// </summary>
    public static void AdjustTeethPosition(GameObject kCTActor)
    {
        float fOffset = 0f;
        Vector3 kLipUp21 = kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Supramaxilla/Bone_Lip-Up/CP_21").gameObject.transform.position;
        Vector3 kLipUp07 = kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Supramaxilla/Bone_Lip-Up/CP_07").gameObject.transform.position;
        // When the two lip points sit at almost the same depth, within 0.001, the teeth are set an
        // extra 0.002 back.
        if (System.Math.Abs(kLipUp21.z - kLipUp07.z) < 0.001f)
        {
            fOffset = 0.002f;
        }
        // One third CP_21 plus two thirds CP_07; with z values 0.03 and 0.06 the point sits at z
        // 0.05.
        Vector3 kTarget = kLipUp21 / 3f + kLipUp07 * 2f / 3f;
        GameObject kTeethUp = kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Supramaxilla/Teeth_up/Teeth_up").gameObject;
        GameObject kTeethDown = kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Jaw_offset/Bone_Jaw01/Teeth_down/Teeth_down").gameObject;
        Vector3 kPos = kTeethUp.transform.localPosition;
        Bounds kBounds = kTeethUp.GetComponent<MeshFilter>().sharedMesh.bounds;
        // The target is brought into the space of the teeth's parent, where localPosition is
        // measured.
        Vector3 kLocalTarget = kTeethUp.transform.parent.InverseTransformPoint(kTarget);
        // Shift that puts the mesh's largest local z at the target's depth, less the offset.
        // Example: target z 0.05, current z 0.01, bounds max z 0.02 and offset 0 give 0.02, so the
        // teeth move to 0.03 and their max reaches 0.05.
        float fMove = kLocalTarget.z - kPos.z - kBounds.max.z - fOffset;
        kPos.z = kPos.z + fMove;
        kTeethUp.transform.localPosition = kPos;
        // The lower teeth get the same shift, so both rows keep their spacing.
        kPos = kTeethDown.transform.localPosition;
        kPos.z = kPos.z + fMove;
        kTeethDown.transform.localPosition = kPos;
    }

    /// <summary>
    /// Merges each eye's Eyeball texture into its Eyeball_white texture and then deletes the
    /// Eyeball object, so each eye is drawn by the white alone. The delegates bind FindEyeTextures
    /// and FlattenEyeTextures for use inside the DoCombineEye lambda, which runs for the left eye
    /// and then the right.
    /// </summary>
    public static void CombineEyeTexture(GameObject kCTActor)
    {
        FindTexDelegate FindTextures = FindEyeTextures;
        FlattenTexDelegate FlattenImages = FlattenEyeTextures;
        DoCombineEyeDelegate DoCombineEye = (GameObject kEyeball, GameObject kEyeballW) =>
        {
            // With either object missing, nothing is merged or destroyed.
            if (null == kEyeball || null == kEyeballW)
            {
                return false;
            }
            Texture2D kEyeTex = null;
            Texture2D kEyeAlpha = null;
            Texture2D kWhiteTex = null;
            Texture2D kWhiteAlpha = null;
            // Reads _MainTex and _AlphaMap from each object's shared material; either may come
            // back null.
            FindTextures(kEyeball, ref kEyeTex, ref kEyeAlpha);
            FindTextures(kEyeballW, ref kWhiteTex, ref kWhiteAlpha);
            // With an Eyeball alpha map, the white's main texture is composited in place. Without
            // one, the Eyeball texture replaces it and the white's alpha map is dropped.
            FlattenImages(ref kWhiteTex, ref kWhiteAlpha, kEyeTex, kEyeAlpha);
            // A null alpha here means the white material must be pointed at the resulting main
            // texture and lose its alpha map; otherwise its main texture was already edited in
            // place.
            if (kWhiteAlpha == null)
            {
                Renderer kRenderer = kEyeballW.GetComponent<Renderer>();
                if (kRenderer.sharedMaterial.HasProperty("_AlphaMap"))
                {
                    kRenderer.sharedMaterial.SetTexture("_AlphaMap", null);
                }
                if (kRenderer.sharedMaterial.HasProperty("_MainTex"))
                {
                    kRenderer.sharedMaterial.SetTexture("_MainTex", kWhiteTex);
                }
            }
            // The Eyeball object is removed only after its pixels were merged into the white.
            Object.DestroyImmediate(kEyeball);
            return true;
        };
        // FindChild(...).gameObject needs both paths to exist for each eye.
        DoCombineEye(kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_L/Eyeball_L").gameObject, kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_white_L/Eyeball_white_L").gameObject);
        DoCombineEye(kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_R/Eyeball_R").gameObject, kCTActor.transform.FindChild("CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_white_R/Eyeball_white_R").gameObject);
    }

    /// <summary>
    /// Computes where chosen vertices of a skinned mesh sit in world space under the bones' current
    /// pose, using linear blend skinning. For each of up to four bones, its localToWorld times its
    /// bind pose is weighted and summed, and the sum moves the mesh's bind-pose vertex. Results are
    /// stored in kVertexs at the same position as the index in kVertexIdx, so kVertexs must be at
    /// least as long.
    /// </summary>
    public static void GetSkinnedMeshWorldPosition(SkinnedMeshRenderer kSkinnedMesh, int[] kVertexIdx, ref Vector3[] kVertexs)
    {
        Mesh kMesh = kSkinnedMesh.sharedMesh;
        Transform[] aBones = kSkinnedMesh.bones;
        BoneWeight[] aWeights = kMesh.boneWeights;
        Matrix4x4[] aBindposes = kMesh.bindposes;
        // Per-bone skinning matrices are built on first use; aComputed lets later vertices that
        // share the bone reuse them.
        Matrix4x4[] aBoneMatrices = new Matrix4x4[aBones.Length];
        bool[] aComputed = new bool[aBones.Length];
        for (int i = 0; i < kVertexIdx.Length; i++)
        {
            int nVertex = kVertexIdx[i];
            // Starts at zero so the sum below is exactly the blend; weights 0.75 and 0.25 give
            // 0.75·A + 0.25·B.
            Matrix4x4 kVertexMatrix = Matrix4x4.zero;
            BoneWeight kWeight = aWeights[nVertex];
            // Slots with zero weight are skipped, so their bone indices are never read.
            if (kWeight.weight0 != 0f)
            {
                if (!aComputed[kWeight.boneIndex0])
                {
                    aBoneMatrices[kWeight.boneIndex0] = aBones[kWeight.boneIndex0].localToWorldMatrix * aBindposes[kWeight.boneIndex0];
                    aComputed[kWeight.boneIndex0] = true;
                }
                ComputeBoneEffectMatrix(aBoneMatrices[kWeight.boneIndex0], ref kVertexMatrix, kWeight.weight0);
            }
            if (kWeight.weight1 != 0f)
            {
                if (!aComputed[kWeight.boneIndex1])
                {
                    aBoneMatrices[kWeight.boneIndex1] = aBones[kWeight.boneIndex1].localToWorldMatrix * aBindposes[kWeight.boneIndex1];
                    aComputed[kWeight.boneIndex1] = true;
                }
                ComputeBoneEffectMatrix(aBoneMatrices[kWeight.boneIndex1], ref kVertexMatrix, kWeight.weight1);
            }
            if (kWeight.weight2 != 0f)
            {
                if (!aComputed[kWeight.boneIndex2])
                {
                    aBoneMatrices[kWeight.boneIndex2] = aBones[kWeight.boneIndex2].localToWorldMatrix * aBindposes[kWeight.boneIndex2];
                    aComputed[kWeight.boneIndex2] = true;
                }
                ComputeBoneEffectMatrix(aBoneMatrices[kWeight.boneIndex2], ref kVertexMatrix, kWeight.weight2);
            }
            if (kWeight.weight3 != 0f)
            {
                if (!aComputed[kWeight.boneIndex3])
                {
                    aBoneMatrices[kWeight.boneIndex3] = aBones[kWeight.boneIndex3].localToWorldMatrix * aBindposes[kWeight.boneIndex3];
                    aComputed[kWeight.boneIndex3] = true;
                }
                ComputeBoneEffectMatrix(aBoneMatrices[kWeight.boneIndex3], ref kVertexMatrix, kWeight.weight3);
            }
            // The blended matrix carries the bind-pose position from the mesh into world space.
            kVertexs[i] = kVertexMatrix.MultiplyPoint3x4(kMesh.vertices[nVertex]);
        }
    }

    /// <summary>
    /// Adds fWeight times every element of kSrc to kRes, accumulating a weighted sum of matrices;
    /// it always returns true.
    /// </summary>
    private static bool ComputeBoneEffectMatrix(Matrix4x4 kSrc, ref Matrix4x4 kRes, float fWeight)
    {
        kRes.m00 = kRes.m00 + kSrc.m00 * fWeight;
        kRes.m01 = kRes.m01 + kSrc.m01 * fWeight;
        kRes.m02 = kRes.m02 + kSrc.m02 * fWeight;
        kRes.m03 = kRes.m03 + kSrc.m03 * fWeight;
        kRes.m10 = kRes.m10 + kSrc.m10 * fWeight;
        kRes.m11 = kRes.m11 + kSrc.m11 * fWeight;
        kRes.m12 = kRes.m12 + kSrc.m12 * fWeight;
        kRes.m13 = kRes.m13 + kSrc.m13 * fWeight;
        kRes.m20 = kRes.m20 + kSrc.m20 * fWeight;
        kRes.m21 = kRes.m21 + kSrc.m21 * fWeight;
        kRes.m22 = kRes.m22 + kSrc.m22 * fWeight;
        kRes.m23 = kRes.m23 + kSrc.m23 * fWeight;
        kRes.m30 = kRes.m30 + kSrc.m30 * fWeight;
        kRes.m31 = kRes.m31 + kSrc.m31 * fWeight;
        kRes.m32 = kRes.m32 + kSrc.m32 * fWeight;
        kRes.m33 = kRes.m33 + kSrc.m33 * fWeight;
        return true;
    }

    /// <summary>
    /// Passes through to IdentifyCTObjectMono, which performs the shader swap.
    /// </summary>
    public static void ChangeToUnLightShaderPath(GameObject kCTActor, bool bD3D11Used)
    {
        IdentifyCTObjectMono.ChangeToUnLightShaderPath(kCTActor, bD3D11Used);
    }

    /// <summary>
    /// Passes through to IdentifyCTObjectMono, which performs the shader swap.
    /// </summary>
    public static void ChangeToLightShaderPath(GameObject kCTActor, bool bD3D11Used)
    {
        IdentifyCTObjectMono.ChangeToLightShaderPath(kCTActor, bD3D11Used);
    }

    /// <summary>
    /// Points each actor's m_kMainFolderPath at the folder above the one holding its first non-null
    /// animation clip. The cut removes the file name, its slash and ten more characters: for
    /// "Assets/X/Animation/a.anim" (25 characters, file name 6) it keeps 25 - 6 - 1 - 10 = 8,
    /// giving "Assets/X". Actors without a clip, or without CTActorProperty, are left as they are.
    /// </summary>
    public static void ChangeFolderPath(GameObject[] kCTActors)
    {
        foreach (GameObject kActor in kCTActors)
        {
            CTActorProperty kProperty = kActor.GetComponent<CTActorProperty>();
            string sFolder = null;
            foreach (AnimationClip kClip in AnimationUtility.GetAnimationClips(kActor))
            {
                if (kClip != null)
                {
                    sFolder = AssetDatabase.GetAssetPath(kClip);
                    int nFileNameLength = Path.GetFileName(sFolder).Length;
                    sFolder = sFolder.Substring(0, sFolder.Length - nFileNameLength - 1 - 10);
                    break;
                }
            }
            if (kProperty != null && sFolder != null)
            {
                kProperty.m_kMainFolderPath = sFolder;
            }
        }
    }

    /// <summary>
    /// Marks a drag as rejected while the mouse is over kObjectRegion and the first dragged asset
    /// has an extension the mode does not accept. Mode 0 accepts .uctModel and .uctProject, and
    /// mode 1 accepts .uctMotion, .uctScript and .uctIdle, all compared case-insensitively. Any
    /// other mode leaves both accepted extensions empty, so only assets without an extension pass.
    /// The method only ever sets Rejected; it never sets an accepting mode.
    /// </summary>
    public static void ShowRejectIcon(Rect kObjectRegion, Vector2 kMousePos, int iMode)
    {
        string sFirstExt = "";
        string sSecondExt = "";
        string sIdleExt = ".uctIdle";
        if (iMode == 0)
        {
            sFirstExt = ".uctModel";
            sSecondExt = ".uctProject";
        }
        if (iMode == 1)
        {
            sFirstExt = ".uctMotion";
            sSecondExt = ".uctScript";
        }
        if (kObjectRegion.Contains(kMousePos) && DragAndDrop.objectReferences.Length != 0)
        {
            // Only the first dragged object decides the outcome.
            string sExt = Path.GetExtension(AssetDatabase.GetAssetPath(DragAndDrop.objectReferences[0]));
            if (string.Compare(sExt, sFirstExt, true) != 0 && string.Compare(sExt, sSecondExt, true) != 0)
            {
                if (iMode == 1)
                {
                    if (string.Compare(sExt, sIdleExt, true) != 0)
                    {
                        DragAndDrop.visualMode = DragAndDropVisualMode.Rejected;
                    }
                }
                else
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Rejected;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first background object under kTestRoot whose parent is also the parent of the
    /// actor found under the same root, or null when none matches.
    /// </summary>
    public static GameObject FindCTBackGroundGameObject(GameObject kTestRoot)
    {
        GameObject kBackground = null;
        GameObject kActor = FindCTActorGameObjectFromRoot(kTestRoot);
        Transform[] aTransforms = kTestRoot.GetComponentsInChildren<Transform>();
        foreach (Transform kTransform in aTransforms)
        {
            if (IdentifyCTObjectMono.IdentifyCTBackGroundObj(kTransform.gameObject))
            {
                // The actor found above must exist and have a parent for this comparison.
                if (kTransform.parent.gameObject.Equals(kActor.transform.parent.gameObject))
                {
                    kBackground = kTransform.gameObject;
                    break;
                }
            }
        }
        return kBackground;
    }

    /// <summary>
    /// Points a camera at the actor's face from along the actor's local -Y axis, at the distance
    /// where the face's height fills a one-degree vertical field of view. The field of view stays
    /// at one degree and perspective is forced. The near clip plane is 0.01 only while positioning
    /// and is restored afterwards.
    /// </summary>
    public static bool FitCameraEditorMode(GameObject kCTActor, GameObject kCamera)
    {
        if (kCTActor == null || kCamera == null)
        {
            return false;
        }
        float fNearClip = kCamera.GetComponent<Camera>().nearClipPlane;
        kCamera.GetComponent<Camera>().nearClipPlane = 0.01f;
        kCamera.GetComponent<Camera>().fieldOfView = 1f;
        GameObject kFace = kCTActor.transform.FindChild("CtActor/CtmRoot/Face").gameObject;
        if (kFace == null)
        {
            return false;
        }
        if (kCamera.GetComponent<Camera>().orthographic)
        {
            kCamera.GetComponent<Camera>().orthographic = false;
        }
        Bounds kBounds = kFace.GetComponent<Renderer>().bounds;
        // Height of the face's world-space bounding box.
        float fHeight = kBounds.max.y - kFace.GetComponent<Renderer>().bounds.min.y;
        // distance = height / (2·tan(fov/2)); Mathf.Deg2Rad converts degrees to radians. Example:
        // height 0.2 at 1 degree gives 0.2 / 0.01745 ≈ 11.46.
        float fDistance = fHeight / (2f * Mathf.Tan(kCamera.GetComponent<Camera>().fieldOfView * 0.5f * Mathf.Deg2Rad));
        // The camera sits fDistance units along the actor's local -Y axis from its origin.
        kCamera.transform.position = kCTActor.transform.TransformPoint(new Vector3(0f, -fDistance, 0f));
        // The up vector is the actor's forward direction in world space, taken as the difference
        // of two transformed points.
        kCamera.transform.LookAt(kFace.GetComponent<Renderer>().bounds.center, kCTActor.transform.TransformPoint(Vector3.forward) - kCTActor.transform.TransformPoint(Vector3.zero));
        kCamera.GetComponent<Camera>().nearClipPlane = fNearClip;
        return true;
    }

    /// <summary>
    /// Works out a viewing distance for a background or an actor: three times the distance at which
    /// its height fills the camera's vertical field of view, or the actor's stored m_BaseDistance
    /// when that is non-zero. While measuring, the object's scale is set to one, or to the
    /// background's base scale, and it is restored before returning. Returns 0 when the object is
    /// neither a background nor has a Face child. Example: height 0.2 at 1 degree gives about
    /// 11.46, times 3 is about 34.4.
    /// </summary>
    public static float CalculateBaseDistance(GameObject kSelectGameObj, Camera kOurCam)
    {
        if (kSelectGameObj == null || kOurCam == null)
        {
            return 0f;
        }
        Vector3 kOldScale = kSelectGameObj.transform.localScale;
        // Measuring at unit scale makes the result independent of the object's current scale.
        kSelectGameObj.transform.localScale = new Vector3(1f, 1f, 1f);
        CTBackgroundProperty kBackground = kSelectGameObj.GetComponent<CTBackgroundProperty>();
        Transform kFaceTransform = kSelectGameObj.transform.FindChild("CtActor/CtmRoot/Face");
        GameObject kTarget = null;
        if (kFaceTransform != null)
        {
            kTarget = kFaceTransform.gameObject;
        }
        float fHeight = 1f;
        float fDistance = 0f;
        // A background takes precedence over a Face child.
        if (kBackground != null)
        {
            kSelectGameObj.transform.localScale = kBackground.m_kBaseScale;
            kTarget = kSelectGameObj;
            fHeight = kTarget.GetComponent<Renderer>().bounds.max.y - kTarget.GetComponent<Renderer>().bounds.min.y;
            fDistance = fHeight / (2f * Mathf.Tan(kOurCam.fieldOfView * 0.5f * Mathf.Deg2Rad));
            // Three times the fitting distance leaves the object a third of the view height.
            fDistance *= 3f;
        }
        else if (kTarget != null)
        {
            CTActorProperty kProperty = kSelectGameObj.GetComponent<CTActorProperty>();
            // A stored non-zero distance is used instead of measuring.
            if (kProperty != null && kProperty.m_BaseDistance != 0f)
            {
                fDistance = kProperty.m_BaseDistance;
            }
            else
            {
                fHeight = kTarget.GetComponent<Renderer>().bounds.max.y - kTarget.GetComponent<Renderer>().bounds.min.y;
                fDistance = fHeight / (2f * Mathf.Tan(kOurCam.fieldOfView * 0.5f * Mathf.Deg2Rad));
                fDistance *= 3f;
            }
        }
        kSelectGameObj.transform.localScale = kOldScale;
        return fDistance;
    }

    /// <summary>
    /// Sets the layer of the object and its active descendants; GetComponentsInChildren without
    /// true skips inactive children, which keep their layer. A null object, or a layer outside
    /// Unity's 0 to 31 range, changes nothing.
    /// </summary>
    public static void SetLayer(GameObject kSelectGameObj, int iLayer)
    {
        if (kSelectGameObj == null || iLayer < 0 || iLayer > 31)
        {
            return;
        }
        Transform[] aTransforms = kSelectGameObj.GetComponentsInChildren<Transform>();
        foreach (Transform kTransform in aTransforms)
        {
            kTransform.gameObject.layer = iLayer;
        }
    }

    /// <summary>
    /// Removes a layer from the culling mask of every enabled camera in Camera.allCameras that is
    /// not recognised as a CT camera. Example: layer 8 clears the mask bit worth 256.
    /// </summary>
    public static void AllCamLayerSetting(int iNowLayerNum)
    {
        foreach (Camera kCamera in Camera.allCameras)
        {
            if (!IdentifyCTCamera(kCamera.gameObject))
            {
                kCamera.cullingMask &= ~(1 << iNowLayerNum);
            }
        }
    }

    /// <summary>
    /// Places the camera at local (0, 0, distance) under its parent and turns it 180 degrees about
    /// Y to look back toward the parent's origin. The clip planes are then set 50 units either side
    /// of that distance. Example: a distance of 200 gives near 150 and far 250.
    /// </summary>
    public static void AdjustCameraPosAndPLane(ref Camera kRLCam, ref GameObject kSelectGameObj)
    {
        if (kRLCam == null || kSelectGameObj == null)
        {
            return;
        }
        float fNearClip = kRLCam.GetComponent<Camera>().nearClipPlane;
        kRLCam.GetComponent<Camera>().nearClipPlane = 300f;
        // The distance comes from the selection's measured height, or from its stored base
        // distance.
        float fDistance = CalculateBaseDistance(kSelectGameObj, kRLCam.GetComponent<Camera>());
        kRLCam.transform.localPosition = new Vector3(0f, 0f, fDistance);
        kRLCam.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
        float fDepth = fDistance;
        kRLCam.GetComponent<Camera>().nearClipPlane = fNearClip;
        kRLCam.GetComponent<Camera>().nearClipPlane = fDepth - 50f;
        kRLCam.GetComponent<Camera>().farClipPlane = fDepth + 50f;
    }

    /// <summary>
    /// Creates a camera that draws only iLayer on top of the other cameras, placed beside the actor
    /// under its parent and framed with AdjustCameraPosAndPLane. It gets the one-degree field of
    /// view used elsewhere, a depth just above the highest camera so it renders last, and
    /// depth-only clearing so it draws over earlier output. RLCameraControl is added but disabled.
    /// If a background sits beside the actor, its corners are stored in viewport coordinates.
    /// </summary>
    public static GameObject CreatRLCamera(GameObject BrotherCTActor, int iLayer)
    {
        GameObject kCamObj = new GameObject("RL Camera");
        kCamObj.AddComponent(typeof(Camera));
        kCamObj.AddComponent<RLCameraControl>();
        RLCameraControl kCamControl = kCamObj.GetComponent<RLCameraControl>();
        kCamControl.enabled = false;
        if (BrotherCTActor.transform.parent != null)
        {
            kCamObj.transform.parent = BrotherCTActor.transform.parent;
        }
        kCamObj.GetComponent<Camera>().fieldOfView = 1f;
        kCamObj.AddComponent<CameraFogControl>();
        // 0.001 above the current maximum, so this camera renders after all existing ones.
        kCamObj.GetComponent<Camera>().depth = FindMaxCameraDepth() + 0.001f;
        // The mask is cleared before the single layer bit is added; iLayer 8 leaves a mask of 256.
        kCamObj.GetComponent<Camera>().cullingMask = 0;
        kCamObj.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
        kCamObj.GetComponent<Camera>().cullingMask |= 1 << iLayer;
        Camera kCamera = kCamObj.GetComponent<Camera>();
        AdjustCameraPosAndPLane(ref kCamera, ref BrotherCTActor);
        // An actor without a parent has no background beside it.
        GameObject kBackground = BrotherCTActor.transform.parent != null ? FindCTBackGroundGameObject(BrotherCTActor.transform.parent.gameObject) : null;
        if (kBackground != null)
        {
            CTBackgroundProperty kBgProperty = kBackground.GetComponent<CTBackgroundProperty>();
            if (kBgProperty != null)
            {
                MeshFilter kFilter = kBackground.GetComponent<MeshFilter>();
                if (kFilter != null && kFilter.GetComponent<Renderer>() != null && kBackground.transform.parent != null)
                {
                    float fWidth = kFilter.GetComponent<Renderer>().bounds.size.x;
                    float fHeight = kFilter.GetComponent<Renderer>().bounds.size.y;
                    Vector3 kLocal = kBackground.transform.localPosition;
                    // Corners are taken around the background's local position, using the size of
                    // its world bounds.
                    Vector3 kMin = new Vector3(kLocal.x - fWidth / 2f, kLocal.y - fHeight / 2f, kLocal.z);
                    Vector3 kMax = new Vector3(kLocal.x + fWidth / 2f, kLocal.y + fHeight / 2f, kLocal.z);
                    kMin = kBackground.transform.parent.TransformPoint(kMin);
                    kMax = kBackground.transform.parent.TransformPoint(kMax);
                    // The camera looks along the parent's -Z, so the parent's +X side shows on the
                    // left. That is why the max corner is stored as left-top and the min corner as
                    // right-bottom.
                    kBgProperty.m_kViewPosLeftTop = kCamObj.GetComponent<Camera>().WorldToViewportPoint(kMax);
                    kBgProperty.m_kViewPosRightBottom = kCamObj.GetComponent<Camera>().WorldToViewportPoint(kMin);
                }
            }
        }
        return kCamObj;
    }

    /// <summary>
    /// Renders the camera into its target texture and reads the bottom-left 200 by 200 pixels into
    /// a new texture. The active render texture is swapped for the read and restored afterwards.
    /// The camera needs a target texture at least that large.
    /// </summary>
    public static Texture2D CreatRTImage(Camera kCam)
    {
        RenderTexture kOldActive = RenderTexture.active;
        RenderTexture.active = kCam.targetTexture;
        kCam.Render();
        Texture2D kImage = new Texture2D(200, 200);
        kImage.ReadPixels(new Rect(0f, 0f, 200f, 200f), 0, 0);
        RenderTexture.active = kOldActive;
        return kImage;
    }

    /// <summary>
    /// Reads two strings from editor preferences under the keys WriteInfo writes; a missing key
    /// leaves its slot null.
    /// </summary>
    public static string[] GetAccountInfo()
    {
        string[] aInfo = new string[2];
        if (EditorPrefs.HasKey("CITD"))
        {
            aInfo[0] = EditorPrefs.GetString("CITD");
        }
        if (EditorPrefs.HasKey("CPTW"))
        {
            aInfo[1] = EditorPrefs.GetString("CPTW");
        }
        return aInfo;
    }

    /// <summary>
    /// Stores both strings in editor preferences, overwriting earlier values; it always returns
    /// true.
    /// </summary>
    public static bool WriteInfo(string sA, string sB)
    {
        EditorPrefs.SetString("CITD", sA);
        EditorPrefs.SetString("CPTW", sB);
        return true;
    }

    /// <summary>
    /// Forwards to IdentifyCTObjectMono, where the actor search is done.
    /// </summary>
    public static GameObject FindCTActorGameObjectFromRoot(GameObject kTestRoot)
    {
        return IdentifyCTObjectMono.FindCTActorGameObjectFromRoot(kTestRoot);
    }

    /// <summary>
    /// Forwards to IdentifyCTObjectMono, where the camera search is done.
    /// </summary>
    public static Camera FindCTCameraFormmRoot(GameObject kRoot)
    {
        return IdentifyCTObjectMono.FindCTCameraFormmRoot(kRoot);
    }

    public static bool IdentifyCTMeshObj(GameObject kTestGameObj)
    {
        return IdentifyCTObjectMono.IdentifyCTMeshObj(kTestGameObj);
    }

    public static GameObject[] FindCTActorGameObject()
    {
        return IdentifyCTObjectMono.FindCTActorGameObject();
    }

    public static bool IdentifyCTActor(GameObject kTestGameObj)
    {
        return IdentifyCTObjectMono.IdentifyCTActor(kTestGameObj);
    }

    public static bool IdentifyCTCamera(GameObject kTestCam)
    {
        return IdentifyCTObjectMono.IdentifyCTCamera(kTestCam);
    }

    /// <summary>
    /// Returns the current GUI mouse position as a Vector3 with z 0, after making sure a hierarchy
    /// window exists. The window type is internal, so it is looked up by name through reflection.
    /// EditorWindow.GetWindow returns an open window or creates one, and the result is kept in
    /// kHierachyWindow for later calls.
    /// </summary>
    public static Vector3? GetHeirachyWindowPosInEditor(ref EditorWindow kHierachyWindow)
    {
        if (kHierachyWindow == null)
        {
            System.Reflection.Assembly kAssembly = typeof(EditorWindow).Assembly;
            System.Type kType = kAssembly.GetType("UnityEditor.HierarchyWindow");
            kHierachyWindow = EditorWindow.GetWindow(kType);
        }
        if (kHierachyWindow == null)
        {
            return null;
        }
        // The position stays in the calling GUI's own coordinates; no conversion is done.
        Vector2 kMouse = Event.current.mousePosition;
        Vector3 kPos = new Vector3(kMouse.x, Event.current.mousePosition.y, 0f);
        return kPos;
    }

    /// <summary>
    /// Looks up the internal GameView type by name and returns the open game view, or a new one.
    /// </summary>
    public static EditorWindow GetGameView()
    {
        System.Reflection.Assembly kAssembly = typeof(EditorWindow).Assembly;
        System.Type kType = kAssembly.GetType("UnityEditor.GameView");
        return EditorWindow.GetWindow(kType);
    }

    /// <summary>
    /// Converts the current mouse position to coordinates relative to the game view's bottom-left
    /// corner, with y growing upward. Example: a window at (100, 50) that is 400 high has its
    /// bottom-left at (100, 450). A mouse at screen (150, 300) then becomes (50, -150), and after
    /// the flip (50, 150).
    /// </summary>
    public static Vector3? GetGameViewMousePosInEditor(ref EditorWindow kGameview)
    {
        if (kGameview == null)
        {
            System.Reflection.Assembly kAssembly = typeof(EditorWindow).Assembly;
            System.Type kType = kAssembly.GetType("UnityEditor.GameView");
            kGameview = EditorWindow.GetWindow(kType);
        }
        if (kGameview == null)
        {
            return null;
        }
        // Screen coordinates have y growing downward from the top.
        Vector2 kScreenPos = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
        float fHeight = kGameview.position.height;
        Vector2 kOrigin = Vector2.zero;
        kOrigin.x = kGameview.position.x;
        kOrigin.y = kGameview.position.y + fHeight;
        kScreenPos -= kOrigin;
        Vector3 kResult = Vector3.zero;
        kResult.x = kScreenPos.x;
        kResult.y = -kScreenPos.y;
        kResult.z = 0f;
        return kResult;
    }

    /// <summary>
    /// Returns the first loaded editor window whose full type name equals pName, such as
    /// "UnityEditor.GameView", or null when none matches.
    /// </summary>
    public static EditorWindow GetWindowByName(string pName)
    {
        Object[] aWindows = Resources.FindObjectsOfTypeAll(typeof(EditorWindow));
        foreach (Object kWindow in aWindows)
        {
            if (kWindow.GetType().ToString() == pName)
            {
                return (EditorWindow)kWindow;
            }
        }
        return null;
    }

    /// <summary>
    /// Setting transform.parent keeps the child's world position and rotation.
    /// </summary>
    public static void AddParent(ref GameObject kFather, ref GameObject kChild)
    {
        kChild.transform.parent = kFather.transform;
    }

    /// <summary>
    /// Imports a .uctMotion or .uctIdle file as a new animation clip on an actor, outside play
    /// mode. The motion comes from an asset if kCTMotion is given, otherwise from an absolute path.
    /// Every transform's world position, rotation and local scale is saved first and written back
    /// on each exit, so parsing never leaves the actor posed. A refused clip is removed along with
    /// its CTUBAnimation and false is returned; an accepted one is saved as an asset through
    /// SaveAnimation. Every return after the progress bar appears also clears it.
    /// </summary>
    public static bool LoadMotion(ref GameObject kTargetObj, Object kCTMotion = null, string sPathway = null)
    {
        if (Application.isPlaying)
        {
            return false;
        }
        // Only actors carrying CTPluginAPI can take motions.
        if (kTargetObj.GetComponent<CTPluginAPI>() == null)
        {
            return false;
        }
        // Refreshes m_kMainFolderPath, which SaveAnimation later writes into.
        ChangeFolderPath(new GameObject[] { kTargetObj });
        // Snapshot of the whole hierarchy, restored index by index, so the hierarchy must keep its
        // shape until then.
        Transform[] aBones = kTargetObj.GetComponentsInChildren<Transform>();
        Vector3[] aPositions = new Vector3[aBones.Length];
        Quaternion[] aRotations = new Quaternion[aBones.Length];
        Vector3[] aScales = new Vector3[aBones.Length];
        for (int i = 0; i < aBones.Length; i++)
        {
            aPositions[i] = aBones[i].position;
            aRotations[i] = aBones[i].rotation;
            aScales[i] = aBones[i].localScale;
        }
        DrawPressBar("Loading Motion... Hold On", 0.1f);
        string sDataPath = Application.dataPath;
        string sMotionPath = null;
        if (kCTMotion != null)
        {
            string sAssetPath = AssetDatabase.GetAssetPath(kCTMotion);
            // dataPath ends in "Assets" and the asset path begins with "Assets/", so replacing
            // that last "Assets" yields an absolute file path.
            sMotionPath = sDataPath.Substring(0, sDataPath.LastIndexOf("Assets")) + sAssetPath;
        }
        else if (sPathway != null)
        {
            sMotionPath = sPathway;
        }
        else
        {
            Debug.LogWarning("Something wrong, you should check out your input");
            for (int i = 0; i < aBones.Length; i++)
            {
                aBones[i].position = aPositions[i];
                aBones[i].rotation = aRotations[i];
                aBones[i].localScale = aScales[i];
            }
            Resources.UnloadUnusedAssets();
            EditorUtility.ClearProgressBar();
            return false;
        }
        // A path with another extension loads nothing and continues to the success path below.
        if (sMotionPath != null)
        {
            if (string.Compare(Path.GetExtension(sMotionPath), ".uctMotion", true) == 0 || string.Compare(Path.GetExtension(sMotionPath), ".uctIdle", true) == 0)
            {
                CTToolKit kToolKit = new CTToolKit(null);
                // The file is read through WWW with a file URL, and its bytes go to the toolkit.
                WWW kFile = new WWW("file://" + sMotionPath);
                kToolKit.LoadFile(kFile.bytes);
                kFile.Dispose();
                DrawPressBar("Loading Motion... Hold On", 0.85f);
                // Records the Animation component so the clip addition can be undone.
                Undo.RecordObject(kTargetObj.GetComponent<Animation>(), "CUnityFunction");
                // The clip is named after the file, as the asset is.
                string sMotionName = Path.GetFileNameWithoutExtension(sMotionPath);
                bool bLoaded = kToolKit.LoadCTMotion(kTargetObj, "Script", sMotionName);
                DrawPressBar("Done...", 1f);
                // A file the toolkit refused, or without the extension pref any edition but 4, has
                // its clip and matching CTUBAnimation removed, and the call returns false.
                if (!bLoaded || (!ValidateCTActor() && kToolKit.FileEdition != 4))
                {
                    Object.DestroyImmediate(kTargetObj.GetComponent<Animation>().GetClip(sMotionName));
                    CTUBAnimation[] aAnimations = kTargetObj.GetComponents<CTUBAnimation>();
                    foreach (CTUBAnimation kAnimation in aAnimations)
                    {
                        if (string.Compare(kAnimation.MotionName, sMotionName) == 0)
                        {
                            Object.DestroyImmediate(kAnimation);
                            break;
                        }
                    }
                    for (int i = 0; i < aBones.Length; i++)
                    {
                        aBones[i].position = aPositions[i];
                        aBones[i].rotation = aRotations[i];
                        aBones[i].localScale = aScales[i];
                    }
                    Resources.UnloadUnusedAssets();
                    EditorUtility.ClearProgressBar();
                    return false;
                }
                // SaveAnimation needs a non-empty folder argument to run.
                SaveAnimation(kTargetObj, kTargetObj.GetComponent<CTActorProperty>().m_kMainFolderPath);
            }
        }
        // The success path also puts the saved pose back, undoing any pose the parser applied.
        for (int i = 0; i < aBones.Length; i++)
        {
            aBones[i].position = aPositions[i];
            aBones[i].rotation = aRotations[i];
            aBones[i].localScale = aScales[i];
        }
        Resources.UnloadUnusedAssets();
        EditorUtility.ClearProgressBar();
        AssetDatabase.Refresh();
        return true;
    }

    /// <summary>
    /// Removes the clip at iIndex from the object's Animation and destroys every CTUBAnimation
    /// whose MotionName matches that clip's name. iIndex must be a valid clip index, and the
    /// Animation must hold at least one clip for the shorter array to be made. Example: clips {A,
    /// B, C} with iIndex 1 leave {A, C}.
    /// </summary>
    public static void RemoveAnimation(GameObject kGameObj, int iIndex)
    {
        AnimationClip[] aClips = AnimationUtility.GetAnimationClips(kGameObj);
        AnimationClip[] aRemaining = new AnimationClip[kGameObj.GetComponent<Animation>().GetClipCount() - 1];
        int nCount = 0;
        for (int i = 0; i < kGameObj.GetComponent<Animation>().GetClipCount(); i++)
        {
            if (i != iIndex)
            {
                aRemaining[nCount] = aClips[i];
                nCount++;
            }
        }
        CTUBAnimation[] aAnimations = kGameObj.GetComponents<CTUBAnimation>();
        // A null clip at that index skips the cleanup; otherwise all matching CTUBAnimations are
        // destroyed, not only the first.
        if (aClips[iIndex])
        {
            foreach (CTUBAnimation kAnimation in aAnimations)
            {
                if (string.Compare(kAnimation.MotionName, aClips[iIndex].name) == 0)
                {
                    Object.DestroyImmediate(kAnimation);
                }
            }
        }
        AnimationUtility.SetAnimationClips(kGameObj.GetComponent<Animation>(), aRemaining);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Loads each object as a motion or script and reports the names of those that failed in one
    /// dialog. Names are joined with commas and a final "and": a, b, c give "Motion:a, b, and c",
    /// two give "Motion:a, and b", and one gives "Motion:a". One failure gets a different sentence
    /// than several. The same sAssetMotionPath is passed for every object, so its extension picks
    /// the loader for all of them.
    /// </summary>
    public static void MutipleLoadScriptOrMotion(ref GameObject kSelectGameObj, List<Object> kMotionScriptObjs, string sAssetMotionPath)
    {
        List<string> kInvalidNames = new List<string>();
        foreach (Object kObj in kMotionScriptObjs)
        {
            int nResult = LoadScriptOrMotion(ref kSelectGameObj, kObj, sAssetMotionPath);
            // Any result but -1 counts as a failure.
            if (nResult != -1)
            {
                kInvalidNames.Add(kObj.name);
            }
        }
        string sMessage = "Motion:";
        int nIndex = 1;
        foreach (string sName in kInvalidNames)
        {
            if (kInvalidNames.Count == 1)
            {
                sMessage += sName;
            }
            else if (kInvalidNames.Count == nIndex)
            {
                sMessage = sMessage + "and " + sName;
            }
            else
            {
                sMessage = sMessage + sName + ", ";
            }
            nIndex++;
        }
        if (kInvalidNames.Count >= 1)
        {
            if (kInvalidNames.Count > 1)
            {
                sMessage += " are invalid! These motions cannot be parsed.  If you are not using the free version, it may be because you have input invalid data.";
            }
            else
            {
                sMessage += " is invalid! You cannot parse this motion with the free version of CrazyTalk Unity Plug-in.";
            }
            EditorUtility.DisplayDialog("CrazyTalk", sMessage, "OK");
        }
    }

    /// <summary>
    /// Picks the loader from the extension of sAssetMotionPath, compared case-insensitively.
    /// Returns -1 when loading succeeded and 2 otherwise, including for any other extension.
    /// </summary>
    public static int LoadScriptOrMotion(ref GameObject kSelectGameObj, Object kMotionScriptObj, string sAssetMotionPath)
    {
        bool bLoaded = false;
        if (string.Compare(Path.GetExtension(sAssetMotionPath), ".uctMotion", true) == 0 || string.Compare(Path.GetExtension(sAssetMotionPath), ".uctIdle", true) == 0)
        {
            bLoaded = LoadMotion(ref kSelectGameObj, kMotionScriptObj, null);
        }
        if (string.Compare(Path.GetExtension(sAssetMotionPath), ".uctScript", true) == 0)
        {
            bLoaded = LoadScript(ref kSelectGameObj, kMotionScriptObj, null);
        }
        if (!bLoaded)
        {
            return 2;
        }
        return -1;
    }

    /// <summary>
    /// Imports a .uctScript file as an animation clip with its audio, with the same pose snapshot
    /// and restore rules as LoadMotion. Parsing runs inside a try, so a throwing parser also
    /// restores the pose and returns false. On success, ResetAudio writes the actor's audio clip to
    /// a WAV under the main folder and re-imports it, and then the clips are saved.
    /// </summary>
    public static bool LoadScript(ref GameObject kTargetObj, Object kCTScript = null, string sPathway = null)
    {
        if (Application.isPlaying)
        {
            return false;
        }
        if (kTargetObj.GetComponent<CTPluginAPI>() == null)
        {
            return false;
        }
        ChangeFolderPath(new GameObject[] { kTargetObj });
        Transform[] aBones = kTargetObj.GetComponentsInChildren<Transform>();
        Vector3[] aPositions = new Vector3[aBones.Length];
        Quaternion[] aRotations = new Quaternion[aBones.Length];
        Vector3[] aScales = new Vector3[aBones.Length];
        for (int i = 0; i < aBones.Length; i++)
        {
            aPositions[i] = aBones[i].position;
            aRotations[i] = aBones[i].rotation;
            aScales[i] = aBones[i].localScale;
        }
        DrawPressBar("Loading Script... Hold On", 0.1f);
        string sDataPath = Application.dataPath;
        string sScriptPath = null;
        if (kCTScript != null)
        {
            string sAssetPath = AssetDatabase.GetAssetPath(kCTScript);
            sScriptPath = sDataPath.Substring(0, sDataPath.LastIndexOf("Assets")) + sAssetPath;
        }
        else if (sPathway != null)
        {
            sScriptPath = sPathway;
        }
        else
        {
            Debug.Log("Path missing");
            for (int i = 0; i < aBones.Length; i++)
            {
                aBones[i].position = aPositions[i];
                aBones[i].rotation = aRotations[i];
                aBones[i].localScale = aScales[i];
            }
            Resources.UnloadUnusedAssets();
            EditorUtility.ClearProgressBar();
            AssetDatabase.Refresh();
            return false;
        }
        if (sScriptPath != null)
        {
            // Any other extension loads nothing and continues to the success path.
            if (string.Compare(Path.GetExtension(sScriptPath), ".uctScript", true) == 0)
            {
                CTToolKit kToolKit = new CTToolKit(null);
                WWW kFile = new WWW("file://" + sScriptPath);
                bool bLoaded = false;
                // The actor's voice before the import, put back if the script is refused.
                AudioClip kVoice = kTargetObj.GetComponent<AudioSource>().clip;
                // The clip is named after the file, as the asset is.
                string sScriptName = Path.GetFileNameWithoutExtension(sScriptPath);
                try
                {
                    kToolKit.LoadFile(kFile.bytes);
                    kFile.Dispose();
                    DrawPressBar("Loading Script... Hold On", 0.85f);
                    Undo.RecordObject(kTargetObj.GetComponent<Animation>(), "CUnityFunction");
                    bLoaded = kToolKit.LoadCTScript(kTargetObj, sScriptName);
                }
                catch
                {
                    Debug.Log("Animation Error");
                    for (int i = 0; i < aBones.Length; i++)
                    {
                        aBones[i].position = aPositions[i];
                        aBones[i].rotation = aRotations[i];
                        aBones[i].localScale = aScales[i];
                    }
                    Resources.UnloadUnusedAssets();
                    EditorUtility.ClearProgressBar();
                    return false;
                }
                // A file the toolkit refused, or without the extension pref any edition but 4, is
                // removed again.
                if (!bLoaded || (!ValidateCTActor() && kToolKit.FileEdition != 4))
                {
                    // The refused clip is looked up by the same file-derived name it was loaded
                    // under.
                    AnimationClip kClip = kTargetObj.GetComponent<Animation>().GetClip(sScriptName);
                    Object.DestroyImmediate(kClip);
                    // Puts back the voice saved before parsing, dropping any clip the parser set.
                    kTargetObj.GetComponent<AudioSource>().clip = kVoice;
                    CTUBAnimation[] aAnimations = kTargetObj.GetComponents<CTUBAnimation>();
                    foreach (CTUBAnimation kAnimation in aAnimations)
                    {
                        if (string.Compare(kAnimation.MotionName, sScriptName) == 0)
                        {
                            Object.DestroyImmediate(kAnimation);
                            break;
                        }
                    }
                    for (int i = 0; i < aBones.Length; i++)
                    {
                        aBones[i].position = aPositions[i];
                        aBones[i].rotation = aRotations[i];
                        aBones[i].localScale = aScales[i];
                    }
                    Resources.UnloadUnusedAssets();
                    EditorUtility.ClearProgressBar();
                    return false;
                }
                // ResetAudio saves whichever clip the AudioSource holds at this point.
                CTActorProperty kProperty = kTargetObj.GetComponent<CTActorProperty>();
                ResetAudio(kTargetObj, kProperty.m_kMainFolderPath, sScriptName);
                DrawPressBar("Done...", 1f);
                SaveAnimation(kTargetObj, kProperty.m_kMainFolderPath);
            }
        }
        for (int i = 0; i < aBones.Length; i++)
        {
            aBones[i].position = aPositions[i];
            aBones[i].rotation = aRotations[i];
            aBones[i].localScale = aScales[i];
        }
        Resources.UnloadUnusedAssets();
        EditorUtility.ClearProgressBar();
        AssetDatabase.Refresh();
        return true;
    }

    /// <summary>
    /// Shows the same failure dialog as MutipleLoadScriptOrMotion for a ready list of names; an
    /// empty list shows nothing.
    /// </summary>
    public static void ShowMotionInvalid(List<string> kMotionNames)
    {
        if (kMotionNames.Count >= 1)
        {
            string sMessage = "Motion:";
            int nIndex = 1;
            foreach (string sName in kMotionNames)
            {
                if (kMotionNames.Count == 1)
                {
                    sMessage += sName;
                }
                else if (kMotionNames.Count == nIndex)
                {
                    sMessage = sMessage + "and " + sName;
                }
                else
                {
                    sMessage = sMessage + sName + ", ";
                }
                nIndex++;
            }
            if (kMotionNames.Count > 1)
            {
                sMessage += " are invalid! These motions cannot be parsed.  If you are not using the free version, it may be because you have input invalid data.";
            }
            else
            {
                sMessage += " is invalid! You cannot parse this motion with the free version of CrazyTalk Unity Plug-in.";
            }
            EditorUtility.DisplayDialog("CrazyTalk", sMessage, "OK");
        }
    }

    /// <summary>
    /// Highest depth among enabled cameras. The search starts at 0, so the result is never below 0;
    /// cameras at -1 and 2 give 2.
    /// </summary>
    public static float FindMaxCameraDepth()
    {
        float fMaxDepth = 0f;
        foreach (Camera kCamera in Camera.allCameras)
        {
            if (kCamera.depth > fMaxDepth)
            {
                fMaxDepth = kCamera.depth;
            }
        }
        return fMaxDepth;
    }

    /// <summary>
    /// Shows the editor progress bar under a fixed title; callers clear it with
    /// EditorUtility.ClearProgressBar.
    /// </summary>
    public static void DrawPressBar(string sInfo, float fProgress)
    {
        EditorUtility.DisplayProgressBar("CrazyTalk Avatar", sInfo, fProgress);
    }

    /// <summary>
    /// Registers the actor's keyframe controls with its CTPluginAPI after recording CtmRoot's scale
    /// and turning the actor. A new BonePose RLKeyframeControl on the actor stores its local
    /// transform after the turn. Then, for each transform in the hierarchy, the first control whose
    /// channel is Deform or BonePose is added to the plugin, so each transform registers at most
    /// one.
    /// </summary>
    public static void SaveToKeyframeControl(GameObject kGobj)
    {
        GameObject kRoot = kGobj.transform.FindChild("CtActor/CtmRoot").gameObject;
        // CtmRoot must already carry an RLKeyframeControl; its scale is read before the actor is
        // turned.
        kRoot.GetComponent<RLKeyframeControl>().LocalS = kRoot.transform.localScale;
        kGobj.transform.up = new Vector3(0f, 0f, 1f);
        kGobj.transform.forward = new Vector3(0f, 1f, 0f);
        // Added after the turn, so LocalR holds the new rotation.
        RLKeyframeControl kKeyframe = kGobj.AddComponent<RLKeyframeControl>();
        kKeyframe.Channel = "BonePose";
        kKeyframe.LocalR = kGobj.transform.localRotation;
        kKeyframe.LocalT = kGobj.transform.localPosition;
        kKeyframe.LocalS = kGobj.transform.localScale;
        CTPluginAPI kPlugin = kGobj.GetComponent<CTPluginAPI>();
        Transform[] aTransforms = kGobj.GetComponentsInChildren<Transform>();
        foreach (Transform kTransform in aTransforms)
        {
            RLKeyframeControl[] aKeyframes = kTransform.GetComponents<RLKeyframeControl>();
            foreach (RLKeyframeControl kControl in aKeyframes)
            {
                if (string.Compare(kControl.Channel, "Deform") == 0)
                {
                    kPlugin.AddKeyFrameControl(kControl);
                    break;
                }
                if (string.Compare(kControl.Channel, "BonePose") == 0)
                {
                    kPlugin.AddKeyFrameControl(kControl);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resets the face to its default pose through CTPluginAPI. Does nothing when the object, its
    /// CtmRoot child or the plugin is missing.
    /// </summary>
    public static void SetDefaultFacePos(GameObject kGobj)
    {
        if (kGobj == null)
        {
            return;
        }
        Transform kRoot = kGobj.transform.FindChild("CtActor/CtmRoot");
        if (kRoot == null)
        {
            return;
        }
        CTPluginAPI kPlugin = kGobj.GetComponent<CTPluginAPI>();
        if (kPlugin != null)
        {
            kPlugin.SetDefaultPos();
        }
    }

    /// <summary>
    /// Loads a .uctProject file into a root object and returns the actor, or null on any failure.
    /// LoadingCTModelPreProcess prepares the root and path, CTToolKit parses the file, and
    /// LoadingCTModelPostProcess saves assets and applies adjustments. fProgress is passed through
    /// to the toolkit by reference.
    /// </summary>
    public static GameObject LoadProj(ref GameObject kRootObj, ref float? fProgress, Object kChildObj = null, string sPathway = null)
    {
        DrawProgressBar kDrawProgress = new DrawProgressBar(DrawPressBar);
        GameObject kGobj = null;
        string sPath = LoadingCTModelPreProcess(ref kRootObj, kChildObj, sPathway);
        bool bIsProject = string.Compare(Path.GetExtension(sPath), ".uctProject", true) == 0;
        // An empty path means PreProcess has already logged and cleaned up; the extension test
        // rejects any other file type.
        if (sPath == string.Empty || !bIsProject)
        {
            return null;
        }
        CTToolKit kToolkit = new CTToolKit(kRootObj);
        DrawPressBar("Loading Actor Prepare... Check Mode", 0.1f);
        try
        {
            WWW kFile = new WWW("file://" + sPath);
            if (kToolkit.LoadFile(kFile.bytes))
            {
                kFile.Dispose();
                kGobj = kToolkit.GetCTProject(kDrawProgress, ref fProgress, 1f, 1f);
                kGobj.transform.parent = kRootObj.transform;
            }
            else
            {
                kFile.Dispose();
                // A parse failure or an exception shows the failure dialog and destroys the root,
                // including one the caller passed in.
                LoadingCTModelFailProcess(ref kRootObj, ref kGobj);
                return null;
            }
        }
        catch
        {
            LoadingCTModelFailProcess(ref kRootObj, ref kGobj);
            return null;
        }
        DrawPressBar("Loading Actor Prepare... Check Mode", 1f);
        return LoadingCTModelPostProcess(ref kRootObj, ref kGobj, sPath, ref kToolkit);
    }

    /// <summary>
    /// True only when the "StateExtension" preference exists and is true; a missing key counts as
    /// false. Callers treat false as allowing only files whose FileEdition is 4.
    /// </summary>
    private static bool ValidateCTActor()
    {
        bool bExtension = false;
        if (EditorPrefs.HasKey("StateExtension"))
        {
            bExtension = EditorPrefs.GetBool("StateExtension");
        }
        if (!bExtension)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Raises the actor's parent to the actor's position plus half the face's world height in y;
    /// the actor moves with it as its child. Example: an actor at y 1 with a face 0.4 high puts the
    /// parent at y 1.2.
    /// </summary>
    private static void EditActorPos(GameObject kActor)
    {
        GameObject kFace = kActor.transform.Find("CtActor/CtmRoot/Face").gameObject;
        Vector3 kSize = kFace.GetComponent<SkinnedMeshRenderer>().GetComponent<Renderer>().bounds.size;
        float fHalfHeight = kSize.y / 2f;
        Transform kParent = kActor.transform.parent.transform;
        kParent.position = new Vector3(kActor.transform.position.x, kActor.transform.position.y + fHalfHeight, kActor.transform.position.z);
    }

    /// <summary>
    /// Loads a .uctModel file the same way LoadProj loads a project, but takes the actor from
    /// GetCTActor.
    /// </summary>
    public static GameObject LoadActor(ref GameObject kRootObj, Object kChildObj = null, string sPathway = null)
    {
        DrawProgressBar kDrawProgress = new DrawProgressBar(DrawPressBar);
        GameObject kGobj = null;
        string sPath = LoadingCTModelPreProcess(ref kRootObj, kChildObj, sPathway);
        bool bIsModel = string.Compare(Path.GetExtension(sPath), ".uctModel", true) == 0;
        if (sPath == string.Empty || !bIsModel)
        {
            return null;
        }
        CTToolKit kToolkit = new CTToolKit(kRootObj);
        DrawPressBar("Loading Actor Prepare... Check Mode", 0.1f);
        try
        {
            WWW kFile = new WWW("file://" + sPath);
            if (kToolkit.LoadFile(kFile.bytes))
            {
                kFile.Dispose();
                kGobj = kToolkit.GetCTActor(kDrawProgress, 1f);
                kGobj.transform.parent = kRootObj.transform;
            }
            else
            {
                kFile.Dispose();
                LoadingCTModelFailProcess(ref kRootObj, ref kGobj);
                return null;
            }
        }
        catch
        {
            LoadingCTModelFailProcess(ref kRootObj, ref kGobj);
            return null;
        }
        DrawPressBar("Loading Actor Prepare... Check Mode", 1f);
        AddParent(ref kRootObj, ref kGobj);
        return LoadingCTModelPostProcess(ref kRootObj, ref kGobj, sPath, ref kToolkit);
    }

    /// <summary>
    /// Makes sure a root exists and holds no earlier actor, then turns the input into an absolute
    /// file path. Without a root it creates one named CTRoot0, CTRoot1 and so on, taking the first
    /// name GameObject.Find does not return; Find only sees active objects. Every recognised CT
    /// object, and every object named Background, under the root is destroyed. Returns string.Empty
    /// when neither input is given, destroying any root it created itself.
    /// </summary>
    private static string LoadingCTModelPreProcess(ref GameObject kRootObj, Object kChildObj, string sPathway)
    {
        bool bCreatedRoot = false;
        if (kRootObj == null)
        {
            bCreatedRoot = true;
            int nIndex = 0;
            while (true)
            {
                if (GameObject.Find("CTRoot" + nIndex.ToString()) == null)
                {
                    kRootObj = new GameObject("CTRoot" + nIndex.ToString());
                    break;
                }
                nIndex++;
            }
        }
        string sPath = null;
        Transform[] aTransforms = kRootObj.GetComponentsInChildren<Transform>();
        foreach (Transform kTransform in aTransforms)
        {
            // Destroying a parent also destroys its children, and Unity's == reports destroyed
            // objects as null, so those later entries are skipped here.
            if (kTransform == null)
            {
                continue;
            }
            if (!IdentifyCTObjectMono.IdentifyCTGameObj(kTransform.gameObject) && string.Compare(kTransform.name, "Background") != 0)
            {
                continue;
            }
            Object.DestroyImmediate(kTransform.gameObject);
        }
        if (kChildObj != null)
        {
            string sDataPath = Application.dataPath;
            string sAssetPath = AssetDatabase.GetAssetPath(kChildObj);
            sPath = sDataPath.Substring(0, sDataPath.LastIndexOf("Assets")) + sAssetPath;
        }
        else if (sPathway != null)
        {
            sPath = sPathway;
        }
        else
        {
            Debug.LogWarning("Something wrong, you should check out your input");
            if (bCreatedRoot)
            {
                Object.DestroyImmediate(kRootObj);
            }
            return string.Empty;
        }
        if (sPath == null)
        {
            if (bCreatedRoot)
            {
                Object.DestroyImmediate(kRootObj);
            }
            return string.Empty;
        }
        return sPath;
    }

    /// <summary>
    /// Finishes an import. It checks the file edition, straightens the background, names the actor
    /// and its asset folder, saves audio and clips, merges eye textures, extends the throat mask,
    /// and saves every mesh and material. It then runs the blink and connect controls once and
    /// applies the geometry and shader adjustments. ResetAllMaterials turns the in-memory meshes
    /// into assets, so the mesh swaps made before it are what gets saved, and the later adjustments
    /// work on the saved meshes.
    /// </summary>
    private static GameObject LoadingCTModelPostProcess(ref GameObject kRootObj, ref GameObject kGobj, string sPath, ref CTToolKit kToolkit)
    {
        CTActorProperty kProperty = kGobj.GetComponent<CTActorProperty>();
        if (!ValidateCTActor())
        {
            // Without the extension preference, only edition 4 files load; they are flagged as
            // demo and their base scale is recorded.
            if (kToolkit.FileEdition != 4)
            {
                EditorUtility.ClearProgressBar();
                // The first dialog button opens a web page; with either button the root and actor
                // are destroyed and null is returned.
                if (EditorUtility.DisplayDialog("CrazyTalk", "You cannot parse this actor before buying CrazyTalk Extension", "Purchase", "Close"))
                {
                    Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en03");
                }
                Object.DestroyImmediate(kRootObj);
                Object.DestroyImmediate(kGobj);
                Resources.UnloadUnusedAssets();
                return null;
            }
            kProperty.m_bDemo = true;
            kProperty.m_kActorBaseScale = kGobj.transform.localScale;
        }
        Transform kBackground = kRootObj.transform.Find("Background");
        if (kBackground != null)
        {
            // The background is parented to a new pivot at the world origin, and the pivot is
            // rotated 270 degrees about X. This turns the background, position included, about
            // that origin before the pivot is removed.
            GameObject kPivot = new GameObject();
            kBackground.parent = kPivot.transform;
            kPivot.transform.Rotate(new Vector3(270f, 0f, 0f));
            kBackground.parent = kRootObj.transform;
            Object.DestroyImmediate(kPivot);
            // The scale after straightening is kept as the background's base scale, which
            // CalculateBaseDistance uses.
            kBackground.gameObject.AddComponent<CTBackgroundProperty>().m_kBaseScale = kBackground.localScale;
        }
        kGobj.name = Path.GetFileNameWithoutExtension(sPath);
        string sName = kGobj.name;
        // The asset folder is named after the file; "Hero.uctModel" gives
        // "Assets/Resources/CTResources/Hero".
        kProperty.m_kMainFolderPath = "Assets/Resources/CTResources/" + sName;
        AnimationClip[] aClips = AnimationUtility.GetAnimationClips(kGobj);
        foreach (AnimationClip kClip in aClips)
        {
            // ResetAudio names the WAV after each clip, and SaveAnimation writes all clips on
            // every pass.
            ResetAudio(kGobj, sName, kClip.name);
            SaveAnimation(kGobj, sName);
        }
        SetParsingFromEditor(kGobj);
        CombineEyeTexture(kGobj);
        // The throat mask is flattened 0.02 lower in local z and joined back to its outline; see
        // ExtendMasks.
        ExtendMasks(kGobj, "CtActor/CtmRoot/Throat", -0.02f);
        // An actor without make-up skips the offset, as MakeupModify does.
        if (kGobj.transform.FindChild("CtActor/CtmRoot/Make_up") != null)
        {
            Mesh kMakeupMesh = Object.Instantiate<Mesh>(kGobj.transform.FindChild("CtActor/CtmRoot/Make_up").GetComponent<SkinnedMeshRenderer>().sharedMesh);
            SkinnedMeshRenderer kMakeup = kGobj.transform.FindChild("CtActor/CtmRoot/Make_up").GetComponent<SkinnedMeshRenderer>();
            Vector3[] aVertices = new Vector3[kMakeupMesh.vertices.Length];
            for (int i = 0; i < aVertices.Length; i++)
            {
                aVertices[i] = kMakeupMesh.vertices[i];
                // Each make-up vertex moves 0.00001 toward +z.
                aVertices[i].z = aVertices[i].z + 1e-05f;
            }
            kMakeupMesh.vertices = aVertices;
            Object.DestroyImmediate(kMakeup.sharedMesh);
            kMakeup.sharedMesh = kMakeupMesh;
        }
        // Saved after the mask and make-up meshes were replaced, so the new meshes become the
        // assets and no asset is destroyed.
        DrawPressBar("Save Materials...", 0.4f);
        ResetAllMaterials(kGobj);
        RLBlinkMorphControl[] aBlinkControls = kGobj.GetComponentsInChildren<RLBlinkMorphControl>();
        // Each blink and connect control runs one full editor cycle, Awake to LateUpdate, before
        // the eye and teeth positions are measured.
        foreach (RLBlinkMorphControl kBlink in aBlinkControls)
        {
            kBlink.EditorAwake();
            kBlink.EditorStart();
            kBlink.EditorUpdate();
            kBlink.EditorLateUpdate();
        }
        RLConnectControl[] aConnectControls = kGobj.GetComponentsInChildren<RLConnectControl>();
        foreach (RLConnectControl kConnect in aConnectControls)
        {
            kConnect.EditorAwake();
            kConnect.EditorStart();
            kConnect.EditorUpdate();
            kConnect.EditorLateUpdate();
        }
        AdjustEyePosition(kGobj);
        AdjustTeethPosition(kGobj);
        MeshPatcher(kGobj);
        EyeLashMeshModify(kGobj);
        MakeupModify(kGobj);
        MoveEye(kGobj);
        IdentifyCTObjectMono.ChangeToUnLightShaderPath(kGobj, PlayerSettings.useDirect3D11);
        // The depth scale is a quarter of CtmRoot's y scale; a y scale of 2 gives 0.5.
        float fDepthScale = kGobj.transform.FindChild("CtActor/CtmRoot").transform.localScale.y / 4f;
        ScaleMeshAndRecalculateNormal(kGobj, new Vector3(1f, 1f, fDepthScale));
        kProperty.m_kVersion = "1.2";
        kGobj.AddComponent<AvatarShaderControl>();
        DrawPressBar("Done...", 1f);
        EditorUtility.ClearProgressBar();
        Resources.UnloadUnusedAssets();
        AssetDatabase.Refresh();
        return kGobj;
    }

    /// <summary>
    /// Shows the failure dialog and destroys the root and any half-built actor, whether the caller
    /// supplied the root or PreProcess created it.
    /// </summary>
    private static void LoadingCTModelFailProcess(ref GameObject kRootObj, ref GameObject kGobj)
    {
        EditorUtility.ClearProgressBar();
        EditorUtility.DisplayDialog("CrazyTalk", "Loading Fail, Resource Missing", "OK");
        Object.DestroyImmediate(kRootObj);
        Object.DestroyImmediate(kGobj);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Builds a flat quad in the XZ plane, with normals from RecalculateNormals. The half extents
    /// are 1.02 by 0.76 by default. With an actor they become twice the face mesh's bounds size, so
    /// a face 0.3 wide and 0.4 tall gives half extents 0.6 and 0.8. U grows toward -X, since UV
    /// (0,0) sits at the +X, -Z corner.
    /// </summary>
    public static Mesh CreatMesh(GameObject kCTActor = null)
    {
        float fHalfWidth = 1.02f;
        float fHalfHeight = 0.76f;
        if (kCTActor)
        {
            Bounds kBounds = kCTActor.transform.FindChild("CtActor/CtmRoot/Face").GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds;
            fHalfWidth = kBounds.size.x * 2f;
            fHalfHeight = kBounds.size.y * 2f;
        }
        Mesh kMesh = new Mesh();
        Vector3[] aVertices = new Vector3[4];
        // Two triangles over the four corners, sharing the diagonal from vertex 0 to vertex 2.
        int[] aTriangles = new int[] { 1, 0, 2, 2, 0, 3 };
        Vector2[] aUVs = new Vector2[4];
        aVertices[0] = new Vector3(fHalfWidth, 0f, -fHalfHeight);
        aVertices[1] = new Vector3(-fHalfWidth, 0f, -fHalfHeight);
        aVertices[2] = new Vector3(-fHalfWidth, 0f, fHalfHeight);
        aVertices[3] = new Vector3(fHalfWidth, 0f, fHalfHeight);
        aUVs[0] = new Vector2(0f, 0f);
        aUVs[1] = new Vector2(1f, 0f);
        aUVs[2] = new Vector2(1f, 1f);
        aUVs[3] = new Vector2(0f, 1f);
        kMesh.vertices = aVertices;
        kMesh.triangles = aTriangles;
        kMesh.uv = aUVs;
        kMesh.RecalculateNormals();
        return kMesh;
    }

    /// <summary>
    /// Adds a textured quad beside the actor: in mode 0 a Background with an unlit transparent
    /// shader, in mode 1 an invisible StencilBlocker with a depth-mask shader. It returns the
    /// actor, not the quad. A parentless actor is moved, together with the quad, under a new root;
    /// otherwise the quad becomes the actor's child. Either way the quad ends at local (0, 0.1, 0).
    /// </summary>
    private static GameObject AddMesh(GameObject kCTObject, Texture2D kBackGround, int nMode)
    {
        GameObject kPlane = nMode == 0 ? new GameObject("Background") : new GameObject("StencilBlocker");
        MeshFilter kFilter = kPlane.AddComponent<MeshFilter>();
        MeshRenderer kRenderer = kPlane.AddComponent<MeshRenderer>();
        Mesh kMesh = CreatMesh(kCTObject);
        kFilter.sharedMesh = kMesh;
        kFilter.sharedMesh.RecalculateBounds();
        Material kMaterial = nMode == 0 ? new Material(Shader.Find("RL/Unlit-Transparent-Depth")) : new Material(Shader.Find("Stencils/Masks/DepthMask"));
        // A queue of -1 lets the shader's own render queue apply.
        kMaterial.renderQueue = -1;
        kRenderer.material = kMaterial;
        kRenderer.sharedMaterial.mainTexture = kBackGround;
        // Mode 0 is also turned 180 degrees about Y, which the blocker is not.
        Vector3 kRotation = nMode == 0 ? new Vector3(270f, 180f, 0f) : new Vector3(270f, 0f, 0f);
        kPlane.transform.Rotate(kRotation);
        if (kCTObject.transform.parent == null)
        {
            GameObject kNewRoot = new GameObject("RLNew_(AddMesh)");
            kPlane.transform.parent = kNewRoot.transform;
            kCTObject.transform.parent = kNewRoot.transform;
        }
        else
        {
            kPlane.transform.parent = kCTObject.transform;
        }
        kPlane.transform.localPosition = new Vector3(0f, 0.1f, 0f);
        if (nMode == 1)
        {
            // Fully transparent white, drawn in render queue 3000.
            Color kColor = new Color(1f, 1f, 1f, 0f);
            kRenderer.sharedMaterial.color = kColor;
            kRenderer.sharedMaterial.renderQueue = 3000;
        }
        // Gives EditorRestoreOpacity an opacity control to find on the quad, starting at full
        // opacity.
        RLMeshPropertyControl kMeshProperty = kPlane.AddComponent<RLMeshPropertyControl>();
        kMeshProperty.DefaultOpacity = 1f;
        Resources.UnloadUnusedAssets();
        return kCTObject;
    }

    /// <summary>
    /// Returns null for a null actor; otherwise builds the blocker with AddMesh in mode 1.
    /// </summary>
    public static GameObject AddStencilBlocker(GameObject kCTObject, Texture2D kBackGround)
    {
        if (kCTObject == null)
        {
            return null;
        }
        return AddMesh(kCTObject, kBackGround, 1);
    }

    /// <summary>
    /// Returns null for a null actor; otherwise builds the background with AddMesh in mode 0.
    /// </summary>
    public static GameObject AddReviseBackGround(GameObject kCTObject, Texture2D kBackGround)
    {
        if (kCTObject == null)
        {
            return null;
        }
        return AddMesh(kCTObject, kBackGround, 0);
    }

    /// <summary>
    /// Adds a default-sized Background quad as a sibling of the actor, under a new root named "auto
    /// new" when the actor has no parent. Unlike AddMesh it uses render queue 0, applies only the
    /// 270-degree turn about X, and sets no local position.
    /// </summary>
    public static GameObject AddBackGround(GameObject kCTObject, Texture2D kBackGround)
    {
        GameObject kPlane = new GameObject("Background");
        MeshFilter kFilter = kPlane.AddComponent<MeshFilter>();
        MeshRenderer kRenderer = kPlane.AddComponent<MeshRenderer>();
        Mesh kMesh = CreatMesh(null);
        kFilter.sharedMesh = kMesh;
        kFilter.sharedMesh.RecalculateBounds();
        Material kMaterial = new Material(Shader.Find("RL/Unlit-Transparent-Depth"));
        kMaterial.renderQueue = 0;
        kRenderer.material = kMaterial;
        kRenderer.sharedMaterial.mainTexture = kBackGround;
        kPlane.transform.Rotate(new Vector3(270f, 0f, 0f));
        if (kCTObject.transform.parent == null)
        {
            GameObject kNewRoot = new GameObject("auto new");
            kPlane.transform.parent = kNewRoot.transform;
            kCTObject.transform.parent = kNewRoot.transform;
        }
        else
        {
            kPlane.transform.parent = kCTObject.transform.parent.transform;
        }
        Resources.UnloadUnusedAssets();
        return kCTObject;
    }

    /// <summary>
    /// Sets the alpha of every shared material that has _Color, on the object and all its
    /// descendants, inactive ones included. Because shared materials are edited, other renderers
    /// using the same material fade too.
    /// </summary>
    public static void EditorFade(GameObject kTargetObj, float fAlphaValue)
    {
        if (kTargetObj == null)
        {
            return;
        }
        Renderer[] aRenderers = kTargetObj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer kRenderer in aRenderers)
        {
            for (int i = 0; i < kRenderer.sharedMaterials.Length; i++)
            {
                if (kRenderer.sharedMaterials[i])
                {
                    if (kRenderer.sharedMaterials[i].HasProperty("_Color"))
                    {
                        Color kColor = kRenderer.sharedMaterials[i].color;
                        kColor.a = fAlphaValue;
                        kRenderer.sharedMaterials[i].color = kColor;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls RestoreOpacity on each renderer's opacity control once per non-null material slot;
    /// renderers without the control are skipped.
    /// </summary>
    public static void EditorRestoreOpacity(GameObject kTargetObj)
    {
        Renderer[] aRenderers = kTargetObj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer kRenderer in aRenderers)
        {
            for (int i = 0; i < kRenderer.sharedMaterials.Length; i++)
            {
                if (kRenderer.sharedMaterials[i])
                {
                    RLMeshPropertyControl kControl = kRenderer.gameObject.GetComponent<RLMeshPropertyControl>();
                    if (kControl)
                    {
                        kControl.RestoreOpacity();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the last active scene view to the target's rotation turned 90 degrees about X and then
    /// 180 about Y, and centres the view on the target. The target's transform is borrowed to
    /// compose that rotation and is restored before returning. An open scene view is required.
    /// </summary>
    public static bool FocusScenetoTarget(GameObject kTargetObj)
    {
        Vector3 kDown = kTargetObj.transform.TransformDirection(Vector3.up * -1f);
        Quaternion kOldRotation = kTargetObj.transform.rotation;
        Vector3 kOldPosition = kTargetObj.transform.position;
        Quaternion kLook = Quaternion.FromToRotation(Vector3.forward, kDown);
        SceneView.lastActiveSceneView.rotation = kLook;
        SceneView.lastActiveSceneView.rotation = kTargetObj.transform.rotation;
        kTargetObj.transform.rotation = SceneView.lastActiveSceneView.rotation;
        kTargetObj.transform.Rotate(new Vector3(90f, 0f, 0f));
        kTargetObj.transform.Rotate(new Vector3(0f, 180f, 0f));
        SceneView.lastActiveSceneView.rotation = kTargetObj.transform.rotation;
        SceneView.lastActiveSceneView.pivot = kTargetObj.transform.position;
        kTargetObj.transform.rotation = kOldRotation;
        kTargetObj.transform.position = kOldPosition;
        return true;
    }

    /// <summary>
    /// Marks every keyframe control under the target as being set up from the editor; it always
    /// returns true.
    /// </summary>
    private static bool SetParsingFromEditor(GameObject kTarget)
    {
        RLKeyframeControl[] aKeyframes = kTarget.GetComponentsInChildren<RLKeyframeControl>();
        foreach (RLKeyframeControl kKeyframe in aKeyframes)
        {
            kKeyframe.SetParsingFromEditorState = true;
        }
        return true;
    }

    /// <summary>
    /// Records the world position, world rotation and local scale of every transform under the
    /// object, inactive ones included, for ResetBones. The value arrays are reused when their
    /// length already matches and replaced otherwise, while kBoneTrans is always replaced. Returns
    /// false in play mode or for a null object.
    /// </summary>
    public static bool SaveBones(GameObject kTargetObj, ref Transform[] kBoneTrans, ref Vector3[] aSaveBonesP, ref Quaternion[] aSaveBonesR, ref Vector3[] aSaveBonesS)
    {
        if (Application.isPlaying)
        {
            return false;
        }
        if (kTargetObj == null)
        {
            return false;
        }
        Transform[] aTransforms = kTargetObj.GetComponentsInChildren<Transform>(true);
        kBoneTrans = new Transform[aTransforms.Length];
        if (aSaveBonesP == null || aSaveBonesP.Length != aTransforms.Length)
        {
            aSaveBonesP = new Vector3[aTransforms.Length];
        }
        if (aSaveBonesR == null || aSaveBonesR.Length != aTransforms.Length)
        {
            aSaveBonesR = new Quaternion[aTransforms.Length];
        }
        if (aSaveBonesS == null || aSaveBonesS.Length != aTransforms.Length)
        {
            aSaveBonesS = new Vector3[aTransforms.Length];
        }
        int nIndex = 0;
        foreach (Transform kTransform in aTransforms)
        {
            kBoneTrans[nIndex] = kTransform;
            aSaveBonesP[nIndex] = kTransform.position;
            aSaveBonesR[nIndex] = kTransform.rotation;
            aSaveBonesS[nIndex] = kTransform.localScale;
            nIndex++;
        }
        return true;
    }

    /// <summary>
    /// Forces the game view to repaint, opening one through EditorWindow.GetWindow if none is open.
    /// </summary>
    public static void RepaintGameView()
    {
        System.Reflection.Assembly kAssembly = typeof(EditorWindow).Assembly;
        System.Type kType = kAssembly.GetType("UnityEditor.GameView");
        EditorWindow kGameView = EditorWindow.GetWindow(kType);
        kGameView.Repaint();
    }

    /// <summary>
    /// Writes the saved poses back in the order SaveBones captured them, then clears kBoneTrans, so
    /// a second call fails until SaveBones runs again. It refuses in play mode, when any array is
    /// missing, or when the lengths differ.
    /// </summary>
    public static bool ResetBones(ref Transform[] kBoneTrans, ref Vector3[] aSaveBonesP, ref Quaternion[] aSaveBonesR, ref Vector3[] aSaveBonesS)
    {
        if (Application.isPlaying)
        {
            return false;
        }
        if (aSaveBonesP == null || aSaveBonesR == null || aSaveBonesS == null || kBoneTrans == null)
        {
            return false;
        }
        if (aSaveBonesP.Length != kBoneTrans.Length || aSaveBonesR.Length != kBoneTrans.Length || aSaveBonesS.Length != kBoneTrans.Length)
        {
            return false;
        }
        for (int i = 0; i < kBoneTrans.Length; i++)
        {
            kBoneTrans[i].position = aSaveBonesP[i];
            kBoneTrans[i].rotation = aSaveBonesR[i];
            kBoneTrans[i].localScale = aSaveBonesS[i];
        }
        kBoneTrans = null;
        return true;
    }

    /// <summary>
    /// Turns off the AudioSource's play-on-awake and re-imports its clip as a 2D sound, compressed
    /// with Vorbis at an optimized sample rate.
    /// </summary>
    private static bool LoadCTAudio(GameObject kTargetObj, string kFilePath)
    {
        AudioSource kSource = kTargetObj.GetComponent<AudioSource>();
        kTargetObj.GetComponent<AudioSource>().clip = AssetDatabase.LoadAssetAtPath(kFilePath + ".wav", typeof(AudioClip)) as AudioClip;
        kTargetObj.GetComponent<AudioSource>().clip = kSource.clip;
        kTargetObj.GetComponent<AudioSource>().playOnAwake = false;
        string sClipPath = AssetDatabase.GetAssetPath(kSource.clip);
        AudioImporter kImporter = AssetImporter.GetAtPath(sClipPath) as AudioImporter;
        kImporter.threeD = false;
        AudioImporterSampleSettings kSettings = kImporter.defaultSampleSettings;
        kSettings.compressionFormat = AudioCompressionFormat.Vorbis;
        kSettings.sampleRateSetting = AudioSampleRateSetting.OptimizeSampleRate;
        kImporter.defaultSampleSettings = kSettings;
        AssetDatabase.ImportAsset(sClipPath);
        return true;
    }

    /// <summary>
    /// Writes the actor's current audio clip to "&lt;main&gt;/Audio/&lt;name&gt;Audio.wav" and
    /// re-imports it through LoadCTAudio. For name "Hello" and main folder
    /// "Assets/Resources/CTResources/Hero", the file is
    /// "Assets/Resources/CTResources/Hero/Audio/HelloAudio.wav". Returns false in play mode, for a
    /// null object, or when no clip is set.
    /// </summary>
    private static bool ResetAudio(GameObject kTargetObj, string kMainFolderName, string sAudioName)
    {
        if (Application.isPlaying || kTargetObj == null)
        {
            return false;
        }
        AudioSource kSource = kTargetObj.GetComponent<AudioSource>();
        if (kSource.clip == null)
        {
            return false;
        }
        string sMainFolder = GetMainFolderPath(kTargetObj);
        // An absolute path is used for the file write; the same folder stays project-relative for
        // the asset load.
        string sFullFolder = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("Assets")) + sMainFolder;
        SaveWav(sFullFolder + "/Audio/" + sAudioName + "Audio.wav", kSource.clip);
        // The refresh lets the asset database see the new file before it is loaded.
        AssetDatabase.Refresh();
        LoadCTAudio(kTargetObj, sMainFolder + "/Audio/" + sAudioName + "Audio");
        return true;
    }

    /// <summary>
    /// Writes the clip as a 16-bit PCM WAV file, creating its folder first.
    /// </summary>
    private static void SaveWav(string sFilePath, AudioClip kClip)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(sFilePath));
        // Samples are interleaved across channels, so a stereo clip of 1000 samples yields 2000
        // values.
        float[] aSamples = new float[kClip.samples * kClip.channels];
        kClip.GetData(aSamples, 0);
        using (BinaryWriter kWriter = new BinaryWriter(File.Create(sFilePath)))
        {
            kWriter.Write("RIFF".ToCharArray());
            // RIFF chunk size: the 36 header bytes after this field plus two bytes per sample
            // value, so 2000 values give 4036.
            kWriter.Write(36 + aSamples.Length * 2);
            kWriter.Write("WAVEfmt ".ToCharArray());
            // The fmt chunk is 16 bytes long, and format 1 marks uncompressed PCM.
            kWriter.Write(16);
            kWriter.Write((short)1);
            kWriter.Write((short)kClip.channels);
            kWriter.Write(kClip.frequency);
            // Byte rate and block align for 16-bit samples; mono at 44100 Hz gives 88200 and 2.
            kWriter.Write(kClip.frequency * kClip.channels * 2);
            kWriter.Write((short)(kClip.channels * 2));
            kWriter.Write((short)16);
            kWriter.Write("data".ToCharArray());
            kWriter.Write(aSamples.Length * 2);
            foreach (float fSample in aSamples)
            {
                // Each float is clamped to [-1, 1] and scaled to a signed 16-bit value; 0.5
                // becomes 16383 after truncation.
                kWriter.Write((short)(System.Math.Max(-1f, System.Math.Min(1f, fSample)) * 32767f));
            }
        }
    }

    /// <summary>
    /// Uses the actor's m_kMainFolderPath when it has CTActorProperty; otherwise
    /// "Assets/Resources/CTResources/" plus the object's name.
    /// </summary>
    private static string GetMainFolderPath(GameObject kGameObj)
    {
        string sFolder;
        CTActorProperty kProperty = kGameObj.GetComponent<CTActorProperty>();
        if (kProperty != null)
        {
            sFolder = kProperty.m_kMainFolderPath;
        }
        else
        {
            sFolder = "Assets/Resources/CTResources/" + kGameObj.name;
        }
        return sFolder;
    }

    /// <summary>
    /// Saves each clip of the object's Animation as "&lt;main&gt;/Animation/&lt;clip&gt;.anim",
    /// creating the asset or overwriting the existing one with CopySerialized. The saved clip is
    /// then added back under its own name, so the component refers to the asset. kMainFolderName
    /// only has to be non-empty; the folder itself comes from GetMainFolderPath.
    /// </summary>
    public static bool SaveAnimation(GameObject kTargetObj, string kMainFolderName)
    {
        Resources.UnloadUnusedAssets();
        if (Application.isPlaying)
        {
            return false;
        }
        if (kTargetObj == null || kTargetObj.GetComponent<Animation>() == null || kMainFolderName == "")
        {
            return false;
        }
        string sMainFolder = GetMainFolderPath(kTargetObj);
        string sAnimationFolder = sMainFolder + "/Animation";
        // The project-relative path is resolved against the editor's working directory, the
        // project folder.
        if (!Directory.Exists(sAnimationFolder))
        {
            Directory.CreateDirectory(sAnimationFolder);
        }
        AnimationClip[] aClips = AnimationUtility.GetAnimationClips(kTargetObj);
        foreach (AnimationClip kClip in aClips)
        {
            if (kClip == null)
            {
                continue;
            }
            AnimationClip kSaved = AssetDatabase.LoadMainAssetAtPath(sAnimationFolder + "/" + kClip.name + ".anim") as AnimationClip;
            if (kSaved == null)
            {
                kSaved = new AnimationClip();
                EditorUtility.CopySerialized(kClip, kSaved);
                AssetDatabase.CreateAsset(kSaved, sAnimationFolder + "/" + kClip.name + ".anim");
                // AddClip with an existing name replaces that clip, so the component now holds the
                // saved asset.
                kTargetObj.GetComponent<Animation>().AddClip(kSaved, kSaved.name);
            }
            else
            {
                EditorUtility.CopySerialized(kClip, kSaved);
                kTargetObj.GetComponent<Animation>().AddClip(kSaved, kSaved.name);
            }
        }
        AssetDatabase.Refresh();
        Resources.UnloadUnusedAssets();
        return true;
    }

    /// <summary>
    /// True when both arrays are non-null, of equal length and equal byte by byte; two nulls
    /// compare unequal.
    /// </summary>
    private static bool ClarifyByteArrayIsEqual(byte[] Target1, byte[] Target2)
    {
        if (Target1 == null || Target2 == null)
        {
            return false;
        }
        if (Target1.Length != Target2.Length)
        {
            return false;
        }
        for (int i = 0; i < Target1.Length; i++)
        {
            if (!object.Equals(Target1[i], Target2[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Writes a group of PNG byte arrays to disk without duplicates, imports them and binds each to
    /// a material. Entries with identical bytes share the first one's file: with entries {P0, P1,
    /// P2} where P2 equals P0, aSameAs becomes {0, 1, 0}. P0's file is then written twice, P2's own
    /// path is never written, and the third material gets P0's texture. The i-th material in
    /// kMaterial is paired with the i-th entry, so both must be filled in the same order.
    /// </summary>
    private static void Classify(Dictionary<string, byte[]> kDatas, List<Material> kMaterial, ref float fProgress)
    {
        string[] aPaths = new string[kDatas.Count];
        Dictionary<int, byte[]> kBytes = new Dictionary<int, byte[]>();
        int[] aSameAs = new int[kDatas.Count];
        for (int i = 0; i < kDatas.Count; i++)
        {
            aSameAs[i] = -1;
        }
        int nIndex = 0;
        foreach (KeyValuePair<string, byte[]> kPair in kDatas)
        {
            kBytes.Add(nIndex, kPair.Value);
            aPaths[nIndex] = kPair.Key;
            nIndex++;
        }
        for (int i = 0; i < kDatas.Count; i++)
        {
            if (aSameAs[i] == -1)
            {
                // Only entries not yet marked as copies are compared with the later ones.
                for (int j = i + 1; j < kDatas.Count; j++)
                {
                    if (ClarifyByteArrayIsEqual(kBytes[i], kBytes[j]))
                    {
                        aSameAs[j] = i;
                    }
                }
            }
        }
        for (int i = 0; i < aSameAs.Length; i++)
        {
            // Progress grows by 0.005 per entry and is handed back through fProgress.
            DrawPressBar("Save Materials Mesh...", fProgress = fProgress + 0.005f);
            if (aSameAs[i] == -1)
            {
                aSameAs[i] = i;
            }
            string sPath = aPaths[aSameAs[i]];
            File.WriteAllBytes(sPath, kBytes[aSameAs[i]]);
            AssetDatabase.Refresh();
            TextureImporter kImporter = AssetImporter.GetAtPath(sPath) as TextureImporter;
            TextureImporterSettings kSettings = new TextureImporterSettings();
            if (kImporter != null)
            {
                kImporter.ReadTextureSettings(kSettings);
                kSettings.readable = true;
                kSettings.wrapMode = TextureWrapMode.Clamp;
                // Face textures keep their size instead of being scaled to a power of two.
                if (sPath.Contains("Face"))
                {
                    kSettings.npotScale = TextureImporterNPOTScale.None;
                }
                kImporter.SetTextureSettings(kSettings);
            }
            AssetDatabase.ImportAsset(sPath);
            Texture2D kTexture = AssetDatabase.LoadAssetAtPath(sPath, typeof(Texture2D)) as Texture2D;
            if (kTexture)
            {
                kTexture.wrapMode = TextureWrapMode.Clamp;
            }
            int nMaterial = 0;
            foreach (Material kMat in kMaterial)
            {
                if (nMaterial == i)
                {
                    // Textures named with AlphaMap go to _AlphaMap, all others to _MainTex.
                    if (kTexture.name.Contains("AlphaMap"))
                    {
                        kMat.SetTexture("_AlphaMap", kTexture);
                        break;
                    }
                    kMat.SetTexture("_MainTex", kTexture);
                    break;
                }
                nMaterial++;
            }
        }
    }

    /// <summary>
    /// Sorts renderers for ResetAllMaterials: eyeball parts go into aRSpecial, the Face renderer
    /// into slot 0 of aRSpecial, and all others into aRNormal. Slot 0 is reserved here with a null.
    /// The key depends only on the object's name, so the first material decides the outcome, and
    /// renderers without materials land in neither list.
    /// </summary>
    private static void RetrieveRender(Renderer[] aRSource, List<Renderer> aRNormal, List<Renderer> aRSpecial)
    {
        aRSpecial.Add(null);
        foreach (Renderer kRenderer in aRSource)
        {
            string sName = kRenderer.gameObject.name;
            foreach (Material kMaterial in kRenderer.sharedMaterials)
            {
                if (kRenderer.gameObject.name.Contains("Teeth"))
                {
                    // Every renderer whose name contains Teeth uses the name Teeth, and therefore
                    // shares its texture and material file names.
                    sName = "Teeth";
                }
                string sProperty = "_MainTex";
                string sKey = sName + "Tex" + sProperty;
                if (sKey == "Eyeball_LTex_MainTex" || sKey == "Eyeball_RTex_MainTex" || sKey == "Eyeball_white_LTex_MainTex" || sKey == "Eyeball_white_RTex_MainTex" || sKey == "Eyeball_shadow_LTex_MainTex" || sKey == "Eyeball_shadow_RTex_MainTex" || sKey == "Eyeball_light_LTex_MainTex" || sKey == "Eyeball_light_RTex_MainTex")
                {
                    aRSpecial.Add(kRenderer);
                    break;
                }
                if (sKey == "FaceTex_MainTex")
                {
                    // Face is never sent to aRNormal; the loop carries on over its other materials
                    // with the same outcome.
                    aRSpecial[0] = kRenderer;
                }
                else
                {
                    aRNormal.Add(kRenderer);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Saves each normal renderer's textures as PNGs under "&lt;material folder&gt;/Texture/" and
    /// its material as "&lt;name&gt;Mat.mat". The renderer then gets a copy of that material with
    /// the imported textures bound. Texture names are "&lt;name&gt;Tex&lt;property&gt;.png", so a
    /// Face _MainTex becomes FaceTex_MainTex.png. An existing .mat is kept rather than overwritten,
    /// and renderers sharing a name, such as every Teeth part, share these files.
    /// </summary>
    private static void DoNormalRender(GameObject kTargetObj, List<Renderer> aRNormal)
    {
        CTActorProperty kProperty = kTargetObj.GetComponent<CTActorProperty>();
        string sMaterialFolder = kProperty.m_kMeterialFolderPath;
        float fProgress = 0.5f;
        foreach (Renderer kRenderer in aRNormal)
        {
            string sName = kRenderer.gameObject.name;
            DrawPressBar("Save Material Textures-" + sName, fProgress);
            string sTextureFolder = sMaterialFolder + "/Texture/";
            if (!Directory.Exists(sTextureFolder))
            {
                Directory.CreateDirectory(sTextureFolder);
            }
            foreach (Material kMaterial in kRenderer.sharedMaterials)
            {
                if (kRenderer.gameObject.name.Contains("Teeth"))
                {
                    sName = "Teeth";
                }
                Shader kShader = kMaterial.shader;
                int nCount = ShaderUtil.GetPropertyCount(kShader);
                for (int i = 0; i < nCount; i++)
                {
                    string sProperty = ShaderUtil.GetPropertyName(kShader, i);
                    string sTexPath = sTextureFolder + sName + "Tex" + sProperty + ".png";
                    if (ShaderUtil.GetPropertyType(kShader, i) == ShaderUtil.ShaderPropertyType.TexEnv)
                    {
                        Texture2D kTexture = kMaterial.GetTexture(sProperty) as Texture2D;
                        if (kTexture)
                        {
                            kTexture.wrapMode = TextureWrapMode.Clamp;
                            DrawPressBar("Convert Textures..." + sName, fProgress = fProgress + 0.02f);
                            byte[] aBytes;
                            // Alpha maps are re-encoded with red copied into alpha by RGB2RGBA.
                            if (sTexPath.Contains("AlphaMap"))
                            {
                                Texture2D kRGBA = RGB2RGBA(kTexture);
                                aBytes = kRGBA.EncodeToPNG();
                            }
                            else
                            {
                                aBytes = kTexture.EncodeToPNG();
                            }
                            File.WriteAllBytes(sTexPath, aBytes);
                            // The refresh makes the new PNG an asset, so its importer can be
                            // fetched.
                            AssetDatabase.Refresh();
                            TextureImporter kImporter = AssetImporter.GetAtPath(sTexPath) as TextureImporter;
                            TextureImporterSettings kSettings = new TextureImporterSettings();
                            if (kImporter != null)
                            {
                                kImporter.ReadTextureSettings(kSettings);
                                kSettings.readable = true;
                                kSettings.wrapMode = TextureWrapMode.Clamp;
                                if (sName.Contains("Face"))
                                {
                                    kSettings.npotScale = TextureImporterNPOTScale.None;
                                }
                                kImporter.SetTextureSettings(kSettings);
                            }
                            AssetDatabase.ImportAsset(sTexPath);
                        }
                    }
                }
                if (!File.Exists(sMaterialFolder + "/" + sName + "Mat.mat"))
                {
                    AssetDatabase.CreateAsset(kMaterial, sMaterialFolder + "/" + sName + "Mat.mat");
                }
                // The renderer gets a new material copied from the asset, not the asset itself.
                kRenderer.sharedMaterial = new Material(AssetDatabase.LoadAssetAtPath(sMaterialFolder + "/" + sName + "Mat.mat", typeof(Material)) as Material);
                for (int i = 0; i < nCount; i++)
                {
                    if (ShaderUtil.GetPropertyType(kShader, i) == ShaderUtil.ShaderPropertyType.TexEnv)
                    {
                        string sProperty = ShaderUtil.GetPropertyName(kShader, i);
                        string sTexPath = sTextureFolder + sName + "Tex" + sProperty + ".png";
                        Texture2D kTexture = AssetDatabase.LoadAssetAtPath(sTexPath, typeof(Texture2D)) as Texture2D;
                        if (kTexture)
                        {
                            kTexture.wrapMode = TextureWrapMode.Clamp;
                        }
                        kRenderer.sharedMaterial.SetTexture(sProperty, kTexture);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves the Face and eyeball renderers' textures and materials like DoNormalRender, but holds
    /// back the eye, Face, shadow and light textures in three dictionaries instead of writing them.
    /// After each material is copied, the copies whose texture names match a held-back file are
    /// listed per group. Classify then writes each group without duplicate files and binds the
    /// textures. All other textures are written and imported at once, and progress starts at 0.8.
    /// </summary>
    private static void DoSpecialRender(GameObject kTargetObj, List<Renderer> aRSpecial)
    {
        CTActorProperty kProperty = kTargetObj.GetComponent<CTActorProperty>();
        string sMaterialFolder = kProperty.m_kMeterialFolderPath;
        List<Material> kEyeMaterials = new List<Material>();
        List<Material> kShadowMaterials = new List<Material>();
        List<Material> kLightMaterials = new List<Material>();
        Dictionary<string, byte[]> kEyeDatas = new Dictionary<string, byte[]>();
        Dictionary<string, byte[]> kShadowDatas = new Dictionary<string, byte[]>();
        Dictionary<string, byte[]> kLightDatas = new Dictionary<string, byte[]>();
        bool bHasEye = false;
        bool bHasShadow = false;
        bool bHasLight = false;
        float fProgress = 0.8f;
        string sTextureFolder = sMaterialFolder + "/Texture/";
        if (!Directory.Exists(sTextureFolder))
        {
            Directory.CreateDirectory(sTextureFolder);
        }
        kProperty.m_kTextureFolderPath = sTextureFolder;
        foreach (Renderer kRenderer in aRSpecial)
        {
            string sName = kRenderer.gameObject.name;
            bool bDeferred = false;
            foreach (Material kMaterial in kRenderer.sharedMaterials)
            {
                Shader kShader = kMaterial.shader;
                string sFileName = "";
                int nCount = ShaderUtil.GetPropertyCount(kShader);
                for (int i = 0; i < nCount; i++)
                {
                    DrawPressBar("Save Materials Mesh...", fProgress = fProgress + 0.003f);
                    // Reset for each property, so only the current texture decides whether it is
                    // imported right away.
                    bDeferred = false;
                    string sProperty = ShaderUtil.GetPropertyName(kShader, i);
                    string sTexPath = sTextureFolder + sName + "Tex" + sProperty + ".png";
                    if (ShaderUtil.GetPropertyType(kShader, i) == ShaderUtil.ShaderPropertyType.TexEnv)
                    {
                        Texture2D kTexture = kMaterial.GetTexture(sProperty) as Texture2D;
                        if (kTexture)
                        {
                            kTexture.wrapMode = TextureWrapMode.Clamp;
                            byte[] aBytes = kTexture.EncodeToPNG();
                            sFileName = Path.GetFileNameWithoutExtension(sTexPath);
                            // Eye, eye white and Face textures, main and alpha, form the first
                            // group.
                            if (sFileName == "Eyeball_LTex_MainTex" || sFileName == "Eyeball_RTex_MainTex" || sFileName == "Eyeball_white_LTex_MainTex" || sFileName == "Eyeball_white_RTex_MainTex" || sFileName == "FaceTex_MainTex" || sFileName == "Eyeball_LTex_AlphaMap" || sFileName == "Eyeball_RTex_AlphaMap" || sFileName == "Eyeball_white_LTex_AlphaMap" || sFileName == "Eyeball_white_RTex_AlphaMap" || sFileName == "FaceTex_AlphaMap")
                            {
                                if (sFileName.Contains("AlphaMap"))
                                {
                                    Texture2D kRGBA = RGB2RGBA(kTexture);
                                    aBytes = kRGBA.EncodeToPNG();
                                }
                                bDeferred = true;
                                kEyeDatas.Add(sTexPath, aBytes);
                            }
                            else if (sFileName == "Eyeball_shadow_LTex_AlphaMap" || sFileName == "Eyeball_shadow_LTex_MainTex" || sFileName == "Eyeball_shadow_RTex_AlphaMap" || sFileName == "Eyeball_shadow_RTex_MainTex")
                            {
                                bDeferred = true;
                                if (sFileName.Contains("AlphaMap"))
                                {
                                    Texture2D kRGBA = RGB2RGBA(kTexture);
                                    aBytes = kRGBA.EncodeToPNG();
                                }
                                kShadowDatas.Add(sTexPath, aBytes);
                            }
                            else if (sFileName == "Eyeball_light_LTex_AlphaMap" || sFileName == "Eyeball_light_LTex_MainTex" || sFileName == "Eyeball_light_RTex_AlphaMap" || sFileName == "Eyeball_light_RTex_MainTex")
                            {
                                bDeferred = true;
                                if (sFileName.Contains("AlphaMap"))
                                {
                                    Texture2D kRGBA = RGB2RGBA(kTexture);
                                    aBytes = kRGBA.EncodeToPNG();
                                }
                                kLightDatas.Add(sTexPath, aBytes);
                            }
                            else
                            {
                                if (sFileName.Contains("AlphaMap"))
                                {
                                    Texture2D kRGBA = RGB2RGBA(kTexture);
                                    aBytes = kRGBA.EncodeToPNG();
                                }
                                File.WriteAllBytes(sTexPath, aBytes);
                                AssetDatabase.Refresh();
                            }
                            if (!bDeferred)
                            {
                                TextureImporter kImporter = AssetImporter.GetAtPath(sTexPath) as TextureImporter;
                                TextureImporterSettings kSettings = new TextureImporterSettings();
                                if (kImporter != null)
                                {
                                    kImporter.ReadTextureSettings(kSettings);
                                    kSettings.readable = true;
                                    kSettings.wrapMode = TextureWrapMode.Clamp;
                                    kImporter.SetTextureSettings(kSettings);
                                }
                                AssetDatabase.ImportAsset(sTexPath);
                            }
                        }
                    }
                }
                // As in DoNormalRender, an existing material asset is kept.
                if (!File.Exists(sMaterialFolder + "/" + sName + "Mat.mat"))
                {
                    AssetDatabase.CreateAsset(kMaterial, sMaterialFolder + "/" + sName + "Mat.mat");
                }
                kRenderer.sharedMaterial = new Material(AssetDatabase.LoadAssetAtPath(sMaterialFolder + "/" + sName + "Mat.mat", typeof(Material)) as Material);
                for (int i = 0; i < nCount; i++)
                {
                    if (ShaderUtil.GetPropertyType(kShader, i) == ShaderUtil.ShaderPropertyType.TexEnv)
                    {
                        string sProperty = ShaderUtil.GetPropertyName(kShader, i);
                        sFileName = Path.GetFileNameWithoutExtension(sTextureFolder + sName + "Tex" + sProperty + ".png");
                        // A material is listed once for each of its properties that matches a
                        // held-back file. The lists grow in the same renderer, material and
                        // property order as the dictionary entries, which pairs the i-th material
                        // with the i-th entry in Classify.
                        foreach (string sKey in kEyeDatas.Keys)
                        {
                            if (sFileName == Path.GetFileNameWithoutExtension(sKey))
                            {
                                bHasEye = true;
                                kEyeMaterials.Add(kRenderer.sharedMaterial);
                                break;
                            }
                        }
                        foreach (string sKey in kShadowDatas.Keys)
                        {
                            if (sFileName == Path.GetFileNameWithoutExtension(sKey))
                            {
                                bHasShadow = true;
                                kShadowMaterials.Add(kRenderer.sharedMaterial);
                                break;
                            }
                        }
                        foreach (string sKey in kLightDatas.Keys)
                        {
                            if (sFileName == Path.GetFileNameWithoutExtension(sKey))
                            {
                                bHasLight = true;
                                kLightMaterials.Add(kRenderer.sharedMaterial);
                                break;
                            }
                        }
                        string sTexPath = sTextureFolder + sName + "Tex" + sProperty + ".png";
                        // A held-back texture may not be on disk yet, so this can bind null until
                        // Classify binds it.
                        Texture2D kTexture = AssetDatabase.LoadAssetAtPath(sTexPath, typeof(Texture2D)) as Texture2D;
                        if (kTexture)
                        {
                            kTexture.wrapMode = TextureWrapMode.Clamp;
                        }
                        kRenderer.sharedMaterial.SetTexture(sProperty, kTexture);
                    }
                }
            }
        }
        // Each group is classified only when at least one material matched it.
        if (bHasEye)
        {
            Classify(kEyeDatas, kEyeMaterials, ref fProgress);
        }
        if (bHasShadow)
        {
            Classify(kShadowDatas, kShadowMaterials, ref fProgress);
        }
        if (bHasLight)
        {
            Classify(kLightDatas, kLightMaterials, ref fProgress);
        }
    }

    /// <summary>
    /// Saves every mesh, material and texture of the actor as assets under "&lt;main&gt;/Material".
    /// A scratch folder for ReplaceMesh, "Assets/NewFolder" or a new name beside it, is deleted at the end.
    /// </summary>
    public static void ResetAllMaterials(GameObject kTargetObj)
    {
        CTActorProperty kProperty = kTargetObj.GetComponent<CTActorProperty>();
        if (Application.isPlaying || !kTargetObj || !kProperty)
        {
            return;
        }
        // The scratch folder is the one CreateFolder made: a new name when the user has a NewFolder.
        string sScratchFolder = AssetDatabase.GUIDToAssetPath(AssetDatabase.CreateFolder("Assets", "NewFolder"));
        float fProgress = 0.2f;
        string sMainFolder = GetMainFolderPath(kTargetObj);
        string sMaterialFolder = sMainFolder + "/Material";
        if (!Directory.Exists(sMaterialFolder))
        {
            Directory.CreateDirectory(sMaterialFolder);
        }
        kProperty.m_kMeterialFolderPath = sMaterialFolder;
        List<Renderer> kNormalRenderers = new List<Renderer>();
        List<Renderer> kSpecialRenderers = new List<Renderer>();
        Renderer[] aRenderers = kTargetObj.GetComponentsInChildren<Renderer>(true);
        RetrieveRender(aRenderers, kNormalRenderers, kSpecialRenderers);
        MeshFilter[] aFilters = kTargetObj.GetComponentsInChildren<MeshFilter>(true);
        SkinnedMeshRenderer[] aSkins = kTargetObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (MeshFilter kFilter in aFilters)
        {
            // One mesh asset per object name, "<name>Mesh.asset"; two objects with the same name
            // share one file.
            string sMeshPath = sMaterialFolder + "/" + kFilter.name + "Mesh.asset";
            DrawPressBar("Save Materials Mesh...", fProgress = fProgress + 0.01f);
            // A new mesh becomes an asset at that path, while an existing file is overwritten
            // through ReplaceMesh.
            if (!File.Exists(sMaterialFolder + "/" + kFilter.name + "Mesh.asset"))
            {
                AssetDatabase.CreateAsset(kFilter.sharedMesh, sMaterialFolder + "/" + kFilter.name + "Mesh.asset");
            }
            else
            {
                ReplaceMesh(kFilter.sharedMesh, sMeshPath, sScratchFolder);
            }
            // Binds the filter to the asset at that path.
            kFilter.sharedMesh = AssetDatabase.LoadAssetAtPath(sMeshPath, typeof(Mesh)) as Mesh;
        }
        foreach (SkinnedMeshRenderer kSkin in aSkins)
        {
            string sMeshPath = sMaterialFolder + "/" + kSkin.name + "Mesh.asset";
            DrawPressBar("Save Materials SkinMesh...", fProgress = fProgress + 0.01f);
            if (!File.Exists(sMaterialFolder + "/" + kSkin.name + "Mesh.asset"))
            {
                AssetDatabase.CreateAsset(kSkin.sharedMesh, sMaterialFolder + "/" + kSkin.name + "Mesh.asset");
            }
            else
            {
                ReplaceMesh(kSkin.sharedMesh, sMeshPath, sScratchFolder);
            }
            kSkin.sharedMesh = AssetDatabase.LoadAssetAtPath(sMeshPath, typeof(Mesh)) as Mesh;
        }
        // Meshes are saved before textures and materials; normal renderers go first, then the Face
        // and eyes.
        DoNormalRender(kTargetObj, kNormalRenderers);
        DoSpecialRender(kTargetObj, kSpecialRenderers);
        // The scratch copies are no longer needed once every destination file is written.
        AssetDatabase.DeleteAsset(sScratchFolder);
        AssetDatabase.Refresh();
        AssetDatabase.SaveAssets();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Writes the mesh as an asset in the scratch folder, then copies that file over the
    /// destination on disk. Both paths are project-relative and are made absolute with the project
    /// root for File.Copy.
    /// </summary>
    private static void ReplaceMesh(Mesh kMesh, string kDstPath, string sScratchFolder)
    {
        string sTempPath = sScratchFolder + "/" + kMesh.name + "Mesh.asset";
        AssetDatabase.CreateAsset(kMesh, sTempPath);
        string sProjectPath = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("Assets"));
        File.Copy(sProjectPath + sTempPath, sProjectPath + kDstPath, true);
    }

    /// <summary>
    /// Saves the object as a prefab at "Assets/Prefabs/&lt;name&gt;.prefab".
    /// </summary>
    public static void CreatePrefab(GameObject kGo)
    {
        PrefabUtility.CreatePrefab("Assets/Prefabs/" + kGo.name + ".prefab", kGo);
    }

    /// <summary>
    /// Returns the angle between two vectors in radians, from their dot product over the product of
    /// their lengths. Example: (1,0,0) and (0,1,0) give acos(0), about 1.5708. A zero vector leaves
    /// the division without a value.
    /// </summary>
    public static float CauDegree(Vector3 kV1, Vector3 kV2)
    {
        float fCos = Vector3.Dot(kV1, kV2) / (Vector3.Distance(kV1, Vector3.zero) * Vector3.Distance(kV2, Vector3.zero));
        return (float)System.Math.Acos((double)fCos);
    }

    /// <summary>
    /// Drives the actor's CTMouseLookAt one editor step toward a gaze, using the last active scene
    /// view's camera and size. On the first call, flagged by bIsLookAtNeedAwake, the controller is
    /// woken, started and given the gaze, and the flag is then cleared so later calls only tick it.
    /// Returns false once GetGazeTime turns negative, on any exception, in play mode, or without a
    /// scene view or object.
    /// </summary>
    public static bool EditorGaze(ref GameObject kTargetObj, ref bool bIsLookAtNeedAwake, float fDegree, int nRadiusRatio, float fDuration)
    {
        if (Application.isPlaying || SceneView.lastActiveSceneView == null || kTargetObj == null)
        {
            return false;
        }
        try
        {
            CTMouseLookAt kLookAt = kTargetObj.GetComponent<CTMouseLookAt>();
            kLookAt.m_kSceneCam = SceneView.lastActiveSceneView.camera;
            if (bIsLookAtNeedAwake)
            {
                kLookAt.EditorAwake();
                kLookAt.EditorStart();
                kLookAt.GazeDuration = fDuration;
                // Half a frame at the target rate; a target of 30 gives 1/60.
                kLookAt.m_fDeltatime = 1f / (Application.targetFrameRate * 2);
                kLookAt.m_kScreenWH.x = SceneView.lastActiveSceneView.position.width;
                kLookAt.m_kScreenWH.y = SceneView.lastActiveSceneView.position.height;
                kLookAt.Gaze(fDegree, nRadiusRatio, fDuration);
                bIsLookAtNeedAwake = false;
            }
            kLookAt.m_fDeltatime = 1f / (Application.targetFrameRate * 2);
            kLookAt.m_kScreenWH.x = SceneView.lastActiveSceneView.position.width;
            kLookAt.m_kScreenWH.y = SceneView.lastActiveSceneView.position.height;
            kLookAt.EditorUpdate();
            kLookAt.EditorLateUpdate();
            if (kLookAt.GetGazeTime < 0f)
            {
                return false;
            }
        }
        catch (System.Exception kException)
        {
            Debug.Log(kException.ToString());
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same conversion as GetGameViewMousePosInEditor, for any window: relative to its bottom-left
    /// corner with y up. Returns null when there is no window.
    /// </summary>
    public static Vector3? GetWindowMousePosInEditor(EditorWindow kWindow)
    {
        if (kWindow == null)
        {
            return null;
        }
        Vector2 kScreenPos = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
        float fHeight = kWindow.position.height;
        Vector2 kOrigin = Vector2.zero;
        kOrigin.x = kWindow.position.x;
        kOrigin.y = kWindow.position.y + fHeight;
        kScreenPos -= kOrigin;
        Vector3 kResult = Vector3.zero;
        kResult.x = kScreenPos.x;
        kResult.y = -kScreenPos.y;
        kResult.z = 0f;
        return kResult;
    }

    /// <summary>
    /// Returns the mouse's screen position, pulled in so that a 200 by 300 box starting there stays
    /// on the screen. Example: on a 1920 by 1080 screen, a mouse at (1800, 900) gives (1720, 780).
    /// Positions outside the screen are returned unchanged.
    /// </summary>
    public static Vector2 CTFilterWindowAdjust()
    {
        Vector2 kPos = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
        Resolution kResolution = Screen.currentResolution;
        Vector2 kScreen = new Vector2(kResolution.width, (float)Screen.currentResolution.height);
        if (kPos.x > kScreen.x || kPos.x < 0f || kPos.y > kScreen.y || kPos.y < 0f)
        {
            return kPos;
        }
        if (kPos.x + 200f > kScreen.x)
        {
            kPos.x = kScreen.x - 200f;
        }
        if (kPos.y + 300f > kScreen.y)
        {
            kPos.y = kScreen.y - 300f;
        }
        return kPos;
    }

    /// <summary>
    /// Always rescans the actor for blink and connect controls and wakes them; the Start, Update
    /// and LateUpdate helpers reuse this scan.
    /// </summary>
    public static void EditorControlerAwake(GameObject kCTActor)
    {
        m_kRLBlinkMorphControls = kCTActor.GetComponentsInChildren<RLBlinkMorphControl>();
        m_kRLConnectControls = kCTActor.GetComponentsInChildren<RLConnectControl>();
        foreach (RLBlinkMorphControl kBlink in m_kRLBlinkMorphControls)
        {
            kBlink.EditorAwake();
        }
        foreach (RLConnectControl kConnect in m_kRLConnectControls)
        {
            kConnect.EditorAwake();
        }
    }

    /// <summary>
    /// Starts the cached controls, scanning the actor only when nothing is cached; call it after
    /// EditorControlerAwake.
    /// </summary>
    public static void EditorControlerStart(GameObject kCTActor)
    {
        if (m_kRLBlinkMorphControls == null)
        {
            m_kRLBlinkMorphControls = kCTActor.GetComponentsInChildren<RLBlinkMorphControl>();
        }
        if (m_kRLConnectControls == null)
        {
            m_kRLConnectControls = kCTActor.GetComponentsInChildren<RLConnectControl>();
        }
        foreach (RLBlinkMorphControl kBlink in m_kRLBlinkMorphControls)
        {
            kBlink.EditorStart();
        }
        foreach (RLConnectControl kConnect in m_kRLConnectControls)
        {
            kConnect.EditorStart();
        }
    }

    /// <summary>
    /// Runs one editor update of the cached controls, scanning only when nothing is cached.
    /// </summary>
    public static void EditorControlerUpdate(GameObject kCTActor)
    {
        if (m_kRLBlinkMorphControls == null)
        {
            m_kRLBlinkMorphControls = kCTActor.GetComponentsInChildren<RLBlinkMorphControl>();
        }
        if (m_kRLConnectControls == null)
        {
            m_kRLConnectControls = kCTActor.GetComponentsInChildren<RLConnectControl>();
        }
        foreach (RLBlinkMorphControl kBlink in m_kRLBlinkMorphControls)
        {
            kBlink.EditorUpdate();
        }
        foreach (RLConnectControl kConnect in m_kRLConnectControls)
        {
            kConnect.EditorUpdate();
        }
    }

    /// <summary>
    /// Late-update step of the same cycle, run after EditorControlerUpdate.
    /// </summary>
    public static void EditorControlerLateUpdate(GameObject kCTActor)
    {
        if (m_kRLBlinkMorphControls == null)
        {
            m_kRLBlinkMorphControls = kCTActor.GetComponentsInChildren<RLBlinkMorphControl>();
        }
        if (m_kRLConnectControls == null)
        {
            m_kRLConnectControls = kCTActor.GetComponentsInChildren<RLConnectControl>();
        }
        foreach (RLBlinkMorphControl kBlink in m_kRLBlinkMorphControls)
        {
            kBlink.EditorLateUpdate();
        }
        foreach (RLConnectControl kConnect in m_kRLConnectControls)
        {
            kConnect.EditorLateUpdate();
        }
    }

    /// <summary>
    /// Forgets the cached controls and meshes, so the next actor is looked up afresh.
    /// </summary>
    public static void ResetSingletonData()
    {
        m_kRLBlinkMorphControls = null;
        m_kRLConnectControls = null;
        m_aMeshFilter = null;
        m_kSkinnrender = null;
        m_kPreActorSARN = null;
        m_kCTActorProperty = null;
    }

    /// <summary>
    /// Turns a screen-space size into a world scale and passes it, with the world position, to the
    /// actor's keyframe control as a timed target. First, each CTUBAnimation whose motion matches a
    /// clip on the Animation updates its local keys. X and z of the scale are one hundredth of
    /// kScreenTargetS, and y is the smaller of the two when at most 1, else 1. So (50, 80) gives
    /// (0.5, 0.5, 0.8) and (150, 200) gives (1.5, 1, 2).
    /// </summary>
    public static bool EditorAddSpriteScreenTarget(GameObject kCharacter, Vector3? kWorldTargetT, Vector2? kScreenTargetS, float fDuration)
    {
        if (!kCharacter || !kWorldTargetT.HasValue || !kScreenTargetS.HasValue)
        {
            return false;
        }
        Vector3? kWorldScale = null;
        CTUBAnimation[] aAnimations = kCharacter.GetComponents<CTUBAnimation>();
        for (int i = 0; i < aAnimations.Length; i++)
        {
            foreach (AnimationState kState in kCharacter.GetComponent<Animation>())
            {
                string sClipName = kState.clip.name;
                if (aAnimations[i].MotionName == sClipName)
                {
                    aAnimations[i].UpdateActorLocalKeys();
                }
            }
        }
        if (kScreenTargetS.HasValue)
        {
            float fScaleY = 1f;
            Vector2 kScreenScale = kScreenTargetS.Value;
            if (kScreenScale.x * 0.01f <= kScreenScale.y * 0.01f)
            {
                if (kScreenScale.x * 0.01f <= 1f)
                {
                    fScaleY = kScreenScale.x * 0.01f;
                }
            }
            else
            {
                if (kScreenScale.y * 0.01f <= 1f)
                {
                    fScaleY = kScreenScale.y * 0.01f;
                }
            }
            kWorldScale = new Vector3(kScreenScale.x * 0.01f, fScaleY, kScreenScale.y * 0.01f);
        }
        return AddSpriteRTSTarget(kCharacter, kWorldTargetT, kWorldScale, fDuration);
    }

    /// <summary>
    /// Clears the root's rotation animation in every clip by setting empty curves on localRotation
    /// x, y, z and w. It then sets the keyframe control's 3D target over fDuration. The character
    /// must have Animation and RLKeyframeControl components.
    /// </summary>
    private static bool AddSpriteRTSTarget(GameObject kCharacter, Vector3? kWorldTargetT, Vector3? kWorldTargetS, float fDuration)
    {
        if (!kCharacter)
        {
            return false;
        }
        foreach (AnimationState kState in kCharacter.GetComponent<Animation>())
        {
            string sClipName = kState.clip.name;
            if (!string.IsNullOrEmpty(sClipName))
            {
                AnimationClip kClip = kCharacter.GetComponent<Animation>().GetClip(sClipName);
                AnimationCurve kCurve = new AnimationCurve();
                kClip.SetCurve("", typeof(Transform), "localRotation.x", kCurve);
                kClip.SetCurve("", typeof(Transform), "localRotation.y", kCurve);
                kClip.SetCurve("", typeof(Transform), "localRotation.z", kCurve);
                kClip.SetCurve("", typeof(Transform), "localRotation.w", kCurve);
            }
        }
        RLKeyframeControl kKeyframe = kCharacter.GetComponent<RLKeyframeControl>();
        kKeyframe.SetTarget3D(fDuration, kWorldTargetT, kWorldTargetS);
        return true;
    }

    /// <summary>
    /// Refreshes every actor's folder path and copies the four state preferences into its
    /// CTActorProperty; a preference that was never set leaves its field unchanged.
    /// </summary>
    public static void ResetCTActorsState()
    {
        GameObject[] aActors = FindCTActorGameObject();
        ChangeFolderPath(aActors);
        foreach (GameObject kActor in aActors)
        {
            if (kActor.GetComponent<CTActorProperty>() != null)
            {
                if (EditorPrefs.HasKey("StateRegister"))
                {
                    kActor.GetComponent<CTActorProperty>().m_bStateRegister = EditorPrefs.GetBool("StateRegister");
                }
                if (EditorPrefs.HasKey("StateExtension"))
                {
                    kActor.GetComponent<CTActorProperty>().m_bStateExtension = EditorPrefs.GetBool("StateExtension");
                }
                if (EditorPrefs.HasKey("StatePlugin"))
                {
                    kActor.GetComponent<CTActorProperty>().m_bStatePlugin = EditorPrefs.GetBool("StatePlugin");
                }
                if (EditorPrefs.HasKey("StateMachine"))
                {
                    kActor.GetComponent<CTActorProperty>().m_bStateMachine = EditorPrefs.GetBool("StateMachine");
                }
            }
        }
    }

    /// <summary>
    /// Moves a mask mesh to one flat depth, fDepthOffset from its last vertex's z, and adds a wall
    /// of triangles from its new outline back to its original outline. The original triangles stay
    /// on the moved vertices. The wall's vertices are appended and get UV 0, plus the bone weights
    /// of original vertices at the same x and y. The mesh is replaced by a new one and the old one
    /// destroyed; a missing actor, path, renderer or mesh leaves everything as it is.
    /// </summary>
    public static void ExtendMasks(GameObject kCTActor, string kMaskPath, float fDepthOffset)
    {
        if (!kCTActor)
        {
            return;
        }
        Transform kMask = kCTActor.transform.FindChild(kMaskPath);
        if (!kMask)
        {
            return;
        }
        SkinnedMeshRenderer kSkin = kMask.GetComponent<SkinnedMeshRenderer>();
        if (!kSkin || !kSkin.sharedMesh)
        {
            return;
        }
        float fScale = 1f;
        Vector3[] aVertices = new Vector3[kSkin.sharedMesh.vertexCount];
        int[] aTriangles = new int[kSkin.sharedMesh.triangles.Length];
        kSkin.sharedMesh.triangles.CopyTo(aTriangles, 0);
        kSkin.sharedMesh.vertices.CopyTo(aVertices, 0);
        // Weights are keyed by (x, y); the flattened vertices keep their x and y (fScale is 1), so
        // they find their original weights.
        Dictionary<Vector2, BoneWeight> kWeightMap = CreatVectorBoneWeightMap(kSkin.sharedMesh.vertices, kSkin.sharedMesh.boneWeights);
        CreatUpSideVectors(ref aVertices, fScale, fDepthOffset);
        // Outlines are rings of distinct positions: the old ring at the original depths, the new
        // one at the flattened depth.
        List<Vector3> kOldRing = GetRingVectorList(FiltData(kSkin.sharedMesh.vertices));
        List<Vector3> kNewRing = GetRingVectorList(FiltData(aVertices));
        // A closed ring of n points, with the first repeated at the end, makes a strip of 2n
        // points and 2n - 2 triangles of three vertices each; n = 5 gives 8 triangles and 24
        // vertices.
        Vector3[] aSideVertices = new Vector3[(kNewRing.Count * 2 - 2) * 3];
        int[] aSideTriangles = new int[(kNewRing.Count * 2 - 2) * 3];
        CaulculateSideData(ref aSideVertices, ref aSideTriangles, kNewRing, kOldRing);
        CombineData(ref aVertices, ref aTriangles, aSideVertices, aSideTriangles);
        // Instantiate keeps the source mesh's other data, such as bind poses, on the new mesh.
        Mesh kMesh = Object.Instantiate<Mesh>(kSkin.sharedMesh);
        kMesh.vertices = aVertices;
        kMesh.triangles = aTriangles;
        kMesh.RecalculateBounds();
        kMesh.RecalculateNormals();
        SetUV(kMesh);
        SetBoneWeight(kWeightMap, kMesh);
        Object.DestroyImmediate(kSkin.sharedMesh);
        kSkin.sharedMesh = kMesh;
    }

    /// <summary>
    /// Gives every vertex beyond the old UV array the UV of vertex 0; 100 old UVs and 124 vertices
    /// leave 24 vertices at UV[0].
    /// </summary>
    private static void SetUV(Mesh kMesh)
    {
        Vector2[] aUVs = new Vector2[kMesh.vertexCount];
        System.Array.Copy(kMesh.uv, aUVs, kMesh.uv.Length);
        for (int i = kMesh.uv.Length; i < aUVs.Length; i++)
        {
            aUVs[i] = aUVs[0];
        }
        kMesh.uv = aUVs;
    }

    /// <summary>
    /// Looks up each vertex's weight by its x and y; a vertex with no match keeps the default
    /// weight, with all weights zero.
    /// </summary>
    private static void SetBoneWeight(Dictionary<Vector2, BoneWeight> kMap, Mesh kMesh)
    {
        BoneWeight[] aWeights = new BoneWeight[kMesh.boneWeights.Length];
        for (int i = 0; i < aWeights.Length; i++)
        {
            BoneWeight kWeight;
            Vector2 kKey = default(Vector2);
            kKey.x = kMesh.vertices[i].x;
            kKey.y = kMesh.vertices[i].y;
            if (kMap.TryGetValue(kKey, out kWeight))
            {
                aWeights[i] = kWeight;
            }
        }
        kMesh.boneWeights = aWeights;
    }

    /// <summary>
    /// Maps the (x, y) of each vertex to its bone weight, ignoring z. For several vertices at the
    /// same (x, y), the first one's weight is kept.
    /// </summary>
    private static Dictionary<Vector2, BoneWeight> CreatVectorBoneWeightMap(Vector3[] kOVertex, BoneWeight[] kBoneWeights)
    {
        Dictionary<Vector2, BoneWeight> kMap = new Dictionary<Vector2, BoneWeight>();
        for (int i = 0; i < kOVertex.Length; i++)
        {
            BoneWeight kWeight;
            if (!kMap.TryGetValue((Vector2)kOVertex[i], out kWeight))
            {
                Vector2 kKey = default(Vector2);
                kKey.x = kOVertex[i].x;
                kKey.y = kOVertex[i].y;
                kMap.Add(kKey, kBoneWeights[i]);
            }
        }
        return kMap;
    }

    /// <summary>
    /// Shifts the vectors so their mean sits at the origin; (0,0,0) and (2,0,0) become (-1,0,0) and
    /// (1,0,0).
    /// </summary>
    private static void NormalizeVectors(ref Vector3[] kVectors)
    {
        Vector3 kCenter = Vector3.zero;
        for (int i = 0; i < kVectors.Length; i++)
        {
            kCenter += kVectors[i];
        }
        kCenter /= (float)kVectors.Length;
        for (int i = 0; i < kVectors.Length; i++)
        {
            kVectors[i] -= kCenter;
        }
    }

    /// <summary>
    /// Appends the source vertices and triangles to the destination arrays, shifting source indices
    /// by the destination vertex count. With 100 destination vertices, a source triangle (0,1,2)
    /// becomes (100,101,102). The shift is applied in place, so the caller's source array is
    /// changed too.
    /// </summary>
    private static void CombineData(ref Vector3[] aDstVectors, ref int[] aDstTriangles, Vector3[] aSrcVectors, int[] aSrcTriangles)
    {
        Vector3[] aVectors = new Vector3[aDstVectors.Length + aSrcVectors.Length];
        System.Array.Copy(aDstVectors, aVectors, aDstVectors.Length);
        System.Array.Copy(aSrcVectors, 0, aVectors, aDstVectors.Length, aSrcVectors.Length);
        OffsetTrianglrIndex(ref aSrcTriangles, aDstVectors.Length);
        int[] aTriangles = new int[aDstTriangles.Length + aSrcTriangles.Length];
        System.Array.Copy(aDstTriangles, aTriangles, aDstTriangles.Length);
        System.Array.Copy(aSrcTriangles, 0, aTriangles, aDstTriangles.Length, aSrcTriangles.Length);
        aDstVectors = aVectors;
        aDstTriangles = aTriangles;
    }

    /// <summary>
    /// Builds the wall between two rings as separate triangles with their own vertices. The rings
    /// are interleaved new, old, new, old into a strip, and each consecutive triple of strip points
    /// becomes one triangle. Every other triangle has its first and third index swapped, so all
    /// face the same way. Example: rings N0..N2 and O0..O2 give strip N0 O0 N1 O1 N2 O2 and
    /// triangles (N1,O0,N0), (O0,N1,O1), (N2,O1,N1), (O1,N2,O2). Both rings must have the same
    /// count.
    /// </summary>
    private static void CaulculateSideData(ref Vector3[] kProfileVectors, ref int[] kProfileTriangles, List<Vector3> kNList, List<Vector3> kOList)
    {
        int nNewIndex = 0;
        int nOldIndex = 0;
        Vector3[] aStrip = new Vector3[kNList.Count * 2];
        for (int i = 0; i < aStrip.Length; i++)
        {
            if (i % 2 == 0)
            {
                aStrip[i] = kNList[nNewIndex++];
            }
            else
            {
                aStrip[i] = kOList[nOldIndex++];
            }
        }
        int nIndex = 0;
        for (int i = 0; i < aStrip.Length - 2; i++)
        {
            kProfileTriangles[nIndex] = nIndex;
            kProfileVectors[nIndex++] = aStrip[i];
            kProfileTriangles[nIndex] = nIndex;
            kProfileVectors[nIndex++] = aStrip[i + 1];
            kProfileTriangles[nIndex] = nIndex;
            kProfileVectors[nIndex++] = aStrip[i + 2];
            if (i % 2 == 0)
            {
                int nLast = kProfileTriangles[nIndex - 1];
                kProfileTriangles[nIndex - 1] = kProfileTriangles[nIndex - 3];
                kProfileTriangles[nIndex - 3] = nLast;
            }
        }
    }

    /// <summary>
    /// Orders points into a closed outline. The split height is halfway between the y of the first
    /// and last point, which after FiltData's sort are the leftmost and rightmost. Points at or
    /// above it stay in ascending x, points below are appended in descending x, and the first point
    /// is repeated to close the ring. Example: (0,0), (1,1), (2,-1), (3,0) split at y 0 give (0,0),
    /// (1,1), (3,0), (2,-1), (0,0). The list must not be empty.
    /// </summary>
    private static List<Vector3> GetRingVectorList(List<Vector3> kList)
    {
        List<Vector3> kLower = new List<Vector3>();
        List<Vector3> kRing = new List<Vector3>();
        float fMiddle = (kList[0].y + kList[kList.Count - 1].y) / 2f;
        for (int i = 0; i < kList.Count; i++)
        {
            if (kList[i].y >= fMiddle)
            {
                kRing.Add(kList[i]);
            }
            else
            {
                kLower.Add(kList[i]);
            }
        }
        for (int i = 1; i <= kLower.Count; i++)
        {
            kRing.Add(kLower[kLower.Count - i]);
        }
        kRing.Add(kRing[0]);
        return kRing;
    }

    /// <summary>
    /// Puts every vector at one depth, the last vector's original z plus fHeight, then pulls each
    /// toward the centroid by 1 - fScale. With fScale 1, as ExtendMasks passes, x and y are
    /// unchanged. Example: last z 0.1 and fHeight -0.02 put every vector at z 0.08.
    /// </summary>
    private static void CreatUpSideVectors(ref Vector3[] kVectors, float fScale, float fHeight)
    {
        Vector3 kSum = Vector3.zero;
        for (int i = 0; i < kVectors.Length; i++)
        {
            kVectors[i].z = kVectors[kVectors.Length - 1].z + fHeight;
            kSum += kVectors[i];
        }
        Vector3 kCenter = kSum / (float)kVectors.Length;
        for (int i = 0; i < kVectors.Length; i++)
        {
            kVectors[i] = kVectors[i] + (kCenter - kVectors[i]) * (1f - fScale);
        }
    }

    /// <summary>
    /// Adds nOffset to every index in place.
    /// </summary>
    private static void OffsetTrianglrIndex(ref int[] kTrialgles, int nOffset)
    {
        for (int i = 0; i < kTrialgles.Length; i++)
        {
            kTrialgles[i] += nOffset;
        }
    }

    /// <summary>
    /// Returns the distinct positions sorted by x. Duplicates are found with Vector3 ==, which
    /// treats positions closer than about 1e-5 as equal, and the first of each is kept. The check
    /// is quadratic in the vertex count.
    /// </summary>
    private static List<Vector3> FiltData(Vector3[] kVertex)
    {
        int nCount = kVertex.Length;
        List<Vector3> kUnique = new List<Vector3>();
        for (int i = 0; i < nCount; i++)
        {
            Vector3 kVertexPos = kVertex[i];
            bool bFound = false;
            for (int j = 0; j < kUnique.Count; j++)
            {
                if (kUnique[j] == kVertexPos)
                {
                    bFound = true;
                    break;
                }
            }
            if (!bFound)
            {
                kUnique.Add(kVertexPos);
            }
        }
        // List.Sort is not stable, so points with equal x may come out in either order.
        kUnique.Sort((Vector3 a, Vector3 b) => a.x.CompareTo(b.x));
        return kUnique;
    }

    /// <summary>
    /// Forwards to IdentifyCTObjectMono.ResetMaskID.
    /// </summary>
    private static void ResetMaskID(GameObject kCTActor)
    {
        IdentifyCTObjectMono.ResetMaskID(kCTActor);
    }

    /// <summary>
    /// Copies a texture into a new RGBA32 texture whose alpha is taken from the red channel, so red
    /// 0.5 gives about half alpha. The source must be readable.
    /// </summary>
    private static Texture2D RGB2RGBA(Texture2D kOriginal)
    {
        Texture2D kResult = new Texture2D(kOriginal.width, kOriginal.height, TextureFormat.RGBA32, false);
        for (int x = 0; x < kResult.width; x++)
        {
            for (int y = 0; y < kResult.height; y++)
            {
                Color kSource = kOriginal.GetPixel(x, y);
                Color32 kPixel = new Color(kSource.r, kSource.g, kSource.b, kSource.r);
                kResult.SetPixel(x, y, kPixel);
            }
        }
        kResult.Apply();
        return kResult;
    }

    /// <summary>
    /// When each of three face vertices matches its twin's position, every triangle index pointing
    /// at one of the three is rewritten to vertex 0. If any pair differs, the mesh is left alone.
    /// </summary>
    private static void MeshPatcher(GameObject kCTActor)
    {
        SkinnedMeshRenderer kFace = kCTActor.transform.FindChild("CtActor/CtmRoot/Face").GetComponent<SkinnedMeshRenderer>();
        Mesh kMesh = kFace.sharedMesh;
        int[] aPatchVertices = new int[] { 1664, 1996, 2118 };
        int[] aTwinVertices = new int[] { 1663, 1994, 2116 };
        bool bNeedPatch = true;
        for (int i = 0; i < aPatchVertices.Length; i++)
        {
            if (kMesh.vertices[aPatchVertices[i]] != kMesh.vertices[aTwinVertices[i]])
            {
                bNeedPatch = false;
            }
        }
        if (bNeedPatch)
        {
            int[] aTriangles = new int[kMesh.triangles.Length];
            kMesh.triangles.CopyTo(aTriangles, 0);
            for (int i = 0; i < aTriangles.Length; i++)
            {
                if (aTriangles[i] == aPatchVertices[0] || aTriangles[i] == aPatchVertices[1] || aTriangles[i] == aPatchVertices[2])
                {
                    aTriangles[i] = 0;
                }
            }
            kMesh.triangles = aTriangles;
        }
    }

    /// <summary>
    /// Moves eyelash meshes whose bounds centre lies within 0.02 in depth of the face's centre.
    /// Only vertices with z above the lash mesh's own centre move, each by 0.02 minus its distance
    /// from the face centre along z. A vertex 0.005 above the face centre moves 0.015 and ends 0.02
    /// above it. All four lash objects must exist.
    /// </summary>
    private static void EyeLashMeshModify(GameObject kCTActor)
    {
        Transform kRoot = kCTActor.transform;
        Transform kFace = kRoot.FindChild("CtActor/CtmRoot/Face");
        Vector3 kFaceCenter = kFace.GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds.center;
        string[] aLashPaths = new string[] { "CtActor/CtmRoot/Eyelash_front_left", "CtActor/CtmRoot/Eyelash_front_right", "CtActor/CtmRoot/Eyelash_back_left", "CtActor/CtmRoot/Eyelash_back_right" };
        for (int i = 0; i < aLashPaths.Length; i++)
        {
            Transform kLash = kRoot.FindChild(aLashPaths[i]);
            Mesh kMesh = kLash.GetComponent<SkinnedMeshRenderer>().sharedMesh;
            Vector3 kLashCenter = kMesh.bounds.center;
            float fGap = System.Math.Abs(kLashCenter.z - kFaceCenter.z);
            if (fGap < 0.02f)
            {
                Vector3[] aVertices = new Vector3[kMesh.vertexCount];
                kMesh.vertices.CopyTo(aVertices, 0);
                for (int j = 0; j < aVertices.Length; j++)
                {
                    if (aVertices[j].z > kLashCenter.z)
                    {
                        aVertices[j].z = aVertices[j].z + (0.02f - System.Math.Abs(aVertices[j].z - kFaceCenter.z));
                    }
                }
                kMesh.vertices = aVertices;
                kMesh.RecalculateBounds();
                kMesh.RecalculateNormals();
            }
        }
    }

    /// <summary>
    /// Moves the whole make-up mesh toward +z when its bounds centre is within 0.005 in depth of
    /// the face's, by the amount still missing: a gap of 0.002 gives an offset of 0.003. Actors
    /// without a Make_up object are skipped.
    /// </summary>
    private static void MakeupModify(GameObject kCTActor)
    {
        Transform kRoot = kCTActor.transform;
        Transform kMakeup = kRoot.FindChild("CtActor/CtmRoot/Make_up");
        if (kMakeup == null)
        {
            return;
        }
        Transform kFace = kRoot.FindChild("CtActor/CtmRoot/Face");
        Vector3 kFaceCenter = kFace.GetComponent<SkinnedMeshRenderer>().sharedMesh.bounds.center;
        Mesh kMesh = kMakeup.GetComponent<SkinnedMeshRenderer>().sharedMesh;
        Vector3 kMakeupCenter = kMesh.bounds.center;
        float fMinGap = 0.005f;
        if (System.Math.Abs(kMakeupCenter.z - kFaceCenter.z) < fMinGap)
        {
            Vector3[] aVertices = new Vector3[kMesh.vertexCount];
            kMesh.vertices.CopyTo(aVertices, 0);
            float fOffset = fMinGap - System.Math.Abs(kMakeupCenter.z - kFaceCenter.z);
            for (int i = 0; i < aVertices.Length; i++)
            {
                aVertices[i].z = aVertices[i].z + fOffset;
            }
            kMesh.vertices = aVertices;
            kMesh.RecalculateBounds();
            kMesh.RecalculateNormals();
        }
    }

    /// <summary>
    /// For each eye, moves the Eyeball_light object 0.015 along its local z when it lies within
    /// 0.015 world units of the Eyeball_white object.
    /// </summary>
    private static void MoveEye(GameObject kCTActor)
    {
        string[] aLightPaths = new string[] { "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_light_L/Eyeball_light_L", "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_light_R/Eyeball_light_R" };
        string[] aWhitePaths = new string[] { "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-L/Eyeball_white_L/Eyeball_white_L", "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head/Bone_Connect/Bone_Facial/Bone_Eye-R/Eyeball_white_R/Eyeball_white_R" };
        for (int i = 0; i < aLightPaths.Length; i++)
        {
            Transform kLight = kCTActor.transform.FindChild(aLightPaths[i]).transform;
            Transform kWhite = kCTActor.transform.FindChild(aWhitePaths[i]).transform;
            float fDistance = Vector3.Distance(kLight.position, kWhite.position);
            if (fDistance < 0.015f)
            {
                kLight.localPosition = new Vector3(kLight.localPosition.x, kLight.localPosition.y, kLight.localPosition.z + 0.015f);
            }
        }
    }

    /// <summary>
    /// Replaces normals that are zero or have negative z with (0, 0, 1) and keeps the rest; it is
    /// applied to face meshes after their normals are rebuilt.
    /// </summary>
    private static void CheckNormal(Mesh kMesh)
    {
        Vector3[] aNormals = new Vector3[kMesh.normals.Length];
        for (int i = 0; i < kMesh.normals.Length; i++)
        {
            if (kMesh.normals[i] == Vector3.zero || kMesh.normals[i].z < 0f)
            {
                aNormals[i] = new Vector3(0f, 0f, 1f);
            }
            else
            {
                aNormals[i] = kMesh.normals[i];
            }
        }
        kMesh.normals = aNormals;
    }

    /// <summary>
    /// Finds the _MainTex and _AlphaMap textures of the object's shared material by walking its
    /// shader's texture properties, and sets each found texture to clamp. Either result stays null
    /// when the shader lacks the property or it is unset.
    /// </summary>
    private static void FindEyeTextures(GameObject kObj, ref Texture2D kMainTex, ref Texture2D kAlphaTex)
    {
        Renderer kRenderer = kObj.GetComponent<Renderer>();
        Shader kShader = kRenderer.sharedMaterial.shader;
        kMainTex = null;
        kAlphaTex = null;
        int nCount = ShaderUtil.GetPropertyCount(kShader);
        for (int i = 0; i < nCount; i++)
        {
            string sProperty = ShaderUtil.GetPropertyName(kShader, i);
            ShaderUtil.ShaderPropertyType eType = ShaderUtil.GetPropertyType(kShader, i);
            if (ShaderUtil.ShaderPropertyType.TexEnv == eType)
            {
                if (sProperty == "_MainTex")
                {
                    kMainTex = kRenderer.sharedMaterial.GetTexture(sProperty) as Texture2D;
                    if (kMainTex != null)
                    {
                        kMainTex.wrapMode = TextureWrapMode.Clamp;
                    }
                }
                else if (sProperty == "_AlphaMap")
                {
                    kAlphaTex = kRenderer.sharedMaterial.GetTexture(sProperty) as Texture2D;
                    if (kAlphaTex != null)
                    {
                        kAlphaTex.wrapMode = TextureWrapMode.Clamp;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Composites the overlay over the background pixel by pixel with the over operator, reading
    /// alpha from each alpha map's red channel and writing into the background textures. Without an
    /// overlay alpha, the overlay simply replaces the background and the background alpha is
    /// dropped. The other textures are first resized to the background's size. Example: overlay red
    /// 200 at alpha 0.5 over background red 100 at alpha 1 gives alpha 1 and red 150.
    /// </summary>
    private static bool FlattenEyeTextures(ref Texture2D kBackgroundTex, ref Texture2D kBackgroundAlpha, Texture2D kOverlayTex, Texture2D kOverlayAlpha)
    {
        if (null == kBackgroundTex || null == kOverlayTex)
        {
            return false;
        }
        if (kOverlayAlpha == null)
        {
            kBackgroundTex = kOverlayTex;
            if (kBackgroundAlpha != null)
            {
                kBackgroundAlpha = null;
            }
            return true;
        }
        if (null != kBackgroundAlpha)
        {
            if (kBackgroundAlpha.width != kBackgroundTex.width || kBackgroundAlpha.height != kBackgroundTex.height)
            {
                // The resized result replaces the reference, so the caller's alpha variable
                // follows it.
                kBackgroundAlpha = RLData.CTMeshData.ResizeTexture2D(kBackgroundAlpha, kBackgroundTex.width, kBackgroundTex.height);
            }
        }
        if (null != kOverlayTex)
        {
            if (kOverlayTex.width != kBackgroundTex.width || kOverlayTex.height != kBackgroundTex.height)
            {
                kOverlayTex = RLData.CTMeshData.ResizeTexture2D(kOverlayTex, kBackgroundTex.width, kBackgroundTex.height);
            }
        }
        if (null != kOverlayAlpha)
        {
            if (kOverlayAlpha.width != kBackgroundTex.width || kOverlayAlpha.height != kBackgroundTex.height)
            {
                kOverlayAlpha = RLData.CTMeshData.ResizeTexture2D(kOverlayAlpha, kBackgroundTex.width, kBackgroundTex.height);
            }
        }
        Color32[] aOverlay = kOverlayTex.GetPixels32();
        Color32[] aOverlayAlpha = kOverlayAlpha == null ? null : kOverlayAlpha.GetPixels32();
        Color32[] aBackground = kBackgroundTex.GetPixels32();
        Color32[] aBackgroundAlpha = kBackgroundAlpha == null ? null : kBackgroundAlpha.GetPixels32();
        for (int y = 0; y < kOverlayTex.height; y++)
        {
            for (int x = 0; x < kOverlayTex.width; x++)
            {
                int n = y * kOverlayTex.width + x;
                float fOverlayA = null != kOverlayAlpha ? aOverlayAlpha[n].r / 255f : 1f;
                float fBackgroundA = null != kBackgroundAlpha ? aBackgroundAlpha[n].r / 255f : 1f;
                // Result alpha is the overlay alpha plus the part of the background alpha showing
                // through: 0.5 over 1 gives 1, and 0.5 over 0.5 gives 0.75.
                float fResultA = fOverlayA + fBackgroundA * (1f - fOverlayA);
                // Each colour channel is weighted by its alpha and divided by the result alpha.
                aBackground[n].r = (byte)((aOverlay[n].r * fOverlayA + aBackground[n].r * fBackgroundA * (1f - fOverlayA)) / fResultA);
                aBackground[n].g = (byte)((aOverlay[n].g * fOverlayA + aBackground[n].g * fBackgroundA * (1f - fOverlayA)) / fResultA);
                aBackground[n].b = (byte)((aOverlay[n].b * fOverlayA + aBackground[n].b * fBackgroundA * (1f - fOverlayA)) / fResultA);
                if (null != kBackgroundAlpha)
                {
                    // The background alpha map stores the result alpha equally in red, green and
                    // blue.
                    aBackgroundAlpha[n].r = (byte)(fResultA * 255f);
                    aBackgroundAlpha[n].g = (byte)(fResultA * 255f);
                    aBackgroundAlpha[n].b = (byte)(fResultA * 255f);
                }
            }
        }
        kBackgroundTex.SetPixels32(aBackground);
        kBackgroundTex.Apply();
        if (null != kBackgroundAlpha)
        {
            kBackgroundAlpha.SetPixels32(aBackgroundAlpha);
            kBackgroundAlpha.Apply();
        }
        return true;
    }

    /// <summary>
    /// Signature of the per-eye merge lambda in CombineEyeTexture.
    /// </summary>
    public delegate bool DoCombineEyeDelegate(GameObject kEyeball, GameObject kEyeballW);

    /// <summary>
    /// Signature matching FindEyeTextures, used through a local delegate in CombineEyeTexture.
    /// </summary>
    public delegate void FindTexDelegate(GameObject kObj, ref Texture2D kMainTex, ref Texture2D kAlphaTex);

    /// <summary>
    /// Signature matching FlattenEyeTextures, used through a local delegate in CombineEyeTexture.
    /// </summary>
    public delegate bool FlattenTexDelegate(ref Texture2D kBackgroundTex, ref Texture2D kBackgroundAlpha, Texture2D kOverlayTex, Texture2D kOverlayAlpha);
}
