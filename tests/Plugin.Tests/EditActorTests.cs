using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;
using ZendaNix;
using Object = UnityEngine.Object;

namespace Plugin.Tests
{
	/// <summary>Editing a loaded actor on the Load Actor tab (sections 3 and 4, actor depth, layer popup) and its look-at
	/// hot keys in play mode, through the editor host (examples/EditorHost) run in-process on the full face rig (FaceRig).</summary>
	[Collection("Scene")]
	public class EditActorTests
	{
		/// <summary>Sign-in (offline: free user), Talker.uctProject dropped on the scene view, layer 8 "Actors" picked in
		/// the Select Layer window, then the Load Actor tab with the new actor selected.</summary>
		const string k_sLoaded = "type \"Selladex User ID:\" me@example.com\n"
			+ "type Password: secret\nclick Log In\nframes 3\ndrop Assets/Talker.uctProject on scene\nframes 1\n"
			+ "pick \"1.Create or Select a layer for the avatar:\" Actors\nframes 1\nclick Apply\nframes 2\nclick Load Actor\nframes 2";

		static StringWriter s_kOut;

		/// <summary>Feeds the host its actions a line at a time; a check between lines runs when the host asks for the
		/// next line, i.e. after the actions before it are done.</summary>
		sealed class Script : TextReader
		{
			readonly Queue<object> m_kItems = new Queue<object>();
			public Script(object[] aItems) { foreach (object o in aItems) foreach (object k in o is string ? ((string)o).Split('\n') : new[] { o }) m_kItems.Enqueue(k); }
			public override string ReadLine()
			{
				while (m_kItems.Count > 0 && m_kItems.Peek() is Action)
					((Action)m_kItems.Dequeue())();
				return m_kItems.Count > 0 ? (string)m_kItems.Dequeue() : null;
			}
		}

		/// <summary>Runs the host on a new project holding Talker.uctProject (EditorProject.InProject) in an emptied scene:
		/// the load, then the items (action lines and checks), then Log Out.</summary>
		static void Host(params object[] aItems)
		{
			foreach (GameObject go in StandIn.Roots)
				Object.DestroyImmediate(go);
			EditorProject.InProject("EditActorTests", sProject =>
			{
				// the sign-in state outlives a run in this process: an earlier test may have left it signed in
				Action kSignedOut = () => { if (s_kOut.ToString().Contains("[CrazyTalk] Button | Log Out |")) StandIn.Click("Log Out"); };
				Run(sProject, new object[] { "layer 8 Actors\nmenu Tools/\nframes 1", kSignedOut, "frames 1\n" + k_sLoaded }.Concat(aItems).Append("click User LogIn\nframes 1\nclick Log Out\nframes 1").ToArray());
			});
		}

		static void Run(string sProject, object[] aItems)
		{
			// the tool window opens on the User LogIn tab, whatever tab an earlier run in this process left open
			EditorPrefs.SetBool("IsLogOpen", true);
			EditorPrefs.SetBool("IsLoadOpen", false);
			EditorPrefs.SetBool("IsLoadMotionOpen", false);
			TextReader kIn = Console.In;
			TextWriter kConsole = Console.Out;
			s_kOut = new StringWriter();
			Console.SetIn(new Script(aItems));
			Console.SetOut(s_kOut);
			try
			{
				Assert.Equal(0, EditorHost.Program.Main(new[] { sProject }));
			}
			finally
			{
				Console.SetIn(kIn);
				Console.SetOut(kConsole);
				foreach (EditorWindow w in EditorStandIn.Windows)
					w.Close();
			}
		}

		/// <summary>The tool window's line of that control in the last transcript printed so far.</summary>
		static string Line(string sControl)
		{
			return s_kOut.ToString().Replace("\r", "").Split('\n').Last(s => s.StartsWith("[CrazyTalk] " + sControl + " |"));
		}

		static GameObject Actor() { return StandIn.Roots.Select(go => go.transform.Find("Talker")).First(t => t != null).gameObject; }
		static Camera RLCamera() { return Actor().transform.parent.Find("RL Camera").GetComponent<Camera>(); }
		static Vector3 Viewport() { return RLCamera().WorldToViewportPoint(Actor().transform.position) * 100f; }
		static Transform Bone(string sPath) { return Actor().transform.Find(FaceRig.FacialPath + "/" + sPath); }

		/// <summary>The actor's materials that have a colour (the stencil masks have none).</summary>
		static Material[] Coloured()
		{
			return Actor().GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).Where(m => m != null && m.HasProperty("_Color")).ToArray();
		}

		/// <summary>Unticking "Show Actor" fades every material of the actor to alpha 0 and clears the actor's flag; Edit/Undo
		/// brings the flag back and the tab restores each renderer's default opacity; unticking and ticking again
		/// restores them too.</summary>
		[Fact]
		public void ShowActor_UntickFadesTheActor_UndoAndTickRestoreIt()
		{
			Material[] aMats = null;
			float[] aShown = null;
			Host(() => { aMats = Coloured(); aShown = aMats.Select(m => m.color.a).ToArray(); },
				"toggle Show Actor: off\nframes 1", () =>
				{
					Assert.Equal("[CrazyTalk] Toggle | Show Actor: | False | enabled", Line("Toggle | Show Actor:"));
					Assert.False(Actor().GetComponent<CTActorProperty>().m_bShowActor);
					Assert.All(aMats, m => Assert.Equal(0f, m.color.a));
				},
				"undo\nframes 1", () =>
				{
					Assert.Equal("[CrazyTalk] Toggle | Show Actor: | True | enabled", Line("Toggle | Show Actor:"));
					Assert.True(Actor().GetComponent<CTActorProperty>().m_bShowActor);
					Assert.Equal(aShown, aMats.Select(m => m.color.a));
				},
				"toggle Show Actor: off\nframes 1\ntoggle Show Actor: on\nframes 1", () => Assert.Equal(aShown, aMats.Select(m => m.color.a)));
			Assert.Contains(aShown, a => a > 0f);
		}

		/// <summary>Look at Mode and Look at Strength write the actor's CTMouseLookAt; the strength is kept in 0..2; Edit/Undo
		/// puts the last change back.</summary>
		[Fact]
		public void LookAtModeAndStrength_WriteTheLookAt_StrengthClamped_Undone()
		{
			Host("pick \"Look at Mode:\" \"Game View Mode\"\nframes 1", () => Assert.Equal(1, Actor().GetComponent<CTMouseLookAt>().m_nMode),
				"type \"Look at Strength:\" 5\nframes 1", () => Assert.Equal(2f, Actor().GetComponent<CTMouseLookAt>().GetLookStrength()),
				"type \"Look at Strength:\" -1\nframes 1", () => Assert.Equal(0f, Actor().GetComponent<CTMouseLookAt>().GetLookStrength()),
				"undo\nframes 1", () =>
				{
					Assert.Equal(2f, Actor().GetComponent<CTMouseLookAt>().GetLookStrength());
					Assert.Equal("[CrazyTalk] FloatField | Look at Strength: | 2 | enabled", Line("FloatField | Look at Strength:"));
					Assert.Equal(1, Actor().GetComponent<CTMouseLookAt>().m_nMode);
				});
		}

		/// <summary>In play mode (the referee left out by the try's own setup), Ctrl+F2 sets the look-at to mode 2 and the head
		/// follows the mouse; Ctrl+F3 turns it off (mode 0) and the head stays where it is.</summary>
		[Fact]
		public void LookAtHotKeys_InPlayMode_SwitchTheModeAndTheHeadFollowsTheMouse()
		{
			Func<float> Yaw = () => Mathf.DeltaAngle(0f, Actor().transform.Find(FaceRig.HeadPath).localEulerAngles.y);
			float fYaw = 0f;
			Host("pick \"Look at Mode:\" \"Game View Mode\"\nframes 1\nsend CTRoot0/Talker CTReferee.set_enabled false\nplay\nframes 1\n"
				+ "keys LeftControl F2\nframes 1", () => Assert.Equal(2, Actor().GetComponent<CTMouseLookAt>().m_nMode),
				"mouse 1200 700\nframes 30", () => Assert.True((fYaw = Yaw()) < -1f),
				"keys LeftControl F3\nframes 1\nmouse 80 20\nframes 30", () =>
				{
					Assert.Equal(0, Actor().GetComponent<CTMouseLookAt>().m_nMode);
					Assert.Equal(fYaw, Yaw(), 3);
				},
				"mouse 0 0\nstop");
		}

		/// <summary>Preview mouse look at: while on, the other sections are disabled and, once the mouse moves, the head and
		/// eyes turn and the upper eyelids follow the eyes; turning it off puts every bone back.</summary>
		[Fact]
		public void PreviewMouseLookAt_TurnsHeadAndEyes_TurningItOffRestoresThePose()
		{
			Dictionary<Transform, (Vector3, Quaternion)> kPose = null;
			Host(() => { kPose = Actor().GetComponentsInChildren<Transform>().ToDictionary(t => t, t => (t.localPosition, t.localRotation)); },
				"click playBT_icon_20x20\nframes 2\npress CrazyTalk 400 700\nframes 30", () =>
				{
					Assert.Equal("[CrazyTalk] Toggle | Show Actor: | True | disabled", Line("Toggle | Show Actor:"));
					Assert.EndsWith("| enabled", Line("Popup | Look at Mode:"));
					Assert.EndsWith("| disabled", Line("Slider | X:"));
					Assert.NotEqual(Quaternion.identity, Actor().transform.Find(FaceRig.HeadPath).localRotation);
					Assert.NotEqual(Quaternion.identity, Bone("Bone_Eye-L/Eyeball_L").localRotation);
					Assert.NotEqual(Quaternion.identity, Bone("Bone_Eye-R/Eyeball_R").localRotation);
					Assert.NotEqual(0.012f, Bone("Bone_Eye-L/Bone_Eyelid-L-Up").localPosition.y, 4);
				},
				"click playBT_icon_20x20_click\nframes 1", () =>
				{
					Assert.EndsWith("| enabled", Line("Slider | X:"));
					foreach (KeyValuePair<Transform, (Vector3, Quaternion)> kv in kPose)
					{
						Quaternion q = kv.Key.localRotation, k = kv.Value.Item2;
						Assert.True((kv.Key.localPosition - kv.Value.Item1).magnitude < 1e-4f
							&& (q * Vector3.forward - k * Vector3.forward).magnitude + (q * Vector3.up - k * Vector3.up).magnitude < 1e-3f, kv.Key.name);
					}
				});
		}

		/// <summary>4. Edit Actor Position: a press on a grid cell moves the actor to that cell of its camera's viewport
		/// (17/50/84 %); X and Y are kept in -100..200 %, Scale in 0.001..10; an actor moved or scaled in the scene view
		/// brings the sliders along.</summary>
		[Fact]
		public void EditActorPosition_GridCellsAndSliders_MoveAndScaleTheActor()
		{
			Host("press CrazyTalk 70 410\nframes 1", () =>
				{
					Assert.Equal(17f, Viewport().x, 0);
					Assert.Equal(84f, Viewport().y, 0);
					Assert.Equal("[CrazyTalk] Toggle | position_01_click | True | enabled", Line("Toggle | position_01_click"));
				},
				"press CrazyTalk 150 490\nframes 1", () =>
				{
					Assert.Equal(84f, Viewport().x, 0);
					Assert.Equal(17f, Viewport().y, 0);
				},
				"type X: 300\nframes 1\ntype Y: -150\nframes 1", () =>
				{
					Assert.Equal(200f, Viewport().x, 0);
					Assert.Equal(-100f, Viewport().y, 0);
				},
				"type Scale: 20\nframes 1", () => Assert.Equal(new Vector3(10f, 1f, 10f), Actor().transform.localScale),
				"type Scale: 0\nframes 1", () => Assert.Equal(0.001f, Actor().transform.localScale.x, 5),
				"press Scene 10 10\nsend CTRoot0/Talker Transform.set_localPosition 0,0,0\nsend CTRoot0/Talker Transform.set_localScale 3,1,3\nframes 2", () =>
				{
					Assert.Equal("[CrazyTalk] FloatField | X: | 50 | enabled", Line("FloatField | X:"));
					Assert.Equal("[CrazyTalk] FloatField | Y: | 50 | enabled", Line("FloatField | Y:"));
					Assert.Equal("[CrazyTalk] FloatField | Scale: | 3 | enabled", Line("FloatField | Scale:"));
				});
		}

		/// <summary>Actor Depth sets the RL Camera's depth, kept in 0..100; Edit/Undo puts the last depth back. An Edit/Undo
		/// while the Load Motion tab is open and the actor has lost its CTActorProperty passes without an error.</summary>
		[Fact]
		public void ActorDepth_SetsTheCameraDepth_Clamped_Undone()
		{
			Host("type \"Actor Depth:\" 150\nframes 1", () => Assert.Equal(100f, RLCamera().depth),
				"type \"Actor Depth:\" -5\nframes 1", () => Assert.Equal(0f, RLCamera().depth),
				"undo\nframes 1", () =>
				{
					Assert.Equal(100f, RLCamera().depth);
					Assert.Equal("[CrazyTalk] FloatField | Actor Depth: | 100 | enabled", Line("FloatField | Actor Depth:"));
				},
				"click Load Motion\nframes 1", () => Object.DestroyImmediate(Actor().GetComponent<CTActorProperty>()),
				"undo\nframes 1", () => Assert.DoesNotContain("Error", s_kOut.ToString()));
		}

		/// <summary>The layer popup puts the actor, its children and its background on the picked layer and makes the RL
		/// Camera see only that layer; "Add Layer..." runs the Tags and Layers menu once and keeps the layer.</summary>
		[Fact]
		public void LayerPopup_RelayersTheActorAndItsCamera_AddLayerOpensTagsAndLayers()
		{
			Host("layer 9 Other\nframes 1\npick \"1.Create or Select a layer for the avatar:\" Other\nframes 1", () =>
				{
					Assert.All(Actor().GetComponentsInChildren<Transform>(true), t => Assert.Equal(9, t.gameObject.layer));
					Assert.Equal(9, Actor().transform.parent.Find("Background").gameObject.layer);
					Assert.Equal(1 << 9, RLCamera().cullingMask);
				},
				"pick \"1.Create or Select a layer for the avatar:\" \"Add Layer...\"\nframes 2", () =>
				{
					Assert.Single(s_kOut.ToString().Replace("\r", "").Split('\n'), s => s.StartsWith("Menu: Edit/Project Settings/Tags and Layers"));
					Assert.Equal("[CrazyTalk] Popup | 1.Create or Select a layer for the avatar: | Other | enabled", Line("Popup | 1.Create or Select a layer for the avatar:"));
					Assert.Equal(9, Actor().layer);
				}, "layer 9 \"\"");
		}

		/// <summary>In play mode ShowActor(opacity, 0, 0) sets the materials to that opacity at once, down and up; an
		/// instant fade of the Background (no RLMeshPropertyControl) reaches its target too.</summary>
		[Fact]
		public void ShowActor_InstantFadesToAnOpacity_ReachIt()
		{
			Func<float> Face = () => Actor().transform.Find("CtActor/CtmRoot/Face").GetComponent<Renderer>().sharedMaterial.color.a;
			Host("send CTRoot0/Talker CTReferee.set_enabled false\nplay\nframes 1\nsend CTRoot0/Talker CTPluginAPI.ShowActor 0.5 0 0\nframes 2",
				() => Assert.Equal(0.5f, Face(), 3),
				"send CTRoot0/Talker CTPluginAPI.ShowActor 0.8 0 0\nframes 2", () =>
				{
					Assert.Equal(0.8f, Face(), 3);
					GameObject kBg = Actor().transform.parent.Find("Background").gameObject;
					Assert.True(kBg.GetComponent<RLMeshEffectControl>().ShowHideMesh(RLMeshEffectControl.MODE_FADE_OUT, 0f, false, 0.5f));
					Assert.Equal(0.5f, kBg.GetComponent<Renderer>().sharedMaterial.color.a, 3);
				}, "stop");
		}

		/// <summary>The editor's gaze step (CUnityGUIFunction.EditorGaze) turns the head with the scene view's camera set
		/// and leaves both the actor's RL Camera and the scene camera as they were.</summary>
		[Fact]
		public void EditorGaze_LeavesTheCamerasAsTheyWere()
		{
			Host(() =>
			{
				GameObject kActor = Actor();
				bool bAwake = true;
				Camera kScene = SceneView.lastActiveSceneView.camera;
				(float, float, bool) kRL = (RLCamera().nearClipPlane, RLCamera().fieldOfView, RLCamera().orthographic);
				(float, float, bool) kSc = (kScene.nearClipPlane, kScene.fieldOfView, kScene.orthographic);
				for (int i = 0; i < 10; i++)
					Assert.True(CUnityGUIFunction.EditorGaze(ref kActor, ref bAwake, 30f, 1, 1f));
				Assert.NotEqual(Quaternion.identity, Actor().transform.Find(FaceRig.HeadPath).localRotation);
				Assert.Equal(kRL, (RLCamera().nearClipPlane, RLCamera().fieldOfView, RLCamera().orthographic));
				Assert.Equal(kSc, (kScene.nearClipPlane, kScene.fieldOfView, kScene.orthographic));
			});
		}

		/// <summary>RLCameraControl.UpdateViewPort puts the camera straight in front of the target's bounds centre, at a
		/// distance that does not change when the target moves in depth.</summary>
		[Fact]
		public void CameraUpdateViewPort_PutsTheCameraInFrontOfTheTarget()
		{
			float fDistance = 0f;
			Func<Vector3> Center = () => Actor().transform.parent.Find("Background").GetComponent<Renderer>().bounds.center;
			Host("send \"CTRoot0/RL Camera\" RLCameraControl.UpdateViewPort CTRoot0/Background 0", () =>
				{
					Assert.Equal(0f, (RLCamera().transform.forward - Vector3.back).magnitude, 3);
					Assert.Equal(0f, ((Vector2)(RLCamera().transform.position - Center())).magnitude, 3);
					fDistance = Vector3.Distance(RLCamera().transform.position, Center());
				},
				"send CTRoot0/Background Transform.set_localPosition 0,0,2\nsend \"CTRoot0/RL Camera\" RLCameraControl.UpdateViewPort CTRoot0/Background 0",
				() => Assert.Equal(fDistance, Vector3.Distance(RLCamera().transform.position, Center()), 3));
		}

		/// <summary>A rigid mesh hung on CtmRoot (the skeleton's second bone) loads onto CtmRoot; a second motion, without
		/// the blinking eyelids, loaded on the same CTUBAnimation adds its clip.</summary>
		[Fact]
		public void RigidMeshOnCtmRoot_Loads_AndASecondMotionLoadsOnTheSameAnimation()
		{
			UctMesh kHat = UctMesh.Quad("Hat", null);
			kHat.Skinned = false;
			kHat.RefBone = 2;
			UctMesh kBackground = UctMesh.Quad("Background", null);
			kBackground.Skinned = false;
			byte[] aProject = UctWriter.Project("Talker", kBackground, FaceRig.ActorName, FaceRig.Bones(), FaceRig.Meshes().Append(kHat).ToList(), FaceRig.Talk(), EditorProject.Mp3());
			UctMotion kNod = FaceRig.Talk();
			kNod.Nodes.RemoveRange(6, kNod.Nodes.Count - 6); // Actor … Head
			EditorProject.InProject("EditActorTests", sProject =>
			{
				GameObject kActor = null;
				Camera kCamera = null;
				new LoadTab().Loading(ref kActor, ref kCamera, AssetDatabase.LoadAssetAtPath<Object>("Assets/Talker.uctProject"), 8);
				Assert.Same(kActor.transform.Find("CtActor/CtmRoot"), kActor.transform.Find("CtActor/CtmRoot/Hat").parent);
				NorviVel.CTMotionReader kReader = new NorviVel.CTMotionReader();
				kReader.ImportCharacter(kActor);
				Assert.True(kReader.LoadFile(UctWriter.MotionFile(kNod)));
				Assert.True(kActor.GetComponent<CTUBAnimation>().AddAnimationClip("Nod", kReader.GetMotionData()));
				Assert.NotNull(kActor.GetComponent<Animation>().GetClip("Nod"));
			}, ("Talker.uctProject", aProject));
		}
	}
}
