/*
 * Drives the on-board display of a tentacle block from the game engine's timeline. The game-mode
 * Setup lays out the floor tile, applies theme settings to the particle effects and subscribes to
 * engine updates, while the editor overload only lays out the tile. Each LerpState call turns the
 * normalized playhead into a warning window around the state's enabledSlot, then samples the
 * floor, tentacle, grab and character clips at that point. When a character is on the block, the
 * grab tentacle replaces the plain one and is turned to match the character's facing. Audio events
 * are found separately, by scanning the timeline for slots where the zone switches on.
 */
using UnityEngine;

using Causality.Game;
using Causality.Game.Elements;
using Causality.Game.States;
using Causality.Game.Audio;
using Causality.Model;
using Causality.Model.Data;
using Causality.Game.Display;
using Causality.Game.Display.Tools;

namespace Causality.Game.Display.Elements
{	
	public sealed class TentacleDisplay : AbstractElementDisplay, IAudioEventGenerator
	{
		private const string kClipTentacle = "DeathBlockTentacleMiss";
		private const string kClipTentacleGrab = "Take01";
		private const string kClipCharacter = "SpaceMan_Flail";


		[Header("Rendering")]
		[SerializeField] private Material _materialDefault;
		[SerializeField] private Material _materialWarp;
		[SerializeField] private Renderer _rendererTentacle;
		[SerializeField] private Renderer _rendererGrab;
		[Header("Animations")]
		[SerializeField] private Animation _animationTentacle;
		[SerializeField] private Animation _animationTentacleGrab;
		[SerializeField] private Animation _animationFloor;
		[SerializeField] private Animation _animationCharacter;
		[Header("Floor Tile")]
		[SerializeField] private GameObject tileBack;
		[SerializeField] private GameObject tileDown;
		[SerializeField] private GameObject tileUp;
		[SerializeField] private GameObject tileForward;
		
		private string _clipFloor = string.Empty;
		private Material _materialCharacter;

		/// <summary>
		/// Divisor that maps slot indices onto the 0..1 playhead that LerpState uses. Game mode
		/// sets it to timeSlots - 1 so the last slot lands on 1.0; the editor overload fixes it at
		/// 10.
		/// </summary>
		private float _totalSlots;
		private GameDisplay _display;

		/// <summary>
		/// SetupAudio sets this from the theme and UpdateAudioEvents reads it, so SetupAudio must
		/// run first for the event names to match the clips it loaded.
		/// </summary>
		private bool _hasSplash;

		/// <summary>
		/// Removes the handler added at the end of the game-mode Setup. The null checks cover
		/// objects set up through the editor overload, which does not assign element.
		/// </summary>
		private void OnDestroy()
		{	
			if (element != null && element.engine != null)
			{
				element.engine.EventUpdated -= HandleEventUpdated;
			}
		}

		private void Init(FloorTile tile)
		{
			// When we walk on top or below this block - it needs to always
			// be displayed pointing to the back no matter what its neighbours in front/behind are
			bool freeTile = tile.HasNeighbourAt(Direction.Up) || tile.HasNeighbourAt(Direction.Down);

			// Back block
			tileBack.SetActive(tile.HasNeighbourAt(Direction.Back));

			// Down-Down
			tileDown.SetActive(tile.HasNeighbourAt(Direction.Down));

			// Up-Up
			tileUp.SetActive(tile.HasNeighbourAt(Direction.Up));

			// forward block
			tileForward.SetActive(tile.HasNeighbourAt(Direction.Forward));

			// A block with a neighbour above or below turns its tentacle 90 degrees about Y and
			// uses the side floor clip; otherwise it uses the front clip. Sampling at time 0 shows
			// the floor at rest.
			_animationTentacle.transform.localEulerAngles = new Vector3(0f, freeTile ? 90 : 0f, 0f);

			_clipFloor = freeTile ? "DeathBlockFloorSide" : "DeathBlockFloorFront";
			UtilsAnimation.SampleAndHold(_animationFloor, _clipFloor, 0f);
		}

		public override void Setup(AbstractElement element, FloorTile tile, GameDisplay display)
		{
			this.element = element;
			// Example: an engine with 11 time slots gives 10, so slot 4 sits at playhead 0.4.
			_totalSlots = element.engine.timeSlots - 1;
			_display = display;

			Init(tile);

			SetPosition(element.startX, element.startZ);

			// Keeps the character mesh's material so SetupCharacters can tint its suit. Reading
			// Renderer.material gives this renderer its own instance.
			_materialCharacter = _animationCharacter.transform.FindChild("Character_0018:CombinedMesh").GetComponent<Renderer>().material;

			// hide all layers for editor mode
			_animationTentacle.gameObject.SetActive(false);
			// SetupCharacters turns on again whichever of these layers the current state needs.
			_animationTentacleGrab.gameObject.SetActive(false);
			_animationCharacter.gameObject.SetActive(false);

			// In these two themes, the three particle renderers under this block are switched off
			// entirely.
			if (display.theme.name == ThemeName.Crystals || display.theme.name == ThemeName.SkyGarden)
			{
				ParticleSystemRenderer p1 = transform.Find("Particle System").GetComponent<ParticleSystemRenderer>();
				ParticleSystemRenderer p2 = transform.Find("DeathBlockTentacleGrab/Particle System Spray").GetComponent<ParticleSystemRenderer>();
				ParticleSystemRenderer p3 = transform.Find("DeathBlockTentacleMiss/Particle System Spray").GetComponent<ParticleSystemRenderer>();

				p1.enabled = false;
				p2.enabled = false;
				p3.enabled = false;
			}
			// Lava fx are special as we can make them real red for the lava level since we have the space
			else if (display.theme.name == ThemeName.Lava)
			{
				CapturedParticleSystem p1 = transform.Find("Particle System").GetComponent<CapturedParticleSystem>();
				CapturedParticleSystem p2 = transform.Find("DeathBlockTentacleGrab/Particle System Spray").GetComponent<CapturedParticleSystem>();
				CapturedParticleSystem p3 = transform.Find("DeathBlockTentacleMiss/Particle System Spray").GetComponent<CapturedParticleSystem>();

				Color c = new Color32(255, 91, 53, 255);
				
				p1.SetColorOverride(CapturedFrame.ColorOverrideMode.Tint, c);
				p2.SetColorOverride(CapturedFrame.ColorOverrideMode.Tint, c);
				p3.SetColorOverride(CapturedFrame.ColorOverrideMode.Tint, c);
			}

			// HandleEventUpdated switches both tentacle renderers to the warp material while the
			// engine's current timeline has a paradox, and back to the default when it does not.
			// OnDestroy removes the handler.
			element.engine.EventUpdated += HandleEventUpdated;
		}

		private void HandleEventUpdated(GameEngine sender)
		{
			if (sender.currentTimeline.HasParadox)
			{
				_rendererGrab.material = _materialWarp;
				_rendererTentacle.material = _materialWarp;
			}
			else
			{
				_rendererGrab.material = _materialDefault;
				_rendererTentacle.material = _materialDefault;
			}
		}

		public override void Setup(AbstractElementState staticState, FloorTile tile, ElementTile element)
		{
			// With no engine to read, the editor fixes the divisor at 10 and leaves _display null,
			// so LerpState returns at once there.
			_totalSlots = 10f;

			Init(tile);
		}
		
		public override void LerpState(AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta)
		{
			if (_display == null)
			{
				return;
			}
			
			DeathZoneState state = current as DeathZoneState;

			float shiftConstant = 1.3f;
			// The warning window opens 1.3 slots before enabledSlot and closes 1.9 slots after it.
			// Example: _totalSlots 10 and enabledSlot 4 give a window from 0.27 to 0.59 on the
			// playhead.
			float warnStart = (state.enabledSlot - shiftConstant) / _totalSlots;
			float warnEnd = (state.enabledSlot + 1.9f) / _totalSlots;


			// The position in that window is capped at 0.95, so the clips never reach their final
			// frame. characterDelta spans only the one slot leading up to enabledSlot, which is
			// 0.3 to 0.4 in the example above.
			float delta2 = Mathf.Clamp(UtilsMath.GetScalarBetween(totalDelta, warnStart, warnEnd), 0.0f, 0.95f);
			float characterDelta = Mathf.Clamp01(UtilsMath.GetScalarBetween(totalDelta, (state.enabledSlot - 1f) / _totalSlots, state.enabledSlot / _totalSlots));

			// When enabledSlot is -1, every clip is held at time 0.
			if (delta2 >= 0.0f && delta2 <= 1.0f && state.enabledSlot != -1)
			{
				// Need to find the state at the enabling slot so we are positioning the right guys
				DeathZoneState enabled = current.slot.timeline.GetSlotAt(state.enabledSlot).GetStateForElement(current.element) as DeathZoneState;

				if (_display != null)
				{
					SetupCharacters(enabled, delta2, characterDelta);
				}

				SetAnimation(true, delta2);
			}
			else
			{
				SetAnimation(false, 0.0f);
			}
		}

		private void SetupCharacters(
			DeathZoneState state,
			float delta,
			float characterDelta
		)
		{
			// Only the first character in the state is drawn. The grab tentacle and the plain
			// tentacle are never shown together.
			bool characterExists = state.characters.Length > 0;

			_animationTentacleGrab.gameObject.SetActive(characterExists);
			_animationTentacle.gameObject.SetActive(!characterExists);

			// The flailing character appears only once characterDelta passes 0.3, that is 30
			// percent of the way through the slot before enabledSlot.
			_animationCharacter.gameObject.SetActive(characterExists && characterDelta > 0.3f);

			if (characterExists)
			{
				CharacterElement character = state.characters[0];
				CharacterDisplay display = _display.GetDisplayForElement(character) as CharacterDisplay;
				CharacterState characterState = state.slot.GetStateForElement(character) as CharacterState;

				Vector3 scale = GameDefs.vectorOne;
				Vector3 angles = GameDefs.vectorZero;

				// Forward and Down mirror the grab along X, and Up and Down turn it 90 degrees
				// about Y. Any other direction keeps identity scale and rotation.
				switch (characterState.direction)
				{
					case Direction.Forward:
						scale = new Vector3(-1.0f, 1.0f, 1.0f);
						angles = new Vector3(0.0f, 0.0f, 0.0f);

						break;
					case Direction.Back:

						scale = new Vector3(1.0f, 1.0f, 1.0f);
						angles = new Vector3(0.0f, 0.0f, 0.0f);

						break;
					case Direction.Up:
						scale = new Vector3(1.0f, 1.0f, 1.0f);
						angles = new Vector3(0.0f, 90.0f, 0.0f);

						break;
					case Direction.Down:
						scale = new Vector3(-1.0f, 1.0f, 1.0f);
						angles = new Vector3(0.0f, 90.0f, 0.0f);

						break;
				}

				
				_animationTentacleGrab.transform.localScale = scale;
				_animationTentacleGrab.transform.localEulerAngles = angles;

				// The suit takes the character display's own colour, applied to the material
				// instance taken in the game-mode Setup.
				if (_materialCharacter != null)
				{
					_materialCharacter.SetColor(ShaderPropertyDefs.k_SuitColor, display.color);
				}
			}
		}

		private void SetAnimation(
			bool enabled,
			float delta
		)
		{
			UtilsAnimation.SampleAndHold(_animationFloor, _clipFloor, delta);
			UtilsAnimation.SampleAndHold(_animationTentacle, kClipTentacle, delta);
			// The grab clip plays at 60 percent of the shared delta. The flail clip loops twice
			// across it, so delta 0.7 samples the flail at 0.4.
			UtilsAnimation.SampleAndHold(_animationTentacleGrab, kClipTentacleGrab, delta * 0.6f);
			UtilsAnimation.SampleAndHold(_animationCharacter, kClipCharacter, (delta * 2f) % 1f);
		}


		// Audio
		public void SetupAudio(AudioTimelineTrack track)
		{
			// LilyPond and Lava load the splash clips; every other theme loads the no-splash pair.
			// This reads _display, so it needs the game-mode Setup.
			if (_display.theme.name == ThemeName.LilyPond ||
				_display.theme.name == ThemeName.Lava)
			{
				_hasSplash = true;

				track.LoadClip("tentacle", "Game");
				track.LoadClip("tentacleGrab", "Game");
			}
			else
			{
				_hasSplash = false;

				track.LoadClip("tentacleNoSplash", "Game");
				track.LoadClip("tentacleGrabNoSplash", "Game");
			}
		}

		public void UpdateAudioEvents(Timeline timeline, AudioTimelineTrack track)
		{
			DeathZoneState prev = null;
			DeathZoneState cur;
			Timeslot slot;
			for (int i = 0; i < timeline.Count; i++)
			{
				slot = timeline.GetSlotAt(i);
				cur = slot.GetStateForElement(element) as DeathZoneState;

				// On the first slot prev equals cur, so a zone already enabled at slot 0 produces
				// no event.
				if (prev == null)
				{
					prev = cur;
				}

				// Close
				if (cur.enabled && !prev.enabled)
				{
					// Each rising edge of enabled fires one clip: the grab variant if the slot's
					// state holds a character, the plain one otherwise.
					if (cur.characters.Length > 0)
					{
						// Events are placed 1.5 slots before the enabling slot, so a zone enabling
						// at slot 5 sounds at 3.5.
						track.AddAudioEvent(_hasSplash ? "tentacleGrab" : "tentacleGrabNoSplash", i - 1.5f);
					}
					else
					{
						track.AddAudioEvent(_hasSplash ? "tentacle" : "tentacleNoSplash", i - 1.5f);
					}
				}

				prev = cur;
			}
		}
	}
}
