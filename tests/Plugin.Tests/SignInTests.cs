using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor;
using Xunit;

namespace Plugin.Tests
{
	/// <summary>Sign in and out on the User LogIn tab, through the editor host (examples/EditorHost) run in-process.
	/// The vendor host can't be reached from here, so the code's own path signs the user in as a free user.</summary>
	[Collection("Scene")]
	public class SignInTests
	{
		/// <summary>An e-mail address and a password: "Connecting", then the unreachable host's dialog and the free signed-in
		/// view (Load Actor enabled); prefs IsLogSuccess true, State* false, credentials stored as hex. The window opened
		/// again in the same editor session: Log Out shows the sign-in fields filled from the stored credentials and disables Load Actor.</summary>
		[Fact]
		public void SignIn_UnreachableHost_FreeUser_LogOutRefillsStoredCredentials()
		{
			string sDir = Directory.CreateTempSubdirectory("SignInTests-").FullName;
			string sProject = Path.Combine(sDir, "Project");
			try
			{
				string[] aIn = EditorProject.Run(sProject, "menu Tools/\nframes 2\ntype \"Selladex User ID:\" tester@mail.example\n"
					+ "type Password secret\nclick Log In\nframes 1\nframes 10\n");
				Assert.Contains(aIn, s => s.Contains("] Button | Connecting"));
				Assert.Contains("Dialog: CrazyTalk | Unable to connect to the Selladex server. You will login as a free version user. | OK -> OK", aIn);
				Assert.Contains(aIn, s => s.Contains("] Button | Log Out |"));
				Assert.Contains(aIn, s => s.Contains("] Label | Upgrade to  the paid version"));
				Assert.Contains(aIn, s => s.Contains("] Button | CrazyTalk7_Free |"));
				Assert.Contains(aIn, s => s.Contains("] Label | Free Version |"));
				Assert.Contains(aIn, s => s.Contains("] Button | Load Actor [Actor] |  | enabled"));
				Assert.True(EditorPrefs.GetBool("IsLogSuccess"));
				Assert.False(EditorPrefs.GetBool("StateRegister") || EditorPrefs.GetBool("StateExtension")
					|| EditorPrefs.GetBool("StatePlugin") || EditorPrefs.GetBool("StateMachine"));
				Assert.Matches(new Regex("^[0-9A-F]{38}\0$"), EditorPrefs.GetString("CITD"));
				Assert.Matches(new Regex("^[0-9A-F]{12}\0$"), EditorPrefs.GetString("CPTW"));

				string[] aOut = EditorProject.Run(sProject, "menu Tools/\nframes 1\nclick Log Out\nframes 1\n");
				string[] aLast = aOut.SkipWhile(s => s != "> click Log Out").ToArray();
				Assert.Contains("[CrazyTalk] TextField | Selladex User ID: | tester@mail.example | enabled", aLast);
				Assert.Contains("[CrazyTalk] PasswordField | Password: | ****** | enabled", aLast);
				Assert.Contains("[CrazyTalk] Button | Load Actor [Actor] |  | disabled", aLast);
				Assert.False(EditorPrefs.GetBool("IsLogSuccess"));
			}
			finally
			{
				Directory.Delete(sDir, true);
			}
		}

		/// <summary>Log In with an empty ID, then an ID without a password, then an ID that is not an e-mail address:
		/// each is refused with its dialog and nothing is sent (no "Connecting", no stored credentials).</summary>
		[Fact]
		public void LogIn_RefusesEmptyIdEmptyPasswordAndNonEmailId_WithoutSending()
		{
			string sDir = Directory.CreateTempSubdirectory("SignInTests-").FullName;
			try
			{
				string[] a = EditorProject.Run(Path.Combine(sDir, "Project"), "menu Tools/\nframes 1\nclick Log In\nframes 1\n"
					+ "type \"Selladex User ID:\" tester\nclick Log In\nframes 1\ntype Password secret\nclick Log In\nframes 2\n");
				string[] aDialogs = a.Where(s => s.StartsWith("Dialog: ", StringComparison.Ordinal)).ToArray();
				Assert.Equal(new[] { "Dialog: CrazyTalk | User ID can't be empty | OK -> OK", "Dialog: CrazyTalk | Password can't be empty | OK -> OK",
					"Dialog: CrazyTalk | Invalid E-Mail Format | OK -> OK" }, aDialogs);
				Assert.DoesNotContain(a, s => s.Contains("Connecting"));
				Assert.False(EditorPrefs.GetBool("IsLogSuccess"));
				Assert.False(EditorPrefs.HasKey("CITD"));
			}
			finally
			{
				Directory.Delete(sDir, true);
			}
		}
	}
}
