using System;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Plugin.Tests
{
	/// <summary>The inspector of an actor's AvatarShaderControl (AvatarShaderControlerEditor): lit/unlit switch, depth scale,
	/// locks.</summary>
	[Collection("Scene")]
	public class ShaderInspectorTests
	{
		/// <summary>Through the host: sign in, load the full-rig project, inspect the actor, tick "Lighted Shader" (the
		/// materials take the lit shaders, the slider is enabled), drag "Scale Depth" to 2.5 (CtmRoot's Y scale follows
		/// when the drag ends), untick (the unlit shaders come back).</summary>
		[Fact]
		public void Host_LightedShaderSwitchesTheMaterials_AndADragScalesTheDepth()
		{
			string[] a = null;
			EditorProject.InProject("ShaderInspectorTests", sProject =>
				a = EditorProject.Run(sProject, "layer 8 Actors\nmenu Tools/\nframes 1\ntype \"Selladex User ID:\" me@example.com\n"
					+ "type Password: secret\nclick Log In\nframes 3\nclick Load Actor\nframes 1\n"
					+ "drop Assets/Talker.uctProject on scene\nframes 1\nclick User LogIn\nframes 1\n"
					+ "pick \"1.Create or Select a layer for the avatar:\" Actors\nframes 1\nclick Apply\nframes 2\n"
					+ "inspect CTRoot0/Talker\nframes 1\ntoggle \"\" on\nframes 1\ndump\n"
					+ "drag \"Scale Depth:\" 2.5\nframes 1\ntoggle \"\" off\nframes 1\ndump\nclick Log Out\nframes 1\n"));
			string[] aLit = a.SkipWhile(s => s != "> toggle \"\" on").ToArray();
			string[] aDrag = aLit.SkipWhile(s => s != "> drag \"Scale Depth:\" 2.5").ToArray();
			string[] aOff = aDrag.SkipWhile(s => s != "> toggle \"\" off").ToArray();
			Assert.Contains("Inspector: AvatarShaderControlerEditor on Talker", a);
			Assert.Contains("[Inspector Talker] Slider | Scale Depth: | 1 | enabled", aLit);
			Assert.Contains(aLit, s => s.Trim() == "material FaceMat (EVRIVEL/Transparent)");
			Assert.Contains(aLit, s => s.Trim() == "material TeethMat (EVRIVEL/Stencil/Transparent_StencilAttach)");
			Assert.Contains(aLit, s => s.Trim().StartsWith("CtmRoot [", StringComparison.Ordinal) && s.EndsWith("scale (1, 1, 1)"));
			Assert.Contains("[Inspector Talker] Slider | Scale Depth: | 2.5 | enabled", aDrag);
			Assert.Contains(aOff, s => s.Trim().StartsWith("CtmRoot [", StringComparison.Ordinal) && s.EndsWith("scale (1, 2.5, 1)"));
			Assert.Contains("[Inspector Talker] Slider | Scale Depth: | 2.5 | disabled", aOff);
			Assert.Contains(aOff, s => s.Trim() == "material FaceMat (EVRIVEL/UnLitTransparent)");
			Assert.Contains(aOff, s => s.Trim() == "material TeethMat (EVRIVEL/Stencil/UnLitTransparent_StencilAttach)");
		}

		/// <summary>A drag applies the depth once, on MouseUp, even when its last MouseDrag left the value unchanged: CtmRoot's
		/// Y scale and the normals (recomputed as if flattened to a quarter of the depth) wait for the drag's end. A typed value
		/// applies at once, kept within 0.05..10.</summary>
		[Fact]
		public void ScaleDepth_AppliesWhenTheDragEnds_AndTypedValuesAtOnce()
		{
			EditorProject.InProject("ShaderInspectorTests", sProject =>
			{
				GameObject kRoot = null, kActor = null;
				Editor kEditor = null;
				try
				{
					float? fProgress = 0f;
					kActor = CUnityGUIFunction.LoadProj(ref kRoot, ref fProgress, AssetDatabase.LoadAssetAtPath<Object>("Assets/Talker.uctProject"));
					kActor.GetComponent<CTActorProperty>().m_bIlluminatedShader = true;
					kEditor = Editor.CreateEditor(kActor.GetComponent<AvatarShaderControl>(), typeof(AvatarShaderControlerEditor));
					Transform kCtmRoot = kActor.transform.Find("CtActor/CtmRoot");
					Mesh kFace = kCtmRoot.Find("Face").GetComponent<SkinnedMeshRenderer>().sharedMesh;
					Vector3[] aLoaded = kFace.normals;
					StandIn.RunGUIFrame(kEditor.OnInspectorGUI);

					Pass(kEditor, EventType.MouseDown);
					StandIn.Type("Scale Depth", "2.5");
					Pass(kEditor, EventType.MouseDrag);
					StandIn.Type("Scale Depth", "2.5");
					Pass(kEditor, EventType.MouseDrag);
					Assert.Equal(1f, kCtmRoot.localScale.y);
					Assert.Equal(aLoaded, kFace.normals);
					Pass(kEditor, EventType.MouseUp);
					Assert.Equal(2.5f, kCtmRoot.localScale.y);
					Vector3[] aDragged = kFace.normals;
					Assert.NotEqual(aLoaded, aDragged);
					CUnityGUIFunction.ScaleMeshAndRecalculateNormal(kActor, new Vector3(1f, 1f, 2.5f / 4f));
					Assert.Equal(aDragged, kFace.normals);

					StandIn.Type("Scale Depth", "0.02");
					StandIn.RunGUIFrame(kEditor.OnInspectorGUI);
					Assert.Equal(0.05f, kCtmRoot.localScale.y);
					Assert.Equal(0.05f, kActor.GetComponent<AvatarShaderControl>().ZDepth);
				}
				finally { Object.DestroyImmediate(kEditor); }
			});
		}

		/// <summary>The version check at Awake and the preview flag: an actor of another version than "1.2", or an object
		/// without CTActorProperty (null), shows the warning and its controls are disabled; while a preview runs they are
		/// disabled without the warning; a current actor outside a preview takes the toggle.</summary>
		[Theory]
		[InlineData(null, false, true, false)]
		[InlineData("1.1", false, true, false)]
		[InlineData("", false, true, false)]
		[InlineData("1.2", true, false, false)]
		[InlineData("1.2", false, false, true)]
		public void OldVersionOrPreview_LocksTheControls(string sVersion, bool bPreview, bool bWarning, bool bEnabled)
		{
			GameObject kActor = new GameObject("Old");
			Editor kEditor = null;
			try
			{
				if (sVersion != null)
					kActor.AddComponent<CTActorProperty>().m_kVersion = sVersion;
				AvatarShaderControl kControl = kActor.AddComponent<AvatarShaderControl>();
				kControl.IsPreview = bPreview;
				kEditor = Editor.CreateEditor(kControl, typeof(AvatarShaderControlerEditor));
				StandIn.Toggle("", true);
				string[] a = StandIn.RunGUIFrame(kEditor.OnInspectorGUI);

				Assert.Equal(bWarning, a.Contains("Label | The version of this actor is not latest. Please parse it again. |  | enabled"));
				Assert.EndsWith("| " + bEnabled + " | " + (bEnabled ? "enabled" : "disabled"), a.Single(s => s.StartsWith("Toggle |", StringComparison.Ordinal)));
				Assert.Equal(bEnabled, kControl.IsIlluminatedShder);
				Assert.Equal(bEnabled, kActor.GetComponent<CTActorProperty>()?.m_bIlluminatedShader ?? false);
			}
			finally
			{
				StandIn.ClearInput();
				Object.DestroyImmediate(kEditor);
				Object.DestroyImmediate(kActor);
			}
		}

		/// <summary>A Layout pass, then a pass of this event, as the editor sends each event to the inspector.</summary>
		static void Pass(Editor kEditor, EventType eType)
		{
			StandIn.BeginGUIPass(EventType.Layout);
			kEditor.OnInspectorGUI();
			StandIn.EndGUIPass();
			StandIn.BeginGUIPass(eType);
			kEditor.OnInspectorGUI();
			StandIn.EndGUIPass();
		}
	}
}
