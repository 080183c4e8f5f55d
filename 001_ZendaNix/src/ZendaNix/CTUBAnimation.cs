/*
 * Converts recorded motion data into a legacy Unity AnimationClip and registers it on the
 * Animation component of the same GameObject. AddAnimationClip hands the data to LoadData, which
 * copies it into serialized fields. SetData then sizes the per-channel curve arrays,
 * CollectControl finds the bone transforms and their control components, and SetMotion decodes
 * each node's integer frame stream into keys while posing the bones. GoToFirstFrame and
 * AddStartEndKeys then fill in the channels that carry no animation, and AddClip bakes every
 * non-empty curve into the clip. UpdateActorClip and UpdateActorLocalKeys can rebuild curves
 * later. The Keyframe fields are scratch values shared by every method that adds keys.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RLData;

namespace ZendaNix
{
	[RequireComponent(typeof(Animation))]
	public class CTUBAnimation : MonoBehaviour
	{
		//////////////////////////////////////////////////////////////////////////
		// In the animation channel
		[SerializeField]
		[HideInInspector]
		public string m_Channel = null;

		[SerializeField]
		public string m_sNowAnimation;
		[SerializeField]
		[HideInInspector]
		private bool	m_bMotionFile;
		[HideInInspector]
		[SerializeField]
		private List<CTNode>			m_Nodes;
		[SerializeField]
		[HideInInspector]
		private System.Array[]			m_kFrameData;
		[HideInInspector]
		[SerializeField]
		private CArrIntArr              m_kFrameDatas;
		[HideInInspector]
		[SerializeField]
		private int						m_iNodeSize;
		[HideInInspector]
		[SerializeField]
		private bool					m_bYup;
		[SerializeField]
		[HideInInspector]
		protected bool					m_bLeftSys;
		[SerializeField]
		[HideInInspector]
		private int						m_iFrame;
		[SerializeField]
		[HideInInspector]
		private float					m_fFrameTime;
		[HideInInspector]
		[SerializeField]
		protected GameObject            m_kCharacter;

		[SerializeField]
		[HideInInspector]
		private AnimationCurve[]		m_QuaternionX;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_QuaternionY;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_QuaternionZ;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_QuaternionW;

		[SerializeField]
		[HideInInspector]
		private AnimationCurve[]		m_RotationX;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_RotationY;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_RotationZ;

		[SerializeField]
		[HideInInspector]
		private AnimationCurve[]		m_TranslationX;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_TranslationY;
		[SerializeField]
		[HideInInspector]
		private AnimationCurve[]		m_TranslationZ;

		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_ScaleX;
		[SerializeField]
		[HideInInspector]
		private AnimationCurve[]		m_ScaleY;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_ScaleZ;

		//////////////////////////////////////////////////////////////////////////
		[SerializeField]
		[HideInInspector]
		private Keyframe				m_kTx;
		[SerializeField]
		[HideInInspector]
		private Keyframe				m_kTy;
		[HideInInspector]
		[SerializeField]
		private Keyframe				m_kTz;

		[SerializeField]
		[HideInInspector]
		private Keyframe				m_kQx;
		[HideInInspector]
		[SerializeField]
		private Keyframe				m_kQy;
		[HideInInspector]
		[SerializeField]
		private Keyframe				m_kQz;
		[HideInInspector]
		[SerializeField]
		private Keyframe				m_kQw;

		[SerializeField]
		[HideInInspector]
		private Keyframe				m_kSx;
		[HideInInspector]
		[SerializeField]
		private Keyframe				m_kSy;
		[SerializeField]
		[HideInInspector]
		private Keyframe				m_kSz;

		[HideInInspector]
		[SerializeField]
		private Vector2					m_kTangentTemp1;
		[HideInInspector]
		[SerializeField]
		private Vector2					m_kTangentTemp2;    
		[SerializeField]
		[HideInInspector]
		private int						KEY_TANGENT_OUT = 1;
		[SerializeField]
		[HideInInspector]
		private int						KEY_TANGENT_IN;

		//////////////////////////////////////////////////////////////////////////
		[HideInInspector]
		[SerializeField]
		private Transform[]				m_aBones;
		[HideInInspector]
		[SerializeField]
		private RLKeyframeControl[]		m_akDeform;
		[SerializeField]
		[HideInInspector]
		private RLKeyframeControl[]		m_akBonePose;

		[SerializeField]
		[HideInInspector]
		private List<int>	            m_aBlinkIndex = new List<int>();
		[HideInInspector]
		[SerializeField]
		private RLBlinkControl[]        m_akBlinkCtrls = null;
		/// <summary>
		/// Unity does not serialize Dictionary, so this is null after reload. CollectControl
		/// rebuilds it from m_SerialkBlinkWeightMap.
		/// </summary>
		private Dictionary<int, float[]> m_kBlinkWeightMap = null;
		[HideInInspector]
		[SerializeField]
		public CDIntFloatArr            m_SerialkBlinkWeightMap;
		[HideInInspector]
		[SerializeField]
		private Array[]					m_aActorGlobalRTS;
		[HideInInspector]
		[SerializeField]
		private AnimationCurve[]		m_aActorLocalRTS;

		[SerializeField]
		[HideInInspector]
		private Array[]					m_aLastUpdateValue;

		//////////////////////////////////////////////////////////////////////////
		[HideInInspector]
		[SerializeField]
		private AudioClip               m_kAudio;

		//////////////////////////////////////////////////////////////////////////
		public CTUBAnimation(){}
		/// <summary>
		/// AddAnimationClip(string, CTMotionData) replaces m_kCharacter with this.gameObject, so
		/// the value stored here lasts only until then.
		/// </summary>
		public CTUBAnimation( GameObject goSrc )
		{
			m_kCharacter = goSrc;
		}

		//////////////////////////////////////////////////////////////////////////

		public bool AddAnimationClip()
		{
			RLData.CTMotionData		kData = null;
			// A null motion data makes LoadData keep the fields already serialized, so this
			// rebuilds the clip from stored data.
			return AddAnimationClip( m_sNowAnimation, kData );
		}

		public bool AddAnimationClip( string sAnimationName, string sPath )
		{
			if( sPath != null )
			{
				// Parses the motion file at sPath and turns it into CTMotionData.
				NorviVel.CTMotionReader kReader = new NorviVel.CTMotionReader( sPath );
				RLData.CTMotionData		kData = kReader.GetMotionData();

				return AddAnimationClip( sAnimationName, kData );
			}
			// A null path returns false before any state changes.
			return false;
		}

		public bool AddAnimationClip( string sAnimationName, RLData.CTMotionData kMotionData )
		{
			DateTime loadBoneBeginTime = System.DateTime.Now;
			DateTime loadBoneEndTime = System.DateTime.Now;

			m_sNowAnimation = sAnimationName;

			m_kCharacter = this.gameObject;
			
			// Null data is accepted only when an earlier load left m_Nodes in place. Otherwise the
			// method logs an error and returns false without adding a clip.
			if( kMotionData == null )
			{
				if( m_Nodes == null )
				{
					Debug.Log( "Sorry, you’ve experienced a data transfer error. Please try again. If this issue continues, contact Contoso Customer Support here: https://support.contoso.example/CustomerSupport/UserEx/QForm.aspx" );
					return false;
				}
			}

			// The curves are rebuilt here; the clip is added below whatever this returns.
			bool isSet = LoadData( kMotionData );
			loadBoneEndTime = System.DateTime.Now;
			TimeSpan loadBoneTime = loadBoneEndTime - loadBoneBeginTime;
			double loadBoneSeconds = loadBoneTime.TotalSeconds;
			string sLoadBone = loadBoneSeconds.ToString() + " s";

			loadBoneBeginTime = System.DateTime.Now;
			// Registers the new curves as a legacy clip that plays once.
			AddClip(sAnimationName, WrapMode.Once);
			loadBoneEndTime = System.DateTime.Now;
			string sAddClip = ( ( loadBoneEndTime - loadBoneBeginTime ).TotalSeconds.ToString() ) + " s";

			return true;
		}
		//////////////////////////////////////////////////////////////////////////
		public void UpdateActorClip(Transform kSpriteRoot, WrapMode kMode)
		{
			// Rebases the curves of node 0 and of the own-transform slot onto the current local
			// state of kSpriteRoot's first child and of kSpriteRoot. With no child there is
			// nothing to rebase, so the existing clip stays as it is.
			if(kSpriteRoot.childCount == 0)
			{
				return;
			}
			Transform node = kSpriteRoot.GetChild(0);
			// The clip is removed first so that AddClip at the end can register the rebuilt curves
			// under the same name.
			GetComponent<Animation>().RemoveClip(m_sNowAnimation);
			float[] parentPos = { 0, 0, 0 };
			float[] nodePos = { 0, 0, 0 };
			// On the first call both offsets start at zero. Later calls reuse the stored arrays,
			// so writes through curPos update m_aLastUpdateValue directly.
			if(m_aLastUpdateValue == null)
			{
				m_aLastUpdateValue = new Array[2];
			}
			else
			{
				parentPos = m_aLastUpdateValue[0] as float[];
				nodePos = m_aLastUpdateValue[1] as float[];
			}
			// The loop visits only two slots: 0 on the first pass and m_iNodeSize on the second,
			// because the step equals the end value (step 1 when there are no nodes, so slot 0 once).
			for(int iNode = 0; iNode <= m_iNodeSize; iNode += Math.Max(m_iNodeSize, 1))
			{
				// Slot 0 uses the first child and parentPos, and the last slot uses kSpriteRoot
				// and nodePos. With m_iNodeSize 0 the single pass hits the last-slot branch, so
				// only the own-transform slot is rebased.
				float[] curPos = parentPos;
				if(iNode == m_iNodeSize)
				{
					node = kSpriteRoot;
					curPos = nodePos;
				}
				AnimationCurve kPosXCurve = new AnimationCurve();
				AnimationCurve kPosYCurve = new AnimationCurve();
				AnimationCurve kPosZCurve = new AnimationCurve();

				AnimationCurve kScaleXCurve = new AnimationCurve();
				AnimationCurve kScaleYCurve = new AnimationCurve();
				AnimationCurve kScaleZCurve = new AnimationCurve();

				AnimationCurve kRotationXCurve = new AnimationCurve();
				AnimationCurve kRotationYCurve = new AnimationCurve();
				AnimationCurve kRotationZCurve = new AnimationCurve();
				AnimationCurve kRotationWCurve = new AnimationCurve();

				Quaternion kQ = Quaternion.identity;
				// End time for the two constant keys added when a channel has no keys.
				float fTime = m_fFrameTime * m_iFrame;

				// Each key shifts by the difference between the node's current position and the
				// offset applied last time, so repeated calls do not stack. Example: a key of 2, a
				// stored offset of 0.5 and a current x of 1.5 give 2 - 0.5 + 1.5 = 3.
				for( int i = 0 ; i < m_TranslationX[iNode].keys.Length ; i++ )
				{
					Keyframe key = m_TranslationX[iNode].keys[ i ];
					key.value -= curPos[0];
					key.value += node.localPosition.x;
					int inPositionKeyIndex = kPosXCurve.AddKey( key ); 
				}
				// Remembers the offset just applied so the next call can remove it first.
				curPos[0] = node.localPosition.x;

				for( int i = 0 ; i < m_TranslationY[iNode].keys.Length ; i++ )
				{
					Keyframe key = m_TranslationY[iNode].keys[ i ];
					key.value -= curPos[1];
					key.value += node.localPosition.y;
					int inPositionKeyIndex = kPosYCurve.AddKey( key );  
				}
				curPos[1] = node.localPosition.y;

				for( int i = 0 ; i < m_TranslationZ[iNode].keys.Length ; i++ )
				{
					Keyframe key = m_TranslationZ[iNode].keys[ i ];
					key.value -= curPos[2];
					key.value += node.localPosition.z;
					int inPositionKeyIndex = kPosZCurve.AddKey( key );  
				}
				curPos[2] = node.localPosition.z;

				// With no stored keys, the channel becomes a constant from 0 to the clip end at
				// the node's current scale.
				if( m_ScaleX[iNode].keys.Length == 0)
				{
					int inScaleKeyIndex = kScaleXCurve.AddKey( new Keyframe( 0.0f, node.localScale.x ) ); 
					int iKeyIndex = kScaleXCurve.AddKey( new Keyframe( fTime, node.localScale.x ) ); 
				}
				else
				{
					// Existing keys keep their time and tangents but take the node's current
					// scale, so the channel becomes flat at that value.
					for( int i = 0 ; i < m_ScaleX[iNode].keys.Length ; i++ )
					{
						Keyframe key1 = m_ScaleX[iNode].keys[ i ];
						key1.value = node.localScale.x;
						int inScaleKeyIndex = kScaleXCurve.AddKey( key1 ); 
					}
				}

				if( m_ScaleY[iNode].keys.Length == 0)
				{
					kScaleYCurve.AddKey( new Keyframe( 0.0f, node.localScale.y ) );
					int iKeyIndex = kScaleYCurve.AddKey( new Keyframe( fTime, node.localScale.y ) );
				}
				else
				{
					for( int i = 0 ; i < m_ScaleY[iNode].keys.Length ; i++ )
					{
						Keyframe key1 = m_ScaleY[iNode].keys[ i ];

						key1.value = node.localScale.y;
						int inScaleKeyIndex = kScaleYCurve.AddKey( key1 );
					}
				}

				if( m_ScaleZ[iNode].keys.Length == 0)
				{
					kScaleZCurve.AddKey( new Keyframe( 0.0f, node.localScale.z ) );
					int iKeyIndex = kScaleZCurve.AddKey( new Keyframe( fTime, node.localScale.z ) );
				}
				else
				{
					for( int i = 0 ; i < m_ScaleZ[iNode].keys.Length ; i++ )
					{
						Keyframe key1 = m_ScaleZ[iNode].keys[ i ];
						key1.value = node.localScale.z;
						int inScaleKeyIndex = kScaleZCurve.AddKey( key1 );  
					}
				}

				// Same rule as scale: either two constant keys, or the existing key times with the
				// current rotation.
				if( m_QuaternionX[iNode].keys.Length == 0)
				{
					kRotationXCurve.AddKey( 0.0f, node.localRotation.x ); 
					int inQuaternionKeyIndex = kRotationYCurve.AddKey(0.0f, node.localRotation.y );
					kRotationZCurve.AddKey(0.0f, node.localRotation.z );
					kRotationWCurve.AddKey(0.0f, node.localRotation.w ); 

					kRotationXCurve.AddKey( fTime, node.localRotation.x ); 
					kRotationYCurve.AddKey( fTime, node.localRotation.y ); 
					kRotationZCurve.AddKey( fTime, node.localRotation.z ); 
					kRotationWCurve.AddKey( fTime, node.localRotation.w ); 
				}
				else
				{
					for( int i = 0 ; i < m_QuaternionX[iNode].keys.Length ; i++ )
					{
						Keyframe key1 = m_QuaternionX[iNode].keys[ i ];
						Keyframe key2 = m_QuaternionY[iNode].keys[ i ];
						Keyframe key3 = m_QuaternionZ[iNode].keys[ i ];
						Keyframe key4 = m_QuaternionW[iNode].keys[ i ];

						kQ.Set( key1.value , key2.value , key3.value , key4.value );

						// Every key takes the node's current localRotation; only the stored key
						// times and tangents survive.
						kQ = node.localRotation;
						key1.value = kQ.x;
						key2.value = kQ.y;
						key3.value = kQ.z;
						key4.value = kQ.w;

						int inQuaternionXKeyIndex = kRotationXCurve.AddKey( key1 ); 
						kRotationYCurve.AddKey( key2 );
						int inQuaternionZKeyIndex = kRotationZCurve.AddKey( key3 );
						kRotationWCurve.AddKey( key4 );
					}
				}

				// The new curves replace the stored ones, so the next call shifts from these
				// values.
				m_TranslationX[iNode] = kPosXCurve;
				m_TranslationY[iNode] = kPosYCurve;
				m_TranslationZ[iNode] = kPosZCurve;

				m_ScaleX[iNode] = kScaleXCurve;
				m_ScaleY[iNode] = kScaleYCurve;
				m_ScaleZ[iNode] = kScaleZCurve;

				m_QuaternionX[iNode] = kRotationXCurve;
				m_QuaternionY[iNode] = kRotationYCurve;
				m_QuaternionZ[iNode] = kRotationZCurve;
				m_QuaternionW[iNode] = kRotationWCurve;

				m_aLastUpdateValue[0] = parentPos;
				m_aLastUpdateValue[1] = nodePos;
			}
			// Bakes all slots again, node curves included, with the caller's wrap mode.
			AddClip(m_sNowAnimation, kMode);
		}

		//////////////////////////////////////////////////////////////////////////
		public void	Play( string sAnimationName )
		{
			// m_kCharacter is set only by the GameObject constructor or by AddAnimationClip, so
			// before either runs the call does nothing. CrossFade uses Unity's default fade
			// length.
			if( m_kCharacter )
			{
				m_sNowAnimation = sAnimationName;
				m_kCharacter.GetComponent<Animation>().CrossFade( sAnimationName );
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// 设置初始化数据
		private void InitializeAnimationData()
		{
			// Every call throws away all existing keys. The arrays hold m_iNodeSize + 1 slots; for
			// example, 20 nodes give 21 curves per channel, and slot 20 drives the object itself.
			m_QuaternionX = new AnimationCurve[ m_iNodeSize + 1 ];
			m_QuaternionY = new AnimationCurve[ m_iNodeSize + 1 ];
			m_QuaternionZ = new AnimationCurve[ m_iNodeSize + 1 ];
			m_QuaternionW = new AnimationCurve[ m_iNodeSize + 1 ];
			m_RotationX = new AnimationCurve[m_iNodeSize + 1];
			m_RotationY = new AnimationCurve[m_iNodeSize + 1];
			m_RotationZ = new AnimationCurve[m_iNodeSize + 1];
			m_TranslationX = new AnimationCurve[ m_iNodeSize + 1 ];
			m_TranslationY = new AnimationCurve[m_iNodeSize + 1];
			m_TranslationZ = new AnimationCurve[m_iNodeSize + 1];

			m_ScaleX = new AnimationCurve[m_iNodeSize + 1];
			m_ScaleY = new AnimationCurve[m_iNodeSize + 1];
			m_ScaleZ = new AnimationCurve[m_iNodeSize + 1];

			int iLen = m_iNodeSize + 1;
			for ( int i = 0 ; i < iLen ; i++ )
			{
				m_QuaternionX[i] = new AnimationCurve();
				m_QuaternionY[i] = new AnimationCurve();
				m_QuaternionZ[i] = new AnimationCurve();
				m_QuaternionW[i] = new AnimationCurve();

				m_RotationX[i] = new AnimationCurve();
				m_RotationY[i] = new AnimationCurve();
				m_RotationZ[i] = new AnimationCurve();

				m_TranslationX[i] = new AnimationCurve();
				m_TranslationY[i] = new AnimationCurve();
				m_TranslationZ[i] = new AnimationCurve();

				m_ScaleX[i] = new AnimationCurve();
				m_ScaleY[i] = new AnimationCurve();
				m_ScaleZ[i] = new AnimationCurve();
			}

			//////////////////////////////////////////////////////////////////////////
			m_kTx = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );
			m_kTy = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );
			m_kTz = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );

			m_kQx = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );
			m_kQy = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );
			m_kQz = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );
			m_kQw = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );

			m_kSx = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );
			m_kSy = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );
			m_kSz = new Keyframe( 0.0f , 0.0f , 0.0f , 0.0f );

			m_kTangentTemp1 = new Vector2( 0.0f , 0.0f );
			m_kTangentTemp2 = new Vector2( 0.0f , 0.0f );
			// These ten entries stay null until SetMotion copies node 0's curves into them.
			m_aActorLocalRTS = new AnimationCurve[10];
		}

		//////////////////////////////////////////////////////////////////////////
		// Load Data
		private bool LoadData( RLData.CTMotionData kData )
		{
			// With null data every stored field is kept, so SetData rebuilds from what Unity
			// serialized.
			if( kData != null )
			{
				m_Nodes							= kData.MotionNodes;
				m_kFrameData					= kData.FramesData;
				// Serializable wrappers are made next to the raw data so they can be restored
				// after a reload.
				m_kFrameDatas	                = new CArrIntArr(m_kFrameData);
				m_iFrame						= kData.Frames;
				m_fFrameTime					= kData.FrameTime;
				m_bYup							= kData.IsYup;
				m_kBlinkWeightMap               = kData.BlinkData;
				m_SerialkBlinkWeightMap         = new CDIntFloatArr(m_kBlinkWeightMap);
				m_aActorGlobalRTS				= kData.ActorGlobalRTS;
			}
			return SetData();
		}

		//////////////////////////////////////////////////////////////////////////
		private bool SetData()
		{
			// m_Nodes must be non-null here, or the Count access throws.
			m_iNodeSize = m_Nodes.Count;

			InitializeAnimationData();
			CollectControl();

			// With zero frames the curves stay empty and AddClip registers a clip with no curves.
			// SetMotion must run before GoToFirstFrame, which reads the keys at time 0.
			// AddStartEndKeys runs last because it keys static channels from the pose
			// GoToFirstFrame leaves on the bones.
			if( m_iFrame > 0 )
			{
				SetMotion();
				GoToFirstFrame( false );
				bool isSet = AddStartEndKeys();
			}
			return true;
		}

		private void CollectControl()
		{
			// After a reload the dictionary is null and is rebuilt from its serialized form.
			if ( null == m_kBlinkWeightMap )
			{
				m_kBlinkWeightMap = CConvertToDictionary.CDIntFloatArr2Dictionary(m_SerialkBlinkWeightMap);
			}
			// All per-node arrays are rebuilt, and the blink index list is cleared so indices do
			// not pile up across loads.
			m_aBones		= new Transform[m_iNodeSize];
			m_akDeform		= new RLKeyframeControl[m_iNodeSize];
			m_akBonePose	= new RLKeyframeControl[m_iNodeSize];
			m_akBlinkCtrls  = new RLBlinkControl[m_iNodeSize];
			m_aBlinkIndex.Clear();

			for( int i = 0; i < m_iNodeSize; i++ )
			{
				string sNodePath			= m_Nodes[i].GetNodePath();
				// The node path is resolved relative to the character root.
				Transform node				= m_kCharacter.transform.FindChild( sNodePath );

				if( i == 0 )
				{
					if( node == null )
					{
						node = m_kCharacter.transform;
					}
				}

				if( node != null )
				{
					RLKeyframeControl[] akCtrls = node.GetComponents<RLKeyframeControl>();
					RLBlinkControl kBlinkCtrl = node.GetComponent<RLBlinkControl>();
					// A single control always becomes the pose. With several controls, those whose
					// Channel is "Deform" fill the deform slot and the rest fill the pose slot,
					// and the last match wins. With none, both entries stay null.
					if( akCtrls.Length == 1 )
					{
						m_akBonePose[i] = akCtrls[0];
						m_akDeform[i] = null;
					}
					else 
					{
						for( int j = 0; j < akCtrls.Length; j++ )
						{
							if( akCtrls[j].Channel == "Deform" )
							{
								m_akDeform[i] = akCtrls[j];
							}
							else
							{
								m_akBonePose[i] = akCtrls[j];
							}
						}
					}
					if( kBlinkCtrl != null )
					{
						m_aBlinkIndex.Add( i );
						// Every blink node needs an entry in the weight map under its node index;
						// Dictionary's indexer throws KeyNotFoundException otherwise.
						kBlinkCtrl.Weights = m_kBlinkWeightMap[i];
						m_akBlinkCtrls[i] = kBlinkCtrl;
					}
					m_aBones[i] = node;
				}
				else
				{
					// An unresolved node leaves m_aBones[i] null. The node's name, path and a
					// fixed error message are logged.
					Debug.Log( m_Nodes[i].GetNodeName() );
					Debug.Log(m_Nodes[i].GetNodePath() );
					Debug.Log( "Sorry, you’ve experienced a data transfer error. Please try again. If this issue continues, contact Contoso Customer Support here: https://support.contoso.example/CustomerSupport/UserEx/QForm.aspx");
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////
		public void SetPose()
		{
			// Puts every resolved bone that has a pose control into that control's stored local
			// position, rotation and scale.
			for( int i = 0; i < m_iNodeSize; i++ )
			{
				Transform node = m_aBones[i];
				if( i == 0 )
				{
					// Node 0 is swapped for the character root when the node's name matches the
					// character's name.
					if( m_Nodes[0].GetNodeName() == m_kCharacter.name )
					{
						node = m_kCharacter.transform;
					}
				}

				if( node != null )
				{
					if( m_akBonePose[i] != null )
					{
						node.localPosition = m_akBonePose[i].LocalT;
						node.localRotation = m_akBonePose[i].LocalR;
						node.localScale = m_akBonePose[i].LocalS;
					}
				}
				else
				{
					Debug.Log(m_Nodes[i].GetNodeName());
					Debug.Log( m_Nodes[i].GetNodePath() );
					Debug.Log( "Sorry, you’ve experienced a data transfer error. Please try again. If this issue continues, contact Contoso Customer Support here: https://support.contoso.example/CustomerSupport/UserEx/QForm.aspx");
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Load When frame 0
		public void GoToFirstFrame( bool bIsDeform )
		{
			// Poses the own transform from slot m_iNodeSize, then each bone, to the values of the
			// clip at time 0.
			Transform node;
			Vector3 vtTranslation		= transform.localPosition;
			Quaternion qtQuaternion = transform.localRotation;
			Vector3   vtScale			= transform.localScale;

			// Only a first key exactly at time 0 is used; otherwise the current value is kept. The
			// x curve gates each group, so y and z are expected to have a key at the same index.
			if( m_TranslationX[m_iNodeSize].keys.Length != 0 )
			{
				if( m_TranslationX[m_iNodeSize].keys[0].time == 0.0f )
				{
					vtTranslation.x	= m_TranslationX[m_iNodeSize].keys[0].value;
					vtTranslation.y	= m_TranslationY[m_iNodeSize].keys[0].value;
					vtTranslation.z	= m_TranslationZ[m_iNodeSize].keys[0].value;
				}
			}

			if( m_QuaternionX[m_iNodeSize].keys.Length != 0 && m_QuaternionX[m_iNodeSize].keys[0].time == 0)
			{
				qtQuaternion.x = m_QuaternionX[m_iNodeSize].keys[0].value;
				qtQuaternion.y = m_QuaternionY[m_iNodeSize].keys[0].value;
				qtQuaternion.z = m_QuaternionZ[m_iNodeSize].keys[0].value;
				qtQuaternion.w = m_QuaternionW[m_iNodeSize].keys[0].value;
			}

			if( m_ScaleX[m_iNodeSize].keys.Length != 0 )
			{
				if( m_ScaleX[m_iNodeSize].keys[0].time == 0.0f )
				{
					vtScale.x		= m_ScaleX[m_iNodeSize].keys[0].value;
					vtScale.y		= m_ScaleY[m_iNodeSize].keys[0].value;
					vtScale.z		= m_ScaleZ[m_iNodeSize].keys[0].value;
				}
			}

			transform.localPosition = vtTranslation;
			transform.localRotation = qtQuaternion;
			transform.localScale	= vtScale;

			// With bIsDeform true, bones take the pose control's values. Otherwise each channel
			// takes its time-0 key and falls back to the pose control. Bones with no pose control
			// are left unchanged.
			for( int i = 0; i < m_iNodeSize; i++ )
			{
				node = m_aBones[i];

				if( node != null )
				{
					if( m_akBonePose[i] != null )
					{
						if( bIsDeform )
						{
							node.localPosition = m_akBonePose[i].LocalT;
							node.localRotation = m_akBonePose[i].LocalR;
							node.localScale = m_akBonePose[i].LocalS;
						}
						else
						{
							vtTranslation = node.localPosition;
							qtQuaternion = node.localRotation;
							vtScale = node.localScale;

							if( m_TranslationX[i].keys.Length != 0 )
							{
								if( m_TranslationX[i].keys[0].time == 0.0f )
								{
									vtTranslation.x	= m_TranslationX[i].keys[0].value;
									vtTranslation.y	= m_TranslationY[i].keys[0].value;
									vtTranslation.z	= m_TranslationZ[i].keys[0].value;
								}
								else
								{
									vtTranslation	= m_akBonePose[i].LocalT;
								}
							}
							else
							{
								vtTranslation	= m_akBonePose[i].LocalT;
							}

							if( m_QuaternionX[i].keys.Length != 0 )
							{
								if(m_QuaternionX[i].keys[0].time == 0.0f )
								{
									qtQuaternion.x = m_QuaternionX[i].keys[0].value;
									qtQuaternion.y = m_QuaternionY[i].keys[0].value;
									qtQuaternion.z = m_QuaternionZ[i].keys[0].value;
									qtQuaternion.w = m_QuaternionW[i].keys[0].value;
								}
								else
								{
									qtQuaternion = m_akBonePose[i].LocalR;
								}
							}
							else
							{
								qtQuaternion = m_akBonePose[i].LocalR;
							}

							if( m_ScaleX[i].keys.Length != 0 )
							{
								if( m_ScaleX[i].keys[0].time == 0.0f )
								{
									vtScale.x = m_ScaleX[i].keys[0].value;
									vtScale.y = m_ScaleY[i].keys[0].value;
									vtScale.z = m_ScaleZ[i].keys[0].value;
								}
								else
								{
									vtScale = m_akBonePose[i].LocalS;
								}
							}
							else
							{
								vtScale = m_akBonePose[i].LocalS;
							}

							node.localPosition = vtTranslation;
							node.localRotation = qtQuaternion;
							node.localScale = vtScale;

						}
					}
				}
				else
				{
					// A missing bone is only logged; the loop continues with the next node.
					Debug.Log(m_Nodes[i].GetNodeName());
					Debug.Log( m_Nodes[i].GetNodePath() );
					Debug.Log( "Sorry, you’ve experienced a data transfer error. Please try again. If this issue continues, contact Contoso Customer Support here: https://support.contoso.example/CustomerSupport/UserEx/QForm.aspx");
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Animation Curve
		private void SetMotion()
		{
			// Decoded ints are multiplied by this factor; an Rx int of 900000 becomes 90, which
			// Quaternion.Euler treats as degrees.
			float fScale		= 0.0001f;
			int iNodeNumber		= 0;
			string sController	= null;

			// These values live outside both loops, so a channel missing from a record keeps the
			// last decoded value, even one from another node, until an offset overrides it.
			float fRx			= 0.0f;
			float fRy			= 0.0f;
			float fRz			= 0.0f;

			float fTx			= 0.0f;
			float fTy			= 0.0f;
			float fTz			= 0.0f;

			float fScaleX		= 1.0f;
			float fScaleY		= 1.0f;
			float fScaleZ		= 1.0f;

			float fCurTime		= 0.0f;

			Vector3 vtPos		= Vector3.zero;
			Vector3 vtScale		= Vector3.zero;
			Quaternion kQuat	= new Quaternion();

			if (null == m_kFrameData)
			{
				m_kFrameData = CConvertToDictionary.CArrIntArr2Array(m_kFrameDatas);
			}

			// Read position into each node's stream. Records are consumed in order and never
			// revisited.
			int[] iCurIndex		= new int[m_iNodeSize];

			// Each node's stream is a run of records. A record starts with its frame number,
			// followed by one int per Rx/Ry/Rz/Tx/Ty/Tz/Sx/Sy/Sz entry and four per Quaternion or
			// Stretch entry, in sAnimationData order. Example: with ["Tx","Ty"], the stream
			// [0,100,200,2,150,250] keys frames 0 and 2 and skips frame 1.
			for( int i = 0; i < m_iFrame; i++ )
			{
				fCurTime = m_fFrameTime * i ;
				for( iNodeNumber = 0; iNodeNumber < m_iNodeSize; iNodeNumber++ )
				{
					int index			= iCurIndex[iNodeNumber];
					int[] iFrame		= m_kFrameData[iNodeNumber] as int[];

					// A node is keyed only on frames that have a record. Once the cursor passes
					// the last record, the next check reads past the array end and throws. Each
					// stream therefore needs records up to the last frame.
					if( iFrame[index]	== i )
					{
						index ++;

						// -1 means the node is not a blink node, so its rotation and translation
						// keys are added here. Scale is keyed here for every node.
						int nBlinkWeightIndex = m_aBlinkIndex.FindIndex( n => n == iNodeNumber );

						for( int j = 0; j < m_Nodes[iNodeNumber].sAnimationData.Count; j++ )
						{
							sController		= m_Nodes[iNodeNumber].sAnimationData[j];
							switch( sController )
							{
							case "Rx":
								fRx			= iFrame[index] * fScale;
								index ++;
								break;
							case "Ry":
								fRy			= iFrame[index] * fScale;
								index ++;
								break;
							case "Rz":
								fRz			= iFrame[index] * fScale;
								index ++;
								break;
							case "Quaternion":
								{
									// The quaternion is used only when no Euler axis flag is set;
									// its four ints are always consumed. These ints are not
									// multiplied by fScale.
									if( !m_Nodes[iNodeNumber].bRotationX && !m_Nodes[iNodeNumber].bRotationY && !m_Nodes[iNodeNumber].bRotationZ )
									{

										kQuat.Set( iFrame[index] , iFrame[index + 1] , iFrame[index + 2] , iFrame[index + 3] );
										kQuat = ConvertToLeftSystem( kQuat );
										if( m_akDeform[iNodeNumber] != null)
										{	
											// The deform rotation is the left factor, so it is
											// applied on top of the decoded rotation.
											kQuat = MultiplyEqual(  m_akDeform[iNodeNumber].LocalR, kQuat );
										}
										// The bone is posed as it is keyed, so AddBlinkKeys and
										// AddStartEndKeys later read the latest decoded transform.
										m_aBones[iNodeNumber].localRotation = kQuat;

										if( nBlinkWeightIndex == -1 )
										{
											AddQuaternionKey( iNodeNumber , fCurTime , kQuat.x , kQuat.y , kQuat.z , kQuat.w );
										}
									}
									index += 4;
								}
								break;
							case "Tx":
								fTx			= iFrame[index] * fScale * 0.01f;
								index ++;
								break;
							case "Ty":
								fTy			= iFrame[index] * fScale * 0.01f;
								index ++;
								break;
							case "Tz":
								fTz			= iFrame[index] * fScale * 0.01f;
								index ++;
								break;
							case "Sx":
								fScaleX		= iFrame[index] * fScale;
								index ++;
								break;
							case "Sy":
								fScaleY		= iFrame[index] * fScale;
								index ++;
								break;
							case "Sz":
								fScaleZ		= iFrame[index] * fScale;
								index ++;
								break;
							case "Stretch":
								// Stretch data is not used; its four ints are stepped over.
								index += 4;
								break;
							}
						}
						// Axes that are not animated take the node's fixed offset in place of a
						// decoded value.
						if(m_Nodes[iNodeNumber].bRotationX || m_Nodes[iNodeNumber].bRotationY || m_Nodes[iNodeNumber].bRotationZ )
						{
							if(!m_Nodes[iNodeNumber].bRotationX)
							{
								fRx		= m_Nodes[iNodeNumber].Offset_RX;
							}
							if(!m_Nodes[iNodeNumber].bRotationY)
							{
								fRy		= m_Nodes[iNodeNumber].Offset_RY;
							}
							if(!m_Nodes[iNodeNumber].bRotationZ)
							{
								fRz		= m_Nodes[iNodeNumber].Offset_RZ;
							}

							// Node 0's angles pass through ConvertToZYX, which composes them as
							// X·Y·Z. Other nodes use Unity's own Euler order directly.
							if( iNodeNumber == 0 )
							{
								kQuat = Quaternion.Euler( ConvertToZYX( fRx , fRy , fRz ) );
								kQuat = ConvertToLeftSystem( kQuat );
							}
							else
							{
								kQuat = Quaternion.Euler( fRx , fRy , fRz );
								kQuat = ConvertToLeftSystem( kQuat );
							}

							if( m_akDeform[iNodeNumber] != null)
							{
								kQuat = MultiplyEqual(  m_akDeform[iNodeNumber].LocalR, kQuat );
							}
							m_aBones[iNodeNumber].localRotation = kQuat;

							if( nBlinkWeightIndex == - 1)
							{
								AddQuaternionKey( iNodeNumber , fCurTime , kQuat.x , kQuat.y , kQuat.z , kQuat.w );
							}
						}

						// Translation ints get an extra 0.01 on top of fScale: 100 becomes 100 *
						// 0.0001 * 0.01 = 0.0001. Offsets for missing axes are used as stored.
						if(m_Nodes[iNodeNumber].bTranslationX || m_Nodes[iNodeNumber].bTranslationY || m_Nodes[iNodeNumber].bTranslationZ)
						{
							if(!m_Nodes[iNodeNumber].bTranslationX)
							{
								fTx		= m_Nodes[iNodeNumber].Offset_TX;
							}
							if(!m_Nodes[iNodeNumber].bTranslationY)
							{
								fTy		= m_Nodes[iNodeNumber].Offset_TY;
							}
							if(!m_Nodes[iNodeNumber].bTranslationZ)
							{
								fTz		= m_Nodes[iNodeNumber].Offset_TZ;
							}

							vtPos.Set( fTx , fTy , fTz );
							vtPos = ConvertPositionToLeftSys( vtPos );
							// The deform position is added after the mirror conversion.
							if( m_akDeform[iNodeNumber] != null)
							{
								vtPos += m_akDeform[iNodeNumber].LocalT;
							}

							m_kTx.time = fCurTime;
							m_kTx.value = vtPos.x;
							m_kTy.time = fCurTime;
							m_kTy.value = vtPos.y;
							m_kTz.time = fCurTime;
							m_kTz.value = vtPos.z;

							if( nBlinkWeightIndex == -1 )
							{
								int iKeyIndex = m_TranslationX[iNodeNumber].AddKey( m_kTx );
								iKeyIndex = m_TranslationY[iNodeNumber].AddKey( m_kTy );
								iKeyIndex = m_TranslationZ[iNodeNumber].AddKey( m_kTz );
							}

							m_aBones[iNodeNumber].localPosition = vtPos;
						}

						// The non-short-circuit | gives the same result as ||, since all three
						// operands are plain flags.
						if( m_Nodes[iNodeNumber].bScaleX | m_Nodes[iNodeNumber].bScaleY | m_Nodes[iNodeNumber].bScaleZ)
						{
							if( !m_Nodes[iNodeNumber].bScaleX)
							{
								fScaleX	= m_Nodes[iNodeNumber].Offset_SX;
							}
							if( !m_Nodes[iNodeNumber].bScaleY)
							{
								fScaleY	= m_Nodes[iNodeNumber].Offset_SY;
							}
							if( !m_Nodes[iNodeNumber].bScaleZ)
							{
								fScaleZ		= m_Nodes[iNodeNumber].Offset_SZ;
							}

							vtScale.Set( fScaleX , fScaleY , fScaleZ );
							// The deform scale is applied per component by multiplication.
							if( m_akDeform[iNodeNumber] != null)
							{
								vtScale.x *= m_akDeform[iNodeNumber].LocalS.x;
								vtScale.y *= m_akDeform[iNodeNumber].LocalS.y;
								vtScale.z *= m_akDeform[iNodeNumber].LocalS.z;
							}

							m_kSx.time = fCurTime;
							m_kSx.value = vtScale.x;
							m_kSy.time = fCurTime;
							m_kSy.value = vtScale.y;
							m_kSz.time = fCurTime;
							m_kSz.value = vtScale.z;

							int iKeyIndex = m_ScaleX[iNodeNumber].AddKey( m_kSx );
							iKeyIndex = m_ScaleY[iNodeNumber].AddKey( m_kSy );
							iKeyIndex = m_ScaleZ[iNodeNumber].AddKey( m_kSz );
							m_aBones[iNodeNumber].localScale = vtScale;
						}
						// Saves the cursor so the next frame starts at this node's next record.
						iCurIndex[iNodeNumber] = index;
					}
				}
				// Runs after every node is posed for this frame, so each blink control sees this
				// frame's bones.
				AddBlinkKeys( i );
			}

			// Only node 0's curves get their tangents recomputed here.
			bool bCorrect = CorrectAnimationCurves( 0 );

			// When global actor data exists, node 0's decoded curves are first copied into
			// m_aActorLocalRTS. They are then replaced by keys built from the global arrays and
			// corrected again.
			if( null != m_aActorGlobalRTS && m_aActorGlobalRTS.Length == 4 )
			{
				m_aActorLocalRTS[0] = new AnimationCurve( m_QuaternionX[0].keys );
				m_aActorLocalRTS[1] = new AnimationCurve( m_QuaternionY[0].keys );
				m_aActorLocalRTS[2] = new AnimationCurve( m_QuaternionZ[0].keys );
				m_aActorLocalRTS[3] = new AnimationCurve( m_QuaternionW[0].keys );
				m_aActorLocalRTS[4] = new AnimationCurve( m_TranslationX[0].keys );
				m_aActorLocalRTS[5] = new AnimationCurve( m_TranslationY[0].keys );
				m_aActorLocalRTS[6] = new AnimationCurve( m_TranslationZ[0].keys );
				m_aActorLocalRTS[7] = new AnimationCurve( m_ScaleX[0].keys );
				m_aActorLocalRTS[8] = new AnimationCurve( m_ScaleY[0].keys );
				m_aActorLocalRTS[9] = new AnimationCurve( m_ScaleZ[0].keys );

				bool isUpdateGlobal = UpdateActorGlobalKeys();
				CorrectAnimationCurves( 0 );
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Calculates the tangent of the knot curve.
		private float CalcKeyTangent(Keyframe kKf1, Keyframe kKf2)
		{
			// Returns the linear slope between two keys. Example: (0, 1) and (0.5, 2) give 1 / 0.5
			// = 2. Keys at equal times give 0 rather than dividing by zero.
			m_kTangentTemp1.x = kKf1.time;
			m_kTangentTemp1.y = kKf1.value;
			m_kTangentTemp2.x = kKf2.time;
			m_kTangentTemp2.y = kKf2.value;

			Vector2 kvTangent	= m_kTangentTemp2 - m_kTangentTemp1;
			float fTangent		= 0.0f;

			if(kvTangent.x != 0.0f)
			{
				fTangent		= kvTangent.y / kvTangent.x;
			}

			return fTangent;
		}

		//////////////////////////////////////////////////////////////////////////
		// Correction animation curve because OnWillSave event auto smooth tangent.
		private bool CorrectAnimationCurves(int nBoneIndex)
		{
			// The result is always true, because it starts true and is only OR-ed.
			bool isSet = true;
			isSet |= CorrectAnimationCurve( ref m_QuaternionX[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_QuaternionY[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_QuaternionZ[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_QuaternionW[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_TranslationX[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_TranslationY[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_TranslationZ[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_ScaleX[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_ScaleY[nBoneIndex] );
			isSet |= CorrectAnimationCurve( ref m_ScaleZ[nBoneIndex] );
			return isSet;
		}

		//////////////////////////////////////////////////////////////////////////
		private bool CorrectAnimationCurve(ref AnimationCurve kCruve)
		{
			// Reads a snapshot of the keys. Each interior key gets an in-tangent equal to the
			// slope from its left neighbour and an out-tangent equal to the slope to its right
			// neighbour. Example: keys (0,0),(1,2),(2,2) give the middle key in 2 and out 0. The
			// first and last keys are not changed, and curves with fewer than three keys are left
			// as they are.
			Keyframe[] kKeys = kCruve.keys;
			int iLen = kKeys.Length;

			if(iLen != 0)
			{
				for ( int i = 1; i < iLen - 1; i++ )
				{
					Keyframe kPreKf = kKeys[ i - 1 ];
					Keyframe kNowKf = kKeys[ i ];
					Keyframe kNextKf = kKeys[ i + 1 ];
					float fTangent1 = CalcKeyTangent( kPreKf , kNowKf );
					float fTangent2 = CalcKeyTangent( kNowKf , kNextKf );
					kPreKf.outTangent = fTangent1;
					kNowKf.inTangent = fTangent1;
					kNowKf.outTangent = fTangent2;
					// Replacing the key at the same time keeps its position in the time-sorted key
					// list, so index i stays valid for the next pass.
					kCruve.RemoveKey( i );
					int iKeyIndex = kCruve.AddKey( kNowKf );
				}
			}
			return true;
		}

		//////////////////////////////////////////////////////////////////////////
		private bool AddBlinkKeys( int nFrame )
		{
			// Every index in m_aBlinkIndex was added only for a resolved node with a blink
			// control, so both the bone and the control entries are non-null here.
			float fCurTime = nFrame * m_fFrameTime;

			for( int i = 0; i < m_aBlinkIndex.Count; i++ )
			{
				int nIndex = m_aBlinkIndex[i];
				// Lets the blink control move the bone for this frame; the keys below then record
				// the resulting local transform.
				m_akBlinkCtrls[nIndex].UpdateLocalRTS( nFrame );

				m_kQx.time = fCurTime; 
				m_kQx.value = m_aBones[nIndex].localRotation.x;

				m_kQy.time = fCurTime; 
				m_kQy.value = m_aBones[nIndex].localRotation.y;

				m_kQz.time = fCurTime; 
				m_kQz.value = m_aBones[nIndex].localRotation.z;

				m_kQw.time = fCurTime; 
				m_kQw.value = m_aBones[nIndex].localRotation.w;

				m_kTx.time = fCurTime; 
				m_kTx.value = m_aBones[nIndex].localPosition.x;

				m_kTy.time = fCurTime; 
				m_kTy.value = m_aBones[nIndex].localPosition.y;

				m_kTz.time = fCurTime; 
				m_kTz.value = m_aBones[nIndex].localPosition.z;

				int iKeyIndex = m_QuaternionX[nIndex].AddKey( m_kQx );
				iKeyIndex = m_QuaternionY[nIndex].AddKey( m_kQy );
				iKeyIndex = m_QuaternionZ[nIndex].AddKey( m_kQz );
				iKeyIndex = m_QuaternionW[nIndex].AddKey( m_kQw );

				iKeyIndex = m_TranslationX[nIndex].AddKey( m_kTx );
				iKeyIndex = m_TranslationY[nIndex].AddKey( m_kTy );
				iKeyIndex = m_TranslationZ[nIndex].AddKey( m_kTz );
			}
			return true;
		}

		//////////////////////////////////////////////////////////////////////////
		// Go To First frame and Last frame
		private bool AddStartEndKeys( int nIndex )
		{
			// Gives every channel the node does not animate a flat curve from 0 to the clip end,
			// using the bone's current value, which GoToFirstFrame set. The bone must be resolved,
			// or the transform read throws.
			float fEnd = m_fFrameTime * m_iFrame;

			if(!m_Nodes[nIndex].bTranslationX)
			{
				m_kTx.time = 0.0f;
				m_kTx.value = m_aBones[nIndex].localPosition.x;
				m_TranslationX[nIndex].AddKey( m_kTx );
				m_kTx.time = fEnd;
				m_TranslationX[nIndex].AddKey( m_kTx );
			}
			if(!m_Nodes[nIndex].bTranslationY)
			{
				m_kTy.time = 0.0f;
				m_kTy.value = m_aBones[nIndex].localPosition.y;
				m_TranslationY[nIndex].AddKey( m_kTy );
				m_kTy.time = fEnd;
				m_TranslationY[nIndex].AddKey( m_kTy );
			}
			if(!m_Nodes[nIndex].bTranslationZ)
			{
				m_kTz.time = 0.0f;
				m_kTz.value = m_aBones[nIndex].localPosition.z;
				int iKeyIndex = m_TranslationZ[nIndex].AddKey( m_kTz );
				m_kTz.time = fEnd;
				iKeyIndex = m_TranslationZ[nIndex].AddKey( m_kTz );
			}

			if(!m_Nodes[nIndex].bScaleX)
			{
				m_kSx.time = 0.0f;
				m_kSx.value = m_aBones[nIndex].localScale.x;
				int iKeyIndex = m_ScaleX[nIndex].AddKey( m_kSx );
				m_kSx.time = fEnd;
				m_ScaleX[nIndex].AddKey( m_kSx );
			}
			if(!m_Nodes[nIndex].bScaleY)
			{
				m_kSy.time = 0.0f;
				m_kSy.value = m_aBones[nIndex].localScale.y;
				m_ScaleY[nIndex].AddKey( m_kSy );
				m_kSy.time = fEnd;
				int iKeyIndex = m_ScaleY[nIndex].AddKey( m_kSy );
			}
			if(!m_Nodes[nIndex].bScaleZ)
			{
				m_kSz.time = 0.0f;
				m_kSz.value = m_aBones[nIndex].localScale.z;
				int iKeyIndex = m_ScaleZ[nIndex].AddKey( m_kSz );
				m_kSz.time = fEnd;
				iKeyIndex = m_ScaleZ[nIndex].AddKey( m_kSz );
			}

			// Rotation is keyed here only when the node has neither a quaternion nor any Euler
			// axis animated.
			if( !m_Nodes[nIndex].bQuaternion)
			{
				if(!m_Nodes[nIndex].bRotationX && !m_Nodes[nIndex].bRotationY && !m_Nodes[nIndex].bRotationZ)
				{
					m_kQx.time = 0.0f;
					m_kQx.value = m_aBones[nIndex].localRotation.x;
					m_QuaternionX[nIndex].AddKey( m_kQx );
					m_kQx.time = fEnd;
					int iKey = m_QuaternionX[nIndex].AddKey( m_kQx );

					m_kQy.time = 0.0f;
					m_kQy.value = m_aBones[nIndex].localRotation.y;
					m_QuaternionY[nIndex].AddKey( m_kQy );
					m_kQy.time = fEnd;
					iKey = m_QuaternionY[nIndex].AddKey( m_kQy );


					m_kQz.time = 0.0f;
					m_kQz.value = m_aBones[nIndex].localRotation.z;
					m_QuaternionZ[nIndex].AddKey( m_kQz );
					m_kQz.time = fEnd;
					iKey = m_QuaternionZ[nIndex].AddKey( m_kQz );


					m_kQw.time = 0.0f;
					m_kQw.value = m_aBones[nIndex].localRotation.w;
					m_QuaternionW[nIndex].AddKey( m_kQw );
					m_kQw.time = fEnd;
					iKey = m_QuaternionW[nIndex].AddKey( m_kQw );

				}
			}

			return true;
		}

		//////////////////////////////////////////////////////////////////////////
		// Go To First frame and Last frame
		private bool AddStartEndKeys()
		{
			// m_Nodes.Count equals m_iNodeSize after SetData, so every node is visited but the
			// own-transform slot is not.
			for( int i = 0 ; i < m_Nodes.Count ; i++ )
			{
				AddStartEndKeys( i );
			}
			return true;
		}

		//////////////////////////////////////////////////////////////////////////
		// Q1 * Q2 ( MAX ) is not equal Q2 * Q1 ( Unity )
		private Quaternion MultiplyEqual( Quaternion kSrc1 , Quaternion kSrc2 )
		{
			// Written-out Hamilton product kSrc1·kSrc2. Identity as kSrc1 returns kSrc2 unchanged.
			Quaternion kResult = Quaternion.identity;

			kResult.x = kSrc1.w * kSrc2.x + kSrc1.x * kSrc2.w + kSrc1.y * kSrc2.z - kSrc1.z * kSrc2.y;
			kResult.y = kSrc1.w * kSrc2.y + kSrc1.y * kSrc2.w + kSrc1.z * kSrc2.x - kSrc1.x * kSrc2.z;
			kResult.z = kSrc1.w * kSrc2.z + kSrc1.z * kSrc2.w + kSrc1.x * kSrc2.y - kSrc1.y * kSrc2.x;
			kResult.w = kSrc1.w * kSrc2.w - kSrc1.x * kSrc2.x - kSrc1.y * kSrc2.y - kSrc1.z * kSrc2.z;

			return kResult;
		}

		//////////////////////////////////////////////////////////////////////////
		private Vector3 ConvertPositionToLeftSys( Vector3 kSource )
		{
			// Mirrors on x unless the data is already left-handed: (1,2,3) becomes (-1,2,3).
			if( !m_bLeftSys )
			{
				kSource.x = -kSource.x;
				return kSource;
			}
			return kSource;
		}

		//////////////////////////////////////////////////////////////////////////
		private Vector3 ConvertToLeftSystem( Vector3 kSource )
		{
			if( !m_bLeftSys )
			{
				kSource.Set( kSource.x , -kSource.y , -kSource.z );
				return kSource;
			}
			return kSource;
		}

		//////////////////////////////////////////////////////////////////////////
		private Quaternion ConvertToLeftSystem( Quaternion kSource )
		{
			// Negating y and z mirrors the rotation to match the x-mirror applied to positions.
			// (x,y,z,w) becomes (x,-y,-z,w), whatever m_bLeftSys says.
			kSource.Set( kSource.x , -kSource.y , -kSource.z , kSource.w);
			return kSource;
		}


		//////////////////////////////////////////////////////////////////////////
		// RotationX * RotationY * RotationZ 
		private Vector3 ConvertToZYX(float fX, float fY, float fZ)
		{
			// Builds the rotation as X·Y·Z from angle-axis turns, then turns it into Unity Euler
			// angles. Quaternion.Euler on the result rebuilds the same rotation.
			Quaternion quatX = Quaternion.AngleAxis(fX, Vector3.right);
			Quaternion quatY = Quaternion.AngleAxis(fY, Vector3.up);
			Quaternion quatZ = Quaternion.AngleAxis(fZ, Vector3.forward);

			Quaternion quat = quatX * quatY * quatZ;

			return quat.eulerAngles;
		}

		//////////////////////////////////////////////////////////////////////////
		public bool UpdateActorGlobalKeys() 
		{
			// Returns false without changes when the global data is missing or does not hold
			// exactly four entries.
			if( null == m_aActorGlobalRTS )
			{
				return false;
			}
			if( m_aActorGlobalRTS.Length != 4 )
			{
				return false;
			}
			int i = 0;
			// Node 0's ten curves are replaced, not merged, so any keys decoded for it are
			// dropped.
			m_QuaternionX[i] = new AnimationCurve();
			m_QuaternionY[i] = new AnimationCurve();
			m_QuaternionZ[i] = new AnimationCurve();
			m_QuaternionW[i] = new AnimationCurve();
			m_TranslationX[i] = new AnimationCurve();
			m_TranslationY[i] = new AnimationCurve();
			m_TranslationZ[i] = new AnimationCurve();
			m_ScaleX[i] = new AnimationCurve();
			m_ScaleY[i] = new AnimationCurve();
			m_ScaleZ[i] = new AnimationCurve();

			// The `as` casts give null for a wrong type. A null time array throws at Length. A
			// null or short rotation, position or scale array simply stops adding keys for that
			// channel.
			float[] afTimeArray = m_aActorGlobalRTS[   0   ] as float[];
			Vector3[] vtRotationArray = m_aActorGlobalRTS[ 1 ] as Vector3[];
			Vector3[] vtPositionArray = m_aActorGlobalRTS[ 2 ] as Vector3[];
			Vector3[] vtScaleArray = m_aActorGlobalRTS[    3   ] as Vector3[];

			int iTimeCount = afTimeArray.Length;
			for( int j = 0 ; j < iTimeCount ; j++ )
			{
				float fTime = afTimeArray[ j ];
				if( vtRotationArray != null && j < vtRotationArray.Length)
				{
					Quaternion kRotation = Quaternion.Euler( ConvertToZYX( vtRotationArray[ j ].x , vtRotationArray[ j ].y , vtRotationArray[ j ].z ));
					kRotation = ConvertToLeftSystem( kRotation );
					AddQuaternionKey( i , fTime , kRotation.x , kRotation.y , kRotation.z , kRotation.w );
				}
				if( vtPositionArray != null && j < vtPositionArray.Length)
				{
					Vector3 kTranslation = ConvertPositionToLeftSys( vtPositionArray[ j ] );
					m_kTx.time = fTime;
					m_kTx.value = kTranslation.x;
					m_kTy.time = fTime;
					m_kTy.value = kTranslation.y;
					m_kTz.time = fTime;
					m_kTz.value = kTranslation.z;

					int iTranslationXKeyIndex = m_TranslationX[i].AddKey( m_kTx );
					int iTranslationYKeyIndex = m_TranslationY[i].AddKey( m_kTy );
					int iTranslationZKeyIndex = m_TranslationZ[i].AddKey( m_kTz );
				}
				// Scale values are keyed as stored, with no mirror conversion.
				if( vtScaleArray != null && j < vtScaleArray.Length)
				{
					m_kSx.time = fTime;
					m_kSx.value = vtScaleArray[ j ].x;
					m_kSy.time = fTime;
					m_kSy.value = vtScaleArray[ j ].y;
					m_kSz.time = fTime;
					m_kSz.value = vtScaleArray[ j ].z;

					int iScaleXKeyIndex = m_ScaleX[i].AddKey( m_kSx );
					int iScaleYKeyIndex = m_ScaleY[i].AddKey( m_kSy );
					int iScaleZKeyIndex = m_ScaleZ[i].AddKey( m_kSz );
				}
			}
			return true;
		}

		//////////////////////////////////////////////////////////////////////////
		public bool UpdateActorLocalKeys() 
		{
			// Returns false without changes unless the four-entry global data exists. It also
			// needs a first child under this transform, the ten local curves filled by SetMotion,
			// and a registered clip named MotionName.
			if( null == m_aActorGlobalRTS )
			{
				return false;
			}
			if( m_aActorGlobalRTS.Length != 4 )
			{
				return false;
			}
			GameObject root = transform.GetChild( 0 ).gameObject;
			float fTx = root.transform.localPosition.x;
			float fTy = root.transform.localPosition.y;
			float fTz = root.transform.localPosition.z;
			float fSx = root.transform.localScale.x;
			float fSy = root.transform.localScale.y;
			float fSz = root.transform.localScale.z;

			float fTime = m_fFrameTime * m_iFrame;

			// Empty local channels become flat identity curves over the clip length: rotation
			// x,y,z 0 and w 1, position 0, scale 1.
			for( int i = 0 ; i < 3 ; i++ )
			{
				if( m_aActorLocalRTS[i].length == 0  )
				{
					m_aActorLocalRTS[i].AddKey( 0.0f, 0.0f);
					m_aActorLocalRTS[i].AddKey( fTime , 0.0f );
				}
			}

			if( m_aActorLocalRTS[3].length == 0  )
			{
				m_aActorLocalRTS[3].AddKey( 0.0f, 1.0f);
				m_aActorLocalRTS[3].AddKey( fTime , 1.0f );
			}

			for( int i = 4 ; i < 7 ; i++ )
			{
				if( m_aActorLocalRTS[i].length == 0  )
				{
					m_aActorLocalRTS[i].AddKey( 0.0f, 0.0f);
					m_aActorLocalRTS[i].AddKey( fTime , 0.0f );
				}
			}

			for( int i = 7 ; i < 10 ; i++ )
			{
				if( m_aActorLocalRTS[i].length == 0  )
				{
					m_aActorLocalRTS[i].AddKey( 0.0f, 1.0f);
					m_aActorLocalRTS[i].AddKey( fTime , 1.0f );
				}
			}
			
			// The curve arrays and m_aActorLocalRTS now share the same curve objects, so a later
			// change to either shows in both.
			m_QuaternionX[0] = m_aActorLocalRTS[0];
			m_QuaternionY[0] = m_aActorLocalRTS[1];
			m_QuaternionZ[0] = m_aActorLocalRTS[2];
			m_QuaternionW[0] = m_aActorLocalRTS[3];

			m_TranslationX[0] = m_aActorLocalRTS[4];
			m_TranslationY[0] = m_aActorLocalRTS[5];
			m_TranslationZ[0] = m_aActorLocalRTS[6];

			m_ScaleX[0] =  m_aActorLocalRTS[7];
			m_ScaleY[0] =  m_aActorLocalRTS[8];
			m_ScaleZ[0] =  m_aActorLocalRTS[9]; 

			// Writes straight into the registered clip, without AddClip. GetClip returns null when
			// no clip has this name, and the SetCurve calls then throw.
			AnimationClip clip = GetComponent<Animation>().GetClip( MotionName );
			string nodePath = m_Nodes[0].GetNodePath();
			clip.SetCurve( nodePath , typeof(Transform), "localRotation.x", m_aActorLocalRTS[0]);
			clip.SetCurve( nodePath , typeof(Transform), "localRotation.y", m_aActorLocalRTS[1]);
			clip.SetCurve( nodePath , typeof(Transform), "localRotation.z", m_aActorLocalRTS[2]);
			clip.SetCurve( nodePath , typeof(Transform), "localRotation.w", m_aActorLocalRTS[3]);

			clip.SetCurve( nodePath , typeof(Transform), "localPosition.x", m_aActorLocalRTS[4]);
			clip.SetCurve( nodePath , typeof(Transform), "localPosition.y", m_aActorLocalRTS[5]);
			clip.SetCurve( nodePath , typeof(Transform), "localPosition.z", m_aActorLocalRTS[6]);

			clip.SetCurve( nodePath , typeof(Transform), "localScale.x", m_aActorLocalRTS[7]);
			clip.SetCurve( nodePath , typeof(Transform), "localScale.y", m_aActorLocalRTS[8]);
			clip.SetCurve( nodePath , typeof(Transform), "localScale.z", m_aActorLocalRTS[9]);

			return true;
		}

		//////////////////////////////////////////////////////////////////////////
		private void AddClip( string sAnimationName , WrapMode kMode )
		{
			// Builds a fresh legacy clip. Node curves are bound by each node's path, and the last
			// slot is bound to the empty path, the animated GameObject itself. Each rotation,
			// position or scale group is bound only when one of its curves has keys.
			AnimationClip clip = new AnimationClip();	

			for( int nNodeIndex = 0 ; nNodeIndex < m_iNodeSize ; nNodeIndex++ )
			{
				if(m_QuaternionX[nNodeIndex].length !=0 || 
					m_QuaternionY[nNodeIndex].length !=0 ||
					m_QuaternionZ[nNodeIndex].length !=0 ||
					m_QuaternionW[nNodeIndex].length !=0 )
				{
					SetQuaternionCurve( clip , m_Nodes[nNodeIndex].GetNodePath() , nNodeIndex );
					if(nNodeIndex == 0)
					{
						// Realigns the rotation keys already on the clip so neighbouring
						// quaternions take the shortest path.
						clip.EnsureQuaternionContinuity();
					}
				}
				if( m_TranslationX[nNodeIndex].length != 0 ||
					m_TranslationY[nNodeIndex].length != 0 ||
					m_TranslationZ[nNodeIndex].length != 0 )
				{
					SetTranslationCurve( clip , m_Nodes[nNodeIndex].GetNodePath() , nNodeIndex );
				}
				if( m_ScaleX[nNodeIndex].length != 0 ||
					m_ScaleY[nNodeIndex].length != 0 ||
					m_ScaleZ[nNodeIndex].length != 0 )
				{
					SetScaleCurve( clip , m_Nodes[nNodeIndex].GetNodePath() , nNodeIndex );
				}
			}

			if(m_QuaternionX[m_iNodeSize].length !=0 || 
				m_QuaternionY[m_iNodeSize].length !=0 ||
				m_QuaternionZ[m_iNodeSize].length !=0 ||
				m_QuaternionW[m_iNodeSize].length !=0 )
			{
				SetQuaternionCurve( clip , "" , m_iNodeSize );
				clip.EnsureQuaternionContinuity();
			}
			if( m_TranslationX[m_iNodeSize].length != 0 ||
				m_TranslationY[m_iNodeSize].length != 0 ||
				m_TranslationZ[m_iNodeSize].length != 0 )
			{
				SetTranslationCurve( clip , "" , m_iNodeSize );
			}
			if( m_ScaleX[m_iNodeSize].length != 0 ||
				m_ScaleY[m_iNodeSize].length != 0 ||
				m_ScaleZ[m_iNodeSize].length != 0 )
			{
				SetScaleCurve( clip , "" , m_iNodeSize );
			}

			Animation animation = m_kCharacter.GetComponent<Animation>();

			// The legacy Animation component only plays clips marked legacy.
			clip.legacy = true;
			clip.wrapMode = kMode;
			// Adding under a name that already exists replaces that clip.
			animation.AddClip( clip , sAnimationName );

			AnimationState state = animation[sAnimationName];
			state.speed = 1.0f;
		}

		//////////////////////////////////////////////////////////////////////////
		private void AddQuaternionKey( int iNodeNumber , float fTime , float fX , float fY , float fZ , float fW )
		{
			// Unity's AddKey does not insert a key at a time that already has one and returns -1,
			// so the first key written at a time wins.
			m_kQx.time = fTime;
			m_kQx.value = fX;
			m_kQy.time = fTime;
			m_kQy.value = fY;
			m_kQz.time = fTime;
			m_kQz.value = fZ;
			m_kQw.time = fTime;
			m_kQw.value = fW;

			int iQuaternionXKeyIndex = m_QuaternionX[iNodeNumber].AddKey( m_kQx );
			int iQuaternionYKeyIndex = m_QuaternionY[iNodeNumber].AddKey( m_kQy );
			int iQuaternionZKeyIndex = m_QuaternionZ[iNodeNumber].AddKey( m_kQz );
			int iQuaternionWKeyIndex = m_QuaternionW[iNodeNumber].AddKey( m_kQw );
		}

		//////////////////////////////////////////////////////////////////////////
		// Rotation Animation Curve
		private void SetQuaternionCurve( AnimationClip kAnimationClip , string sRelativePath , int iNodeNumber )
		{
			// Binds the four rotation components of the Transform at sRelativePath; an empty path
			// targets the animated object itself.
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localRotation.x", m_QuaternionX[iNodeNumber] );
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localRotation.y", m_QuaternionY[iNodeNumber] );
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localRotation.z", m_QuaternionZ[iNodeNumber] );
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localRotation.w", m_QuaternionW[iNodeNumber] );
		}

		//////////////////////////////////////////////////////////////////////////
		// Translation Animation Curve
		private void SetTranslationCurve( AnimationClip kAnimationClip , string sRelativePath , int iNodeNumber )
		{
			// Binds the three position components the same way.
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localPosition.x", m_TranslationX[iNodeNumber] );
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localPosition.y", m_TranslationY[iNodeNumber] );
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localPosition.z", m_TranslationZ[iNodeNumber] );
		}

		//////////////////////////////////////////////////////////////////////////
		// Scale Animation Curve
		private void SetScaleCurve( AnimationClip kAnimationClip , string sRelativePath , int iNodeNumber )
		{
			// Binds the three scale components the same way.
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localScale.x", m_ScaleX[iNodeNumber] );
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localScale.y", m_ScaleY[iNodeNumber] );
			kAnimationClip.SetCurve( sRelativePath , typeof( Transform ) , "localScale.z", m_ScaleZ[iNodeNumber] );
		}

		///////////////////////////////////////////////////////////////////////////
		public bool CopyTo( CTUBAnimation kDst )
		{
			// Copies the source data, not the curves: lists and arrays are shared by reference.
			// The destination has to build its own clip, for example with AddAnimationClip().
			// Unity's bool conversion treats a destroyed component as false.
			if( kDst )
			{
				kDst.MotionName							= m_sNowAnimation;
				kDst.MotionNode							= m_Nodes;
				kDst.FrameData							= m_kFrameData;
				kDst.Frames								= m_iFrame;
				kDst.FrameTime							= m_fFrameTime;
				kDst.BlinkWeight						= m_kBlinkWeightMap;

				// Attributes added for the integration of animation channel path
				kDst.m_Channel = m_Channel;
				kDst.SpriteRTSData = m_aActorGlobalRTS;
                kDst.BlinkWeights = m_SerialkBlinkWeightMap;
                kDst.FrameDatas = m_kFrameDatas;
                return true;
			}
			return false;
		}

        //////////////////////////////////////////////////////////////////////////
        // Frames of Data
        public CArrIntArr FrameDatas
        {
            get { return this.m_kFrameDatas; }
            set { this.m_kFrameDatas = value; }
        }

		//////////////////////////////////////////////////////////////////////////
		// AddClip MotionName
		public string	MotionName
		{
			// Changing this does not rename a registered clip. UpdateActorClip and
			// UpdateActorLocalKeys look clips up by the current value.
			get { return m_sNowAnimation; }
			set { m_sNowAnimation = value; }
		}

		//////////////////////////////////////////////////////////////////////////
		// Motion nodes
		public List< CTNode >		MotionNode
		{
			// The new list's count becomes the node count at the next SetData.
			get { return m_Nodes; }
			set { m_Nodes = value; }
		}

		//////////////////////////////////////////////////////////////////////////
		// Frames of Data
		public Array[]	FrameData
		{
			get { return m_kFrameData; }
			set { m_kFrameData = value; }
		}

		//////////////////////////////////////////////////////////////////////////
		// frame count
		public int		Frames
		{
			// A value of 0 makes SetData skip decoding, leaving every curve empty.
			get { return m_iFrame; }
			set { m_iFrame = value; }
		}

		//////////////////////////////////////////////////////////////////////////
		// Sampling Time
		public float	FrameTime
		{
			get { return m_fFrameTime; }
			set { m_fFrameTime = value; }
		}

		//////////////////////////////////////////////////////////////////////////
		public Dictionary<int, float[]> BlinkWeight
		{
			// Kept apart from BlinkWeights. CollectControl rebuilds this dictionary from
			// BlinkWeights only when it is null.
			get { return m_kBlinkWeightMap; }
			set { m_kBlinkWeightMap = value; }
		}

		///////////////////////////////////////////////////////////////////////////
		public CDIntFloatArr BlinkWeights
		{
			get { return this.m_SerialkBlinkWeightMap; }
			set { this.m_SerialkBlinkWeightMap = value; }
		}

		///////////////////////////////////////////////////////////////////////////
		public Array[] SpriteRTSData
		{
			get { return m_aActorGlobalRTS; }
			set { m_aActorGlobalRTS = value; }
		}

		//////////////////////////////////////////////////////////////////////////
		//CH3 Audio
		public AudioClip AudioClip
		{
			get { return m_kAudio; }
			set { m_kAudio = value; }
		}

	}// End of class CTUBAnimation
}//End of namespace ZendaNix
