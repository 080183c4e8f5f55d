/*
 * Holds blend-shape (morph) animation data for one referenced mesh. This covers the target and
 * vertex counts, per-target offset vectors and index arrays, frame count and animation time, and
 * per-frame weights nested by frame and then by index. Setting MorphTargetQuantity or Frames also
 * reallocates OffsetIndexData or WeightIndex to that length and discards their old contents. Set
 * those counts before filling the arrays.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RLData {
	// 这是对应unity里面的blend shape motion data
	//  包括以下：
	// - Version
	// - Mesh Name（引用name到actor）
	// - MorphTargetQuantity BlendShape个数
	// - VertexQuantity 顶点个数
	// - OffsetData BlendShape的3d位置数组
	// - AnimationTime 时间
	// - Frames 帧数
	// - WeightConstraint 权重数
	// - WeightMap (每一帧): 骨骼编号对应的权重
	[Serializable]
	public class RLMorphData {
		protected uint                                      m_uiSVersion;                                    // Version
		[SerializeField]
		protected string                                    m_sMorphPath;								// Morph File Path
		protected  bool                                     m_bMorphFile;								// DataFile Generated ? Default : false; 
		[SerializeField]
		private string                                      m_sMeshName;								// Reference Mesh Name
		private uint                                        m_uiMorphTargetQuantity;					// BlendShape Count
		private ushort                                      m_usVertexOffset;							// 顶点偏移
		private uint                                        m_uiVertexQuantity;							// 顶点数目
		public Array[]                                         m_aOffsetIndexData;						// BlendShape Index List()长度=BlendShape数目
		public List<UnityEngine.Vector3[]>                        m_aOffsetData;							// BlendShape Data
		public uint                                         m_uAniTime;									// 时间(s)
		public uint                                         m_uiFrames;									// FrameCount
		public Array[]                                         m_aWeightIndex;								// Weight List
		public Dictionary<uint, float>                      m_mWeightData;								//权重序列
		public Dictionary<uint, Dictionary<uint, float>>    m_mWeightMap;								// int: frame, int: bonenumber, float: weight
		public uint                                         m_fWeightQuantity;							// Weight Constraint Count

		/// <summary>
		/// The header length 9 equals the number of characters in "MorphFile", so the name and the
		/// length must change together.
		/// </summary>
		protected string                                    sMorphHeaderName = "MorphFile";				// Morph File Header Name
		protected int                                       m_iHeaderLength = 9;						// Morph File Header Length 
		protected uint                                      m_uiBVersion = 0x1;							// Morph File Version

		public RLMorphData()
		{
			InitializeData();
		}
		/// <summary>
		/// Every collection gets an empty, non-null value, so callers can add without null checks.
		/// m_sMeshName is null until RefMeshName is set, and m_sMorphPath and m_uiSVersion keep
		/// their defaults of null and 0.
		/// </summary>
		private void InitializeData()
		{
			m_bMorphFile = false;
			m_uiMorphTargetQuantity = 0;
			m_usVertexOffset = 0;
			m_uiVertexQuantity = 0;
			m_aOffsetIndexData = new Array[0];
			m_aOffsetData = new List<UnityEngine.Vector3[]>();
			m_uAniTime = 0;
			m_uiFrames = 0;
			m_fWeightQuantity = 0;
			m_aWeightIndex = new Array[0];  	//Weight List()
			m_mWeightData = new Dictionary<uint, float>();
			m_mWeightMap = new Dictionary<uint, Dictionary<uint, float>>();	//int: frame, int: bonenumber, float: weight
			m_sMeshName = null;
		}

		public string RefMeshName
		{
			get{ return m_sMeshName; }
			set{ m_sMeshName = value; }
		}
		public uint MorphTargetQuantity
		{
			get
			{
				return m_uiMorphTargetQuantity;
			}
			set
			{
				m_uiMorphTargetQuantity = value;
				// Reallocates even when the value is unchanged: setting 3 yields an Array[3] of
				// null slots, one per blend shape, and any earlier entries are lost.
				m_aOffsetIndexData = new Array[m_uiMorphTargetQuantity];

			}
		}
		public uint VertexQuanity
		{
			get
			{
				return m_uiVertexQuantity;
			}
			set
			{
				m_uiVertexQuantity = value;
			}
		}
		public Array[] OffsetIndexData
		{
			get
			{
				return m_aOffsetIndexData;
			}
			set
			{
				m_aOffsetIndexData = value;
			}
		}
		public List<UnityEngine.Vector3[]> OffsetData
		{
			get
			{
				return m_aOffsetData;
			}
			set
			{
				m_aOffsetData = value;
			}
		}
		public uint AnimationTime
		{
			get
			{
				return m_uAniTime;
			}
			set
			{
				m_uAniTime = value;
			}
		}
		public uint Frames
		{
			get
			{
				return m_uiFrames;
			}
			set
			{
				m_uiFrames = value;
				// Setting Frames = 120 makes WeightIndex 120 null slots, one per frame, and drops
				// what it held before.
				m_aWeightIndex = new Array[m_uiFrames];
			}
		}
		public uint WeightConstraint
		{
			get { return m_fWeightQuantity; }
			set { m_fWeightQuantity = value; }
		}
		public Array[] WeightIndex
		{
			get
			{
				return m_aWeightIndex;
			}
			set
			{
				m_aWeightIndex = value;
			}
		}
		public Dictionary<uint, Dictionary<uint, float>> WeightMap
		{
			get
			{
				return m_mWeightMap;
			}
			set
			{
				m_mWeightMap = value;
			}
		}
	}
}
