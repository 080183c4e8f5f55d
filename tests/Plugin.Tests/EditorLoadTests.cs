using System;
using System.IO;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Plugin.Tests
{
	/// <summary>The editor's load path (CUnityGUIFunction) on files of the full face rig (FaceRig).</summary>
	[Collection("Scene")]
	public class EditorLoadTests
	{
		/// <summary>
		/// LoadProj on a .uctProject asset, as the Load Actor tab calls it: the actor survives the post-load step
		/// (edition 4 without the extension pref: kept as a demo), and its clip, voice, materials and textures are
		/// saved under Assets/Resources/CTResources/&lt;file name&gt;.
		/// </summary>
		[Fact]
		public void FullRigProject_LoadsThroughTheEditorLoadPath_AndItsAssetsAreSaved()
		{
			string sProject = Path.Combine(Path.GetTempPath(), "EditorLoadTests-" + Guid.NewGuid().ToString("N"));
			string sOldDir = Directory.GetCurrentDirectory(), sOldData = StandIn.DataPath;
			Directory.CreateDirectory(Path.Combine(sProject, "Assets"));
			// as in Unity, the plug-in's relative "Assets/..." paths resolve against the project folder
			Directory.SetCurrentDirectory(sProject);
			StandIn.DataPath = Path.Combine(sProject, "Assets");
			EditorStandIn.SetPrefsFile(Path.Combine(sProject, "EditorPrefs.txt"));
			GameObject kRoot = null, kActor = null;
			try
			{
				byte[] aMp3 = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "tone.mp3"));
				File.WriteAllBytes(Path.Combine(sProject, "Assets", "Talker.uctProject"), FaceRig.Project("Talker", aMp3));
				Object kAsset = AssetDatabase.LoadAssetAtPath<Object>("Assets/Talker.uctProject");
				float? fProgress = 0f;
				kActor = CUnityGUIFunction.LoadProj(ref kRoot, ref fProgress, kAsset);

				Assert.True(kActor);
				Assert.Equal("Talker", kActor.name);
				Assert.Same(kRoot.transform, kActor.transform.parent);
				Assert.Equal("1.2", kActor.GetComponent<CTActorProperty>().m_kVersion);
				Assert.True(kActor.GetComponent<CTActorProperty>().m_bDemo);
				// the geometry fix-ups ran: the iris was baked into the eye white and removed, the eyes moved up to the
				// face (rays from four face vertices), the teeth up to the lips
				Assert.Null(kActor.transform.Find(FaceRig.FacialPath + "/Bone_Eye-L/Eyeball_L/Eyeball_L"));
				Assert.InRange(kActor.transform.Find(FaceRig.FacialPath + "/Bone_Eye-L/Eyeball_white_L/Eyeball_white_L").localPosition.z, 0.01f, 0.03f);
				Assert.InRange(kActor.transform.Find(FaceRig.FacialPath + "/Bone_Supramaxilla/Teeth_up/Teeth_up").localPosition.z, 0.01f, 0.03f);
				string sMain = "Assets/Resources/CTResources/Talker";
				Assert.Equal(sMain, kActor.GetComponent<CTActorProperty>().m_kMainFolderPath);
				Assert.True(File.Exists(sMain + "/Animation/Talker_motion.anim"));
				Assert.True(File.Exists(sMain + "/Audio/Talker_motionAudio.wav"));
				Assert.True(File.Exists(sMain + "/Material/FaceMat.mat"));
				Assert.True(File.Exists(sMain + "/Material/FaceMesh.asset"));
				Assert.True(File.Exists(sMain + "/Material/Texture/FaceTex_MainTex.png"));
				Assert.True(File.Exists(sMain + "/Material/Texture/Eyeball_white_LTex_MainTex.png"));
				Assert.Same(AssetDatabase.LoadAssetAtPath<AnimationClip>(sMain + "/Animation/Talker_motion.anim"), kActor.GetComponent<Animation>().GetClip("Talker_motion"));
				Assert.Same(AssetDatabase.LoadAssetAtPath<AudioClip>(sMain + "/Audio/Talker_motionAudio.wav"), kActor.GetComponent<AudioSource>().clip);
			}
			finally
			{
				Object.DestroyImmediate(kActor);
				Object.DestroyImmediate(kRoot);
				Directory.SetCurrentDirectory(sOldDir);
				StandIn.DataPath = sOldData;
				Directory.Delete(sProject, true);
			}
		}
	}
}
