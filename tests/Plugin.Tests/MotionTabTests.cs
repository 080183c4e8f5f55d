using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Plugin.Tests
{
	/// <summary>The Load Motion tab on the actor of Assets/Talker.uctProject (the full face rig, FaceRig, clip Talker_motion).</summary>
	[Collection("Scene")]
	public class MotionTabTests
	{
		/// <summary>Sign-in (offline: free user), layer 8 "Actors" picked on the Load Actor tab, the project dropped on
		/// its object field, then the Load Motion tab.</summary>
		const string k_sOnTheTab = "layer 8 Actors\nmenu Tools/\nframes 1\ntype \"Selladex User ID:\" me@example.com\n"
			+ "type Password: secret\nclick Log In\nframes 3\nclick Load Actor\nframes 1\n"
			+ "pick \"1.Create or Select a layer for the avatar:\" Actors\nframes 1\n"
			+ "drop Assets/Talker.uctProject on window CrazyTalk 100 90\nframes 1\nclick Load Motion\nframes 1\n";

		/// <summary>
		/// A motion dropped on the strip and the three files checked in "Select CrazyTalk file" (Motion List, Script
		/// List) and applied all go through the loaders, whose trailer check refuses them: one dialog each time, and
		/// the actor keeps exactly its own clip, CTUBAnimation and voice; nothing is saved for them.
		/// </summary>
		[Fact]
		public void MotionFilesDroppedOrApplied_AreRefused_AndLeaveNothingBehind()
		{
			InProject(sProject =>
			{
				string[] aOut = EditorProject.Host(sProject, k_sOnTheTab + "drop Assets/Nod.uctMotion on window CrazyTalk 100 45\nframes 1\n"
					+ "in CrazyTalk click \"\"\nframes 1\nin \"Select CrazyTalk file\" toggle Nod on\nin \"Select CrazyTalk file\" toggle Rest on\n"
					+ "in \"Select CrazyTalk file\" toggle Say on\nin \"Select CrazyTalk file\" click Apply\nframes 1\n");

				Assert.Contains("[CrazyTalk] ObjectField | Animation 0: | Talker_motion | enabled", aOut);
				Assert.Contains("Dialog: CrazyTalk | Motion:Nod is invalid! You cannot parse this motion with the free version of CrazyTalk Unity Plug-in. | OK -> OK", aOut);
				Assert.Contains(aOut, s => s.StartsWith("[Select CrazyTalk file] Foldout | Motion List"));
				Assert.Contains(aOut, s => s.StartsWith("[Select CrazyTalk file] Foldout | Script List"));
				Assert.Contains(aOut, s => s.StartsWith("Dialog: CrazyTalk | Motion:Nod, Rest, and Say are invalid!"));
				GameObject kActor = Actor();
				Assert.Equal(new[] { "Talker_motion" }, Array.ConvertAll(AnimationUtility.GetAnimationClips(kActor), k => k.name));
				Assert.Equal("Talker_motion", Assert.Single(kActor.GetComponents<ZendaNix.CTUBAnimation>()).MotionName);
				Assert.Equal("Talker_motionAudio", kActor.GetComponent<AudioSource>().clip.name);
				Assert.Equal(new[] { "Talker_motionAudio.wav" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(sProject, "Assets/Resources/CTResources/Talker/Audio")), Path.GetFileName));
				Assert.Equal(new[] { "Talker_motion.anim" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(sProject, "Assets/Resources/CTResources/Talker/Animation")), Path.GetFileName));
				Assert.DoesNotContain(aOut, s => s.StartsWith("Error") || s.Contains("] Error | "));
				// given by path alone, the loaders read the files and refuse them the same way
				Assert.False(CUnityGUIFunction.LoadMotion(ref kActor, null, Path.Combine(sProject, "Assets", "Nod.uctMotion")));
				Assert.False(CUnityGUIFunction.LoadScript(ref kActor, null, Path.Combine(sProject, "Assets", "Say.uctScript")));
				Assert.DoesNotContain("Log: Animation Error", StandIn.Log);
				Assert.Equal("Talker_motion", Assert.Single(kActor.GetComponents<ZendaNix.CTUBAnimation>()).MotionName);
				Assert.Equal("Talker_motionAudio", kActor.GetComponent<AudioSource>().clip.name);
			});
		}

		/// <summary>
		/// "Imported Files" commits on Return: 3 adds two empty slots after the clip, 150 gives 100, 1 removes slots
		/// from the end and keeps the clip; clearing row 0 then removes the clip and its CTUBAnimation. With no actor
		/// selected the tab shows its warning and Return changes nothing.
		/// </summary>
		[Fact]
		public void ImportedFilesAndRows_SetTheSlots()
		{
			InProject(sProject =>
			{
				string[] aOut = EditorProject.Host(sProject, k_sOnTheTab + "type \"Imported Files\" 3\nin CrazyTalk key Return\nframes 1\n"
					+ "type \"Imported Files\" 150\nin CrazyTalk key Return\nframes 1\n"
					+ "type \"Imported Files\" 1\nin CrazyTalk key Return\nframes 1\n"
					+ "select CTRoot0/Background\nframes 1\nin CrazyTalk key Return\nframes 1\nselect CTRoot0/Talker\nframes 1\n"
					+ "type \"Animation 0:\" None\nframes 1\n");

				string[] aThree = Frame(aOut, "type \"Imported Files\" 150");
				Assert.Contains("[CrazyTalk] ObjectField | Animation 2: | None | enabled", aThree);
				Assert.DoesNotContain(aThree, s => s.Contains("Animation 3:"));
				string[] aHundred = Frame(aOut, "type \"Imported Files\" 1");
				Assert.Contains("[CrazyTalk] IntField | Imported Files | 100 | enabled", aHundred);
				Assert.Contains("[CrazyTalk] ObjectField | Animation 99: | None | enabled", aHundred);
				Assert.DoesNotContain(aHundred, s => s.Contains("Animation 100:"));
				string[] aOne = Frame(aOut, "select CTRoot0/Background");
				Assert.Contains("[CrazyTalk] ObjectField | Animation 0: | Talker_motion | enabled", aOne);
				Assert.DoesNotContain(aOne, s => s.Contains("Animation 1:"));
				Assert.Contains(Frame(aOut, "select CTRoot0/Talker"), s => s.StartsWith("[CrazyTalk] Label | Please select a CrazyTalk avatar to add animation."));
				Assert.DoesNotContain(aOut, s => s.StartsWith("Error") || s.Contains("] Error | "));

				GameObject kActor = Actor();
				Assert.Equal(0, kActor.GetComponent<Animation>().GetClipCount());
				Assert.Empty(kActor.GetComponents<ZendaNix.CTUBAnimation>());
			});
		}

		/// <summary>
		/// The play toggle of row 0 saves the pose, then each frame samples Talker_motion with its voice
		/// (&lt;main folder&gt;/Audio/Talker_motionAudio.wav, playing) and the look-at through the actor's RL Camera;
		/// turning it off puts the pose back, and so does hiding the tab during a second preview.
		/// </summary>
		[Fact]
		public void PlayToggle_SamplesTheClipWithItsVoice_AndOffOrHidingRestoresThePose()
		{
			InProject(sProject =>
			{
				EditorProject.Host(sProject, k_sOnTheTab);
				GameObject kActor = Actor();
				Transform kHead = kActor.transform.Find(FaceRig.HeadPath);
				Transform kJaw = kActor.transform.Find(FaceRig.FacialPath + "/Bone_Jaw_offset/Bone_Jaw01");
				Quaternion kHeadRest = kHead.localRotation, kJawRest = kJaw.localRotation;
				Selection.activeGameObject = kActor;
				MotionTab kTab = new MotionTab();
				try
				{
					Frame(kTab);
					StandIn.Toggle("playBT_icon_20x20", true);
					List<float> aJaw = new List<float>();
					for (int i = 0; i < 6; i++)
					{
						Frame(kTab);
						aJaw.Add(Quaternion.Angle(kJawRest, kJaw.localRotation));
					}
					Assert.Equal(0, kTab.ToggleUpIndex);
					Assert.True(Autorun.m_bIsPreviewing);
					AudioSource kVoice = kActor.GetComponent<AudioSource>();
					Assert.True(kVoice.isPlaying);
					Assert.Same(AssetDatabase.LoadAssetAtPath<AudioClip>("Assets/Resources/CTResources/Talker/Audio/Talker_motionAudio.wav"), kVoice.clip);
					Assert.Same(kActor.transform.parent.Find("RL Camera").GetComponent<Camera>(), kActor.GetComponent<ZendaNix.CTMouseLookAt>().m_kSceneCam);
					Assert.True(aJaw.Exists(f => f > 1f));
					Assert.True(aJaw.Exists(f => Math.Abs(f - aJaw[0]) > 0.5f));

					StandIn.Toggle("playBT_icon_20x20_click", false);
					Frame(kTab);
					Assert.Equal(-1, kTab.ToggleUpIndex);
					Assert.True(Quaternion.Angle(kHeadRest, kHead.localRotation.normalized) < 0.01f);
					Assert.True(Quaternion.Angle(kJawRest, kJaw.localRotation.normalized) < 0.01f);

					StandIn.Toggle("playBT_icon_20x20", true);
					Frame(kTab);
					Frame(kTab);
					Assert.True(Quaternion.Angle(kJawRest, kJaw.localRotation) > 1f);
					kTab.NotShowThisTab();
					Assert.Equal(-1, kTab.ToggleUpIndex);
					Assert.True(Quaternion.Angle(kJawRest, kJaw.localRotation.normalized) < 0.01f);
				}
				finally
				{
					kTab.TabOnDestroy();
					foreach (EditorWindow w in EditorStandIn.Windows)
						w.Close();
				}
			});
		}

		/// <summary>One engine frame, then the tab's Layout, input (when queued) and Repaint passes.</summary>
		static void Frame(MotionTab kTab)
		{
			StandIn.Frame(1f / 30f);
			StandIn.RunGUIFrame(() => kTab.LoadMotionTab(new Rect(0f, 0f, 450f, 650f)));
		}

		/// <summary>The transcript lines printed between the action before sNext and the line "&gt; " + sNext.</summary>
		static string[] Frame(string[] aOut, string sNext)
		{
			int nEnd = Array.IndexOf(aOut, "> " + sNext);
			int nStart = Array.FindLastIndex(aOut, nEnd - 1, s => s.StartsWith("> frames", StringComparison.Ordinal));
			return aOut[(nStart + 1)..nEnd];
		}

		static GameObject Actor()
		{
			return StandIn.Find("CTRoot0/Talker");
		}

		/// <summary>A new project folder with Assets/Talker.uctProject, Nod.uctMotion, Rest.uctIdle and Say.uctScript
		/// (EditorProject.InProject).</summary>
		static void InProject(Action<string> kTest)
		{
			EditorProject.InProject("MotionTabTests", kTest, ("Nod.uctMotion", FaceRig.Motion("Nod")), ("Rest.uctIdle", FaceRig.Motion("Rest")),
				("Say.uctScript", FaceRig.Script("Say", EditorProject.Mp3())));
		}

		/// <summary>With Talker_motion as the Animation's default clip (as set in its Inspector), "Imported Files" 3 then 1
		/// (each committed on Return) removes the two empty slots and keeps the clip and the default.</summary>
		[Fact]
		public void EmptySlotsRemoved_KeepTheDefaultClip()
		{
			InProject(sProject =>
			{
				EditorProject.Host(sProject, k_sOnTheTab);
				GameObject kActor = Actor();
				Animation kAnimation = kActor.GetComponent<Animation>();
				kAnimation.clip = AnimationUtility.GetAnimationClips(kActor)[0];
				Selection.activeGameObject = kActor;
				MotionTab kTab = new MotionTab();
				try
				{
					foreach (string s in new[] { "3", "1" })
					{
						Frame(kTab);
						StandIn.Type("Imported Files", s);
						Frame(kTab);
						StandIn.BeginGUIPass(EventType.KeyUp).keyCode = KeyCode.Return;
						kTab.LoadMotionTab(new Rect(0f, 0f, 450f, 650f));
						StandIn.EndGUIPass();
						Frame(kTab);
					}
					Assert.Equal(new[] { "Talker_motion" }, Array.ConvertAll(AnimationUtility.GetAnimationClips(kActor), k => k.name));
					Assert.Equal("Talker_motion", kAnimation.clip.name);
				}
				finally
				{
					kTab.TabOnDestroy();
				}
			});
		}
	}
}
