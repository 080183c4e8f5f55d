/*
 * Makes selected vertices of the source skinned mesh on this object follow matching vertices of a
 * destination skinned mesh by rewriting the source vertex positions every frame. SetXYZIndexMap
 * supplies source ids and a source-to-destination id map. SetDstGameObject then pairs source
 * vertex indices with destination vertex indices, storing serializable copies when run outside
 * play mode. EditorStart caches renderers, bones, bind poses, weights and vertices. Each frame,
 * EditorUpdate must run before EditorLateUpdate to clear the per-bone matrix cache and the done
 * flag. EditorLateUpdate skins each paired destination vertex to world space, maps it back through
 * the inverse of the source vertex's skinning matrix, and writes the result into the source mesh.
 */
using UnityEngine;
using System.Collections.Generic;	// for Dictionary

namespace ZendaNix
{
    public class RLConnectControl : MonoBehaviour
    {
        #region Control Value
        [HideInInspector]
        [SerializeField]
        private string m_sDstMeshName = "";
	    [HideInInspector]
        [SerializeField]
        private bool m_bisDone = false;
        #endregion

        #region Serialized Data
        #region index-keeping -----------------------------
        // serialized index-keeping data
        [SerializeField]
        [HideInInspector]
        private int[] m_aSrcXYZMap = null;
        [SerializeField]
        [HideInInspector]
        private int[] m_aDstXYZMap = null;
        #endregion ---------------------------------------------
        [HideInInspector]
        [SerializeField]
        private GameObject m_kDstGameObj = null;
        [SerializeField]
        [HideInInspector]
        private SkinnedMeshRenderer m_kSrcMeshRenderer = null;
        [HideInInspector]
        [SerializeField]
        private SkinnedMeshRenderer m_kDstMeshRenderer = null;
        [SerializeField]
        [HideInInspector]
        private Mesh m_kSrcMesh = null;
        [SerializeField]
        [HideInInspector]
        private Mesh m_kDstMesh = null;
        [SerializeField]
        [HideInInspector]
        private Vector3[] m_akSrcVertices = null;
        [HideInInspector]
        [SerializeField]
        private Vector3[] m_akDstVertices = null;
        [SerializeField]
        [HideInInspector]
        private Transform[] m_aSrcBones = null;
        [HideInInspector]
        [SerializeField]
        private Transform[] m_aDstBones = null;
        [HideInInspector]
        [SerializeField]
        private Matrix4x4[] m_akSrcBoneXForm = null;
        [HideInInspector]
        [SerializeField]
        private Matrix4x4[] m_akDstBoneXForm = null;
        [SerializeField]
        [HideInInspector]
        private Matrix4x4[] m_akSrcBonesMatrx = null;
        [HideInInspector]
        [SerializeField]
        private Matrix4x4[] m_akDstBonesMatrx = null;
        [SerializeField]
        [HideInInspector]
        private BoneWeight[] m_akSrcBoneWeight = null;
        [SerializeField]
        [HideInInspector]
        private BoneWeight[] m_akDstBoneWeight = null;
        /// <summary>
        /// Per-bone flags marking which entries of m_akSrcBonesMatrx were already computed this
        /// frame.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private bool[] m_aSrcUpdate = null;
        [HideInInspector]
        [SerializeField]
        private bool[] m_aDstUpdate = null;
        [SerializeField]
        [HideInInspector]
        private bool m_bIsEditorLoad = false;
        [HideInInspector]
        [SerializeField]
        private CDTwoArrayIntInt m_kSerialVertexIndexMap = null;
        [SerializeField]
        [HideInInspector]
        private CDTwoArrayIntV3 m_kSerialOrigVertex = null;

        #endregion

        #region Var
        // reverse dictionary of xyzmap
        private Dictionary<int,int> m_kXYZIndexMap = new Dictionary<int,int>();
        /// <summary>
        /// Source vertex index to destination vertex index: the pairs rewritten every frame in play
        /// mode.
        /// </summary>
        private Dictionary<int, int> m_kVertexIndexMap = new Dictionary<int, int>();
        /// <summary>
        /// Original positions of the connected source vertices, keyed by source vertex index.
        /// </summary>
        private Dictionary<int, Vector3> m_kOrigVertex = new Dictionary<int, Vector3>();

        [HideInInspector]
        [SerializeField]
        private Matrix4x4 m_kZero = Matrix4x4.zero;

        /// <summary>
        /// Not serialized, so it is false again whenever the component is loaded; in play mode it
        /// limits caching to the first RLStart call.
        /// </summary>
        private bool m_bStartCalled = false;
        #endregion Var

        #region Functions
        public void EditorAwake()
        {
            RLAwake();
        }

        private void RLAwake()
        {
        }

        public void EditorStart()
        {
            RLStart();
        }

        private void RLStart()
        {
            // Outside play mode every call re-caches, so editor changes are picked up;
            // m_kDstGameObj must already be set or GetComponent is called on null.
            if (Application.isPlaying == false ||
                (Application.isPlaying == true && m_bStartCalled == false))
            {
                m_kSrcMeshRenderer = GetComponent<SkinnedMeshRenderer>();
                m_kDstMeshRenderer = m_kDstGameObj.GetComponent<SkinnedMeshRenderer>();
                m_aSrcBones = m_kSrcMeshRenderer.bones;
                m_aDstBones = m_kDstMeshRenderer.bones;

                // Without a source shared mesh the mesh-dependent caches are left untouched.
                if (m_kSrcMeshRenderer.sharedMesh != null)
                {
                    m_kSrcMesh = m_kSrcMeshRenderer.sharedMesh;
                    m_kDstMesh = m_kDstMeshRenderer.sharedMesh;
                    m_akSrcBoneWeight = m_kSrcMesh.boneWeights;
                    m_akDstBoneWeight = m_kDstMesh.boneWeights;
                    m_akSrcBoneXForm = m_kSrcMesh.bindposes;
                    m_akDstBoneXForm = m_kDstMesh.bindposes;
                    // Skinning matrices are allocated per bone but filled lazily by
                    // UpdateBoneMatrix.
                    m_akSrcBonesMatrx = new Matrix4x4[m_aSrcBones.Length];
                    m_akDstBonesMatrx = new Matrix4x4[m_aDstBones.Length];
                    m_aSrcUpdate = new bool[m_aSrcBones.Length];
                    m_aDstUpdate = new bool[m_aDstBones.Length];
                    m_akSrcVertices = m_kSrcMesh.vertices;
                    m_akDstVertices = m_kDstMesh.vertices;
                }
                m_bStartCalled = true;
            }
        }

        public void EditorUpdate()
        {
            RLUpdate();
        }

        private void RLUpdate()
        {

            // Clearing the flags forces each bone matrix to be recomputed from the current bone
            // transforms on its first use in the next late update.
            for (int i = 0; i < m_aSrcUpdate.Length; i++)
                m_aSrcUpdate[i] = false;
            for (int i = 0; i < m_aDstUpdate.Length; i++)
                m_aDstUpdate[i] = false;
            m_bisDone = false;
        }

        public void EditorLateUpdate()
        {
            RLLateUpdate();
        }

        private void RLLateUpdate()
        {
            if (m_kSrcMeshRenderer == null || m_kSrcMesh == null)
                return;

            Matrix4x4 kSrcMT;
            Matrix4x4 kDstMT;
            
            // Both branches do the same work and differ only in where the vertex pairs come from.
            if (m_bIsEditorLoad == true)
            {
                for (int i = 0; i < m_kSerialVertexIndexMap.key.Length; i++)
                {
                    // Each pair starts from a zero matrix so the weighted sums do not carry over
                    // from the previous vertex.
                    kSrcMT = m_kZero;
                    kDstMT = m_kZero;
                    int nS = m_kSerialVertexIndexMap.key[i];
                    int nT = m_kSerialVertexIndexMap.ValueTerm[i];

                    UpdateBonesEffectMatrix(m_akSrcBoneWeight[nS], ref kSrcMT, 0);
                    UpdateBonesEffectMatrix(m_akDstBoneWeight[nT], ref kDstMT, 1);
                    // The destination vertex goes from bind space to world space. The inverse of
                    // the source skinning matrix then brings that world point into the source
                    // mesh's space, so source skinning places it at the same spot.
                    Vector3 wvec3 = kDstMT.MultiplyPoint3x4(m_akDstVertices[nT]);
                    Vector3 vec3 = kSrcMT.inverse.MultiplyPoint3x4(wvec3);
                    m_akSrcVertices[nS] = vec3;
                }
            }
            else
            {
                foreach (int nSrcIndex in m_kVertexIndexMap.Keys)
                {
                    kSrcMT = m_kZero;
                    kDstMT = m_kZero;
                    int nS = nSrcIndex;
                    int nT = m_kVertexIndexMap[nSrcIndex];

                    UpdateBonesEffectMatrix(m_akSrcBoneWeight[nS], ref kSrcMT, 0);
                    UpdateBonesEffectMatrix(m_akDstBoneWeight[nT], ref kDstMT, 1);
                    Vector3 wvec3 = kDstMT.MultiplyPoint3x4(m_akDstVertices[nT]);
                    Vector3 vec3 = kSrcMT.inverse.MultiplyPoint3x4(wvec3);
                    m_akSrcVertices[nS] = vec3;
                }
            }
            // Assigning the array back to the mesh is what makes the new positions visible; until
            // then only the cached copy changes.
            m_kSrcMesh.vertices = m_akSrcVertices;
            // isDone stays true until the next RLUpdate clears it.
            m_bisDone = true;
        }

        /// <summary>
        /// True only when this control has not yet finished this frame and the RLBlinkMorphControl
        /// on this object and on the destination have finished, when present; a missing one counts
        /// as finished.
        /// </summary>
        private bool CheckOtherCtrl()
        {
            bool bOtherCtrlDone = false;
            bool bDstCtrlDone = true;
            
            RLBlinkMorphControl kHeadCtrl = GetComponent<RLBlinkMorphControl>();
            if (kHeadCtrl)
                bOtherCtrlDone = kHeadCtrl.isDone;
            else
                bOtherCtrlDone = true;
            
            kHeadCtrl = m_kDstGameObj.GetComponent<RLBlinkMorphControl>();
            if (kHeadCtrl)
                bDstCtrlDone = kHeadCtrl.isDone;


            if (m_bisDone)
                return false;

            return (bOtherCtrlDone && bDstCtrlDone);
        }


        /// <summary>
        /// Update and accumulate bone matrix by weight
        /// </summary>
        /// <param name="kSrc">Bone weight</param>
        /// <param name="kRes">Bone matrix</param>
        /// <returns></returns>
        private bool UpdateBonesEffectMatrix(BoneWeight kSrc, ref Matrix4x4 kRes, int nTarget)
        {
            // Initialize values
            bool[] aUpdate;
            Matrix4x4[] akBonesMatrx;

            // Initialize value by src, dst mesh
            if (nTarget == 0)
            {
                aUpdate = m_aSrcUpdate;
                akBonesMatrx = m_akSrcBonesMatrx;
            }
            else
            {
                aUpdate = m_aDstUpdate;
                akBonesMatrx = m_akDstBonesMatrx;
            }

            // Zero-weight influences are skipped, so their bones are neither computed nor added.
            // For example, weights 0.75 on bone 2 and 0.25 on bone 5 give kRes = 0.75·M2 +
            // 0.25·M5, with M2 and M5 computed at most once per frame.
            if (kSrc.weight0 != 0.0f)
            {
                if (!aUpdate[kSrc.boneIndex0])
                    UpdateBoneMatrix(kSrc.boneIndex0, nTarget);

                ComputeBoneEffectMatrix(akBonesMatrx[kSrc.boneIndex0],
                                        ref kRes, kSrc.weight0);
            }
            if (kSrc.weight1 != 0.0f)
            {
                if (!aUpdate[kSrc.boneIndex1])
                    UpdateBoneMatrix(kSrc.boneIndex1, nTarget);
                ComputeBoneEffectMatrix(akBonesMatrx[kSrc.boneIndex1],
                                        ref kRes, kSrc.weight1);
            }
            if (kSrc.weight2 != 0.0f)
            {
                if (!aUpdate[kSrc.boneIndex2])
                    UpdateBoneMatrix(kSrc.boneIndex2, nTarget);
                ComputeBoneEffectMatrix(akBonesMatrx[kSrc.boneIndex2],
                                        ref kRes, kSrc.weight2);
            }
            if (kSrc.weight3 != 0.0f)
            {
                if (!aUpdate[kSrc.boneIndex3])
                    UpdateBoneMatrix(kSrc.boneIndex3, nTarget);
                ComputeBoneEffectMatrix(akBonesMatrx[kSrc.boneIndex3],
                                        ref kRes, kSrc.weight3);
            }
            return true;
        }

        /// <summary>
        /// Update and accumulate bone matrix by index
        /// </summary>
        /// <param name="nIndex">Bone index</param>
        private bool UpdateBoneMatrix(int nIndex, int nTarget)
        {
            if (nTarget == 0)
            {
                // The bone's skinning matrix is its current local-to-world matrix times the mesh
                // bind pose for that bone, which takes a bind-space vertex to world space.
                m_akSrcBonesMatrx[nIndex] = m_aSrcBones[nIndex].localToWorldMatrix * m_akSrcBoneXForm[nIndex];
                m_aSrcUpdate[nIndex] = true;
            }
            else
            {
                m_akDstBonesMatrx[nIndex] = m_aDstBones[nIndex].localToWorldMatrix * m_akDstBoneXForm[nIndex];
                m_aDstUpdate[nIndex] = true;
            }
            return true;
        }

        /// <summary>
        /// Compute bone matrix by weight and accumulate the values.
        /// </summary>
        private bool ComputeBoneEffectMatrix(Matrix4x4 kSrc, ref Matrix4x4 kRes, float fWeight)
        {
            // Element-wise weighted addition over all sixteen entries, the linear blend of the
            // bone matrices.
            kRes.m00 += kSrc.m00 * fWeight;
            kRes.m01 += kSrc.m01 * fWeight;
            kRes.m02 += kSrc.m02 * fWeight;
            kRes.m03 += kSrc.m03 * fWeight;
            kRes.m10 += kSrc.m10 * fWeight;
            kRes.m11 += kSrc.m11 * fWeight;
            kRes.m12 += kSrc.m12 * fWeight;
            kRes.m13 += kSrc.m13 * fWeight;
            kRes.m20 += kSrc.m20 * fWeight;
            kRes.m21 += kSrc.m21 * fWeight;
            kRes.m22 += kSrc.m22 * fWeight;
            kRes.m23 += kSrc.m23 * fWeight;
            kRes.m30 += kSrc.m30 * fWeight;
            kRes.m31 += kSrc.m31 * fWeight;
            kRes.m32 += kSrc.m32 * fWeight;
            kRes.m33 += kSrc.m33 * fWeight;
            return true;
        }
        #endregion

        /// <summary>
        /// A function connect property name
        /// </summary>
        /// <param name="aSrcXYZMap">property id array of src mesh</param>
        /// <param name="kXYZConnectMap">property id map of src and dst mesh</param>
        public void SetXYZIndexMap(int[] aSrcXYZMap, Dictionary<int, int> kXYZConnectMap)
        {
            // Must be called before SetDstGameObject, whose pairing step reads this map and the
            // source renderer set here.
            m_aSrcXYZMap = aSrcXYZMap;
            m_kXYZIndexMap = kXYZConnectMap;
            m_kSrcMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        }

        public void SetDstGameObject(ref GameObject kDst, int[] aDstXYZMap)
        {
            m_aDstXYZMap = aDstXYZMap;
            m_kDstGameObj = kDst;
            // Pairing runs only with a destination. Afterwards the id arrays and map are released,
            // so pairing again needs fresh calls to both setters.
            if (kDst != null)
            {
                SetConnectVertex();
            }
        }

        private bool SetConnectVertex()
        {
            Dictionary<int, int> kDstVertexMap = new Dictionary<int, int>();
            int i;

            // Maps each destination id to the first destination vertex carrying it, kept only for
            // ids that appear as values of the connect map. For example, destination ids [3,5,3]
            // with map {7→3} give {3→0}.
            for (i = 0; i < m_aDstXYZMap.Length; i++)
            {
                // ContainsValue scans the whole connect map for each destination vertex.
                if (m_kXYZIndexMap.ContainsValue(m_aDstXYZMap[i])
                    && !kDstVertexMap.ContainsKey(m_aDstXYZMap[i]))
                {
                    kDstVertexMap.Add(m_aDstXYZMap[i], i);
                }
            }
            Vector3[] avTempVertices = m_kSrcMeshRenderer.sharedMesh.vertices;
            m_kOrigVertex.Clear();
            m_kVertexIndexMap.Clear();
            // Pairs each source vertex whose id is a key of the map. Continuing the example,
            // source ids [7,7,9] pair vertices 0 and 1 with destination vertex 0 and leave vertex
            // 2 alone. kDstVertexMap[nXYZ] throws KeyNotFoundException when no destination vertex
            // has the mapped id.
            for (i = 0; i < m_aSrcXYZMap.Length; i++)
            {
                if (m_kXYZIndexMap.ContainsKey(m_aSrcXYZMap[i]))
                {
                    m_kOrigVertex.Add(i, avTempVertices[i]);

                    int nXYZ = m_kXYZIndexMap[m_aSrcXYZMap[i]];
                    m_kVertexIndexMap.Add(i, kDstVertexMap[nXYZ]);
                }
            }

            // Unity does not serialize Dictionary fields, so in edit mode the pairs and original
            // positions are copied into serializable arrays and RLLateUpdate switches to them.
            if (Application.isPlaying == false)
            {
                m_bIsEditorLoad = true;
                m_kSerialVertexIndexMap = new CDTwoArrayIntInt(m_kVertexIndexMap);
                m_kSerialOrigVertex = new CDTwoArrayIntV3(m_kOrigVertex);
            }
            
            // do not need anymore
            m_kXYZIndexMap = null;
            m_aSrcXYZMap = null;
            m_aDstXYZMap = null;
            return true;
        }

        #region Get Set Metho
        public string DstMeshName
        {
            get { return m_sDstMeshName; }
            set { m_sDstMeshName = value; }
        }

        /// <summary>
        /// Set true at the end of a late update and false at the start of RLUpdate; CheckOtherCtrl
        /// reads it so a second pass in the same frame is refused.
        /// </summary>
        public bool isDone
        {
            get { return m_bisDone; }
            set { m_bisDone = value; }
        }
        #endregion

    }
}
