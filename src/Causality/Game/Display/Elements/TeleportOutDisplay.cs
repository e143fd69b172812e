/*
 * Drives a teleporter exit flare from timeline states and schedules its sound. LerpState spreads
 * the flare over two steps: the step where enabled changes and the one after it. PlayAnimation can
 * also run the clip in real time through a coroutine, outside the timeline.
 */
using UnityEngine;
using System.Collections.Generic;
using Causality.Game.Audio;
using Causality.Game.Elements;

namespace Causality.Game.Display.Elements
{
    public sealed class TeleportOutDisplay : AbstractElementDisplay, IAudioEventGenerator
    {
        private const string kClipName = "AnimationTeleporterExitFlare";
        private Animation   _animation = null;

        public override  void  Setup ( AbstractElement element , FloorTile tile, GameDisplay display)
        {
            this.element = element;
            _animation = GetComponent<Animation>();
            SetPosition( element.startX, element.startZ );
        }

		public override void  Setup ( AbstractElementState staticState, FloorTile tile, ElementTile element)
		{
			base.Setup( staticState, tile, element );
			_animation = GetComponent<Animation>();
		}

        public override void LerpState ( AbstractElementState current , AbstractElementState next , AbstractElementState prev , float delta , float totalDelta )
        {
			Causality.Game.States.EnabledState curState  = current as Causality.Game.States.EnabledState;
			Causality.Game.States.EnabledState nextState = next    as Causality.Game.States.EnabledState;
            Causality.Game.States.EnabledState prevState = prev    as Causality.Game.States.EnabledState;

			// In the change step the clip advances only during the second half and reaches 0.5:
			// delta 0.75 gives 0.25, and delta 1 gives 0.5.
			if ( nextState.enabled != curState.enabled )
            {
                SetAnimation( nextState.enabled, Mathf.Clamp01( delta - 0.5f ) );
            }
            else if ( curState.enabled != prevState.enabled )
            {
				// The step after the change resumes at 0.5 and reaches 1 by delta 0.25; e.g. delta
				// 0.1 gives 0.7.
				SetAnimation( nextState.enabled, Mathf.Clamp01( 0.5f + ( delta / 0.5f ) ) );
			}
            else
            {
                SetAnimation( curState.enabled, curState.enabled ? 1 : 0 );
            }
        }

        public void  PlayAnimation ( float time )
        {
            // Duration is clamped to 0..1 seconds, so 2.5 plays in 1 second.
            StartCoroutine( RoutineAnimate( Mathf.Clamp01(time) ) );
        }

        private System.Collections.IEnumerator RoutineAnimate ( float time )
	    {
	        float t = Time.time;

	        // Samples once per frame, with delta as the elapsed fraction of the duration.
	        while ( Time.time - t <= time )
	        {
	            float delta = ( Time.time - t ) / time;
	            SetAnimation( true, delta );
	            yield return null;
	        }
	    }

        public void  SetAnimation ( bool enabled , float delta )
		{
			UtilsAnimation.SampleAndHold( _animation, kClipName, delta );
		}

        public  void  SetupAudio ( AudioTimelineTrack track )
        {
            track.LoadClip( "teleportOut", "Game" );
        }

        public  void  UpdateAudioEvents ( Timeline timeline , AudioTimelineTrack track )
        {
			Causality.Game.States.EnabledState prev = null;
            for ( int i = 0; i < timeline.Count; ++i )
            {
                Timeslot curSlot = timeline.GetSlotAt( i );
				Causality.Game.States.EnabledState state = curSlot.GetStateForElement( element ) as Causality.Game.States.EnabledState;
				if ( prev == null )
				{
					prev = state;
				}
                // Sound at i - 1, the start of the step into the first enabled slot; disabling
                // makes no sound, and the first slot never fires.
                if ( state.enabled && !prev.enabled )
                {
                    track.AddAudioEvent( "teleportOut" , i - 1.0f );
                }
                prev = state;
            }
        }
    }
}
