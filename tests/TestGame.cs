using System.IO;
using Causality.Host;
using Causality.Model;

namespace Causality.Tests
{
	/// <summary>Starts the first scene the way the host does, in a fresh save folder unless one is given.</summary>
	public static class TestGame
	{
		public static string NewSaveFolder()
		{
			return Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
		}

		public static string Boot(string save = null)
		{
			save = save ?? NewSaveFolder();
			HostRunner.Start(save, false);
			for (int i = 0; i < 600 && !BootstrapController.instance.IsDone; i++)
			{
				HostRunner.Frames(1);
			}
			return save;
		}
	}
}
