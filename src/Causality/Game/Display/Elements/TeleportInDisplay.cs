/*
 * Drives a teleporter entrance: its flare clip follows the enabled flag in timeline states, and a
 * separate warp area can be created, scaled directly or tweened in and out. AddWarpArea must run
 * before UpdateWarpArea, ShowWarpArea or HideWarpArea, since they all use warpArea. Show and Hide
 * share one tween handle, so a new tween replaces the running one.
 */
using DG.Tweening;
using UnityEngine;
using Causality.Game.Display.FX;
using Causality.Game.Audio;
using Causality.Game.Elements;
using Causality.Game.States;

namespace Causality.Game.Display.Elements
{
    public sealed class TeleportInDisplay : AbstractElementDisplay, IAudioEventGenerator
    {
        private const string kClipName = "AnimationTeleporterEntranceFlare";
        private Animation   _animation = null;

        /// <summary>
        /// Current scale tween; it is killed before each new one so that two tweens never write
        /// scaleWorld at once.
        /// </summary>
        private DG.Tweening.Tweener _tweenScale       = null;

        public WarpArea warpArea { get; private set; } 

        public override void Setup(AbstractElementState staticState, FloorTile tile, ElementTile element)
        {
            base.Setup(staticState, tile, element);
            _animation = GetComponent<Animation>();
        }

        public override  void  Setup ( AbstractElement element , FloorTile tile, GameDisplay display)
        {
            this.element = element;
            _animation = GetComponent<Animation>();
            SetPosition( element.startX, element.startZ );
        }

        public void  AddWarpArea ()
        {
            // Only one warp area is created per display; later calls do nothing.
            if (warpArea != null )   
            {
                return;
            }
            warpArea = UtilsGeneric.InstantiateFromResource<WarpArea>(ResourceDefs.kPrefabsGameDisplay + "PrefabWarpTeleport", transform, true);
            warpArea.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            // It starts at scale 0, so nothing shows until a scale is set or tweened.
            warpArea.Setup(3.0f);
            warpArea.scaleWorld = 0;
        }

        public void  UpdateWarpArea (float delta)
        {
            // Maps delta 0..1 linearly to scale 0..10, e.g. 0.5 gives 5.
            warpArea.scaleWorld = Mathf.Lerp( 0.0f, 10.0f, delta );
        }

        public void  ShowWarpArea ( float time )
		{
            warpArea.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
			if ( _tweenScale != null )
			{
				_tweenScale.Kill();
			}
            // Grows from the current scale to 20 over the given time, easing in so the growth
            // speeds up.
            _tweenScale = DOTween.To(
                () =>
                {
                    return warpArea.scaleWorld;
                },
                ( x ) =>
                {
                    warpArea.scaleWorld = x;
                },
                20.0f,
                time
            ).SetEase(Ease.InQuad);
		}

		public void  HideWarpArea ( float time , Vector3 position )
		{
            // Moves the area to a world position first, then shrinks it from its current scale to
            // 0, easing out.
            warpArea.transform.position = position;
			if ( _tweenScale != null )
			{
				_tweenScale.Kill();
			}
            _tweenScale = DOTween.To(
                () =>
                {
                    return warpArea.scaleWorld;
                },
                ( x ) =>
                {
                    warpArea.scaleWorld = x;
                },
                0.0f,
                time
            ).SetEase(Ease.OutQuad);
		}

        public override void LerpState ( AbstractElementState current , AbstractElementState next , AbstractElementState prev , float delta , float totalDelta )
        {
			EnabledState curState  = current as Causality.Game.States.EnabledState;
			EnabledState nextState = next    as Causality.Game.States.EnabledState;
            if ( nextState.enabled != curState.enabled )
            {
                // The flare spans the whole step; when unchanged it is held at 1 if enabled and at
                // 0 if not.
                SetAnimation( nextState.enabled, Mathf.Clamp01( delta ) );

            }
            else
            {
                SetAnimation( curState.enabled, curState.enabled ? 1 : 0 );
            }
        }

        public void  SetAnimation ( bool enabled , float delta , bool simple = false )
        {
            if ( simple )
            {
				// The simple variant uses a clip with "Simple" appended to the name.
				UtilsAnimation.SampleAndHold( _animation, kClipName + "Simple", delta );
            }
            else
            {
				UtilsAnimation.SampleAndHold( _animation, kClipName, delta );
			}
        }

        public  void  SetupAudio ( AudioTimelineTrack track )
        {
            track.LoadClip( "teleportIn", "Game" );
        }

        public  void  UpdateAudioEvents ( Timeline timeline , AudioTimelineTrack track )
        {
			Causality.Game.States.TeleportInState prev = null;
            for ( int i = 0; i < timeline.Count; ++i )
            {
                Timeslot curSlot = timeline.GetSlotAt( i );
				Causality.Game.States.TeleportInState state = curSlot.GetStateForElement( element ) as Causality.Game.States.TeleportInState;
				if ( prev == null )
				{
					prev = state;
				}
                // Sound only on a change from disabled to enabled, at i - 1, the start of the step
                // where the flare begins.
                if ( state.enabled && !prev.enabled )
                {
                    track.AddAudioEvent( "teleportIn" , i - 1.0f );
                }
                prev = state;
            }
        }
    }
}
