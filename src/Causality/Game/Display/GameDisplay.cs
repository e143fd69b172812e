using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Causality.Game.Audio;
using Causality.Game.Display.Elements;
using Causality.Game.Display.FX;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Display
{
	/// <summary>
	/// Shows the level at the playhead: one display per element, lerped between the states of the
	/// slots either side of the playhead (in slot units, 0 to timeTotal; negative during the
	/// intro). Sits on the game controller next to GameEngine, GameInputController and AudioTimeline.
	/// </summary>
	public sealed class GameDisplay : MonoBehaviour, IPlayheadController
	{
		public delegate void GameDisplayEvent(GameDisplay sender);
		public delegate void GameDisplayDirectionEvent(Vector3 directionPoint, int slot, Direction direction, bool isNew);
		public event GameDisplayEvent EventSetup;
		public event GameDisplayEvent EventComplete;
		public event GameDisplayEvent EventReset;
		public event GameDisplayDirectionEvent EventDirectionSet;

		private const float kIntroTime = 1f;

		public int _metric_actions;
		private int _metric_paradoxes;
		private bool _paradox;
		private float _startTime;

		private float _playhead;
		private Tweener _tweenPlayhead;
		private Dictionary<int, AbstractElementDisplay> _displays;
		private List<CharacterDisplay> _clones;
		private HashSet<CharacterDisplay> _fadedClones;
		private AbstractGameDisplaySynced[] _synced;

		public GameEngine engine { get; private set; }
		public SceneComponents sceneComponents { get; private set; }
		public ThemeVO theme { get; private set; }
		public AudioTimeline audioTimeline { get; private set; }
		public ConnectionMeshRenderer connections { get; private set; }
		public List<DirectionDisplay> directionPads { get; private set; }
		public GameDisplayState state { get; private set; }
		public bool ShowTimelineUpdateGlitch { get; set; } = true;

		public float timeTotal { get { return engine.timeTotal; } }

		/// <summary>
		/// Setting it redraws, so a caller that only moves the playhead sees the level follow.
		/// </summary>
		public float playhead
		{
			get { return _playhead; }
			set
			{
				_playhead = value;
				UpdateDisplay();
			}
		}

		/// <summary>
		/// The slot the playhead is in or past, e.g. 2.7 gives 2, clamped to the timeline.
		/// </summary>
		public int currentSlot
		{
			get { return Mathf.Clamp(Mathf.FloorToInt(_playhead), 0, engine.timeSlots - 1); }
		}

		/// <summary>
		/// Actions are taken only while playing and with the playhead at rest on a slot.
		/// </summary>
		public bool CanCreateActions
		{
			get { return state == GameDisplayState.Ready && _tweenPlayhead == null; }
		}

		/// <summary>
		/// Builds one display per level element, the floor and the connections. theme and
		/// sceneComponents are set first because the displays read them in their Setup.
		/// </summary>
		public void Configure(GameEngine engine, SceneComponents sceneComponents, ThemeVO theme)
		{
			this.engine = engine;
			this.sceneComponents = sceneComponents;
			this.theme = theme;

			audioTimeline = GetComponent<AudioTimeline>();
			directionPads = new List<DirectionDisplay>();
			_displays = new Dictionary<int, AbstractElementDisplay>();
			_clones = new List<CharacterDisplay>();
			_fadedClones = new HashSet<CharacterDisplay>();

			var tiles = new LevelTileManager();
			tiles.floor.AddRange(engine.levelData.floor);
			tiles.struts.AddRange(engine.levelData.struts);
			var elements = engine.levelData.elements;
			for (int i = 0, l = elements.Count; i < l; i++)
			{
				var element = elements[i];
				var display = CreateDisplay(element);
				display.Setup(element, engine.GetFloorAt(element.startX, element.startZ), this);
				tiles.elements.Add(new ElementTile(element, display.transform, element.startX, element.startZ));

				var pad = display as DirectionDisplay;
				if (pad != null)
				{
					directionPads.Add(pad);
					pad.EventAnimationComplete += HandlePadAnimationComplete;
				}
			}

			// The engine has already calculated the first timeline, which may hold time-jump clones.
			UpdateClones();

			var floor = FindObjectOfType<LevelMeshRenderer>();
			floor.Setup();
			LevelRenderer.UpdateFloor(floor, tiles, theme);

			connections = FindObjectOfType<ConnectionMeshRenderer>();
			connections.Setup(engine);
		}

		public void SetSyncList(AbstractGameDisplaySynced[] list)
		{
			_synced = list;
		}

		/// <summary>
		/// Starts play: engine updates, the audio track with every display's cues, the noise
		/// cameras, then the playhead at 0.
		/// </summary>
		public void Setup(GameEngine engine, SceneComponents sceneComponents)
		{
			this.engine = engine;
			this.sceneComponents = sceneComponents;

			// Subscribed before the audio timeline so new clones are in place when it rebuilds.
			engine.EventUpdated += HandleEngineUpdated;

			audioTimeline.Setup(engine);
			audioTimeline.SetTrack(new AudioTimelineTrack(engine.timeTotal, GameDefs.kSlotTime, 2, AudioSettings.outputSampleRate));
			foreach (var display in _displays.Values)
			{
				if (display is IAudioEventGenerator)
				{
					audioTimeline.AddAudioGenerator(display as IAudioEventGenerator);
				}
			}
			audioTimeline.UpdateAudio();

			// The level select set the noise up; the game cameras join it until this is destroyed.
			if (VHSNoiseFX.instance != null)
			{
				VHSNoiseFX.instance.AddRenderCamera(sceneComponents.cameraGame);
				VHSNoiseFX.instance.AddRenderCamera(sceneComponents.cameraGameTop);
			}

			playhead = 0f;

			if (EventSetup != null) EventSetup(this);
		}

		/// <summary>
		/// Runs the playhead from where the view put it (-2) up to 0 while the start markers play.
		/// </summary>
		public IEnumerator RoutineIntro()
		{
			float time = kIntroTime;
			foreach (var display in _displays.Values)
			{
				var character = display as CharacterDisplay;
				if (character != null && character.characterStart != null)
				{
					time = Mathf.Max(time, UtilsAnimation.PlayForwards(character.characterStart));
				}
			}

			MovePlayheadTo(0f, kIntroTime, Ease.OutQuad);
			yield return new WaitForSeconds(time);
		}

		public void Ready()
		{
			state = GameDisplayState.Ready;
			_startTime = Time.time;
		}

		/// <summary>
		/// Ends play and fades the characters out; returns how long that takes.
		/// </summary>
		public float ShowComplete()
		{
			state = GameDisplayState.Complete;
			if (EventComplete != null) EventComplete(this);

			foreach (var display in _displays.Values)
			{
				var character = display as CharacterDisplay;
				if (character != null && character.gameObject.activeSelf)
				{
					character.FadeOut();
				}
			}

			return GameDefs.kClearTime;
		}

		/// <summary>
		/// Puts every display at the playhead: states of the slot it is in, the next and the
		/// previous slot, delta the part of the slot passed and totalDelta the part of the level.
		/// </summary>
		public void UpdateDisplay()
		{
			if (_displays == null) return;

			Timeline timeline = engine.currentTimeline;
			float p = Mathf.Clamp(_playhead, 0f, timeTotal);
			int s = Mathf.Min(Mathf.FloorToInt(p), timeline.Count - 1);
			float delta = p - s;
			float totalDelta = timeTotal > 0f ? p / timeTotal : 0f;

			Timeslot current = timeline.GetSlotAt(s);
			Timeslot next = current.next ?? current;
			Timeslot prev = current.prev ?? current;

			for (int i = 0, l = timeline.elementsCount; i < l; i++)
			{
				var element = timeline.elements[i];
				AbstractElementDisplay display;
				if (_displays.TryGetValue(element.id, out display))
				{
					display.LerpState(current.GetStateForElement(element), next.GetStateForElement(element), prev.GetStateForElement(element), delta, totalDelta);
				}
			}

			connections.UpdateDisplay(current, next, engine, delta, totalDelta);

			if (_synced != null)
			{
				for (int i = 0, l = _synced.Length; i < l; i++)
				{
					_synced[i].OnDisplayUpdate(_playhead);
				}
			}
		}

		public AbstractElementDisplay GetDisplayForElement(AbstractElement element)
		{
			AbstractElementDisplay display;
			return _displays.TryGetValue(element.id, out display) ? display : null;
		}

		public Dictionary<string, object> GetMetrics()
		{
			var metrics = new Dictionary<string, object>();
			metrics["playtime"] = state == GameDisplayState.NotReady ? 0f : Time.time - _startTime;
			metrics["actions"] = _metric_actions;
			metrics["paradoxes"] = _metric_paradoxes;
			return metrics;
		}

		public void ChangePlayhead(float amount)
		{
			playhead = Mathf.Clamp(_playhead + amount, 0f, timeTotal);
		}

		public void MovePlayheadTo(float target, float time, Ease ease = Ease.OutQuad, bool smoothStop = false)
		{
			StopPlayhead();
			_tweenPlayhead = DOTween.To(() => playhead, x => playhead = x, target, time).SetEase(ease).OnComplete(() => _tweenPlayhead = null);
			audioTimeline.JumpTo(target, time, ease, smoothStop);
		}

		public void StopPlayhead()
		{
			if (_tweenPlayhead != null)
			{
				_tweenPlayhead.Kill();
				_tweenPlayhead = null;
			}
		}

		/// <summary>
		/// Called before the engine drops the actions: pads spin back to their start heading and
		/// the playhead returns to 0.
		/// </summary>
		public void ResetActions()
		{
			StopPlayhead();
			for (int i = 0, l = directionPads.Count; i < l; i++)
			{
				directionPads[i].ShowRemove(engine, currentSlot, true);
			}

			audioTimeline.SetPosition(0f);
			playhead = 0f;

			if (EventReset != null) EventReset(this);
		}

		/// <summary>
		/// After delay seconds, spins each pad whose heading changes at the current slot, so the
		/// player sees the actions again where the playhead came to rest.
		/// </summary>
		public void ReplayActions(float delay)
		{
			StartCoroutine(RoutineReplayActions(delay));
		}

		private IEnumerator RoutineReplayActions(float delay)
		{
			yield return new WaitForSeconds(delay);

			Timeslot slot = engine.currentTimeline.GetSlotAt(currentSlot);
			for (int i = 0, l = directionPads.Count; i < l; i++)
			{
				var pad = directionPads[i];
				var state = slot.GetStateForElement(pad.element) as DirectionState;
				var prevState = slot.prev != null ? slot.prev.GetStateForElement(pad.element) as DirectionState : null;
				var last = prevState != null ? prevState.direction : state.startDirection;
				if (state.direction != last)
				{
					pad.ShowDirection(state.direction, last);
				}
			}
		}

		public void SkipWaitingAnims()
		{
			for (int i = 0, l = directionPads.Count; i < l; i++)
			{
				directionPads[i].SkipWait();
			}
		}

		private AbstractElementDisplay CreateDisplay(AbstractElement element)
		{
			var display = UtilsGeneric.InstantiateFromResource(ResourceDefs.kPrefabsGameComponents + element.vo.prefab, transform, true).GetComponent<AbstractElementDisplay>();
			_displays[element.id] = display;
			return display;
		}

		/// <summary>
		/// Time-jump clones are new objects on every calculation (their ids repeat), so each clone
		/// in the current timeline gets a display, set up again when its element changed; clones
		/// that left the timeline fade out.
		/// </summary>
		private void UpdateClones()
		{
			Timeline timeline = engine.currentTimeline;
			var present = new HashSet<CharacterDisplay>();
			for (int i = 0, l = timeline.charactersCount; i < l; i++)
			{
				var clone = timeline.characters[i];
				if (clone.parent == null) continue;

				var display = GetDisplayForElement(clone) as CharacterDisplay;
				if (display == null)
				{
					display = CreateDisplay(clone) as CharacterDisplay;
					_clones.Add(display);
					if (audioTimeline.track != null) audioTimeline.AddAudioGenerator(display);
				}
				if (display.element != clone || _fadedClones.Remove(display))
				{
					display.Setup(clone, engine.GetFloorAt(clone.startX, clone.startZ), this, 1f);
				}
				present.Add(display);
			}

			for (int i = 0, l = _clones.Count; i < l; i++)
			{
				if (!present.Contains(_clones[i]) && _fadedClones.Add(_clones[i]))
				{
					_clones[i].FadeOut();
				}
			}
		}

		private void HandleEngineUpdated(GameEngine sender)
		{
			UpdateClones();

			bool paradox = engine.currentTimeline.HasParadox;
			if (paradox && !_paradox) _metric_paradoxes++;
			_paradox = paradox;

			if (ShowTimelineUpdateGlitch && state == GameDisplayState.Ready && VHSNoiseFX.instance != null)
			{
				VHSNoiseFX.instance.ToggleGlitchActive(true);
			}

			UpdateDisplay();
		}

		/// <summary>
		/// A pad finished its player-made spin: tell the GUI where it is on screen (in screen
		/// pixels, undoing the noise render scale) so it can link it to the slot.
		/// </summary>
		private void HandlePadAnimationComplete(DirectionDisplay sender, Direction start, Direction end)
		{
			if (EventDirectionSet != null)
			{
				Vector3 point = sceneComponents.cameraGame.WorldToScreenPoint(sender.basePosition) / VHSNoiseFX.rescale;
				EventDirectionSet(point, currentSlot, end, start != end);
			}
		}

		private void OnDestroy()
		{
			StopPlayhead();
			if (engine != null) engine.EventUpdated -= HandleEngineUpdated;
			if (directionPads != null)
			{
				for (int i = 0, l = directionPads.Count; i < l; i++)
				{
					directionPads[i].EventAnimationComplete -= HandlePadAnimationComplete;
				}
			}
			if (VHSNoiseFX.instance != null && sceneComponents != null)
			{
				VHSNoiseFX.instance.RemoveRenderCamera(sceneComponents.cameraGame);
				VHSNoiseFX.instance.RemoveRenderCamera(sceneComponents.cameraGameTop);
			}
		}
	}
}
