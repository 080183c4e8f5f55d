using UnityEngine;

using System.Collections.Generic;
using System;

namespace NorviVel
{
    class CTMeshReader : RLBaseWebReader
    {
        public CTMeshReader()
        {
            InitializeTheData();
        }

        /// <summary>
        /// Only records the path; no reading happens until a load method or the base process runs.
        /// </summary>
        public CTMeshReader(string sPath)
        {
            InitializeTheData();

            m_sFilePath = sPath;
        }

        /// <summary>
        /// Replaces the mesh record with a fresh one so each load starts from empty data, and drops
        /// the texture request array without disposing it, which is why Dispose disposes the
        /// requests first.
        /// </summary>
        private void InitializeTheData()
        {
            m_sHeaderName = "MeshFile";
            m_nHeaderLength = 8;
            m_uBVersion = 0x01;
            m_uSVersion = 0x00;

            m_kMeshData = new RLData.CTMeshData();

            m_wTexture = null;

            // Goes through the overridden property, whose setter only stores the flag.
            isDone = false;
        }

        /// <summary>
        /// Disposes each texture request before the base teardown, then reinitialises so the reader
        /// can be reused with an empty record.
        /// </summary>
        public override void Dispose()
        {
            for (int i = 0; m_wTexture != null && i < m_wTexture.Length; i++)
            {
                if (m_wTexture[i] != null) m_wTexture[i].Dispose();
            }

            base.Dispose();

            InitializeTheData();

            m_wTexture = null;
        }

        /// <summary>
        /// Runs the parse for loads driven by the base class; a failed header check throws
        /// FormatException before CloseReader is reached.
        /// </summary>
        protected override void StartProcess()
        {
            if (CheckFile())
            {
                ReadData();
            }
            else
            {
                throw new FormatException("This file is not mesh file.");
            }

            CloseReader();

            // m_bTextureInMesh is set by ReadMultiMaterial; when textures are stored as file names
            // they are fetched separately, and isDone stays false until every request has
            // finished.
            if (!m_bTextureInMesh)
            {
                LoadTextures();
		    }
        }

        /// <summary>
        /// Resets state, records the path and passes it to the base LoadFile.
        /// </summary>
        public void LoadMeshData(string sPath)
        {
            InitializeTheData();

            m_sFilePath = sPath;

            LoadFile(sPath);
        }

        /// <summary>
        /// Parses an already downloaded WWW in the same call and returns the record. Unlike
        /// StartProcess, a failed header check only logs and returns the empty record, and named
        /// textures are not requested here, so LoadTextures has to be called separately.
        /// </summary>
        public RLData.CTMeshData LoadMeshData(WWW wReader)
        {
            InitializeTheData();

            m_sFilePath = wReader.url;

            InitializeReader(wReader);

            bool check = CheckFile();
            Debug.Log(wReader.url + " Check " + check);

            if (check)
            {
                ReadData();
            }
            else
            {
                Debug.Log("This file is not mesh file.");
            }

            CloseReader();

            return m_kMeshData;
        }

        /// <summary>
        /// Flattens every material's texture names into one request array in material order;
        /// SetTextures later relies on that same order to hand results back per material. Example:
        /// TextureQuantity {2, 0, 1} gives three requests, indices 0 and 1 for material 0 and index
        /// 2 for material 2.
        /// </summary>
        public void LoadTextures()
        {
            int si = 0;

            for (int i = 0; i < (int)m_kMeshData.MaterialQuantity; i++)
            {
                si += m_kMeshData.TextureQuantity[i];
            }

            m_wTexture = new WWW[si];

            int ni = 0;
            string[] arr_sName;

            for (int i = 0; i < (int)m_kMeshData.MaterialQuantity; i++)
            {
                arr_sName = ((string[])m_kMeshData.TextureImageName[i]);

                for (int j = 0; j < m_kMeshData.TextureQuantity[i]; j++)
                {
                    // Each name is checked before it is appended to the character folder path; one
                    // name with a '..' segment aborts the whole load with FormatException and
                    // leaves the requests made so far in m_wTexture.
                    if (!IsInTextureFolder(arr_sName[j]))
                    {
                        throw new FormatException("Texture name leaves the texture folder: " + arr_sName[j]);
                    }

                    m_wTexture[ni] = new WWW(m_sCharacterFolderPath + "/Texture/" + arr_sName[j]);
                    ni++;
                }
            }
        }

        /// <summary>
        /// Percent-decodes the name, splits it on both slash kinds and rejects it only when some
        /// segment is exactly '..'; null or empty names pass. Example: 'a%2F..%2Fb.png' decodes to
        /// 'a/../b.png' and fails, while 'a..b.png' passes.
        /// </summary>
        private static bool IsInTextureFolder(string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                return true;
            }

            string[] arr_sPart = Uri.UnescapeDataString(sName).Split('/', '\\');

            for (int k = 0; k < arr_sPart.Length; k++)
            {
                if (arr_sPart[k] == "..")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The call order mirrors the file layout: the quantity and map-size fields read first size
        /// every later loop, so no step can move ahead of the fields it depends on.
        /// </summary>
        private void ReadData()
        {
            int nsize = ReadInt32();

            // Taken from the reader's product ID, not read from the stream.
            m_kMeshData.ProductID = m_nProductID;

            // The name is prefixed by an Int32 char count.
            m_kMeshData.Name = new string(ReadChars(nsize));

            m_kMeshData.m_bSkinInfo = ReadBoolean();

            m_kMeshData.MeshLayer = ReadUint32();

            m_kMeshData.XYZQuantity = ReadUint32();

            m_kMeshData.NormalQuantity = ReadUint32();

            m_kMeshData.VertexQuantity = ReadUint32();

            m_kMeshData.XYZMapSize = ReadUint32();

            m_kMeshData.NormalMapSize = ReadUint32();

            // Rotation and translation are read with the coordinate-system and unit flags; scale
            // is read without them.
            m_kMeshData.BasisR = ReadQuaternion(m_bLeftSys);

            m_kMeshData.BasisT = ReadVector3f(m_bLeftSys, m_bChangeUnit);

            m_kMeshData.BasisS = ReadVector3f();

            ReadXYZBuffer();

            ReadXYZMap();

            // Needs both XYZBuffer and XYZMap already filled, because it looks up positions
            // through the map.
            SetVertexXYZData();

            // CT7 files have no normal section, so NormalsData stays unset for them.
            if (m_nProductID != CTDef.RL_PRODUCT_CT7)
            {
                ReadNormalBuffer();

                ReadNormalMap();
            
                SetVertexNormalsData();
            }

            ReadTriIndexData();

            if (m_kMeshData.m_bSkinInfo)
            {
                ReadBoneInfo();

                ReadSkinWeight();
            }
            else
            {
                // Without skin data the file still stores a bone reference count in this position.
                m_kMeshData.RefBoneNumber= ReadUint32();
            }

            ReadMultiMaterial();
            
            ReadUVMap();

            if (m_nProductID == CTDef.RL_PRODUCT_CT7)
            {
                ReadControlData();
            }
        }

        private void ReadXYZBuffer()
        {       
            uint xyz_count = m_kMeshData.XYZQuantity;

            for (int i=0; i<(int) xyz_count; i++)
            {
                m_kMeshData.XYZBuffer[i] = ReadVector3f(m_bLeftSys, m_bChangeUnit);
            }
        }

        private void ReadXYZMap()
        {
            uint xyz_map_size = m_kMeshData.XYZMapSize;

            for (int i=0; i<(int)xyz_map_size; i++)
            {
                m_kMeshData.XYZMap[i] = ReadInt32();
            }
        }

        /// <summary>
        /// Normals are read without the conversion flags; when m_bLeftSys is false the x component
        /// is negated here instead, so (1, 2, 3) becomes (-1, 2, 3).
        /// </summary>
        private void ReadNormalBuffer()
        {
            uint normal_count = m_kMeshData.NormalQuantity;

            for (int i=0; i<(int)normal_count; i++)
            {
                Vector3 v3 = ReadVector3f();

                if (!m_bLeftSys)
                {
                    float x = v3.x;
                    float y = v3.y;
                    float z = v3.z;

                    v3.Set(-x, y, z);
                }

                m_kMeshData.NormalBuffer[i] = v3;
            }
        }

        private void ReadNormalMap()
        {
            uint normal_map_size = m_kMeshData.NormalMapSize;

            for (int i=0; i<(int)normal_map_size; i++)
            {
                m_kMeshData.NormalMap[i] = ReadInt32();
            }
        }

        /// <summary>
        /// When m_bLeftSys is false, the first two indices of each triangle are swapped to reverse
        /// its winding, so (4, 7, 9) becomes (7, 4, 9); the loop steps by three, so VertexQuantity
        /// is expected to be a multiple of three.
        /// </summary>
        private void ReadTriIndexData()
        {
            uint vertex_count=m_kMeshData.VertexQuantity;

            for (int i=0; i<(int)vertex_count; i++)
            {
                m_kMeshData.TriIndex[i] = ReadInt32();
            }

            if (!m_bLeftSys)
            {
                for (int i=0; i<(int)vertex_count; i+=3)
                {
                    int Temp = m_kMeshData.TriIndex[i];
                    int Temp2 = m_kMeshData.TriIndex[i+1];

                    m_kMeshData.TriIndex[i+1] = Temp;
                    m_kMeshData.TriIndex[i] = Temp2;
                }
            }
        }

        /// <summary>
        /// Expands the shared position buffer into one position per mapped vertex: XYZMap[i]
        /// selects the source, so map {0, 0, 1} over buffer {A, B} gives {A, A, B}. The result is
        /// the only entry of VerticesData.
        /// </summary>
        private void SetVertexXYZData()
        {
             uint xyz_map_size = m_kMeshData.XYZMapSize;

             m_kMeshData.VerticesData = new Array[1];

             Vector3[] VertexData = new Vector3[xyz_map_size];

             for (int i=0; i<(int)xyz_map_size; i++)
             {
                  VertexData[i] = m_kMeshData.XYZBuffer[m_kMeshData.XYZMap[i]];
             }

             m_kMeshData.VerticesData[0] = VertexData;
        }

        /// <summary>
        /// Same expansion as SetVertexXYZData, but for normals through NormalMap, sized by
        /// NormalMapSize.
        /// </summary>
        private void SetVertexNormalsData()
        {
             uint normal_count = m_kMeshData.NormalMapSize;

             m_kMeshData.NormalsData = new Array[1];

             Vector3[] NormalData = new Vector3[normal_count];

             for (int i=0; i<(int)normal_count; i++)
             {
                  NormalData[i] = m_kMeshData.NormalBuffer[m_kMeshData.NormalMap[i]];
             }

             m_kMeshData.NormalsData[0] = NormalData;
        }             

        /// <summary>
        /// Reads the bone count and skin pose, then for each bone a name whose length is a single
        /// char, its pose matrix, and a transform read with the conversion flags and then
        /// transposed.
        /// </summary>
        private void ReadBoneInfo()
        {
            uint b_quantity = ReadUint32();

            m_kMeshData.BonesQuantity = b_quantity;

            m_kMeshData.SkinPose = ReadMatrix4x4();

            for (int i=0; i<(int) b_quantity; i++)
            {
                int slength = Convert.ToInt32(ReadChar());

                string sbone = new string(ReadChars(slength));

                m_kMeshData.BonesName[i] = sbone;

                m_kMeshData.BonePose[i] = ReadMatrix4x4();
                
                m_kMeshData.BoneXForm[i] = Matrix4x4.Transpose(ReadRTSUDMatrix(m_bLeftSys, m_bChangeUnit));
	        }
        }

        /// <summary>
        /// Weights are stored per position (XYZQuantity), each prefixed by an influence count of 1
        /// to 4; any other count reads nothing more and leaves that position's weights at zero.
        /// Reading also stops at end of stream, leaving the remaining positions at zero weight.
        /// </summary>
        private void ReadSkinWeight()
        {
            int cur_vertex_count = 0;

            BoneWeight[] skin_weight = new BoneWeight[m_kMeshData.XYZQuantity];

            while (PeekChar() !=-1 && cur_vertex_count < m_kMeshData.XYZQuantity)
            {
                UInt32 num = Convert.ToUInt32(ReadChar());

                switch (num)
                {
                    case 1:
                        skin_weight[cur_vertex_count].boneIndex0 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight0 = ReadFloat();
                        break;

                    case 2:
                        skin_weight[cur_vertex_count].boneIndex0 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight0 = ReadFloat();
                        skin_weight[cur_vertex_count].boneIndex1 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight1 = ReadFloat();
                        break;

                    case 3:
                        skin_weight[cur_vertex_count].boneIndex0 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight0 = ReadFloat();
                        skin_weight[cur_vertex_count].boneIndex1 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight1 = ReadFloat();
                        skin_weight[cur_vertex_count].boneIndex2 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight2 = ReadFloat();
                        break;

                    case 4:
                        skin_weight[cur_vertex_count].boneIndex0 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight0 = ReadFloat();
                        skin_weight[cur_vertex_count].boneIndex1 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight1 = ReadFloat();
                        skin_weight[cur_vertex_count].boneIndex2 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight2 = ReadFloat();
                        skin_weight[cur_vertex_count].boneIndex3 = Convert.ToInt32(ReadByte());
                        skin_weight[cur_vertex_count].weight3 = ReadFloat();
                        break;
                }

                cur_vertex_count++;
		    }

            // Expands per-position weights to per-vertex weights through XYZMap, the same mapping
            // used for positions, so BoneWeights lines up with VerticesData.
            BoneWeight[] Temp = new BoneWeight[m_kMeshData.XYZMapSize];

            for (int i=0; i<(int) m_kMeshData.XYZMapSize; i++)
            {
                Temp[i] = skin_weight[m_kMeshData.XYZMap[i]];
            }

            m_kMeshData.BoneWeights = Temp;
        }

        /// <summary>
        /// The embedded-texture flag is read once for the whole mesh and decides, for every texture
        /// slot that has an image, whether the slot holds encoded image bytes or a file name.
        /// </summary>
        private void ReadMultiMaterial()
        {
            m_bTextureInMesh = ReadBoolean();

            m_kMeshData.MaterialQuantity = ReadUint32();

            m_kMeshData.MaterialsEffects = new Array[(int)m_kMeshData.MaterialQuantity];

            for (int nMtCount = 0; nMtCount < (int)m_kMeshData.MaterialQuantity; nMtCount++)
            {
                m_kMeshData.TextureQuantity[nMtCount] = ReadInt32();

                // A material with zero textures reads nothing more, leaving its effect, shader,
                // channel and texture entries unset.
                if (m_kMeshData.TextureQuantity[nMtCount] != 0)
                {
                    string[] sShaderType = new string[m_kMeshData.TextureQuantity[nMtCount]];

                    string[] sImageNames = new string[m_kMeshData.TextureQuantity[nMtCount]];

                    Texture2D[] tTempTextures = new Texture2D[m_kMeshData.TextureQuantity[nMtCount]];

                    uint[] uTexChannel = new uint[m_kMeshData.TextureQuantity[nMtCount]];

                    for (int nTexCount = 0; nTexCount < m_kMeshData.TextureQuantity[nMtCount]; nTexCount++)
                    {
                        bool bImage = ReadBoolean();

                        uTexChannel[nTexCount] = ReadUint32();

                        int nshadertypesize = ReadInt32();

                        sShaderType[nTexCount] = new string(ReadChars(nshadertypesize));

                        if (bImage)
                        {
                            if (m_bTextureInMesh)
                            {
                                int width = ReadInt32();
                                int height = ReadInt32();
                                // Width and height are read to advance the stream; LoadImage takes
                                // the texture size from the image bytes themselves.
                                int size = ReadInt32();

                                tTempTextures[nTexCount] = new Texture2D(0, 0);
                                tTempTextures[nTexCount].LoadImage(ReadBytes(size));
                            }
                            else
                            {
                                int nTextureFileNameLength = ReadInt32();

                                sImageNames[nTexCount] = new string(ReadChars(nTextureFileNameLength));
                            }
                        }
                    }

                    m_kMeshData.TextureRefChannel[nMtCount] = uTexChannel;

                    m_kMeshData.ShaderTypes[nMtCount] = sShaderType;

                    if (m_bTextureInMesh)
                    {
                        m_kMeshData.Textures2D[nMtCount] = tTempTextures;
                    }
                    else
                    {
                        m_kMeshData.TextureImageName[nMtCount] = sImageNames;
                    }

                    int mateffectslength = Convert.ToInt32(ReadChar());

                    string stype = new string(ReadChars(mateffectslength));

                    // The float count is a single char read as its numeric value.
                    int nfloatcount = Convert.ToInt32(ReadChar());

                    float[] fdata = new float[nfloatcount];

                    for (int i = 0; i < nfloatcount; i++)
                    {
                        fdata[i] = ReadFloat();
                    }

                    m_kMeshData.MaterialsEffects[nMtCount] = fdata;
                }
            }

            int nTotalTexture=0;
            for (int i=0; i<(int)m_kMeshData.MaterialQuantity; i++)
            {
                nTotalTexture += m_kMeshData.TextureQuantity[i];
            }

            // With more than one material the file stores a boundary for every material except the
            // last, and the last is set to the triangle count. Example: VertexQuantity 300 with
            // three materials reads two values and sets TriangleMtID[2] to 100.
            if (m_kMeshData.MaterialQuantity > 1)
            {
                for (int i=0; i<(int) m_kMeshData.MaterialQuantity-1; i++)
                {
                    m_kMeshData.TriangleMtID[i] = ReadUint32();
                }

                m_kMeshData.TriangleMtID[m_kMeshData.MaterialQuantity-1]=m_kMeshData.VertexQuantity / 3;
            }
        }

        private void ReadTangentData()
        {
            for (int i=0; i<(int)m_kMeshData.XYZMapSize; i++)
            {
                Vector4 temp = ReadVector4f();

                if (!m_bLeftSys)
                {
                    temp.x = -temp.x;
                }

                m_kMeshData.Tangents[i] = temp;
            }
        }

        /// <summary>
        /// Each UV channel holds one Vector2 per mapped vertex (XYZMapSize), so the UV arrays line
        /// up with VerticesData.
        /// </summary>
        private void ReadUVMap()
        {
            m_kMeshData.UVChannelQunatity=ReadInt32();

            uint uv_data_size = m_kMeshData.XYZMapSize;

            for (int j=0; j<m_kMeshData.UVChannelQunatity; j++)
            {
                Vector2[] data = new Vector2[uv_data_size];

                for (int i=0; i<(int)uv_data_size; i++)
                {
                    data[i] = ReadVector2f();
                }

                m_kMeshData.UVMap[j] = data;
            }
        }

        /// <summary>
        /// Reads optional blink morph maps, each a list of Int32 key/value pairs, then an optional
        /// connect-mesh name with its own pair map. Dictionary.Add throws on a repeated key, so a
        /// duplicate key in the stream aborts the parse.
        /// </summary>
        private void ReadControlData()
        {
            bool bBlinkData = ReadBoolean();
            if (bBlinkData)
            {
                int nBlinkQuantity = ReadInt32();
                Dictionary<int, int> dicTemp;

                m_kMeshData.BlinkQuantity = nBlinkQuantity;

                for (int i = 0; i < nBlinkQuantity; i++)
                {
                    int MorphXYZSize = ReadInt32();
                    dicTemp = new Dictionary<int, int>();

                    for (int j = 0; j < MorphXYZSize; j++)
                    {
                        dicTemp.Add(ReadInt32(), ReadInt32());
                    }

                    m_kMeshData.BlinkMorphXYZMap[i] = dicTemp;
                }
            }

            bool bConnectMesh = ReadBoolean();
            if (bConnectMesh)
            {
                Dictionary<int, int> dicTemp = new Dictionary<int, int>();

                int nConnectMeshNameLength = ReadInt32();

                string sConnectMeshName = new string(ReadChars(nConnectMeshNameLength));

                int nConnectMapSize = ReadInt32();

                for (int j = 0; j < nConnectMapSize; j++)
                {
                    dicTemp.Add(ReadInt32(), ReadInt32());
                }

                m_kMeshData.ConnectMeshName = sConnectMeshName;
                m_kMeshData.ConnectXYZMap = dicTemp;
            }
        }

        public RLData.CTMeshData GetRLMesh()
        {
            return m_kMeshData;
        }

        /// <summary>
        /// Collects the finished requests in the same flattened order LoadTextures created them, so
        /// consecutive requests fill material 0 first, then material 1. Called from the isDone
        /// getter, it rebuilds the per-material arrays on every poll after completion.
        /// </summary>
        private void SetTextures()
        {
            if (m_wTexture != null && m_wTexture.Length > 0)
            {
                int si = 0;

                for (int i = 0; i < (int)m_kMeshData.MaterialQuantity; i++)
                {
                    Texture2D[] arr_tex = new Texture2D[m_kMeshData.TextureQuantity[i]];

                    for (int ni = 0; ni < m_kMeshData.TextureQuantity[i]; ni++)
                    {
                        arr_tex[ni] = m_wTexture[si].texture;
                        si++;
                    }

                    m_kMeshData.Textures2D[i] = arr_tex;
                }

                m_bLoadTexture = true;
            }
        }

        //************************************************************************
        //property 
        //************************************************************************

        public string CharacterFolderPath
        {
            get { return m_sCharacterFolderPath; }
            set { m_sCharacterFolderPath = value; }
        }

        /// <summary>
        /// When texture requests exist, the flag is recomputed from them: true only if every
        /// request has finished, and false as soon as one is pending, replacing any value set
        /// earlier. Without requests the stored flag is returned as set.
        /// </summary>
        public override bool isDone
        {
            get 
            {
                if (m_wTexture != null)
                {
                    m_bisDone = true;

                    for (int i = 0; i < m_wTexture.Length; i++)
                    {
                        if (!m_wTexture[i].isDone)
                        {
                            m_bisDone = false;
                            return m_bisDone;
                        }
                    }
                }

                if (m_bisDone)
                {
                    SetTextures();
                }

                return m_bisDone; 
            }
            set { m_bisDone = value; }
        }

        private RLData.CTMeshData m_kMeshData = null;
        
        private string m_sCharacterFolderPath;

        private bool m_bLoadTexture;
        private bool m_bTextureInMesh;

        /// <summary>
        /// Null until LoadTextures runs, and reset to null by InitializeTheData and Dispose.
        /// </summary>
        public WWW[] m_wTexture;
    }
}
