/*
 * Moves this transform toward a destination bone by a per-frame weight, optionally clamping the
 * result inside a constraint space. Callers set Weights, BasisR, the rotate offset and the
 * destination bone, then call UpdateLocalRTS once per frame. It reads the weight at the current
 * frame index, offsets localPosition, and then advances the index. Update wraps the index back to
 * zero once it passes the end of the weights. The Editor* methods let an editor script drive the
 * same private Unity callbacks outside play mode.
 */
using UnityEngine;

namespace ZendaNix {
	public class RLBlinkControl : MonoBehaviour{
		
		// Serialized
		[HideInInspector] [SerializeField]
		Transform				m_kDstBone;
		[HideInInspector] [SerializeField]
		float[]					m_aWeight;
		[HideInInspector] [SerializeField]
		Quaternion				m_kBasisR;
		[HideInInspector] [SerializeField]
		int						m_nFrame;
		[SerializeField] [HideInInspector]
		bool					m_bContraint;
		
		[SerializeField] [HideInInspector]
		Matrix4x4				m_mIdentityMatrix = Matrix4x4.identity;
		[SerializeField] [HideInInspector]
		Matrix4x4				m_mConstraintSpace = Matrix4x4.identity;
		
		[SerializeField] [HideInInspector]
		Quaternion				m_kIdentityR = Quaternion.identity;
		[HideInInspector] [SerializeField]
		Vector3					m_kIdentityVector = Vector3.zero;
		[HideInInspector] [SerializeField]
		Quaternion				m_kRotateOffset = Quaternion.identity;

		public void EditorStart()
		{
			Start();	
		}
		
		void Start()
		{
			m_nFrame = 0;
		}
		
		public void EditorUpdate()
		{
			Update();	
		}
		
		void Update()
		{
			if(m_aWeight == null)
				return;
			
			// Wraps after UpdateLocalRTS has advanced past the last weight: with 4 weights, an
			// index of 4 returns to 0.
			if(m_nFrame >= m_aWeight.Length)
				m_nFrame = 0;
		}
		
		public void EditorLateUpdate()
		{
			LateUpdate();	
		}
		
		void LateUpdate()
		{
		}
		
		public bool UpdateLocalRTS (int nFrame)
		{
			m_nFrame = nFrame;

			return UpdateLocalRTS();
		}
		
		//-----------------------------------
		public bool UpdateLocalRTS ()
		{
			// Throws if Weights was never set, or if the index has run past the end without Update
			// wrapping it.
			float				lfWeight = m_aWeight[m_nFrame];
			Quaternion			lkRotFinal = new Quaternion();
			Quaternion			lkInvR = new Quaternion();
			Quaternion			lkRotate = new Quaternion();
			Matrix4x4			lkMatrix;
			
			// MultiplyEqual is the Hamilton product, so this is basis * offset in Unity's
			// quaternion order.
			lkRotFinal = MultiplyEqual(m_kBasisR, m_kRotateOffset);
			lkInvR = MultiplyEqual(Quaternion.Inverse(transform.localRotation), lkRotFinal);
			
			lkRotate = Quaternion.Slerp( m_kIdentityR, lkInvR , lfWeight);
			
			if (m_kDstBone)
			{		
				Vector3	lkDstLocalPosition;
				// Destination bone position expressed in this transform's local space.
				lkDstLocalPosition = transform.worldToLocalMatrix.MultiplyPoint3x4(m_kDstBone.position);
			
				lkMatrix = Matrix4x4.TRS(m_kIdentityVector, transform.localRotation, transform.localScale);
				// Scales all sixteen entries by the weight, but only the rotation-scale 3x3 is
				// used next. Weight 0 leaves the position unchanged; weight 0.5 moves it by half
				// of rotation*scale applied to the local destination point.
				MatrixMultiply(ref lkMatrix, lfWeight ); 
				transform.localPosition = transform.localPosition + MatrixMultiply(lkMatrix, lkDstLocalPosition);
			}
				
			//-- Check Constriant , NOTE: kinematics, not deal with transform.localRotation.
			if (m_bContraint && m_kDstBone)
			{
				Transform	lkParent = transform.parent;
				Matrix4x4 	lkParentToWorld = lkParent      ? lkParent.localToWorldMatrix      : m_mIdentityMatrix;	
				Matrix4x4 	lkWorldToParent = lkParent      ? lkParent.worldToLocalMatrix      : m_mIdentityMatrix;
				// Maps world space into the destination bone's space, then through
				// m_mConstraintSpace.
				Matrix4x4	lkDstToMesh = m_kDstBone.worldToLocalMatrix * m_mConstraintSpace;
	
				Vector3 lkPosition  = transform.localPosition;
			
				//Calculate the minimum value that meet the requirements
				Vector3 lkFinal = MatrixMultiply(lkDstToMesh*lkParentToWorld,lkPosition) ;			
				// Only y is clamped: -0.2 becomes 0 while 0.3 is kept, and x and z pass through.
				lkFinal.y = Mathf.Max(lkFinal.y,0.0f);
				
				// This uses the same 3x3-only multiply, so the translation parts of both products
				// are ignored. The offset is rotated and scaled into the constraint space and back
				// into parent space.
				transform.localPosition = MatrixMultiply(lkWorldToParent * lkDstToMesh.inverse, lkFinal);
			}
				
			// Moves to the next weight for the parameterless overload; Update handles the
			// wrap-around.
			++m_nFrame;

			return true;
		}
		
		/// <summary>
		/// Scales every element in place, including the bottom row and m33.
		/// </summary>
		public bool MatrixMultiply(ref Matrix4x4 kSrc, float f)
		{
			kSrc.m00 = kSrc.m00 * f;
			kSrc.m01 = kSrc.m01 * f;
			kSrc.m02 = kSrc.m02 * f;
			kSrc.m03 = kSrc.m03 * f;
			
			kSrc.m10 = kSrc.m10 * f;
			kSrc.m11 = kSrc.m11 * f;
			kSrc.m12 = kSrc.m12 * f;
			kSrc.m13 = kSrc.m13 * f;
			
			kSrc.m20 = kSrc.m20 * f;
			kSrc.m21 = kSrc.m21 * f;
			kSrc.m22 = kSrc.m22 * f;
			kSrc.m23 = kSrc.m23 * f;
	
			kSrc.m30 = kSrc.m30 * f;
			kSrc.m31 = kSrc.m31 * f;
			kSrc.m32 = kSrc.m32 * f;
			kSrc.m33 = kSrc.m33 * f;
			
			return true;
		}
		
		/// <summary>
		/// Applies only the upper-left 3x3 and ignores translation, so it maps offsets rather than
		/// points.
		/// </summary>
		Vector3 MatrixMultiply(Matrix4x4 kSrc, Vector3 kV )
		{
			Vector3	result;
			result = m_kIdentityVector; 
			
			result.x = kSrc.m00 * kV.x + kSrc.m01 * kV.y + kSrc.m02 * kV.z;
			result.y = kSrc.m10 * kV.x + kSrc.m11 * kV.y + kSrc.m12 * kV.z;
			result.z = kSrc.m20 * kV.x + kSrc.m21 * kV.y + kSrc.m22 * kV.z;
			
			return result;
		}
		
		//-----------------------------------------
		public Quaternion MultiplyEqual(Quaternion kProd, Quaternion rkQ)
		{
			// The start value is overwritten in all four components; the formula matches
			// UnityEngine's Quaternion multiplication of kProd * rkQ.
			Quaternion result = m_kIdentityR;
			result.x = kProd.w * rkQ.x + kProd.x * rkQ.w + kProd.y * rkQ.z - kProd.z * rkQ.y;
			result.y = kProd.w * rkQ.y + kProd.y * rkQ.w + kProd.z * rkQ.x - kProd.x * rkQ.z;
			result.z = kProd.w * rkQ.z + kProd.z * rkQ.w + kProd.x * rkQ.y - kProd.y * rkQ.x;
			result.w = kProd.w * rkQ.w - kProd.x * rkQ.x - kProd.y * rkQ.y - kProd.z * rkQ.z;
			
			return result;
		}		

		public bool SetDstBone(ref Transform kDst)
		{
			// Uses Unity's object null check, so a null or destroyed transform keeps the previous
			// bone and returns false.
			if(kDst)
			{
				m_kDstBone = kDst;
				return true;	
			}
			
			return false;
		}
		
		public bool SetRotateOffset(Quaternion kOffset)
		{		
			m_kRotateOffset = kOffset;
			
			return true;
		}
		
		public Transform GetDstBone()
		{
			return m_kDstBone;
		}
		
		public Quaternion GetRotateOffset()
		{
			return m_kRotateOffset;
		}
		
		public float GetCurrentWeight()
		{
			// Reads the current index, which UpdateLocalRTS has already advanced past the weight
			// it used.
			return m_aWeight[m_nFrame];	
		}
		
		public Quaternion BasisR
		{
			get { return m_kBasisR; }
			set { m_kBasisR = value; }
		}
		public float[] Weights
		{
			get { return m_aWeight; }
			set { m_aWeight = value; }
		}
		public bool Contraint
		{
			get { return m_bContraint; }
			set { m_bContraint = value; }
		}		
	}

}
