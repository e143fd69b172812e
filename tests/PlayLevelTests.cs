using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Causality.Game;
using Causality.Game.Display;
using Causality.Game.Display.Elements;
using Causality.Game.Display.FX;
using Causality.Game.Display.Tools;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Model;
using Causality.Model.Data;
using Causality.View;
using Causality.View.Components;
using UnityEngine;
using Xunit;
using static Causality.Tests.TestGame;

namespace Causality.Tests
{
	[Collection("Engine")]
	public class PlayLevelTests
	{
		// FirstSteps through its tutorial: time to the end and back, one slot on, the pad turned Forward, on to the end.
		static readonly string[] FirstSteps = { "hold E 3", "wait 1", "hold Q 1", "wait 1", "E", "wait 1", "RightArrow", "Return", "hold E 3" };

		static GameDisplay Display { get { return Object.FindObjectOfType<GameDisplay>(); } }
		static GameEngine Engine { get { return Object.FindObjectOfType<GameEngine>(); } }
		static ViewGame Game { get { return ApplicationController.viewController.currentLocation as ViewGame; } }

		// Boots and opens a shipped level through the iris and ViewGameLoad, as the level select does, until play starts.
		static string Play(int id)
		{
			string save = Open(() => DataController.instance.GetLevelForID(id));
			Assert.Equal(id, Game.level.id);
			return save;
		}

		// The level is a LevelVO, or level XML as the editor's Test gives it.
		static string Open(System.Func<object> level)
		{
			string save = TestGame.Boot();
			Run("wait 3");
			ApplicationController.viewController.OpenOverlay<OverlayTransitionIris>(TransitionVO.In<ViewGameLoad>(level()));
			WaitUntil(() => Display != null && Display.state == GameDisplayState.Ready);
			return save;
		}

		static DirectionState PadAt(int slot)
		{
			var pad = Display.directionPads[0].element;
			return (DirectionState)Engine.currentTimeline.GetSlotAt(slot).GetStateForElement(pad);
		}

		[Fact]
		public void FirstLevelPlayedWithKeysIsSavedAndGoesOnToTheNext()
		{
			string save = TestGame.Boot();
			Run("wait 3", "Return", "wait 6");
			Assert.Equal(1, Game.level.id);
			Assert.Equal(GameDisplayState.Ready, Display.state);

			// With E still held, the menu opens: the time change ends at once, and the audio rests at the playhead through
			// the pause and after Resume.
			Run("down E", "wait 0.3", "Escape", "wait 1");
			float playhead = Display.playhead;
			Assert.Equal(playhead, Display.audioTimeline.time, 2);
			Run("up E", "wait 1", "Escape", "wait 2");
			Assert.Equal(playhead, Display.playhead);
			Assert.Equal(playhead, Display.audioTimeline.time, 2);

			Run(FirstSteps);
			// The audio timeline streams to the playhead and comes to rest there.
			Run("wait 1");
			Assert.Equal(Display.playhead, Display.audioTimeline.time, 2);
			Run("wait 5");

			Assert.Equal(2, Game.level.id);
			Assert.Equal(GameDisplayState.Ready, Display.state);
			Assert.Contains("ea=Complete&el=101", File.ReadAllText(Path.Combine(save, "GUA-offline-queue.dat")));
			TestGame.Boot(save);
			Assert.True(PlayerController.instance.HasCompleted(DataController.instance.GetLevelForID(1)));
			Assert.False(PlayerController.instance.HasCompleted(DataController.instance.GetLevelForID(2)));
		}

		[Fact]
		public void CompletingSetOneUnlocksItsAchievementSavesItAndReportsItOnce()
		{
			// Levels 1 and 2 are done; Crumble is solved with the pad Up at slot 1 and Forward at slot 3.
			string save = Play(3);
			PlayerController.instance.CompleteLevel(DataController.instance.GetLevelForID(1));
			PlayerController.instance.CompleteLevel(DataController.instance.GetLevelForID(2));
			Run("E", "wait 1", "RightArrow", "Return", "wait 1", "E", "wait 1", "E", "wait 1", "RightArrow", "Return", "wait 1", "Return", "wait 1", "hold E 3", "wait 6");

			TestGame.Boot(save);
			Assert.True(ApplicationController.dataProvider.HasUnlockedAchievement(AchievementController.instance.GetAchievementForID("ACHIEVEMENT_ID_SET_1_COMPLETE")));
			Assert.Single(Regex.Matches(File.ReadAllText(Path.Combine(save, "GUA-offline-queue.dat")), "ea=Set1Complete"));
		}

		[Fact]
		public void CharacterAndDoorDisplaysFollowTheTimeline()
		{
			Play(2);
			// The floor is built: a quad per tile of the level.
			Assert.Equal(Engine.levelData.floor.Count * 4, Object.FindObjectOfType<LevelMeshRenderer>().mesh.vertices.Length);
			// The door's clips get the content art would give them: open lowers the door (scale y 1 to 0), close raises it.
			var door = Display.GetDisplayForElement(Engine.GetElementForID(4));
			var anim = door.GetComponent<Animation>();
			anim["AnimationDoorOpen"].clip.SetCurve("", typeof(Transform), "localScale.y", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0)));
			anim["AnimationDoorClose"].clip.SetCurve("", typeof(Transform), "localScale.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
			Run("E", "wait 1", "RightArrow", "Return", "wait 1", "Q", "wait 1");

			var character = Display.GetDisplayForElement(Engine.GetElementForID(1));
			bool sawOpen = false, sawClosed = false;
			for (int slot = 0; slot < Engine.timeSlots; slot++)
			{
				Assert.Equal((float)slot, Display.playhead);
				var timeslot = Engine.currentTimeline.GetSlotAt(slot);
				var state = (CharacterState)timeslot.GetStateForElement(character.element);
				var at = GameDefs.GetWorldPosition(state.x, state.z);
				Assert.Equal(at.x, character.transform.localPosition.x, 3);
				Assert.Equal(at.z, character.transform.localPosition.z, 3);

				bool open = ((DoorState)timeslot.GetStateForElement(door.element)).open;
				Assert.Equal(open ? 0f : 1f, door.transform.localScale.y, 3);
				sawOpen |= open;
				sawClosed |= !open;
				Run("E", "wait 1");
			}
			Assert.True(sawOpen && sawClosed);
		}

		[Fact]
		public void StalkerTakenByADeathZoneVanishesOnlyOnceItsKillSlotIsPassed()
		{
			// A row of five tiles: the stalker walks Back from x 4 onto the death zone at x 3, live in slot 1 (killed at 1.3).
			Open(() => "<level version=\"1.0\" timeslots=\"4\"><floor>0,0,0,0,1,0,0,1,0,0,0,1,0,1,2,0,0,0,1,0,1,3,0,0,0,1,0,1,4,0,0,0,0,0,1</floor><elements>" +
				"<element id=\"1\" type=\"1\" position=\"0,0,0\"><state slot=\"0\"><direction>Forward</direction><group>Blue</group></state></element>" +
				"<element id=\"2\" type=\"10\" position=\"4,0,0\"><state slot=\"0\"><direction>Back</direction></state></element>" +
				"<element id=\"3\" type=\"6\" position=\"3,0,0\"><state slot=\"0\"><enabledSlot>1</enabledSlot></state></element></elements><connections></connections></level>");
			var stalker = Display.GetDisplayForElement(Engine.GetElementForID(2));
			Display.playhead = 0.5f;
			Assert.True(stalker.gameObject.activeSelf);
			Display.playhead = 1.5f;
			Assert.False(stalker.gameObject.activeSelf);
		}

		[Fact]
		public void StateAnimatorWithEveryWeightZeroSamplesNoNaN()
		{
			Play(2);
			var animator = Display.GetDisplayForElement(Engine.GetElementForID(1)).GetComponent<StateAnimator>();
			animator.Setup();
			animator.UpdateAnimator(0f, 0f, 1f);
			Assert.All(animator.states, s => Assert.False(float.IsNaN(animator.animation[s.clipName].weight)));
		}

		[Fact]
		public void ConnectionMeshesEndSquareAndEachIsBaked()
		{
			// Rendezvous: a switch link and a teleport path whose last step runs up z to the point (3,3).
			Play(6);
			var v = Display.connections.GetDisplay((AbstractConnectableElement)Engine.GetElementForID(4)).mesh.vertices;
			Assert.Equal(6f, v[v.Length - 1].z, 3);
			Assert.Equal(6f, v[v.Length - 2].z, 3);

			var container = new GameObject("Baked").transform;
			Display.connections.BakeConnectionMeshes(container);
			Assert.Equal(2, container.Cast<Transform>().Count());
		}

		[Fact]
		public void RainSyncedToThePlayheadFallsAgainEachCycle()
		{
			Play(2);
			var rain = new GameObject("Rain").AddComponent<RainFX>();
			rain.SetDisplay(Display, Display.theme);
			Display.SetSyncList(new AbstractGameDisplaySynced[] { rain });
			var mesh = rain.GetComponent<MeshFilter>().mesh;
			// The drops seen over one fall cycle (each has eight vertices, its streak first).
			int Falling(int cycle)
			{
				var seen = new HashSet<int>();
				for (int t = 0; t < 20; t++)
				{
					Display.playhead = cycle + t * 0.05f;
					for (int i = 0; i < mesh.vertices.Length; i += 8) if (mesh.vertices[i] != Vector3.zero) seen.Add(i);
				}
				return seen.Count;
			}
			// All hundred fall in the first cycle and most again in a later one (one that lands just past a cycle's start
			// can fall between the samples).
			Assert.Equal(100, Falling(0));
			Assert.InRange(Falling(4), 80, 100);
		}

		[Fact]
		public void PlayheadComesToRestOnASlot()
		{
			Play(2);
			Run("E", "wait 1");
			Assert.Equal(1f, Display.playhead);
			Run("hold E 0.5", "wait 1");
			Assert.Equal(3f, Display.playhead);
			Run("hold Q 0.2", "wait 1");
			Assert.Equal(2f, Display.playhead);

			// A click on the timeline bar takes the playhead to the slot under it.
			var gui = Object.FindObjectOfType<OverlayGameGUI>();
			Run("click " + At(gui.cameraGameGUI.WorldToScreenPoint(gui.timeline.GetWorldPosForSlot(6))), "wait 1");
			Assert.Equal(6f, Display.playhead);
		}

		[Fact]
		public void CameraTurnedThereAndBackReturnsToItsPlace()
		{
			Play(2);
			var scene = Display.sceneComponents;
			Vector3 start = scene.cameraGame.transform.position;
			scene.RotateCamera(5f);
			scene.RotateCamera(-5f);
			// A turn by no steps moves the camera to the position the float turns stored (the focus shifts a little as it turns in place).
			scene.RotateCamera(0);
			Run("wait 1");
			Assert.True(Vector3.Distance(start, scene.cameraGame.transform.position) < 0.5f);
		}

		[Fact]
		public void PadTurnedThroughInputAddsAndRemovesItsAction()
		{
			Play(2);
			var pad = Display.directionPads[0];
			Run("E", "wait 1", "RightArrow", "Return", "wait 1");
			Assert.Equal(Direction.Up, PadAt(1).direction);
			Assert.True(Engine.baseTimeline.GetSlotAt(1).HasAction(pad.element));
			Assert.Equal(1, Engine.usedActions);

			// Round the other headings back to the start one: the action goes.
			Run("Return", "wait 1", "Return", "wait 1", "Return", "wait 1");
			Assert.Equal(Direction.Forward, PadAt(1).direction);
			Assert.False(Engine.baseTimeline.GetSlotAt(1).HasAction(pad.element));
			Assert.Equal(0, Engine.usedActions);

			// A click on the pad turns it too.
			Run("click " + At(Display.sceneComponents.cameraGame.WorldToScreenPoint(pad.transform.position) / VHSNoiseFX.rescale), "wait 1");
			Assert.Equal(Direction.Up, PadAt(1).direction);
			Assert.Equal(1, Engine.usedActions);
		}

		[Fact]
		public void TimeJumpLineAndItsBackgroundFollowAResizeAndAShowDuringTheFadeOut()
		{
			// Rendezvous: the pad turned Up at slot 2 sends the character through the teleport, back to slot 0.
			Play(6);
			Run("E", "wait 1", "E", "wait 1", "RightArrow", "Return", "wait 1");
			var jump = Object.FindObjectOfType<ComponentTimelineWarp>();
			Assert.True(jump.IsShowing);
			// On a wide screen the line has a thicker background line.
			var lines = jump.GetComponentsInChildren<WarpLine>();
			Assert.Equal(2, lines.Length);

			// A new resolution lays the timeline out anew: both lines end at the jump's new width.
			Singleton<DisplayController>.instance.UpdateVideoSettings(1600, 900, false, 0, false);
			Run("wait 0.5");
			foreach (var line in lines)
			{
				var v = line.GetComponent<MeshFilter>().mesh.vertices;
				Assert.Equal(jump.width, (v[v.Length - 2].x + v[v.Length - 1].x) / 2, 1);
			}

			// Shown again while it fades out, the line and its background end opaque.
			jump.Hide();
			Run("wait 0.1");
			jump.Show(jump.start, jump.end, true);
			Run("wait 1");
			Assert.All(lines, l => Assert.Equal(1f, l.color.a));
		}

		[Fact]
		public void ResetClearsTheActionsAndRewinds()
		{
			Play(2);
			Run("E", "wait 1", "RightArrow", "Return", "wait 1", "E", "wait 1");
			Assert.Equal(1, Engine.usedActions);

			Run("R", "wait 1");
			Assert.Equal(0, Engine.usedActions);
			Assert.False(Engine.baseTimeline.GetSlotAt(1).HasAction(Display.directionPads[0].element));
			Assert.Equal(0f, Display.playhead);
		}

		[Fact]
		public void ResetDuringAPadsTurnLeavesThePadTakingClicks()
		{
			Play(2);
			Run("E", "wait 1", "RightArrow", "Return", "R", "wait 1");
			Assert.Equal(0, Engine.usedActions);
			Run("E", "wait 1", "RightArrow", "Return", "wait 1");
			Assert.Equal(1, Engine.usedActions);
		}

		[Fact]
		public void PadAskedForASlotTheTimelineLacksStillFollowsThePlayhead()
		{
			Play(2);
			Run("E", "wait 1", "RightArrow", "Return", "wait 1");
			var pad = Display.directionPads[0];
			pad.OnInteraction(Engine, Engine.currentTimeline.Count);
			Run("Q", "wait 1");
			Assert.Equal(0f, Mathf.DeltaAngle(GameDefs.GetRotation(Direction.Forward), pad.transform.localEulerAngles.y), 1);
		}

		[Fact]
		public void CompletionWaitsForThePlayheadToReachTheCompletingSlot()
		{
			Play(2);
			Run("E", "wait 1", "RightArrow", "Return", "wait 1", "E", "wait 1", "E", "wait 1", "RightArrow", "Return", "wait 1", "Return", "wait 1");
			Assert.True(Engine.currentTimeline.IsComplete);
			Assert.True(Display.currentSlot < Engine.currentTimeline.completeSlot);

			Run("wait 3");
			Assert.Equal(2, Game.level.id);
			Assert.Equal(GameDisplayState.Ready, Display.state);
			Assert.False(PlayerController.instance.HasCompleted(Game.level));

			Run("hold E 3", "wait 6");
			Assert.True(PlayerController.instance.HasCompleted(DataController.instance.GetLevelForID(2)));
			Assert.Equal(3, Game.level.id);
		}
	}
}
