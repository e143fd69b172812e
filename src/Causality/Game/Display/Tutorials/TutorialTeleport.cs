/*
 * Drives the teleport tutorial by standing in as the input controller's playhead controller. Each
 * move is forwarded to the current target, either the game display or a TeleportTimelineController
 * built for the first time jump of the current timeline. Update picks or drops that teleport
 * controller from the playhead each frame. While one exists, it fades in a clock and sets the
 * clock's hand angle and face frame from the controller's progress. A separate audio playhead is
 * kept clamped, and rounded to whole slots on snaps, so the audio timeline can jump along with the
 * visual tween; each change of controller rewrites the audio track's events.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Causality.Game;
using Causality.Game.Display;
using Causality.Game.Display.FX;
using Causality.Game.Display.Elements;
using Causality.Game.Elements;
using Causality.IO;
using Causality.View;
using Causality.View.Components;
using Causality.Game.Audio;

namespace Causality.Game.Display.Tutorials
{
	public sealed class TutorialTeleport : AbstractTutorialDisplay, IPlayheadController
	{
		public AnimationCurve curveClockAlpha;

		private float _clockAlpha = 0;

		private OverlayGameGUI _gui;
		private GameInputController _inputController;
		private TeleportTimelineController _teleportController;
		
		private Transform _clockHand;
		private tk2dSpriteAnimator _clockFace;
		private tk2dSprite _spriteClockHand;
		private tk2dSprite _spriteClockHand2;
		private tk2dSprite _spriteClockFace;
		private tk2dSprite _spriteClockFill;

		private IPlayheadController _controller;
		private float _audioPlayhead;

		private Tweener _tweenerSnap;

		public TutorialTeleport () : base()
		{
		}

		public float clockAlpha
		{
			get { return _clockAlpha; }
			set
			{
				_clockAlpha = value;
				// The fill reaches only 19% of the shared alpha, for example 0.19 when clockAlpha
				// is 1.
				_spriteClockFill.color = _spriteClockFill.color.SetAlpha(0.19f * _clockAlpha);
				_spriteClockFace.color = _spriteClockFace.color.SetAlpha(_clockAlpha);
				_spriteClockHand.color = _spriteClockHand.color.SetAlpha(_clockAlpha);
				_spriteClockHand2.color = _spriteClockHand2.color.SetAlpha(_clockAlpha);
			}
		}

		public float timeTotal
		{
			// Fixed length, used as the audio playhead's upper limit unless the display drives a
			// top-level timeline.
			get { return 13; }
		}
		
		public float playhead
		{
			get { return _controller.playhead; }
			set
			{
				// Turns an absolute target into a relative move, so setting 5 from 2 calls
				// ChangePlayhead(3) on the current controller. Because it calls the controller
				// directly and not this class's ChangePlayhead, a running snap tween is not killed
				// by its own updates.
				_controller.ChangePlayhead(value - _controller.playhead);
			}
		}

		public void ChangePlayhead(float amount)
		{
			if (_tweenerSnap != null) _tweenerSnap.Kill(false);

			// The audio playhead's upper bound is engine.timeTotal only when the display drives a
			// depth-0 timeline; otherwise it is 13.
			_audioPlayhead = Mathf.Clamp(_audioPlayhead + amount, 0, (_controller == display && engine.currentTimeline.depth == 0) ? engine.timeTotal : timeTotal);
			
			_controller.ChangePlayhead(amount);
			
			if (_controller is GameDisplay)
			{
				// The noise delay grows once the playhead passes two slots before the end; with 10
				// slots and playhead 9 it is 1, and a complete timeline uses 0.
				float delay = (engine.currentTimeline.IsComplete) ? 0 : playhead - (engine.timeSlots - 2);
				_inputController.ShowNoise(playhead, _inputController.timeChangeDelta, delay);
			}
		}

		public void MovePlayheadTo(float target, float time, Ease ease = Ease.OutQuad, bool smoothStop = false)
		{
			// The audio playhead is rounded in the direction of travel, so 4.3 becomes 5 going
			// forward or 4 going back, and the audio jump lands on a whole slot.
			if (target > _controller.playhead) _audioPlayhead = Mathf.Ceil(_audioPlayhead);
			else _audioPlayhead = Mathf.Floor(_audioPlayhead);
			
			if (_tweenerSnap != null) _tweenerSnap.Kill(false);
			
			// The tween writes through the playhead property; OnKill clears the field so later
			// snaps and ChangePlayhead see no running tween.
			_tweenerSnap = DOTween.To(
				() => playhead,
				x => {playhead = x;},
				target, time).SetEase(ease).OnKill(()=>{_tweenerSnap = null;});
			
			display.audioTimeline.JumpTo(_audioPlayhead, time, ease, smoothStop);
		}
		
		public void StopPlayhead()
		{
			_controller.StopPlayhead();
		}

		override public void Setup (GameEngine engine, GameDisplay display)
		{
			base.Setup (engine, display);

			engine.UseTopTimeline = false;

			display.ShowTimelineUpdateGlitch = false;
			
			_clockHand = transform.FindChild("ClockFace/ClockHandHolder");
			_clockFace = transform.FindChild("ClockFace/AnimatedSpriteClockFace").GetComponent<tk2dSpriteAnimator>();
			// The animator is stopped so that Update can set the face frame by hand.
			_clockFace.Stop();
			_spriteClockFill = _clockFace.GetComponent<tk2dSprite>();
			_spriteClockFace = transform.FindChild("ClockFace").GetComponent<tk2dSprite>();
			_spriteClockHand = _clockHand.FindChild("Sprite").GetComponent<tk2dSprite>();
			_spriteClockHand2 = transform.FindChild("ClockFace/Hand2").GetComponent<tk2dSprite>();
			
			StartCoroutine (RoutineDelayedSetup(false));
		}

		override protected void OnDestroy()
		{
			base.OnDestroy();

			_inputController = null;
			_gui = null;
		}

		override protected void OnReset()
		{
			// The teleport controller is reset and dropped so that UpdateController can build a
			// new one.
			if (_teleportController != null)
			{
				_teleportController.Reset();
				_teleportController = null;
			}

			StartCoroutine (RoutineDelayedSetup(true));
		}

		private void Update()
		{
			// The first Update comes before RoutineDelayedSetup has found the GUI a frame later.
			if (_gui == null) return;

			UpdateController(display.playhead);

			if (_teleportController != null)
			{
				// Progress 0 to 1 maps to 0.2 to 0.8, so the face runs from frame 79 down to 20
				// and the hand turns from 72 to 288 degrees.
				float p = Mathf.Lerp(0.2f, 0.8f, _teleportController.progress);
				clockAlpha = curveClockAlpha.Evaluate(_teleportController.progress);

				_clockFace.SetFrame(99 - Mathf.RoundToInt(99 * p));
				_clockHand.localEulerAngles = new Vector3(0, 0, 360 * p);
			}
			else
			{
				clockAlpha = 0;
			}

			// Falls back to the display whenever there is no controller or the current one is
			// disabled.
			if (_controller == null || !_controller.enabled) SetPlayheadController(display, false);
		}

		private void UpdateController(float targetPlayhead)
		{
			// When a following timeline exists, a controller is made once the playhead is within
			// one slot of the first current jump, for example playhead 5 for a jump at slot 6. On
			// a timeline with no next one, a controller is made while the playhead is still before
			// the first jump's jumpSlot.
			if (_teleportController == null && engine.currentTimeline.next != null && engine.currentTimeline.HasTimeJumps && engine.currentTimeline.timejumpsCurrent[0].slot.slot - 1 <= targetPlayhead)
			{
				_teleportController = new TeleportTimelineController(engine.currentTimeline.timejumpsCurrent[0], display, engine, _gui, _inputController, false);
				SetPlayheadController(_teleportController, false);
			}
			else if (_teleportController == null && engine.currentTimeline.next == null && engine.currentTimeline.timejumpCount > 0 && engine.currentTimeline.timejumps[0].jumpSlot > targetPlayhead)
			{
				_teleportController = new TeleportTimelineController(engine.currentTimeline.timejumps[0], display, engine, _gui, _inputController, true);
				SetPlayheadController(_teleportController, false);
			}
			else if (_teleportController != null && !_teleportController.enabled)
			{
				// A disabled teleport controller is dropped and the display takes over again.
				_teleportController = null;
				SetPlayheadController(display, false);
			}
		}

		private IEnumerator RoutineDelayedSetup(bool isReset)
		{
			clockAlpha = 0;
			
			if (!isReset)
			{
				// Waits one frame before finding the GUI and input controller and building the
				// audio track with its three clips.
				yield return null;
				
				_gui = FindObjectOfType<OverlayGameGUI>();

				_inputController = FindObjectOfType<GameInputController>();

				AudioTimeline timeline = display.audioTimeline;

				AudioTimelineTrack track = new AudioTimelineTrack(15, 300.0f / 1000.0f, 2, AudioSettings.outputSampleRate);
				timeline.SetTrack(track, false);
				
				track.LoadClip("teleportIn", "Game");
				track.LoadClip("teleportOut", "Game");
				track.LoadClip("exitActivated", "Game");
			}

			_audioPlayhead = 0;

			// From here on, input moves the playhead through this class.
			_inputController.playheadController = this;

			// Forced so the audio events are rewritten even if the display was already the
			// controller.
			SetPlayheadController(display, true);

			_gui.IsLocked = false;
		}

		private void SetPlayheadController(IPlayheadController controller, bool force)
		{
			if (controller == _controller && !force) return;
			
			_controller = controller;

			AudioTimeline timeline = display.audioTimeline;
			AudioTimelineTrack track = timeline.track as AudioTimelineTrack;
			
			// The display on a depth-0 timeline, or a forced switch to the display, gets no audio
			// events. Otherwise teleport sounds are placed at 4, 8 and 12 and the exit sound at
			// 12.5, all within the 13-unit timeTotal.
			if (_controller == display && (engine.currentTimeline.depth == 0 || force))
			{
				track.ClearEvents();
			}
			else
			{
				track.ClearEvents();
				track.AddAudioEvent("teleportIn", 4);
				track.AddAudioEvent("teleportOut", 8);
				track.AddAudioEvent("teleportIn", 12);

				track.AddAudioEvent("exitActivated", 12.5f);
			}
		}

		/// <summary>
		/// Explicit interface member that reports the MonoBehaviour's own enabled flag.
		/// </summary>
		bool IPlayheadController.enabled { get { return enabled; } }
	}

}
