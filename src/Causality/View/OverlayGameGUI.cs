/*
 * Runs the in-game HUD: the timeline, the time direction clock, the paradox message, the drag
 * prompt and the menu and reset buttons. OnCreate finds the scene's display, engine and input
 * controller and subscribes to their events. HandleEventLoad builds the timeline and sets
 * _isSetup. Only after that does OnViewUpdate handle timeline drags, rewind and paradox display
 * and playhead redraws each frame. Engine updates switch the GUI to white on black while a paradox
 * exists and back to the theme colours after it. DestroyView removes every subscription.
 */
using UnityEngine;
using UView;
using DG.Tweening;
using Causality.Model.Data;
using Causality.Model;
using Causality.IO;
using Causality.Game.Display;
using Causality.Game;
using System.Collections;
using Causality.View.Components;

namespace Causality.View
{
	public sealed class OverlayGameGUI : AbstractViewWithSelectables
	{
		[Header("Anchors")]
		[SerializeField] tk2dCameraAnchor _anchorButtons;
		/// <summary>
		/// These anchors follow _cameraGameGUI, whose scale follows uiScale; _anchorButtons follows
		/// Camera.main instead.
		/// </summary>
		[SerializeField] tk2dCameraAnchor[] _anchors;

		[Header("Components")]
		[SerializeField] tk2dTextMesh _textMessage;
		[SerializeField] tk2dTextMesh _textReset;
		[SerializeField] tk2dButton _buttonReset;
		[SerializeField] tk2dButton _buttonMenu;
		[SerializeField] tk2dSprite _spriteControllerSprite;
		[SerializeField] ComponentActionHighlight _actionHighlight;
		[SerializeField] ComponentTimeDirection _timeDirection;
		[SerializeField] ComponentGameTimeline _timeline;
		[SerializeField] PromptTimeDrag _promptDrag;
		[SerializeField] Camera _cameraGameGUI;
		
		GameDisplay _display;
		GameEngine _engine;
		GameInputController _inputController;
		LevelVO _level;
		/// <summary>
		/// _mouseDown tracks the left button being held, and _timelineDown tracks that the hold
		/// started a timeline drag; releasing the button reads both.
		/// </summary>
		bool _mouseDown;
		bool _timelineDown;
		bool _showingMessage;
		/// <summary>
		/// Set only by HandleEventLoad; OnViewUpdate does nothing until then.
		/// </summary>
		bool _isSetup;
		/// <summary>
		/// Playhead fraction drawn last; setting it to -1 forces the next update to redraw.
		/// </summary>
		float _lastTd;
		
		Tweener _tweenText;
		bool _timeDirectionEnabled;

		/// <summary>
		/// Progress from 0 to 1 of the timeline colour blend in ChangeColor.
		/// </summary>
		public float colorTweenDelta {get;set;}
		public bool IsLocked {get;set;}
		public bool IsTutorial {get;set;}
		public float uiScale {get;private set;}
		public ComponentGameTimeline timeline {get{ return _timeline;}}
		public ThemeVO theme {get; private set;}
		public PromptTimeDrag promptDrag {get{ return _promptDrag;}}
		public Camera cameraGameGUI {get{ return _cameraGameGUI;}}
		public LevelVO level {get{return _level;}}

		public override void DestroyView()
		{
			// The display and engine handlers were attached together, so one check covers both.
			if (_display != null) {
				_display.EventSetup -= HandleEventLoad;
				_display.EventComplete -= HandleEventComplete;
				_display.EventDirectionSet -= HandleEventDirectionSet;
				_engine.EventUpdated -= HandleEventUpdated;
			}
			_buttonReset.ButtonPressedEvent -= HandleResetPressed;
			_buttonMenu.ButtonPressedEvent -= HandleMenuPressed;
			_inputController.EventReset -= HandleResetPressed;
			Singleton<DisplayController>.instance.EventResolutionChanged -= HandleResolutionChanged;
			if (_tweenText != null) _tweenText.Kill();
			base.DestroyView();
		}

		protected override void OnCreate()
		{
			UpdateCameraScaling();

			for (int i=0, ii=_anchors.Length; i<ii; i++)
			{
				_anchors[i].AnchorCamera = _cameraGameGUI;
			}
			
			_anchorButtons.AnchorCamera = Camera.main;
			_buttonReset.viewCamera = Camera.main;
			_buttonMenu.viewCamera = Camera.main;
			
			_timeDirectionEnabled = true;
			_timeDirection.Setup();
			
			_textMessage.gameObject.SetActive(false);
			
			// These objects must already be in the scene, or the subscriptions below throw on
			// null.
			_display = FindObjectOfType<GameDisplay>();
			_engine = FindObjectOfType<GameEngine>();
			_inputController = FindObjectOfType<GameInputController>();
			
			_display.EventSetup += HandleEventLoad;
			_display.EventComplete += HandleEventComplete;
			_display.EventDirectionSet += HandleEventDirectionSet;
			_engine.EventUpdated += HandleEventUpdated;
			
			_buttonReset.ButtonPressedEvent += HandleResetPressed;
			_buttonMenu.ButtonPressedEvent += HandleMenuPressed;
			_inputController.EventReset += HandleResetPressed;
			Singleton<DisplayController>.instance.EventResolutionChanged += HandleResolutionChanged;

			OnDeviceChanged(Singleton<UIInputController>.instance);
		}

		protected override void OnShowStart(object data)
		{
			_level = data as LevelVO;
			_lastTd = -1;

			if (_level != null) {
				theme = Singleton<DataController>.instance.GetThemeForLevel(_level);
			} else if (theme == null) {
				theme = _display.theme;
			}
			// With no level the theme kept from the last show is reused, or else the display's.
			_promptDrag.Setup(theme);
			_actionHighlight.Setup();
			_actionHighlight.gameObject.SetActive(false);
			
			SetupSelectables(null);
			OnShowComplete();
		}

		void SetColor(Color gui, Color bg)
		{
			// Stops any ChangeColor blend, which shares this id, so it cannot overwrite these
			// colours.
			DOTween.Kill(this);
			_textMessage.color = gui;
			_spriteControllerSprite.color = gui;
			_textReset.color = gui;
			_textReset.Commit();
			_timeDirection.SetColor(gui, bg);
			_actionHighlight.SetColor(gui);
			_timeline.SetColor(gui, bg);
		}

		void ChangeColor(Color guiFrom, Color bgFrom, Color guiTo, Color bgTo, float time, float delay)
		{

			// These colours switch at once; only the timeline blends. With time 0.3 and delay 0.2
			// the timeline starts blending at 0.2s and ends at 0.5s.
			_textMessage.color = guiTo;
			_spriteControllerSprite.color = guiTo;
			_textReset.color = guiTo;
			_textReset.Commit();
			_timeDirection.SetColor(guiTo, bgTo);
			_actionHighlight.SetColor(guiTo);
			
			colorTweenDelta = 0;
			DOTween.Kill(this);
			DOTween.To(
				() => colorTweenDelta,
				x => {
					colorTweenDelta = x;
				},
				1,
				time
			)
				.SetDelay(delay)
				.SetId(this)
				.SetEase(Ease.OutQuad)
				.OnUpdate(()=>{
					_timeline.SetColor(Color.Lerp(guiFrom, guiTo, colorTweenDelta), Color.Lerp(bgFrom, bgTo, colorTweenDelta));
				});
		}

		protected override void OnViewUpdate()
		{
			if (!_isSetup || _display.state == GameDisplayState.NotReady) {
				return;
			}

			// Input is ignored while locked or complete, but the playhead redraw below still runs.
			if (!IsLocked && _display.state != GameDisplayState.Complete) {
		
				//-- Mouse Checking						
				if (Input.GetMouseButton(0))
				{
					if (!_mouseDown) {
						_mouseDown = true;
					}
					
					// The first frame of a timeline press locks both actions and time in the input
					// controller.
					if (!_inputController.IsTimeChanging && _timeline.TimelineDown()) {
						if (!_timelineDown) {
							_timelineDown = true;
							_inputController.IsActionsLocked = true;
							_inputController.IsTimeLocked = true;
						}

						// A negative slot is skipped, and so is the current slot, so glitch noise
						// plays only on a real move. With currentSlot 3 and timeSlot 5, the
						// playhead moves to 5 linearly over 0.15s.
						if (_timeline.timeSlot >= 0) {

							float playhead = _display.currentSlot;
							float nextPosition = _timeline.timeSlot;
						
							if (nextPosition != playhead) {
								_inputController.noise.ToggleGlitchActive(true, 5, true);
								_inputController.playheadController.MovePlayheadTo(nextPosition, 0.15f, Ease.Linear, false);
							}
						}
					}
				} else if (_mouseDown) {
					_timeline.TimelineUp();
					if (_timelineDown) {
						// Actions are replayed only if the drag moved the playhead from where it
						// started; the locks are released either way.
						if (_inputController.playheadStart != _display.playhead) {
							_display.ReplayActions(0f);
						}
						_inputController.IsActionsLocked = false;
						_inputController.IsTimeLocked = false;
					}
					_mouseDown = false;
					_timelineDown = false;
				}

				if (_timeDirectionEnabled) {
					// While time is changing, the message is hidden and the rewind shows the
					// change along with the playhead fraction; afterwards the paradox message
					// returns if one exists.
					if (_inputController.IsTimeChanging) {
						HideMessage();
						_timeDirection.ShowRewind(_inputController.timeChangeDelta, _display.playhead / _engine.timeTotal);
					} else {
						if (_engine.currentTimeline.HasParadox) {
							ShowMessage();
						}
						_timeDirection.HideRewind();
					}
				}
			}

			// With a playhead of 5 and a timeTotal of 10, td is 0.5; the timeline and clock redraw
			// only when td changes.
			float td = _display.playhead / _engine.timeTotal;
			if (td != _lastTd) {
				_timeline.UpdatePlayhead(td, _mouseDown);				
				_timeDirection.UpdateClock(td);
			}
			_lastTd = td;

			if (!IsTutorial) {
				// At the end of the timeline, the prompt shows if no press is held and the
				// timeline is incomplete. In the else test && binds tighter, so the prompt stops
				// when td is below 1, or when a press is held while the prompt shows.
				if (td >= 1 && !_mouseDown && !promptDrag.IsShowing && _engine.currentTimeline.IsComplete == false) {
					promptDrag.ShowUp(2f);
				} else if (td < 1 || _mouseDown && promptDrag.IsShowing) {
					promptDrag.Stop(false);
				}
			}
		}

		public override void OnBack(UIInputController sender)
		{
			HandleMenuPressed(null);
		}
		
		public override void OnDeviceChanged(UIInputController sender)
		{
			base.OnDeviceChanged(sender);

			// A controller hides the menu and reset buttons and shows the reset text and the
			// controller sprite in their place.
			_buttonMenu.gameObject.SetActive(sender.activeInputSource != InputSource.Controller);
			_buttonReset.gameObject.SetActive(sender.activeInputSource != InputSource.Controller);
			_textReset.gameObject.SetActive(sender.activeInputSource == InputSource.Controller);
			_spriteControllerSprite.gameObject.SetActive(sender.activeInputSource == InputSource.Controller);
			
			promptDrag.Stop(true);
		}

		void HandleEventUpdated(GameEngine sender)
		{
			// A null sender, as from HandleEventLoad, skips this guard, so the first refresh runs
			// in any display state.
			if (_display.state != GameDisplayState.Ready && sender != null) {
				// Only support this when playing back and ready
				return;
			}

			_timeline.Show(_engine.currentTimeline);

			// _showingMessage makes the colour swap run once when a paradox appears and once when
			// it clears.
			if (_engine.currentTimeline.HasParadox && !_showingMessage) {
				_inputController.ToggleParadox(true);
				_promptDrag.SetColor(new Color(1, 1, 1, 1));
				ChangeColor(theme.colorGUI, theme.colorBG, Color.white, Color.black, 0.3f, 0.2f);
				ShowMessage();
			} else if (!_engine.currentTimeline.HasParadox && _showingMessage) {
				HideMessage();
				// Only SkyGarden sets the prompt back to black; other themes keep the white set
				// when the paradox appeared.
				if (theme.name == ThemeName.SkyGarden) {
					_promptDrag.SetColor(new Color(0, 0, 0, 1));									
				}
				_inputController.ToggleParadox(false);
				ChangeColor(Color.white, Color.black, theme.colorGUI, theme.colorBG, 0.3f, 0.1f);
			}
			
			_lastTd = -1;			
		}
		
		void HandleEventLoad(GameDisplay sender)
		{
			// _isSetup is set last, so OnViewUpdate starts only after the timeline, the colours
			// and the first refresh are in place.
			_timeline.Setup(this, _engine, theme);
			_timeline.UpdatePlayhead(0, false);
			SetColor(theme.colorGUI, theme.colorBG);
			HandleEventUpdated(null);
			_isSetup = true;
		}

		/// <summary>
		/// Runs as a coroutine; with no delay the buttons switch on the first step.
		/// </summary>
		public IEnumerator ToggleButtons(bool visible, float delay=0f)
		{
			if (delay > 0) {
				yield return new WaitForSeconds(delay);
			}
			_buttonMenu.gameObject.SetActive(visible);
			_buttonReset.gameObject.SetActive(visible);
		}
		
		public void ShowTimeDirection()
		{
			// _timeDirectionEnabled also gates the rewind and paradox message handling in
			// OnViewUpdate.
			_timeDirectionEnabled = true;
			_timeDirection.ShowClock();
		}

		public void HideTimeDirection()
		{
			_timeDirectionEnabled = false;
			_timeDirection.HideClock();
			_timeDirection.HideRewind();
		}
		
		public void HideGUI()
		{
			_timeline.Hide();
			_timeDirection.HideClock();
			
			// Earlier button tweens are killed first; the buttons shrink to zero scale instead of
			// being deactivated.
			_buttonReset.DOKill();
			_buttonMenu.DOKill();
			
			_buttonReset.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InQuad);
			_buttonMenu.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InQuad);
		}

		void ShowMessage()
		{
			if (_showingMessage) {
				return;
			}
			_showingMessage = true;
			
			_timeDirection.HideClock();
			
			_textMessage.gameObject.SetActive(true);
			_textMessage.color = _textMessage.color.SetAlpha(0);
			
			if (_tweenText != null) _tweenText.Kill();
			// OnKill clears _tweenText, so a finished tween is never killed a second time.
			_tweenText = DOTween.ToAlpha(
				() => _textMessage.color, 
				x => _textMessage.color = x, 1, 0.2f)
				.SetEase(Ease.OutQuad)
				.OnUpdate(_textMessage.Commit)
				.OnKill(()=>{_tweenText = null;});
		}

		void HideMessage()
		{
			if (!_showingMessage) {
				return;
			}
			_showingMessage = false;
			_timeDirection.ShowClock();
			if (_tweenText != null) _tweenText.Kill();
			// The object is deactivated only when this fade completes; if ShowMessage kills the
			// fade, the message stays active.
			_tweenText = DOTween.ToAlpha(
				() => _textMessage.color, 
				x => _textMessage.color = x, 0, 0.2f)
				.SetEase(Ease.InQuad)
				.OnUpdate(_textMessage.Commit)
				.OnComplete(HandleHideMessageComplete)
				.OnKill(()=>{_tweenText = null;});
		}

		void HandleHideMessageComplete()
		{
			_textMessage.gameObject.SetActive(false);
		}

		void HandleResetPressed(Object source)
		{
			if (state != ViewState.Active || _display.state != GameDisplayState.Ready || !_inputController.enabled) {
				return;
			}
			
			// The sound plays only when the source is a tk2dButton.
			if (source is tk2dButton) {
				Singleton<AudioController>.instance.Play("press", "UI", 0, 1);
			}

			// The display and the engine are both reset, and any lock is lifted.
			_display.ResetActions();
			_engine.ResetActions(true);
			IsLocked = false;
			
			if (_level != null) {
				Singleton<AnalyticsController>.instance.TrackLevelRestart(_level.trackedId, _display.GetMetrics());
			}
		}
		
		void HandleMenuPressed(Object source)
		{
			// Ignored while an OverlayFade is open or the input controller is disabled.
			if (state != ViewState.Active || _controller.IsOverlayOpen<OverlayFade>() || !_inputController.enabled) {
				return;
			}

			Singleton<AudioController>.instance.Play("press", "UI", 0, 1);

			if (_level != null) {
				OpenOverlay<OverlayMenu>(_level, null);
			} else {
				// A level tested from the editor has no menu; it goes back to the editor.
				FindObjectOfType<ViewGame>().ExitToMenu(null, 0f);
			}
		}

		void HandleEventComplete(GameDisplay sender)
		{
			HideGUI();
		}
		
		void HandleEventDirectionSet(Vector3 directionPoint, int slot, Direction direction, bool isNew)
		{
			if (isNew) {
				// The screen point is converted with the GUI camera, and the highlight runs from
				// there to the slot's place on the timeline.
				Vector3 startPoint = cameraGameGUI.ScreenToWorldPoint(directionPoint);
				_actionHighlight.Show(startPoint, _timeline.GetWorldPosForSlot(slot));
			}
		}

		void HandleResolutionChanged(DisplayController sender)
		{
			UpdateCameraScaling();
			_timeline.Layout();
		}
		
		void UpdateCameraScaling()
		{
			// Clamp the UI scaling to 2x
			uiScale = Mathf.Min(2, Singleton<DisplayController>.instance.scale + Singleton<DisplayController>.instance.gameUIScale);
			
			// With scale 1.5 and gameUIScale 1 the sum is 2.5, so uiScale is 2; that value is
			// written to the camera's resolution override.
			tk2dCamera cam = _cameraGameGUI.GetComponent<tk2dCamera>();
			cam.CurrentResolutionOverride.scale = uiScale;
		}
	}
}
