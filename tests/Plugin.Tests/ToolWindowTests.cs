/*
 * Finds the one static method marked [MenuItem] in the plugin assembly by reflection and invokes
 * it. It points the data path and prefs file into a fresh temp directory first, renders one GUI
 * frame of the newest window, and checks for the sign-in view: ID and password fields, an enabled
 * Log In button, and disabled Load Actor and Load Motion buttons.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Plugin.Tests
{
	/// <summary>
	/// The editor part under the stand-ins: the tool window opened through its own menu item.
	/// </summary>
	[Collection("Scene")]
	public class ToolWindowTests
	{
		[Fact]
		public void MenuItem_OpensToolWindow_OnTheLogInTab()
		{
			string sProject = Directory.CreateTempSubdirectory().FullName;
			StandIn.DataPath = Path.Combine(sProject, "Assets");
			EditorStandIn.SetPrefsFile(Path.Combine(sProject, "EditorPrefs.txt"));
			// Single throws when the assembly holds no [MenuItem] method or more than one, so
			// adding a second menu item breaks this lookup.
			MethodInfo kMenu = typeof(LoadTab).Assembly.GetTypes()
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				.Single(m => m.GetCustomAttributes(typeof(MenuItem), false).Length > 0);

			kMenu.Invoke(null, null);
			// The window the menu opened is expected to be the last one registered.
			EditorWindow kWindow = EditorStandIn.Windows.Last();
			string[] aLines = StandIn.RunGUIFrame(() => EditorStandIn.Send(kWindow, "OnGUI"));
			kWindow.Close();

			Assert.Contains(aLines, l => l.StartsWith("TextField |"));
			Assert.Contains(aLines, l => l.StartsWith("PasswordField |"));
			// EndsWith("enabled") also matches "disabled", so the second check is needed to tell
			// them apart.
			Assert.Contains(aLines, l => l.StartsWith("Button | Log In |") && l.EndsWith("enabled") && !l.EndsWith("disabled"));
			Assert.Contains(aLines, l => l.Contains("Load Actor") && l.EndsWith("disabled"));
			Assert.Contains(aLines, l => l.Contains("Load Motion") && l.EndsWith("disabled"));
		}
	}
}
