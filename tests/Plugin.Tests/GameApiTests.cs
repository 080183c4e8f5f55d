using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Plugin.Tests
{
	/// <summary>
	/// The game API (CTPluginAPI) and the face components in play mode, on an actor the editor's load path
	/// (LoadTab.Loading) built from the full face rig with a 0.8 s clip and a voice. The referee is left out
	/// by each test's own setup: for a free user it removes the actor on this machine's Linux editor (first test).
	/// </summary>
	[Collection("Scene")]
	public class GameApiTests : IDisposable
	{
		private const float k_fStep = 1f / 30f;
		private const string k_sClip = "Talker_motion";
		private readonly string m_sProject, m_sOldDir, m_sOldData;
		private GameObject m_kRoot, m_kActor;
		private CTPluginAPI m_kApi;
		private Animation m_kAnimation;
		private readonly List<string> m_aEvents = new List<string>();

		public GameApiTests()
		{
			m_sProject = Path.Combine(Path.GetTempPath(), "GameApiTests-" + Guid.NewGuid().ToString("N"));
			m_sOldDir = Directory.GetCurrentDirectory();
			m_sOldData = StandIn.DataPath;
			Directory.CreateDirectory(Path.Combine(m_sProject, "Assets"));
			UctMotion kTalk = FaceRig.Talk();
			kTalk.FrameTime = 0.1f; // the reader doubles it: 5 keys 0.2 s apart, a 0.8 s clip
			UctMesh kBackground = UctMesh.Quad("Background", null);
			kBackground.Skinned = false;
			File.WriteAllBytes(Path.Combine(m_sProject, "Assets", "Talker.uctProject"),
				UctWriter.Project("Talker", kBackground, FaceRig.ActorName, FaceRig.Bones(), FaceRig.Meshes(), kTalk, EditorProject.Mp3()));
		}

		public void Dispose()
		{
			EditorApplication.isPlaying = false;
			Object.DestroyImmediate(m_kActor);
			Object.DestroyImmediate(m_kRoot);
			StandIn.MousePosition = new Vector2(0f, 0f);
			Directory.SetCurrentDirectory(m_sOldDir);
			StandIn.DataPath = m_sOldData;
			Directory.Delete(m_sProject, true);
		}

		/// <summary>Loads the project as the Select Layer window's Apply does (actor, camera, layer 8), removes the referee,
		/// enters play mode and records the events.</summary>
		private void Load()
		{
			EditorProject.Open(m_sProject);
			Camera kCamera = null;
			new LoadTab().Loading(ref m_kActor, ref kCamera, AssetDatabase.LoadAssetAtPath<Object>("Assets/Talker.uctProject"), 8);
			m_kRoot = m_kActor.transform.parent.gameObject;
			Object.DestroyImmediate(m_kActor.GetComponent<CTReferee>());
			m_kApi = m_kActor.GetComponent<CTPluginAPI>();
			m_kAnimation = m_kActor.GetComponent<Animation>();
			EditorApplication.isPlaying = true;
			m_kApi.playStateChanged += (s, sClip, t) => m_aEvents.Add(s + " " + sClip);
			m_kApi.lookatStateChanged += (s, k) => m_aEvents.Add("LookAt " + s + (k != null ? " " + k.name : ""));
			m_kApi.gazeStateChanged += s => m_aEvents.Add("Gaze " + s);
			m_kApi.showStateChanged += s => m_aEvents.Add(s.ToString());
			m_kApi.transformStateChanged += s => m_aEvents.Add("Transform " + s);
			Frames(1);
		}

		private static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				StandIn.Frame(k_fStep);
		}

		/// <summary>The events without the per-frame ones (Playing, Looking, Gazing, Hiding, Showing, Transforming).</summary>
		private List<string> Changes()
		{
			return m_aEvents.FindAll(s => !s.StartsWith("Playing") && !s.EndsWith("Looking") && !s.EndsWith("Gazing")
				&& !s.EndsWith("Hiding") && !s.EndsWith("Showing") && !s.EndsWith("Transforming"));
		}

		private Transform Find(string sPath) { return m_kActor.transform.Find(sPath); }

		/// <summary>
		/// Through the editor host: a free user (offline sign-in) loads the project by a drop on the Scene view and
		/// enters play mode. On the first play frame the referee removes the actor's CtActor and draws its upgrade banner.
		/// </summary>
		[Fact]
		public void Referee_ForAFreeUserOnThisPlatform_RemovesTheActorAndShowsTheUpgradeBanner()
		{
			string sHost = Path.Combine(m_sProject, "Host");
			Directory.CreateDirectory(Path.Combine(sHost, "Assets"));
			File.Move(Path.Combine(m_sProject, "Assets", "Talker.uctProject"), Path.Combine(sHost, "Assets", "Talker.uctProject"));
			string[] aOut = EditorProject.Run(sHost, "layer 8 Actors\nmenu Tools/\nframes 1\ntype \"Selladex User ID:\" me@example.com\n"
				+ "type Password: secret\nclick Log In\nframes 3\ndrop Assets/Talker.uctProject on scene\nframes 1\n"
				+ "pick \"1.Create or Select a layer for the avatar:\" Actors\nframes 1\nclick Apply\nframes 2\nplay\nframes 1\n"
				+ "click Log Out\nframes 1\n"); // the sign-in state lives on in the process
			m_kActor = StandIn.Find("CTRoot0/Talker");
			m_kRoot = StandIn.Find("CTRoot0");
			Assert.True(m_kActor);
			Assert.Null(m_kActor.transform.Find("CtActor"));
			Assert.Contains("[Game] Box | Please upgrade to the paid version of CrazyTalk Unity Plug-in |  | enabled", aOut);
		}

		/// <summary>
		/// Play, Pause, Play(delay) to resume, Stop: the clip moves the bones frame by frame and the voice plays;
		/// playStateChanged reports Start, Pause, Start (resumed at the paused time), Stop, and Eof at the end of the clip.
		/// </summary>
		[Fact]
		public void Playback_MovesTheBonesAndPlaysTheVoice_AndReportsEachChange()
		{
			Load();
			Transform kJaw = Find(FaceRig.FacialPath + "/Bone_Jaw_offset/Bone_Jaw01");
			AudioSource kVoice = m_kActor.GetComponent<AudioSource>();

			m_kApi.Play(k_sClip, false, 0f);
			Frames(3);
			float fJaw = kJaw.localEulerAngles.x;
			Frames(3);
			Assert.True(kJaw.localEulerAngles.x > fJaw);
			Assert.True(kVoice.isPlaying);
			Assert.Equal(k_sClip + "Audio", kVoice.clip.name);

			m_kApi.Pause(0f);
			Frames(2);
			float fPaused = m_kAnimation[k_sClip].time;
			Frames(3);
			Assert.Equal(fPaused, m_kAnimation[k_sClip].time);
			Assert.False(kVoice.isPlaying);
			m_kApi.Play(0f);
			Frames(2);
			Assert.InRange(m_kAnimation[k_sClip].time, fPaused + 0.01f, fPaused + 0.1f);
			m_kApi.Stop(0f);
			Frames(2);
			Assert.False(m_kAnimation.IsPlaying(k_sClip));
			Assert.False(kVoice.isPlaying);
			m_kApi.Play(k_sClip, false, 0f);
			Frames(40);

			Assert.Contains("Playing " + k_sClip, m_aEvents);
			Assert.Equal(Array.ConvertAll(new[] { "Start", "Pause", "Start", "Stop", "Start", "Eof" }, s => s + " " + k_sClip), Changes());
		}

		/// <summary>
		/// Each frame CTPluginAPI runs the blink morph: an upper eyelid lowered to within a millimetre of the lower one
		/// gets its five mapped vertices pinned onto the lower lid's; opened again, they go back. (The rig's own blink
		/// stops short of that: its lid rows lie 1 mm apart in depth.)
		/// </summary>
		[Fact]
		public void EachFrame_TheBlinkMorphPinsAClosingUpperLidOntoTheLowerOne()
		{
			Load();
			Transform kLid = Find(FaceRig.FacialPath + "/Bone_Eye-L/Bone_Eyelid-L-Up");
			Mesh kFace = Find("CtActor/CtmRoot/Face").GetComponent<SkinnedMeshRenderer>().sharedMesh;
			Vector3[] aOpen = kFace.vertices;
			Vector3 kRest = kLid.localPosition;
			kLid.localPosition = kRest + new Vector3(0f, -0.0195f, 0.001f); // the upper row 0.5 mm above the lower one
			Frames(1);
			Vector3[] aShut = kFace.vertices;
			int nPinned = 0;
			for (int i = 0; i < aOpen.Length; i++)
				if ((aShut[i] - aOpen[i]).sqrMagnitude > 1e-10f)
					nPinned++;
			Assert.Equal(5, nPinned);
			kLid.localPosition = kRest;
			Frames(1);
			Assert.Equal(aOpen, kFace.vertices);
		}

		/// <summary>PlayQueue plays the clips in turn, each after its delay, while SetIdleMotion's clip loops below them
		/// on layer -1; SetIdleMotion("") stops it. The game's own playStateChanged subscriber outlives the queue, and a
		/// queue asked for twice plays each clip once.</summary>
		[Fact]
		public void PlayQueue_PlaysTheClipsInTurnAfterTheirDelays_OverTheIdle()
		{
			Load();
			m_kAnimation.AddClip(m_kAnimation.GetClip(k_sClip), "Nod");
			m_kAnimation.AddClip(m_kAnimation.GetClip(k_sClip), "Rest");
			m_kApi.SetIdleMotion("Rest");
			m_kApi.PlayQueue(new[] { k_sClip, "Nod" }, new[] { 0f, 0.5f });
			Frames(40);
			Assert.Equal(new[] { "Start " + k_sClip, "Eof " + k_sClip }, Changes());
			Assert.False(m_kAnimation.IsPlaying("Nod"));
			Frames(10);
			Assert.True(m_kAnimation.IsPlaying("Nod"));
			Frames(40);
			Assert.Equal(new[] { "Start " + k_sClip, "Eof " + k_sClip, "Start Nod", "Eof Nod" }, Changes());
			Assert.True(m_kAnimation.IsPlaying("Rest"));
			Assert.Equal(-1, m_kAnimation["Rest"].layer);
			m_kApi.SetIdleMotion("");
			Assert.False(m_kAnimation.IsPlaying("Rest"));

			m_aEvents.Clear();
			m_kApi.PlayQueue(new[] { k_sClip, "Nod", k_sClip }, new float[0]);
			m_kApi.PlayQueue(new[] { k_sClip, "Nod", k_sClip }, new float[0]);
			Frames(100);
			Assert.Equal(new[] { "Start " + k_sClip, "Eof " + k_sClip, "Start Nod", "Eof Nod", "Start " + k_sClip, "Eof " + k_sClip }, Changes());
		}

		/// <summary>After Pause of one clip, Play of another starts that one from its beginning and reports it.</summary>
		[Fact]
		public void Play_OfAnotherClipAfterAPause_StartsItFromTheBeginning()
		{
			Load();
			m_kAnimation.AddClip(m_kAnimation.GetClip(k_sClip), "Nod");
			m_kApi.Play(k_sClip, false, 0f);
			Frames(12);
			m_kApi.Pause(0f);
			Frames(2);
			m_kApi.Play("Nod", false, 0f);
			Frames(2);
			Assert.InRange(m_kAnimation["Nod"].time, 0f, 0.1f);
			Assert.Equal(new[] { "Start " + k_sClip, "Pause " + k_sClip, "Start Nod" }, Changes());
		}

		/// <summary>Stop finds a clip a game script played on the Animation itself, stops it and reports it.</summary>
		[Fact]
		public void Stop_StopsAClipPlayedOnTheAnimationDirectly()
		{
			Load();
			m_kAnimation.Play(k_sClip);
			Frames(3);
			m_kApi.Stop(0f);
			Frames(1);
			Assert.False(m_kAnimation.IsPlaying(k_sClip));
			Assert.Equal(new[] { "Stop " + k_sClip }, Changes());
		}

		/// <summary>
		/// SetLookAtMode FullScreen: head and eyes turn toward the mouse (to one side and then the other), after the
		/// look-at delay; Off: the mouse is not followed; TargetTracking: toward the target; ActorGaze: aside for its
		/// duration. lookatStateChanged and gazeStateChanged report Start and End.
		/// </summary>
		[Fact]
		public void LookAt_TurnsHeadAndEyesTowardTheMouseOrTarget_AndGazeTurnsThemAside()
		{
			Load();
			Transform kHead = Find(FaceRig.HeadPath);
			Transform kEye = Find(FaceRig.FacialPath + "/Bone_Eye-L/Eyeball_L");
			Func<float> Yaw = () => Mathf.DeltaAngle(0f, kHead.localEulerAngles.y);
			Assert.True(m_kApi.SetLookAtMode(LookAtMode.FullScreen));
			Assert.True(m_kApi.SetLookAtStrength(1f));
			Assert.True(m_kApi.SetLookAtDelay(1f));
			Frames(1);
			StandIn.MousePosition = new Vector2(1200f, 700f);
			Frames(20);
			Assert.Equal(0f, Yaw(), 3); // still in the 1 s delay
			Frames(40);
			Assert.True(Yaw() < -1f);
			Assert.True(Quaternion.Angle(Quaternion.identity, kEye.localRotation) > 1f);
			StandIn.MousePosition = new Vector2(80f, 20f);
			Frames(60);
			Assert.True(Yaw() > 1f);
			Frames(90); // the mouse rests: the look ends
			Assert.Equal(new[] { "LookAt Start", "LookAt End" }, Changes());

			m_kApi.SetLookAtDelay(0f);
			Assert.True(m_kApi.SetLookAtMode(LookAtMode.Off));
			StandIn.MousePosition = new Vector2(1200f, 700f);
			Frames(30);
			Assert.Equal(0f, Yaw(), 3);

			GameObject kTarget = new GameObject("Target");
			try
			{
				Camera kCamera = m_kRoot.GetComponentInChildren<Camera>();
				kTarget.transform.position = kCamera.ScreenToWorldPoint(new Vector3(80f, 360f, kCamera.WorldToScreenPoint(kHead.position).z));
				Assert.True(m_kApi.SetLookAtMode(LookAtMode.TargetTracking, kTarget));
				Frames(30);
				Assert.True(Yaw() > 1f);
				Assert.Contains("LookAt Start Target", m_aEvents);
			}
			finally { Object.DestroyImmediate(kTarget); }

			m_aEvents.Clear();
			Assert.True(m_kApi.SetLookAtMode(LookAtMode.Off));
			m_kApi.ActorGaze(90f, 50, 0f, 1f);
			Frames(20);
			Assert.True(Yaw() < -1f);
			Frames(60);
			Assert.Contains("Gaze Start", m_aEvents);
			Assert.Contains("Gaze End", m_aEvents);
		}

		/// <summary>
		/// ShowActor(false) fades the materials out over its duration and ShowActor(opacity) to that opacity;
		/// showStateChanged reports the start and end of each fade.
		/// </summary>
		[Fact]
		public void ShowActor_FadesTheMaterialsOverTheDuration()
		{
			Load();
			Renderer kFace = Find("CtActor/CtmRoot/Face").GetComponent<Renderer>();
			m_kApi.ShowActor(false, 0f, 1f);
			Frames(16);
			Assert.InRange(kFace.sharedMaterial.color.a, 0.05f, 0.95f);
			Frames(20);
			Assert.Equal(0f, kFace.sharedMaterial.color.a, 3);
			m_kApi.ShowActor(0.5f, 0.5f, 0.5f);
			Frames(10);
			Assert.Equal(0f, kFace.sharedMaterial.color.a, 3); // the delay
			Frames(25);
			Assert.Equal(0.5f, kFace.sharedMaterial.color.a, 2);
			Assert.Equal(new[] { "StartHide", "EndHide", "StartShow", "EndShow" }, Changes());
		}

		/// <summary>
		/// ActorTransform moves the actor to a screen point (percent of the screen, y from the bottom) and scales it over
		/// the duration; Actor3DTransform to a world point; transformStateChanged reports Start and End. SetActorDepth sets
		/// its camera's depth; that camera renders without fog.
		/// </summary>
		[Fact]
		public void Transforms_MoveAndScaleTheActorOverTheDuration_AndItsCameraRendersWithoutFog()
		{
			Load();
			Camera kCamera = m_kRoot.GetComponentInChildren<Camera>();
			Transform kActor = m_kActor.transform;
			m_kApi.ActorTransform(new Vector2(25f, 25f), 0.5f, 0f, 1f);
			Frames(16);
			Assert.InRange(kActor.localScale.x, 0.55f, 0.95f);
			Frames(20);
			Assert.Equal(0.5f, kActor.localScale.x, 3);
			Vector3 kOnScreen = kCamera.WorldToScreenPoint(kActor.position);
			Assert.Equal(Screen.width * 0.25f, kOnScreen.x, 0);
			Assert.Equal(Screen.height * 0.25f, kOnScreen.y, 0);
			m_kApi.Actor3DTransform(new Vector3(1f, 2f, 0f), 2f, 0f, 0.5f);
			Frames(20);
			Assert.Equal(new Vector3(1f, 2f, 0f), kActor.position);
			Assert.Equal(2f, kActor.localScale.x, 3);
			Assert.Equal(new[] { "Transform Start", "Transform End", "Transform Start", "Transform End" }, Changes());

			Assert.True(m_kApi.SetActorDepth(5f));
			Assert.Equal(5f, kCamera.depth);
			FogProbe kProbe = kCamera.gameObject.AddComponent<FogProbe>();
			RenderSettings.fog = true;
			try
			{
				Frames(1);
				Assert.False(kProbe.m_bFogInRender);
				Assert.True(RenderSettings.fog);
			}
			finally { RenderSettings.fog = false; }
		}

		/// <summary>Records the fog flag while its camera renders (after CameraFogControl's OnPreRender).</summary>
		private sealed class FogProbe : MonoBehaviour
		{
			public bool m_bFogInRender = true;
			private void OnPreRender() { m_bFogInRender = RenderSettings.fog; }
		}
	}
}
