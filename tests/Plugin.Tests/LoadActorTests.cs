using System;
using System.IO;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Plugin.Tests
{
	/// <summary>The Load Actor tab: a .uctProject under Assets/ becomes an actor (the full face rig, FaceRig).</summary>
	[Collection("Scene")]
	public class LoadActorTests
	{
		/// <summary>Sign-in (offline: free user), the Load Actor tab, user layer 8 "Actors" picked in section 1.</summary>
		const string k_sOnTheTab = "layer 8 Actors\nmenu Tools/\nframes 1\ntype \"Selladex User ID:\" me@example.com\n"
			+ "type Password: secret\nclick Log In\nframes 3\nclick Load Actor\nframes 1\n"
			+ "pick \"1.Create or Select a layer for the avatar:\" Actors\nframes 1\n";

		/// <summary>
		/// The small button beside the object field opens "Select CrazyTalk file" (Project List and Model List);
		/// picking Talker and Apply loads it: CTRoot with the actor on layer 8, its Background and an "RL Camera"
		/// that sees only that layer; the demo flag (edition 4, no paid extension); the geometry fix-ups ran; clip,
		/// voice, materials, meshes and textures saved under the main folder. The tab shows name, folder and
		/// thumbnail and enables sections 3 and 4.
		/// </summary>
		[Fact]
		public void ProjectPickedInTheFileList_LoadsTheActor_AndTheTabShowsIt()
		{
			string[] aOut = null;
			EditorProject.InProject("LoadActorTests", sProject =>
			{
				File.WriteAllBytes(Path.Combine(sProject, "Assets", "Talker.uctModel"), FaceRig.Model());
				aOut = EditorProject.Host(sProject, k_sOnTheTab + "click \"\"\nframes 1\nclick Talker\nframes 1\nclick Apply\nframes 2\n");

				Assert.Contains(aOut, s => s.StartsWith("[Select CrazyTalk file] Foldout | Project List"));
				Assert.Contains(aOut, s => s.StartsWith("[Select CrazyTalk file] Foldout | Model List"));
				Assert.Contains("[CrazyTalk] SelectableLabel | Talker |  | enabled", aOut);
				Assert.Contains("[CrazyTalk] SelectableLabel | Assets/Resources/CTResources/Talker |  | enabled", aOut);
				Assert.Contains("[CrazyTalk] Texture | FaceTex_MainTex |  | enabled", aOut);
				Assert.Contains("[CrazyTalk] Label | 3. Visibility (Open Game view): |  | enabled", aOut);
				Assert.Contains("[CrazyTalk] Label | 4. Edit Actor Position: |  | enabled", aOut);

				GameObject kRoot = Assert.Single(EditorProject.Roots());
				GameObject kActor = kRoot.transform.Find("Talker").gameObject;
				Assert.Equal(8, kActor.layer);
				Assert.Equal(8, kRoot.transform.Find("Background").gameObject.layer);
				Assert.Equal(1 << 8, kRoot.transform.Find("RL Camera").GetComponent<Camera>().cullingMask);
				CTActorProperty kProp = kActor.GetComponent<CTActorProperty>();
				Assert.Equal("Assets/Talker.uctProject", kProp.m_sProjectPath);
				Assert.Equal("1.2", kProp.m_kVersion);
				Assert.True(kProp.m_bDemo);
				// the iris was baked into the eye white and removed, the eyes moved up to the face, the teeth up to the lips
				Assert.Null(kActor.transform.Find(FaceRig.FacialPath + "/Bone_Eye-L/Eyeball_L/Eyeball_L"));
				Assert.InRange(kActor.transform.Find(FaceRig.FacialPath + "/Bone_Eye-L/Eyeball_white_L/Eyeball_white_L").localPosition.z, 0.01f, 0.03f);
				Assert.InRange(kActor.transform.Find(FaceRig.FacialPath + "/Bone_Supramaxilla/Teeth_up/Teeth_up").localPosition.z, 0.01f, 0.03f);
				// the Throat (12 triangles over 13 shared positions) got its skirt, indexed after its own vertices
				Mesh kThroat = kActor.transform.Find("CtActor/CtmRoot/Throat").GetComponent<SkinnedMeshRenderer>().sharedMesh;
				Assert.True(kThroat.triangles.Length > 36);
				Assert.All(kThroat.triangles, i => Assert.InRange(i, 0, kThroat.vertexCount - 1));
				string sMain = "Assets/Resources/CTResources/Talker";
				Assert.Equal(sMain, kProp.m_kMainFolderPath);
				foreach (string f in new[] { "Material/FaceMat.mat", "Material/FaceMesh.asset", "Material/Texture/FaceTex_MainTex.png",
					"Material/Texture/Eyeball_white_LTex_MainTex.png" })
					Assert.True(File.Exists(Path.Combine(sProject, sMain, f)), f);
				AnimationClip kClip = AssetDatabase.LoadAssetAtPath<AnimationClip>(sMain + "/Animation/Talker_motion.anim");
				AudioClip kVoice = AssetDatabase.LoadAssetAtPath<AudioClip>(sMain + "/Audio/Talker_motionAudio.wav");
				Assert.NotNull(kClip);
				Assert.NotNull(kVoice);
				Assert.Same(kClip, kActor.GetComponent<Animation>().GetClip("Talker_motion"));
				Assert.Same(kVoice, kActor.GetComponent<AudioSource>().clip);
			});
			// nothing on the way logged an error or closed a layout group out of order
			Assert.DoesNotContain(aOut, s => s.StartsWith("Error") || s.Contains("] Error | "));
		}

		/// <summary>
		/// With an actor selected, another project asks "replace this Actor?": Cancel changes nothing; Replace puts
		/// the new actor in the old one's place (root, world position, scale by face height) with the old one's
		/// motions, voice file and components, and removes the old actor and the new root; Do Not Replace adds a
		/// second CTRoot.
		/// </summary>
		[Fact]
		public void ProjectAddedToASelectedActor_CancelReplaceOrDoNotReplace()
		{
			EditorProject.InProject("LoadActorTests", sProject =>
			{
				// Speaker wears no make-up
				UctMesh kBackground = UctMesh.Quad("Background", null);
				kBackground.Skinned = false;
				File.WriteAllBytes(Path.Combine(sProject, "Assets", "Speaker.uctProject"), UctWriter.Project("Speaker", kBackground, FaceRig.ActorName, FaceRig.Bones(),
					FaceRig.Meshes().FindAll(m => m.Name != "Make_up"), FaceRig.Talk(), EditorProject.Mp3()));
				LoadTab kTab = new LoadTab();
				GameObject kActor = null;
				Load(kTab, ref kActor, "Talker", null);
				GameObject kOld = kActor;
				Transform kRoot = kOld.transform.parent;
				kOld.transform.localScale = new Vector3(2f, 2f, 2f);
				kOld.transform.position = new Vector3(1f, -45f, 2f);
				kOld.AddComponent<Marker>().m_nValue = 7;

				Load(kTab, ref kActor, "Speaker", "Cancel");
				Assert.Same(kOld, kActor);
				Assert.Single(EditorProject.Roots());

				Load(kTab, ref kActor, "Speaker", "Replace");
				Assert.False(kOld);
				Assert.Same(kRoot.gameObject, Assert.Single(EditorProject.Roots()));
				Assert.Equal("Speaker", kActor.name);
				Assert.Null(kActor.transform.Find("CtActor/CtmRoot/Make_up"));
				Assert.Same(kRoot, kActor.transform.parent);
				Assert.Equal(new Vector3(1f, -45f, 2f), kActor.transform.position);
				Assert.InRange(kActor.transform.localScale.x, 1.99f, 2.01f);
				Assert.Equal(7, kActor.GetComponent<Marker>().m_nValue);
				Assert.NotNull(kActor.GetComponent<Animation>().GetClip("Talker_motion"));
				Assert.NotNull(kActor.GetComponent<Animation>().GetClip("Speaker_motion"));
				Assert.True(File.Exists(Path.Combine(sProject, "Assets/Resources/CTResources/Speaker/Audio/Talker_motionAudio.wav")));
				Assert.Single(kRoot.GetComponentsInChildren<Camera>());
				Assert.Single(kRoot.GetComponentsInChildren<CTBackgroundProperty>());

				Load(kTab, ref kActor, "Talker", "Do Not Replace");
				Assert.Equal(2, EditorProject.Roots().Count);
				Assert.NotSame(kRoot, kActor.transform.parent);
			});
		}

		/// <summary>
		/// Dropped on the object field: a .uctMotion shows the reject icon and loads nothing; a .uctModel goes through
		/// the model loader, whose file check refuses it ("Loading Fail"), and no actor or root is left.
		/// </summary>
		[Fact]
		public void ModelOrOtherFileDroppedOnTheField_LeavesNoActor()
		{
			EditorProject.InProject("LoadActorTests", sProject =>
			{
				File.WriteAllBytes(Path.Combine(sProject, "Assets", "Talker.uctModel"), FaceRig.Model());
				File.WriteAllBytes(Path.Combine(sProject, "Assets", "Nod.uctMotion"), FaceRig.Motion("Nod"));
				string[] aOut = EditorProject.Host(sProject, k_sOnTheTab + "drop Assets/Nod.uctMotion on window CrazyTalk 100 90\n"
					+ "drop Assets/Talker.uctModel on window CrazyTalk 100 90\nframes 1\n");

				Assert.Equal("Drag: rejected", aOut[Array.IndexOf(aOut, "> drop Assets/Nod.uctMotion on window CrazyTalk 100 90") + 1]);
				Assert.Contains(aOut, s => s.StartsWith("Dialog: CrazyTalk | Loading Fail"));
				Assert.Empty(EditorProject.Roots());
			});
		}

		/// <summary>A marker component the user put on an actor.</summary>
		public class Marker : MonoBehaviour
		{
			public int m_nValue;
		}

		/// <summary>The tab's load of Assets/&lt;name&gt;.uctProject on layer 8 (answer: the replace question's button),
		/// then its flush of what a Replace queued, as DoLoadingActor does.</summary>
		static void Load(LoadTab kTab, ref GameObject kActor, string sName, string sAnswer)
		{
			if (sAnswer != null)
				EditorStandIn.Answer(sAnswer);
			Camera kCam = null;
			kTab.Loading(ref kActor, ref kCam, AssetDatabase.LoadAssetAtPath<Object>("Assets/" + sName + ".uctProject"), 8);
			kTab.DestoryUselessGameObject();
		}
	}
}
