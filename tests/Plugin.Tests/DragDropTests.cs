using System;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Plugin.Tests
{
	/// <summary>Autorun's editor callbacks (drops on the Scene view and Hierarchy, icons, play mode, project, scene and
	/// DirectX 11 changes) and the Select Layer window, through the editor host on the full face rig.</summary>
	[Collection("Scene")]
	public class DragDropTests
	{
		/// <summary>Sign-in (offline: free user) in the tool window; user layers 8 "Actors" and 9 "Props".</summary>
		const string k_sSignedIn = "layer 8 Actors\nlayer 9 Props\nmenu Tools/\nframes 1\ntype \"Selladex User ID:\" me@example.com\n"
			+ "type Password: secret\nclick Log In\nframes 3\n";
		const string k_sPopup = "\"1.Create or Select a layer for the avatar:\"";
		/// <summary>The project dropped into empty Scene space, layer Props chosen in Select Layer, Apply.</summary>
		const string k_sDropped = k_sSignedIn + "drop Assets/Talker.uctProject on scene\nframes 1\n"
			+ "in \"Select Layer\" pick " + k_sPopup + " Props\nframes 1\nin \"Select Layer\" click Apply\nframes 2\n";

		/// <summary>
		/// A project dropped into empty Scene space opens Select Layer: Apply is disabled (a click on it is ignored and
		/// does not fire later), a built-in layer is not offered (the pick is ignored at the frame's end), "Add Layer..."
		/// opens the Tags and Layers settings once; with Props chosen Apply loads the actor on layer 9 and closes the
		/// window. The Hierarchy rows of the root and the actor get the plug-in's icon.
		/// </summary>
		[Fact]
		public void ProjectDroppedIntoEmptySceneSpace_SelectLayerApplyLoadsTheActorOnTheLayer()
		{
			InProject(sProject =>
			{
				string[] aOut = EditorProject.Host(sProject, k_sSignedIn + "drop Assets/Talker.uctProject on scene\nframes 1\n"
					+ "in \"Select Layer\" click Apply\nframes 1\nin \"Select Layer\" pick " + k_sPopup + " Default\nframes 1\n"
					+ "in \"Select Layer\" pick " + k_sPopup + " \"Add Layer...\"\nframes 2\n"
					+ "in \"Select Layer\" pick " + k_sPopup + " Props\nframes 1\nin \"Select Layer\" click Apply\nframes 2\n");

				string[] aOpened = Section(aOut, "> drop", "> in ");
				Assert.Contains("[Select Layer] Popup | 1.Create or Select a layer for the avatar: | -1 | enabled", aOpened);
				Assert.Contains("[Select Layer] Button | Apply |  | disabled", aOpened);
				Assert.Contains("Ignored: Click \"Apply\" (disabled)", aOut);
				Assert.Contains("Ignored: Pick \"1.Create or Select a layer for the avatar:\" = \"Default\" (no such control)", aOut);
				Assert.Single(aOut, s => s.StartsWith("Menu: Edit/Project Settings/Tags and Layers"));
				Assert.Contains("[Select Layer] Button | Apply |  | enabled", Section(aOut, "> in \"Select Layer\" pick " + k_sPopup + " Props", "> in "));
				string[] aLast = Section(aOut, "> in \"Select Layer\" click Apply", "> click User LogIn");
				Assert.DoesNotContain(aLast, s => s.StartsWith("[Select Layer]"));
				Assert.Equal(2, Array.FindAll(aLast, s => s == "[Hierarchy] Texture | crazytalk_icon |  | enabled").Length);

				GameObject kRoot = Assert.Single(EditorProject.Roots());
				Assert.Equal(9, kRoot.transform.Find("Talker").gameObject.layer);
			});
		}

		/// <summary>Signed out (or after Log Out), a drop shows "You need to login" and loads nothing.</summary>
		[Fact]
		public void DropWithoutLogin_AsksForTheLoginAndLoadsNothing()
		{
			InProject(sProject =>
			{
				string[] aOut = EditorProject.Host(sProject, "drop Assets/Talker.uctProject on scene\nframes 1\n");
				Assert.Contains("Dialog: CrazyTalk |  You need to login CrazyTalk Unity Plug-in | OK -> OK", aOut);
				Assert.DoesNotContain(aOut, s => s.StartsWith("[Select Layer]"));
				Assert.Empty(EditorProject.Roots());

				aOut = EditorProject.Host(sProject, k_sDropped + "click Log Out\nframes 1\ndrop Assets/Nod.uctMotion on hierarchy CTRoot0/Talker\n");
				Assert.Equal("Dialog: CrazyTalk |  You need to login CrazyTalk Unity Plug-in | OK -> OK", aOut[Array.IndexOf(aOut, "> drop Assets/Nod.uctMotion on hierarchy CTRoot0/Talker") + 1]);
			});
		}

		/// <summary>
		/// On an actor, a motion (Scene view) or a script (its Hierarchy row) goes through the Load Motion tab's loaders:
		/// the test files' trailer does not validate, so each is refused with the "invalid" notice and leaves no clip
		/// slot; an idle on a row without an actor, or a motion on a scene object that is no actor, does nothing; a
		/// project on the actor asks the Replace question and Replace leaves one root with the new actor.
		/// </summary>
		[Fact]
		public void DropsOnAnActor_ImportMotionsAndScripts_AndReplaceTheActor()
		{
			InProject(sProject =>
			{
				Transform kProp = new GameObject("Hand", typeof(BoxCollider)).transform;
				foreach (string sName in new[] { "Arm", "Body", "Prop" })
					kProp = kProp.parent = new GameObject(sName).transform;
				kProp.position = new Vector3(1000f, 1000f, 0f);
				string[] aOut;
				try
				{
					aOut = EditorProject.Host(sProject, k_sDropped + "drop Assets/Nod.uctMotion on scene CTRoot0/Talker\n"
						+ "drop Assets/Say.uctScript on hierarchy CTRoot0/Talker\ndrop Assets/Nod.uctMotion on scene Prop/Body/Arm/Hand\n"
						+ "drop Assets/Rest.uctIdle on hierarchy CTRoot0\nanswer Replace\ndrop Assets/Talker.uctProject on scene CTRoot0/Talker\nframes 1\n");
				}
				finally { Object.DestroyImmediate(kProp.gameObject); }

				Assert.Contains(aOut, s => s.StartsWith("Dialog: CrazyTalk | Motion:Nod is invalid!"));
				Assert.Contains(aOut, s => s.StartsWith("Dialog: CrazyTalk | Motion:Say is invalid!"));
				int i = Array.IndexOf(aOut, "> drop Assets/Nod.uctMotion on scene Prop/Body/Arm/Hand");
				Assert.Equal(new[] { "Drag: accepted", "> drop Assets/Rest.uctIdle on hierarchy CTRoot0" }, aOut[(i + 1)..(i + 3)]);
				Assert.Equal("> answer Replace", aOut[Array.IndexOf(aOut, "> drop Assets/Rest.uctIdle on hierarchy CTRoot0") + 1]);
				Assert.Contains(aOut, s => s.StartsWith("Dialog: CrazyTalk |  Do you want to replace this Actor?") && s.EndsWith("-> Replace"));
				Assert.DoesNotContain(aOut, s => s.StartsWith("Error"));

				GameObject kRoot = Assert.Single(EditorProject.Roots());
				GameObject kActor = kRoot.transform.Find("Talker").gameObject;
				Assert.Single(Array.FindAll(kRoot.GetComponentsInChildren<CTActorProperty>(), p => p != null));
				Assert.Equal(new[] { "Talker_motion" }, Array.ConvertAll(AnimationUtility.GetAnimationClips(kActor), k => k != null ? k.name : "(empty)"));
			});
		}

		/// <summary>The Project window draws the icon of each .uct kind beside its item, and none beside other files.</summary>
		[Fact]
		public void ProjectItems_GetTheIconOfTheirExtension()
		{
			InProject(sProject =>
			{
				string[] aOut = EditorProject.Host(sProject, "frames 1\n");
				Assert.Equal(new[] { "Motion_icon", "Idle_icon", "Script_icon", "Model_icon", "Project_icon" },
					Array.ConvertAll(Array.FindAll(aOut, s => s.StartsWith("[Project]")), s => s.Split(" | ")[1]));
			});
		}

		/// <summary>
		/// Entering play mode copies the four State prefs the sign-in stored (free user: all false) onto the actor and
		/// rewrites its folder from its clip; the first play frame sets the auto-run flag, also in a later editor run.
		/// A project change maps the actor to its folder; a DirectX 11 switch and a scene change re-apply its shaders.
		/// </summary>
		[Fact]
		public void PlayModeAndEditorChanges_UpdateTheActors()
		{
			InProject(sProject =>
			{
				EditorProject.Host(sProject, k_sDropped);
				GameObject kActor = Assert.Single(EditorProject.Roots()).transform.Find("Talker").gameObject;
				CTActorProperty kProp = kActor.GetComponent<CTActorProperty>();
				string sFolder = "Assets/Resources/CTResources/Talker";
				Assert.Equal(sFolder, Autorun.m_kCTActorList[kActor]);
				Assert.False(kProp.m_bIsAutoRunUpdated);

				Material kFace = kActor.transform.Find("CtActor/CtmRoot/Face").GetComponent<Renderer>().sharedMaterial;
				Assert.Equal(10f, kFace.GetFloat("_OffsetMin"));
				try
				{
					PlayerSettings.useDirect3D11 = true;
					EditorApplication.update();
					Assert.Equal(200f, kFace.GetFloat("_OffsetMin"));
					kFace.SetFloat("_OffsetMin", 0f);
					EditorApplication.currentScene = "Assets/Other.unity";
					EditorApplication.update();
					Assert.Equal(200f, kFace.GetFloat("_OffsetMin"));
				}
				finally
				{
					PlayerSettings.useDirect3D11 = false;
					EditorApplication.currentScene = "";
					EditorApplication.update();
				}

				kProp.m_kMainFolderPath = "";
				EditorProject.Host(sProject, "play\nframes 1\nstop\n");
				Assert.Equal(sFolder, kProp.m_kMainFolderPath);
				Assert.True(kProp.m_bIsAutoRunUpdated);
				foreach (string s in new[] { "StateRegister", "StateExtension", "StatePlugin", "StateMachine" })
					Assert.False(EditorPrefs.GetBool(s));
				Assert.False(kProp.m_bStateRegister || kProp.m_bStateExtension || kProp.m_bStatePlugin || kProp.m_bStateMachine);
			});
		}

		/// <summary>A project dropped on the Load Actor tab's field before a layer is chosen (warning box shown, field
		/// 65 pixels lower) loads nothing and throws nothing; with Props chosen the same drop loads the actor on layer 9.</summary>
		[Fact]
		public void ProjectDroppedOnTheLoadActorFieldWithoutALayer_LoadsNothingUntilALayerIsChosen()
		{
			InProject(sProject =>
			{
				string[] aOut = EditorProject.Host(sProject, k_sSignedIn + "click Load Actor\nframes 1\n"
					+ "drop Assets/Talker.uctProject on window CrazyTalk 100 155\nframes 1\n");
				Assert.DoesNotContain(aOut, s => s.StartsWith("Error"));
				Assert.Empty(EditorProject.Roots());

				EditorProject.Host(sProject, k_sSignedIn + "click Load Actor\nframes 1\npick " + k_sPopup + " Props\nframes 1\n"
					+ "drop Assets/Talker.uctProject on window CrazyTalk 100 90\nframes 1\n");
				Assert.Equal(9, Assert.Single(EditorProject.Roots()).transform.Find("Talker").gameObject.layer);
			});
		}

		/// <summary>The lines after the last line starting with sFrom, up to the next line starting with sTo.</summary>
		static string[] Section(string[] aOut, string sFrom, string sTo)
		{
			int i = Array.FindLastIndex(aOut, s => s.StartsWith(sFrom, StringComparison.Ordinal));
			return aOut[(i + 1)..Array.FindIndex(aOut, i + 1, s => s.StartsWith(sTo, StringComparison.Ordinal))];
		}

		/// <summary>A new project folder with Talker.uctProject / .uctModel, Nod.uctMotion, Rest.uctIdle and Say.uctScript
		/// under Assets/ (EditorProject.InProject).</summary>
		static void InProject(Action<string> kTest)
		{
			EditorProject.InProject("DragDropTests", kTest, ("Talker.uctModel", FaceRig.Model()), ("Nod.uctMotion", FaceRig.Motion("Nod")),
				("Rest.uctIdle", FaceRig.Motion("Rest")), ("Say.uctScript", FaceRig.Script("Say", EditorProject.Mp3())));
		}
	}
}
