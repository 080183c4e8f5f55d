using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Plugin.Tests
{
	/// <summary>What the tests share: the fixture voice, the actors' roots, a project folder made current as in Unity,
	/// and the editor host (examples/EditorHost) run in-process on it.</summary>
	internal static class EditorProject
	{
		/// <summary>The voice of the fixtures, Data/tone.mp3.</summary>
		internal static byte[] Mp3() { return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "tone.mp3")); }

		/// <summary>The actors' roots in the scene (CTRoot0, CTRoot1, ...).</summary>
		internal static List<GameObject> Roots()
		{
			List<GameObject> a = new List<GameObject>(StandIn.Roots);
			return a.FindAll(go => go.name.StartsWith("CTRoot", StringComparison.Ordinal));
		}

		/// <summary>Runs the editor host on the project with the actions (written to actions.txt beside the project
		/// folder); returns what it printed.</summary>
		internal static string[] Run(string sProject, string sActions)
		{
			string sFile = Path.Combine(Path.GetDirectoryName(sProject), "actions.txt");
			File.WriteAllText(sFile, sActions);
			StringWriter kOut = new StringWriter();
			TextWriter kConsole = Console.Out;
			Console.SetOut(kOut);
			try { Assert.Equal(0, EditorHost.Program.Main(new[] { sProject, sFile })); }
			finally { Console.SetOut(kConsole); }
			return kOut.ToString().Replace("\r", "").Split('\n');
		}

		/// <summary>Run, then Log Out after a sign-in the actions made and did not end (the sign-in state outlives a run
		/// in this process).</summary>
		internal static string[] Host(string sProject, string sActions)
		{
			bool bLogOut = sActions.Contains("click Log In") && !sActions.Contains("click Log Out");
			return Run(sProject, sActions + (bLogOut ? "click User LogIn\nframes 1\nclick Log Out\nframes 1\n" : ""));
		}

		/// <summary>Makes the project current as in Unity: the working directory, Application.dataPath (its Assets/) and
		/// the EditorPrefs file (EditorPrefs.txt in it).</summary>
		internal static void Open(string sProject)
		{
			Directory.SetCurrentDirectory(sProject);
			StandIn.DataPath = Path.Combine(sProject, "Assets");
			EditorStandIn.SetPrefsFile(Path.Combine(sProject, "EditorPrefs.txt"));
		}

		/// <summary>A new project folder (in a temporary folder named sPrefix-&lt;guid&gt;) with Assets/Talker.uctProject (the
		/// full face rig, voice Mp3()) and then the files given, made current (Open); afterwards unused input and output,
		/// the selection, the actors and the folder are removed, and the working directory and data path put back.</summary>
		internal static void InProject(string sPrefix, Action<string> kTest, params (string sName, byte[] aData)[] aFiles)
		{
			string sDir = Path.Combine(Path.GetTempPath(), sPrefix + "-" + Guid.NewGuid().ToString("N"));
			string sProject = Path.Combine(sDir, "Project");
			string sOldDir = Directory.GetCurrentDirectory(), sOldData = StandIn.DataPath;
			Directory.CreateDirectory(Path.Combine(sProject, "Assets"));
			File.WriteAllBytes(Path.Combine(sProject, "Assets", "Talker.uctProject"), FaceRig.Project("Talker", Mp3()));
			foreach ((string sName, byte[] aData) in aFiles)
				File.WriteAllBytes(Path.Combine(sProject, "Assets", sName), aData);
			Open(sProject);
			try { kTest(sProject); }
			finally
			{
				StandIn.ClearInput();
				Selection.activeGameObject = null;
				EditorStandIn.TakeOutput();
				foreach (GameObject go in Roots())
					Object.DestroyImmediate(go);
				Directory.SetCurrentDirectory(sOldDir);
				StandIn.DataPath = sOldData;
				Directory.Delete(sDir, true);
			}
		}
	}
}
