/*
 * Reads a binary motion file into a tree of CTNode records, their raw keyframe integers, optional
 * per-node blink weights and optional actor-wide sprite rotation, translation and scale keys, then
 * bundles them into a CTMotionData. Loading runs either from the path constructor or from
 * StartProcess. Both reset state with InitializeTheData, run LoadMotion, close the reader and
 * derive the motion name from FilePath. LoadMotion parses node records in file order until an 'M'
 * marker, then reads the frame count, frame time and per-node key blocks, and finally calls
 * ReadActorGlobalKeys when the read-back header versions allow it. The getters hand out the same
 * objects that were stored in the CTMotionData.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using RLData;

namespace NorviVel
{
    class CTMotionReader : RLBaseWebReader
    {
        GameObject m_kCharacter;
        /// <summary>
        /// Result object; LoadMotion fills it only after the whole file has parsed, so an early
        /// false return leaves it as InitializeTheData created it.
        /// </summary>
        CTMotionData m_kMotionData;

        /// <summary>
        /// Set from the up-axis byte at the start of LoadMotion; InitializeTheData does not reset
        /// it, so a byte matching neither pattern keeps the previous value, which is false on a new
        /// reader.
        /// </summary>
        public bool m_bYup = false;
        /// <summary>
        /// Result of the last LoadMotion call; false when a node listed an unknown channel code or
        /// a blink pack ran past its buffer.
        /// </summary>
        public bool m_bMotionFile;
        string m_sMotionName;
        /// <summary>
        /// Nodes in file order; a node's index here is the number passed to AddChild and the index
        /// into m_kFrameData and the blink map.
        /// </summary>
        List<CTNode> m_Nodes;

        /// <summary>
        /// Index of the node record currently being read; it grows by one per record after the
        /// root.
        /// </summary>
        int m_nNowNumber;
        /// <summary>
        /// Index of the node that new records are attached to, moved by the child-count bookkeeping
        /// in LoadMotion.
        /// </summary>
        int m_nParentNumber;

        /// <summary>
        /// One int[] per node at the same index as m_Nodes, holding that node's raw Int32 key
        /// words.
        /// </summary>
        Array[] m_kFrameData;
        int m_nFrame;
        float m_fFrameTime;
        /// <summary>
        /// Running total over all nodes of values per key: four for Quaternion or Stretch, one for
        /// each other channel.
        /// </summary>
        int m_nFrameData;

        /// <summary>
        /// Accumulates wall-clock seconds spent in LoadMotion across calls; InitializeTheData does
        /// not reset it.
        /// </summary>
        double m_fTotalChildTime;

        /// <summary>
        /// Node index to blink weight array, filled only for CT7 product files whose node record
        /// enables blink data.
        /// </summary>
        Dictionary<int, float[] > m_kBlinkWeightMap;
        /// <summary>
        /// Tag that ReadActorGlobalKeys reads, using exactly this many characters, and compares
        /// before the actor key block.
        /// </summary>
        public static readonly string CT_RTS_KEY_NAME = "SpriteRTSKey";
        /// <summary>
        /// Slots indexed by CTDefine.SPRITE_SRT; stays null on a new reader unless
        /// ReadActorGlobalKeys reaches its end with a nonzero key count.
        /// </summary>
        Array[] m_aActorGlobalRTS;

        /// <summary>
        ///  初始化資料，將記錄動作用的變數初始化
        /// </summary>
        void InitializeTheData()
        {
            m_sHeaderName = "MotionFile";
            m_kMotionData = new CTMotionData();
            m_nHeaderLength = m_sHeaderName.Length;
            m_sMotionName = "";
            m_nNowNumber = 0;
            m_nParentNumber = 0;
            m_kFrameData = new Array[0];
            m_nFrame = 0;
            m_fFrameTime = 0;
            m_nFrameData = 0;
            // Collections are replaced with new instances rather than cleared, so objects handed
            // out by earlier getters keep the previous load's data.
            m_Nodes = new List<CTNode>();
            m_kBlinkWeightMap = new Dictionary<int, float[]>();
            m_uBVersion = 1;
            m_uSVersion = 1;
        }
        /// <summary>
        /// CTractor readable motion data class ，your path maybe need to set to "file://e:/data/xxx.ctm"
        /// </summary>
        public CTMotionReader()
        {
            InitializeTheData();
        }


        /// <summary>
        /// CTractor readable motion data class,and you can set the path for CTM file of anyone
        /// </summary>
        public CTMotionReader(string sPath)
        {
            // No CheckFile call here, unlike StartProcess, so LoadMotion reads from wherever
            // LoadFile leaves the stream.
            InitializeTheData();
            LoadFile(sPath);
            m_bMotionFile = LoadMotion();
            CloseReader();
            int iLeng = FilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1;
            m_sMotionName = FilePath.Substring(iLeng, FilePath.Length - iLeng - 4);
            isDone = true;
        }


        /// <summary>
        /// 傳入所要的角色腳色
        /// </summary>
        /// <param name="kCharacter"></param>
        public void ImportCharacter(GameObject kCharacter)
        {
            m_kCharacter = kCharacter;
        }

        /// <summary>
        /// 開始執行處理動作CTM檔案
        /// </summary>
        override protected void StartProcess()
        {
            // Reset first so a reused reader starts from empty node, frame and blink collections.
            InitializeTheData();
            // A failed header check throws FormatException before LoadMotion runs.
            bool bCheck = CheckFile();
            if (bCheck)
            {
                m_bMotionFile = LoadMotion();
            }
            else
            {
                throw new FormatException("This file is not motion file.");
            }
            CloseReader();

            // Unlike the path constructor, this handles an extension of any length.
            m_sMotionName = Path.GetFileNameWithoutExtension(FilePath);
            isDone = true;
        }

        /// <summary>
        /// 讀取CTM資料，並記錄在CTM class裡面
        /// </summary>
        /// <returns></returns>
        bool LoadMotion()
        {
            // bFirst records that the root record was read; nNodeCutTime holds, per node index,
            // how many of that node's children are still to come.
            bool bFirst = false;
            int iNowNodeCutCount = 0;
            List<int> nNodeCutTime = new List<int>();
            // ByteTobit puts the most significant bit first, so byte 2 ends in 1,0 (Y up) and byte
            // 3 ends in 1,1 (Z up).
            int[] iCheckUpAxis = ByteTobit(ReadByte());
            int[] iUpAxisZ = new int[8] { 0, 0, 0, 0, 0, 0, 1, 1 };
            int[] iUpAxisY = new int[8] { 0, 0, 0, 0, 0, 0, 1, 0 };
            if (iCheckUpAxis.SequenceEqual(iUpAxisY))
            {
                m_bYup = true;
            }
            else if (iCheckUpAxis.SequenceEqual(iUpAxisZ))
            {
                m_bYup = false;
            }
            DateTime kTime = System.DateTime.Now;
            // A name's index in sAnimation is its channel code in the file; bAnimationData marks
            // which codes the current node lists.
            bool[] bAnimationData = new bool[12];
            string[] sAnimation = new string[12] { 
                "Quaternion", //0
                "Rx", //1
                "Ry", //2
                "Rz", //3
                "Tx", //4
                "Ty", //5
                "Tz", //6
                "Sx", //7
                "Sy", //8
                "Sz", //9
                "Stretch",  //10
                "Determinate"}; //11


            // Node records follow one another in depth-first order; the loop stops at stream end
            // or at the 'M' byte that starts the frame section, which PeekChar inspects without
            // consuming.
            while (!EndFlag)
            {
                if (PeekChar() == 'M')//判斷是否為檔案尾巴
                    break;

                int nUID = ReadInt32();
                // A node name is a one-byte length followed by that many characters.
                short nNodeNameL = System.Convert.ToInt16(ReadByte());
                String sNodeName = new string(ReadChars(nNodeNameL));
                // A node named "Actor" is stored as "CtActor", matching the prefix given to the
                // other nodes' paths.
                if (sNodeName == "Actor")
                {
                    sNodeName = "CtActor";
                }
                // Create the root node 
                if (!bFirst)
                {
                    bFirst = true;

                    CTNode node;
                    node = new CTNode();
                    node.SetNodeName(sNodeName);
                    node.SetRootPath(sNodeName);
                    m_Nodes.Add(node);

                    m_nParentNumber = 0;
                    m_nNowNumber = 0;
                }
                // Create the second node ,using CtActor/CtmRoot/... path
                else if (m_nNowNumber == 0)
                {
                    m_nNowNumber++;
                    m_Nodes[m_nParentNumber].AddChild(m_nNowNumber);
                    CTNode node;
                    node = new CTNode();
                    node.SetNodeName(sNodeName);
                    node.SetRootPath("CtActor/CtmRoot/" + sNodeName);
                    m_Nodes.Add(node);
                }
                // Create following node ,using CtActor/CtmRoot/...	path
                else
                {
                    m_nNowNumber++;
                    m_Nodes[m_nParentNumber].AddChild(m_nNowNumber);

                    CTNode node;
                    node = new CTNode();
                    node.SetNodeName(sNodeName);
                    node.SetNodePath(m_Nodes[m_nParentNumber].GetNodePath());
                    m_Nodes.Add(node);
                }
                // Offset, and transfer offset to default
                if (ReadBoolean())//O:      T
                {
                    m_Nodes[m_nNowNumber].bOffsetT = true;
                    float nOTx = ReadFloat() * m_fUnit;
                    float nOTy = ReadFloat() * m_fUnit;
                    float nOTz = ReadFloat() * m_fUnit;
                    m_Nodes[m_nNowNumber].SetOffset_T(nOTx, nOTy, nOTz);
                }
                if (ReadBoolean())//O:      R
                {
                    m_Nodes[m_nNowNumber].bOffsetR = true;
                    float nORx = ReadFloat();
                    float nORy = ReadFloat();
                    float nORz = ReadFloat();
                    m_Nodes[m_nNowNumber].SetOffset_R(nORx, nORy, nORz);
                }
                if (ReadBoolean())//O:      S
                {
                    m_Nodes[m_nNowNumber].bOffsetS = true;
                    float nOSx = ReadFloat();
                    float nOSy = ReadFloat();
                    float nOSz = ReadFloat();
                    m_Nodes[m_nNowNumber].SetOffset_S(nOSx, nOSy, nOSz);
                }
                if (ReadBoolean())//O:      Q
                {
                    m_Nodes[m_nNowNumber].bOffsetQ = true;
                    float nOQx = ReadFloat();
                    float nOQy = ReadFloat();
                    float nOQz = ReadFloat();
                    float nOQw = ReadFloat();
                    m_Nodes[m_nNowNumber].SetOffset_Q(nOQx, nOQy, nOQz, nOQw);
                }
                if (ReadBoolean())//O:      U
                {
                    m_Nodes[m_nNowNumber].bOffsetU = true;
                    float nOUx = ReadFloat();
                    float nOUy = ReadFloat();
                    float nOUz = ReadFloat();
                    float nOUw = ReadFloat();
                    m_Nodes[m_nNowNumber].SetOffset_U(nOUx, nOUy, nOUz, nOUw);
                }
                if (ReadBoolean())//O:      D
                {
                    m_Nodes[m_nNowNumber].bOffsetD = true;
                    float nOD = ReadFloat();
                    m_Nodes[m_nNowNumber].SetOffset_D(nOD);
                }

                //T:      Q,Rx,Ry,Rz,Tx,Ty,Tz,Sx,Sy,Sz					
                byte nAllAniTypeC = ReadByte();
                // bAnimationData is reused across nodes, so it is cleared before this node's
                // channel codes are read.
                for (int i = 0; i < sAnimation.Length; i++)
                {
                    bAnimationData[i] = false;
                }
                for (int i = 0; i < nAllAniTypeC; i++)
                {
                    int nAniType = System.Convert.ToInt16(ReadByte());
                    // A code past the twelve known channels aborts the whole load with false,
                    // leaving m_kMotionData unfilled.
                    if (nAniType >= sAnimation.Length)
                    {
                        return false;
                    }
                    bAnimationData[nAniType] = true;
                    m_Nodes[m_nNowNumber].sAnimationData.Add(sAnimation[nAniType]);
                    // Quaternion and Stretch take four values each and the others one; for
                    // example, Quaternion, Tx, Ty and Tz add 4+1+1+1 = 7.
                    if (nAniType == 0 || nAniType == 10)
                    {
                        m_nFrameData += 4;
                    }
                    else
                    {
                        m_nFrameData++;
                    }
                }
                m_Nodes[m_nNowNumber].bQuaternion = bAnimationData[0];
                m_Nodes[m_nNowNumber].bRotationX = bAnimationData[1];
                m_Nodes[m_nNowNumber].bRotationY = bAnimationData[2];
                m_Nodes[m_nNowNumber].bRotationZ = bAnimationData[3];
                m_Nodes[m_nNowNumber].bTranslationX = bAnimationData[4];
                m_Nodes[m_nNowNumber].bTranslationY = bAnimationData[5];
                m_Nodes[m_nNowNumber].bTranslationZ = bAnimationData[6];
                m_Nodes[m_nNowNumber].bScaleX = bAnimationData[7];
                m_Nodes[m_nNowNumber].bScaleY = bAnimationData[8];
                m_Nodes[m_nNowNumber].bScaleZ = bAnimationData[9];
                m_Nodes[m_nNowNumber].bStretch = bAnimationData[10];
                m_Nodes[m_nNowNumber].bDeterminate = bAnimationData[11];
                m_Nodes[m_nNowNumber].CountKeyBytes();

                //Flag
                int[] flags = ByteTobit(ReadByte());
                // Only the three low bits are used: flags[5] is value 4 (inherit rotation),
                // flags[6] is 2 (transform) and flags[7] is 1 (scale); for example, 0x05 sets
                // rotation and scale.
                if (flags[5] == 1) m_Nodes[m_nNowNumber].bInheritedRotation = true;
                if (flags[6] == 1) m_Nodes[m_nNowNumber].bInheritedTransform = true;
                if (flags[7] == 1) m_Nodes[m_nNowNumber].bInheritedScale = true;

                //T:Blink key
                if (m_nProductID == CTDef.RL_PRODUCT_CT7 && ReadBoolean())
                {
                    // Weights arrive as packs of consecutive floats written into a zeroed buffer
                    // of uiTotalFloats entries; indices that no pack covers stay 0.
                    uint uiTotalFloats = ReadUint32();
                    uint uiTotalPacks = ReadUint32();
                    float[] fUVWeights = new float[uiTotalFloats];

                    for (uint j = 0; j < uiTotalPacks; j++)
                    {
                        uint uiBeginIndex = ReadUint32();
                        uint uiSets = ReadUint32();
                        // The sum is taken in ulong so a large begin index cannot wrap past the
                        // bound; for example, total 10, begin 8 and sets 3 gives 11 > 10 and
                        // aborts.
                        if ((ulong)uiBeginIndex + uiSets > uiTotalFloats)
                        {
                            return false;
                        }

                        for (int k = 0; k < uiSets; k++)
                        {
                            fUVWeights[uiBeginIndex] = ReadFloat();
                            uiBeginIndex++;
                        }
                    }

                    // Keyed by node index, which is unique within one load because m_nNowNumber
                    // only grows.
                    m_kBlinkWeightMap.Add(m_nNowNumber, fUVWeights);
                }

                //T: N
                int nNodeC = System.Convert.ToInt16(ReadChar());
                nNodeCutTime.Add(nNodeC);
                // Each non-root record uses up one pending child of the parent; when that count
                // reaches zero, the pointer walks back by index to the latest node still expecting
                // children, which in depth-first order is the nearest open ancestor. Example: root
                // N=2, A N=1, C N=0, B N=0; after C, A drops to 0, the pointer returns to root,
                // and B becomes root's second child.
                if (m_nNowNumber != 0)
                {
                    if (nNodeCutTime[m_nParentNumber] != 0)
                    {
                        nNodeCutTime[m_nParentNumber] -=  1;
                        if (nNodeCutTime[m_nParentNumber] == 0 && m_nParentNumber!=0)
                        {
                            while (nNodeCutTime[m_nParentNumber] == 0 && m_nParentNumber > 0)
                            {
                                m_nParentNumber--;
                            }
                        }
                    }
                    else
                    {
                        while (nNodeCutTime[m_nParentNumber] == 0)
                        {
                            m_nParentNumber--;
                        }
                        nNodeCutTime[m_nParentNumber] -= 1;
                    }
                }

                // A node with children becomes the parent of the records that follow it.
                if (nNodeC != 0)
                {
                    m_nParentNumber = m_nNowNumber;
                }
            }
            //T: M
            ReadByte();
            //T:F
            m_nFrame = ReadInt32();
            m_fFrameTime = ReadFloat();
            m_fFrameTime = m_fFrameTime * 2;	//for 60 fPS

            //0: KD
            m_kFrameData = new Array[m_Nodes.Count];
            for (int j = 0; j < m_Nodes.Count; j++)
            {
                uint uCountN = ReadUint32();
                m_Nodes[j].uTotalKeys = uCountN;
                uint iTempByte = (m_Nodes[j].uTotalBytes / 4) + 1;
                ulong iTempLoop = (ulong)uCountN * iTempByte;
                List<int> iAniValue = new List<int>();
                for (ulong i = 0; i < iTempLoop; i++)
                {
                    
                    iAniValue.Add(ReadInt32());
                }
                m_kFrameData[j] = iAniValue.ToArray();
            }
            //T : P for Stretch
            //Read SpriteRTSKey info fro CT5
            if (m_uReadBackBVersion >= 1 &&
                m_uReadBackSVersion >= 1)
            {
                ReadActorGlobalKeys();
            }

            //Set MotionData varriable
            m_kMotionData.IsYup = m_bYup;
            m_kMotionData.Frames = m_nFrame;
            m_kMotionData.FrameTime = m_fFrameTime;
            m_kMotionData.FramesData = m_kFrameData;
            m_kMotionData.BlinkData = m_kBlinkWeightMap;
            m_kMotionData.MotionNodes = m_Nodes;
            m_kMotionData.ActorGlobalRTS = m_aActorGlobalRTS;

            DateTime nowTime = System.DateTime.Now;
            double time = (nowTime - kTime).TotalSeconds;
            m_fTotalChildTime += time;
            return true;
        }

        /// <summary>
        /// Reads the actor-wide sprite key block: tag, enable boolean, key count, three channel
        /// flags, then per key a frame number and fixed-point triples. It returns false on a wrong
        /// tag or when disabled, and true with zero keys, leaving m_aActorGlobalRTS untouched in
        /// all three cases. Bytes read before a false return stay consumed.
        /// </summary>
        bool ReadActorGlobalKeys()
        {
            int iActorGlobalRTSKeyNameLen = CT_RTS_KEY_NAME.Length;
            string sKeyName = new string(ReadChars(iActorGlobalRTSKeyNameLen));
            if (sKeyName != CT_RTS_KEY_NAME)
            {
                return false;
            }

            bool bSprite = ReadBoolean();
            if (!bSprite)
            {
                return false;
            }

            int iGlobalRTSTotal = ReadInt32();
            if (iGlobalRTSTotal == 0)
            {
                return true;
            }

            bool bRotation = ReadBoolean();
            bool bTranslation = ReadBoolean();
            bool bScaling = ReadBoolean();

            // A disabled channel keeps a one-element array, since the file stores that channel
            // only for key 0.
            Vector3[] vEulers = new Vector3[1];
            Vector3[] vPositions = new Vector3[1];
            Vector3[] vScales = new Vector3[1];
            float[] fTimes = new float[iGlobalRTSTotal];

            if (bRotation)
            {
                vEulers = new Vector3[iGlobalRTSTotal];
            }
            if (bTranslation)
            {
                vPositions = new Vector3[iGlobalRTSTotal];
            }
            if (bScaling)
            {
                vScales = new Vector3[iGlobalRTSTotal];
            }

            for (int i = 0; i < iGlobalRTSTotal; i++)
            {
                // Key time is the stored frame number times the already doubled m_fFrameTime; for
                // example, frame 30 at 0.02 gives 0.6.
                fTimes[i] = ((float)ReadInt32()) * m_fFrameTime;

                // The condition equals bRotation || i == 0; values are fixed point in units of
                // 1/10000, so 12345 becomes 1.2345.
                if (bRotation || (!bRotation && i == 0))
                {
                    float x = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f);
                    float y = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f);
                    float z = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f);
                    vEulers[i] = new Vector3(x, y, z);
                }
                if (bTranslation || (!bTranslation && i == 0))
                {
                    // Positions get an extra factor of 1/100, so 12345 becomes 0.012345.
                    float x = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f) * (1.0f / 100.0f);
                    float y = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f) * (1.0f / 100.0f);
                    float z = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f) * (1.0f / 100.0f);
                    vPositions[i] = new Vector3(x, y, z);
                }
                if (bScaling || (!bScaling && i == 0))
                {
                    float x = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f);
                    float y = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f);
                    float z = Convert.ToSingle(ReadInt32()) * (1.0f / 10000.0f);
                    vScales[i] = new Vector3(x, y, z);
                }
            }

            // Sized by the integer value of SPRITE_SRT.NONE.
            m_aActorGlobalRTS = new Array[(int)CTDefine.SPRITE_SRT.NONE];
            // CTUBAnimation.UpdateActorGlobalKeys reads slot KEY_T as rotation, KEY_S as position and KEY_R as scale.
            m_aActorGlobalRTS[(int)CTDefine.SPRITE_SRT.KEY_T] = vEulers;
            m_aActorGlobalRTS[(int)CTDefine.SPRITE_SRT.KEY_R] = vScales;
            m_aActorGlobalRTS[(int)CTDefine.SPRITE_SRT.KEY_S] = vPositions;
            m_aActorGlobalRTS[(int)CTDefine.SPRITE_SRT.KEY_TIME] = fTimes;
            return true;
        }

        /// <summary>
        /// Returns the object that LoadMotion fills only on a successful parse.
        /// </summary>
        public CTMotionData GetMotionData()
        {
            return m_kMotionData;
        }

        public string GetMotionName()
        {
            return m_sMotionName;
        }

        public List<CTNode> GetNodes()
        {
            return m_Nodes;
        }

        public Array[] GetFrameData()
        {
            return m_kFrameData;
        }

        public int GetFrame()
        {
            return m_nFrame ;
        }

        /// <summary>
        /// Returns the doubled value stored by LoadMotion, not the raw file value.
        /// </summary>
        public float GetFrameTime()
        {
            return m_fFrameTime ;
        }

        public Dictionary<int, float[]> GetBlinkWeight()
        {
            return m_kBlinkWeightMap;
        }

        /// <summary>
        /// Null on a reader whose loads never stored actor global keys.
        /// </summary>
        public Array[] GetSpriteRTSData()
        {
            return m_aActorGlobalRTS;
        }


        /// <summary>
        /// 把Byte資料轉成每1個Bit
        /// </summary>
        /// <param name="B"></param>
        /// <returns></returns>
        public int[] ByteTobit(byte B)
        {
            int[] bits = new int[8];
            for (int i = 7; i >= 0; i--)
            {
                bits[i] = B % 2;
                B = (byte)(B / 2);
            }
            return bits;
        }

        /// <summary>
        /// 把每1個Bit轉成Byte資料
        /// </summary>
        /// <param name="B"></param>
        /// <returns></returns>
        public byte bitToByte(int[] b)
        {
            byte N = 0;
            for (int i = 0; i <= 7; i++)
            {
                N *= 2;
                N += (byte)b[i];
            }
            return N;
        }
    }
}
