using System;
using System.Collections.Generic;
using UnityEngine;

namespace Plugin.Tests
{
	/// <summary>
	/// The full face rig the editor's post-load step (CUnityGUIFunction.LoadingCTModelPostProcess) and the face
	/// components (CTMouseLookAt, RLBlinkControl, RLBlinkMorphControl, RLConnectControl, CTPluginAPI) look up by
	/// name, written as .uct files through UctWriter. Geometry is given in metres in CtmRoot space: y up, the face
	/// looks along +z, the actor's left eye at x = −0.032. CtActor carries a +90° turn about x that undoes the
	/// actor's own −90° (set by the loader), so CtmRoot space is the actor's world space.
	/// Skinned meshes: Face (50 × 43 grid, 2150 vertices; blink morph on both eyes), Make_up (connected to Face),
	/// Eyelash_front/back_left/right, Throat, Eye_Mask_L/R, Mouth_Mask. Rigid meshes on bones of the same name:
	/// Eyeball_L/R, Eyeball_white_L/R, Eyeball_light_L/R, Teeth_up, Teeth_down. The upper eyelid bones blink
	/// toward the lower ones. The motion "talk" nods the head, opens the jaw and blinks over FrameCount frames.
	/// </summary>
	internal static class FaceRig
	{
		/// <summary>Actor name in the ACTOR block (the editor renames the actor after the file).</summary>
		public const string ActorName = "FaceRig";
		public const int FrameCount = 5;
		public const int FaceColumns = 50, FaceRows = 43;
		public const string HeadPath = "CtActor/CtmRoot/BoneRoot/LowerTorso/UpperTorso/Neck/Head";
		public const string FacialPath = HeadPath + "/Bone_Connect/Bone_Facial";

		/// <summary>Blink weight per frame (also the nod and jaw amount).</summary>
		private static readonly float[] s_aWave = { 0f, 0.5f, 1f, 0.5f, 0f };
		private static readonly string[] s_aFaceBones = { "Head", "Bone_Jaw01", "Bone_Eyelid-L-Up", "Bone_Eyelid-L-Down", "Bone_Eyelid-R-Up", "Bone_Eyelid-R-Down" };
		private static byte[] s_aSkin, s_aWhite, s_aIris, s_aDark;

		// Files ------------------------------------------------------------------
		/// <summary>.uctProject: background, the rig, the talk motion (clip sProject + "_motion") and the MP3 (null = none).</summary>
		public static byte[] Project(string sProject, byte[] aMp3)
		{
			UctMesh kBackground = UctMesh.Quad("Background", null);
			kBackground.Skinned = false;
			kBackground.Materials = new List<UctMaterial> { Mat(Tex("Diffuse", Skin())) };
			return UctWriter.Project(sProject, kBackground, ActorName, Bones(), Meshes(), Talk(), aMp3);
		}

		/// <summary>.uctModel of the rig (refused by GetCTActor: the trailer does not validate).</summary>
		public static byte[] Model()
		{
			return UctWriter.Model(ActorName, Bones(), Meshes());
		}

		/// <summary>.uctMotion / .uctIdle with the talk motion.</summary>
		public static byte[] Motion(string sName)
		{
			return UctWriter.Motion(sName, Talk());
		}

		/// <summary>.uctScript with the talk motion and the MP3 (null = none).</summary>
		public static byte[] Script(string sName, byte[] aMp3)
		{
			return UctWriter.Script(sName, Talk(), aMp3);
		}

		// Bones ------------------------------------------------------------------
		/// <summary>Bone table: name, parent, position in CtmRoot space (metres). Parents come first.</summary>
		private static List<(string Name, string Parent, Vector3 Pos)> Table()
		{
			List<(string, string, Vector3)> k = new List<(string, string, Vector3)>
			{
				("BoneRoot", "CtmRoot", Vector3.zero), ("LowerTorso", "BoneRoot", new Vector3(0f, 0.05f, 0f)),
				("UpperTorso", "LowerTorso", new Vector3(0f, 0.2f, 0f)), ("Neck", "UpperTorso", new Vector3(0f, 0.35f, 0f)),
				("Head", "Neck", new Vector3(0f, 0.42f, 0f)), ("Bone_Connect", "Head", new Vector3(0f, 0.42f, 0f)),
				("Bone_Facial", "Bone_Connect", new Vector3(0f, 0.5f, 0.03f)),
			};
			// side, eyelid up/down points, inner/outer eye corners, three eyebrow points
			string[][] aSides = { new[] { "L", "82", "83", "29", "32", "53", "54", "55" }, new[] { "R", "84", "85", "35", "38", "56", "57", "58" } };
			foreach (string[] a in aSides)
			{
				float s = a[0] == "L" ? -1f : 1f;
				Vector3 e = Eye(a[0]);
				string sEye = "Bone_Eye-" + a[0], sUp = "Bone_Eyelid-" + a[0] + "-Up", sDown = "Bone_Eyelid-" + a[0] + "-Down", sBrow = "Bone_Eyebrows-" + a[0];
				k.Add((sEye, "Bone_Facial", e));
				k.Add(("Eyeball_" + a[0], sEye, e));
				k.Add(("Eyeball_white_" + a[0], sEye, e));
				k.Add(("Eyeball_light_" + a[0], sEye, e));
				k.Add((sUp, sEye, e + new Vector3(0f, 0.012f, 0.012f)));
				k.Add(("CP_" + a[1], sUp, e + new Vector3(0f, 0.012f, 0.014f)));
				k.Add((sDown, sEye, e + new Vector3(0f, -0.012f, 0.012f)));
				k.Add(("CP_" + a[2], sDown, e + new Vector3(0f, -0.012f, 0.014f)));
				k.Add(("CP_" + a[3], sEye, e + new Vector3(-s * 0.014f, 0f, 0.008f)));
				k.Add(("CP_" + a[4], sEye, e + new Vector3(s * 0.014f, 0f, 0.008f)));
				k.Add((sBrow, sEye, e + new Vector3(0f, 0.028f, 0.022f)));
				k.Add(("CP_" + a[5], sBrow, e + new Vector3(-s * 0.012f, 0.028f, 0.022f)));
				k.Add(("CP_" + a[6], sBrow, e + new Vector3(0f, 0.031f, 0.022f)));
				k.Add(("CP_" + a[7], sBrow, e + new Vector3(s * 0.012f, 0.028f, 0.022f)));
			}
			k.Add(("Bone_Supramaxilla", "Bone_Facial", new Vector3(0f, 0.46f, 0.05f)));
			k.Add(("Bone_Lip-Up", "Bone_Supramaxilla", new Vector3(0f, 0.455f, 0.08f)));
			k.Add(("CP_21", "Bone_Lip-Up", new Vector3(0f, 0.455f, 0.085f)));
			k.Add(("CP_07", "Bone_Lip-Up", new Vector3(0.02f, 0.452f, 0.078f)));
			k.Add(("Teeth_up", "Bone_Supramaxilla", new Vector3(0f, 0.452f, 0.06f)));
			k.Add(("Bone_Jaw_offset", "Bone_Facial", new Vector3(0f, 0.47f, 0f)));
			k.Add(("Bone_Jaw01", "Bone_Jaw_offset", new Vector3(0f, 0.47f, 0f)));
			k.Add(("Teeth_down", "Bone_Jaw01", new Vector3(0f, 0.436f, 0.06f)));
			return k;
		}

		/// <summary>Centre of the "L" or "R" eye.</summary>
		private static Vector3 Eye(string sSide)
		{
			return new Vector3(sSide == "L" ? -0.032f : 0.032f, 0.53f, 0.06f);
		}

		private static Vector3 World(string sBone)
		{
			return Table().Find(b => b.Name == sBone).Pos;
		}

		/// <summary>Unity metres → file units (centimetres, x mirrored: the reader negates x and scales by 0.01).</summary>
		private static Vector3 F(Vector3 v)
		{
			return new Vector3(-v.x * 100f, v.y * 100f, v.z * 100f);
		}

		/// <summary>CtActor, CtmRoot and the table; ids = index + 1; the upper eyelids blink toward the lower ones.</summary>
		public static List<UctBone> Bones()
		{
			List<UctBone> kBones = UctBone.Chain();
			kBones[0].Rotation = new Quaternion(0.70710678f, 0f, 0f, 0.70710678f);
			List<string> kNames = new List<string> { "CtActor", "CtmRoot" };
			Dictionary<string, Vector3> kPos = new Dictionary<string, Vector3> { { "CtmRoot", Vector3.zero } };
			foreach ((string Name, string Parent, Vector3 Pos) b in Table())
			{
				UctBone k = new UctBone { Id = (uint)(kNames.Count + 1), Name = b.Name, Parent = kNames.IndexOf(b.Parent), Position = F(b.Pos - kPos[b.Parent]) };
				if (b.Name.StartsWith("Bone_Eyelid-") && b.Name.EndsWith("-Up"))
				{
					k.Blink = true;
					k.BlinkTarget = b.Name.Replace("-Up", "-Down");
				}
				kBones.Add(k);
				kNames.Add(b.Name);
				kPos[b.Name] = b.Pos;
			}
			return kBones;
		}

		// Meshes -----------------------------------------------------------------
		public static List<UctMesh> Meshes()
		{
			List<UctMesh> k = new List<UctMesh> { Face(), Makeup() };
			foreach (string sSide in new[] { "L", "R" })
			{
				Vector3 e = Eye(sSide);
				string sLash = sSide == "L" ? "_left" : "_right";
				k.Add(Skinned("Eyelash_front" + sLash, new[] { "Bone_Eyelid-" + sSide + "-Up" }, Grid(6, 2, (c, r) => Surface(e.x - 0.013f + c * 0.0052f, 0.543f + r * 0.004f, 0.001f)), Mat(Tex("Diffuse", Dark()), Tex("Opacity", White()))));
				k.Add(Skinned("Eyelash_back" + sLash, new[] { "Bone_Eyelid-" + sSide + "-Down" }, Grid(6, 2, (c, r) => Surface(e.x - 0.013f + c * 0.0052f, 0.513f + r * 0.004f, 0.001f)), Mat(Tex("Diffuse", Dark()), Tex("Opacity", White()))));
				k.Add(Skinned("Eye_Mask_" + sSide, new[] { "Head" }, Dome(Surface(e.x, e.y, 0.0005f), 0.013f, 0.01f, 0f, 1, 90f), new UctMaterial { Textures = new List<UctTexture>() }));
				UctMaterial kEye = Mat(Tex("Diffuse", White()), Tex("Opacity", White()));
				k.Add(Rigid("Eyeball_white_" + sSide, Dome(Vector3.zero, 0.012f, 0.012f, 0.012f, 3, 90f), kEye));
				k.Add(Rigid("Eyeball_" + sSide, Dome(Vector3.zero, 0.0121f, 0.0121f, 0.0121f, 2, 25f), Mat(Tex("Diffuse", Iris()), Tex("Opacity", Skin()))));
				k.Add(Rigid("Eyeball_light_" + sSide, Dome(Vector3.zero, 0.0122f, 0.0122f, 0.0122f, 1, 8f), kEye));
			}
			// shared positions, as the authoring tool writes them (ExtendMasks adds a skirt after the vertices)
			k.Add(Skinned("Throat", new[] { "Head" }, Dome(new Vector3(0f, 0.445f, 0.04f), 0.015f, 0.01f, 0f, 1, 90f), Mat(Tex("Diffuse", Dark()))));
			k.Add(Skinned("Mouth_Mask", new[] { "Head" }, Dome(Surface(0f, 0.445f, 0.0005f), 0.022f, 0.007f, 0f, 1, 90f), new UctMaterial { Textures = new List<UctTexture>() }));
			// teeth: a curved band whose front (max z) is at the bone
			Func<int, int, Vector3> Band(float fY0) => (c, r) =>
			{
				double a = (c - 3) * Math.PI / 9.0;
				return new Vector3(0.02f * (float)Math.Sin(a), fY0 + r * 0.008f, 0.02f * ((float)Math.Cos(a) - 1f));
			};
			k.Add(Rigid("Teeth_up", Grid(7, 2, Band(-0.008f)), Mat(Tex("Diffuse", White()))));
			k.Add(Rigid("Teeth_down", Grid(7, 2, Band(0f)), Mat(Tex("Diffuse", White()))));
			return k;
		}

		/// <summary>Point of the face surface (plus a lift along z).</summary>
		private static Vector3 Surface(float x, float y, float fLift)
		{
			return new Vector3(x, y, 0.09f - 3f * x * x - 0.8f * (y - 0.5f) * (y - 0.5f) + fLift);
		}

		private static Vector3 FacePoint(int nCol, int nRow)
		{
			return Surface(-0.08f + nCol * 0.16f / (FaceColumns - 1), 0.36f + nRow * 0.28f / (FaceRows - 1), 0f);
		}

		/// <summary>
		/// Face vertex index of grid point n (row-major): four points in front of the left eye take the indices
		/// AdjustEyePosition reads (CUnityGUIFunction: 1387, 963, 1410, 940), so its rays meet the eye white.
		/// </summary>
		private static int Label(int n)
		{
			int[] aFrom = { 1263, 1266, 1313, 1316 }, aTo = { 1387, 963, 1410, 940 };
			int i = Array.IndexOf(aFrom, n), j = Array.IndexOf(aTo, n);
			return i >= 0 ? aTo[i] : j >= 0 ? aFrom[j] : n;
		}

		private static UctMesh Face()
		{
			(Vector3[] P, int[] T, Vector2[] UV) g = Grid(FaceColumns, FaceRows, FacePoint, Label);
			UctMesh m = Skinned("Face", s_aFaceBones, g, Mat(Tex("Diffuse", Skin()), Tex("Opacity", White())));
			m.Weights = new (byte, float)[g.P.Length][];
			for (int i = 0; i < g.P.Length; i++)
			{
				Vector3 p = g.P[i];
				byte nBone = (byte)(p.y < 0.445f ? 1 : 0);
				for (int s = 0; s < 2; s++)
				{
					Vector3 d = p - Eye(s == 0 ? "L" : "R");
					if (d.x * d.x + d.y * d.y < 0.016f * 0.016f)
						nBone = (byte)(2 + 2 * s + (d.y >= 0f ? 0 : 1));
				}
				m.Weights[i] = new[] { (nBone, 1f) };
			}
			// blink morph: per eye, the upper-lid row (y 0.54) closes onto the lower-lid row (y 0.52)
			m.Blink = new List<Dictionary<int, int>>();
			foreach (int nCentre in new[] { 15, 34 })
			{
				Dictionary<int, int> kMap = new Dictionary<int, int>();
				for (int c = nCentre - 2; c <= nCentre + 2; c++)
					kMap[Label(27 * FaceColumns + c)] = Label(24 * FaceColumns + c);
				m.Blink.Add(kMap);
			}
			return m;
		}

		/// <summary>Make-up over the cheeks (face grid rows 14-22, columns 10-39), connected to the Face points under it.</summary>
		private static UctMesh Makeup()
		{
			UctMesh m = Skinned("Make_up", new[] { "Head" }, Grid(30, 9, (c, r) => FacePoint(c + 10, r + 14) + new Vector3(0f, 0f, 0.0003f)), Mat(Tex("Diffuse", Skin()), Tex("Opacity", White())));
			m.ConnectTo = "Face";
			m.Connect = new Dictionary<int, int>();
			for (int i = 0; i < m.Positions.Length; i++)
				m.Connect[i] = Label((i / 30 + 14) * FaceColumns + i % 30 + 10);
			return m;
		}

		// Geometry ---------------------------------------------------------------
		/// <summary>Grid of nCols × nRows points (index = label(row-major)); triangles face +z when x grows with the column and y with the row.</summary>
		private static (Vector3[], int[], Vector2[]) Grid(int nCols, int nRows, Func<int, int, Vector3> Pos, Func<int, int> Label = null)
		{
			Label = Label ?? (n => n);
			Vector3[] aP = new Vector3[nCols * nRows];
			Vector2[] aUV = new Vector2[aP.Length];
			List<int> kT = new List<int>();
			for (int r = 0; r < nRows; r++)
				for (int c = 0; c < nCols; c++)
				{
					int n = r * nCols + c;
					aP[Label(n)] = Pos(c, r);
					aUV[Label(n)] = new Vector2(c / (nCols - 1f), r / (nRows - 1f));
					if (c + 1 < nCols && r + 1 < nRows)
						kT.AddRange(new[] { Label(n), Label(n + 1), Label(n + nCols), Label(n + 1), Label(n + nCols + 1), Label(n + nCols) });
				}
			return (aP, kT.ToArray(), aUV);
		}

		/// <summary>
		/// Ellipsoid cap around +z: a centre point and nRings rings of 12 points up to fMaxAngle degrees from the axis
		/// (rz = 0 gives a flat disc); triangles face +z.
		/// </summary>
		private static (Vector3[], int[], Vector2[]) Dome(Vector3 c, float rx, float ry, float rz, int nRings, float fMaxAngle)
		{
			const int nSeg = 12;
			List<Vector3> kP = new List<Vector3> { c + new Vector3(0f, 0f, rz) };
			List<Vector2> kUV = new List<Vector2> { new Vector2(0.5f, 0.5f) };
			List<int> kT = new List<int>();
			for (int i = 1; i <= nRings; i++)
			{
				double t = i * fMaxAngle / nRings * Math.PI / 180.0;
				for (int j = 0; j < nSeg; j++)
				{
					double p = j * 2.0 * Math.PI / nSeg;
					float x = (float)(Math.Sin(t) * Math.Cos(p)), y = (float)(Math.Sin(t) * Math.Sin(p));
					kP.Add(c + new Vector3(rx * x, ry * y, rz * (float)Math.Cos(t)));
					kUV.Add(new Vector2(0.5f + 0.5f * x, 0.5f + 0.5f * y));
					int a = 1 + (i - 1) * nSeg + j, b = 1 + (i - 1) * nSeg + (j + 1) % nSeg;
					if (i == 1)
						kT.AddRange(new[] { 0, a, b });
					else
						kT.AddRange(new[] { a - nSeg, a, b, a - nSeg, b, b - nSeg });
				}
			}
			return (kP.ToArray(), kT.ToArray(), kUV.ToArray());
		}

		/// <summary>Skinned mesh under CtmRoot; positions in CtmRoot space, bind poses from the bones' positions; all on bone 0.</summary>
		private static UctMesh Skinned(string sName, string[] asBones, (Vector3[] P, int[] T, Vector2[] UV) g, UctMaterial kMat)
		{
			UctMesh m = Rigid(sName, g, kMat);
			m.Skinned = true;
			m.Bones = asBones;
			m.BindT = Array.ConvertAll(asBones, b => F(-World(b)));
			return m;
		}

		/// <summary>Rigid mesh hanging on the bone of the same name; positions local to that bone.</summary>
		private static UctMesh Rigid(string sName, (Vector3[] P, int[] T, Vector2[] UV) g, UctMaterial kMat)
		{
			int[] aT = (int[])g.T.Clone();
			// the reader swaps the first two indices of every triangle: write them swapped
			for (int i = 0; i < aT.Length; i += 3)
				(aT[i], aT[i + 1]) = (aT[i + 1], aT[i]);
			int nBone = Table().FindIndex(b => b.Name == sName);
			return new UctMesh
			{
				Name = sName, Skinned = false, RefBone = (uint)(nBone + 3), Positions = Array.ConvertAll(g.P, F), Indices = aT, UV = g.UV,
				Materials = new List<UctMaterial> { kMat },
			};
		}

		// Materials --------------------------------------------------------------
		private static UctMaterial Mat(params UctTexture[] aTextures)
		{
			return new UctMaterial { Textures = new List<UctTexture>(aTextures) };
		}

		private static UctTexture Tex(string sType, byte[] aPng)
		{
			return new UctTexture { Type = sType, Image = aPng, Width = 4, Height = 4 };
		}

		private static byte[] Skin() { return s_aSkin = s_aSkin ?? Png(new Color32(230, 190, 160, 255)); }
		private static byte[] White() { return s_aWhite = s_aWhite ?? Png(new Color32(245, 245, 245, 255)); }
		private static byte[] Iris() { return s_aIris = s_aIris ?? Png(new Color32(60, 90, 160, 255)); }
		private static byte[] Dark() { return s_aDark = s_aDark ?? Png(new Color32(30, 20, 20, 255)); }

		/// <summary>A 4 × 4 PNG of one colour (encoded by the stand-in's Texture2D).</summary>
		private static byte[] Png(Color32 c)
		{
			Texture2D t = new Texture2D(4, 4);
			t.SetPixels32(new[] { c, c, c, c, c, c, c, c, c, c, c, c, c, c, c, c });
			return t.EncodeToPNG();
		}

		// Motion -----------------------------------------------------------------
		/// <summary>
		/// Node tree Actor → BoneRoot → … → Head (nods, Rx Ry Rz) → Bone_Connect → Bone_Facial → Bone_Eye-L/R →
		/// Bone_Eyelid-L/R-Up (Tx Ty Tz at rest, blink weights 0, .5, 1, .5, 0) and Bone_Jaw_offset → Bone_Jaw01 (opens, Rx).
		/// One record per node and frame.
		/// </summary>
		public static UctMotion Talk()
		{
			UctMotion kMotion = new UctMotion { FrameCount = FrameCount };
			Func<string, int, byte[], Func<int, int[]>, int> Add = (sName, nParent, aChannels, Values) =>
			{
				UctNode n = new UctNode { Uid = kMotion.Nodes.Count + 1, Name = sName, Parent = nParent, Channels = aChannels };
				for (int f = 0; f < FrameCount; f++)
				{
					List<int> kRecord = new List<int> { f };
					kRecord.AddRange(Values(f));
					n.Records.Add(kRecord.ToArray());
				}
				kMotion.Nodes.Add(n);
				return kMotion.Nodes.Count - 1;
			};
			byte[] aNone = new byte[0];
			Func<int, int[]> None = f => new int[0];
			int nNode = Add("Actor", -1, aNone, None);
			foreach (string sName in new[] { "BoneRoot", "LowerTorso", "UpperTorso", "Neck" })
				nNode = Add(sName, nNode, aNone, None);
			int nFacial = Add("Bone_Facial", Add("Bone_Connect", Add("Head", nNode, new byte[] { 1, 2, 3 }, f => new[] { (int)(80000 * s_aWave[f]), 0, 0 }), aNone, None), aNone, None);
			foreach (string sSide in new[] { "L", "R" })
			{
				int nLid = Add("Bone_Eyelid-" + sSide + "-Up", Add("Bone_Eye-" + sSide, nFacial, aNone, None), new byte[] { 4, 5, 6 }, f => new[] { 0, 12000, 12000 });
				kMotion.Nodes[nLid].Blink = (float[])s_aWave.Clone();
			}
			Add("Bone_Jaw01", Add("Bone_Jaw_offset", nFacial, aNone, None), new byte[] { 1 }, f => new[] { (int)(120000 * s_aWave[f]) });
			return kMotion;
		}
	}
}
