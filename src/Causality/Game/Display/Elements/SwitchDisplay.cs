/*
 * Shows a switch by sampling a down or up clip from timeline states and adds a sound for each
 * change. LerpState plays a change over the first half of the step and holds the end frame
 * otherwise; UpdateAudioEvents marks those moments on the track loaded in SetupAudio.
 */
using UnityEngine;
using Causality.Game.Audio;
using Causality.Game.Elements;
using Causality.Game.States;

namespace Causality.Game.Display.Elements
{
    public sealed class SwitchDisplay : AbstractElementDisplay, IAudioEventGenerator
    {
        public string clipNameDown = "AnimationSwitchDown";
        public string clipNameUp = "AnimationSwitchUp";
       
        public override  void Setup ( AbstractElement element, FloorTile tile, GameDisplay display )
		{
            this.element = element;
            SetPosition( element.startX, element.startZ );
		}

        public override void LerpState ( AbstractElementState current , AbstractElementState next , AbstractElementState prev , float delta , float totalDelta )
        {
			Causality.Game.States.SwitchState curState  = current as Causality.Game.States.SwitchState;
            Causality.Game.States.SwitchState nextState = next    as Causality.Game.States.SwitchState;
            if ( nextState.enabled != curState.enabled )
            {
				// Delta 0.25 samples the clip at 0.5; from delta 0.5 onward it is held at 1.
				SetAnimation( nextState.enabled, Mathf.Clamp01( delta / 0.5f ) );
			}
            else
            {
				SetAnimation( nextState.enabled, 1.0f );
            }
        }

        private  void  SetAnimation ( bool enabled , float delta )
        {
            // Enabled picks the down clip, disabled the up clip; outside a change both are held at
            // their end.
            string clip = enabled ? clipNameDown : clipNameUp;
			UtilsAnimation.SampleAndHold( GetComponent<Animation>(), clip, delta );
        }

        public  void  SetupAudio ( AudioTimelineTrack track )
        {
            track.LoadClip( "switch", "Game" );
        }
        
        public  void  UpdateAudioEvents ( Timeline timeline , AudioTimelineTrack track )
        {
			Causality.Game.States.SwitchState prev = null;
            for ( int i = 0; i < timeline.Count; ++i )
            {
                Timeslot curSlot = timeline.GetSlotAt( i );
				Causality.Game.States.SwitchState state = curSlot.GetStateForElement( element ) as Causality.Game.States.SwitchState;
				if ( prev == null )
				{
					prev = state;
				}
                // Fires on changes in either direction, at i - 1, the start of the step into slot
                // i where the animation begins; the first slot compares with itself and never
                // fires.
                if ( state.enabled != prev.enabled )
                {
                    track.AddAudioEvent( "switch" , i - 1.0f );
                }
                prev = state;
            }
        }
    }
}
