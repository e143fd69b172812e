using Causality.Host;
using Causality.Model;
using Causality.View;
using Xunit;

namespace Causality.Tests
{
	[Collection("Engine")]
	public class BootTests
	{
		[Fact]
		public void FirstSceneBootsBehindViewStartup()
		{
			HostRunner.Start(TestGame.NewSaveFolder(), false);
			HostRunner.Frames(1);
			Assert.IsType<ViewStartup>(ApplicationController.viewController.currentLocation);

			for (int i = 0; i < 600 && !BootstrapController.instance.IsDone; i++)
			{
				HostRunner.Frames(1);
			}

			Assert.True(BootstrapController.instance.IsDone);
			Assert.True(ApplicationController.dataProvider.IsInitialised);
			Assert.True(LocalisationController.instance.IsLoaded);
			Assert.True(PlayerController.instance.IsLoaded);
			Assert.True(AchievementController.instance.IsLoaded);
			Assert.Equal("en", OptionsController.instance.CurrentLanguage);
		}

		[Fact]
		public void ProgressIsSavedThroughTheDataProviderAndReadBackAfterARestart()
		{
			string save = TestGame.Boot();
			var first = DataController.instance.GetFirstLevel();
			var set = DataController.instance.GetLevelSetForID(first.levelSetId);
			Assert.False(PlayerController.instance.HasCompleted(first));
			PlayerController.instance.CompleteLevel(first);

			TestGame.Boot(save);
			Assert.True(PlayerController.instance.HasCompleted(first));
			Assert.NotEqual(first, PlayerController.instance.GetNextLevelToPlay(set));
		}

		[Theory]
		[InlineData("1.0.1", 0)]
		[InlineData("1.0.1.0", 0)]
		[InlineData("1.0.2", 1)]
		[InlineData("1.1", 1)]
		[InlineData("1.0", -1)]
		[InlineData("0.9.9", -1)]
		[InlineData("", -1)]
		public void CompareAppVersionAgainstTheBuildVersion(string version, int expected)
		{
			TestGame.Boot();
			Assert.Equal(expected, ApplicationController.CompareAppVersion(version));
		}
	}
}
