using UnityEngine;

using DG.Tweening;

using InControl;
#if UNITY_EDITOR
using UnityEditor;
#endif

using Causality.Game;
using Causality.Game.Display;
using Causality.Game.Display.FX;
using Causality.Game.Display.Elements;

using Causality.Model;

namespace Causality.IO
{
    public class GameInputController : MonoBehaviour
    {
        public delegate void GameInputControllerEvent(GameInputController sender);
        public event GameInputControllerEvent EventBeginChangeTime;
        public event GameInputControllerEvent EventEndChangeTime;
        public event GameInputControllerEvent EventDirectionChanged;
        public event GameInputControllerEvent EventDirectionSelected;
        public event GameInputControllerEvent EventReset;
        public const float kPlayheadUpdateAmount = 6;
        public const float kLockDelta = 0.05f;

        [Header("Settings")]
        [SerializeField]
        AnimationCurve _timeDeltaCurve;

        public const float kMaxDragDistance = 170;

        public VHSNoiseFX noise { get; private set; }

        public float playheadStart { get; private set; }
        public IPlayheadController playheadController { get; set; }

        public float timeChangeDelta { get; private set; }

        public DirectionDisplay selected { get; private set; }

        GameEngine _engine;
        GameDisplay _display;
        public void Setup(GameEngine engine, GameDisplay display)
        {
            _engine = engine;
            _display = display;

            noise = FindObjectOfType<VHSNoiseFX>();

            playheadController = display;

            IsSetup = true;

            this._display.EventReset += HandleReset;
            ApplicationController.EventGameOverlay += HandleGameOverlayOpened;
        }

        protected void OnDestroy()
        {
            ApplicationController.EventGameOverlay -= HandleGameOverlayOpened;
            this._display.EventReset -= HandleReset;
        }

        bool _noiseShowing;
        public void ShowNoise(float playhead, float scrollDelta, float endOfTimeline)
        {
            var scrollThreshold = _noiseShowing ? 0 : 0.01f;
            if (!_noiseShowing)
            {
                if (scrollDelta < -0.01f || scrollDelta > 0.01f)
                {
                    _noiseShowing = true;
                }
            }
            var showUp = scrollDelta < -scrollThreshold || ((scrollDelta > scrollThreshold) && endOfTimeline > 0);
            noise.ToggleNoiseActive(showUp);
            noise.scrollSpeed = (playhead > 0 && scrollDelta < -0.01f) ? Mathf.Abs(scrollDelta) : 0;
            noise.offset = Mathf.Lerp(scrollDelta > 0 ? 0 : 20f, 12f, endOfTimeline);
            noise.uvScale = Mathf.Lerp(0.25f, 0.25f, endOfTimeline);
            noise.shake = Mathf.Lerp(0.01f, kLockDelta, endOfTimeline);

            if (showUp)
                MusicController.instance.StartRewind(scrollDelta, playhead);
            else if (MusicController.instance.IsRewindActive)
                MusicController.instance.StopRewind();
        }

        public void ToggleParadox(bool active)
        {
            if (active)
            {
                noise.offset = 0;
                noise.uvScale = UnityEngine.Random.Range(.25f, 0.25f);
                noise.shake = UnityEngine.Random.Range(0.01f, kLockDelta);
                noise.ToggleParadoxActive(true);
            }
            else
            {
                noise.ToggleParadoxActive(false);
            }
        }

        public bool IsSetup { get; set; }

        public bool IsTimeLocked { get; set; }
        public bool IsActionsLocked { get; set; }

        public bool IsTimeChanging { get; private set; }

        Vector3 _touchPosition, _touchStart, _touchLast;
        bool _touchDown;
        protected void Update()
        {
            if (!IsSetup)
                return;
            if (_display.state != GameDisplayState.Ready)
                return;
            if (ApplicationController.viewController.IsOverlayOpen<Causality.View.OverlayFade>())
                return;

            if (_blockInput)
                return;

            var wasTouchDown = _touchDown;
            if(Input.GetMouseButton(0))
            {
                _touchPosition = (Input.touchCount > 0) ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
                if (!_touchDown)
                {
                    _touchDown = true;
                    _touchStart = _touchPosition;
                    _touchLast = _touchPosition;
                }
            }
            else
            {
                ClearMouse();
            }

            if (!IsTimeChanging)
            {
                UpdateActions(wasTouchDown);
            }
            UpdateTime(wasTouchDown);

            if (Singleton<UIInputController>.instance.actions.reset.WasReleased && EventReset != null)
                EventReset(this);

            _lastSelectionX = Singleton<UIInputController>.instance.actions.selectXValue;
            _lastSelectionY = Singleton<UIInputController>.instance.actions.selectYValue;
            _touchLast = _touchPosition;
        }

        float _timeChangeStart;
        float _timeDeltaLast;
        int _trackedTimeLast;
        bool _keyDown;
        void UpdateTime(bool wasTouchDown)
        {
            if (IsTimeLocked) return;

            if (_touchDown)
            {
                var dragAmount = kMaxDragDistance * Singleton<DisplayController>.instance.scale;
                float delta = -Mathf.Clamp((_touchPosition.y - _touchStart.y) / dragAmount, -1, 1);
                if (!IsTimeChanging && Mathf.Abs(delta) >= kLockDelta)
                {
                    BeginTimeChange();
                }
                else if (IsTimeChanging)
                {
                    UpdateTimeChange(delta);
                }
            }
            else if (Singleton<UIInputController>.instance.actions.time.IsPressed || Singleton<UIInputController>.instance.actions.time.WasPressed)
            {
                var value = Singleton<UIInputController>.instance.actions.time.Value;
                if (!IsTimeChanging)
                {
                    _keyDown = true;
                    BeginTimeChange();
                }
                var t = Time.time - _timeChangeStart;
                UpdateTimeChange(value * _timeDeltaCurve.Evaluate(t));
            }
            else if ((!_touchDown && wasTouchDown) || _keyDown)
            {
                if (IsTimeChanging)
                {
                    if(_keyDown || wasTouchDown)
                        EndTimeChange();
                }
                _keyDown = false;
            }
        }

        void BeginTimeChange()
        {
            IsTimeChanging = true;
            _timeChangeStart = Time.time;

            playheadController.StopPlayhead();
            _display.SkipWaitingAnims();

            playheadStart = _display.playhead;
            SetSelectedDirection(null, true);
            if (EventBeginChangeTime != null)
                EventBeginChangeTime(this);
        }
        void UpdateTimeChange(float delta)
        {
            if (_display.audioTimeline.time > playheadController.timeTotal && delta < 0 && _timeDeltaLast > 0)
            {
                _display.audioTimeline.SetPosition(this.playheadController.timeTotal);
            }

            timeChangeDelta = delta;
            if (delta > 0)
                delta *= 0.5f;

            var moveBy = delta * (kPlayheadUpdateAmount * Time.deltaTime);
            playheadController.ChangePlayhead(moveBy);

            if(playheadController == _display)
            {
                var noiseAmount = 0f;
                if (!_engine.currentTimeline.IsComplete)
                    noiseAmount = this.playheadController.playhead - (_engine.timeSlots - 2);
                ShowNoise(this.playheadController.playhead, delta, noiseAmount);
            }

            var trackedTime = delta < 0 ? -1 : (delta > 0 ? 1 : 0);
            if (trackedTime != _trackedTimeLast)
            {
                _trackedTimeLast = trackedTime;
            }

            _display.audioTimeline.SetSpeed(delta * kPlayheadUpdateAmount);
            _timeDeltaLast = delta;
        }

        void EndTimeChange()
        {
            IsTimeChanging = false;

            _display.audioTimeline.Pause();
            if (_display.audioTimeline.time > this.playheadController.timeTotal)
            {
                _display.audioTimeline.SetPosition(this.playheadController.timeTotal);
            }

            var pos = playheadController.playhead;
            if (_timeDeltaLast > 0)
                pos = Mathf.Ceil(pos / 1f) * 1f;
            else
                pos = Mathf.Floor(pos / 1f) * 1f;

            var snapDelta = Mathf.Abs(playheadController.playhead - pos) / 1f;

            var snapSpeed = Mathf.Lerp(0.25f, 0.8f, snapDelta);

            this.playheadController.MovePlayheadTo(pos, snapSpeed, Ease.OutQuad, true);

            _noiseShowing = false;
            noise.ToggleNoiseActive(false);
            if (noise.mode == VHSNoiseFX.Mode.Paradox)
            {
                noise.offset = 0;
                noise.uvScale = UnityEngine.Random.Range(.25f, 0.25f);
                noise.shake = UnityEngine.Random.Range(0.01f, kLockDelta);
                noise.ToggleParadoxActive(true);
            }
            MusicController.instance.StopRewind();

            if (pos == 0 && playheadStart != _display.playhead) _display.ReplayActions(snapDelta);
            if (EventEndChangeTime != null)
                EventEndChangeTime(this);
        }

        int _lastSelectionX, _lastSelectionY;
        int _lastSelectedIndex;
        void UpdateActions(bool wasTouchDown)
        {
            if (IsActionsLocked) return;

            float dist = 0;
            if (_touchDown && !wasTouchDown)
            {
                var shortest = float.MaxValue;
                for (int i = 0, l = _display.directionPads.Count; i < l; i++)
                {
                    var interactable = _display.directionPads[i];
                    var camPos = _display.sceneComponents.cameraGame.WorldToScreenPoint(interactable.transform.position);
                    if (HasHit(interactable, camPos, _touchPosition, out dist))
                    {
                        if (dist < shortest)
                        {
                            shortest = dist;
                            SetSelectedDirection(interactable, false);
                        }
                    }
                }
            }
            else if (!_touchDown && wasTouchDown)
            {
                if (selected != null)
                {
                    var camPos = _display.sceneComponents.cameraGame.WorldToScreenPoint(selected.transform.position);
                    if (HasHit(selected, camPos, _touchLast, out dist))
                    {
                        if (_display.CanCreateActions)
                        {
                            _display._metric_actions++;
                            selected.OnInteraction(_engine, _display.currentSlot);
                            if (EventDirectionChanged != null)
                                EventDirectionChanged(this);
                        }
                    }
                }
                SetSelectedDirection(null, true);
            }
            else if (Singleton<UIInputController>.instance.actions.selectXValue != _lastSelectionX && Singleton<UIInputController>.instance.actions.selectXValue != 0)
            {
                MoveSelection(Singleton<UIInputController>.instance.actions.selectXValue);
            }
            else if (Singleton<UIInputController>.instance.actions.selectYValue != _lastSelectionY && Singleton<UIInputController>.instance.actions.selectYValue != 0)
            {
                MoveSelection(Singleton<UIInputController>.instance.actions.selectYValue);
            }
            else if (selected != null && Singleton<UIInputController>.instance.actions.confirm.WasPressed && _display.CanCreateActions)
            {
                selected.OnInteraction(_engine, _display.currentSlot);
                if (EventDirectionChanged != null)
                    EventDirectionChanged(this);
            }
        }

        void MoveSelection(int dir)
        {
            var len = _display.directionPads.Count;
            var idx = 0;
            if (selected == null)
            {
                idx = _lastSelectedIndex != len && _lastSelectedIndex != -1 ? _lastSelectedIndex : _lastSelectedIndex + dir;
            }
            else
                idx = _display.directionPads.IndexOf(selected) + dir;

            if (idx < 0) idx = len - 1;
            else if (idx >= len) idx = 0;

            SetSelectedDirection(idx == len ? null : _display.directionPads[idx], true);

            _lastSelectedIndex = idx;
        }

        void SetSelectedDirection(DirectionDisplay pad, bool updatePads)
        {
            selected = pad;
            if (updatePads)
            {
                for (int i = 0, l = _display.directionPads.Count; i < l; i++)
                {
                    var directionPad = _display.directionPads[i];
                    directionPad.ToggleSelected(directionPad == pad);
                }
            }

            if (EventDirectionSelected != null)
                EventDirectionSelected(this);
        }
        void ClearMouse()
        {
            _touchDown = false;
        }

        bool HasHit(DirectionDisplay interactable, Vector3 pos, Vector3 mp, out float distance)
        {
            distance = Vector2.Distance(pos / VHSNoiseFX.rescale, mp);
            return interactable.IsInteractable && distance <= (interactable.radius * Singleton<DisplayController>.instance.scale);
        }

        bool _blockInput;
        void HandleGameOverlayOpened(ApplicationController sender, bool active)
        {
            _blockInput = active;
            if (active)
            {
                var wasTouchDown = this._touchDown;

                _keyDown = false;
                ClearMouse();
                UpdateTime(wasTouchDown);
                // A key still held keeps the change going through UpdateTime, so it is ended here.
                if (IsTimeChanging) EndTimeChange();
            }

            Input.ResetInputAxes();
        }

        void HandleReset(GameDisplay sender)
        {
            _lastSelectedIndex = -1;
            this.selected = null;
        }
    }
}
