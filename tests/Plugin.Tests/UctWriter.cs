using System;
using System.Collections.Generic;
using System.IO;
using SharpCompress.Compressors.LZMA;
using UnityEngine;

namespace Plugin.Tests
{
	/// <summary>
	/// One bone of a BoneFile (UCT-FORMAT.md §7). Values are the file's: the reader mirrors x, negates
	/// quaternion y/z and turns centimetres into metres.
	/// </summary>
	internal sealed class UctBone
	{
		public uint Id;
		public string Name;
		public int Parent = -1;
		public Quaternion Rotation = Quaternion.identity;
		public Vector3 Position;
		public Vector3 Scale = Vector3.one;
		public bool Deform;
		public Quaternion DeformR = Quaternion.identity;
		public Vector3 DeformT;
		public Vector3 DeformS = Vector3.one;
		public bool Blink;
		public bool BlinkConstraint;
		/// <summary>Blink target bone name; null = none.</summary>
		public string BlinkTarget;
		public Quaternion BlinkOffset = Quaternion.identity;
		public Quaternion BasisR = Quaternion.identity;

		/// <summary>
		/// A chain CtActor → CtmRoot → names[0] → names[1] …, ids 1, 2, 3 …, identity poses.
		/// </summary>
		public static List<UctBone> Chain(params string[] asNames)
		{
			List<UctBone> kBones = new List<UctBone>();
			List<string> kAll = new List<string> { "CtActor", "CtmRoot" };
			kAll.AddRange(asNames);
			for (int i = 0; i < kAll.Count; i++)
				kBones.Add(new UctBone { Id = (uint)(i + 1), Name = kAll[i], Parent = i - 1 });
			return kBones;
		}
	}

	/// <summary>One texture slot of a material. Image null = slot without picture.</summary>
	internal sealed class UctTexture
	{
		public string Type = "Diffuse";
		public uint UVChannel;
		public byte[] Image;
		public int Width;
		public int Height;
	}

	/// <summary>One material. No texture slots = texture-less material.</summary>
	internal sealed class UctMaterial
	{
		public List<UctTexture> Textures = new List<UctTexture> { new UctTexture() };
		public string Effect = "";
		/// <summary>At least 4 floats; [3] is the alpha.</summary>
		public float[] Effects = { 1, 1, 1, 1 };
	}

	/// <summary>One MeshFile (UCT-FORMAT.md §5), ProductID 1.</summary>
	internal sealed class UctMesh
	{
		public string Name;
		public bool Skinned = true;
		public uint Layer;
		/// <summary>Positions in file units (centimetres, x mirrored by the reader).</summary>
		public Vector3[] Positions;
		/// <summary>Triangle indices into the Unity vertices (multiple of 3).</summary>
		public int[] Indices;
		public Quaternion BasisR = Quaternion.identity;
		public Vector3 BasisT;
		public Vector3 BasisS = Vector3.one;
		/// <summary>Skinned: the bone names this mesh uses (must be BoneFile names).</summary>
		public string[] Bones;
		/// <summary>Skinned: per bone the bind-pose translation (RTSUD P, file units); null = zero.</summary>
		public Vector3[] BindT;
		/// <summary>Skinned: per position up to 4 (index into Bones, weight); null = all on bone 0.</summary>
		public (byte Bone, float Weight)[][] Weights;
		/// <summary>Rigid: id of the bone the mesh hangs on.</summary>
		public uint RefBone;
		public List<UctMaterial> Materials = new List<UctMaterial> { new UctMaterial() };
		/// <summary>Cumulative triangle end counts of all materials but the last.</summary>
		public uint[] MaterialEnds = new uint[0];
		/// <summary>UV channel 0, one per Unity vertex; null = zeros.</summary>
		public Vector2[] UV;
		/// <summary>Blink morph maps (key position → value position); null = none. Skinned only.</summary>
		public List<Dictionary<int, int>> Blink;
		/// <summary>Connect destination mesh and map (src position → dst position); null = none. Skinned only.</summary>
		public string ConnectTo;
		public Dictionary<int, int> Connect;

		/// <summary>A 1 × 1 quad (4 positions, 2 triangles), skinned on one bone.</summary>
		public static UctMesh Quad(string sName, string sBone)
		{
			return new UctMesh
			{
				Name = sName,
				Bones = new[] { sBone },
				Positions = new[] { new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 100, 0), new Vector3(0, 100, 0) },
				Indices = new[] { 0, 1, 2, 0, 2, 3 },
				UV = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
			};
		}
	}

	/// <summary>One node of a MotionFile, listed depth-first pre-order.</summary>
	internal sealed class UctNode
	{
		public int Uid;
		public string Name;
		/// <summary>Index of the parent node; -1 for node 0 ("Actor").</summary>
		public int Parent = -1;
		/// <summary>Channel ids: 0 Quaternion, 1-3 Rx-Rz, 4-6 Tx-Tz, 7-9 Sx-Sz, 10 Stretch, 11 Determinate.</summary>
		public byte[] Channels = new byte[0];
		/// <summary>0x04 inherit rotation, 0x02 translation, 0x01 scale.</summary>
		public byte Flags;
		public float[] OffsetT, OffsetR, OffsetS, OffsetQ, OffsetU;
		public float? OffsetD;
		/// <summary>Blink weights of this node; null = none.</summary>
		public float[] Blink;
		/// <summary>Key records: frame index then the channel values (padded with 0 to the reader's size).</summary>
		public List<int[]> Records = new List<int[]>();
	}

	/// <summary>One MotionFile (UCT-FORMAT.md §6), ProductID 1, no SpriteRTS block.</summary>
	internal sealed class UctMotion
	{
		public byte UpAxis = 0x02;
		public List<UctNode> Nodes = new List<UctNode>();
		public int FrameCount;
		/// <summary>Stored frame time; the reader doubles it.</summary>
		public float FrameTime = 1f / 60f;
	}

	/// <summary>
	/// Writes the .uct* files the runtime reads (UCT-FORMAT.md): little-endian primitives, sub-files,
	/// ACTOR/MOTION/AUDIO blocks, a METADATA trailer of edition 4 whose supplement does not validate,
	/// and the LZMA-alone container.
	/// </summary>
	internal sealed class UctWriter
	{
		private readonly MemoryStream m_kStream = new MemoryStream();
		private readonly BinaryWriter m_kOut;

		public UctWriter()
		{
			m_kOut = new BinaryWriter(m_kStream);
		}

		public byte[] ToArray()
		{
			m_kOut.Flush();
			return m_kStream.ToArray();
		}

		// Primitives ---------------------------------------------------------
		public UctWriter Byte(byte n) { m_kOut.Write(n); return this; }
		public UctWriter Bool(bool b) { m_kOut.Write((byte)(b ? 1 : 0)); return this; }
		public UctWriter Int(int n) { m_kOut.Write(n); return this; }
		public UctWriter UInt(uint n) { m_kOut.Write(n); return this; }
		public UctWriter Float(float f) { m_kOut.Write(f); return this; }
		public UctWriter Chars(string s) { foreach (char c in s) m_kOut.Write((byte)c); return this; }
		public UctWriter Str32(string s) { return Int(s.Length).Chars(s); }
		public UctWriter Str8(string s) { return Byte((byte)s.Length).Chars(s); }
		public UctWriter Bytes(byte[] a) { m_kOut.Write(a); return this; }
		public UctWriter Blob(byte[] a) { return Int(a.Length).Bytes(a); }
		public UctWriter Vec2(Vector2 v) { return Float(v.x).Float(v.y); }
		public UctWriter Vec3(Vector3 v) { return Float(v.x).Float(v.y).Float(v.z); }
		public UctWriter Quat(Quaternion q) { return Float(q.x).Float(q.y).Float(q.z).Float(q.w); }
		public UctWriter Floats(float[] a) { foreach (float f in a) Float(f); return this; }

		private UctWriter Header(string sMagic, uint uSVersion)
		{
			return Chars(sMagic).UInt(1).UInt(uSVersion).Byte(1);
		}

		private UctWriter Identity4x4()
		{
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					Float(r == c ? 1 : 0);
			return this;
		}

		// Sub-files ----------------------------------------------------------
		public static byte[] BoneFile(IList<UctBone> kBones)
		{
			UctWriter w = new UctWriter().Header("BoneFile", 0).UInt((uint)kBones.Count);
			foreach (UctBone b in kBones)
			{
				w.UInt(b.Id).Str32(b.Name).Int(b.Parent).Quat(b.Rotation).Vec3(b.Position).Vec3(b.Scale);
				w.Bool(b.Deform);
				if (b.Deform)
					w.Quat(b.DeformR).Vec3(b.DeformT).Vec3(b.DeformS);
				w.Bool(b.Blink);
				if (b.Blink)
					w.Bool(b.BlinkConstraint).Str32(b.BlinkTarget ?? "").Quat(b.BlinkOffset);
				w.Quat(b.BasisR);
			}
			return w.ToArray();
		}

		public static byte[] MeshFile(UctMesh m)
		{
			int nVerts = m.Positions.Length;
			UctWriter w = new UctWriter().Header("MeshFile", 0).Str32(m.Name).Bool(m.Skinned).UInt(m.Layer);
			w.UInt((uint)m.Positions.Length).UInt(0).UInt((uint)m.Indices.Length).UInt((uint)nVerts).UInt(0);
			w.Quat(m.BasisR).Vec3(m.BasisT).Vec3(m.BasisS);
			foreach (Vector3 p in m.Positions)
				w.Vec3(p);
			for (int i = 0; i < nVerts; i++)
				w.Int(i);
			foreach (int n in m.Indices)
				w.Int(n);
			if (m.Skinned)
			{
				w.UInt((uint)m.Bones.Length).Identity4x4();
				for (int k = 0; k < m.Bones.Length; k++)
				{
					// bone pose, then an RTSUD of identity rotation and scale: R, P, S, Q, f
					w.Str8(m.Bones[k]).Identity4x4();
					w.Quat(Quaternion.identity).Vec3(m.BindT != null ? m.BindT[k] : Vector3.zero).Vec3(Vector3.one).Quat(Quaternion.identity).Float(1);
				}
				for (int i = 0; i < m.Positions.Length; i++)
				{
					(byte Bone, float Weight)[] aW = m.Weights != null ? m.Weights[i] : new[] { ((byte)0, 1f) };
					w.Byte((byte)aW.Length);
					foreach ((byte Bone, float Weight) k in aW)
						w.Byte(k.Bone).Float(k.Weight);
				}
			}
			else
			{
				w.UInt(m.RefBone);
			}
			w.Bool(true).UInt((uint)m.Materials.Count);
			foreach (UctMaterial kMat in m.Materials)
			{
				w.Int(kMat.Textures.Count);
				if (kMat.Textures.Count == 0)
					continue;
				foreach (UctTexture t in kMat.Textures)
				{
					w.Bool(t.Image != null).UInt(t.UVChannel).Str32(t.Type);
					if (t.Image != null)
						w.Int(t.Width).Int(t.Height).Blob(t.Image);
				}
				w.Str8(kMat.Effect).Byte((byte)kMat.Effects.Length).Floats(kMat.Effects);
			}
			foreach (uint uEnd in m.MaterialEnds)
				w.UInt(uEnd);
			w.Int(1);
			for (int i = 0; i < nVerts; i++)
				w.Vec2(m.UV != null ? m.UV[i] : Vector2.zero);
			w.Bool(m.Blink != null);
			if (m.Blink != null)
			{
				w.Int(m.Blink.Count);
				foreach (Dictionary<int, int> kMap in m.Blink)
				{
					w.Int(kMap.Count);
					foreach (KeyValuePair<int, int> kv in kMap)
						w.Int(kv.Key).Int(kv.Value);
				}
			}
			w.Bool(m.ConnectTo != null);
			if (m.ConnectTo != null)
			{
				w.Str32(m.ConnectTo).Int(m.Connect.Count);
				foreach (KeyValuePair<int, int> kv in m.Connect)
					w.Int(kv.Key).Int(kv.Value);
			}
			return w.ToArray();
		}

		public static byte[] MotionFile(UctMotion kMotion)
		{
			UctWriter w = new UctWriter().Header("MotionFile", 0).Byte(kMotion.UpAxis);
			List<UctNode> kNodes = kMotion.Nodes;
			for (int i = 0; i < kNodes.Count; i++)
			{
				UctNode n = kNodes[i];
				w.Int(n.Uid).Str8(n.Name);
				w.Opt(n.OffsetT).Opt(n.OffsetR).Opt(n.OffsetS).Opt(n.OffsetQ).Opt(n.OffsetU);
				w.Opt(n.OffsetD.HasValue ? new[] { n.OffsetD.Value } : null);
				w.Byte((byte)n.Channels.Length).Bytes(n.Channels).Byte(n.Flags);
				w.Bool(n.Blink != null);
				if (n.Blink != null)
					w.UInt((uint)n.Blink.Length).UInt(1).UInt(0).UInt((uint)n.Blink.Length).Floats(n.Blink);
				w.Byte((byte)kNodes.FindAll(k => k.Parent == i).Count);
			}
			w.Chars("M").Int(kMotion.FrameCount).Float(kMotion.FrameTime);
			foreach (UctNode n in kNodes)
			{
				int nInts = RecordBytes(n.Channels) / 4 + 1;
				w.UInt((uint)n.Records.Count);
				foreach (int[] aRecord in n.Records)
					for (int k = 0; k < nInts; k++)
						w.Int(k < aRecord.Length ? aRecord[k] : 0);
			}
			return w.ToArray();
		}

		/// <summary>Key bytes of one record as the reader counts them (CTNode.CountKeyBytes).</summary>
		private static int RecordBytes(byte[] aChannels)
		{
			int n = 0;
			foreach (byte c in aChannels)
				n += c == 0 || c == 10 ? 16 : c == 11 ? 1 : 4;
			return n;
		}

		private UctWriter Opt(float[] a)
		{
			Bool(a != null);
			return a != null ? Floats(a) : this;
		}

		// Blocks -------------------------------------------------------------
		public UctWriter ActorBlock(string sName, IList<UctBone> kBones, IList<UctMesh> kMeshes)
		{
			Str32("CT7Actor").Str32(sName).Int(1 + kMeshes.Count).Blob(BoneFile(kBones));
			foreach (UctMesh m in kMeshes)
				Blob(MeshFile(m));
			return this;
		}

		/// <summary>MOTION block; null writes the empty string that means "no motion".</summary>
		public UctWriter MotionBlock(string sName, UctMotion kMotion)
		{
			if (kMotion == null)
				return Int(0);
			return Str32("CT7Motion").Int(kMotion.FrameCount).Str32(sName).Blob(MotionFile(kMotion));
		}

		/// <summary>AUDIO block with an MP3 payload; null writes "no audio".</summary>
		public UctWriter AudioBlock(byte[] aMp3)
		{
			if (aMp3 == null)
				return Int(0);
			return Str32("CT7Audio").UInt((uint)aMp3.Length).Bytes(aMp3);
		}

		/// <summary>
		/// METADATA trailer: edition 4, target 2, and a supplement that does not validate (no key is made).
		/// </summary>
		public UctWriter Trailer()
		{
			Byte(0).Int(0x01010000).Byte(0).Int(4);
			Byte(0).Int(0x01020000).Byte(0).Int(2);
			return Byte(0).Int(0x01030000).Str32("UNSIGNED-TEST");
		}

		// Files --------------------------------------------------------------
		/// <summary>LZMA-alone container: 5 property bytes, int64 size, raw stream.</summary>
		public static byte[] Compress(byte[] aBody)
		{
			MemoryStream kRaw = new MemoryStream();
			LzmaStream kLzma = new LzmaStream(new LzmaEncoderProperties(), false, kRaw);
			kLzma.Write(aBody, 0, aBody.Length);
			kLzma.Dispose();
			return new UctWriter().Bytes(kLzma.Properties).Bytes(BitConverter.GetBytes((long)aBody.Length)).Bytes(kRaw.ToArray()).ToArray();
		}

		public static byte[] Model(string sActor, IList<UctBone> kBones, IList<UctMesh> kMeshes)
		{
			return Compress(new UctWriter().ActorBlock(sActor, kBones, kMeshes).Trailer().ToArray());
		}

		public static byte[] Project(string sProject, UctMesh kBackground, string sActor, IList<UctBone> kBones,
			IList<UctMesh> kMeshes, UctMotion kMotion, byte[] aMp3)
		{
			UctWriter w = new UctWriter().Str32("CT7Project").Str32(sProject).Floats(new float[] { 1, 0, 0, 0 }).Bool(false);
			w.Blob(MeshFile(kBackground)).ActorBlock(sActor, kBones, kMeshes).MotionBlock(sProject, kMotion).AudioBlock(aMp3).Trailer();
			return Compress(w.ToArray());
		}

		/// <summary>.uctMotion / .uctIdle.</summary>
		public static byte[] Motion(string sName, UctMotion kMotion)
		{
			return Compress(new UctWriter().MotionBlock(sName, kMotion).Trailer().ToArray());
		}

		public static byte[] Script(string sName, UctMotion kMotion, byte[] aMp3)
		{
			return Compress(new UctWriter().MotionBlock(sName, kMotion).AudioBlock(aMp3).Trailer().ToArray());
		}
	}
}
