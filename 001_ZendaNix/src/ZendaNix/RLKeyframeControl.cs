/*
 * Moves the attached object's world position and scale toward a target over a set duration, and
 * keeps a time-sorted list of keyframes. SetTarget or SetTarget3D records the start values, the
 * targets and the duration. LateUpdate then blends from start to target, clears the duration when
 * time runs out and holds the final values after that. Update reports Start, Transforming and End
 * to a delegate, based on whether a duration is pending. The Editor* methods let editor code drive
 * the same steps when the player is not running, using an elapsed time supplied from outside.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using CT = CTKeyframeControl;
using CTKey = CTKeyframeControl.CTKey;

namespace ZendaNix
{
	public class RLKeyframeControl : MonoBehaviour 
	{
		/// <summary>
		/// Called from Update when a transition starts, on each later frame while it runs, and when
		/// it ends.
		/// </summary>
		private TranStateChangedDelegate m_kTranDelegate = null;

		private Vector3 kCamPos = Vector3.zero;
		#region Properties
		public TranStateChangedDelegate TranDelegate
		{
			get { return m_kTranDelegate; }
			set { m_kTranDelegate = value; }
		}
		public bool RemoveAllKeys()
		{
			m_kKeys = new List<CTKey> ();
			return true;
		}

		public Quaternion LocalR
		{
			get { return  m_kLocalR; }
			set { m_kLocalR=value; }
		}

		public Vector3 LocalT
		{
			get { return  m_kLocalT; }
			set { m_kLocalT=value; }
		}
		
		public Vector3 LocalS
		{
			get { return  m_kLocalS;}
			set { m_kLocalS=value;}
		}
		
		public int UpdateKeysMode 
		{
			get { return m_nKeysUpdateMode; }
			set { m_nKeysUpdateMode = value; }
		}
		
		[HideInInspector][SerializeField]
		public string Channel;
		
		[HideInInspector][SerializeField]
		public static readonly int MODE_UPDATE = 0; 
		[HideInInspector][SerializeField]
		public static readonly int MODE_TARGET = 1; 

		[HideInInspector][SerializeField]
		private int m_nKeysUpdateMode;

		[HideInInspector][SerializeField]
		private Quaternion m_kLocalR;

		[HideInInspector][SerializeField]
		private Vector3 m_kLocalT;
		
		[SerializeField][HideInInspector]
		private Vector3 m_kLocalS;
		
		[HideInInspector][SerializeField]
		protected bool m_bLeftSys;

		/// <summary>
		/// A null target means that channel is not driven; UpdateLocalToTarget returns early when
		/// both the translation and scale targets are null.
		/// </summary>
		private Quaternion? m_kTargetR = null;
		private Vector3? m_kTargetT = null;
		private Vector3? m_kTargetS = null;
		
		/// <summary>
		/// World position and local scale captured when a target is set; they are the start points
		/// of the blend.
		/// </summary>
		private Vector3? m_kRecordRefT = null;
		private Vector3? m_kRecordRefS = null;
		/// <summary>
		/// Values captured when a transition finishes; they are reapplied every LateUpdate
		/// afterwards, so the object stays at its end state.
		/// </summary>
		private Vector3? m_kLastKeepT = null;
		private Vector3? m_kLastKeepS = null;

		[HideInInspector]
		public Camera m_kSceneCam;
		
		[HideInInspector]
		private List<CTKey> m_kKeys = new List<CTKey> ();

		[HideInInspector]
		public float m_fEditorElapsedTime;

		[HideInInspector]
		[SerializeField]
		private float m_fElapsedTime = 0.0f;

		/// <summary>
		/// A non-null value means a transition is running; Update turns this into m_bIsTransfrom.
		/// </summary>
		private float? m_fDuration = null;

		private bool m_bTranListener;
		private bool m_bIsTransfrom=false;
		#endregion

		[HideInInspector][SerializeField]
		private bool m_bParsingFromEditor = false;

		#region Functions

		public void InitializeTheData()
		{
			m_kLocalR = Quaternion.identity;
			m_kLocalT = Vector3.zero;
			m_kLocalS = Vector3.one;

			m_kTargetR = null;
			m_kTargetT = null;
			m_kTargetS = null;

			m_kRecordRefT = null;
			m_kRecordRefS = null;

			m_kLastKeepT = null;
			m_kLastKeepS = null;

			m_fDuration = null;
			m_fElapsedTime = 0.0f;
		}

		public void EditorAwake()
		{
			Awake();
		}

		/// <summary>
		/// When the data was parsed from the editor, the serialized local values are kept and only
		/// the mode is forced. The mode is always set to MODE_TARGET here, so UpdateLocalRTS runs
		/// only if the mode is changed later.
		/// </summary>
		private void Awake () 
		{
			if (!m_bParsingFromEditor)
				InitializeTheData ();
			
			m_nKeysUpdateMode = MODE_TARGET;
		}

		public void EditorUpdate()
		{
			Update();
		}

		/// <summary>
		/// Start and End fire on the frame the running state flips, found by XOR against the last
		/// state seen. On the first running frame the delegate receives Start, not Transforming.
		/// </summary>
		private void Update ()
		{
			if (m_fDuration != null)
				m_bIsTransfrom = true;
			else
				m_bIsTransfrom = false;

			if (m_bTranListener ^ m_bIsTransfrom) 
			{
				m_bTranListener = m_bIsTransfrom;
			
				if(m_kTranDelegate!=null)			//提供時間線上觸發callback
				{
					if (m_bTranListener) 
						m_kTranDelegate(CT.TranState.Start);
					else 
						m_kTranDelegate(CT.TranState.End);
				}
				
			}
			else if (m_kTranDelegate != null && m_bIsTransfrom == true) 
				m_kTranDelegate (CT.TranState.Transforming);

			if (m_nKeysUpdateMode == RLKeyframeControl.MODE_UPDATE) 
				UpdateLocalRTS ();

		}
		public void EditorLateUpdate()
		{
			LateUpdate();
		}
		
		private void LateUpdate ()
		{
			if (m_nKeysUpdateMode == RLKeyframeControl.MODE_TARGET) 
				UpdateLocalToTarget();
		}

		private bool UpdateLocalRTS ()
		{
			if(m_kKeys.Count == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Alpha is computed from the elapsed time before that time is advanced, so the first frame
		/// after SetTarget uses alpha 0 and leaves the object at its start values.
		/// </summary>
		private bool UpdateLocalToTarget()
		{
			if (m_kTargetS == null && m_kTargetT == null)
				return false;

			if (m_fDuration == null) 
			{
				if(m_kLastKeepT!=null)
					this.transform.position = m_kLastKeepT.Value;
				if(m_kLastKeepS!=null)
					this.transform.localScale = m_kLastKeepS.Value;
				return false;
			}
			float fAlpha = 1.0f;

			// In the editor the elapsed time comes from m_fEditorElapsedTime, which outside code
			// sets.
			if( !Application.isPlaying)
			{
				m_fElapsedTime = m_fEditorElapsedTime;
			}
			// A zero duration leaves alpha at 1, so the object jumps to the target at once.
			if (m_fDuration != 0.0f || m_fDuration == null) 
				fAlpha = m_fElapsedTime / m_fDuration.Value;

			if(Application.isPlaying)
				m_fElapsedTime += Time.deltaTime;
			else
				m_fElapsedTime = m_fEditorElapsedTime;

			// update position
			if (m_kTargetT != null) 
			{
				// SmoothStep is applied twice for a stronger ease. Alpha 0.25 becomes 0.156 after
				// the first pass and about 0.066 after the second, while 0.5 stays 0.5. SmoothStep
				// clamps its input, so elapsed time past the duration still lands exactly on the
				// target.
				Vector3 kTranslate = Vector3.Lerp(m_kRecordRefT.Value,m_kTargetT.Value,Mathf.SmoothStep(0f,1f,Mathf.SmoothStep(0f,1f,fAlpha)));
				this.transform.position = kTranslate;
			}
			
			// update scale
			if (m_kTargetS != null)
			{
				Vector3 kScale = Vector3.Lerp(m_kRecordRefS.Value,m_kTargetS.Value,Mathf.SmoothStep(0f,1f,Mathf.SmoothStep(0f,1f,fAlpha)));
				this.transform.localScale = kScale;
			}

			
			// Clearing the duration ends the transition: Update then fires End, and later frames
			// take the hold branch above.
			if (m_fElapsedTime > m_fDuration && m_fDuration!=null) 			//參數轉換
			{
				m_fDuration = null;
				m_kLastKeepT  = this.transform.position;
				m_kLastKeepS = this.transform.localScale;
			}

			return true;
		}

		/// <summary>
		/// Writes the stored local values to the transform in local space, while the target blend
		/// works on world position.
		/// </summary>
		public bool CoverLocaleRTS ()
		{
			this.transform.localPosition = m_kLocalT;
			this.transform.localRotation = m_kLocalR;
			this.transform.localScale = m_kLocalS;

			return true;
		}

		public bool AddKeys (CTKey[] akKeys)
		{
			for (int i = 0; i < akKeys.Length; i++) 
			{
				if(AddKey (akKeys[i]) == false)
					return false;
			}
			
			return true;
		}

		/// <summary>
		/// Keys stay sorted by RLTime. A key with exactly the same time replaces the old one, and a
		/// key later than all others is appended.
		/// </summary>
		public bool AddKey (CTKey kKey)
		{
			//  Find correct index to insert the key to
			float fTime = kKey.RLTime;
			int nIndex;
			bool bReplace;
			if (this.FindInsertIndex (fTime, out nIndex, out bReplace)) 
			{
				if (bReplace) 
					m_kKeys[nIndex] = kKey;
				else 
					m_kKeys.Insert (nIndex, kKey);
			}
			else
				m_kKeys.Add (kKey);

			return true;
		}

		/// <summary>
		/// Fails unless both translation and scale are given. Unlike SetTarget, it carries on when
		/// no camera is found.
		/// </summary>
		public bool SetTarget3D (float fTime, Vector3? kTranslate, Vector3? kScale)
		{
			if (kTranslate == null || kScale == null)
				return false;
			


			Camera kCam = IdentifyCTObjectMono.FindCTCameraFormmRoot (transform.parent.gameObject);
			if (kCam != null)
				kCamPos = kCam.transform.position;

				
			m_fElapsedTime = 0.0f;
			m_fDuration = fTime;

			if (kTranslate != null)
			{
				m_kTargetT = kTranslate;
				m_kRecordRefT = this.transform.position;
			}
			if (kScale != null) 
			{
				m_kTargetS = kScale;
				m_kRecordRefS = this.transform.localScale;
			}

			return true;
		}
		
		/// <summary>
		/// Play mode looks up the camera from the parent object, so the transform needs a parent;
		/// the editor uses m_kSceneCam. With no camera it returns false before changing any state.
		/// A null translation or scale leaves that channel's earlier target and start value as they
		/// were.
		/// </summary>
		public bool SetTarget (float fTime, Vector3? kTranslate, Vector3? kScale)
		{
			Camera kCam = null;

			if (Application.isPlaying) 
				kCam = IdentifyCTObjectMono.FindCTCameraFormmRoot (transform.parent.gameObject);
			else
				kCam = m_kSceneCam;

			if (kCam == null)
				return false;
			
			kCamPos = kCam.transform.position;
			
			m_fElapsedTime = 0.0f;
			m_fDuration = fTime;
			
			if (kTranslate != null)
			{
				m_kTargetT = kTranslate;
				m_kRecordRefT = this.transform.position;
			}
			if (kScale != null) 
			{
				m_kTargetS = kScale;
				m_kRecordRefS = this.transform.localScale;
			}
			
			return true;
		}



     /// <summary>
     /// Linear scan for the first key whose time equals or exceeds fTime. With key times [0, 1, 2],
     /// fTime 1 gives index 1 to replace, 1.5 gives index 2 to insert at, and 3 returns false with
     /// index 3, which AddKey handles by appending.
     /// </summary>
     public bool FindInsertIndex (float fTime, out int nIndex, out bool bReplace)
        {
            nIndex = 0;

            while (nIndex < m_kKeys.Count)
            {
                if (m_kKeys[nIndex].RLTime == fTime)
                {
                    bReplace = true;

                    return true;
                }
                else if (m_kKeys[nIndex].RLTime > fTime)
                {
                    bReplace = false;

                    return true;
                }
               

                ++nIndex;
            }
            bReplace = false;

            return false;
        }

        /// <summary>
        /// Mirrors the position on the x axis unless the data is already left-handed.
        /// </summary>
        private Vector3 ConvertPosToLeftSys (Vector3 kSource)
        {
            if (m_bLeftSys)
                return kSource;
            
            kSource.x = -kSource.x;
            return kSource ;
        }

        private Vector3 ConvertRotToLeftSystem (Vector3 kSource)
        {
            if (m_bLeftSys)
                return kSource;
            
            kSource.Set(kSource.x, -kSource.y, -kSource.z);
            return kSource;
        }

        /// <summary>
        /// This quaternion overload negates y and z whatever m_bLeftSys holds.
        /// </summary>
        private Quaternion ConvertRotToLeftSystem (Quaternion kSource)
        {
            kSource.Set(kSource.x, -kSource.y, -kSource.z, kSource.w);
            return kSource;
        }

        /// <summary>
        /// Builds one rotation as X, then Y, then Z angle-axis quaternions (angles in degrees)
        /// multiplied in that order, and returns Unity's Euler angles for it.
        /// </summary>
        private Vector3 ConvertToZYX (float fX, float fY, float fZ)
        {
            Quaternion qRotationX = Quaternion.AngleAxis(fX, Vector3.right);
            Quaternion qRotationY = Quaternion.AngleAxis(fY, Vector3.up);
            Quaternion qRotationZ = Quaternion.AngleAxis(fZ, Vector3.forward);
            return (qRotationX*qRotationY*qRotationZ).eulerAngles;
        }

        public bool RemoveKeyAt (int nIndex)
        {
            if (nIndex < 0 || m_kKeys.Count <= nIndex)
                return false;

            m_kKeys.RemoveAt (nIndex);

            return true;
        }
		public bool IsTransforming 
		{
			get { return m_bIsTransfrom; } 
		}

		public bool SetParsingFromEditorState 
		{
			get { return m_bParsingFromEditor; }
			set { m_bParsingFromEditor = value; }
		}
		#endregion
	}
}
