/*
 * Builds a Unity transform hierarchy for a skeleton from a list of CTBoneNode records, then hands
 * those transforms to meshes as skinning bones. The constructor stores the bone list and the
 * character root. InitialBoneData then creates or reuses one Transform per record, adds
 * RLKeyframeControl components for the pose and deform channels and RLBlinkControl where a record
 * asks for it, and fills a unique-id-to-index map. SetUseBones is called afterwards for each mesh.
 * It resolves bone names through the first record's BoneMap, or a single reference bone through
 * the unique-id map.
 */
using UnityEngine;
using RLData;
using System.Collections.Generic;	// For Dictionary

namespace ZendaNix
{
    internal class RLBoneSkinControl
    {
        // Information of Mesh
        [SerializeField]
        private string[] m_sBonesName = null;
        [HideInInspector]
        [SerializeField]
        private int m_iMeshBoneQuantity = 0;
        // Information of Bones
        private Dictionary<string, int> m_mBoneMap = null;
        private List<CTBoneNode> m_akRLBones = null;
        [SerializeField]
        private Transform[] m_akTotalBones = null;
        [SerializeField]
        private Transform m_kCharacterBone = null;
        [SerializeField]
        private Matrix4x4[] m_m4BindPose = null;

        // Lookup maps to speed up bone search
        private Dictionary<uint, int> m_mUniqueMap = null;
        /// <summary>
        /// Filled only while the skeleton is built, so blink targets can be resolved by name, and
        /// set to null when InitialBoneData ends.
        /// </summary>
        private Dictionary<string, int> m_mNameMap = null;

        /// <summary>
        /// Only resets the lookup maps; no bone list, root or skeleton is set up by this
        /// constructor.
        /// </summary>
        public RLBoneSkinControl()
        {
            InitializeData();
        }

        /// <summary>
        /// Constructor with initialization
        /// </summary>
        /// <param name="lkBone">All Bones information</param>
        /// <param name="kCharacter">root of model</param>
        public RLBoneSkinControl(List<CTBoneNode> lkBone, GameObject kCharacter, byte nProductID)
        {
            InitializeData();
            m_akRLBones = lkBone;
            m_kCharacterBone = kCharacter.transform;
            // lkBone must hold at least one record, because the first record's BoneMap serves as
            // the name lookup for the whole skeleton.
            m_mBoneMap = lkBone[0].BoneMap;
            InitialBoneData(nProductID);
        }

        /// <summary>
        /// Initialize values
        /// </summary>
        private void InitializeData()
        {
            m_iMeshBoneQuantity = 0;
            m_sBonesName = null;
            m_m4BindPose = null;
            m_mUniqueMap = new Dictionary<uint, int>();
            m_mNameMap = new Dictionary<string, int>();
        }

        /// <summary>
        /// Initial bone data
        /// </summary>
        /// <param name="nProductID"></param>
        private void InitialBoneData(byte nProductID)
        {
            // nStart is the index of the first record that gets a newly created GameObject.
            m_akTotalBones = new Transform[m_akRLBones.Count];
            int nStart = 0;
            // For the CT7 product the first two records describe the existing root and its first
            // child, so their local transforms are copied onto those objects instead of creating
            // new ones. For example, records [root, hip, spine] reuse the character and its child
            // for indices 0 and 1 and create only spine; other products start creating at record
            // 0.
            if (nProductID == CTDef.RL_PRODUCT_CT7)
            {
                nStart = 2;
                m_kCharacterBone.localPosition = m_akRLBones[0].LocalPosition;
                m_kCharacterBone.localRotation = m_akRLBones[0].LocalRotation;
                m_kCharacterBone.localScale = m_akRLBones[0].LocalScale;
                
                m_kCharacterBone.GetChild(0).localPosition = m_akRLBones[1].LocalPosition;
                m_kCharacterBone.GetChild(0).localRotation = m_akRLBones[1].LocalRotation;
                m_kCharacterBone.GetChild(0).localScale = m_akRLBones[1].LocalScale;
                
                m_akTotalBones[0] = m_kCharacterBone;
                m_akTotalBones[1] = m_kCharacterBone.GetChild(0);
                // Add keyframe control
                for (int i = 0; i < nStart; i++)
                {
                    RLKeyframeControl kActiveBoneRL = m_akTotalBones[i].gameObject.AddComponent<RLKeyframeControl>();
                    kActiveBoneRL.Channel = "BonePose";
                    kActiveBoneRL.LocalR = m_akRLBones[i].LocalRotation;
                    kActiveBoneRL.LocalT = m_akRLBones[i].LocalPosition;
                    kActiveBoneRL.LocalS = m_akRLBones[i].LocalScale;
                    kActiveBoneRL.enabled = false;
                    // Dictionary.Add throws ArgumentException on a repeated key, so unique ids and
                    // names must each be distinct across the skeleton.
                    m_mUniqueMap.Add(m_akRLBones[i].BoneUniqeID, i);
                    m_mNameMap.Add(m_akRLBones[i].BoneName, i);
                }
            }
            // Add game object to each bone
            for (int i = nStart; i < m_akRLBones.Count; i++)
            {
                string sBoneName = m_akRLBones[i].BoneName;
                // Add game object to each bone
                m_akTotalBones[i] = new GameObject(sBoneName).transform;
                // Set parent
                if (i == nStart)
                    m_akTotalBones[i].parent = m_kCharacterBone.GetChild(0);
                else
                    m_akTotalBones[i].parent = m_akTotalBones[m_akRLBones[i].ParentNumber];
                // Set local to initial
                m_akTotalBones[i].localRotation = m_akRLBones[i].LocalRotation;
                m_akTotalBones[i].localPosition = m_akRLBones[i].LocalPosition;
                m_akTotalBones[i].localScale = m_akRLBones[i].LocalScale;
                m_mUniqueMap.Add(m_akRLBones[i].BoneUniqeID, i);
                m_mNameMap.Add(m_akRLBones[i].BoneName, i);
                // Add Deform Keyframe control
                if (m_akRLBones[i].ActiveDeform)
                {
                    // Add Deform Keyframe control
                    RLKeyframeControl kDeformBone = m_akTotalBones[i].gameObject.AddComponent<RLKeyframeControl>();
                    kDeformBone.Channel = "Deform";
                    kDeformBone.LocalR = m_akRLBones[i].DeformLocalR;
                    kDeformBone.LocalT = m_akRLBones[i].DeformLocalT;
                    kDeformBone.LocalS = m_akRLBones[i].DeformLocalS;
                }
                // Add Bone keyframe control
                RLKeyframeControl kActiveBone = m_akTotalBones[i].gameObject.AddComponent<RLKeyframeControl>();
                kActiveBone.Channel = "BonePose";
                kActiveBone.LocalR = m_akRLBones[i].LocalRotation;
                kActiveBone.LocalT = m_akRLBones[i].LocalPosition;
                kActiveBone.LocalS = m_akRLBones[i].LocalScale;
                kActiveBone.enabled = false;
            }
            // Add BlinkControl
            for (int i = nStart; i < m_akRLBones.Count; i++)
            {
                if (m_akRLBones[i].ActiveBlinkCtrl)
                {
                    RLBlinkControl blinker = m_akTotalBones[i].gameObject.AddComponent<RLBlinkControl>();
                    if (m_akRLBones[i].BlinkDstName != null)
                    {
                        // The indexer throws KeyNotFoundException when the target name is not a
                        // bone of the skeleton, so the else branch only covers a null Transform.
                        int nIndex = m_mNameMap[m_akRLBones[i].BlinkDstName];
                        Transform dst = m_akTotalBones[nIndex];
                        // Unity's bool conversion of an Object is false when the Transform is null
                        // or destroyed.
                        if (dst)
                            blinker.SetDstBone(ref dst);
                        else
                        {
                            Debug.Log("Sorry, you’ve experienced a data transfer error. Please try again. If this issue continues, contact Customer Support here: https://support.example/contact");
                        }
                    }

                    // Identity offsets are skipped, so SetRotateOffset only receives non-identity
                    // rotations.
                    if (m_akRLBones[i].BlinkOffset != Quaternion.identity)
                        blinker.SetRotateOffset(m_akRLBones[i].BlinkOffset);

                    blinker.BasisR = m_akRLBones[i].BasisR;
                    blinker.Contraint = m_akRLBones[i].BlinkContraint;
                    blinker.enabled = false;
                }
            }
            m_mNameMap = null;
        }

        /// <summary>
        /// Show the bone skeleton
        /// </summary>
        public void ShowBones()
        {
            // Adds a thin capsule under each bone so the skeleton can be seen.
            GameObject[] kJoints = new GameObject[m_akRLBones.Count];
            for (int i = 0; i < m_akTotalBones.Length; i++)
            {
                if (m_akTotalBones[i] != null)
                {
                    kJoints[i] = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                    kJoints[i].transform.parent = m_akTotalBones[i];
                    kJoints[i].name = m_akRLBones[i].BoneName + "_Bone";
                    Vector3 kParentV = kJoints[i].transform.parent.localPosition;
                    Vector3 kLenV = kJoints[i].transform.localPosition;
                    // The capsule keeps its world position when reparented, so its local position
                    // here is the world origin seen from the bone. Its distance to the bone's
                    // local position sets the Y scale (times 0.02), while X and Z stay at 0.005.
                    float fScale = Vector3.Distance(kParentV, kLenV);
                    kJoints[i].transform.localRotation = new Quaternion(0f, 0f, 0f, 1f);
                    kJoints[i].transform.localPosition = new Vector3(0f, 0f, 0f);
                    kJoints[i].transform.localScale = new Vector3(0.005f, fScale * 0.02f, 0.005f);
                }
            }
        }

        public Transform[] GetTotalBones()
        {
            return m_akTotalBones;
        }

        /// <summary>
        /// Assign bones information to the Mesh
        /// </summary>
        /// <param name="kMesh">Mesh</param>
        public void SetUseBones(CTMeshData kMesh)
        {
            // Assign the data
            m_sBonesName = kMesh.BonesName;
            // Each mesh bone name must exist in m_mBoneMap or the indexer throws
            // KeyNotFoundException; UseBones[i] lines up with the mesh's i-th bone name.
            m_iMeshBoneQuantity = m_sBonesName.Length;
            kMesh.UseBones = new Transform[m_iMeshBoneQuantity];
            for (int i = 0; i < m_iMeshBoneQuantity; i++)
            {
                int nIndex = m_mBoneMap[m_sBonesName[i]];
                kMesh.UseBones[i] = m_akTotalBones[nIndex];
            }
        }


        public void SetUseBones(CTMeshData kMesh, List<CTBoneNode> lkBoneData)
        {
            // A mesh bound this way has exactly one entry in UseBones.
            kMesh.UseBones = new Transform[1];
            // this could happen when user only export a few frames keyframes skeletons
            if (m_akTotalBones.Length == 1)
            {
                kMesh.UseBones[0] = m_akTotalBones[0];
                return;
            }
            // Look up by unique id to speed up
            int nIndex = m_mUniqueMap[kMesh.RefBoneNumber];
            kMesh.UseBones[0] = m_akTotalBones[nIndex];
        }

    }
}
