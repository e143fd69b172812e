/*
 * Runs the game headless through HostRunner and TestGame and checks its start-up. Three things are
 * checked: the first scene shows ViewStartup until the bootstrap finishes, then switches to level
 * select; progress written through PlayerController survives a fresh boot from the same save
 * folder; and a corrupt saved progress string starts empty and is queued as an exception report. A
 * last test checks that the audio library plays its button and music clips.
 */
using Causality.Host;
using Causality.Model;
using Causality.View;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Causality.Tests
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which the engine's static state (the
	/// clock, the coroutine and invoke lists) needs.
	/// </summary>
	[Collection("Engine")]
	public class BootTests
	{
		[Fact]
		public void FirstSceneBootsBehindViewStartup()
		{
			HostRunner.Start(TestGame.NewSaveFolder(), false);
			// After a single frame the startup view is already current, while the bootstrap is
			// still loading.
			HostRunner.Frames(1);
			Assert.IsType<ViewStartup>(ApplicationController.viewController.currentLocation);

			TestGame.WaitUntil(() => BootstrapController.instance.IsDone);
			Assert.True(BootstrapController.instance.IsDone);
			Assert.True(ApplicationController.dataProvider.IsInitialised);
			Assert.True(LocalisationController.instance.IsLoaded);
			Assert.True(PlayerController.instance.IsLoaded);
			Assert.True(AchievementController.instance.IsLoaded);
			Assert.Equal("en", OptionsController.instance.CurrentLanguage);

			TestGame.Run("wait 4");
			Assert.IsType<ViewLevelSelect>(ApplicationController.viewController.currentLocation);
			Assert.Equal(typeof(ViewStartup), ApplicationController.viewController.lastLocation);
		}

		[Fact]
		public void ProgressIsSavedThroughTheDataProviderAndReadBackAfterARestart()
		{
			string save = TestGame.Boot();
			// Boot returns the save folder it used, so the second and third boots below restart
			// the game on the same saved data.
			var first = DataController.instance.GetFirstLevel();
			var set = DataController.instance.GetLevelSetForID(first.levelSetId);
			Assert.False(PlayerController.instance.HasCompleted(first));
			PlayerController.instance.CompleteLevel(first);

			TestGame.Boot(save);
			Assert.True(PlayerController.instance.HasCompleted(first));
			// Once the first level is complete, the set's next level to play is a different one.
			Assert.NotEqual(first, PlayerController.instance.GetNextLevelToPlay(set));
			// The first run queued the one-off device report; the second did not repeat it.
			string queue = Path.Combine(save, "GUA-offline-queue.dat");
			Assert.Single(File.ReadAllLines(queue), hit => hit.Contains("ea=operatingSystem"));

			// A broken save starts empty and is reported as an error with the stack of the load.
			PlayerPrefs.SetString("keyPlayerProgress", "{\"lastPlayed\":2,");
			PlayerPrefs.Save();
			TestGame.Boot(save);
			Assert.False(PlayerController.instance.HasCompleted(first));
			Assert.Single(File.ReadAllLines(queue), hit => hit.Contains("t=exception&exd=%28Error%29Unexpected%20end") && hit.Contains("PlayerController.FinishLoad"));
		}

		[Fact]
		public void SoundsAndMusicPlayFromTheAudioLibrary()
		{
			TestGame.Boot();
			TestGame.Run("wait 4", "Return", "wait 1");
			// Gathers the name of every clip that any AudioSource played, so the three checks
			// below pass whichever source played each clip.
			var played = Object.FindObjectsOfType<AudioSource>().SelectMany(s => s.played).Select(c => c.name).ToList();
			Assert.Contains("buttonPlay", played);
			Assert.Contains("musicLogo", played);
			Assert.Contains("musicLilyPond", played);
		}
	}
}
