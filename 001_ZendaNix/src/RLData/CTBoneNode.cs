/*
 * Holds the data for one bone in a skeleton hierarchy: its name, ID, local position, rotation and
 * scale, the indices of its children and parent, and optional deform, blink and look-at values.
 * The node only stores and returns data and applies no transforms itself. Setting any deform value
 * turns on the deform flag, and setting the blink target name or blink offset turns on the blink
 * flag. Clear puts the node back to its constructor state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RLData
{
    internal class CTBoneNode
    {
		private string m_sBoneName;
		private uint m_uUniqeID;
		private string m_sPath;

		// Child and Parent
		private List<int> m_lChildNumber;
		private int m_iParentNumber;
		private CTBoneNode m_kParentBone;

        private Vector3 m_vLocalPosition;
        private Vector3 m_vLocalScale;
        private Quaternion m_qLocalRotation;

        /// <summary>
        /// Name-to-index lookup supplied from outside; it stays null until BoneMap is assigned.
        /// </summary>
        private Dictionary<string, int> m_mBoneIDMap;

		/** Deform data*/ 
		private bool m_bisDeform;
		
		private Quaternion m_kDeformR;
		private Vector3 m_kDeformT;
		private Vector3 m_kDeformS;


		/** Blink*/ 
		private bool m_bisBlinkCtrl;
		private bool m_bBlinkContraint;
		private string m_sDstName;
		private Quaternion m_kRotateOffset;

		/** LookAt*/ 
		private Quaternion m_kBasisR;



        public CTBoneNode()
        {
            this.InitializeTheData();
        }

        #region Funcdtions

        /// <summary>
        /// The local and deform rotations start as the all-zero quaternion, not identity, and the
        /// local and deform scales start at zero. The blink offset and look-at basis start at
        /// identity (0,0,0,1). The unique ID and path are not touched here, so Clear keeps them.
        /// </summary>
        private void InitializeTheData()
        {
            m_sBoneName = "Bone";
            m_iParentNumber = 0;
            m_lChildNumber = new List<int>();

            m_vLocalPosition = new Vector3();
            m_vLocalScale = new Vector3();
            m_qLocalRotation = new Quaternion();

            m_mBoneIDMap = null;
			m_kParentBone = null;
			/** Deform data*/ 
			m_bisDeform = false;
			
			m_kDeformR = new Quaternion();
			m_kDeformT = new Vector3();
			m_kDeformS = new Vector3();
			/** Blink*/ 
			m_bisBlinkCtrl = false;
			m_bBlinkContraint = false;
			m_sDstName = null;
			m_kRotateOffset = new Quaternion(0,0,0,1);

			/** LookAt*/ 
			m_kBasisR =new Quaternion(0,0,0,1);
        }

        #endregion

        #region Properties
        public Vector3 LocalPosition
        {
            get { return m_vLocalPosition; }
            set { m_vLocalPosition = value; }
        }

        public Quaternion LocalRotation
        {
            get { return m_qLocalRotation; }
            set { m_qLocalRotation = value; }
        }

        public Vector3 LocalScale
        {
            get { return m_vLocalScale; }
            set { m_vLocalScale = value; }
        }

        public string BoneName
        {
            get { return m_sBoneName; }
            set { m_sBoneName = value; }
        }

		public uint BoneUniqeID 
		{
			get {return m_uUniqeID; }
			set {m_uUniqeID = value; }
		}

        public int ParentNumber
        {
            get { return m_iParentNumber; }
            set { m_iParentNumber = value; }
        }

        public Dictionary<string, int> BoneMap
        {
            get { return m_mBoneIDMap; }
            set { m_mBoneIDMap = value; }
        }
        public CTBoneNode ParentBone
        {
            get { return m_kParentBone; }
            set { m_kParentBone = value; }

        }
        /// <summary>
        /// Setting this to false clears the flag but keeps the stored deform rotation, translation
        /// and scale.
        /// </summary>
        public bool ActiveDeform
        {
           get{ return m_bisDeform;}
            set{ m_bisDeform= value;}
        }
        /// <summary>
        /// Each deform setter also sets m_bisDeform to true, so assigning any one deform value
        /// turns deform on.
        /// </summary>
        public Quaternion DeformLocalR
        {
            get { return m_kDeformR; }
            set { m_kDeformR = value;m_bisDeform= true;}

        }
        public Vector3 DeformLocalT
        {
            get { return m_kDeformT; }
            set { m_kDeformT = value; m_bisDeform = true; }

        }
		public Vector3 DeformLocalS
		{
			get { return m_kDeformS; }
			set { m_kDeformS = value; m_bisDeform = true; }
			
		}
		
		public Quaternion BasisR
		{
			get { return m_kBasisR; }
			set { m_kBasisR = value; }
			
		}
		
		public bool ActiveBlinkCtrl 
		{
			get { return m_bisBlinkCtrl; }
			set { m_bisBlinkCtrl = value; }
		}

		public bool BlinkContraint 
		{
			get { return m_bBlinkContraint; }
			set { m_bBlinkContraint = value; }
		}

		/// <summary>
		/// Assigning the target name or the offset turns blink control on. Only ActiveBlinkCtrl can
		/// turn it off again.
		/// </summary>
		public string BlinkDstName 
			{
				get {return m_sDstName;}
				set {m_sDstName = value;m_bisBlinkCtrl = true;}
			}

		public Quaternion BlinkOffset  
			{
				get { return m_kRotateOffset; }
				set { m_kRotateOffset = value; m_bisBlinkCtrl = true; }
				
			}

        #endregion

        public void AddChild(int iNumber)
        {
            m_lChildNumber.Add(iNumber);
        }

        public int GetChildQuantity()
        {
            return m_lChildNumber.Count;
        }

        /// <summary>
        /// Returns the node's own list, so callers that add to or remove from it change this node's
        /// children directly.
        /// </summary>
        public List<int> GetChilds()
        {
            return m_lChildNumber;
        }

        public int GetParentNumber()
        {
            return m_iParentNumber;
        }

        /// <summary>
        /// Reuses the constructor's initialisation, which replaces the child list with a new empty
        /// one and drops the parent reference and bone map.
        /// </summary>
        public void Clear()
        {
            this.InitializeTheData();
        }
    }

}
