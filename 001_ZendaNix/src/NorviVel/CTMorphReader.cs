/*
 * Parses a binary morph file with the header "MorphFile" into an RLMorphData record. LoadData
 * reads the referenced mesh name and the target and vertex counts, then for each target a
 * run-length index of (offset, count) pairs and the packed offsets, which SetOffsetData spreads
 * into a full per-vertex array. If the stored animation time is nonzero, per-frame weight maps
 * follow. Both entry points close the reader and set the done flag even when the header check
 * fails, so GetMorphData then returns a record with nothing parsed.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System;

namespace NorviVel
{
    class CTMorphReader : RLBaseWebReader
    {
        public CTMorphReader()
        {
            InitializeTheData();
        }

        public CTMorphReader(string sPath)
        {
            InitializeTheData();

            m_sFilePath = sPath;
        }

        private void InitializeTheData()
        {
            m_sHeaderName = "MorphFile";
            m_nHeaderLength = 9;
            m_uBVersion = 0x01;
            m_uSVersion = 0x00;

            m_kMorphData = new RLData.RLMorphData();

            m_uMorphTargetQuantity = 0;
            m_uVertexQuantity = 0;
            m_uFrames = 0;

            bc = true;

            isDone = false;
        }

        /// <summary>
        /// Checks and parses right after LoadFile, in the same call.
        /// </summary>
        public void LoadMorphData(string sPath)
        {
            InitializeTheData();

            LoadFile(sPath);

            if (CheckFile())
            {
                LoadData();
            }

            CloseReader();

            isDone = true;
        }

        protected override void StartProcess()
        {
            // Reinitialises first, discarding any earlier result before parsing.
            InitializeTheData();

            if (CheckFile())
            {
                LoadData();
            }

            CloseReader();

            isDone = true;
        }

        private void LoadData()
        {
            // The length is stored as UInt32; Convert.ToInt32 throws OverflowException for values
            // above int.MaxValue.
            int namelength = Convert.ToInt32(ReadUint32());

            m_kMorphData.RefMeshName = new string(ReadChars(namelength));

            m_uMorphTargetQuantity = ReadUint32();

            m_uVertexQuantity = ReadUint32();

            m_kMorphData.MorphTargetQuantity = m_uMorphTargetQuantity;

            m_kMorphData.VertexQuanity = m_uVertexQuantity;

            // The index has to be read before the offsets, because SetOffsetData looks up each
            // target's index entry.
            ReadOffsetIndex();

            ReadOffsetData();

            uint animation_time = ReadUint32();

            m_kMorphData.AnimationTime = animation_time;

            // A zero animation time means no frame data follows, and Frames and the weight maps
            // stay unset.
            if (animation_time != 0)
            {
                m_uFrames = ReadUint32();

                m_kMorphData.Frames = m_uFrames;

                ReadWeightData();
            }
        }

        private void ReadOffsetIndex()
        {
            uint size;
            int[,] data;

            for (int i = 0; i < m_uMorphTargetQuantity; i++)
            {
                size = ReadUint32();

                // Row 0 holds start offsets and row 1 run lengths; pairs (10, 3) and (50, 2)
                // describe vertices 10 to 12 and 50 to 51.
                data = new int[2, size];

                for (int j = 0; j < (int)size; j++)
                {
                    int nOffset = ReadInt32();
                    int nCount = ReadInt32();

                    data[0,j] = nOffset;
                    data[1,j] = nCount;
                }

                m_kMorphData.OffsetIndexData[i] = data;
            }
        }

        private void ReadOffsetData()
        {
            for (int i = 0; i < m_uMorphTargetQuantity; i++)
            {
                uint target_size = ReadUint32();

                Vector3[] offset_data = new Vector3[target_size];

                for (int j = 0; j < (int)target_size; j++)
                {
                    offset_data[j] = ReadVector3f(m_bLeftSys, m_bChangeUnit);
                }

                m_kMorphData.OffsetData.Add(SetOffsetData(offset_data, i));
            }
        }

        private void ReadWeightData()
        {
            uint frames = m_kMorphData.Frames;

            Dictionary<uint, float> weightmap;

            for (uint i = 0; i < frames; i++)      
            {
                uint map_index_size = ReadUint32();

                uint[] data = new uint[map_index_size];

                weightmap = new Dictionary<uint, float>();

                for (int j=0; j<(int)map_index_size; j++)
                {
                    uint index = ReadUint32();

                    float weight = ReadFloat();

                    data[j] = index;

                    // Dictionary.Add throws if the same index appears twice within one frame.
                    weightmap.Add(index, weight);
                }

                m_kMorphData.WeightIndex[i] = data;
                m_kMorphData.WeightMap.Add(i, weightmap);
            }
        }

        /// <summary>
        /// Walks the runs in order, copying packed offsets one after another into their vertex
        /// slots. With runs (10, 3) and (50, 2), packed entries 0 to 2 land at vertices 10 to 12
        /// and entries 3 and 4 at 50 and 51, while every other vertex keeps a zero offset.
        /// </summary>
        private Vector3[] SetOffsetData(Vector3[] vOffsetData, int iMtIndex)
        {
            Vector3[] vTemp = new Vector3[m_uVertexQuantity];
            
            int[,] iIndex= ((int[,])m_kMorphData.OffsetIndexData[iMtIndex]);
            
            int nOffsetIndex = 0;
            for (int j=0, jEnd=iIndex.GetLength(1); j<jEnd; j++)
            {
                int nOffset = iIndex[0, j];

                for (int nCount = 0, nCountEnd = iIndex[1,j]; nCount<nCountEnd; nCount++)
                {
                    vTemp[nOffset] = vOffsetData[nOffsetIndex];
                    nOffset++;
                    nOffsetIndex++;
                }
            }
                
            return vTemp;
        }

        /// <summary>
        /// Returns null until the done flag is set, which both load paths do after closing the
        /// reader.
        /// </summary>
        public RLData.RLMorphData GetMorphData()
        {
            if (isDone) { return m_kMorphData; }
            else { return null; }
        }

        RLData.RLMorphData m_kMorphData = new RLData.RLMorphData();

        uint m_uMorphTargetQuantity;
        uint m_uVertexQuantity;
        uint m_uFrames;

    }
}
