/*
 * Shows a direction pad on the board: it turns the pad's arrow to match timeline states, lets a
 * click cycle the pad to its next usable direction, and plays the lift, spin and drop that confirm
 * the change. A click goes through OnInteraction to the engine, and only a change the engine
 * accepts queues animation stages in _animationStages. PlayStage runs the head of that queue, and
 * FinishStage pops it and starts the next, until the queue empties and EventAnimationComplete
 * fires. Timeline scrubbing goes through LerpState, which stays idle while stages play. The board
 * Setup must run before OnInteraction or LerpState, since it finds the child objects and sets
 * _isSetup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Causality.Model;
using Causality.Game.Audio;
using Causality.Game.Elements;
using Causality.Game.States;

namespace Causality.Game.Display.Elements
{
	public sealed class DirectionDisplay : AbstractElementDisplay, IAudioEventGenerator
	{
		// EVENTS
		public delegate void DirectionDisplayEvent(DirectionDisplay sender, Direction start, Direction end);
		/// <summary>
		/// Raised once the stage queue empties, with the direction before the first queued change
		/// and the direction after the latest one.
		/// </summary>
		public event DirectionDisplayEvent EventAnimationComplete;

		// CONSTANTS
		public float upHeightMouse = 1.6f;
		public float upHeightTouch = 2.6f;

		// MEMBER VARIABLES
		DirectionElement _pad;
		/// <summary>
		/// SpriteArrow shows the direction; SpriteNone is switched on only by the flip stages.
		/// </summary>
		GameObject _spriteArrow, _spriteNone;
		/// <summary>
		/// Set only by the board Setup, so LerpState does nothing for pads built by the state
		/// Setup.
		/// </summary>
		bool _isSetup;
		/// <summary>
		/// True while OnInteraction runs; LerpState returns early while it is set.
		/// </summary>
		bool _isLocked;

		/// <summary>
		/// Set only when a fresh stage sequence starts, while _endDirection follows every later
		/// change merged into it.
		/// </summary>
		Direction _startDirection;
		Direction _endDirection;

		/// <summary>
		/// Cache of the last target and progress passed to SetAnimation, so repeated calls with the
		/// same values skip rebuilding the clip curves; ShowRemove resets it to force the next
		/// sample.
		/// </summary>
		Direction _lastSet = Direction.NotSet;
		float _lastSetDelta = -1f;
		
		/// <summary>
		/// Each tween handle is nulled in its own OnKill callback, so a non-null handle means a
		/// live tween that is killed before a new one drives the same property.
		/// </summary>
		Tweener _tweenMove;
		Tweener _tweenScale;
		Tweener _tweenDirection;
		Tweener _tweenSelected;
		Tweener _tweenSelectedScale;
		/// <summary>
		/// The DirectionPad1 child is lifted, scaled and flipped by the stages, while the root
		/// transform carries the spin and the selection raise.
		/// </summary>
		Transform _tweenTarget;
		Renderer _tweenRenderer;
		/// <summary>
		/// Rest local position of the child, the target MoveDown returns it to.
		/// </summary>
		Vector3 _tweenStartPosition;
		/// <summary>
		/// Rest pose of the root, captured after SetPosition in Setup and restored by deselection
		/// and by PlayRemoveAnimation.
		/// </summary>
		Vector3 _basePosition;
		Vector3 _baseScale;

		Animation _animation;
		/// <summary>
		/// Pending stages; index 0 is the one PlayStage is running, and an empty list means no
		/// sequence is in progress.
		/// </summary>
		List<DirectionAnimationStage> _animationStages = new List<DirectionAnimationStage>();
		
		// PROPERTIES
		public float radius
		{ get { return 60f; } }

		public bool IsInteractable { get { return !_pad.IsLocked; } }
		public bool IsAnimating { get; private set; }
		public bool IsSelected { get; private set; }
		/// <summary>
		/// Converts the stored local rest position to world space through the parent.
		/// </summary>
		public Vector3 basePosition { get { return transform.parent.TransformPoint(_basePosition); } }
		public DirectionElement directionElement { get { return _pad; } }

		// PUBLIC
		public void OnInteraction(GameEngine engine, int timeslot)
		{
			// Set first so LerpState leaves the pad alone until this method returns; every exit
			// clears it.
			_isLocked = true;
		
			Timeline timeline = engine.currentTimeline;
			Timeslot slot = timeline.GetSlotAt(timeslot);
			if (slot == null)
			{
				_isLocked = false;
				return;
			}

			// A click is ignored while the lift or spin of a running sequence is playing; only
			// during Wait or MoveDown can a further change be merged into the queue.
			if (_animationStages.Count > 0 && 
				(_animationStages[0].stage != Stage.MoveDown) 
				&& (_animationStages[0].stage != Stage.Wait))
			{
				_isLocked = false;
				return;
			}

			// Get each timeslot
			Timeslot prevSlot = slot.prev;
			// Grab state
			DirectionState state = slot.GetStateForElement(_pad) as DirectionState;

			// Get previous state
			DirectionState prevState = prevSlot != null ? prevSlot.GetStateForElement(_pad) as DirectionState : null;


			Direction lastDirection = state.direction;
			
			// The loop below keeps stepping past directions in which the start tile has no
			// neighbour.
			Direction nextDirection = GameDefs.GetNextDirection(lastDirection, state.firstDirection); // Cycle round...
			FloorTile startTile = engine.GetFloorAt(_pad.startX, _pad.startZ);
			// If no other direction has a neighbour the loop comes back to lastDirection and the
			// click changes nothing.
			while (nextDirection != lastDirection && !startTile.HasNeighbourAt(nextDirection)) // EG. Up, Right, Down, Left
				nextDirection = GameDefs.GetNextDirection(nextDirection, state.firstDirection); // so keep cycling round until we find a tile that has a neighbour
			
			if (nextDirection != lastDirection)
			{
				bool added = false;
				// Check if this state is already set, so we need to remove it or mark it as not changed
				bool isNoChangeToRemove = (prevState != null && prevState.direction == nextDirection) || (prevState == null && state.startDirection == nextDirection);

				// Turning back to the direction of the previous slot (or the start direction when
				// there is no previous slot) removes this slot's action instead of adding a
				// duplicate. Example: previous slot Up, this slot Right, the click yields Up, so
				// the Right action is removed.
				if (isNoChangeToRemove)
					added = engine.RemoveAction(_pad, timeslot, false);
				else
					added = engine.AddAction(_pad, timeslot, new DirectionState(_pad, nextDirection, state, state.IsLocked, slot), true); // Add a new state

				// Animation is queued only when the engine reports that the change took effect.
				if (added)
					ShowDirectionChange(nextDirection, lastDirection);
			}
		
			_isLocked = false;
		}

		public override void Setup(AbstractElement element, FloorTile tile, GameDisplay display)
		{
			_isSetup = true;

			this.element = element;
			_pad = element as DirectionElement;

			_tweenTarget = transform.FindChild("DirectionPad1");
			_spriteArrow = transform.FindChild("DirectionPad1/SpriteArrow").gameObject;
			_spriteNone = transform.FindChild("DirectionPad1/SpriteNone").gameObject;
			_tweenRenderer = _tweenTarget.GetComponent<Renderer>();
			_tweenStartPosition = _tweenTarget.transform.localPosition;
			_animation = GetComponent<Animation>();

			// Make unique clips
			List<AnimationClip> clips = new List<AnimationClip>();
			// The clips are gathered into a list first, because the loop below removes and adds
			// clips on the component being enumerated.
			foreach (AnimationState state in _animation)
				clips.Add(state.clip);

			// Each clip is swapped for an instantiated copy under the same name, so the curves
			// SetupAnimation writes change this pad's copies and not the clip assets they came
			// from.
			for (int i = 0, count = clips.Count; i < count; i++)
			{
				AnimationClip clip = clips[i];
				AnimationClip instance = Object.Instantiate(clip) as AnimationClip;
				_animation.RemoveClip(clip);
				_animation.AddClip(instance, clip.name);
			}
			
			// Placed on the board before the rest pose is captured, so _basePosition holds the
			// board position.
			SetPosition(element.startX, element.startZ);
			_basePosition = transform.localPosition;
			_baseScale = transform.localScale;
			
			// The pad child stays hidden until a stage lifts it or the pad is selected.
			_tweenRenderer.enabled = false;
		}

		public override void Setup(AbstractElementState staticState, FloorTile tile, ElementTile element)
		{
			DirectionState state = staticState as DirectionState;

			_animation = GetComponent<Animation>();
			
			_tweenTarget = transform.FindChild("DirectionPad1");
			
			_spriteArrow = transform.FindChild("DirectionPad1/SpriteArrow").gameObject;
			_spriteNone = transform.FindChild("DirectionPad1/SpriteNone").gameObject;

			// Sampling at full progress with equal start and end shows the direction with no turn.
			SetAnimation(state.direction, state.direction, 1f);
		}
		
		public override void LerpState(AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta)
		{
			if (IsAnimating || !_isSetup || _isLocked)
				return;
			
			DirectionState prevState = prev as DirectionState;			
			DirectionState currentState = current as DirectionState;			
			DirectionState state = next as DirectionState;

			// The first 20% of the step holds the old direction and the rest is mapped onto the
			// spin; delta 0.6 samples the clip at (0.6 - 0.2) / 0.8 = 0.5. With no change the
			// current direction is held at full progress.
			if (state.direction != currentState.direction && delta >= 0.2f)
				SetAnimation(state.direction, currentState.direction, (delta - 0.2f) / 0.8f);
			else
				SetAnimation(currentState.direction, prevState.direction, 1f);

			if (IsSelected)
				_tweenRenderer.enabled = true;
		}

		public void SetupAudio(AudioTimelineTrack track)
		{
			track.LoadClip("tileSpin", "Game");
		}
		
		public void UpdateAudioEvents(Timeline timeline, AudioTimelineTrack track)
		{
			DirectionState prevState = null;

			// The first slot is compared with itself, so it never sounds; each later change
			// schedules the spin 0.6 before its slot, e.g. a change at slot 3 plays at 2.4.
			for (int i = 0; i < timeline.Count; i++)
			{
				Timeslot timeslot = timeline.GetSlotAt(i);
				DirectionState state = timeslot.GetStateForElement(element) as DirectionState;

				if (prevState == null)
					prevState = state;
				
				// Check the direction has changed
				if (state.direction != prevState.direction)
					track.AddAudioEvent("tileSpin", i - 0.6f);
				
				prevState = state;
			}
		}

		public void ShowDirection(Direction current, Direction last)
		{
			// A running sequence is not interrupted; otherwise any leftover coroutine is stopped
			// before the small spin plays.
			if (IsAnimating)
				return;

			StopAllCoroutines();
			StartCoroutine(PlayAnimation(current, last, true));
		}

		public void ShowRemove(GameEngine engine, int timeslot, bool forceToNone = false)
		{
			Timeline timeline = engine.currentTimeline;
			Timeslot slot = timeline.GetSlotAt(timeslot);
			// Get each timeslot
			Timeslot prevSlot = slot.prev;
			
			// Grab state
			DirectionState state = slot.GetStateForElement(_pad) as DirectionState;
			
			// Get previous state
			DirectionState prevState = prevSlot != null ? prevSlot.GetStateForElement(_pad) as DirectionState : null;

			// Reset so the SetAnimation call at the end of the clear animation is not skipped by
			// the cache.
			_lastSet = Direction.NotSet;
			_lastSetDelta = -1f;
			StopAllCoroutines();
			// The stopped stages will not finish, so they are dropped for the next edit.
			_animationStages.Clear();
			// With forceToNone the pad settles on its start direction, otherwise on this slot's
			// direction; the turn starts from the previous slot's direction, or the start
			// direction when there is none.
			StartCoroutine(PlayRemoveAnimation(forceToNone ? state.startDirection : state.direction, prevState == null ? state.startDirection : prevState.direction));
		}

		public void SkipWait()
		{
			if (_animationStages.Count > 0)
			{
				// A running Wait ends now and the next stage starts; otherwise every queued Wait
				// is dropped so later stages follow without the pause.
				if (_animationStages[0].stage == Stage.Wait)
					SkipStage();
				else
				{
					// Walks backwards so RemoveAt does not shift entries not yet visited.
					for (int i = _animationStages.Count - 1; i >= 0; i--)
					{
						if (_animationStages[i].stage == Stage.Wait) // Remove all Wait states
							_animationStages.RemoveAt(i);
					}
				}
			}
		}

		public void ToggleSelected(bool selected)
		{
			// IsSelected stays true until a deselect tween completes, so a select request during
			// that tween returns here.
			if (IsSelected == selected)
				return;

			// Killing both tweens first stops a half-finished raise or drop from fighting the new
			// one.
			if (_tweenSelected != null)
				_tweenSelected.Kill();

			if (_tweenSelectedScale != null)
				_tweenSelectedScale.Kill();
			
			if (selected)
			{
				IsSelected = true;
				UtilsGeneric.SetLayer(transform, "GameTop");
				_tweenRenderer.enabled = true;
				// Raises 0.8 units and grows 20% over 0.15 s from the stored rest pose, and
				// deselection tweens back to that same pose.
				_tweenSelected = transform.DOLocalMove(_basePosition + new Vector3(0f, 0.8f, 0f), 0.15f).SetEase(Ease.OutQuad).OnKill(() => { _tweenSelected = null; });
				_tweenSelectedScale = transform.DOScale(_baseScale * 1.2f, 0.15f).SetEase(Ease.OutQuad).OnKill(() => { _tweenSelectedScale = null; });
				AudioController.instance.Play("tileSelect", "Game");
			}
			else
			{
				_tweenSelected = transform.DOLocalMove(_basePosition, 0.15f).SetEase(Ease.InQuad).OnKill(() => { _tweenSelected = null; });
				// Only the scale tween reports completion; IsSelected is cleared there, after the
				// drop finishes.
				_tweenSelectedScale = transform.DOScale(_baseScale, 0.15f).SetEase(Ease.InQuad).OnKill(() => { _tweenSelectedScale = null; }).OnComplete(HandleSelectedComplete);
			}
		}

		void HandleSelectedComplete()
		{
			IsSelected = false;

			// While stages run, the layer and renderer are left to the stage chain: FinishStage
			// resets the layer and MoveDown hides the child.
			if (!IsAnimating)
			{
				_tweenRenderer.enabled = false;
				UtilsGeneric.SetLayer(transform, "Game");
			}
		}

		// PRIVATE
		void SetupAnimation(Direction current, Direction last, out string clipName, out float rotationEnd, bool useSmall = false)
		{
			float rotationStart = GameDefs.GetRotation(last);
			rotationEnd = GameDefs.GetRotation(current);

			clipName = useSmall ? "AnimationDirectionSpin_sm" : "AnimationDirectionSpin";
			
			// Have to do this or else the quaternions interpolate the wrong way along the animation
			if (rotationStart == -90f) rotationStart = 270f;

			// Euler(0, 270, 0) is the same rotation as Euler(0, -90, 0) with all four components
			// negated, which changes the path the per-component curves take.
			Quaternion rotationStartQ = Quaternion.Euler(0f, rotationStart, 0f);
			Quaternion rotationEndQ = Quaternion.Euler(0f, rotationEnd, 0f);

			// The turn runs from 0.083 s to 0.25 s in the small clip or 0.33 s in the full one,
			// easing in and out on each quaternion component.
			float start = 0.083f;
			float end = useSmall ? 0.25f : 0.33f;
			AnimationCurve curveX = AnimationCurve.EaseInOut(start, rotationStartQ.x, end, rotationEndQ.x);
			AnimationCurve curveY = AnimationCurve.EaseInOut(start, rotationStartQ.y, end, rotationEndQ.y);
			AnimationCurve curveZ = AnimationCurve.EaseInOut(start, rotationStartQ.z, end, rotationEndQ.z);
			AnimationCurve curveW = AnimationCurve.EaseInOut(start, rotationStartQ.w, end, rotationEndQ.w);

			AnimationClip clip = _animation.GetClip(clipName);
			clip.SetCurve(string.Empty, typeof(Transform), "localRotation.x", curveX);
			clip.SetCurve(string.Empty, typeof(Transform), "localRotation.y", curveY);
			clip.SetCurve(string.Empty, typeof(Transform), "localRotation.z", curveZ);
			clip.SetCurve(string.Empty, typeof(Transform), "localRotation.w", curveW);
			// Realigns the keys' signs so the sampled rotation does not jump between equivalent
			// quaternions.
			clip.EnsureQuaternionContinuity();

			_spriteNone.SetActive(false);
			_spriteArrow.SetActive(true);

			// Made the default clip, whose name PlayAnimation samples before the curves are
			// rebuilt the next time.
			_animation.clip = _animation.GetClip(clipName);
		}

		void SetAnimation(Direction current, Direction last, float delta)
		{
			// The cache ignores last, so a call with the same target and delta but another
			// starting direction is skipped.
			if (current == _lastSet && Mathf.Abs(delta - _lastSetDelta) <= Mathf.Epsilon)
				return;

			_lastSet = current;
			_lastSetDelta = delta;

			string clipName;
			float rotationEnd;
			SetupAnimation(current, last, out clipName, out rotationEnd, true);
			
			UtilsAnimation.SampleAndHold(_animation, clipName, delta);

			// Mid-turn the pad draws on the top layer; at delta 0 or 1 it returns to the normal
			// layer.
			UtilsGeneric.SetLayer(transform, delta > 0f && delta < 1f ? "GameTop" : "Game");

			if (delta == 1f)
			{
				_spriteNone.SetActive(false);
				_spriteArrow.SetActive(true);
			}
		}

		IEnumerator PlayAnimation(Direction current, Direction last, bool useSmall = false)
		{
			IsAnimating = true;
			
			UtilsGeneric.SetLayer(transform, "GameTop");
			
			string clipName = string.Empty;
			float rotationEnd = 0f;

			// Need to ensure we don't jump from the start
			UtilsAnimation.SampleAndHold(_animation, _animation.clip.name, 0f);
			SetupAnimation(current, last, out clipName, out rotationEnd, useSmall);
			UtilsAnimation.PlayForwards(_animation); // Push it on, but don't set progress to zero
		
			// After the full clip length the clip is rewound and the final angle written directly,
			// so the resting orientation comes from rotationEnd and not from the clip's last
			// sample.
			yield return new WaitForSeconds(_animation.GetClip(clipName).length);

			UtilsAnimation.SampleAndHold(_animation, clipName, 0f);
			transform.localEulerAngles = new Vector3(0f, rotationEnd, 0f);

			_spriteNone.SetActive(false);
			_spriteArrow.SetActive(true);
			
			UtilsGeneric.SetLayer(transform, "Game");
			
			IsAnimating = false;
		}

		IEnumerator PlayRemoveAnimation(Direction current, Direction last)
		{
			IsAnimating = true;
			
			UtilsGeneric.SetLayer(transform, "GameTop");
			string clipName = "AnimationDirectionClear";
			// Stopped first so the clear clip starts from its beginning.
			_animation.Stop();
			_animation.clip = _animation.GetClip(clipName);
			
			UtilsAnimation.PlayForwards(_animation);
			
			yield return new WaitForSeconds(_animation.GetClip(clipName).length);
			
			UtilsAnimation.SampleAndHold(_animation, _animation.clip.name, 0f);
			
			UtilsGeneric.SetLayer(transform, "Game");
			
			// After the clear clip the pad snaps to its target direction and to its unselected
			// rest pose without any tween.
			SetAnimation(current, last, 1f);
			
			IsAnimating = false;
			IsSelected = false;
			_tweenRenderer.enabled = false;
			transform.localPosition = _basePosition;
			transform.localScale = _baseScale;
		}

		IEnumerator PlayStage()
		{
			// Only the first stage of a sequence switches layers; later stages find IsAnimating
			// already set.
			if (!IsAnimating)
			{
				IsAnimating = true;
				
				UtilsGeneric.SetLayer(transform, "GameTop");
			}
			
			DirectionAnimationStage active = _animationStages[0];
			float rotationStart = GameDefs.GetRotation(active.last);
			float rotationEnd = GameDefs.GetRotation(active.current);

			// Stages other than MoveUp and MoveDown end by snapping the root to the target angle
			// and showing the arrow.
			bool setProperties = active.stage != Stage.MoveUp && active.stage != Stage.MoveDown;
			
			float time = 0.3f; // transitions
			switch (active.stage)
			{
				case Stage.Wait:
					yield return new WaitForSeconds(0.2f);
					break;
				case Stage.MoveUp:
				{
					time = 0.1f;
					AudioController.instance.Play("tileUp", "Game");
					float height = ApplicationController.platform == Platform.Mobile ? upHeightTouch : upHeightMouse;
					if (_tweenMove != null)
						_tweenMove.Kill();
					if (_tweenScale != null)
						_tweenScale.Kill();
					// The child rises and doubles in size over 0.1 s; its renderer is switched on
					// 0.01 s in, once the tweens have started.
					_tweenMove = _tweenTarget.DOLocalMove(_tweenStartPosition + new Vector3(0f, height, 0f), time).SetEase(Ease.OutQuad).OnKill(() => _tweenMove = null);
					_tweenScale = _tweenTarget.DOScale(GameDefs.vectorOne * 2f, time).SetEase(Ease.OutQuad).OnKill(() => _tweenScale = null);
					
					yield return new WaitForSeconds(0.01f);
					
					_tweenRenderer.enabled = true;
					
					yield return new WaitForSeconds(time - 0.01f);
					
					break;
				}
				case Stage.MoveDown:
				{
					time = 0.1f;
					AudioController.instance.Play("tileDown", "Game");
					if (_tweenMove != null)
						_tweenMove.Kill();
					if (_tweenScale != null)
						_tweenScale.Kill();
					_tweenMove = _tweenTarget.DOLocalMove(_tweenStartPosition, time).SetEase(Ease.InQuad).OnKill(() => _tweenMove = null);
					_tweenScale = _tweenTarget.DOScale(GameDefs.vectorOne, time).SetEase(Ease.InQuad).OnKill(() => _tweenScale = null);
					
					// Hidden just before the drop ends, unless selection keeps the pad visible.
					yield return new WaitForSeconds(time - 0.01f);
					
					if (!IsSelected)
						_tweenRenderer.enabled = false;
					
					break;
				}
				case Stage.Flip:
				{
					if (_tweenDirection != null)
						_tweenDirection.Kill();

					transform.localEulerAngles = new Vector3(0f, rotationEnd, 0f);

					// Adding 360 degrees on X turns the child through one full flip; the sprites
					// swap at 0.075 s, halfway through the 0.15 s.
					Vector3 rotation = _tweenTarget.localEulerAngles + new Vector3(360f, 0f, 0f);
					
					_spriteNone.SetActive(true);
					_spriteArrow.SetActive(false);

					time = 0.15f;
					_tweenDirection = _tweenTarget.DOLocalRotate(rotation, time).SetEase(Ease.Linear).OnKill(() => _tweenDirection = null);
					yield return new WaitForSeconds(0.075f);

					_spriteNone.SetActive(false);
					_spriteArrow.SetActive(true);
					
					yield return new WaitForSeconds(0.075f);
					
					break;
				}
				case Stage.FlipBack:
				{
					if (_tweenDirection != null)
						_tweenDirection.Kill();
					
					transform.localEulerAngles = new Vector3(0f, rotationEnd, 0f);
					
					Vector3 rotationBack = _tweenTarget.localEulerAngles - new Vector3(360f, 0f, 0f);
					
					_spriteNone.SetActive(false);
					_spriteArrow.SetActive(true);
					
					time = 0.15f;
					_tweenDirection = _tweenTarget.DOLocalRotate(rotationBack, time).SetEase(Ease.Linear).OnKill(() => _tweenDirection = null);
					
					yield return new WaitForSeconds(0.075f);
					
					_spriteNone.SetActive(true);
					_spriteArrow.SetActive(false);
					
					yield return new WaitForSeconds(0.075f);
					
					break;
				}
				case Stage.Spin:
				{
					if (_tweenDirection != null)
						_tweenDirection.Kill();
					
					AudioController.instance.Play("tileSpin", "Game");
					
					transform.localEulerAngles = new Vector3(0f, rotationStart, 0f);
					
					// DeltaAngle gives the shortest signed turn, e.g. 0 to 90 gives +90 and 270 to
					// 0 gives +90; an exact half turn comes back as +180 and is flipped to -180
					// below.
					float distance = Mathf.DeltaAngle(rotationStart, rotationEnd);

					// Need to make sure we rotate in the same direction as the animation (may be slow for certain levels)
					if (distance == 180f)
						distance = -180f;
					
					time = 0.15f;
					// LocalAxisAdd adds distance to the angle set just above, so the turn starts
					// from rotationStart whatever the transform held before.
					_tweenDirection = transform.DOLocalRotate(new Vector3(0f, distance, 0f), time, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).OnKill(() => _tweenDirection = null);
					
					_spriteNone.SetActive(false);
					_spriteArrow.SetActive(true);
					
					// One extra frame after the tween's duration lets it finish before the root is
					// snapped to rotationEnd.
					yield return new WaitForSeconds(time);
					yield return null;
					
					break;
				}
			}

			if (setProperties)
			{
				if (active.stage != Stage.FlipBack)
					transform.localEulerAngles = new Vector3(0f, rotationEnd, 0f);

				_spriteNone.SetActive(false);
				_spriteArrow.SetActive(true);

			}
			
			FinishStage();
		}

		void SkipStage()
		{
			// Stopping every coroutine before FinishStage keeps two stages from running at once;
			// tweens already started keep running until a later stage kills them.
			StopAllCoroutines();
			FinishStage();
		}

		void FinishStage()
		{
			DirectionAnimationStage active = _animationStages[0];
			// List.Remove drops the first entry equal by value, which is this head entry since it
			// sits at index 0.
			_animationStages.Remove(active);
			
			if (_animationStages.Count > 0)
				StartCoroutine(PlayStage());
			else
			{
				// When the queue empties the clip is stopped, the layer is reset unless selection
				// holds it, and listeners get the sequence's start and end directions.
				_animation.Stop();
				IsAnimating = false;

				if (!IsSelected)
					UtilsGeneric.SetLayer(transform, "Game");

				if (EventAnimationComplete != null)
					EventAnimationComplete(this, _startDirection, _endDirection);
			}
		}

		void ShowDirectionChange(Direction current, Direction last)
		{			
			// A fresh change builds the full sequence of lift, spin, pause and drop and records
			// its start direction.
			if (_animationStages.Count == 0)
			{
				_startDirection = last;
				_endDirection = current;

				_animationStages.Add(new DirectionAnimationStage(Stage.MoveUp, current, last));
				_animationStages.Add(GetStage(current, last));
				_animationStages.Add(new DirectionAnimationStage(Stage.Wait, current, last));
				_animationStages.Add(new DirectionAnimationStage(Stage.MoveDown, current, last));
				
				StopAllCoroutines();
				StartCoroutine(PlayStage());
			}
			else
			{
				// A change during a running sequence keeps the recorded start, only moves the end,
				// and merges a new spin into the queue.
				_endDirection = current;

				DirectionAnimationStage nextStage = GetStage(current, last);
				InsertStage(nextStage, current, last);
			}
		}

		void InsertStage(DirectionAnimationStage nextStage, Direction current, Direction last)
		{
			// OnInteraction lets this run only while the head stage is Wait or MoveDown.
			DirectionAnimationStage active = _animationStages[0];

			if (active.stage == nextStage.stage)
				RemoveStages(0);
			else if (active.stage == Stage.MoveDown)
			{
				// During the drop, a new lift, spin and drop are appended and the drop is cut
				// short; [MoveDown] becomes [MoveUp, Spin, MoveDown], with no pause.
				_animationStages.Add(new DirectionAnimationStage(Stage.MoveUp, current, last));
				_animationStages.Add(nextStage);
				_animationStages.Add(new DirectionAnimationStage(Stage.MoveDown, current, last));
				SkipStage();
			}
			else if (active.stage == Stage.Wait)
			{
				// During the pause, a spin and a fresh pause go right after it and the pause ends
				// now; [Wait, MoveDown] becomes [Spin, Wait, MoveDown] once the head Wait is
				// removed.
				_animationStages.Insert(1, nextStage);
				_animationStages.Insert(2, new DirectionAnimationStage(Stage.Wait, current, last));
				SkipStage();
			}
			else
			{
				// Otherwise the first stage that is not MoveUp or FlipBack is found; if it has the
				// new stage's kind the stages after it are trimmed, else the new stage goes before
				// a Wait or MoveDown there (plus a Wait before a MoveDown) or replaces it.
				int index = -1;
				for (int i = _animationStages.Count, j = 0; j < i && index == -1; j++)
				{
					DirectionAnimationStage stage = _animationStages[j];
					if (stage.stage == Stage.MoveUp || stage.stage == Stage.FlipBack)
						continue;
					if (stage.stage == nextStage.stage)
					{
						RemoveStages(j);
						break;
					}
					else if (index == -1)
						index = j;
				}

				if (index != -1)
				{
					active = _animationStages[index];

					if (active.stage == Stage.MoveDown || active.stage == Stage.Wait)
					{
						_animationStages.Insert(index, nextStage);
						if (active.stage == Stage.MoveDown)
							_animationStages.Insert(index + 1, new DirectionAnimationStage(Stage.Wait, current, last));
					}
					else
					{
						_animationStages[index] = nextStage;
						RemoveStages(index);
					}
				}
			}
		}

		void RemoveStages(int stopIndex)
		{
			// Walks from the third-last entry down to just after stopIndex, dropping every stage
			// but Wait and MoveDown, so the last two entries are never touched; 5 entries with
			// stopIndex 0 check indices 2 and 1.
			for (int i = _animationStages.Count - 3; i > stopIndex; i--)
			{
				DirectionAnimationStage stage = _animationStages[i];
				if (stage.stage != Stage.Wait && stage.stage != Stage.MoveDown)
					_animationStages.Remove(stage);
			}
		}

		DirectionAnimationStage GetStage(Direction current, Direction last)
		{
			// Every direction change is shown as a spin.
			return new DirectionAnimationStage(Stage.Spin, current, last);
		}
		
		// STRUCTS/ENUMS
		private struct DirectionAnimationStage
		{
			public Stage stage;
			public Direction current, last;
			
			public DirectionAnimationStage(Stage s, Direction c, Direction l)
			{
				stage = s;
				current = c;
				last = l;
			}

			/// <summary>
			/// Equality compares all three fields, which List.Remove in FinishStage and
			/// RemoveStages relies on.
			/// </summary>
			public override int GetHashCode()
			{
				return stage.GetHashCode() + current.GetHashCode() + last.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (obj is DirectionAnimationStage)
				{
					DirectionAnimationStage that = (DirectionAnimationStage)obj;
					return that.stage == stage && that.current == current && that.last == last;
				}
				return false;
			}
		}
		
		private enum Stage
		{ MoveUp, Flip, FlipBack, MoveDown, Spin, Wait }
	}
}
