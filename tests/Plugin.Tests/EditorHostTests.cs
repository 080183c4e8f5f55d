using System;
using System.IO;
using Xunit;

namespace Plugin.Tests
{
	/// <summary>The editor host (examples/EditorHost) run in-process on a new project folder.</summary>
	[Collection("Scene")]
	public class EditorHostTests
	{
		/// <summary>`menu Tools/` and `frames 2`: the tool window's transcript holds the User LogIn tab,
		/// with the ID and password fields and the Log In button, and Load Actor and Load Motion disabled.</summary>
		[Fact]
		public void ToolWindowOpensOnTheUserLogInTab()
		{
			string sDir = Path.Combine(Path.GetTempPath(), "EditorHostTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sDir);
			string[] aLines;
			try
			{
				aLines = EditorProject.Run(Path.Combine(sDir, "Project"), "menu Tools/\nframes 2\n");
			}
			finally
			{
				Directory.Delete(sDir, true);
			}
			Assert.Contains(aLines, s => s.Contains("] Button | User LogIn") && s.EndsWith("| enabled"));
			Assert.Contains(aLines, s => s.Contains("] TextField | ") && s.EndsWith("| enabled"));
			Assert.Contains(aLines, s => s.Contains("] PasswordField | Password") && s.EndsWith("| enabled"));
			Assert.Contains(aLines, s => s.Contains("] Button | Log In |") && s.EndsWith("| enabled"));
			Assert.Contains(aLines, s => s.Contains("] Button | Load Actor") && s.EndsWith("| disabled"));
			Assert.Contains(aLines, s => s.Contains("] Button | Load Motion") && s.EndsWith("| disabled"));
		}
	}
}
