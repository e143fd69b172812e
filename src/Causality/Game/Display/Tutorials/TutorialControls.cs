/*
 * Runs the controls tutorial as a small stage machine driven by input and timeline events. Stage 0
 * waits for time to be dragged to playhead 4 or more, stage 1 for a drag back to 3 or less, and
 * stage 2 for the direction to be set forward. In stage 3, turning away from forward near the
 * start returns the tutorial to stage 2. Each release of the timeline or the time lever schedules
 * CheckStageComplete after a short delay; it reads the playhead, unlocks input, moves the stage on
 * or back and shows the matching prompt. Listeners are attached one frame after Setup and removed
 * in OnDestroy, and a reset keeps them and only restarts the stages.
 */
using UnityEngine;
using System.Collections;
using Causality.Game;
using Causality.IO;
using Causality.View;
using Causality.View.Components;
using Causality.Game.Display;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Game.Display.Elements;
using DG.Tweening;

namespace Causality.Game.Display.Tutorials
{
	
	public sealed class TutorialControls : AbstractTutorialDisplay
	{
		[SerializeField]
		private PromptAction _promptAction;
		[SerializeField]
		private PromptActionController _promptActionController;

		private OverlayGameGUI _gui;
		private GameInputController _inputController;
		private ComponentGameTimeline _timeline;
		private DirectionElement _direction;

		private bool _leverDown = false;

		private int _stage = 0;


		public TutorialControls () : base()
		{
		}

		override public void Setup (GameEngine engine, GameDisplay display)
		{
			base.Setup (engine, display);

			// Subscribed here and removed in OnDestroy, so switching input device can show or hide
			// the controller prompt.
			UIInputController.instance.EventInputSourceChanged += HandleDeviceChanged;

			_inputController = FindObjectOfType<GameInputController>();

			_promptAction.Setup();
			_promptActionController.Setup(_inputController);

			StartCoroutine (DelayedSetup ());
		}

		override protected void OnDestroy()
		{
			base.OnDestroy();

			UIInputController.instance.EventInputSourceChanged -= HandleDeviceChanged;
			
			// remove listeners
			if (_inputController != null)
			{
				_inputController.EventBeginChangeTime -= HandleBeginChangeTime;
				_inputController.EventEndChangeTime -= HandleEndChangeTime;
				_inputController.EventDirectionChanged -= HandleEventDirectionSet;

				_inputController = null;
			}

			if (_timeline != null)
			{
				// remove listeners
				_timeline.EventTimelineDown -= HandleEventTimelineDown;
				_timeline.EventTimelineUp -= HandleEventTimelineUp;
			}

			_gui = null;
		}

		override protected void OnReset()
		{
			// Stopping all coroutines cancels pending stage checks and the delayed prompt before
			// the setup restarts at stage 0.
			StopAllCoroutines ();
			StartCoroutine (DelayedSetup (true));
		}

		private void Update()
		{
			// While the lever is held, reaching playhead 5 also moves stage 0 on, but without the
			// unlock and prompt that CheckStageComplete gives; the later release then runs the
			// stage 1 check instead.
			if (_leverDown && _stage == 0 && display.playhead >= 5)
			{
				_stage++;
			}
		}

		private IEnumerator DelayedSetup(bool isReset = false)
		{
			_stage = 0;

			if (!isReset)
			{
				// Waits one frame before looking up the input controller, GUI and direction
				// display with FindObjectOfType.
				yield return null;

				// add listeners
				_inputController.EventBeginChangeTime += HandleBeginChangeTime;
				_inputController.EventEndChangeTime += HandleEndChangeTime;
				_inputController.EventDirectionChanged += HandleEventDirectionSet;
				
				_gui = FindObjectOfType<OverlayGameGUI>();
				_gui.IsTutorial = true;

				_timeline = _gui.timeline;
				_timeline.EventTimelineDown += HandleEventTimelineDown;
				_timeline.EventTimelineUp += HandleEventTimelineUp;

				_direction = FindObjectOfType<DirectionDisplay>().directionElement;
			}
			else
			{
				// On reset the listeners and lookups from the first run are kept, and only the
				// drag prompt is stopped.
				_gui.promptDrag.Stop(true);
			}

			// Timeline and actions stay locked until a stage check unlocks them.
			_timeline.IsLocked = true;
			_inputController.IsActionsLocked = true;
			

			DirectionElement de = engine.baseTimeline.GetElementOfType<DirectionElement>();
			DirectionDisplay dd = display.GetDisplayForElement(de) as DirectionDisplay;
			
			// The direction display's world position is projected through the game camera and then
			// back through Camera.main, then raised 5 units, to place the action prompt above it.
			Vector3 spos = display.sceneComponents.cameraGame.WorldToScreenPoint(dd.transform.position);
			
			_promptAction.transform.position = Camera.main.ScreenToWorldPoint(spos) + new Vector3(0, 5, 0);
			_promptAction.Hide(true);
			
			_promptActionController.Hide(true);

			yield return new WaitForSeconds(0.8f);

			_gui.promptDrag.ShowDown();
		}

		private IEnumerator ShowTimeControlDown()
		{
			yield return new WaitForSeconds(1.5f);

			if (!_leverDown)
			{
				_gui.promptDrag.ShowDown();
			}
		}

		private void HandleEventTimelineUp(ComponentGameTimeline sender)
		{
			_gui.promptDrag.Stop();

			StartCoroutine(CheckStageComplete(0.35f));
		}

		private void HandleEventTimelineDown(ComponentGameTimeline sender)
		{
			_promptAction.Hide();
			_promptActionController.Hide();

			_gui.promptDrag.Stop();
		}

		private void HandleEventDirectionSet(GameInputController sender)
		{
			DirectionState ds = engine.currentTimeline.GetSlotAt(display.currentSlot).GetStateForElement(_direction) as DirectionState;
			Direction d = ds.direction;

			if (_stage == 2)
			{
				if (d == Direction.Forward)
				{
					_promptAction.Hide();
					_promptActionController.Hide();

					_stage++;
					// Started by name so that StopCoroutine with the same string can cancel it in
					// stage 3 or in a stage check.
					StartCoroutine("ShowTimeControlDown");
				}
			}
			else if (_stage == 3)
			{
				// Turning away from forward while the playhead is at 3 or less sends the tutorial
				// back to stage 2, and the check re-runs a second later.
				if (d != Direction.Forward && display.playhead <= 3)
				{
					StopCoroutine("ShowTimeControlDown");

					_gui.promptDrag.Stop();

					_stage--;
					StartCoroutine(CheckStageComplete(1f));
				}
			}
		}

		private void HandleBeginChangeTime(GameInputController sender)
		{
			_leverDown = true;

			_promptActionController.Hide();
			_promptAction.Hide();

			_gui.promptDrag.Stop();
		}

		private void HandleEndChangeTime(GameInputController sender)
		{
			_leverDown = false;

			_gui.promptDrag.Stop();

			StartCoroutine(CheckStageComplete(0.35f));
		}

		/// <summary>
		/// Waits the delay, then acts on the current stage. For example, a release at playhead 4 in
		/// stage 0 unlocks input, moves to stage 1 and 0.3 s later calls ShowUp on the drag prompt.
		/// A release at playhead 2 in stage 0 only calls ShowDown again.
		/// </summary>
		private IEnumerator CheckStageComplete(float delay = 0.35f)
		{
			yield return new WaitForSeconds(delay);

			if (_stage == 0)
			{
				if (display.playhead >= 4)
				{
					_gui.promptDrag.Stop();

					_timeline.IsLocked = false;
					_inputController.IsActionsLocked = false;

					_stage ++;

					yield return new WaitForSeconds(0.3f);

					_gui.promptDrag.ShowUp();
				}
				else
				{
					_gui.promptDrag.ShowDown();
				}
			}
			else if (_stage == 1)
			{
				if (display.playhead <= 3)
				{
					StopCoroutine("ShowTimeControlDown");

					_timeline.IsLocked = false;
					_inputController.IsActionsLocked = false;

					_promptAction.Show();
					// The controller prompt appears only while a controller is the active input
					// source.
					if (UIInputController.instance.activeInputSource == InputSource.Controller) _promptActionController.Show();

					_stage ++;
				}
				else
				{
					_gui.promptDrag.ShowUp();
				}
			}
			else if (_stage == 2)
			{
				// A playhead past 3 in stage 2 means the player went forward again, so the
				// tutorial goes back to the rewind step.
				if (display.playhead > 3)
				{
					_stage = 1;
					_gui.promptDrag.ShowUp();
				}
				else
				{
					StopCoroutine("ShowTimeControlDown");
					
					_timeline.IsLocked = false;
					_inputController.IsActionsLocked = false;
					
					_promptAction.Show();
					if (UIInputController.instance.activeInputSource == InputSource.Controller) _promptActionController.Show();
				}
			}
			else if (_stage == 3)
			{
				// In stage 3 the drag prompt's ShowDown is repeated unless the display state is
				// Complete.
				if (display.state != GameDisplayState.Complete)
				{
					_gui.promptDrag.ShowDown();
				}
			}
		}

		private void HandleDeviceChanged(UIInputController sender, InputSource inputSource)
		{
			// Switching to a controller shows its prompt only if the action prompt is already
			// showing; any other source hides it.
			if (inputSource == InputSource.Controller)
			{
				if (_promptAction.IsShowing)
				{
					_promptActionController.Show();
				}
			}
			else
			{
				_promptActionController.Hide(true);
			}
		}
	}

}
