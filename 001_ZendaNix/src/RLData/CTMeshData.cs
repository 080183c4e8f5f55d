/*
 * Holds one imported mesh's geometry, skinning, UV and material tables, and turns them into a
 * Unity Mesh and a Material array. A loader first sets the quantity properties, whose setters
 * allocate the matching arrays, and then fills those arrays; GetMesh and GetMaterial read them
 * back. GetMesh builds the shared m_mSrcMesh once through SetMesh. It splits that mesh into
 * submeshes using the cumulative triangle counts in TriangleMtID, averages normals across vertices
 * that share an XYZ index, and fills tangents. GetMaterial picks a shader for each material from
 * its texture roles, the mesh name and whether ProductID equals CTDef.RL_PRODUCT_CT7, then binds
 * textures and, for that product, sets render queues.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;


namespace RLData
{

    /// <summary>
    /// Unity serializes only the public fields and the fields marked [SerializeField]. The basis
    /// values, blink and connect maps, m_aTextures and the shader name strings are not kept across
    /// serialization.
    /// </summary>
    [System.Serializable]
    internal class CTMeshData
    {
        //--General-------------------------------//
        [SerializeField]
        protected byte m_nProduct = 0;
        [SerializeField]
        protected string m_sMeshName; // the mesh name
        [SerializeField]
        protected uint m_uLayer; // mesh's layer, gimme a clue how we can get this:(
        //--XYZ---------------------------------//
        [SerializeField]
        protected uint m_uiXYZQuantity; // XYZ's quantity
        [SerializeField]
        protected uint m_uiNormalQuantity; // Normal's quantity
        [SerializeField]
        protected uint m_uiVertexQuantity; // Vertex's quantity
        [SerializeField]
        protected uint m_uiXYZMapSize; // XYZ's map size
        [SerializeField]
        protected uint m_uiNormalMapSize; // Normal's map size
        [SerializeField]
        public bool m_bSkinInfo = true; // do we need to caculate skin infomation!??
        protected UnityEngine.Quaternion m_qBasisR;
        protected Vector3 m_vBasisT;
        protected Vector3 m_vBasisS;
        [SerializeField]
        protected Vector3[] m_vXYZBuffer; // vertex data, excepted XYZBuffer[XYZMap[i]] make up the whole model's data.
        [SerializeField]
        protected Vector3[] m_vNormalBuffer; // normal data, excepted NromalBuffer[XYZMap[i]] make up the whole model's data.
        [SerializeField]
        protected Array[] m_aVertexData; // unity's vertex data;
        [SerializeField]
        protected Array[] m_aNormalsData; // unity's normals data;
        [SerializeField]
        protected int[] m_aXYZMap; // the map from vertex data to XYZBuffer, which is used to reconstruct unity's vertexdata.
        [SerializeField]
        protected int[] m_aNormalMap; // the map from normal data to XYZBuffer, which is used to reconstruct unity's vertexdata.
        /// <summary>
        /// SetMesh hands this whole array to the mesh. With several materials, GetMesh cuts it into
        /// consecutive runs of three-index groups, one run per material.
        /// </summary>
        [SerializeField]
        protected int[] m_aTriIndex; // index that make up each triangle.
        [SerializeField]
        private Transform[] m_tUseBone = null; // we just use a array to save some bone's transform to use the same bone to calculate skin!
        [SerializeField]
        protected uint m_uBoneQuantity; // bone's quantity
        [SerializeField]
        protected Array[] m_aSkinWeight; // skin weight
        [SerializeField]
        protected string[] m_sBoneName; // bone's name
        [SerializeField]
        protected Matrix4x4[] m_m4BonePose; // bind pose of every bone
        /// <summary>
        /// GetMeshLoaction, GetMeshRotation and GetMeshScale each read one row of this matrix.
        /// </summary>
        [SerializeField]
        protected Matrix4x4 m_m4SkinPose; // skin transform's matrix
        /// <summary>
        /// SetMesh assigns this array, not m_m4BonePose, as the mesh bindposes.
        /// </summary>
        [SerializeField]
        protected Matrix4x4[] m_m4BoneXForm; // bones transform's matrix
        /// <summary>
        /// Overwritten on every GetMeshLoaction call; the rotation and scale fields below are
        /// overwritten the same way by their getters.
        /// </summary>
        [SerializeField]
        private Vector3 m_v3MeshLoc;
        [SerializeField]
        private Vector3 m_v3MeshRot;
        [SerializeField]
        private Vector3 m_v3MeshScale;
        [SerializeField]
        protected BoneWeight[] m_bwBoneWeight;
        [SerializeField]
        private uint m_uMaterialQuantity;
        /// <summary>
        /// GetMesh reads entry i as the running total of triangles for materials 0 through i. The
        /// values must not decrease and must not exceed the triangle count.
        /// </summary>
        [SerializeField]
        private uint[] m_aTriangleMtID = null; // triangle's material id
        [SerializeField]
        private int[] m_aTextureQuantity = null; // triangle's material texture number
        [SerializeField]
        private Array[] m_aTextureRefChannel = null; //texture used uv channel
        [SerializeField]
        private Array[] m_aShaderType = null; //shader type
        [SerializeField]
        // for EDIT only. File name is dependant on the machine. Depracated.
        private Array[] m_aTextureImageName = null; // texture names of material
        [SerializeField]
        // for EDIT only. Raw pixel values of texture images. 
        private Array[] m_aTextureImage = null; // texture names of material
        [SerializeField]
        private Array[] m_afMaterialEffects; // effects of every texture
        /// <summary>
        /// For each material, a Texture2D[]: index 0 is bound as _MainTex, and index 1, if present,
        /// as _AlphaMap.
        /// </summary>
        private Array[] m_aTextures; // textures
        //--Channel and UV------------------------//
        [SerializeField]
        private Vector4[] m_vTangentData;
        [SerializeField]
        private int m_uChannelCount; // UV channel's quantity
        /// <summary>
        /// One Vector2[] per UV channel; only channel 0 is read, in SetMesh.
        /// </summary>
        [SerializeField]
        private Array[] m_aUVMap; // UV map for every UV channel
        //--Other--------------------------// cannot remember:(
        [SerializeField]
        private uint m_uBoneNumber; // ref bone number, 0 -> for other mesh, 1 -> for hair mesh;
        private int m_nBlinkMorphQuantity;
        //--Connect--------------------------//
        private string m_sDstMeshName; // if this model have a connect model, then tell me the name.!!
        /// <summary>
        /// One map per blink morph. Setting BlinkQuantity replaces this array with null slots that
        /// the caller has to fill.
        /// </summary>
        private Dictionary<int, int>[] m_kBlinkMorphXYZMap = new Dictionary<int, int>[0];
        [SerializeField]
        protected Mesh m_mSrcMesh = new Mesh();
        private Dictionary<int, int> m_kConnectXYZMap = new Dictionary<int, int>();
        //--Shader-------------------------//
        private string m_sDiffuse = "Diffuse";
        private string m_sBumpDiffuse = "Bumped Diffuse";
        private string m_kStencilOpactiy = "EVRIVEL/Stencil/Unlit-Opacity";
        private string m_kStencilSoftOpacityDep = "EVRIVEL/Stencil/Unlit-Opacity-Depth";
        private string m_sStencilMask = "EVRIVEL/Stencil/StencilMask";
        private string m_kSoftOpacityDep = "EVRIVEL/Unlit-SoftEdgeOpacity-Depth";
        private string m_kOpacityDep = "EVRIVEL/Unlit-Opacity-Depth";
        private string m_kOpacity = "EVRIVEL/Unlit-Opacity";

        public CTMeshData()
            : base()
        {
            // Gives the counts and arrays starting values, so the properties can be read before a
            // loader has filled anything.
            InitializeData();
        }

        /// <summary>
        /// Resets counts to zero and most arrays to empty. Material tables, bone weights, UV maps
        /// and used bones become null, so MaterialQuantity, UVChannelQunatity and BoneWeights must
        /// be set before GetMesh or GetMaterial.
        /// </summary>
        private void InitializeData()
        {
            m_uLayer = 0;
            m_uiXYZQuantity = 0;
            m_uiXYZMapSize = 0;
            m_uiNormalQuantity = 0;
            m_uiNormalMapSize = 0;
            m_uiVertexQuantity = 0;
            m_aXYZMap = new Int32[0];
            m_aNormalMap = new Int32[0];
            m_aTriIndex = new Int32[0];
            m_qBasisR = new Quaternion();
            m_vBasisT = new Vector3();
            m_vBasisS = new Vector3();
            m_vXYZBuffer = new Vector3[0];
            m_vNormalBuffer = new Vector3[0];
            m_aVertexData = new Array[0];
            m_aNormalsData = new Array[0];
            m_tUseBone = null;
            m_uBoneQuantity = 0;
            m_aSkinWeight= new Array[0];
            m_sBoneName = new String[0];
            m_m4BonePose = new Matrix4x4[0];
            m_m4SkinPose = new Matrix4x4();
            m_m4BoneXForm = new Matrix4x4[0];
            m_bwBoneWeight = null;
            m_uMaterialQuantity = 0;
            m_aTriangleMtID = null;
            m_aTextureQuantity = null;
            m_aShaderType = null;
            m_aTextureImageName = null;
            m_aTextures = new Array[0];
            m_uChannelCount = 0;
            m_aUVMap = null;
            m_sDstMeshName = null;
        }

        #region Unilited_Data
        public Byte ProductID
        {
            get { return this.m_nProduct; }
            set { this.m_nProduct = value; }
        }
        public String Name
        {
            get { return this.m_sMeshName; }
            set { this.m_sMeshName = value; }
        }
        public uint MeshLayer
        {
            get { return this.m_uLayer; }
            set { this.m_uLayer = value; }
        }
        public Quaternion BasisR
        {
            get { return this.m_qBasisR; }
            set { this.m_qBasisR = value; }
        }
        public Vector3 BasisT
        {
            get { return this.m_vBasisT; }
            set { this.m_vBasisT = value; }
        }
        public Vector3 BasisS
        {
            get { return this.m_vBasisS; }
            set { this.m_vBasisS = value; }
        }
        /// <summary>
        /// Setting XYZQuantity to 8 replaces XYZBuffer with 8 zero vectors and m_aSkinWeight with 8
        /// null slots. Set the count first, then fill, because setting it again discards the data.
        /// </summary>
        public uint XYZQuantity
        {
            get { return this.m_uiXYZQuantity; }
            set
            {
                this.m_uiXYZQuantity = value;
                this.XYZBuffer = new Vector3[this.m_uiXYZQuantity];
                this.m_aSkinWeight = new Array[this.m_uiXYZQuantity];
            }
        }
        /// <summary>
        /// Also sizes the tangent buffer, since tangents are stored per mesh vertex, just like the
        /// map entries.
        /// </summary>
        public uint XYZMapSize
        {
            get { return this.m_uiXYZMapSize; }
            set
            {
                this.m_uiXYZMapSize = value;
                this.XYZMap = new Int32[this.m_uiXYZMapSize];
                this.m_vTangentData = new Vector4[this.m_uiXYZMapSize];
            }
        }
        /// <summary>
        /// Replaces NormalBuffer with a zeroed array of the new length.
        /// </summary>
        public uint NormalQuantity
        {
            get { return this.m_uiNormalQuantity; }
            set
            {
                this.m_uiNormalQuantity = value;
                this.NormalBuffer = new Vector3[this.m_uiNormalQuantity];
            }
        }
        /// <summary>
        /// Replaces NormalMap with a zeroed array of the new length.
        /// </summary>
        public uint NormalMapSize
        {
            get { return this.m_uiNormalMapSize; }
            set
            {
                this.m_uiNormalMapSize = value;
                this.NormalMap = new Int32[this.m_uiNormalMapSize];
            }
        }
        /// <summary>
        /// Sizes the triangle index array rather than any vertex array. A value of 36 gives room
        /// for 12 triangles.
        /// </summary>
        public uint VertexQuantity
        {
            get { return this.m_uiVertexQuantity; }
            set
            {
                this.m_uiVertexQuantity = value;
                this.m_aTriIndex = new Int32[this.m_uiVertexQuantity];
            }
        }
        public Vector3[] XYZBuffer
        {
            get { return this.m_vXYZBuffer; }
            set { this.m_vXYZBuffer = value; }
        }
        public Vector3[] NormalBuffer
        {
            get { return this.m_vNormalBuffer; }
            set { this.m_vNormalBuffer = value; }
        }
        public Array[] VerticesData
        {
            get { return this.m_aVertexData; }
            set { this.m_aVertexData = value; }
        }
        public Array[] NormalsData
        {
            get { return this.m_aNormalsData; }
            set { this.m_aNormalsData = value; }
        }
        public int[] XYZMap
        {
            get { return this.m_aXYZMap; }
            set { this.m_aXYZMap = value; }
        }
        public int[] NormalMap
        {
            get { return this.m_aNormalMap; }
            set { this.m_aNormalMap = value; }
        }
        public int[] TriIndex
        {
            get { return this.m_aTriIndex; }
            set { this.m_aTriIndex = value; }
        }
        public Transform[] UseBones
        {
            get { return this.m_tUseBone; }
            set { this.m_tUseBone = value; }
        }
        /// <summary>
        /// Reallocates bone names, bind poses and transforms together, so all three must be filled
        /// after this setter runs.
        /// </summary>
        public uint BonesQuantity
        {
           get { return this.m_uBoneQuantity; }
            set
            {
                this.m_uBoneQuantity = value;
                this.m_sBoneName = new String[this.m_uBoneQuantity];
                this.m_m4BonePose = new Matrix4x4[this.m_uBoneQuantity];
                this.m_m4BoneXForm = new Matrix4x4[this.m_uBoneQuantity];
            }
        }
        public String[] BonesName
        {
            get { return this.m_sBoneName; }
            set { this.m_sBoneName = value; }
        }
        public Matrix4x4[] BonePose
        {
            get { return this.m_m4BonePose; }
            set { this.m_m4BonePose = value; }
        }
        public Matrix4x4 SkinPose
        {
            get { return this.m_m4SkinPose; }
            set { this.m_m4SkinPose = value; }
        }
        public Matrix4x4[] BoneXForm
        {
            get { return this.m_m4BoneXForm; }
            set { this.m_m4BoneXForm = value; }
        }
        public BoneWeight[] BoneWeights
        {
            get { return this.m_bwBoneWeight; }
            set 
            { 
                this.m_bwBoneWeight = value; 
            }
        }
        /// <summary>
        /// Replaces the UV map array with the given number of null channels, which must be filled
        /// before SetMesh reads channel 0.
        /// </summary>
        public int UVChannelQunatity
        {
            get { return this.m_uChannelCount; }
            set
            {
                this.m_uChannelCount = value;
                this.m_aUVMap = new Array[this.m_uChannelCount];
            }
        }
        /// <summary>
        /// Reallocates the material ID, texture count, UV channel, shader type, image name and
        /// texture arrays. It leaves MaterialsEffects and TextureImage as they were, so those need
        /// their own arrays of MaterialQuantity entries.
        /// </summary>
        public uint MaterialQuantity
        {
            get { return this.m_uMaterialQuantity; }
            set
            {
                this.m_uMaterialQuantity = value;
                this.m_aTriangleMtID = new UInt32[this.m_uMaterialQuantity];
                this.m_aTextureQuantity = new Int32[this.m_uMaterialQuantity];
                this.m_aTextureRefChannel = new Array[this.m_uMaterialQuantity];
                this.m_aShaderType = new Array[this.m_uMaterialQuantity];
                this.m_aTextureImageName = new Array[this.m_uMaterialQuantity];
                this.m_aTextures = new Array[this.m_uMaterialQuantity];
            }
        }
        public Array[] MaterialsEffects
        {
            get { return this.m_afMaterialEffects; }
            set { this.m_afMaterialEffects = value; }
        }
        public int[] TextureQuantity
        {
            get { return this.m_aTextureQuantity; }
            set { this.m_aTextureQuantity = value; }
        }
        public Array[] TextureRefChannel
        {
            get { return this.m_aTextureRefChannel; }
            set { this.m_aTextureRefChannel = value; }
        }
        public Array[] TextureImageName
        {
            get { return this.m_aTextureImageName; }
            set { this.m_aTextureImageName = value; }
        }
        public Array[] TextureImage
        {
            get { return this.m_aTextureImage; }
            set { this.m_aTextureImage = value; }
        }
        public Array[] ShaderTypes
        {
            get { return this.m_aShaderType; }
            set { this.m_aShaderType = value; }
        }
        public UInt32[] TriangleMtID
        {
            get { return this.m_aTriangleMtID; }
            set { this.m_aTriangleMtID = value; }
        }
        public Vector4[] Tangents
        {
            get { return this.m_vTangentData; }
            set { this.m_vTangentData = value; }
        }
        public Array[] UVMap
        {
            get { return this.m_aUVMap; }
            set { this.m_aUVMap = value; }
        }
        public uint RefBoneNumber
        {
            get { return this.m_uBoneNumber; }
            set { this.m_uBoneNumber = value; }
        }
        public System.Array[] Textures2D
        {
            get { return this.m_aTextures; }
            set { this.m_aTextures = value; }
        }
        /// <summary>
        /// Replaces the morph map array with value null slots, dropping any maps already stored.
        /// </summary>
        public int BlinkQuantity
        {
            get { return this.m_nBlinkMorphQuantity; }
            set 
            { 
                this.m_nBlinkMorphQuantity = value;
                this.m_kBlinkMorphXYZMap = new Dictionary<int,int>[value];
            }
        }
        public Dictionary<int, int>[] BlinkMorphXYZMap
        {
            get { return this.m_kBlinkMorphXYZMap; }
            set { this.m_kBlinkMorphXYZMap = value; }
        }
        public string ConnectMeshName
        {
            get { return this.m_sDstMeshName; }
            set { this.m_sDstMeshName = value; }
        }
        public Dictionary<int, int> ConnectXYZMap
        {
            get { return this.m_kConnectXYZMap; }
            set { this.m_kConnectXYZMap = value; }
        }

        /// <summary>
        /// Copies elements m30, m31 and m32 of SkinPose into m_v3MeshLoc and returns them; the
        /// matrix is not decomposed.
        /// </summary>
        public Vector3 GetMeshLoaction()
        {
            m_v3MeshLoc = new Vector3(m_m4SkinPose.m30, m_m4SkinPose.m31, m_m4SkinPose.m32);
            return m_v3MeshLoc;
        }

        /// <summary>
        /// Returns the third row of SkinPose (m20, m21, m22) exactly as stored.
        /// </summary>
        public Vector3 GetMeshRotation()
        {
            m_v3MeshRot = new Vector3(m_m4SkinPose.m20, m_m4SkinPose.m21, m_m4SkinPose.m22);
            return m_v3MeshRot;
        }

        /// <summary>
        /// Returns the first row of SkinPose (m00, m01, m02) exactly as stored.
        /// </summary>
        public Vector3 GetMeshScale()
        {
            m_v3MeshScale = new Vector3(m_m4SkinPose.m00, m_m4SkinPose.m01, m_m4SkinPose.m02);
            return m_v3MeshScale;
        }

        #endregion

        /// <summary>
        /// Loads the first vertex array, the normals and UV channel 0 into m_mSrcMesh, replaces the
        /// normals with averaged shared-position normals, then recomputes bounds and calls
        /// Optimize. Every `as` cast yields null when the first entry is not the expected array
        /// type.
        /// </summary>
        private void SetMesh()
        {
            m_mSrcMesh.name = Name;
            Vector3[] temp_vertices = m_aVertexData[0] as Vector3[];
            Vector2[] temp_uv = UVMap[0] as Vector2[];

            m_mSrcMesh.vertices = temp_vertices;
            // The normals set in either branch are overwritten later, because
            // CaculateSharedVertexNormal recalculates them from the triangles.
            if (ProductID == CTDef.RL_PRODUCT_CT7)
            {
                m_mSrcMesh.normals = temp_vertices;
            }
            else
            {
                m_mSrcMesh.normals = m_aNormalsData[0] as Vector3[];
            }
            // Vertices are assigned before triangles because Unity rejects triangle indices beyond
            // the current vertex count.
            m_mSrcMesh.triangles = m_aTriIndex;
            m_mSrcMesh.boneWeights = BoneWeights;
            m_mSrcMesh.bindposes = BoneXForm;

            m_mSrcMesh.tangents = Tangents;
            // With exactly one material only uv is set. Otherwise channel 0 is also copied into
            // uv2.
            if (m_uMaterialQuantity == 1)
            {
                m_mSrcMesh.uv = temp_uv;
            }
            else
            {
                //so called civilic5 loaddata bug!!
                m_mSrcMesh.uv = temp_uv;
                m_mSrcMesh.uv2 = temp_uv;
            }

            // Must come after triangles are set, because the normal recalculation inside it works
            // from the triangles.
            CaculateSharedVertexNormal();
            m_mSrcMesh.RecalculateBounds();
            m_mSrcMesh.Optimize();
        }
        /// <summary>
        /// A mesh that already has vertices is returned as it stands, so later changes to the
        /// buffers have no effect until m_mSrcMesh is emptied.
        /// </summary>
        public Mesh GetMesh()
        {
            if (m_mSrcMesh.vertices.Length != 0)
            {
                return m_mSrcMesh;
        }
            // Submesh i takes the triangles from TriangleMtID[i-1] up to TriangleMtID[i]. For
            // example, TriangleMtID {10, 25} gives submesh 0 triangles 0–9 (indices 0–29) and
            // submesh 1 triangles 10–24 (indices 30–74).
            if (m_uMaterialQuantity > 1)
            {
                SetMesh();
                m_mSrcMesh.subMeshCount = Convert.ToInt32(m_uMaterialQuantity);
                for (int i = 0; i < m_uMaterialQuantity; i++)
                {
                    uint start_triangle_index = 0;
                    if (i == 0)
                    {
                        start_triangle_index = 0;
                    }
                    else
                    {
                        start_triangle_index = m_aTriangleMtID[i - 1];
                    }
                    uint triangle_size = m_aTriangleMtID[i] - start_triangle_index;
                    // Converts triangle positions and counts into index positions and counts,
                    // three indices per triangle.
                    start_triangle_index *= 3;
                    triangle_size *= 3;
                    Int32[] tmp_index = new Int32[triangle_size];
                    Array.Copy(m_aTriIndex, start_triangle_index, tmp_index, 0, triangle_size);
                    m_mSrcMesh.SetTriangles(tmp_index, i);
                }
                // Runs after the submeshes are set, so the tangents come from the final triangles,
                // the averaged normals and UV channel 0.
                if (ProductID != CTDef.RL_PRODUCT_CT7)
                {
                    CalculateMeshTangents(m_mSrcMesh);
                }
                return m_mSrcMesh;
            }
            else
            {
                // With zero or one material, the single triangle list set in SetMesh stays as the
                // only submesh.
                SetMesh();
                if (ProductID != CTDef.RL_PRODUCT_CT7)
                {
                    CalculateMeshTangents(m_mSrcMesh);
                }
                return m_mSrcMesh;
            }
        }

        /// <summary>
        /// Builds one Material per slot in MaterialQuantity, using the texture counts, shader
        /// types, textures and effects stored at the same index.
        /// </summary>
        public Material[] GetMaterial()
        {
            int sz = System.Convert.ToInt32(MaterialQuantity);
            Material[] tmpMaterial = new Material[sz];
            string[] aShaderName = new string[sz];

            // Stencil and opacity shaders, mask IDs and render queue ordering all depend on this
            // flag.
            bool bStencilSupport = (ProductID == CTDef.RL_PRODUCT_CT7);
            
            for (int i = 0; i < sz; i++)
            {
                float[] tmpEffects = MaterialsEffects[i] as float[];
                Texture2D[] tmpTexture = Textures2D[i] as Texture2D[];
                // A material with no textures gets its shader here and the loop goes on with the
                // next material.
                if ((TextureQuantity[i] == 0))
                {
                    //tex null
                    string nullTexShader = "Diffuse";
                    // For CTDef.RL_PRODUCT_CT7, a texture-less material defaults to the unlit
                    // opacity shader, and mesh names containing "Mask" get the stencil mask shader
                    // instead.
                    if (bStencilSupport)
                    {
                        nullTexShader = "EVRIVEL/Unlit-Opacity";

                        if (Name.Contains("Mask"))
                        {
                            // access to stencil buffer is here;
                            aShaderName[i] = m_sStencilMask;
                            tmpMaterial[i] = new Material(Shader.Find(aShaderName[i]));
                            // Eye_Mask_L gets mask ID 1, Eye_Mask_R gets 2, and any other mask
                            // gets 3. These are the values the Eyeball and Teeth/Throat branches
                            // below set as _RefMaskID.
                            if (Name == "Eye_Mask_L")
                            {
                                tmpMaterial[i].SetFloat("_MaskID", 1);
                                continue;
                            }
                            else if (Name == "Eye_Mask_R")
                            {
                                tmpMaterial[i].SetFloat("_MaskID", 2);
                                continue;
                            }
                            else
                            {
                                tmpMaterial[i].SetFloat("_MaskID", 3);
                                continue;
                            }
                        }
                    }
                    tmpMaterial[i] = new Material(Shader.Find(nullTexShader));
                    continue;
                }

                // Roles are matched by exact string, and role a pairs with tmpTexture[a]. Roles
                // other than the three checked are ignored.
                String[] ShaderType = ShaderTypes[i] as String[];
                bool bBDiffuse = false, bBumpDiffuse = false;
		        bool bOpacity = false;
                for (int a = 0; a<ShaderType.Length; a++) 
		        {
			        if (ShaderType[a] == "Diffuse") 
			        {
				        // we have a diffuse texture. mark us so! :)
				        bBDiffuse = true;
			        } 
			        else if (ShaderType[a] == "Bump")
			        {
				        // automatic conversion of EZUT/Normal CHS normals into Unity CHS tangent space normals
				        bBumpDiffuse = true;
				        // Rewrites that texture's pixels in place before it is bound as _BumpMap
				        // below.
				        ConvertToNormalTexture(tmpTexture[a]); 
			        }
			        else if (ShaderType[a] == "Opacity") 
			        {
				        bOpacity = true;
			        }
		        }

		        // Determine shader by type
		        if (bBDiffuse && bBumpDiffuse) 
			        aShaderName[i] = m_sBumpDiffuse;
		        else if (bOpacity && bStencilSupport) 
		        {
			        // Reached only for CTDef.RL_PRODUCT_CT7 materials with an Opacity texture that
			        // are not diffuse-plus-bump. Meshes named with "Face" use the stencil opacity
			        // shader when stencil is reported, and all others use the depth opacity
			        // shader.
			        if (Name.Contains("Face"))
			        {
                        // supportsStencil is an int here, so any value other than 1 selects the
                        // non-stencil shader.
                        if (SystemInfo.supportsStencil != 1)
                        {
                            aShaderName[i] = m_kOpacity;
                        }
                        else
                        {
                            aShaderName[i] = m_kStencilOpactiy;
                        }
			        }
			        else
			        {
				        aShaderName[i] = m_kOpacityDep;
			        }
		        }
		        else if (bStencilSupport) 
		        {
			        // Other CTDef.RL_PRODUCT_CT7 materials also get the depth opacity shader,
			        // while other products fall back to plain Diffuse.
			        aShaderName[i] = m_kOpacityDep;
		        }
		        else 
		        {
			        aShaderName[i] = m_sDiffuse;
		        }


		        // For CTDef.RL_PRODUCT_CT7, these name checks replace the shader chosen above. An
		        // "Eyeball" name takes priority over "Teeth" or "Throat".
		        if(bStencilSupport)
		        {
			        if(Name.Contains("Eyeball"))
			        {
                        if (SystemInfo.supportsStencil != 1)
                        {
                            aShaderName[i] = m_kOpacityDep;
                            tmpMaterial[i] = new Material(Shader.Find(aShaderName[i]));
                        }
                        else
                        {
                            aShaderName[i] = m_kStencilSoftOpacityDep;
                            tmpMaterial[i] = new Material(Shader.Find(aShaderName[i]));

                            // Reads the name's last character: "Eyeball_L" gives "L" and so ID 1.
                            // A name ending in neither L nor R gets no _RefMaskID.
                            if (Name.Substring(Name.Length - 1) == "L")
			                {
				                tmpMaterial[i].SetFloat("_RefMaskID", 1);
			                }
			                else if (Name.Substring(Name.Length - 1) == "R")
			                {
				                tmpMaterial[i].SetFloat("_RefMaskID", 2);
			                }
                        }    
			        }
			        else if (Name.Contains("Teeth") || Name.Contains("Throat"))
			        {
                        if (SystemInfo.supportsStencil != 1)
                        {
                            aShaderName[i] = m_kOpacityDep;
                            tmpMaterial[i] = new Material(Shader.Find(aShaderName[i]));
                        }
                        else
                        {
                            aShaderName[i] = m_kStencilSoftOpacityDep;
                            tmpMaterial[i] = new Material(Shader.Find(aShaderName[i]));
                            tmpMaterial[i].SetFloat("_RefMaskID", 3);
                        }
			        }
			        else
			        {
				        tmpMaterial[i] = new Material(Shader.Find(aShaderName[i]));
			        }
		        }
		        else
		        {
			        tmpMaterial[i] = new Material(Shader.Find(aShaderName[i]));
		        }

		        // Texture 0 becomes the main texture. Every Bump slot is bound to _BumpMap in
		        // turn, so the last Bump texture wins.
		        if (aShaderName[i] == "Bumped Diffuse") 
		        {
			        tmpMaterial[i].SetTexture("_MainTex", tmpTexture[0]);
			        for(int t = 0;t < ShaderType.Length; t++)
			        {
				        if(ShaderType[t] == "Bump")
				        {
					        tmpMaterial[i].SetTexture("_BumpMap", tmpTexture[t]);
				        }else
				        {
					        continue;
				        }
			        }
		        }
		        else 
		        {
			        // Texture 0 becomes the main texture and texture 1, when present and non-null,
			        // the alpha map. Both are set to clamp wrapping.
			        tmpMaterial[i].SetTexture("_MainTex", tmpTexture[0]);
                    if (tmpTexture[0] != null)
                    {
                        tmpMaterial[i].GetTexture("_MainTex").wrapMode = TextureWrapMode.Clamp; //ms jittering
                    }
			        if (tmpTexture.Length >= 2 && tmpTexture[1])
			        {
				        tmpMaterial[i].SetTexture ("_AlphaMap", tmpTexture[1]);
                        if (tmpTexture[1] != null)
                        {
                            tmpMaterial[i].GetTexture("_AlphaMap").wrapMode = TextureWrapMode.Clamp; //ms jittering
                        }
			        }
		        }

                //add material color mix
                Color tmpColor = new Color(1.0f, 1.0f, 1.0f, tmpEffects[3]);
                // Tints white, so the colour leaves texture colour unchanged; only the alpha comes
                // from effects index 3.
                tmpMaterial[i].color = tmpColor;

            }

            // Render queue rules for CTDef.RL_PRODUCT_CT7: a "Background" name gives 0, layer 0
            // gives 100, and layer 3 gives 100 − 3 = 97. Every material of the mesh gets the same
            // queue.
            if (tmpMaterial.Length != 0)
            {
                if (bStencilSupport)
                {
                    foreach (Material mat in tmpMaterial)
                    {
                        if (Name.Contains("Background"))
                        {
                           mat.renderQueue = 0;
                        }
                        else if (m_uLayer == 0)
                        {
                            mat.renderQueue = 100;
                        }
                        else
                        {
                            int nQue = Convert.ToInt32(m_uLayer);
                            nQue = 100 - nQue;
                            mat.renderQueue = nQue;
                        }
                    }
                }
            }
            
            return tmpMaterial;
        }

        /// <summary>
        /// Rewrites the texture in place. Red, green and blue all become the source green, and
        /// alpha becomes the source red: (0.2, 0.7, 0.9, 1) turns into (0.7, 0.7, 0.7, 0.2). The
        /// texture must be readable for GetPixels and SetPixels.
        /// </summary>
        private void ConvertToNormalTexture(Texture2D tLoadedTexture)
        {
            int l = tLoadedTexture.GetPixels().Length;
            Color[] d = new Color[l];

            Color[] c = tLoadedTexture.GetPixels();
            for (int i = 0; i < l; ++i) {
                d[i].r = c[i].g;
                // d[i].r already holds the source green, so green and blue copy that value.
                d[i].g = d[i].r;
                d[i].b = d[i].r;
                d[i].a = c[i].r;
            }

            tLoadedTexture.SetPixels(d);
            tLoadedTexture.Apply();
        }

        /// <summary>
        /// Writes the opacity texture's red channel into the diffuse texture's alpha. When the
        /// diffuse is missing it is created white at the opacity's size, and the ref parameter
        /// hands the new texture back to the caller. Returns false for a missing opacity texture or
        /// a pixel-count mismatch.
        /// </summary>
        bool ConvertToUnityOpcaity(ref Texture2D kDiffuse, ref Texture2D kOpacity)
        {
            bool bConvert = false;
            if (!kOpacity)
                return false;

            if (!kDiffuse)
            {
                bConvert = true;
                kDiffuse = new Texture2D(kOpacity.width, kOpacity.height);
            }

            // Only total pixel counts are compared, so a 4×8 texture and an 8×4 texture pass this
            // check.
            int nLength = kDiffuse.GetPixels().Length;
            if (kOpacity.GetPixels().Length != nLength )
                return false;

            Color[] kDiffusePs = kDiffuse.GetPixels();

            if (kOpacity != null)
            {
                Color[] kOpacityPs = kOpacity.GetPixels();
                for (int i = 0; i < nLength; ++i)
                {
                    if (bConvert)
                    {
                        kDiffusePs[i].r = 1.0f;
                        kDiffusePs[i].g = 1.0f;
                        kDiffusePs[i].b = 1.0f;
                    }
                    kDiffusePs[i].a = kOpacityPs[i].r;
                }
            }
            else
            {
                for (int i = 0; i < nLength; ++i)
                {
                    kDiffusePs[i].a = 0.0f;
                }
            }
            kDiffuse.SetPixels(kDiffusePs);
            kDiffuse.Apply();

            // Don't let players stretch transparency in DreamScene!
            kDiffuse.wrapMode = TextureWrapMode.Clamp;

            return true;
        }
        /// <summary>
        /// Resamples by bilinear interpolation of red, green and blue, writing alpha 1. With a
        /// source 3 wide and an output 2 wide, X_ratio is 1.5. Output column 1 samples source x
        /// 1.5, giving xcoord 1 and xscale 0.5, an even blend of source columns 1 and 2.
        /// </summary>
        public static Texture2D ResizeTexture2D(Texture2D tex, int width, int height)
        {
            Texture2D outtex = new Texture2D(width, height);
            Texture2D intex = tex;
            float X_ratio = (float)intex.width / width;
            float Y_ratio = (float)intex.height / height;
            Color v_pixel = new Color();
            Color y_pixel = new Color();
            Color v_pix_left = new Color();
            Color y_pix_left = new Color();
            for (int y = 0; y < width; y++)
            {
                for (int x = 0; x < height; x++)
                {
                    int xcoord = (int)Mathf.Floor(y * X_ratio);
                    int ycoord = (int)Mathf.Floor(x * Y_ratio);
                    // At the last source column or row, the neighbour index is clamped back to the
                    // same pixel, so edge pixels blend with themselves.
                    int leftx = xcoord + 1;
                    if (leftx >= intex.width)
                    {
                        leftx = xcoord;
                    }
                    int lefty = ycoord + 1;
                    if(lefty >= intex.height)
                    {
                        lefty = ycoord;
                    }
                    float xscale = y * X_ratio - xcoord;
                    float yscale = x * Y_ratio - ycoord;
                    float left_xscale = 1 - xscale;
                    float left_yscale = 1 - yscale;
                    v_pixel = intex.GetPixel(xcoord, ycoord);
                    v_pix_left = intex.GetPixel(leftx, ycoord);
                    y_pixel = intex.GetPixel(xcoord, lefty);
                    y_pix_left = intex.GetPixel(leftx, lefty);
                    float new_row_1 = left_xscale * v_pixel.b + xscale * v_pix_left.b;
                    float new_row_2 = left_xscale * y_pixel.b + xscale * y_pix_left.b;
                    float new_blue = left_yscale * new_row_1 + yscale * new_row_2;
                    new_row_1 = left_xscale * v_pixel.g + xscale * v_pix_left.g;
                    new_row_2 = left_xscale * y_pixel.g + xscale * y_pix_left.g;
                    float new_green = left_yscale * new_row_1 + yscale * new_row_2;
                    new_row_1 = left_xscale * v_pixel.r + xscale * v_pix_left.r;
                    new_row_2 = left_xscale * y_pixel.r + xscale * y_pix_left.r;
                    float new_red = left_yscale * new_row_1 + yscale * new_row_2;
                    outtex.SetPixel(y, x, new Color(new_red, new_green, new_blue));
                }
            }
            outtex.Apply();
            return outtex;
        }

        /// <summary>
        /// Computes per-vertex tangents. For each triangle it solves for the 3D directions in which
        /// U (sdir) and V (tdir) increase and sums them onto the triangle's three vertices. It then
        /// makes each summed U direction orthogonal to the vertex normal and stores the handedness
        /// in w. Needs uv and normals arrays as long as the vertex array.
        /// </summary>
        private void CalculateMeshTangents(Mesh mesh)
        {
            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            Vector3[] normals = mesh.normals;

            int triangleCount = triangles.Length;
            int vertexCount = vertices.Length;

            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];

            Vector4[] tangents = new Vector4[vertexCount];

            for (long a = 0; a < triangleCount; a += 3)
            {
                long i1 = triangles[a + 0];
                long i2 = triangles[a + 1];
                long i3 = triangles[a + 2];

                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];

                Vector2 w1 = uv[i1];
                Vector2 w2 = uv[i2];
                Vector2 w3 = uv[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                // Reciprocal of the UV-space determinant, which is twice the triangle's signed
                // area in UV space.
                float r = 1.0f / (s1 * t2 - s2 * t1);

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r,
                        (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r,
                        (s1 * z2 - s2 * z1) * r);

                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }


            for (long a = 0; a < vertexCount; ++a)
            {

                Vector3 n = normals[a];
                Vector3 t = tan1[a];
                // OrthoNormalize normalizes n, then removes n's component from t and normalizes t,
                // so the stored tangent is unit length and perpendicular to the normal.
                Vector3.OrthoNormalize(ref n, ref t);

                tangents[a].x = t.x;
                tangents[a].y = t.y;
                tangents[a].z = t.z;

                // w is −1 when the summed V direction points against cross(normal, tangent),
                // marking mirrored UVs, and 1 otherwise.
                tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
            }

            mesh.tangents = tangents;
        }
        /// <summary>
        /// Performs the same computation as CalculateMeshTangents, but with int indices and a
        /// triangle counter stepping three indices at a time.
        /// </summary>
        private void CaculateTangents(Mesh theMesh)
        {
             int vertexCount = theMesh.vertexCount;
            Vector3[] vertices = theMesh.vertices;
            Vector3[] normals = theMesh.normals;
            Vector2[] texcoords = theMesh.uv;
            int[] triangles = theMesh.triangles;
            int triangleCount = triangles.Length / 3;

            //tangents
            Vector4[] tangents = new Vector4[vertexCount];
            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];
            int tri = 0;
            for (int i = 0; i < (triangleCount); i++)
            {
                int i1 = triangles[tri];
                int i2 = triangles[tri + 1];
                int i3 = triangles[tri + 2];

                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];

                Vector2 w1 = texcoords[i1];
                Vector2 w2 = texcoords[i2];
                Vector2 w3 = texcoords[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                float r = 1.0f / (s1 * t2 - s2 * t1); //area of the triangle

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                tan1[i1] += sdir; tan1[i2] += sdir; tan1[i3] += sdir;

                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
                tan2[i1] += tdir; tan2[i2] += tdir; tan2[i3] += tdir;

                tri += 3;
            }

            for (int i = 0; i < (vertexCount); i++)
            {
                /*T - N (N dot T) */
                Vector3 n = normals[i];
                Vector3 t = tan1[i];
                Vector3.OrthoNormalize(ref n, ref t);
                tangents[i].x = t.x;
                tangents[i].y = t.y;
                tangents[i].z = t.z;
                tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0F ? -1.0F : 1.0f);
            }

            theMesh.tangents = tangents;
        }
        /// <summary>
        /// Replaces each vertex normal with the mean of the recalculated normals of all vertices
        /// that map to the same XYZ index, so split vertices at one position shade alike.
        /// </summary>
        private void CaculateSharedVertexNormal()
        {
            //caculate the normal for each 
            m_mSrcMesh.RecalculateNormals();

            //at first caculate share vertex normal
            int nSharedVertex = m_aXYZMap[m_aXYZMap.Length - 1] + 1; //how many shared vertex there is:)
            // nSharedVertex is the last XYZMap entry plus one: a map ending in 7 gives 8 groups.
            ArrayList[] tmpSharedVertexNormalBuffer = new ArrayList[nSharedVertex];
            Vector3[] tmpCaculateVertexNormalBuffer = new Vector3[nSharedVertex];
            //initialy
            for (int i = 0; i < tmpSharedVertexNormalBuffer.Length; ++i)
            {
                tmpSharedVertexNormalBuffer[i] = new ArrayList();
            }
            for (int i = 0; i < m_mSrcMesh.vertices.Length; ++i)
            {
                // Uses the vertex count as the bound, so XYZMap must have at least that many
                // entries.
                tmpSharedVertexNormalBuffer[m_aXYZMap[i]].Add(m_mSrcMesh.normals[i]);
            }
            //caculate
            for (int i = 0; i < nSharedVertex; ++i)
            {
                for (int j = 0; j < tmpSharedVertexNormalBuffer[i].Count; ++j)
                {
                    tmpCaculateVertexNormalBuffer[i] += (Vector3)tmpSharedVertexNormalBuffer[i][j];
                }
                // The mean is not renormalized: (0,1,0) and (1,0,0) average to (0.5,0.5,0). An
                // index no vertex maps to is divided by zero and gets NaN components, but no
                // vertex reads that slot back.
                tmpCaculateVertexNormalBuffer[i] /= System.Convert.ToSingle(tmpSharedVertexNormalBuffer[i].Count);
    
            }
            Vector3[] tmpNormalBuffer = new Vector3[m_mSrcMesh.vertices.Length];
            for (int i = 0; i < m_mSrcMesh.vertices.Length; ++i)
            {
                tmpNormalBuffer[i] = tmpCaculateVertexNormalBuffer[m_aXYZMap[i]];
            }
            m_mSrcMesh.normals = tmpNormalBuffer;
            //end caculate
        }
    }
}
