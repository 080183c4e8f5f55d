// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Mesh data is real (the plug-in computes with it); nothing is drawn. Stored arrays are never
// changed in place, so a shallow clone (Object.Instantiate) is a correct copy.
using System;

namespace UnityEngine
{
	/// <summary>Skinning weights of one vertex: up to four bones.</summary>
	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	/// <summary>Vertex and index data of a mesh. Array properties copy in and out, like Unity's.</summary>
	public sealed class Mesh : Object
	{
		private Vector3[] m_aVertices = new Vector3[0];
		private Vector3[] m_aNormals = new Vector3[0];
		private Vector4[] m_aTangents = new Vector4[0];
		private Vector2[] m_aUV = new Vector2[0];
		private Vector2[] m_aUV2 = new Vector2[0];
		private BoneWeight[] m_aBoneWeights = new BoneWeight[0];
		private Matrix4x4[] m_aBindposes = new Matrix4x4[0];
		private int[][] m_aSubMeshes = { new int[0] };
		private Bounds m_kBounds;

		private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		// Unity refuses (with an error) a vertex attribute array whose size is not the vertex count.
		private bool Fits(Array a, string sName)
		{
			if (a == null || a.Length == 0 || a.Length == m_aVertices.Length) return true;
			Debug.LogError("Mesh." + sName + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
			return false;
		}

		// Unity refuses (with an error) indices outside the vertices.
		private bool InRange(int[] a)
		{
			if (a == null || Array.TrueForAll(a, i => i >= 0 && i < m_aVertices.Length)) return true;
			Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
			return false;
		}

		// As in Unity, a new vertex count resizes the other vertex attributes the mesh has (kept data, zeros after).
		private void Resize<T>(ref T[] a) { if (a.Length > 0) Array.Resize(ref a, m_aVertices.Length); }

		/// <summary>Vertex positions (copy).</summary>
		public Vector3[] vertices { get { return Copy(m_aVertices); } set { m_aVertices = Copy(value); Resize(ref m_aNormals); Resize(ref m_aTangents); Resize(ref m_aUV); Resize(ref m_aUV2); Resize(ref m_aBoneWeights); } }
		/// <summary>Vertex normals (copy; empty until set or recalculated).</summary>
		public Vector3[] normals { get { return Copy(m_aNormals); } set { if (Fits(value, "normals")) m_aNormals = Copy(value); } }
		/// <summary>Vertex tangents (copy).</summary>
		public Vector4[] tangents { get { return Copy(m_aTangents); } set { if (Fits(value, "tangents")) m_aTangents = Copy(value); } }
		/// <summary>First texture coordinates (copy).</summary>
		public Vector2[] uv { get { return Copy(m_aUV); } set { if (Fits(value, "uv")) m_aUV = Copy(value); } }
		/// <summary>Second texture coordinates (copy).</summary>
		public Vector2[] uv2 { get { return Copy(m_aUV2); } set { if (Fits(value, "uv2")) m_aUV2 = Copy(value); } }
		/// <summary>Per-vertex bone weights (copy).</summary>
		public BoneWeight[] boneWeights { get { return Copy(m_aBoneWeights); } set { if (Fits(value, "boneWeights")) m_aBoneWeights = Copy(value); } }
		/// <summary>Inverse bind matrices, one per bone (copy).</summary>
		public Matrix4x4[] bindposes { get { return Copy(m_aBindposes); } set { m_aBindposes = Copy(value); } }
		/// <summary>Number of vertices.</summary>
		public int vertexCount { get { return m_aVertices.Length; } }
		/// <summary>Local bounding box (set by RecalculateBounds or by hand).</summary>
		public Bounds bounds { get { return m_kBounds; } set { m_kBounds = value; } }

		/// <summary>Indices of all sub-meshes, one after the other; setting makes a single sub-mesh.</summary>
		public int[] triangles
		{
			get
			{
				int n = 0;
				foreach (int[] a in m_aSubMeshes) n += a.Length;
				int[] aAll = new int[n];
				n = 0;
				foreach (int[] a in m_aSubMeshes) { a.CopyTo(aAll, n); n += a.Length; }
				return aAll;
			}
			set { if (InRange(value)) m_aSubMeshes = new int[][] { Copy(value) }; }
		}

		/// <summary>Number of sub-meshes; growing adds empty ones, shrinking drops the last ones.</summary>
		public int subMeshCount
		{
			get { return m_aSubMeshes.Length; }
			set
			{
				int[][] a = new int[Math.Max(value, 0)][];
				for (int i = 0; i < a.Length; i++) a[i] = i < m_aSubMeshes.Length ? m_aSubMeshes[i] : new int[0];
				m_aSubMeshes = a;
			}
		}

		/// <summary>Sets the indices of one sub-mesh (the index must be below subMeshCount).</summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= m_aSubMeshes.Length)
			{
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			if (!InRange(triangles)) return;
			int[][] a = (int[][])m_aSubMeshes.Clone();
			a[submesh] = Copy(triangles);
			m_aSubMeshes = a;
		}

		/// <summary>Indices of one sub-mesh (copy).</summary>
		public int[] GetTriangles(int submesh) { return Copy(m_aSubMeshes[submesh]); }

		/// <summary>Area-weighted vertex normals from the triangles (Unity's clockwise front faces).</summary>
		public void RecalculateNormals()
		{
			Vector3[] aN = new Vector3[m_aVertices.Length];
			foreach (int[] aTri in m_aSubMeshes)
			{
				for (int i = 0; i + 2 < aTri.Length; i += 3)
				{
					Vector3 a = m_aVertices[aTri[i]], b = m_aVertices[aTri[i + 1]], c = m_aVertices[aTri[i + 2]];
					Vector3 n = Vector3.Cross(b - a, c - a);
					aN[aTri[i]] += n;
					aN[aTri[i + 1]] += n;
					aN[aTri[i + 2]] += n;
				}
			}
			for (int i = 0; i < aN.Length; i++) aN[i] = aN[i].normalized;
			m_aNormals = aN;
		}

		/// <summary>Bounding box of the vertices (empty box at the origin without vertices).</summary>
		public void RecalculateBounds()
		{
			if (m_aVertices.Length == 0)
			{
				m_kBounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 kMin = m_aVertices[0], kMax = m_aVertices[0];
			foreach (Vector3 v in m_aVertices)
			{
				kMin = Vector3.Min(kMin, v);
				kMax = Vector3.Max(kMax, v);
			}
			m_kBounds = new Bounds((kMin + kMax) * 0.5f, kMax - kMin);
		}

		/// <summary>No-op: there is no GPU layout to optimise.</summary>
		public void Optimize() { }

		/// <summary>Removes all vertex data and indices.</summary>
		public void Clear()
		{
			m_aVertices = new Vector3[0];
			m_aNormals = new Vector3[0];
			m_aTangents = new Vector4[0];
			m_aUV = new Vector2[0];
			m_aUV2 = new Vector2[0];
			m_aBoneWeights = new BoneWeight[0];
			m_aSubMeshes = new int[][] { new int[0] };
			m_kBounds = new Bounds(Vector3.zero, Vector3.zero);
		}
	}
}
