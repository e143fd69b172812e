using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Causality.Game.Display.FX;
using Causality.Host;
using Causality.Model;
using Causality.Model.Data;
using Causality.View;
using Causality.View.Components.LevelSelect;
using UnityEngine;
using UView;
using Xunit;
using static Causality.Tests.TestGame;

namespace Causality.Tests
{
	/// <summary>The level select, the pause menu and its overlays, driven with host commands.</summary>
	[Collection("Engine")]
	public class MenuTests
	{
		const float kPage = 11f;

		static ViewController Views { get { return ApplicationController.viewController; } }

		/// <summary>The topmost overlay but the fade, which the menu opens over itself.</summary>
		static AbstractView Top { get { return Views.showingOverlays.LastOrDefault(v => !(v is OverlayFade)); } }

		static ViewLevelSelect LevelSelect { get { return (ViewLevelSelect)Views.currentLocation; } }

		/// <summary>Boots with the given levels completed (saved in a first run) and waits on the level select.</summary>
		static string BootToLevelSelect(params int[] completed)
		{
			string save = TestGame.Boot();
			if (completed.Length > 0)
			{
				foreach (var id in completed) PlayerController.instance.CompleteLevel(DataController.instance.GetLevelForID(id));
				TestGame.Boot(save);
			}
			Run("wait 4");
			Assert.IsType<ViewLevelSelect>(Views.currentLocation);
			Assert.Empty(Views.showingOverlays);
			return save;
		}

		/// <summary>Opens the pause menu with Escape and moves the focus up from Back.</summary>
		static void OpenFromMenu(int ups)
		{
			Run("Escape", "wait 1");
			Assert.IsType<OverlayMenu>(Top);
			for (int i = 0; i < ups; i++) Run("UpArrow");
			Run("Return", "wait 1");
		}

		static string CaptureLog(Action action)
		{
			var old = Console.Out;
			var writer = new StringWriter();
			Console.SetOut(writer);
			try { action(); } finally { Console.SetOut(old); }
			return writer.ToString();
		}

		[Fact]
		public void LevelSelectPagesWithQAndEOrTheArrowsSelectsAndPlays()
		{
			BootToLevelSelect(1, 2, 3);
			// Opens on the set of the next level to play: set 2.
			Assert.Equal(kPage, LevelSelect.levelSetScroll, 2);
			Run("Q", "wait 1");
			Assert.Equal(0f, LevelSelect.levelSetScroll, 2);
			Run("Q", "wait 1");
			Assert.Equal(-kPage, LevelSelect.levelSetScroll, 2);
			Run("Q", "wait 1");
			Assert.Equal(-kPage, LevelSelect.levelSetScroll, 2);
			Run("E", "wait 1");
			Assert.Equal(0f, LevelSelect.levelSetScroll, 2);

			// By mouse on a 1280x720 screen: the next and previous arrows, and the menu button.
			Run("click 1220 360", "wait 1");
			Assert.Equal(kPage, LevelSelect.levelSetScroll, 2);
			Run("click 60 360", "wait 1");
			Assert.Equal(0f, LevelSelect.levelSetScroll, 2);
			Run("click 1230 670", "wait 1");
			Assert.IsType<OverlayMenu>(Top);
			Run("Escape", "wait 1");

			// A page drag still held when Escape opens the menu ends there: the page snaps into place.
			Run("move 900 200", "down Mouse0", "move 700 200");
			Assert.NotEqual(0f, LevelSelect.levelSetScroll, 2);
			Run("Escape", "wait 1");
			Assert.Equal(0f, LevelSelect.levelSetScroll, 2);
			Run("up Mouse0", "Escape", "wait 1");

			// Set 1 is complete, so the first step lands on the bonus level 4, then wraps to 1, then 2, which the tooltip's Play button plays.
			Run("RightArrow", "RightArrow", "RightArrow", "click 640 140", "wait 0.2");
			Assert.IsType<OverlayTransitionIris>(Top);
			Run("wait 3");
			Assert.IsType<ViewGame>(Views.currentLocation);
			Assert.Equal(typeof(ViewGameLoad), Views.lastLocation);
			Assert.Equal(2, PlayerController.instance.GetLastPlayedLevel().id);
		}

		[Fact]
		public void ClickedLevelsSelectAndAMenuOpeningReplaysNoClick()
		{
			BootToLevelSelect(1);
			var camera = GameObject.Find("CameraLevels").GetComponent<Camera>();
			Func<int, ComponentLevel> level = id => UnityEngine.Object.FindObjectsOfType<ComponentLevel>().Single(l => l.vo.id == id);
			Func<int, string> click = id => "click " + At(camera.WorldToScreenPoint(level(id).transform.position) / VHSNoiseFX.rescale);

			// Level 2 selected after level 1 shows its masks late; deselected before then, it shows none.
			Run(click(1), "wait 1", click(2), "click 640 600", "wait 1");
			Assert.False(level(2).transform.Find("Masks").gameObject.activeSelf);

			// With no drag in progress the menu opening replays no click: the one that selected level 1 does not play it.
			Run(click(1), "wait 1", "Escape", "wait 1");
			Assert.IsType<OverlayMenu>(Top);
			Assert.IsType<ViewLevelSelect>(Views.currentLocation);
			Assert.DoesNotContain(Views.showingOverlays, v => v is OverlayTransitionIris);
			Run("Escape", "wait 1");

			// The arrow hidden and shown again at once stays shown.
			var prev = GameObject.Find("ButtonPrev").GetComponent<ComponentArrowButton>();
			prev.Toggle(false, Color.white);
			Run("wait 0.1");
			prev.Toggle(true, Color.white);
			Run("wait 1");
			Assert.True(prev.gameObject.activeSelf);
		}

		[Fact]
		public void EscapeOpensTheMenuOverAFadeAndBackClosesBoth()
		{
			BootToLevelSelect();
			Run("Escape", "wait 1");
			Assert.True(Views.IsOverlayOpen<OverlayMenu>());
			Assert.True(Views.IsOverlayOpen<OverlayFade>());
			Assert.Equal(ViewState.Active, Top.state);
			Run("Escape", "wait 1");
			Assert.Empty(Views.showingOverlays);
			Assert.IsType<ViewLevelSelect>(Views.currentLocation);
		}

		[Fact]
		public void AboutShowsTheVersionAndMoreInfoOpensTheUrl()
		{
			BootToLevelSelect();
			OpenFromMenu(4);
			Assert.IsType<OverlayAbout>(Top);
			Assert.False(Views.IsOverlayOpen<OverlayMenu>());
			var log = CaptureLog(() => Run("UpArrow", "Return", "wait 0.5"));
			Assert.True(log.Contains("Application.OpenURL: http"), log);
			Run("Escape", "wait 1");
			Assert.IsType<OverlayMenu>(Top);
		}

		[Fact]
		public void SettingsSetVolumesLanguageAndColourBlindMode()
		{
			BootToLevelSelect();
			OpenFromMenu(3);
			Assert.IsType<OverlaySettings>(Top);
			float music = AudioController.instance.MusicVolume, sfx = AudioController.instance.SFXVolume;

			// From Back up: Reset data, Video settings, Colour blind, Language, SFX, Music.
			Run("UpArrow", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "LeftArrow", "LeftArrow");
			Assert.Equal(music - 0.2f, AudioController.instance.MusicVolume, 2);
			Run("DownArrow", "LeftArrow");
			Assert.Equal(sfx - 0.1f, AudioController.instance.SFXVolume, 2);
			// The language list's row holds its Prev and Next buttons.
			Run("DownArrow", "RightArrow", "Return");
			Assert.NotEqual("en", OptionsController.instance.CurrentLanguage);
			Assert.Equal(OptionsController.instance.CurrentLanguage, PlayerPrefs.GetString(ApplicationDefs.KEY_LANGUAGE_CODE));
			Run("DownArrow", "Return");
			Assert.True(OptionsController.instance.ColorBlindMode);
			Assert.Equal(1, PlayerPrefs.GetInt(ApplicationDefs.KEY_OPTION_COLOR_BLIND_MODE));

			// Leaving the settings saves the volumes.
			Run("Escape", "wait 1");
			Assert.IsType<OverlayMenu>(Top);
			Assert.Equal(music - 0.2f, PlayerPrefs.GetFloat(ApplicationDefs.KEY_AUDIO_MUSIC), 2);
			Assert.Equal(sfx - 0.1f, PlayerPrefs.GetFloat(ApplicationDefs.KEY_AUDIO_SFX), 2);
		}

		[Fact]
		public void ResetDataAsksFirstThenClearsProgressAndReturnsToTheLevelSelect()
		{
			// A first play: the level select takes a mouse release as the confirm to play.
			BootToLevelSelect();
			var first = DataController.instance.GetFirstLevel();
			PlayerController.instance.CompleteLevel(first);
			OpenFromMenu(3);
			Run("UpArrow", "Return", "wait 1");
			Assert.IsType<OverlayAlert>(Top);

			// Cancel is the default answer.
			Run("Return", "wait 1");
			Assert.IsType<OverlaySettings>(Top);
			Assert.True(PlayerController.instance.HasCompleted(first));

			// By mouse, Reset data and the alert's OK: the click that confirms does not also start the first level.
			Run("click 640 276", "wait 1", "click 540 300", "wait 0.2");
			Assert.False(PlayerController.instance.HasCompleted(first));
			Assert.True(Views.IsOverlayOpen<OverlayTransition>());
			Run("wait 3");
			Assert.IsType<ViewLevelSelect>(Views.currentLocation);
			Assert.Empty(Views.showingOverlays);
		}

		[Fact]
		public void VideoSettingsAreKeptOnOkAndRevertedOnCancelOrTimeout()
		{
			string save = BootToLevelSelect();
			OpenFromMenu(3);
			Run("UpArrow", "UpArrow", "Return", "wait 1");
			Assert.IsType<OverlayVideoSettings>(Top);
			Assert.Equal(1280, Screen.width);

			// Up the column to the resolution list's Next, press it, back down to Apply and press it.
			// The revert resets the list, so each Apply needs its own Next.
			string[] nextAndApply = { "UpArrow", "UpArrow", "UpArrow", "UpArrow", "RightArrow", "Return",
				"DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return", "wait 1" };
			Run(nextAndApply);
			Assert.IsType<OverlayAlert>(Top);
			Assert.Equal(1600, Screen.width);
			Run("Return", "wait 1");
			Assert.IsType<OverlayVideoSettings>(Top);
			Assert.Equal(1280, Screen.width);

			Run(nextAndApply);
			Run("LeftArrow", "Return", "wait 1");
			Assert.IsType<OverlayVideoSettings>(Top);
			Assert.Equal(1600, Screen.width);

			Run(nextAndApply);
			Assert.Equal(1920, Screen.width);
			Run("wait 16");
			Assert.IsType<OverlayVideoSettings>(Top);
			Assert.Equal(1600, Screen.width);

			Run("Escape", "wait 1");
			Assert.IsType<OverlaySettings>(Top);

			// The next run starts with the resolution kept.
			TestGame.Boot(save);
			Assert.Equal(1600, Screen.width);
		}

		[Fact]
		public void ControlsOpenFromTheMenuAndBackReturnsToIt()
		{
			BootToLevelSelect();
			OpenFromMenu(2);
			Assert.IsType<OverlayControls>(Top);
			Run("Escape", "wait 1");
			Assert.IsType<OverlayMenu>(Top);
		}

		[Fact]
		public async Task QuitToDesktopOnlyAfterTheAlertIsConfirmedAndEndsTheRun()
		{
			BootToLevelSelect();
			var log = CaptureLog(() =>
			{
				OpenFromMenu(1);
				Assert.IsType<OverlayAlert>(Top);
				Run("Escape", "wait 1");
				Assert.IsType<OverlayMenu>(Top);
			});
			Assert.DoesNotContain("Application.Quit", log);

			// In the host, by mouse on a 1280x720 screen: Settings, a drag on the music slider, Video settings, the next
			// resolution applied and kept with OK (now 1600x900), back twice, Quit to desktop and OK. The quit ends the run
			// while its input is still open.
			string save = NewSaveFolder();
			var host = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
				typeof(HostRunner).Assembly.Location + " --save " + save) { RedirectStandardInput = true, RedirectStandardOutput = true });
			var output = host.StandardOutput.ReadToEndAsync();
			var exited = host.WaitForExitAsync();
			host.StandardInput.Write(string.Join("\n", "wait 4", "Escape", "wait 1", "click 640 376", "wait 1", "drag 675 526 600 526",
				"click 640 326", "wait 1", "click 760 360", "click 540 130", "wait 1", "click 700 390", "wait 1",
				"click 900 220", "wait 1", "click 800 284", "wait 1", "click 800 391", "wait 1", "click 700 390", "wait 1", ""));
			host.StandardInput.Flush();
			Assert.Same(exited, await Task.WhenAny(exited, Task.Delay(60000)));
			var views = (await output).Split('\n').Where(l => l.StartsWith("[UView] ") || l.StartsWith("Application.Quit")).SkipWhile(l => !l.Contains("OverlayMenu")).Select(l => l.Replace("[UView] ", "").Replace(" (Overlay)", ""));
			Assert.Equal(new[] { "show OverlayMenu", "show OverlayFade", "close OverlayMenu", "show OverlaySettings", "close OverlaySettings",
				"show OverlayVideoSettings", "show OverlayAlert", "close OverlayAlert", "close OverlayVideoSettings", "show OverlaySettings",
				"close OverlaySettings", "show OverlayMenu", "show OverlayAlert", "Application.Quit", "close OverlayAlert" }, views);
			Assert.EndsWith("Quit\n", await output);
			Assert.Contains("\"keyAudioMusic\": 0.12", File.ReadAllText(Path.Combine(save, "PlayerPrefs.json")));
		}

		[Fact]
		public void UnlocksFollowTheProgressAndTheNextLevelSkipsBonusLevels()
		{
			TestGame.Boot();
			var player = PlayerController.instance;
			Func<int, LevelVO> level = DataController.instance.GetLevelForID;
			LevelSetVO set1 = DataController.instance.GetLevelSetForID(1), set2 = DataController.instance.GetLevelSetForID(2);

			// Fresh: only the first set and its first level; the bonus level waits for the whole set.
			Assert.True(player.IsUnlocked(set1));
			Assert.False(player.IsUnlocked(set2));
			Assert.True(player.IsUnlocked(level(1)));
			Assert.False(player.IsUnlocked(level(2)));
			Assert.False(player.IsUnlocked(level(4)));
			Assert.Equal(1, player.GetNextLevelToPlay().id);

			player.CompleteLevel(level(1));
			Assert.True(player.IsUnlocked(level(2)));
			Assert.False(player.IsUnlocked(level(3)));
			Assert.False(player.IsUnlocked(level(4)));
			Assert.False(player.IsUnlocked(set2));
			Assert.Equal(2, player.GetNextLevelToPlay().id);

			// Completing the main levels opens the bonus level and the next set, whose first level only.
			player.CompleteLevel(level(2));
			player.CompleteLevel(level(3));
			Assert.True(player.IsUnlocked(level(4)));
			Assert.True(player.IsUnlocked(set2));
			Assert.True(player.IsUnlocked(level(5)));
			Assert.False(player.IsUnlocked(level(6)));
			Assert.Equal(5, player.GetNextLevelToPlay().id);
			Assert.Equal(4, player.GetNextLevelToPlay(set1).id);

			// With every main level complete the next level is the last one played.
			player.PlayLevel(level(4));
			player.CompleteLevel(level(5));
			player.CompleteLevel(level(6));
			Assert.Equal(4, player.GetNextLevelToPlay().id);
		}

		[Fact]
		public void FocusMovesToTheNearestSelectableInTheDirectionAndStaysWhenThereIsNone()
		{
			BootToLevelSelect();
			Run("Escape", "wait 1");
			var menu = Assert.IsType<OverlayMenu>(Top);
			Func<string> focus = () => ((Component)menu.selected).name;

			Assert.Equal("ButtonBack", focus());
			Run("DownArrow", "LeftArrow", "RightArrow");
			Assert.Equal("ButtonBack", focus());
			Run("UpArrow");
			Assert.Equal("ButtonQuitToDesktop", focus());
			Run("UpArrow", "UpArrow", "UpArrow");
			Assert.Equal("ButtonAbout", focus());
			Run("UpArrow");
			Assert.Equal("ButtonAbout", focus());
			Run("DownArrow");
			Assert.Equal("ButtonSettings", focus());
		}

		[Fact]
		public void TransitionChangesLocationOnlyOnceTheScreenIsCovered()
		{
			BootToLevelSelect();
			Views.OpenOverlay<OverlayTransition>(TransitionVO.In<ViewGameLoad>(DataController.instance.GetLevelForID(2), 0.5f, false));
			// The delay and the half-second fade come first.
			Run("wait 0.8");
			Assert.IsType<ViewLevelSelect>(Views.currentLocation);
			Assert.True(Views.IsOverlayOpen<OverlayTransition>());
			// Not waiting for the target, it closes right after the change.
			Run("wait 0.4");
			Assert.IsNotType<ViewLevelSelect>(Views.currentLocation);
			Assert.False(Views.IsOverlayOpen<OverlayTransition>());
			// The target got the transition's data.
			Run("wait 3");
			Assert.IsType<ViewGame>(Views.currentLocation);
			Assert.Equal(2, PlayerController.instance.GetLastPlayedLevel().id);
		}
	}
}
