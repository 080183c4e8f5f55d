/*
 * Snaps groups of mesh vertices onto partner vertices after bone skinning, or restores their
 * original positions, then writes the result into the renderer's shared mesh. SetMapData builds,
 * per group, a map from each vertex to the partner vertex it follows, plus its original position.
 * In edit mode it also mirrors these dictionaries into serializable arrays that EditorAwake
 * converts back after a load. EditorStart caches bones, bind poses, weights and vertices, and
 * EditorUpdate clears the per-frame bone matrix cache. EditorLateUpdate then skins each group's
 * middle vertex and its partner to choose how that group's vertices move.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZendaNix
{
public class RLBlinkMorphControl : MonoBehaviour
{
	[SerializeField] [HideInInspector]
	bool									m_bisDone;
	/// <summary>
	/// Per group, position ids mapped to partner position ids; held only while SetMorphVertex runs.
	/// </summary>
	Dictionary<int, int>[]					m_kXYZIndexMap;
	/// <summary>
	/// Per group, interior vertex index mapped to the partner vertex index it follows.
	/// </summary>
	Dictionary<int, int>[]					m_kVertexIndexMap;
	/// <summary>
	/// Per group, interior vertex index mapped to its bind-pose position, used to restore it.
	/// </summary>
	Dictionary<int, Vector3>[]				m_kOrigVertex;
	[SerializeField] [HideInInspector]
	SkinnedMeshRenderer						m_kSMR;
	[SerializeField] [HideInInspector]
	Mesh									m_kMesh;
	
	[HideInInspector] [SerializeField]
	Vector3[]								m_akVertices;
	[SerializeField] [HideInInspector]
	Transform[] 							m_aBones;
	[HideInInspector] [SerializeField]
	BoneWeight[]							m_aBoneWeight;
	[HideInInspector] [SerializeField]
	Matrix4x4[]								m_aBoneXFrom;
	/// <summary>
	/// Per group, the vertex whose distance to its skinned partner decides that group's mode.
	/// </summary>
	[SerializeField] [HideInInspector]
	int[]									m_aMiddleVertex;
	[HideInInspector] [SerializeField]
	int[]									m_aXYZMap;
	
	/// <summary>
	/// Cached skin matrix per bone; m_aUpdate marks which were computed this frame, and RLUpdate
	/// clears those flags.
	/// </summary>
	[SerializeField] [HideInInspector]
	Matrix4x4[]								m_aBonesMatrix;
	[HideInInspector] [SerializeField]
	bool[]									m_aUpdate;	
	/// <summary>
	/// Zero start value for weighted matrix sums, which add onto whatever they start from.
	/// </summary>
	[SerializeField] [HideInInspector]
	Matrix4x4								m_kZero = Matrix4x4.zero;
	
	/// <summary>
	/// Serializable copies of the per-group dictionaries, because Unity does not serialize
	/// Dictionary; m_iCount holds their length.
	/// </summary>
	[SerializeField] [HideInInspector]
	CDTwoArrayIntInt[]						m_kSerialVertexIndexMap;
	[SerializeField] [HideInInspector]
	CDTwoArrayIntV3[]						m_kSerialOrigVertex;
	[SerializeField] [HideInInspector]
	int										m_iCount;
	/// <summary>
	/// Set when the maps were built outside play mode; RLLateUpdate then walks the serialized
	/// copies instead of the dictionaries.
	/// </summary>
	[HideInInspector] [SerializeField]
	private bool							m_bIsEditorLoad;
	private bool							m_bAwakeCalled = false;
	private bool							m_bStartCalled = false;
	
	//----------------------------------------------
	public void EditorAwake()
	{
		RLAwake();
	}
	
	private void RLAwake()
	{
		// Runs once per instance, and only when serialized copies exist, so RLLateUpdate has
		// dictionaries to index.
		if(m_bIsEditorLoad && false == m_bAwakeCalled)
		{
			m_kVertexIndexMap = new Dictionary<int, int>[m_iCount];
			m_kOrigVertex = new Dictionary<int, Vector3>[m_iCount];
			for(int i = 0; i < m_iCount; ++i)
			{	
				m_kVertexIndexMap[i] = CConvertToDictionary.CDIntInt2Dictionary(m_kSerialVertexIndexMap[i]); 
				m_kOrigVertex[i] = CConvertToDictionary.CDIntV32Dictionary(m_kSerialOrigVertex[i]); 
			}
			
			m_bAwakeCalled = true;
		}
	}
	
	//------------------------------------------------
	public void EditorStart()
	{
		RLStart();	
	}
	
	private void RLStart()
	{
		// In edit mode every call re-reads the renderer data; in play mode only the first call
		// does.
		if( !Application.isPlaying || (Application.isPlaying && false == m_bStartCalled))
		{	
			m_kSMR = GetComponent<SkinnedMeshRenderer>();
			m_aBones = m_kSMR.bones;
					
			if(m_kSMR.sharedMesh != null)
			{
				m_kMesh = m_kSMR.sharedMesh;
				m_akVertices = m_kMesh.vertices;
				
				m_aBoneXFrom = m_kSMR.sharedMesh.bindposes;
				m_aBoneWeight = m_kSMR.sharedMesh.boneWeights;
				// One cache slot per bone, indexed by the BoneWeight bone indices.
				m_aBonesMatrix = new Matrix4x4[m_kSMR.bones.Length];
				m_aUpdate = new bool[m_kSMR.bones.Length];
			}
			
			m_bStartCalled = true;
		}
	}
	
	public void EditorUpdate()
	{
		RLUpdate();
	}
	
	private void RLUpdate()
	{
		// Invalidates every cached bone matrix so each bone is recomputed at most once this frame.
		for(int i = 0; i < m_aBonesMatrix.Length; ++i)
		{
			m_aUpdate[i] = false;	
		}
		
		 m_bisDone = false;
	}
	
	public void EditorLateUpdate()
	{
		RLLateUpdate();	
	}
	
	private void RLLateUpdate()
	{
		if(m_kSMR == null || m_kMesh == null)
		{
			return;
		}
		
		Vector3 		lkM;
		Vector3			lkS;
		Matrix4x4		lkToMatrix = m_kZero;
		Matrix4x4		lkFromMatrix = m_kZero;
		
		// Requires m_kVertexIndexMap filled by SetMapData or EditorAwake, and EditorStart to have
		// cached bones and weights.
		for(int i = 0; i < m_kVertexIndexMap.Length; ++i)
		{					
			int lnSourceIndex = m_aMiddleVertex[i];
			// The middle vertex's partner; the lookup throws if the middle vertex has no entry.
			int lnTargetIndex = m_kVertexIndexMap[i][lnSourceIndex];
			
			Matrix4x4	lkDstMatrix = m_kZero;
			Matrix4x4	lkSrcMatrix = m_kZero;
			
			// Each blended matrix must start at zero because bone matrices are added onto it.
			this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnSourceIndex], ref lkSrcMatrix );
			this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnTargetIndex], ref lkDstMatrix );
				
			//Square vertex of the side of the distance projected
			Vector3 		lkSrc = m_akVertices[lnTargetIndex];
			//Original vertex position on the side of the projected
			Vector3			lkDst = m_kOrigVertex[i][lnSourceIndex];
			lkM = lkDstMatrix.MultiplyPoint3x4(lkSrc);
			// lkM is the partner's current vertex skinned by its own weights; lkS is the middle
			// vertex's original position skinned by its weights.
			lkS = lkSrcMatrix.MultiplyPoint3x4(lkDst);
				
			//Direction of vector printing			
			Vector3			lkDirection = lkM - lkS;
			// Squared length; the threshold 0.0000008 corresponds to a distance of about 0.00089
			// units.
			float			lfDotMul = lkDirection.sqrMagnitude;
				
			//the direction of the side of the distance and the direction of the projected are almost the same or scattered 
			if( lfDotMul < 0.0000008f)
			{
				//A property corresponding to all vertex map.
				if(m_bIsEditorLoad)
				{
					// When the middle vertex already sits on its partner, every vertex of the
					// group is snapped with no direction test. Editor-built maps are walked
					// through the serialized key and ValueTerm parallel arrays.
					for(int j = 0; j < m_kSerialVertexIndexMap[i].key.Length; ++j)
					{
						int lnKey = m_kSerialVertexIndexMap[i].key[j];
						int lnValueTerm = m_kSerialVertexIndexMap[i].ValueTerm[j];
						
							lkToMatrix = m_kZero;
						lkFromMatrix = m_kZero;
						
						this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnKey], ref lkFromMatrix);
						this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnValueTerm], ref lkToMatrix);
						lkM = lkToMatrix.MultiplyPoint3x4(m_akVertices[lnValueTerm]);
						// Inverting the vertex's own blended matrix gives a mesh-space position
						// that, once skinned by this vertex's weights, lands exactly on lkM.
						m_akVertices[lnKey] = lkFromMatrix.inverse.MultiplyPoint3x4(lkM) ;
					}	
				}
				else
				{
					//Traversed vertex side of the projected.
					foreach(int lnKey in m_kVertexIndexMap[i].Keys)
					{
						int lnValueTerm = m_kVertexIndexMap[i][lnKey];
						
							lkToMatrix = m_kZero;
						lkFromMatrix = m_kZero;
						
						this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnKey], ref lkFromMatrix);
						this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnValueTerm], ref lkToMatrix);
						lkM = lkToMatrix.MultiplyPoint3x4(m_akVertices[lnValueTerm]);
						m_akVertices[lnKey] = lkFromMatrix.inverse.MultiplyPoint3x4(lkM);
					}
				}
					
				// Skips the per-vertex direction test for this group.
				continue;
			}
			
			//-- The direction of vector 90 degrees, don't run methods;
			if(m_bIsEditorLoad)
			{
				for(int j = 0; j < m_kSerialVertexIndexMap[i].key.Length; ++j)
				{
					int lnKey = m_kSerialVertexIndexMap[i].key[j];
					int lnValueTerm = m_kSerialVertexIndexMap[i].ValueTerm[j];
					
						lkToMatrix = m_kZero;
					lkFromMatrix = m_kZero;
					
					this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnKey], ref lkFromMatrix);
					this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnValueTerm], ref lkToMatrix);
					lkM = lkToMatrix.MultiplyPoint3x4(m_akVertices[lnValueTerm]);
					lkS = lkFromMatrix.MultiplyPoint3x4(m_kOrigVertex[i][lnKey]);
					
					Vector3 lkVectorFrom = lkM - lkS;
					// Compares this vertex's original-to-partner offset with the group direction.
					// With direction (0,-1,0), an offset of (0,0.2,0) gives -0.2 and the vertex is
					// snapped; an offset of (0,-0.2,0) gives 0.2 and the original position is
					// restored.
					float lfR = Vector3.Dot(lkVectorFrom, lkDirection);
					if(lfR < 0.0f)	
					{
						m_akVertices[lnKey] = lkFromMatrix.inverse.MultiplyPoint3x4( lkM );
					}
					else
					{
						m_akVertices[lnKey] = m_kOrigVertex[i][lnKey];
					}
				}	
			}
			else
			{
				//Traversed vertex side of the projected.
				foreach(int lnKey in m_kVertexIndexMap[i].Keys)
				{
					int lnValueTerm = m_kVertexIndexMap[i][lnKey];
					
						lkToMatrix = m_kZero;
					lkFromMatrix = m_kZero;
					
					this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnKey], ref lkFromMatrix);
					this.UpdateBonesEffectMatrix(ref m_aBoneWeight[lnValueTerm], ref lkToMatrix);
					lkM = lkToMatrix.MultiplyPoint3x4(m_akVertices[lnValueTerm]);
					lkS = lkFromMatrix.MultiplyPoint3x4(m_kOrigVertex[i][lnKey]);
					
					Vector3 lkVectorFrom = lkM - lkS;
					float lfR = Vector3.Dot(lkVectorFrom, lkDirection);
					// Same rule as the serialized branch above.
					if(lfR < 0.0f)	
					{
						m_akVertices[lnKey] = lkFromMatrix.inverse.MultiplyPoint3x4( lkM );
					}
					else
					{
						m_akVertices[lnKey] = m_kOrigVertex[i][lnKey];
					}
				}					
			}
		}
		
		// Assigns into the shared mesh cached in RLStart, so every renderer using that mesh sees
		// the change; m_akVertices carries the values into the next frame.
		m_kMesh.vertices = m_akVertices;

		m_bisDone = true;
	}
	
	//Resource: kSrc   Result: kRes
	private bool UpdateBonesEffectMatrix( ref BoneWeight kSrc , ref Matrix4x4 kRes)
	{
		// Linear blend: adds weight times the skin matrix of each bone with a nonzero weight, so
		// weights 0.7 and 0.3 give 0.7*M0 + 0.3*M1. Bone matrices are computed lazily and cached
		// until the next RLUpdate.
		if( kSrc.weight0 != 0.0f)
		{
			if( !m_aUpdate[ kSrc.boneIndex0 ] )
			{
				this.UpdateBoneMatrix(kSrc.boneIndex0);
			}
			
			this.ComputeBoneEffectMatrix( m_aBonesMatrix[ kSrc.boneIndex0 ] , ref kRes , kSrc.weight0);
		}
		
		if(kSrc.weight1 != 0.0f)
		{
			if( !m_aUpdate[ kSrc.boneIndex1] )
			{
				this.UpdateBoneMatrix(kSrc.boneIndex1);
			}
			
			this.ComputeBoneEffectMatrix( m_aBonesMatrix[ kSrc.boneIndex1 ] , ref kRes , kSrc.weight1);			
		}
		
		if(kSrc.weight2 != 0.0f)
		{
			if( !m_aUpdate[ kSrc.boneIndex2 ])
			{
				this.UpdateBoneMatrix(kSrc.boneIndex2);
			}

			this.ComputeBoneEffectMatrix( m_aBonesMatrix[ kSrc.boneIndex2 ] , ref kRes , kSrc.weight2);
		}
		
		
		if(kSrc.weight3 != 0.0f)
		{
			if( !m_aUpdate[ kSrc.boneIndex3 ])
			{
				this.UpdateBoneMatrix(kSrc.boneIndex3);
			}
			
			this.ComputeBoneEffectMatrix( m_aBonesMatrix[ kSrc.boneIndex3 ] , ref kRes , kSrc.weight3);
		}
		
		return true;
	}

	private bool UpdateBoneMatrix(int nIndex)
	{
		// The bind pose maps mesh space into bone space, and localToWorldMatrix then maps into
		// world space.
		m_aBonesMatrix[ nIndex ] = m_aBones[nIndex].localToWorldMatrix * m_aBoneXFrom[ nIndex ];
						
		m_aUpdate[nIndex] = true;
		
		return true;
	}
	
	private bool ComputeBoneEffectMatrix(Matrix4x4 kSrc, ref Matrix4x4 kRes, float fWeight)
	{
		// Adds in place rather than overwriting, so repeated calls accumulate into kRes.
		kRes.m00 = kRes.m00 + kSrc.m00 * fWeight;
		kRes.m01 = kRes.m01 + kSrc.m01 * fWeight;
		kRes.m02 = kRes.m02 + kSrc.m02 * fWeight;
		kRes.m03 = kRes.m03 + kSrc.m03 * fWeight;
		
		kRes.m10 = kRes.m10 + kSrc.m10 * fWeight;
		kRes.m11 = kRes.m11 + kSrc.m11 * fWeight;
		kRes.m12 = kRes.m12 + kSrc.m12 * fWeight;
		kRes.m13 = kRes.m13 + kSrc.m13 * fWeight;
		
		kRes.m20 = kRes.m20 + kSrc.m20 * fWeight;
		kRes.m21 = kRes.m21 + kSrc.m21 * fWeight;
		kRes.m22 = kRes.m22 + kSrc.m22 * fWeight;
		kRes.m23 = kRes.m23 + kSrc.m23 * fWeight;
		
		kRes.m30 = kRes.m30 + kSrc.m30 * fWeight;
		kRes.m31 = kRes.m31 + kSrc.m31 * fWeight;
		kRes.m32 = kRes.m32 + kSrc.m32 * fWeight;
		kRes.m33 = kRes.m33 + kSrc.m33 * fWeight;
	
		return true;
	}
	
	//------------------------------------
	public bool SetMapData(int[] aXYZMap, Dictionary<int, int>[] kBlinkXYZMap)
	{
		// Fetched here because SetMorphVertex reads the shared mesh, possibly before EditorStart
		// has run.
		m_kSMR = GetComponent<SkinnedMeshRenderer>();

		m_aXYZMap = aXYZMap;
		m_kXYZIndexMap = kBlinkXYZMap;
		SetMorphVertex();
		return true;
	}
	
	/// <summary>
	/// Turns a per-vertex position id table and per-group id-to-partner-id maps into per-group
	/// vertex-to-partner-vertex maps. A vertex whose id is a key of a group is interior; one whose
	/// id is only a value is external, and only the first vertex seen per id is kept. Each interior
	/// vertex pairs with the external vertex holding its partner id, and the lookup throws if no
	/// vertex carries that id.
	/// </summary>
	private bool SetMorphVertex()
	{			
		Dictionary<int, int>[] aInteriorXYZIndexMap = new Dictionary<int, int>[m_kXYZIndexMap.Length];
		Dictionary<int, int>[] aExternalXYZIndexMap = new Dictionary<int, int>[m_kXYZIndexMap.Length];
		m_kVertexIndexMap = new Dictionary<int, int>[m_kXYZIndexMap.Length];
		
		m_kOrigVertex = new Dictionary<int, Vector3>[m_kXYZIndexMap.Length];
		
		int[]	 				aMiddleVertex = new int[m_kXYZIndexMap.Length];
		int[]					aMiddleVertexIndex = new int[m_kXYZIndexMap.Length];
		
		int		i, iMiddleIndex, iCurIndex ;
		for(i = 0; i < m_kXYZIndexMap.Length; ++i)
		{
			// Takes the key at position count/2 in enumeration order; with 5 or 4 keys, that is
			// the third key.
			iMiddleIndex = Mathf.FloorToInt( m_kXYZIndexMap[i].Keys.Count / 2);
			iCurIndex = 0;
			foreach(int key in m_kXYZIndexMap[i].Keys)
			{
				if(iCurIndex == iMiddleIndex)
				{
					aMiddleVertex[i] = key;
					break;
				}
					++iCurIndex;
			}
						
			aInteriorXYZIndexMap[i] = new Dictionary<int, int>();
			aExternalXYZIndexMap[i] = new Dictionary<int, int>();
			m_kOrigVertex[i] = new Dictionary<int, Vector3>();
			
			m_kVertexIndexMap[i] = new Dictionary<int, int>();
		}
	
		int		j, k;
		
		for(j = 0; j < m_aXYZMap.Length; ++j)
		{
			for(k = 0; k < m_kXYZIndexMap.Length; ++k)
			{
				if( m_kXYZIndexMap[k].ContainsKey( m_aXYZMap[j] ) )
				{
					aInteriorXYZIndexMap[k].Add(j, m_aXYZMap[j]);
					
					// Overwritten on each match, so the last vertex with the middle id wins; stays
					// 0 if none matches.
					if(aMiddleVertex[k] == m_aXYZMap[j])
						aMiddleVertexIndex[k] = j;
				}
				else if( m_kXYZIndexMap[k].ContainsValue( m_aXYZMap[j] ) && 
						 !aExternalXYZIndexMap[k].ContainsKey( m_aXYZMap[j] ))
				{
					aExternalXYZIndexMap[k].Add(m_aXYZMap[j], j);
				}
			}
		}
		
		int		m, n, iUV2XYZ;
		
		for(m = 0; m < m_kXYZIndexMap.Length; ++m)
		{
			foreach(int key in aInteriorXYZIndexMap[m].Keys)
			{
				iUV2XYZ = aInteriorXYZIndexMap[m][key];
				n = m_kXYZIndexMap[m][iUV2XYZ];
				m_kVertexIndexMap[m].Add(key, aExternalXYZIndexMap[m][n]);
								
				// Original positions are the shared mesh's bind-pose vertices.
				m_kOrigVertex[m].Add(key, m_kSMR.sharedMesh.vertices[key]);
			}	
		}
	
		m_aMiddleVertex = aMiddleVertexIndex;
		
		//Maintain serialized field
		if(!Application.isPlaying)
		{
			// Outside play mode the dictionaries are copied to serializable arrays so the maps
			// survive a save and reload; RLAwake rebuilds them.
			m_bIsEditorLoad = true;
			int lnLength = m_kXYZIndexMap.Length;
			m_kSerialVertexIndexMap = new CDTwoArrayIntInt[lnLength];
			for(i = 0; i < lnLength; ++i)
			{
				m_kSerialVertexIndexMap[i] = new CDTwoArrayIntInt( m_kVertexIndexMap[i] );	
			}
			m_kSerialOrigVertex = new CDTwoArrayIntV3[lnLength];
			for(i = 0; i < lnLength; ++i)
			{
				m_kSerialOrigVertex[i] = new CDTwoArrayIntV3( m_kOrigVertex[i] );	
			}
			m_iCount = lnLength;
		}		
		
		//Abandon the data structure of internal use only.
		m_aXYZMap = null;
		m_kXYZIndexMap = null;

		return true;
	}
	
	/// <summary>
	/// The helper rotation is identity, so the matrix becomes the scale times the transposed
	/// rotation from ToRotationMatrix, and row 3 takes the position. The final transpose leaves
	/// rotation times scale in the upper 3x3 and the position in column 3, the same layout as
	/// Matrix4x4.TRS.
	/// </summary>
	private Matrix4x4 MatrixFormRTS (Vector3 kPos, Quaternion kRot, Vector3 kSca)
	{
		Matrix4x4 		matrix = Matrix4x4.identity;
		
		Quaternion 		lkTmpR = Quaternion.identity;
		float		 	lfScal = 1.0f;
  		Matrix4x4 		lkTranspose = ToRotationMatrix(lkTmpR);
		
		matrix *= lkTranspose.transpose;
		AccuScale (ref matrix, kSca*lfScal);
		
		matrix *= lkTranspose;
		matrix *= ToRotationMatrix(kRot);
				
		matrix[3,0] = kPos.x;
		matrix[3,1] = kPos.y;
		matrix[3,2] = kPos.z;

		return Matrix4x4.Transpose(matrix);
	}
 	
	public void AccuScale (ref Matrix4x4 mSrc , Vector3 vScale)
	{
		// Multiplies column c by vScale[c] in every row; the fourth column is left untouched.
		mSrc[0,0] *= vScale[0];
		mSrc[0,1] *= vScale[1];
		mSrc[0,2] *= vScale[2];
				
		mSrc[1,0] *= vScale[0];
		mSrc[1,1] *= vScale[1];
		mSrc[1,2] *= vScale[2];
		
		mSrc[2,0] *= vScale[0];
		mSrc[2,1] *= vScale[1];
		mSrc[2,2] *= vScale[2];
			
		mSrc[3,0] *= vScale[0];
		mSrc[3,1] *= vScale[1];
		mSrc[3,2] *= vScale[2];
	}
	
	public Matrix4x4 ToRotationMatrix(Quaternion kSource)
   	{
		Matrix4x4 					kMat;
		kMat = Matrix4x4.identity;
		
       	// Fills the transpose of the usual column-vector rotation; for example, [0,1] holds
       	// 2xy+2wz. MatrixFormRTS relies on this layout before its final transpose.
       	float fTx  = 2.0f * kSource.x;
       	float fTy  = 2.0f  * kSource.y;
       	float fTz  = 2.0f * kSource.z;
       	float fTwx = fTx*kSource.w;
       	float fTwy = fTy*kSource.w;
       	float fTwz = fTz*kSource.w;
       	float fTxx = fTx*kSource.x;
       	float fTxy = fTy*kSource.x;
       	float fTxz = fTz*kSource.x;
       	float fTyy = fTy*kSource.y;
       	float fTyz = fTz*kSource.y;
       	float fTzz = fTz*kSource.z;
		
       	kMat[0,0] = 1.0f-(fTyy+fTzz);
        kMat[1,0] = fTxy-fTwz;
        kMat[2,0] = fTxz+fTwy;
        kMat[0,1] = fTxy+fTwz;
        kMat[1,1] = 1.0f-(fTxx+fTzz);
        kMat[2,1] = fTyz-fTwx;
        kMat[0,2] = fTxz-fTwy;
        kMat[1,2] = fTyz+fTwx;
        kMat[2,2] = 1.0f-(fTxx+fTyy);
						
		return kMat;
	}
	
	private Vector3 Vector3XMatrix4 (Vector3 kV, Matrix4x4 kM)
	{
		Vector3 		kDest;

		// Full affine transform of a point, including the translation column.
		kDest.x = 	kM.m00 * kV.x + kM.m01 * kV.y + kM.m02 * kV.z + kM.m03;
		kDest.y = 	kM.m10 * kV.x + kM.m11 * kV.y + kM.m12 * kV.z + kM.m13;
		kDest.z = 	kM.m20 * kV.x + kM.m21 * kV.y + kM.m22 * kV.z + kM.m23;
		
		return kDest;
	}
	
	public bool isDone
	{
		// True only after RLLateUpdate has written vertices, until the next RLUpdate.
		get {return m_bisDone;}
	}
}
}
