/*
 * Draws an exit tile and drives its activation clip from timeline states. Init looks up the child
 * tile pieces once, shows an arm toward each neighbouring floor tile and tints everything with the
 * exit's group color. The element Setup also places the object and follows the color-blind option.
 * LerpState samples the activation clip while a character arrives at or leaves the exit, and
 * UpdateAudioEvents schedules a sound at the same point in the timeline.
 */
using UnityEngine;
using Causality.Game.Audio;
using Causality.Game.Elements;
using Causality.Game.Display.Tools;
using Causality.Model;

namespace Causality.Game.Display.Elements
{
    public sealed class ExitDisplay : AbstractElementDisplay, IAudioEventGenerator
    {
        /// <summary>
        /// Clip that SetAnimation samples; LerpState holds it at 0 for an empty exit and at 1 for
        /// one with a character on it.
        /// </summary>
        private const string kClipName = "AnimationExitPointActivate";
        [SerializeField]
        private MeshRenderer _crossRenderer = null;
        [SerializeField]
        private Renderer _symbolRenderer = null;
		private ExitElement _exit = null;
		private GameDisplay _display = null;
        /// <summary>
        /// Child tile pieces found by path in Init: the active set is drawn at full opacity and the
        /// inactive set at alpha 200/255, about 0.78.
        /// </summary>
        private Transform _activeTileForward       = null;
        private Transform _activeTileBack          = null;
        private Transform _activeTileUp            = null;
        private Transform _activeTileDown          = null;
        private Transform _activeTileCentre        = null;
        private Transform _inactiveTileForward     = null;
        private Transform _inactiveTileBack        = null;
        private Transform _inactiveTileUp          = null;
        private Transform _inactiveTileDown        = null;
        private Transform _inactiveTileCentre      = null;
		private CapturedParticleSystem _particles  = null;

		public Animation animation { get; private set; }

        private void Init( FloorTile tile, Color32 color )
        {
            // _activeTileBack stands for the whole set: the lookups run together, so a second Init
            // on the same object reuses them and only recolors.
            if ( _activeTileBack == null )
            {
                _activeTileForward   = transform.FindChild( "Active/FloorTileForward" );
                _activeTileBack      = transform.FindChild( "Active/FloorTileBack" );
                _activeTileUp        = transform.FindChild( "Active/FloorTileUp" );
                _activeTileDown      = transform.FindChild( "Active/FloorTileDown" );
                _activeTileCentre    = transform.FindChild( "Active/FloorTileCentre" );
                _inactiveTileForward = transform.FindChild( "Inactive/FloorTileForward" );
                _inactiveTileBack    = transform.FindChild( "Inactive/FloorTileBack" );
                _inactiveTileUp      = transform.FindChild( "Inactive/FloorTileUp" );
                _inactiveTileDown    = transform.FindChild( "Inactive/FloorTileDown" );
                _inactiveTileCentre  = transform.FindChild( "Inactive/FloorTileCentre" );
				_particles           = transform.FindChild("Particle System Active").GetComponent<CapturedParticleSystem>();
			}

			animation = GetComponent<Animation>();
            // Each direction gets an arm only where the floor tile has a neighbour, so the exit
            // joins the path visually; the centre pieces are always shown.
            SetupConnection( _activeTileForward, tile.HasNeighbourAt( Direction.Forward ), color );
            SetupConnection( _inactiveTileForward , tile.HasNeighbourAt( Direction.Forward ), color, 200.0f );
            SetupConnection( _activeTileBack, tile.HasNeighbourAt( Direction.Back ), color );
            SetupConnection( _inactiveTileBack , tile.HasNeighbourAt( Direction.Back ), color, 200.0f );
            SetupConnection( _activeTileUp, tile.HasNeighbourAt( Direction.Up ), color );
            SetupConnection( _inactiveTileUp , tile.HasNeighbourAt( Direction.Up ), color, 200.0f );
            SetupConnection( _activeTileDown, tile.HasNeighbourAt( Direction.Down ), color );
            SetupConnection( _inactiveTileDown , tile.HasNeighbourAt( Direction.Down ), color, 200.0f );
            SetupConnection( _activeTileCentre, true, color );
            SetupConnection( _inactiveTileCentre , true, color, 200.0f );

			// The particles are tinted rather than replaced, with the group color at alpha
			// 154/255, about 0.6.
			_particles.colorOverrideMode = CapturedFrame.ColorOverrideMode.Tint;
			_particles.colorOverride = ((Color)color).SetAlpha(154.0f / 255.0f);
		}

        /// <summary>
        /// A disabled piece is hidden and its color left alone; an enabled one gets alpha scaled
        /// from 0-255 to 0-1. Reading Renderer.material gives this renderer its own material
        /// instance, so recoloring one exit leaves the others unchanged.
        /// </summary>
        private void SetupConnection( Transform t, bool enabled, Color32 color, float alpha = 255.0f )
        {
            t.gameObject.SetActive( enabled );
            Material mat = t.GetComponent<Renderer>().material;
            if ( enabled )
            {
                mat.SetColor( ShaderPropertyDefs.k_Color, ((Color)color).SetAlpha( alpha / 255.0f ) );
            }
        }

        public override void Setup ( AbstractElement element, FloorTile tile, GameDisplay display )
        {
            this.element = element;
			_exit = element as ExitElement;
			_display = display;
			Init( tile, GameDefs.GetColorForGroup( _exit.group ) );
            SetPosition( element.startX, element.startZ );

			// Subscribing and then calling the handler once applies the current setting now and
			// every later change; OnDestroy removes the subscription so the options instance stops
			// calling a destroyed display.
			OptionsController.instance.EventColorBlindMode += HandleColorBlindMode;
			HandleColorBlindMode( OptionsController.instance );
        }

		private void OnDestroy()
		{
			OptionsController.instance.EventColorBlindMode -= HandleColorBlindMode;
		}

		/// <summary>
		/// State-only setup: builds and colors the tiles from the static state's group, but sets no
		/// element, position or color-blind handling.
		/// </summary>
		public override void Setup( AbstractElementState staticState, FloorTile tile, ElementTile element )
        {
            Init( tile, GameDefs.GetColorForGroup( (staticState as Causality.Game.States.ExitState ).group ) );
        }

        public  void  SetupAudio ( AudioTimelineTrack track )
        {
            track.LoadClip( "exitActivated", "Game" );
        }

        public override void LerpState (AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta)
        {
			// Once the game display is complete the clip stays at its last sampled frame.
			if ( _display != null && _display.state == GameDisplayState.Complete )
			{
				return;
			}
            Causality.Game.States.ExitState curState  = current as Causality.Game.States.ExitState;
            Causality.Game.States.ExitState nextState = next as Causality.Game.States.ExitState;

            // A change between the two states animates across this step; otherwise the clip is
            // held at 1 with a character on the exit and at 0 without.
            if ( nextState.CharacterAtExit != curState.CharacterAtExit )
            {
				// The activation plays only in the second half of the step: delta 0.5 gives 0 and
				// delta 1 gives 1, or back from 1 to 0 when the character leaves.
				float activation = Mathf.Clamp01( ( delta - 0.5f ) / 0.5f );
				SetAnimation( nextState.CharacterAtExit, nextState.CharacterAtExit ? activation : 1f - activation );
			}
            else
            {
                SetAnimation( curState.CharacterAtExit, curState.CharacterAtExit ? 1 : 0 );
            }
        }

        /// <summary>
        /// Adds the sound where CharacterAtExit turns from false to true; the first slot compares
        /// with itself and never fires. The time i - 0.5 is the midpoint between slots i-1 and i,
        /// where LerpState starts the activation; e.g. a character arriving in slot 3 plays it at
        /// 2.5.
        /// </summary>
        public void  UpdateAudioEvents ( Timeline timeline , AudioTimelineTrack track )
        {
			Causality.Game.States.ExitState prev = null;
            for ( int i = 0; i < timeline.Count; ++i )
            {
                Timeslot curSlot = timeline.GetSlotAt( i );
				Causality.Game.States.ExitState state = curSlot.GetStateForElement( _exit ) as Causality.Game.States.ExitState;

				if ( prev == null )
				{
					prev = state;
				}
                if ( state.CharacterAtExit && !prev.CharacterAtExit )
                {
                    track.AddAudioEvent( "exitActivated" , i - 0.5f );
                }

                prev = state;
            }
        }

        private  void  SetAnimation ( bool enabled , float delta )
        {
			UtilsAnimation.SampleAndHold( animation, kClipName, delta );
        }

        private float GetCompletion(Timeslot t)
        {
            CharacterElement[] characters = t.timeline.characters;
            int index = 0;
            int	count = t.timeline.charactersCount;
            int	completed = 0;

            for ( ;index < count;index++ )
            {
                Causality.Game.States.CharacterState state = t.GetStateForElement( characters[ index ] ) as Causality.Game.States.CharacterState;

                if ( state.IsAtExit || state.HasJumped )
                {
                    completed++;
                }
            }
            return completed / ( float )count;
        }

		/// <summary>
		/// Shows the colored cross normally and the group symbol in color-blind mode; the symbol
		/// texture comes from the group of the element stored by the element Setup.
		/// </summary>
		private void  HandleColorBlindMode ( OptionsController sender )
		{
			_crossRenderer.enabled = !sender.ColorBlindMode;
			_symbolRenderer.enabled = sender.ColorBlindMode;
			if ( sender.ColorBlindMode )
			{
				_symbolRenderer.material.mainTexture = GameDefs.GetSymbolForGroup( _exit.group );
			}
		}
    }
}
