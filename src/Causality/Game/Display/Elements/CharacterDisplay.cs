/*
 * Drives one character model through the timeline. It positions and turns the model, fades it for
 * spawning, jumping and UI fades, weights its animations, and swaps materials for different
 * deaths. Setup must run first, because it finds the renderer and animator that the other members
 * use. LerpState is then called with the prev, current and next states and a delta through the
 * current slot. Alpha and teleportAlpha are multiplied into one shader value, and the object
 * deactivates itself whenever either is zero or a death hides it. A speech bubble and, for a
 * character without a parent, a start animation are created under the same parent as this object.
 */
using UnityEngine;


using Causality.Game.Display;
using Causality.Game.Display.Tools;
using Causality.Game.Display.FX;
using Causality.Game.Audio;
using Causality.Game.Elements;

using DG.Tweening;

namespace Causality.Game.Display.Elements
{
	public sealed class CharacterDisplay : AbstractElementDisplay, IAudioEventGenerator
	{
		public AnimationCurve curveFadeOut;
		public AnimationCurve curveFadeIn;
		public Material materialStandard;
		public Material materialDissolve;
		public Material materialFog;

		public Animation characterStart { get; private set; }

		/// <summary>
		/// alpha is the fade value set by FadeIn, FadeOut and Setup, while LerpState sets
		/// teleportAlpha from spawning and jumping. Both setters push the product of the two to the
		/// shader through SetAlpha.
		/// </summary>
		public float alpha { 
			get {
				return this._alpha;
			}

			set {
				this._alpha = value;
				this.SetAlpha();
			}
		}
		public float teleportAlpha { 
			get {
				return this._teleportAlpha;
			}

			set {
				this._teleportAlpha = value;
				this.SetAlpha();
			}
		}

		private const string kBlendName = "Movement";

		private float _alpha;
		/// <summary>
		/// The startAlpha Setup overload clears this, so no start animation is created.
		/// </summary>
		private bool _createStart = true;
		private float _startAlpha;
		private float _teleportAlpha;
		/// <summary>
		/// True while materialFog or materialDissolve replaces the standard material. LerpState
		/// uses it to swap only once and to restore the standard material later.
		/// </summary>
		private bool _dissolveMaterial = false;
		private Color _color;
		private Transform _focusTransform;
		private CharacterBubble _bubble;
		private CharacterElement _character;
		private StateAnimator _animator;
		private Renderer _renderer;

		/// <summary>
		/// Set during FadeOut, so a FadeIn started mid-fade continues from the current alpha
		/// instead of jumping to 0.
		/// </summary>
		private bool _fadedOut = false;
		private bool _hidden;

		public Color color {
			get {
				return this._color;
			}

			// Writes the suit colour into the renderer's current material, so _renderer must
			// already be found. A material swapped in later needs the colour applied again.
			set {
				this._color = value;
				Material material = this._renderer.material;
				material.SetColor(ShaderPropertyDefs.k_SuitColor, this._color);
			}
		}

		/// <summary>
		/// The bubble is created under this object's parent rather than under this object, so it
		/// does not go with it and is destroyed here.
		/// </summary>
		private void OnDestroy()
		{
			if (this._bubble != null) {
				Destroy(this._bubble.gameObject);
				this._bubble = null;
			}
		}

		public override void SetPosition(int c, int r)
		{
			this.transform.localPosition = GameDefs.GetWorldPosition(c, r);
		}

		/// <summary>
		/// Unless a fade-out is running, alpha restarts from 0. Any tween with this id is killed
		/// first so that two fades never compete.
		/// </summary>
		public void FadeIn(float time = .3f)
		{
			if (!this._fadedOut) {
				this.alpha = 0;
			}
			this._fadedOut = false;
			DOTween.Kill(this);
			DOTween.To(()=> this.alpha, x=> this.alpha = x, this._startAlpha, time).SetEase(Ease.OutQuad).SetId(this);
		}

		public void FadeOut()
		{
			this._fadedOut = true;
			DOTween.Kill(this);
			// When the tween completes, HandleFadeOutComplete deactivates the object and clears
			// the flag.
			DOTween.To(()=> this.alpha, x=> this.alpha = x, 0f, .3f).SetEase(Ease.InQuad).SetId(this).OnComplete(this.HandleFadeOutComplete);
		}

		private void HandleFadeOutComplete()
		{
			this.gameObject.SetActive(false);
			this._fadedOut = false;
		}

		/// <summary>
		/// Skips the start animation, then tweens alpha from 1 to startAlpha over 0.3 s.
		/// _startAlpha is assigned after the base Setup because that Setup resets it to 1.
		/// </summary>
		public void Setup(AbstractElement element, FloorTile tile, GameDisplay display, float startAlpha)
		{
			this._createStart = false;
			this.Setup(element, tile, display);
			this._alpha = 1f;
			this._startAlpha = startAlpha;

			DOTween.Kill(this);
			DOTween.To(()=> this.alpha, x=> this.alpha = x, this._startAlpha, .3f).SetEase(Ease.OutQuad).SetId(this);
		}

		public override void Setup(AbstractElement element, FloorTile tile, GameDisplay display)
		{
			DOTween.Kill(this);

			this.element = element;
			this._character = element as CharacterElement;
			this._dissolveMaterial = false;

			this._animator = this.GetComponent<StateAnimator>();
			this._animator.Setup();

			this._renderer = this.transform.FindChild("SpacemanRun/Character_0018:CombinedMesh").GetComponent<Renderer>();

			// The start animation is made only for a character with no parent, and is placed at
			// its start tile.
			if (this._character.parent == null && this._createStart) {
				this.characterStart = UtilsGeneric.InstantiateFromResource<Animation>(
					ResourceDefs.kPrefabsGameDisplay + "PrefabCharacterStart",
					this.transform.parent, true);

				this.characterStart.transform.localPosition = GameDefs.GetWorldPosition(element.startX, element.startZ, -.181f);
			}

			this._focusTransform = display.sceneComponents.cameraGameTop.transform;

			// The bubble starts hidden; ToggleBubble shows it.
			this._bubble = UtilsGeneric.InstantiateFromResource<CharacterBubble>(
				ResourceDefs.kPrefabsGameDisplay + "PrefabCharacterBubble",
				transform.parent, false);
			this._bubble.Setup(this);
			this._bubble.gameObject.SetActive(false);

			this._startAlpha = 1f;
			this._alpha = 1f;
			this._teleportAlpha = 1f;
			this.SetAlpha();

			this.SetPosition(element.startX, element.startZ);
			this.SetMask(255);
			this.color = GameDefs.GetColorForGroup(this._character.group);

			// Taken after the colour has been written, so restoring this material later brings the
			// suit colour back.
			this.materialStandard = this._renderer.material;
		}
		
		/// <summary>
		/// Lighter setup for a static state: it makes no start animation, bubble or tween, so
		/// UpdateBubble does nothing afterwards.
		/// </summary>
		public override void Setup(AbstractElementState staticState, FloorTile tile, ElementTile element)
		{
			Causality.Game.States.CharacterState state = staticState as Causality.Game.States.CharacterState;

			this._animator = this.GetComponent<StateAnimator>();
			this._animator.Setup();

			this._renderer = this.transform.FindChild("SpacemanRun/Character_0018:CombinedMesh").GetComponent<Renderer>();

			this.color = GameDefs.GetColorForGroup(state.group);

			this._alpha = 1f;
			this.teleportAlpha = 1f;
			this.SetAlpha();
		}

		public override void LerpState(AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta)
		{
			Causality.Game.States.CharacterState state = current as Causality.Game.States.CharacterState;
			Causality.Game.States.CharacterState nextState = next as Causality.Game.States.CharacterState;
			Causality.Game.States.CharacterState prevState = prev as Causality.Game.States.CharacterState;

			// Running is 0 before spawning, after jumping, at the exit, in slot 0, or when the
			// character has not moved and takes no half-turn. Victory needs the exit in two
			// consecutive states.
			float current_isRunning = (!state.HasSpawned || state.HasJumped || state.IsAtExit || state.timeSlot == 0 || (state.x == prevState.x && state.z == prevState.z && state.halfTurnDirection == Direction.NotSet)) ? 0 : 1;
			float next_isRunning = (!nextState.HasSpawned || nextState.HasJumped || nextState.IsAtExit || nextState.timeSlot == 0 || (state.x == nextState.x && state.z == nextState.z && nextState.halfTurnDirection == Direction.NotSet)) ? 0 : 1;

			float current_victory = (state.IsAtExit && prevState.IsAtExit) ? 1 : 0;
			float next_victory = (nextState.IsAtExit && state.IsAtExit) ? 1 : 0;

			if (!state.isStatic) {
				Vector3 floorPos = new Vector3(state.x * GameDefs.kTileSize, 0f, state.z * GameDefs.kTileSize);
				if (nextState.halfTurnDirection != Direction.NotSet) {
					Vector3 halfPos = GameDefs.GetHalfTurnPosition(nextState.halfTurnDirection, state, floorPos);
					// In a half-turn, the first half moves toward halfPos and the second half
					// moves back. Both Lerp calls give the midpoint at delta 0.5, so the path is
					// continuous and ends on floorPos at 1. Each turn finishes within the first
					// 0.2 of its half.
					if (delta <= 0.5f) {
						this.transform.localPosition = Vector3.Lerp(floorPos, halfPos, delta);
						this.SetRotation(state.direction, nextState.halfTurnDirection, Mathf.Clamp01(delta / 0.2f));
					} else {
						this.transform.localPosition = Vector3.Lerp(halfPos, floorPos, delta);
						this.SetRotation(nextState.halfTurnDirection, nextState.facing, Mathf.Clamp01((delta - 0.5f) / 0.2f));
					}
				} else {
					Vector3 nextPos = new Vector3(nextState.x * GameDefs.kTileSize, 0f, nextState.z * GameDefs.kTileSize);
					this.transform.localPosition = Vector3.Lerp(floorPos, nextPos, delta);
					this.SetRotation(state.direction, nextState.direction, Mathf.Clamp01(delta / 0.2f));
				}
			} else {
				this.SetRotation(state.direction);
			}

			// After a fresh jump the model fades out along curveFadeOut, and before spawning it
			// fades in along curveFadeIn in the second half of the slot. Otherwise it is fully
			// shown only between spawning and jumping.
			if (state.HasJumped && !prevState.HasJumped) {
				this.teleportAlpha = this.curveFadeOut.Evaluate(delta);
			} else if (nextState.HasSpawned && !state.HasSpawned) {
				this.teleportAlpha = this.curveFadeIn.Evaluate(Mathf.Clamp01((delta - .5f) / .5f));
			} else {
				this.teleportAlpha = (state.HasSpawned && !state.HasJumped) ? 1f : 0f;
			}


			// The running blend below is divided by 0.3 and clamped, so it reaches full weight
			// early. Going from 0 to 1, delta 0.15 gives 0.5.
			float victory = Mathf.Lerp(current_victory, next_victory, delta);

			// Running
			float running = Mathf.Clamp01(Mathf.Lerp(current_isRunning, next_isRunning, delta) / .3f);


			// Living
			float alive = 1f - victory;

			// fell is 0 while alive in both states, rises over the second half of the slot in
			// which death happens, and is 1 afterwards. Through alive it fades the idle and run
			// weights out.
			if (nextState.killedBy is CollapsingTileElement) {
				float fell = (!state.IsDead && !nextState.IsDead) ? 0f : (!state.IsDead && nextState.IsDead) ? Mathf.Max(0, (delta - .5f)/.5f) : 1f;

				// Fall
				alive *= 1f - fell;

				// The material is swapped only once. The field is replaced with the material the
				// renderer now reports, so later calls reach the one in use, and the colour is
				// applied to it again.
				if (!this._dissolveMaterial) {
					this._dissolveMaterial = true;
					this._renderer.material = this.materialFog;
					this.materialFog = this._renderer.material;
					this.color = this.color;
				}

				this._animator.SetStateWeight("fall", fell);
				// The fall animation starts half a slot before the kill slot.
				this._animator.SetStateStartFrame("fall", nextState.killedSlot - .5f);

				this._hidden = state.IsDead && state.timeSlot > state.killedSlot;

			} else if (nextState.killedBy is DeathZoneElement) {

				// Hidden once 1 + timeSlot + delta passes killedSlot. With killedSlot 5, that is
				// right after timeSlot 4 begins.
				this._hidden = (1 + state.timeSlot + delta) > nextState.killedSlot;

			} else if (nextState.killedBy is StalkerElement) {

				this._hidden = (1 + state.timeSlot + delta) > nextState.killedSlot;

				if (!this._dissolveMaterial) {
					this._dissolveMaterial = true;
					this._renderer.material = this.materialDissolve;
					this.materialDissolve = this._renderer.material;
					this.color = this.color;
				}

				// dissolved runs from 1 to 0 as timeSlot + delta goes from killedSlot - 1.5 to
				// killedSlot - 1, so the model finishes dissolving just as it is hidden. Example:
				// killedSlot 5 and time 3.75 give 0.5.
				float dissolved = Mathf.Clamp01((nextState.killedSlot - (state.timeSlot + delta) - 1f) / .5f);

				this.materialDissolve.SetFloat(ShaderPropertyDefs.k_DissolveAmount, 1f - dissolved);

			} else {
				// With no death by these elements, the model is shown, the fall weight is zeroed,
				// and the standard material is restored if one was swapped.
				this._hidden = false;


				this._animator.SetStateWeight("fall", 0f);
				if (this._dissolveMaterial) {
					this._renderer.material = this.materialStandard;
					this._dissolveMaterial = false;
				}
			}

			// Animator
			this._animator.SetStateWeight("idle", (1f - running) * alive);
			this._animator.SetStateWeight("run", running * alive);
			this._animator.SetStateWeight("victory", victory);

			// Victory plays from the slot in which it begins.
			if (current_victory == 0f && next_victory == 1f) {
				this._animator.SetStateStartFrame("victory", current.timeSlot);
			}

			// While hidden, the animator is not advanced.
			if (!this._hidden) {
				this._animator.UpdateAnimator(delta, totalDelta, (this._character == null) ? 1 : this._character.engine.timeTotal);
			}

			this.UpdateBubble();
			// The same visibility rule as SetAlpha, now with _hidden updated.
			this.gameObject.SetActive(this._teleportAlpha > 0f && this._alpha > 0f && !this._hidden);
		}

		public void SetMask(int mask)
		{
			this._renderer.material.SetFloat(ShaderPropertyDefs.k_Mask, mask);
		}

		private void SetRotation(Direction current, Direction next, float delta) {
			float cr = GameDefs.GetRotation(current);
			float nr = GameDefs.GetRotation(next);
			// Rotations are offset by 90 degrees for the model, and LerpAngle takes the shorter
			// way round.
			this.transform.localEulerAngles = new Vector3 (0, Mathf.LerpAngle(cr + 90f, nr + 90f, delta), 0);
		}

		private void SetRotation(Direction current) {
			float cr = GameDefs.GetRotation(current);
			this.transform.localEulerAngles = new Vector3 (0, cr + 90f, 0);
		}

		private void SetAlpha() {
			Material material = this._renderer.material;
			material.SetFloat(ShaderPropertyDefs.k_Alpha, this._alpha * this._teleportAlpha);
			this.gameObject.SetActive(this._teleportAlpha > 0f && this._alpha > 0f && !this._hidden);
			this.UpdateBubble();
		}

		public void SetupAudio(AudioTimelineTrack track)
		{
			track.LoadClip("stalker", "Game");
		}

		/// <summary>
		/// Scans every slot in order. The first state found seeds previousState, so it cannot
		/// trigger an event. Each change of killedBy to a stalker queues the stalker clip 1.75
		/// slots before the kill.
		/// </summary>
		public void UpdateAudioEvents(Timeline timeline, AudioTimelineTrack track)
		{
			Causality.Game.States.CharacterState previousState = null;
			for (int i = 0; i < timeline.Count; ++i) {
				Timeslot slot = timeline.GetSlotAt(i);
				Causality.Game.States.CharacterState state = slot.GetStateForElement(this._character) as Causality.Game.States.CharacterState;
				if (state == null) {
					continue;
				}

				if (previousState == null) {
					previousState = state;
				}

				if (state.killedBy != previousState.killedBy && state.killedBy != null && state.killedBy is StalkerElement) {
					track.AddAudioEvent("stalker", state.killedSlot - 1.75f);
				}

				previousState = state;
			}
		}

		public void ToggleBubble(bool enabled)
		{
			this._bubble.gameObject.SetActive(enabled);
		}

		/// <summary>
		/// Only an existing bubble that is active gets updated, and it is given the top game
		/// camera's transform.
		/// </summary>
		public void UpdateBubble()
		{
			if (this._bubble != null && this._bubble.gameObject.activeInHierarchy) {
				this._bubble.UpdateDisplay(this._focusTransform);
			}
		}
	}
}
