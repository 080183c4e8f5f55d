/*
 * Holds one whole motion clip as plain settable state: a list of bone nodes, per-frame data
 * arrays, per-actor global transforms, blink weight sequences keyed by an int, plus frame count,
 * frame time and an up-axis flag. The constructor leaves FramesData and ActorGlobalRTS null, so
 * callers must assign them before reading them. Every property returns the stored reference
 * itself, so a list or dictionary fetched through it is the same object this instance keeps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



namespace RLData
{ 
	// 存储整条motion数据
	// - 每个骨骼的数据,存储在List<CTNode>里面
	// - 每个骨骼每帧的数据,以Array[]存储
	// - 每个actor的全局TRS，存储到Array[]
	public class CTMotionData
	{
		private string          m_sVersion;							// current head version:V1.1
		private List<CTNode>    m_akNodes;							// 骨骼. List表示根据uint.nodenumber，(因为id是顺序的)
		private Array[]         m_aFramesData;						// 每帧每个骨骼的数据
		private Array[]			m_aActorGlobalRTS;					// Actor的局部坐标旋转，以全局坐标的形式存储
		private Dictionary<int, float[]> m_kBlinkWeightMap;			// 存储眨眼并调整到对应纹理的权重序列 nTexNumber, float[] blinkData

		private int             m_nFrames;							// amount of motion frames
		private float           m_fFrameTime;							// amount of time per frame
		private bool            m_bYup;	// Y 座标是不是朝上，如果要自己编码，要注意换坐标系

		/// <summary>
		/// The node list and blink map start empty but non-null, so callers can add to them at
		/// once. Frames and FrameTime both start at 0, so any duration computed as their product is
		/// 0 until both are set.
		/// </summary>
		public CTMotionData()
		{
			// 描述motion信息，初始化信息
			m_sVersion = "1.1";
			m_akNodes = new List<CTNode>();  
			m_aFramesData = null;
			m_aActorGlobalRTS = null;
            m_kBlinkWeightMap = new Dictionary<int, float[]>();
			m_nFrames = 0;
			m_fFrameTime = 0.0f;
			m_bYup = false;
		}

		public string Version
		{
			get{ return  m_sVersion;}
			set{ m_sVersion = value; }
		}

		public List<CTNode>  MotionNodes
		{
			get{ return m_akNodes; }
			set{ m_akNodes = value; }
		}

		public Array[] FramesData
		{
			get{ return m_aFramesData; }
			set{ m_aFramesData = value; }
		}

		public Array[] ActorGlobalRTS
		{
			get{ return m_aActorGlobalRTS; }
			set{ m_aActorGlobalRTS = value;}
		}

        public Dictionary<int, float[]> BlinkData
        {
            // float[]是一段blink的权重值
            get { return m_kBlinkWeightMap; }
            set { m_kBlinkWeightMap = value; }
        }

		public int Frames
		{
			get{ return m_nFrames; }
			set{ m_nFrames = value; }
		}

		public float FrameTime
		{
			get{ return m_fFrameTime; }
			set{  m_fFrameTime = value; }
		}


		public bool IsYup
		{
			get{ return m_bYup;}
			set{ m_bYup = value;}
		}



	}
}
