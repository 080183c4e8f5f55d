/*
 * Feeds byte files built by UctWriter to CTToolKit and its bone, mesh and motion readers, then
 * checks the scene objects, clips and materials they produce, or that nothing is produced when a
 * file or the play state is refused. HeadTurn and Face are shared fixtures: a two-node motion and
 * a skinned quad bound to the bone "Head" that UctBone.Chain("Head") supplies. Every test shares
 * the "Scene" collection and the assembly turns off test parallelization, so only one test at a
 * time touches the global scene. Tests that create objects destroy them in finally blocks, so
 * GameObject.Find checks in a later test do not see another test's leftovers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NorviVel;
using RLCompression;
using UnityEngine;
using Xunit;
using ZendaNix;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
	/// <summary>
	/// The runtime load path (CTToolKit and its readers) on files written by UctWriter.
	/// All tests that touch the stand-in's global scene share this collection.
	/// </summary>
	[Collection("Scene")]
	public class ToolKitTests
	{
		/// <summary>
		/// A callback that draws nothing, so the loaders can report progress during a test without
		/// an editor progress bar.
		/// </summary>
		private static readonly DrawProgressBar s_kNoBar = (sInfo, fProgress) => { };

		/// <summary>Node "Actor" plus "Head" turning 0°, 10°, 20° about x over 3 frames.</summary>
		private static UctMotion HeadTurn()
		{
			UctNode kActor = new UctNode { Uid = 1, Name = "Actor" };
			UctNode kHead = new UctNode { Uid = 2, Name = "Head", Parent = 0, Channels = new byte[] { 1, 2, 3 } };
			// Every node gets one record per frame, and each record begins with the frame number;
			// FrameCount below must agree with this count of three.
			for (int f = 0; f < 3; f++)
			{
				kActor.Records.Add(new[] { f });
				// The head's second value grows by 100000 per frame, which makes the 0°, 10°, 20°
				// turn the summary describes; the last two values stay 0.
				kHead.Records.Add(new[] { f, f * 100000, 0, 0 });
			}
			UctMotion kMotion = new UctMotion { FrameCount = 3 };
			kMotion.Nodes.Add(kActor);
			kMotion.Nodes.Add(kHead);
			return kMotion;
		}

		private static UctMesh Face()
		{
			UctMesh kFace = UctMesh.Quad("Face", "Head");
			kFace.Blink = new List<Dictionary<int, int>> { new Dictionary<int, int> { { 3, 0 } } };
			return kFace;
		}

		[Fact]
		public void GetCTProject_InEditor_BuildsActorWithMeshBonesBackgroundMotionAndAudio()
		{
			UctMesh kBackground = UctMesh.Quad("Background", null);
			kBackground.Skinned = false;
			// a second mesh whose first material has no texture
			UctMesh kBody = UctMesh.Quad("Body", "Head");
			// An untextured material goes in front of the quad's own material, and MaterialEnds
			// splits the triangles between the two, so the test can compare the shader picked with
			// and without a texture.
			kBody.Materials.Insert(0, new UctMaterial { Textures = new List<UctTexture>() });
			kBody.MaterialEnds = new uint[] { 1 };
			byte[] aFile = UctWriter.Project("Proj", kBackground, "Tester", UctBone.Chain("Head"), new[] { Face(), kBody }, HeadTurn(), EditorProject.Mp3());

			// A Background child that exists before the load lets the test check that the loader
			// replaces it instead of adding a second one.
			GameObject kRoot = new GameObject("Root");
			new GameObject("Background").transform.parent = kRoot.transform;
			GameObject kActor = null;
			try
			{
				// LoadFile must succeed before GetCTProject; the kit writes its Background under
				// the root it was given.
				CTToolKit kKit = new CTToolKit(kRoot);
				Assert.True(kKit.LoadFile(aFile));
				float? fProgress = 0f;
				kActor = kKit.GetCTProject(s_kNoBar, ref fProgress);
				Assert.True(kActor);

				Transform kHead = kActor.transform.Find("CtActor/CtmRoot/Head");
				SkinnedMeshRenderer kFace = kActor.transform.Find("CtActor/CtmRoot/Face").GetComponent<SkinnedMeshRenderer>();
				// A quad is 4 vertices and 2 triangles, which is 6 indices.
				Assert.Equal(4, kFace.sharedMesh.vertexCount);
				Assert.Equal(6, kFace.sharedMesh.triangles.Length);
				Assert.Equal("EVRIVEL/Unlit-Opacity-Depth", kFace.sharedMaterial.shader.name);
				// The face is skinned to "Head", so its first bone must be the Head transform
				// found under CtmRoot.
				Assert.Same(kHead, kFace.bones[0]);
				Material[] akBody = kActor.transform.Find("CtActor/CtmRoot/Body").GetComponent<SkinnedMeshRenderer>().sharedMaterials;
				// The untextured first material gets the plain unlit shader, and the textured one
				// gets the "-Depth" variant, the same shader the single-material face uses.
				Assert.Equal(new[] { "EVRIVEL/Unlit-Opacity", "EVRIVEL/Unlit-Opacity-Depth" }, Array.ConvertAll(akBody, m => m.shader.name));

				// the earlier Background is replaced, not kept beside the new one
				Assert.Equal(1, kRoot.transform.childCount);
				Assert.Equal(4, kRoot.transform.Find("Background").GetComponent<MeshFilter>().sharedMesh.vertexCount);

				AnimationClip kClip = kActor.GetComponent<Animation>().GetClip("Proj_motion");
				kClip.SampleAnimation(kActor, 0f);
				Quaternion kStart = kHead.localRotation;
				// Sampling at 2/30 s reaches frame 2 of the head turn, so the rotation from frame
				// 0 should be 20°, checked to one decimal place.
				kClip.SampleAnimation(kActor, 2f / 30f);
				Assert.Equal(20f, Quaternion.Angle(kStart, kHead.localRotation), 1);

				AudioClip kAudio = kActor.GetComponent<AudioSource>().clip;
				Assert.True(kAudio.samples > 0);
				Assert.Equal(16000, kAudio.frequency);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(kActor);
				UnityEngine.Object.DestroyImmediate(kRoot);
			}
		}

		[Fact]
		public void GetCTActor_RefusesModelWhoseTrailerDoesNotValidate()
		{
			byte[] aFile = UctWriter.Model("Refused", UctBone.Chain("Head"), new[] { Face() });

			// A null root is enough here because the refused model should build nothing in the
			// scene.
			CTToolKit kKit = new CTToolKit(null);
			Assert.True(kKit.LoadFile(aFile));
			Assert.Null(kKit.GetCTActor(s_kNoBar));

			// the trailer was reached (edition read), and nothing of the actor is left
			Assert.Equal(4, kKit.FileEdition);
			Assert.Null(GameObject.Find("Refused"));
			Assert.Null(GameObject.Find("CtActor"));
			Assert.Null(GameObject.Find("Head"));
		}

		[Fact]
		public void Readers_DecompressLzmaAlone_AndRefuseWrongSubFileHeaders()
		{
			byte[] aBody = new UctWriter().Str32("CT7Project").Floats(new float[] { 1, 2, 3 }).ToArray();
			// Compressing and then decompressing the body must give back the same bytes.
			Assert.Equal(aBody, new RLCompressor().LZMADeCompress(UctWriter.Compress(aBody)));

			byte[] aBone = UctWriter.BoneFile(UctBone.Chain("Head"));
			byte[] aMesh = UctWriter.MeshFile(Face());
			byte[] aMotion = UctWriter.MotionFile(HeadTurn());
			Assert.True(new CTBoneReader().LoadFile(aBone));
			// the fixture's up-axis byte 0x02 marks Y-up
			CTMotionReader kMotionReader = new CTMotionReader();
			Assert.True(kMotionReader.LoadFile(aMotion));
			Assert.True(kMotionReader.m_bYup);
			// a mesh with its textures inside, loaded from a path as a coroutine, reports done
			string sMeshPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mesh");
			File.WriteAllBytes(sMeshPath, aMesh);
			CTMeshReader kMeshReader = new CTMeshReader();
			// LoadFile on a path returns a coroutine; draining it with MoveNext runs the whole
			// load so isDone can be checked.
			IEnumerator kLoad = kMeshReader.LoadFile(sMeshPath);
			while (kLoad.MoveNext()) { }
			File.Delete(sMeshPath);
			Assert.True(kMeshReader.isDone);
			Assert.Equal("Face", kMeshReader.GetRLMesh().Name);
			// Replacing the first byte of each sub-file breaks its header; the same arrays that
			// loaded above must now be refused.
			aBone[0] = aMesh[0] = aMotion[0] = (byte)'X';
			Assert.False(new CTBoneReader().LoadFile(aBone));
			Assert.False(new CTMeshReader().LoadFile(aMesh));
			Assert.False(new CTMotionReader().LoadFile(aMotion));

			// a refused motion sub-file adds no clip
			GameObject kTarget = new GameObject("Target");
			try
			{
				CTToolKit kKit = new CTToolKit(null);
				// The motion container wraps the corrupted motion bytes, so LoadCTMotion fails on
				// the sub-file's header and must not add a CTUBAnimation.
				kKit.LoadFile(UctWriter.Compress(new UctWriter().Str32("CT7Motion").Int(3).Str32("Bad").Blob(aMotion).Trailer().ToArray()));
				Assert.False(kKit.LoadCTMotion(kTarget, "Script", "Bad"));
				Assert.Null(kTarget.GetComponent<CTUBAnimation>());
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(kTarget);
			}
		}

		[Fact]
		public void Loaders_RefusePlayMode()
		{
			byte[] aModel = UctWriter.Model("Played", UctBone.Chain("Head"), new[] { Face() });
			GameObject kRoot = new GameObject("Root");
			// Play mode is switched off again in finally so later tests run in edit mode; every
			// loader call below must return null or false.
			StandIn.SetPlaying(true);
			try
			{
				CTToolKit kKit = new CTToolKit(kRoot);
				kKit.LoadFile(aModel);
				float? fProgress = 0f;
				Assert.Null(kKit.GetCTProject(s_kNoBar, ref fProgress));
				Assert.Null(kKit.GetCTActor(s_kNoBar));
				Assert.False(kKit.LoadCTScript(kRoot, "Script"));
				Assert.False(kKit.LoadCTMotion(kRoot, "Script", "Motion"));
				Assert.Null(GameObject.Find("Played"));
			}
			finally
			{
				StandIn.SetPlaying(false);
				UnityEngine.Object.DestroyImmediate(kRoot);
			}
		}

		/// <summary>Text with a two-byte character, encrypted and decrypted as the sign-in stores and restores its
		/// credentials (Encrypt's trailing '\0' dropped first): the whole text comes back.</summary>
		[Fact]
		public void RC4_NonAsciiText_RoundTrips()
		{
			SolbeRixionTools.SolbeRixRC4 kRC4 = new SolbeRixionTools.SolbeRixRC4();
			char[] aKey = "key".ToCharArray();
			// Encrypt leaves a trailing '\0', which is trimmed before decrypting, the same way the
			// sign-in handles its stored credentials.
			string sHex = new string(kRC4.Encrypt("s\u00e9cret".ToCharArray(), aKey)).TrimEnd('\0');
			Assert.Equal("s\u00e9cret", kRC4.DecryptToString(sHex.ToCharArray(), aKey));
		}

		/// <summary>
		/// A rigid mesh named Teeth_Up loads with its own materials (no head renderer is at hand), and
		/// FitBgToActor sizes the background by the face's UV range: UVs over the middle half of the texture
		/// give a background twice the face's width.
		/// </summary>
		[Fact]
		public void GetCTProject_LoadsRigidTeeth_AndFitBgToActorScalesByTheFaceUvRange()
		{
			UctMesh kBackground = UctMesh.Quad("Background", null);
			kBackground.Skinned = false;
			kBackground.BasisR = Quaternion.Euler(90f, 0f, 0f);
			UctMesh kFace = Face();
			// The UVs cover 0.25 to 0.75 on each axis, half the texture, so FitBgToActor should
			// make the background 1 / 0.5 = 2 times the face's extent.
			kFace.UV = new[] { new Vector2(0.25f, 0.25f), new Vector2(0.75f, 0.25f), new Vector2(0.75f, 0.75f), new Vector2(0.25f, 0.75f) };
			UctMesh kTeeth = UctMesh.Quad("Teeth_Up", null);
			kTeeth.Skinned = false;
			kTeeth.RefBone = 3;
			byte[] aFile = UctWriter.Project("Proj", kBackground, "Tester", UctBone.Chain("Head"), new[] { kFace, kTeeth }, HeadTurn(), null);

			GameObject kRoot = new GameObject("Root");
			GameObject kActor = null;
			try
			{
				CTToolKit kKit = new CTToolKit(kRoot);
				Assert.True(kKit.LoadFile(aFile));
				float? fProgress = 0f;
				kActor = kKit.GetCTProject(s_kNoBar, ref fProgress);
				Assert.True(kActor);
				// Teeth_Up is rigid and has no head renderer to borrow materials from, so it must
				// still end up with materials of its own.
				Assert.NotEmpty(GameObject.Find("Teeth_Up").GetComponent<MeshRenderer>().sharedMaterials);

				kKit.FitBgToActor();
				Bounds kFaceBounds = kActor.transform.Find("CtActor/CtmRoot/Face").GetComponent<Renderer>().bounds;
				Bounds kBgBounds = kKit.BackGroundObject.GetComponent<Renderer>().bounds;
				// Compared to three decimal places on the two axes the test checks, x and z.
				Assert.Equal(2f * kFaceBounds.size.x, kBgBounds.size.x, 3);
				Assert.Equal(2f * kFaceBounds.size.z, kBgBounds.size.z, 3);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(kActor);
				UnityEngine.Object.DestroyImmediate(kRoot);
			}
		}

		/// <summary>
		/// ResetMaskID: another actor holds stencil number 2 only, so this actor's left eye keeps 1, the right
		/// eye (2 is taken) gets 3, not 1 again, and the mouth 4.
		/// </summary>
		[Fact]
		public void ResetMaskID_GivesEachMaskItsOwnNumber_WhenAnotherActorHolds2()
		{
			GameObject[] aRoots = { new GameObject("RootA"), new GameObject("RootB") };
			GameObject[] aActors = new GameObject[2];
			try
			{
				for (int i = 0; i < 2; i++)
				{
					UctMesh kBackground = UctMesh.Quad("Background", null);
					kBackground.Skinned = false;
					UctMesh[] aMeshes = { Face(), UctMesh.Quad("Eye_Mask_L", "Head"), UctMesh.Quad("Eye_Mask_R", "Head"), UctMesh.Quad("Mouth_Mask", "Head") };
					CTToolKit kKit = new CTToolKit(aRoots[i]);
					kKit.LoadFile(UctWriter.Project("Proj" + i, kBackground, "Actor" + i, UctBone.Chain("Head"), aMeshes, HeadTurn(), null));
					float? fProgress = 0f;
					aActors[i] = kKit.GetCTProject(s_kNoBar, ref fProgress);
				}
				// All three of actor 0's masks take stencil number 2, so 2 is the only number held
				// elsewhere.
				IdentifyCTObjectMono.SetStencilRefID(2, 2, 2, aActors[0]);

				// Numbers go to the masks in order, taking the lowest one not yet used: the left
				// eye gets 1, 2 is skipped, the right eye gets 3 and the mouth 4.
				IdentifyCTObjectMono.ResetMaskID(aActors[1]);

				int[] aIDs = System.Array.ConvertAll(new[] { "Eye_Mask_L", "Eye_Mask_R", "Mouth_Mask" },
					s => aActors[1].transform.Find("CtActor/CtmRoot/" + s).GetComponent<SkinnedMeshRenderer>().sharedMaterial.GetInt("_MaskID"));
				Assert.Equal(new[] { 1, 3, 4 }, aIDs);
			}
			finally
			{
				foreach (GameObject k in aActors) UnityEngine.Object.DestroyImmediate(k);
				foreach (GameObject k in aRoots) UnityEngine.Object.DestroyImmediate(k);
			}
		}
	}
}
