/*
 * Describes one bone of the motion format. It holds a name and a slash-joined path, and optional
 * offsets with an enable flag each: translation, Euler rotation, quaternion, scale, a second
 * four-value set U and a scalar D. It also holds flags for the per-frame channels it stores,
 * inheritance flags and child indices. The Serializable attribute and SerializeField markers let
 * Unity serialize every field. CountKeyBytes turns the channel flags into a per-frame byte size.
 * The path methods build sPath from a parent path and later strip a root prefix, so SetNodeName
 * must run before SetNodePath.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RLData
{
	// 描述各个骨骼的信息
    // 一个Role含有三个基本数据：
    // - 数据节点MotionNode(骨骼名字，transform定义偏移数据)
    // - 帧数据FramesData：每个"数据节点MotionNode"在一帧的属性值
    // - Actor坐标数据ActorGlobalRTS：记录了各个根节点的旋转矩阵
	[Serializable]
	public class CTNode
	{
		/// <summary>
		/// The name and path are private but still marked SerializeField, so Unity stores them;
		/// code reaches them only through the Get/Set methods below.
		/// </summary>
		[SerializeField]
		private string          sNodeName;                  // BoneName
		[SerializeField]
		private string          sPath;                      // 节点的路径，用于解决同名问题 eg：NoseRoot/Nose1/Nose

		[SerializeField]
		public bool             bOffsetT;
		[SerializeField]
		public bool             bOffsetR;
		[SerializeField]
		public bool             bOffsetQ;
		[SerializeField]
		public bool             bOffsetS;
		[SerializeField]
		public bool             bOffsetU;
		[SerializeField]
		public bool             bOffsetD;
		[SerializeField]
		public float            Offset_TX;
		[SerializeField]
		public float            Offset_TY;
		[SerializeField]
		public float            Offset_TZ;
		[SerializeField]
		public float            Offset_RX;
		[SerializeField]
		public float            Offset_RY;
		[SerializeField]
		public float            Offset_RZ;
		[SerializeField]
		public float            Offset_QX;
		[SerializeField]
		public float            Offset_QY;
		[SerializeField]
		public float            Offset_QZ;
		[SerializeField]
		public float            Offset_QW;
		[SerializeField]
		public float            Offset_SX;
		[SerializeField]
		public float            Offset_SY;
		[SerializeField]
		public float            Offset_SZ;
		[SerializeField]
		public float            Offset_UX;
		[SerializeField]
		public float            Offset_UY;
		[SerializeField]
		public float            Offset_UZ;
		[SerializeField]
		public float            Offset_UW;
		[SerializeField]
		public float            Offset_D;

		[SerializeField]
		public List<String>     sAnimationData;             // 父动画层
		
		// 以下记录了每一个channel是否开启
		[SerializeField]
		public bool             bQuaternion;                // 是否有打开quaternion  
		[SerializeField]
		public bool             bRotationX;                
		[SerializeField]
		public bool             bRotationY;
		[SerializeField]
		public bool             bRotationZ;
		[SerializeField]
		public bool             bTranslationX;
		[SerializeField]
		public bool             bTranslationY;
		[SerializeField]
		public bool             bTranslationZ;
		[SerializeField]
		public bool             bScaleX;
		[SerializeField]
		public bool             bScaleY;
		[SerializeField]
		public bool             bScaleZ;
		[SerializeField]
		public bool             bStretch;
		[SerializeField]
		public bool             bDeterminate;
		/// <summary>
		/// No method here sets uTotalKeys, so it keeps the default 0 until it is assigned from
		/// outside.
		/// </summary>
		[SerializeField]
		public uint             uTotalKeys;

		/// <summary>
		/// Caches the last result of CountKeyBytes; it is only refreshed when CountKeyBytes runs
		/// again after the channel flags change.
		/// </summary>
		[SerializeField]
		public uint             uTotalBytes;               // 存储数据块总字节

		[SerializeField]
		public bool             bInheritedRotation;         // 是否继承父动画的旋转属性
		[SerializeField]
		public bool             bInheritedTransform;
		[SerializeField]
		public bool             bInheritedScale;

		[SerializeField]
		public List<int>        iChildNumber;             // 子节点编号

		/// <summary>
		/// Offsets default to identity-like values: zero translation and rotation, W = 1 for both Q
		/// and U, scale 1 and D = 1. Every enable flag starts false. sPath is not set here and
		/// stays null until SetRootPath or SetNodePath runs.
		/// </summary>
		public CTNode()
		{
			// 设置节点的信息
			sNodeName = "default";
            // - offset
			bOffsetT = false;
			bOffsetR = false;
			bOffsetQ = false;
			bOffsetS = false;
			bOffsetU = false;
			bOffsetD = false;
			Offset_TX = 0.0f;
			Offset_TY = 0.0f;
			Offset_TZ = 0.0f;
			Offset_RX = 0.0f;
			Offset_RY = 0.0f;
			Offset_RZ = 0.0f;
			Offset_QX = 0.0f;
			Offset_QY = 0.0f;
			Offset_QZ = 0.0f;
			Offset_QW = 1.0f;
			Offset_SX = 1.0f;
			Offset_SY = 1.0f;
			Offset_SZ = 1.0f;
			Offset_UX = 0.0f;
			Offset_UY = 0.0f;
			Offset_UZ = 0.0f;
			Offset_UW = 1.0f;
			Offset_D = 1.0f;
			sAnimationData = new List<String>();

			// 动画属性开关
			bQuaternion = false;
			bRotationX = false;
			bRotationY = false;
			bRotationZ = false;
			bTranslationX = false;
			bTranslationY = false;
			bTranslationZ = false;
			bScaleX = false;
			bScaleY = false;
			bScaleZ = false;
			bStretch = false;
			bDeterminate = false;

			// 继承属性开关
			bInheritedRotation = false;
			bInheritedTransform = false;
			bInheritedScale = false;

			uTotalBytes = 0;
			iChildNumber = new List<int>();
		}


        // 根据开启的channel计算每帧Key数据的字节数
		public uint CountKeyBytes()
		{
			// Resetting first keeps repeated calls from adding up. Quaternion and stretch add 16
			// bytes each, every single rotation, translation or scale axis adds 4, and determinate
			// adds 1. Example: quaternion plus three translation axes gives 16 + 12 = 28, and
			// adding bDeterminate gives 29.
			uTotalBytes = 0;

			if( bQuaternion ){ uTotalBytes = uTotalBytes + 16; }
			if( bRotationX ){ uTotalBytes = uTotalBytes + 4; }
			if( bRotationY ){ uTotalBytes = uTotalBytes + 4; }
			if( bRotationZ ){ uTotalBytes = uTotalBytes + 4; }
			if( bTranslationX ){ uTotalBytes = uTotalBytes + 4; }
			if( bTranslationY ){ uTotalBytes = uTotalBytes + 4; }
			if( bTranslationZ ){ uTotalBytes = uTotalBytes + 4; }
			if( bScaleX ){ uTotalBytes = uTotalBytes + 4; }
			if( bScaleY ){ uTotalBytes = uTotalBytes + 4; }
			if( bScaleZ ){ uTotalBytes = uTotalBytes + 4; }
			if( bStretch ){ uTotalBytes = uTotalBytes + 16;}
			if( bDeterminate ){uTotalBytes = uTotalBytes + 1;}


			return uTotalBytes;
		}


		public void SetNodeName(string sName){
			sNodeName = sName;
		}

		public string GetNodeName(){
			return sNodeName;
		}

		/// <summary>
		/// Stores the name as the whole path with no separator; SetNodePath on children then
		/// appends "/name" to it.
		/// </summary>
		public void SetRootPath(string sName){
			sPath = sName;
		}

        // 设置骨骼起始的树分支
		public void SetNodePath(string ParentPath){
			// Uses the current sNodeName, so the name must be set first: parent "NoseRoot/Nose1"
			// with name "Nose" gives "NoseRoot/Nose1/Nose".
			sPath = ParentPath + "/" + sNodeName;
		}

	    public void ResetNodePath( int iRootLength )
		{
			// Removes iRootLength characters plus one more for the '/' after the root, so with
			// root "Root" (length 4) the path "Root/Spine/Neck" becomes "Spine/Neck".
			// String.Remove throws ArgumentOutOfRangeException when the path is shorter than
			// iRootLength + 1.
			sPath = sPath.Remove( 0, iRootLength + 1 );  
		}

		public string GetNodePath()
		{
			return sPath;
		}

		// 以下设置节点的偏移信息

		public void SetOffset_T(float fX, float fY, float fZ){
			Offset_TX = fX;
			Offset_TY = fY;
			Offset_TZ = fZ;
		}

		public void SetOffset_R(float fX, float fY, float fZ){
			Offset_RX = fX;
			Offset_RY = fY;
			Offset_RZ = fZ;
		}

		public void SetOffset_Q(float fX, float fY, float fZ, float fW){
			Offset_QX = fX;
			Offset_QY = fY;
			Offset_QZ = fZ;
			Offset_QW = fW;
		}

		public void SetOffset_S(float fX, float fY, float fZ){
			Offset_SX = fX;
			Offset_SY = fY;
			Offset_SZ = fZ;
		}

		public void SetOffset_U(float fX, float fY, float fZ, float fW){
			Offset_UX = fX;
			Offset_UY = fY;
			Offset_UZ = fZ;
			Offset_UW = fW;
		}

		public void SetOffset_D(float fD){
			Offset_D = fD;
		}

		public void AddChild(int iNumber)
		{
			// Indices are not checked for duplicates, so the same child can be listed twice.
			iChildNumber.Add(iNumber);
		}

		public List<int> GetChilds()
		{
			// Returns the stored list itself, so editing it changes this node's children.
			return iChildNumber;
		}
	}

}
