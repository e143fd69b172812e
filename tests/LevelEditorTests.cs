using System.Globalization;
using System.IO;
using System.Linq;
using Causality.Game;
using Causality.Game.Elements;
using Causality.Game.Display;
using Causality.Host;
using Causality.Model;
using Causality.View;
using Causality.View.Components;
using UnityEngine;
using Xunit;
using static Causality.Tests.TestGame;

namespace Causality.Tests
{
	[Collection("Engine")]
	public class LevelEditorTests
	{
		static ViewLevelEditor Editor(string save = null)
		{
			ClearStaticEvents();
			HostRunner.Start(save ?? NewSaveFolder(), true);
			HostRunner.Frames(5);
			return Assert.IsType<ViewLevelEditor>(ApplicationController.viewController.currentLocation);
		}

		static void Press(Component view, string button)
		{
			view.GetComponentsInChildren<tk2dButton>().First(b => b.name == button).Press();
			HostRunner.Frames(2);
		}

		/// <summary>Clicks the button with the mouse, at its screen point.</summary>
		static void ClickButton(Component view, string button)
		{
			Run("click " + At(Camera.main.WorldToScreenPoint(view.GetComponentsInChildren<tk2dButton>().First(b => b.name == button).transform.position)));
		}

		static void Tool(ViewLevelEditor view, string elementName)
		{
			view.GetComponentsInChildren<ComponentEditorButton>().First(b => b.element != null && b.element.name == elementName).button.Press();
			HostRunner.Frames(1);
		}

		/// <summary>Presses at the first cell, drags through the others and releases.</summary>
		static void Drag(ViewLevelEditor view, params int[] cells)
		{
			var points = Enumerable.Range(0, cells.Length / 2)
				.Select(i => At(view.sceneComponents.cameraGame.WorldToScreenPoint(GameDefs.GetWorldPosition(cells[2 * i], cells[2 * i + 1]))));
			Run("drag " + string.Join(" ", points));
		}

		static void Click(ViewLevelEditor view, int c, int r) { Drag(view, c, r); }

		static LevelTileManager Tiles { get { return LevelEditorController.tileManager; } }

		/// <summary>Character, pad and exit on a row of five tiles, a switch wired to a door.</summary>
		static void BuildLevel(ViewLevelEditor view)
		{
			Press(view, "ButtonTileAdd");
			Drag(view, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
			Drag(view, 2, 1, 2, 2);
			Tool(view, "Character"); Click(view, 0, 0);
			Tool(view, "Direction"); Click(view, 2, 0);
			Tool(view, "Exit"); Click(view, 4, 0);
			Tool(view, "Switch"); Click(view, 2, 2);
			Tool(view, "Door"); Click(view, 3, 0);
			Press(view, "ButtonConnections");
			Click(view, 2, 2); Click(view, 3, 1); Click(view, 3, 0);
		}

		[Fact]
		public void BuildsSavesAndLoadsALevel()
		{
			string save = NewSaveFolder();
			var view = Editor(save);
			BuildLevel(view);

			Assert.Equal(7, Tiles.floor.Count);
			Assert.Equal(new[] { "Character", "Direction", "Exit", "Switch", "Door" }, Tiles.elements.Select(e => e.vo.name));
			var connection = Assert.Single(Tiles.connections);
			Assert.Equal(Tiles.GetElementAt(2, 2).id, connection.from);
			Assert.Equal(Tiles.GetElementAt(3, 0).id, connection.to);
			string before = Encoded();

			// With the camera-point tool on, the dialog's Save button is clicked over the grid: the click only saves.
			// A name in a folder that does not exist fails: the error is logged and the dialog stays for another name.
			Press(view, "ButtonCameraPoint");
			Press(view, "ButtonMenu");
			Press(Overlay<OverlayLevelEditorMenu>(), "ButtonSave");
			var saveOverlay = Overlay<OverlayLevelEditorSave>();
			string clickName = "click " + At(Camera.main.WorldToScreenPoint(saveOverlay.transform.Find("ComponentTextInput/SpriteBg").GetComponent<Collider>().bounds.center));
			Run(clickName, "type nodir/first");
			ClickButton(saveOverlay, "ButtonSave");
			HostRunner.Frames(30);
			Assert.Contains("t=exception&exd=%28Exception%29DirectoryNotFoundException", File.ReadAllText(Path.Combine(save, "GUA-offline-queue.dat")));
			Assert.True(saveOverlay.gameObject.activeInHierarchy);
			Run(clickName, "type first");
			ClickButton(saveOverlay, "ButtonSave");
			HostRunner.Frames(30);
			Assert.Equal(before, File.ReadAllText(Path.Combine(save, "first.xml")));
			Assert.Equal(before, Encoded());

			Press(view, "ButtonMenu");
			Press(Overlay<OverlayLevelEditorMenu>(), "ButtonNew");
			HostRunner.Frames(30);
			Assert.Empty(Tiles.floor);

			Press(view, "ButtonMenu");
			Press(Overlay<OverlayLevelEditorMenu>(), "ButtonLoad");
			var load = Overlay<OverlayLevelEditorLoad>();
			load.GetComponentsInChildren<ComponentLevelItem>().Single(i => i.levelName == "first.xml").button.Press();
			Press(load, "ButtonLoad");
			HostRunner.Frames(30);
			Assert.Equal("first.xml", LevelEditorController.fileName);
			Assert.Equal(before, Encoded());
			Assert.Equal(7, Tiles.floor.Count);
		}

		[Fact]
		public void CameraPointAndStrutsWithFractionsReadBackUnderACommaDecimalCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var tiles = new LevelTileManager();
				tiles.AddTileAt(0, 0);
				tiles.struts.Add(new Vector2(1.5f, 2f));
				var data = LevelSerialiser.Decode(LevelSerialiser.Encode(3, new Vector2(0.5f, 1f), 10f, 0f, tiles));
				Assert.Equal(new Vector2(0.5f, 1f), data.cameraFocusPoint);
				Assert.Equal(new[] { new Vector2(1.5f, 2f) }, data.struts);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void TestPlaysTheLevelAndComesBack()
		{
			var view = Editor();
			BuildLevel(view);
			string before = Encoded();

			// By mouse on a 1280x720 screen, the editor's Test button and then the game's Menu button lie in the upper right corner.
			var views = ApplicationController.viewController;
			foreach (var back in new[] { "Escape", "click 1230 670" })
			{
				Run("click 1230 670");
				WaitUntil(() => views.currentLocation is ViewGame);
				Assert.IsType<ViewGame>(views.currentLocation);
				HostRunner.Wait(3);

				// The game's back key, or its Menu button, leaves a tested level for the editor, which rebuilds the level.
				Run(back);
				WaitUntil(() => views.currentLocation is ViewLevelEditor);
				HostRunner.Wait(2);
				Assert.IsType<ViewLevelEditor>(views.currentLocation);
				Assert.Equal(before, Encoded());
			}

			// Quit goes to the level select, whose menu takes the mouse: Settings and Back.
			Run("click 50 670");
			ClickButton(Overlay<OverlayLevelEditorMenu>(), "ButtonQuit");
			WaitUntil(() => views.currentLocation is ViewLevelSelect);
			Run("wait 2", "Escape", "wait 1", "click 640 376", "wait 1");
			Assert.True(views.IsOverlayOpen<OverlaySettings>());
			Run("click 640 194", "wait 1");
			Assert.True(views.IsOverlayOpen<OverlayMenu>());
		}

		[Fact]
		public void PaintingLinksDraggedNeighboursAndRemovingUnlinksThem()
		{
			var view = Editor();
			Press(view, "ButtonTileAdd");
			// The chosen tool's button reads selected, the Move button it replaced does not.
			var buttons = view.GetComponentsInChildren<ComponentEditorButton>();
			Assert.True(buttons.Single(b => b.name == "ButtonTileAdd").selected);
			Assert.False(buttons.Single(b => b.name == "ButtonMove").selected);
			Drag(view, 0, 0, 1, 0, 1, 1);
			Click(view, 2, 0);
			FloorTile a = Tiles.GetTileAt(0, 0), b = Tiles.GetTileAt(1, 0), c = Tiles.GetTileAt(1, 1), d = Tiles.GetTileAt(2, 0);
			Assert.Same(b, a.neighbours[(int)Direction.Forward]);
			Assert.Same(a, b.neighbours[(int)Direction.Back]);
			Assert.Same(c, b.neighbours[(int)Direction.Up]);
			Assert.Same(b, c.neighbours[(int)Direction.Down]);
			Assert.Null(b.neighbours[(int)Direction.Forward]);
			Assert.Null(d.neighbours[(int)Direction.Back]);

			Press(view, "ButtonTileRemove");
			Click(view, 1, 0);
			Assert.Equal(3, Tiles.floor.Count);
			Assert.Null(a.neighbours[(int)Direction.Forward]);
			Assert.Null(c.neighbours[(int)Direction.Down]);
		}

		[Fact]
		public void RemovingAnElementDropsItsConnections()
		{
			var view = Editor();
			BuildLevel(view);
			Press(view, "ButtonTileRemove");
			// The menu's Close button lies over the character's cell: clicking it only closes the menu.
			Press(view, "ButtonMenu");
			ClickButton(Overlay<OverlayLevelEditorMenu>(), "ButtonClose");
			HostRunner.Frames(30);
			Assert.Empty(ApplicationController.viewController.showingOverlays);
			Assert.NotNull(Tiles.GetElementAt(0, 0));

			Click(view, 3, 1);
			Assert.Empty(Tiles.connections);

			Press(view, "ButtonConnections");
			Click(view, 2, 2); Click(view, 3, 1); Click(view, 3, 0);
			Assert.Single(Tiles.connections);
			Press(view, "ButtonTileRemove");
			Click(view, 2, 2);
			Assert.Null(Tiles.GetElementAt(2, 2));
			Assert.NotNull(Tiles.GetElementAt(3, 0));
			Assert.Empty(Tiles.connections);
		}

		[Fact]
		public void PropertiesAreWrittenIntoTheStateAtTheEditorsSlot()
		{
			var view = Editor();
			BuildLevel(view);
			Tool(view, "DeathZone"); Click(view, 1, 0);
			Press(view, "ButtonEdit");

			// Opened and closed untouched, a death zone's properties stay as placed.
			var zone = Tiles.GetElementAt(1, 0);
			object placed = zone.GetStateAt(0).GetProperty(zone.vo.properties[0]);
			Click(view, 1, 0);
			Press(Overlay<OverlayLevelEditorProperties>(), "ButtonDone");
			HostRunner.Frames(30);
			Assert.Equal(placed, zone.GetStateAt(0).GetProperty(zone.vo.properties[0]));

			// The editor edits the first slot: the door opens there.
			Click(view, 3, 0);
			var overlay = Overlay<OverlayLevelEditorProperties>();
			Press(overlay, "ButtonTick");
			Press(overlay, "ButtonDone");
			HostRunner.Frames(30);
			var door = Tiles.GetElementAt(3, 0);
			Assert.Equal(0, LevelEditorController.currentTimeSlot);
			Assert.Equal(true, door.GetStateAt(0).GetProperty(door.vo.properties[0]));
		}

		static string Encoded()
		{
			return LevelSerialiser.Encode(LevelEditorController.totalTimeSlots, LevelEditorController.cameraFocusPoint, 10f, 0f, Tiles);
		}

		static T Overlay<T>() where T : Component
		{
			HostRunner.Frames(30);
			return Object.FindObjectOfType<T>();
		}
	}
}
