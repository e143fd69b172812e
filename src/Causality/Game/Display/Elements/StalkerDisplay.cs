/*
 * Animates a stalker from timeline states. LerpState moves it and turns it between tiles, blends
 * the idle, run and fall weights on the StateAnimator, and hides it once it has died. Both Setup
 * overloads prepare the animator before LerpState runs; only the element Setup stores the element
 * and particles and places the object.
 */
using UnityEngine;
using Causality.Game.Display;
using Causality.Game.Elements;
using DG.Tweening;
using Causality.Game.States;
using Causality.Game.Display.Tools;

namespace Causality.Game.Display.Elements
{
    public sealed class StalkerDisplay : AbstractElementDisplay
    {
        private StateAnimator _animator = null;
        private StalkerElement _stalker = null;
		private CapturedParticleSystem _particles = null;
		private bool _hidden = false;

        public override  void  SetPosition ( int c , int r )
        {
            transform.localPosition = GameDefs.GetWorldPosition( c , r, 0.0f );
        }

        public override void  Setup ( AbstractElement element , FloorTile tile, GameDisplay display)
        {
			this.element = element;
			_stalker       = element as Causality.Game.Elements.StalkerElement;

			_hidden = false;

			_animator      = GetComponent<StateAnimator>();
			_animator.Setup();

			_particles      = GetComponentInChildren<CapturedParticleSystem>();

			SetPosition( element.startX , element.startZ );
        }

		public override void  Setup ( AbstractElementState staticState, FloorTile tile, ElementTile element)
		{
			_animator      = GetComponent<StateAnimator>();
			_animator.Setup();
		}

        public override void  LerpState ( AbstractElementState current , AbstractElementState next , AbstractElementState prev , float delta , float totalDelta )
        {
            StalkerState curState  = current as StalkerState;
            StalkerState nextState = next    as StalkerState;
			StalkerState prevState = prev    as StalkerState;

			// A slot counts as walking when it is not slot 0 and the position changed: cur is
			// compared with prev, next with cur.
			float isWalkingCur  = curState.timeSlot  == 0 || (curState.x  == prevState.x && curState.z == prevState.z ) ? 0 : 1;
            float isWalkingNext = nextState.timeSlot == 0 || (curState.x == nextState.x && curState.z == nextState.z) ? 0 : 1;

			if ( !curState.isStatic )
			{
				Vector3 posCurrent = new Vector3( (curState.x) * GameDefs.kTileSize, 0.0f, (curState.z) * GameDefs.kTileSize );
				Vector3 posNext    = new Vector3( (nextState.x) * GameDefs.kTileSize, 0.0f, (nextState.z) * GameDefs.kTileSize );
				transform.localPosition = Vector3.Lerp( posCurrent, posNext, delta );
				// The turn completes in the first fifth of the step: delta 0.1 gives 0.5, and 0.2
				// or more gives 1.
				SetRotation( curState.direction, nextState.direction, Mathf.Clamp01( delta / 0.2f ) );
			}
			else
			{
				SetRotation( curState.direction );
			}

            // Dividing by 0.3 makes the run blend saturate early: from idle to walking, delta 0.15
            // gives 0.5 and delta 0.3 gives full run.
            float walkDelta = Mathf.Clamp01( (Mathf.Lerp(isWalkingCur, isWalkingNext, delta)) / 0.3f);

			float killedScale = 1.0f;
			// death by falling.  For simplicity, the delta of the state we're moving into counts for all interpolation
			if ( nextState.killedBy is CollapsingTileElement )
			{
				// fallScale is 0 while alive in both states and 1 if already dead. When dying this
				// step it ramps over the second half, e.g. delta 0.75 gives 0.5, which is why the
				// fall clip starts at the step's midpoint.
				float fallScale = ( curState.IsDead == false && nextState.IsDead == false ) ? 0.0f : ( curState.IsDead == false && nextState.IsDead == true ) ? Mathf.Max( 0.0f, (delta - 0.5f) / 0.5f ) : 1.0f;
				killedScale *= 1.0f - fallScale;
				_animator.SetStateWeight( "fall", fallScale );
				if ( curState.IsDead == false && nextState.IsDead == true )
				{
					_animator.SetStateStartFrame( "fall", current.timeSlot + 0.5f );
				}
				// The body stays visible through the slot where it falls and is hidden only in
				// later slots.
				_hidden = curState.IsDead && curState.timeSlot > curState.killedSlot;
			}
			else if ( nextState.killedBy is DeathZoneElement )
			{
				// Hidden once the interpolated time passes the kill slot: slot 4 at delta 0.6
				// gives 4.6, which exceeds a killedSlot of 4.5.
				_hidden = (curState.timeSlot + delta ) > nextState.killedSlot;
			}
			else
			{
				_animator.SetStateWeight( "fall", 0.0f );
				_hidden = false;
			}

			_animator.SetStateWeight("idle", (1.0f - walkDelta)*killedScale);
            _animator.SetStateWeight("run" , walkDelta * killedScale );

			if ( _particles != null )
			{
				// Particles shrink by the same factor that fades out idle and run.
				_particles.transform.localScale = GameDefs.vectorOne * killedScale;
			}

			if ( !_hidden )
			{
				// Without a stalker element (state-only Setup) the animator gets 1 as the total
				// time.
				_animator.UpdateAnimator( delta, totalDelta, _stalker == null ? 1.0f : _stalker.engine.timeTotal );
			}

			gameObject.SetActive( !_hidden );
		}

        private  void  SetRotation ( Direction current , Direction next , float delta )
        {
            float angle = GameDefs.GetRotation( current );
            float angleNext = GameDefs.GetRotation( next );
            transform.localEulerAngles = new Vector3( 0 , Mathf.LerpAngle( angle + 90.0f , angleNext + 90.0f , delta ) , 0 );
        }

		private  void  SetRotation ( Direction current )
		{
			float angle = GameDefs.GetRotation( current );
			transform.localEulerAngles = new Vector3( 0 , angle + 90.0f , 0 );
		}
    }
}
