using System;
using System.Linq;
using Causality.Game;
using Causality.Game.Display;
using Causality.Host;
using Causality.IO;
using Causality.Model;
using Causality.View;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Causality.Tests
{
	[Collection("Engine")]
	public class PlayLevelTests
	{
		readonly ITestOutputHelper _out;
		public PlayLevelTests(ITestOutputHelper o) { _out = o; }

		[Fact]
		public void Probe()
		{
			TestGame.Boot();
			foreach (var c in System.IO.File.ReadAllLines("/tmp/probe/cmds"))
			{
				HostRunner.Run(c);
				var d = UnityEngine.Object.FindObjectOfType<GameDisplay>();
				var e = UnityEngine.Object.FindObjectOfType<GameEngine>();
				var i = UnityEngine.Object.FindObjectOfType<GameInputController>();
				var loc = ApplicationController.viewController.currentLocation;
				if (c == "where" && d != null)
				{
					var gui = UnityEngine.Object.FindObjectOfType<OverlayGameGUI>();
					foreach (var pad in d.directionPads) _out.WriteLine("pad " + pad.element.id + " screen " + d.sceneComponents.cameraGame.WorldToScreenPoint(pad.transform.position) / Causality.Game.Display.FX.VHSNoiseFX.rescale + " world " + pad.transform.position + " radius " + pad.radius);
					for (int k = 0; k < e.timeSlots; k++) _out.WriteLine("slot " + k + " screen " + gui.cameraGameGUI.WorldToScreenPoint(gui.timeline.GetWorldPosForSlot(k)));
					_out.WriteLine("cam " + d.sceneComponents.cameraGame.transform.position + " ortho " + d.sceneComponents.cameraGame.orthographicSize + " gui cam " + gui.cameraGameGUI.transform.position + " " + gui.cameraGameGUI.orthographicSize + " px " + gui.cameraGameGUI.pixelWidth);
					foreach (var ch in UnityEngine.Object.FindObjectsOfType<Causality.Game.Display.Elements.CharacterDisplay>()) _out.WriteLine("char " + ch.element.id + " at " + ch.transform.position + " state " + ((Causality.Game.States.CharacterState)e.currentTimeline.GetSlotAt(d.currentSlot).GetStateForElement(ch.element)).x + "," + ((Causality.Game.States.CharacterState)e.currentTimeline.GetSlotAt(d.currentSlot).GetStateForElement(ch.element)).z);
				}
				_out.WriteLine(c + " -> " + (loc == null ? "-" : loc.GetType().Name) + (d == null ? "" : " ph=" + d.playhead + " slot=" + d.currentSlot + " st=" + d.state + " acts=" + e.usedActions + " complete=" + e.currentTimeline.IsComplete + " tlock=" + i.IsTimeLocked + " alock=" + i.IsActionsLocked + " sel=" + (i.selected == null ? "-" : i.selected.name) + " tchg=" + i.IsTimeChanging + " pad=" + (d.directionPads.Count>0 ? ((Causality.Game.States.DirectionState)e.currentTimeline.GetSlotAt(d.currentSlot).GetStateForElement(d.directionPads[0].element)).direction.ToString() : "") + " lvl=" + ((ViewGame)ApplicationController.viewController.currentLocation is ViewGame vg && vg.level != null ? vg.level.id : -1) + " paradox=" + e.currentTimeline.HasParadox));
			}
		}
	}
}
