/*
 * Reads a bone file into a flat list of bone nodes in which each bone's parent is read before it,
 * so a parent index can be resolved against bones already in the list. StartProcess resets the
 * state, checks the header, reads every bone record in order and closes the reader; GetBoneData
 * then hands out that list.
 */
using System.Collections.Generic;
using System;

using RLData;

namespace NorviVel
{
    /// <summary>
    /// Reads the "BoneFile" sub-file of an actor into a flat bone list (parent before child).
    /// Node 0 carries the name-to-index map of every bone.
    /// </summary>
    internal class CTBoneReader : RLBaseWebReader
    {
        private List<CTBoneNode> m_kBones;

        public CTBoneReader()
        {
            InitializeTheData();
        }

        private void InitializeTheData()
        {
            m_sHeaderName = "BoneFile";
            m_nHeaderLength = 8;
            m_uBVersion = 0x01;
            m_uSVersion = 0x00;

            m_kBones = new List<CTBoneNode>();
        }

        /// <summary>
        /// Throws on a wrong header, so LoadFile returns false.
        /// </summary>
        protected override void StartProcess()
        {
            // Resetting here gives each load a new empty list, so a second read does not append to
            // the bones of the first.
            InitializeTheData();

            if (!CheckFile())
            {
                throw new FormatException("This file is not bone file.");
            }

            ReadData();

            CloseReader();
        }

        private void ReadData()
        {
            uint uBoneCount = ReadUint32();

            Dictionary<string, int> kBoneMap = new Dictionary<string, int>();

            for (int i = 0; i < (int)uBoneCount; i++)
            {
                CTBoneNode kBone = new CTBoneNode();

                kBone.BoneUniqeID = ReadUint32();

                kBone.BoneName = new string(ReadChars(ReadInt32()));

                // A negative parent index marks a root; otherwise it points to an earlier entry,
                // e.g. bone 3 with parent 1 sets ParentBone to entry 1 and adds 3 to its children.
                int nParent = ReadInt32();
                kBone.ParentNumber = nParent;
                if (nParent >= 0)
                {
                    kBone.ParentBone = m_kBones[nParent];
                    m_kBones[nParent].AddChild(i);
                }

                kBone.LocalRotation = ReadQuaternion(m_bLeftSys);
                kBone.LocalPosition = ReadVector3f(m_bLeftSys, m_bChangeUnit);
                kBone.LocalScale = ReadScale();

                // The deform rotation, translation and scale are present only when this flag is
                // true; otherwise those fields keep their defaults.
                if (ReadBoolean())
                {
                    kBone.DeformLocalR = ReadQuaternion(m_bLeftSys);
                    kBone.DeformLocalT = ReadVector3f(m_bLeftSys, m_bChangeUnit);
                    kBone.DeformLocalS = ReadScale();
                }

                if (ReadBoolean())
                {
                    kBone.ActiveBlinkCtrl = true;
                    kBone.BlinkContraint = ReadBoolean();
                    // A zero length leaves BlinkDstName unset; the offset after it is read without
                    // the left-handed conversion.
                    int nDstLength = ReadInt32();
                    if (nDstLength > 0)
                    {
                        kBone.BlinkDstName = new string(ReadChars(nDstLength));
                    }
                    kBone.BlinkOffset = ReadQuaternion();
                }

                kBone.BasisR = ReadQuaternion(m_bLeftSys);

                // With duplicate names the later index overwrites the earlier one.
                kBoneMap[kBone.BoneName] = i;
                m_kBones.Add(kBone);
            }

            // Only node 0 gets the map; a file with no bones leaves no map at all.
            if (m_kBones.Count > 0)
            {
                m_kBones[0].BoneMap = kBoneMap;
            }
        }

        /// <summary>
        /// The bones read by the last LoadFile.
        /// </summary>
        public List<CTBoneNode> GetBoneData()
        {
            return m_kBones;
        }
    }
}
