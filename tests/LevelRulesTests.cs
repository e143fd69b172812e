/*
 * Checks the game's rules by loading level XML into a GameEngine, adding pad turns as actions and
 * reading each character's state slot by slot. Level, El, Walker and Link write that XML from an
 * ASCII map and element specs, Turn records a pad action the way the game's input does, and
 * StateOf and Route read the results back. The constructor boots the game so the shipped elements
 * and levels are loaded before each test. Most tests compare a Route string, which packs a whole
 * walk into one assert.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Causality.Game;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Model;
using UnityEngine;
using Xunit;

namespace Causality.Tests
{
	[Collection("Engine")]
	public class LevelRulesTests
	{
		// ElementVO ids of the shipped Data/Elements files.
		const int Character = 1, Exit = 2, Pad = 3, Door = 4, Switch = 5, DeathZone = 6, Collapsing = 7, TeleportIn = 8, TeleportOut = 9, Stalker = 10;

		// Each shipped level's solution: pad id, slot, heading.
		static readonly Dictionary<string, (int pad, int slot, Direction dir)[]> Solutions = new Dictionary<string, (int, int, Direction)[]>
		{
			{ "FirstSteps", new[] { (2, 1, Direction.Forward) } },
			{ "Switchback", new[] { (2, 1, Direction.Up), (2, 3, Direction.Down) } },
			{ "Crumble", new[] { (2, 1, Direction.Up), (2, 3, Direction.Forward) } },
			{ "Hunted", new[] { (2, 2, Direction.Up), (2, 3, Direction.Back), (2, 4, Direction.Forward) } },
			{ "Echo", new (int, int, Direction)[0] },
			{ "Rendezvous", new[] { (3, 2, Direction.Up) } },
		};

		// The game started as the program starts it: its DataController holds every shipped element, level set and theme.
		public LevelRulesTests()
		{
			// xUnit builds a new instance for every test, so the game is booted again before each
			// one.
			TestGame.Boot();
		}

		static GameEngine Load(string xml)
		{
			// Each call makes its own GameObject and engine. The teleporter test instead reloads
			// one engine to check that no state carries over.
			var engine = new GameObject("GameEngine").AddComponent<GameEngine>();
			engine.Load(xml);
			return engine;
		}

		// Turns a pad the way DirectionDisplay.OnInteraction does.
		static void Turn(GameEngine engine, int padId, int slot, Direction dir)
		{
			// The turn builds on the pad's current state in that slot, keeping its lock flag and
			// linking the old state, and is recorded through AddAction, which usedActions counts.
			var pad = (DirectionElement)engine.GetElementForID(padId);
			var timeslot = engine.currentTimeline.GetSlotAt(slot);
			var state = (DirectionState)timeslot.GetStateForElement(pad);
			engine.AddAction(pad, slot, new DirectionState(pad, dir, state, state.IsLocked, timeslot));
		}

		// A level from a map (top row is the highest z; any non-space is a tile, neighbours are linked) and elements.
		static string Level(int slots, string[] map, string elements, string connections = "")
		{
			var tiles = new List<string>();
			// Rows are read bottom-up: z indexes map[map.Length - 1 - z], and each row's own
			// length bounds x, so short or empty rows are allowed. In { " #", "##", " #" }, (0,1)
			// is a tile but (0,0) and (0,2) are not.
			bool At(int x, int z) => z >= 0 && z < map.Length && x >= 0 && x < map[map.Length - 1 - z].Length && map[map.Length - 1 - z][x] != ' ';
			for (int z = 0; z < map.Length; z++)
				for (int x = 0; x < map[map.Length - 1 - z].Length; x++)
					if (At(x, z))
						tiles.Add(string.Join(",", x, 0, z, At(x, z + 1) ? 1 : 0, At(x + 1, z) ? 1 : 0, At(x, z - 1) ? 1 : 0, At(x - 1, z) ? 1 : 0));
			// All tiles go into one flat comma list inside floor.
			return "<level version=\"1.0\" timeslots=\"" + slots + "\"><floor>" + string.Join(",", tiles) + "</floor><elements>" + elements +
				"</elements><connections>" + connections + "</connections></level>";
		}

		/// <summary>
		/// A null state writes no state element, while "" writes an empty slot-0 state. The Switch
		/// tests pass "".
		/// </summary>
		static string El(int id, int type, int x, int z, string state = null)
		{
			return "<element id=\"" + id + "\" type=\"" + type + "\" position=\"" + x + ",0," + z + "\">" +
				(state == null ? "" : "<state slot=\"0\">" + state + "</state>") + "</element>";
		}

		static string Walker(int id, int x, int z, string dir = "Forward", string group = "Blue")
		{
			// Every walker is a Character with its heading and group set in slot 0.
			return El(id, Character, x, z, "<direction>" + dir + "</direction><group>" + group + "</group>");
		}

		static string Link(int from, int to, bool teleport)
		{
			// isTeleport is written as "True" or "False".
			return "<connection from=\"" + from + "\" to=\"" + to + "\" isTeleport=\"" + (teleport ? "True" : "False") + "\"></connection>";
		}

		static CharacterState StateOf(GameEngine engine, int id, int slot, Timeline timeline = null)
		{
			timeline = timeline ?? engine.currentTimeline;
			// The element is looked up in the timeline rather than the engine. The jump test reads
			// a clone by its id through this lookup.
			return (CharacterState)timeline.GetSlotAt(slot).GetStateForElement(timeline.GetElementForID(id));
		}

		static string Route(GameEngine engine, int id)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < engine.timeSlots; i++)
			{
				var s = StateOf(engine, id, i);
				// Each slot gives "x,z", plus X if dead and E if at an exit, e.g. "0,0 1,0X 1,0X".
				sb.Append(s.x).Append(',').Append(s.z).Append(s.IsDead ? "X" : "").Append(s.IsAtExit ? "E" : "").Append(' ');
			}
			return sb.ToString().TrimEnd();
		}

		[Fact]
		public void EveryShippedLevelCompletesWithItsSolution()
		{
			var levels = DataController.instance.levels;
			// Every shipped level file must have an entry in Solutions, and every entry a file.
			Assert.Equal(Solutions.Keys.OrderBy(k => k), levels.Select(l => Path.GetFileName(l.file)).OrderBy(k => k));
			var used = new HashSet<int>();
			var jumped = false;
			foreach (var level in levels)
			{
				var engine = Load(Resources.Load<TextAsset>(level.file).text);
				var solution = Solutions[Path.GetFileName(level.file)];
				// A level with a solution must not complete untouched. Echo has an empty solution,
				// so it is exempt.
				Assert.True(solution.Length == 0 || !engine.currentTimeline.IsComplete, level.file + " is complete without actions");
				foreach (var a in solution) Turn(engine, a.pad, a.slot, a.dir);

				var timeline = engine.currentTimeline;
				Assert.True(timeline.IsComplete && timeline.next == null && !timeline.HasParadox, level.file + " is not completed by its solution");
				// The solution must cost exactly as many actions as it lists.
				Assert.Equal(solution.Length, engine.usedActions);
				// A stalker dies on the way, so its level's achievement can be earned.
				foreach (var stalker in engine.GetElements<StalkerElement>())
					Assert.True(((StalkerState)timeline.last.GetStateForElement(stalker)).IsDead, level.file + "'s stalker survives its solution");
				// Across all levels, every element type id from 1 to 10 must appear, and at least
				// one level must need a time jump.
				used.UnionWith(engine.elements.Select(e => e.vo.id));
				jumped |= timeline.depth > 0;
			}
			Assert.Equal(Enumerable.Range(1, 10), used.OrderBy(i => i));
			Assert.True(jumped);
		}

		[Fact]
		public void WalkerTurnsRightAtAWallAndBackAtADeadEnd()
		{
			// A T-junction: blocked ahead, the walker takes its right (Down), then walks back and on Up.
			var engine = Load(Level(7, new[] { " #", "##", " #" }, Walker(1, 0, 1)));
			Assert.Equal("0,1 1,1 1,0 1,1 1,2 1,1 1,0", Route(engine, 1));
		}

		[Fact]
		public void PadSteersWhoLeavesItFromTheActionSlotOn()
		{
			var engine = Load(Level(7, new[] { " #", "##", " #" }, Walker(1, 0, 1) + El(2, Pad, 1, 1, "<direction>Up</direction>")));
			// The Up pad at (1,1) sends the walker to (1,2) each time it passes, so it bounces
			// between the two.
			Assert.Equal("0,1 1,1 1,2 1,1 1,2 1,1 1,2", Route(engine, 1));

			Turn(engine, 2, 3, Direction.Back);
			// The turn at slot 3 leaves slots 0 to 3 unchanged; from slot 4 the walker heads left
			// to (0,1).
			Assert.Equal("0,1 1,1 1,2 1,1 0,1 1,1 0,1", Route(engine, 1));
		}

		[Theory]
		[InlineData(true, "0,0 1,0 2,0 3,0E 3,0E")]
		[InlineData(false, "0,0 1,0 0,0 1,0 0,0")]
		public void SwitchOpensItsLinkedDoor(bool linked, string path)
		{
			// Without the link the door at (2,0) stays shut, so the walker bounces between (0,0)
			// and (1,0).
			var engine = Load(Level(5, new[] { "####" }, Walker(1, 0, 0) + El(2, Switch, 1, 0, "") + El(3, Door, 2, 0, "<open>False</open>") +
				El(4, Exit, 3, 0), linked ? Link(2, 3, false) : ""));
			Assert.Equal(path, Route(engine, 1));
			Assert.Equal(linked, engine.currentTimeline.IsComplete);
		}

		// With no state of its own in the previous slot (a null action there), an element starts again from its authored state.
		[Theory]
		[InlineData(Switch, "")]
		[InlineData(TeleportIn, "<jumpSlot>0</jumpSlot>")]
		[InlineData(Exit, "")]
		public void ElementWithNoPreviousStateStartsFromItsAuthoredOne(int type, string state)
		{
			// The element under test sits alone at (0,2), which the walker never reaches; the null
			// action at slot 1 must not stop completion.
			var engine = Load(Level(4, new[] { "#", "", "###" }, Walker(1, 0, 0) + El(2, Exit, 2, 0) + El(3, type, 0, 2, state)));
			engine.AddAction(engine.GetElementForID(3), 1, null);
			Assert.True(engine.currentTimeline.IsComplete);
		}

		[Theory]
		[InlineData(1, "0,0 1,0X 1,0X 1,0X")]
		[InlineData(2, "0,0 1,0 2,0E 2,0E")]
		public void DeathZoneKillsOnlyInItsSlot(int enabledSlot, string path)
		{
			// The zone at (1,0) kills only when the walker stands on it in the enabled slot. With
			// slot 2 the walker has already moved on to (2,0).
			var engine = Load(Level(4, new[] { "###" }, Walker(1, 0, 0) + El(2, DeathZone, 1, 0, "<enabledSlot>" + enabledSlot + "</enabledSlot>") + El(3, Exit, 2, 0)));
			Assert.Equal(path, Route(engine, 1));
		}

		[Fact]
		public void CollapsingTileTakesOneCrossingThenKillsAndCollapses()
		{
			var engine = Load(Level(6, new[] { "###" }, Walker(1, 0, 0) + El(2, Collapsing, 1, 0)));
			// The walker crosses (1,0) in slot 1 unharmed, turns at the end and dies on it in slot
			// 3. The tile shows as collapsed from slot 4, not 3.
			Assert.Equal("0,0 1,0 2,0 1,0X 1,0X 1,0X", Route(engine, 1));
			var tile = engine.GetElementForID(2);
			Assert.False(((CollapsingTileState)engine.currentTimeline.GetSlotAt(3).GetStateForElement(tile)).HasCollapsed);
			Assert.True(((CollapsingTileState)engine.currentTimeline.GetSlotAt(4).GetStateForElement(tile)).HasCollapsed);
		}

		[Theory]
		[InlineData(2, "0,0 1,0X 1,0X 1,0X")]
		[InlineData(3, "0,0 1,0 2,0X 2,0X")]
		public void StalkerKillsOnItsTileAndHeadOn(int stalkerX, string path)
		{
			var engine = Load(Level(4, new[] { "####" }, Walker(1, 0, 0) + El(2, Stalker, stalkerX, 0, "<direction>Back</direction>")));
			// With the stalker starting at x=2 the walker dies on (1,0) in slot 1; starting at x=3
			// it dies on (2,0) in slot 2.
			Assert.Equal(path, Route(engine, 1));
			Assert.IsType<StalkerElement>(StateOf(engine, 1, 3).killedBy);
		}

		[Fact]
		public void TimelineSetUpAgainCountsItsStalkersOnce()
		{
			var engine = Load(Level(4, new[] { "####" }, Walker(1, 0, 0) + El(2, Stalker, 3, 0, "<direction>Back</direction>")));
			// The base timeline is set up again from the same elements, and the stalker count must
			// stay 1.
			engine.baseTimeline.Setup(engine.elements);
			Assert.Equal(1, engine.baseTimeline.stalkersCount);
		}

		[Fact]
		public void TimeJumpAddsACloneThatSpawnsAtTheExitPortal()
		{
			// The entry portal at (2,0) links to the exit portal at (0,2) on the upper row, with a
			// jump back to slot 1.
			var engine = Load(Level(6, new[] { "####", "", "###" }, Walker(1, 0, 0) + El(2, TeleportIn, 2, 0, "<jumpSlot>1</jumpSlot>") +
				El(3, TeleportOut, 0, 2) + El(4, Exit, 3, 2), Link(2, 3, true)));
			var timeline = engine.currentTimeline;
			Assert.Equal(1, timeline.depth);
			Assert.True(StateOf(engine, 1, 2).HasJumped);
			var clone = timeline.characters[1];
			Assert.Equal(engine.GetElementForID(1), clone.parent);
			Assert.False(StateOf(engine, clone.id, 0).HasSpawned);
			// The clone waits unspawned at (0,2) in slot 0, appears there in slot 1 and reaches
			// the exit at (3,2) in slot 4, which is the completeSlot.
			Assert.Equal("0,2 0,2 1,2 2,2 3,2E", string.Join(" ", Enumerable.Range(0, 5).Select(i => StateOf(engine, clone.id, i)).Select(s => s.x + "," + s.z + (s.IsAtExit ? "E" : ""))));
			Assert.True(timeline.IsComplete);
			Assert.Equal(4, timeline.completeSlot);
			Assert.True(engine.HasTeleporters);

			// A level without teleporters loaded next on the same engine has none.
			engine.Load(Level(3, new[] { "###" }, Walker(1, 0, 0) + El(2, Exit, 2, 0)));
			Assert.False(engine.HasTeleporters);
		}

		[Fact]
		public void CloneTakingThePortalFirstIsAParadox()
		{
			// The exit portal at (1,0) lies on the walker's way to the entry at (2,0), and the
			// jump goes back to slot 0.
			var engine = Load(Level(5, new[] { "####" }, Walker(1, 0, 0) + El(2, TeleportOut, 1, 0) + El(3, TeleportIn, 2, 0, "<jumpSlot>0</jumpSlot>") +
				El(4, Exit, 3, 0), Link(3, 2, true)));
			var timeline = engine.currentTimeline;
			Assert.Equal(1, timeline.depth);
			Assert.True(timeline.HasParadox);
			Assert.False(timeline.IsComplete);
		}

		[Theory]
		[InlineData(null, false)]
		[InlineData("Blue", true)]
		[InlineData("Green", false)]
		public void CompletionNeedsEveryWalkerOnAnExitOfItsGroup(string secondExit, bool complete)
		{
			// The walker from (0,0) reaches the Blue exit at (2,0). The walker on row z=2 needs a
			// second exit, and that exit must be Blue: no exit or a Green one leaves the level
			// incomplete.
			var engine = Load(Level(4, new[] { "###", "", "###" }, Walker(1, 0, 0) + Walker(2, 0, 2) + El(3, Exit, 2, 0, "<group>Blue</group>") +
				(secondExit == null ? "" : El(4, Exit, 2, 2, "<group>" + secondExit + "</group>"))));
			Assert.Equal(complete, engine.currentTimeline.IsComplete);
			// Incomplete timelines report completeSlot -1; here both walkers arrive in slot 2.
			Assert.Equal(complete ? 2 : -1, engine.currentTimeline.completeSlot);
		}

		[Fact]
		public void WalkerKeepsItsGroupInEverySlot()
		{
			var engine = Load(Level(4, new[] { "###" }, Walker(1, 0, 0, "Forward", "Green") + El(2, Exit, 2, 0, "<group>Green</group>")));
			Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(CharacterGroup.Green, StateOf(engine, 1, i).group));
		}

		[Fact]
		public void RemoveActionAndResetActionsUndoTurns()
		{
			var xml = Resources.Load<TextAsset>("Data/Levels/FirstSteps").text;
			var engine = Load(xml);
			var pad = engine.GetElementForID(2);
			Turn(engine, 2, 1, Direction.Forward);
			Assert.True(engine.currentTimeline.IsComplete);

			// A removal asked at slot 3 returns true and undoes the turn added at slot 1, bringing
			// the count back to 0.
			Assert.True(engine.RemoveAction(pad, 3, true));
			Assert.False(engine.currentTimeline.IsComplete);
			Assert.Equal(0, engine.usedActions);

			Turn(engine, 2, 1, Direction.Back);
			// Two turns of one pad in one slot count as one action.
			Turn(engine, 2, 1, Direction.Forward);
			Assert.Equal(1, engine.usedActions);
			Assert.True(engine.currentTimeline.IsComplete);

			// The reset leaves no action in the base timeline's slot 1 and zero used actions.
			engine.ResetActions();
			Assert.False(engine.currentTimeline.IsComplete);
			Assert.False(engine.baseTimeline.GetSlotAt(1).HasAction(pad));
			Assert.Equal(0, engine.usedActions);
		}
	}
}
