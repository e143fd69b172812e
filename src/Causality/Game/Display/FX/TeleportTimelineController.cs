/*
 * Drives a three-stage time-jump effect from a playhead value. Stage 0 fades the warp area and
 * timeline colors in over one frame. Stage 1 maps the playhead onto the display playhead between
 * the jump's start and target slots while revealing the warp line, and stage 2 fades everything
 * out at the teleport exit. Every playhead change runs Update, which dispatches on _stage. Each
 * stage moves _stage when its alpha leaves the 0 to 1 range, switching engine timelines between
 * stages 1 and 2. In reverse mode it starts at stage 2, and the ranges are measured back from
 * _endFrame.
 */
using Causality.Game.Display.Connections;
using Causality.Game.Display.Elements;
using Causality.Game.Elements;
using Causality.IO;
using Causality.View;
using Causality.View.Components;
using DG.Tweening;
using UnityEngine;

namespace Causality.Game.Display.FX
{
	public class TeleportTimelineController : IPlayheadController
	{
		/// <summary>
		/// Current stage, 0, 1 or 2; Update calls only the matching Stage method.
		/// </summary>
		private int _stage;

		private bool _reverse;

		private float _startFrame;

		private float _endFrame;

		private float _distance;

		private float _playhead;

		private Tweener _tweenerSnap;

		private OverlayGameGUI _gui;

		private GameInputController _inputController;

		private TimeJump _jump;

		private TeleportInDisplay _teleportIn;

		private TeleportOutDisplay _teleportOut;

		private ComponentTimelineWarp _warpLine;

		private TeleportConnectionDisplay _connection;

		private CharacterDisplay _character;

		/// <summary>
		/// Display of the character whose parent is the jumping character; ChangeCharacterMasks
		/// finds it and Stage2 fades it in.
		/// </summary>
		private CharacterDisplay _character2;

		private GameDisplay _display;

		private GameEngine _engine;

		public TeleportTimelineController( TimeJump jump, GameDisplay display, GameEngine engine, OverlayGameGUI gui, GameInputController inputController, bool reverse = false )
		{
			enabled = true;

			_gui = gui;
			_inputController = inputController;
			_jump = jump;
			_display = display;
			_engine = engine;

			_teleportIn = _display.GetDisplayForElement( jump.from ) as TeleportInDisplay;
			_teleportOut = _display.GetDisplayForElement( jump.to ) as TeleportOutDisplay;
			_character = _display.GetDisplayForElement( jump.character ) as CharacterDisplay;

			_teleportIn.AddWarpArea();


			_reverse = reverse;
			_stage = _reverse ? 2 : 0;


			// With jump.slot.slot 10 and jumpSlot 4, _startFrame is 9, _endFrame 4 and _distance
			// 5, so forward stage 1 spans playhead 10 to 15 and stage 2 spans 15 to 16.
			_startFrame = jump.slot.slot - 1f;
			_endFrame = jump.jumpSlot;
			_distance = Mathf.Abs( _startFrame - _endFrame );

			// The warp line runs from the target slot to the slot before the jump and starts
			// hidden.
			_warpLine = gui.timeline.ShowTimeJump( ( int )_endFrame, jump.slot.slot - 1 );
			_warpLine.Init( ( int )_endFrame, jump.slot.slot - 1 );
			_warpLine.SetRow( 0 );
			_warpLine.Fade( 0 );

			_connection = display.connections.GetDisplay( jump.from ) as TeleportConnectionDisplay;

			// Starting from the display's playhead lets the first Update continue from where the
			// display was.
			_playhead = display.playhead;

			ChangeCharacterMasks( _reverse ? null : jump.character );
		}

		public bool enabled { get; private set; }

		public float playhead
		{
			get { return _playhead; }
			set
			{
				// Only the top is capped, at the end of stage 2 (16 in the example); lower values
				// pass through so stages can step back.
				_playhead = Mathf.Min( _startFrame + _distance + 2, value );


				Update();
			}
		}

		public float progress { get; private set; }

		public float timeTotal
		{
			get { return 13f; }
		}

		public void StopPlayhead()
		{
			if( _tweenerSnap != null )
			{
				// Kill(false) stops the tween where it is without jumping to its end value.
				_tweenerSnap.Kill( false );
			}
		}

		public void ChangePlayhead( float amount )
		{
			var target = _playhead + amount;

			_playhead = Mathf.Min( _startFrame + _distance + 2, target );

			Update();
		}

		public void MovePlayheadTo( float target, float time, Ease ease = Ease.OutQuad, bool smoothStop = false )
		{
			if( _tweenerSnap != null )
			{
				_tweenerSnap.Kill( false );
			}
			// The tween writes through the playhead property, so each step is capped and runs
			// Update; finishing clears the reference.
			_tweenerSnap = DOTween.To( () => playhead, x => playhead = x, target, time ).SetEase( ease ).OnComplete( () => { _tweenerSnap = null; } );
		}

		public void Reset()
		{
			_teleportIn.UpdateWarpArea( 0f );
			_gui.ShowTimeDirection();

			enabled = false;

			ChangeCharacterMasks( null, true );

			_gui.timeline.SetColor( _gui.theme.colorGUI, _gui.theme.colorBG );
			_connection.forceEnabled = false;
		}

		private void Stage0()
		{
			float alpha = 0;

			if( _reverse )
			{
				alpha = UtilsMath.GetScalarBetween( _playhead, ( _endFrame - ( _distance + 2 ) ), ( _endFrame - ( _distance + 1 ) ) );
			}
			else
			{
				alpha = UtilsMath.GetScalarBetween( _playhead, _startFrame, _startFrame + 1 );
			}

			progress = 0f;

			_teleportIn.warpArea.transform.localPosition = GameDefs.vectorZero;

			_gui.timeline.SetColor( Color.Lerp( _gui.theme.colorGUI, new Color( 1, 1, 1, 1 ), alpha ), Color.Lerp( _gui.theme.colorBG, new Color32( 0, 0, 0, 255 ), alpha ) );
			_display.UpdateDisplay();
			_teleportIn.SetAnimation( true, alpha );

			_character.teleportAlpha = 1 - alpha;

			// Below 0 the playhead has moved back before the jump began, so the effect ends with
			// the warp area closed.
			if( alpha < 0f )
			{
				_teleportIn.UpdateWarpArea( 0 );
				enabled = false;
			}
			else if( alpha >= 1f )
			{
				// At 1 the effect moves to stage 1, and the connection is forced on during the
				// travel.
				_stage++;

				_gui.HideTimeDirection();

				_teleportIn.UpdateWarpArea( 1 );

				_connection.forceEnabled = true;

				ChangeCharacterMasks( null );
			}
			else
			{
				_teleportIn.UpdateWarpArea( alpha );
			}
		}

		private void Stage1()
		{
			var alpha = 0f;

			if( _reverse )
			{
				alpha = UtilsMath.GetScalarBetween( _playhead, ( _endFrame - ( _distance + 1 ) ), ( _endFrame - 1 ) );
			}
			else
			{
				alpha = UtilsMath.GetScalarBetween( _playhead, _startFrame + 1, _startFrame + _distance + 1 );
			}


			progress = Mathf.Clamp01( alpha );

			// Mathf.Lerp clamps alpha, so the display stays between both slots; alpha 0.4 in the
			// example gives Mathf.Lerp(9, 4, 0.4) = 7.
			_display.playhead = Mathf.Lerp( _startFrame, _endFrame, alpha );

			_warpLine.Reveal( alpha );



			if( alpha < 0f )
			{
				// Stepping back restores the end state of stage 0: warp line hidden, jumping
				// character unmasked and fully teleported.
				_stage--;

				_connection.forceEnabled = false;

				_warpLine.Reveal( 0 );
				ChangeCharacterMasks( _jump.character );


				_teleportIn.SetAnimation( true, 1 );

				_character.teleportAlpha = 0f;

				_gui.ShowTimeDirection();
			}
			else if( alpha > 1f )
			{
				_stage++;

				_gui.ShowTimeDirection();


				_warpLine.Reveal( 1 );
				_warpLine.Fade( 0 );
				_engine.MoveToNextTimeline();


				// Masks are refreshed after the timeline switch because ChangeCharacterMasks scans
				// the engine's current timeline, which also sets _character2 for stage 2.
				ChangeCharacterMasks( null );
			}
		}

		private void Stage2()
		{
			float fadeValue = 0;

			if( _reverse )
			{
				fadeValue = Mathf.Min( 1f, UtilsMath.GetScalarBetween( _playhead, _endFrame - 1, _endFrame ) );
			}
			else
			{
				fadeValue = Mathf.Min( 1f, UtilsMath.GetScalarBetween( _playhead, _startFrame + _distance + 1, _startFrame + _distance + 2 ) );
			}

			progress = 1f;
			_warpLine.Fade( fadeValue );

			// During the fade-out the warp area sits at the exit teleport.
			_teleportIn.warpArea.transform.position = _teleportOut.transform.position;
			_teleportIn.UpdateWarpArea( 1f - fadeValue );

			_gui.timeline.SetColor( Color.Lerp( _gui.theme.colorGUI, new Color( 1, 1, 1, 1 ), 1f - fadeValue ), Color.Lerp( _gui.theme.colorBG, new Color32( 0, 0, 0, 255 ), 1f - fadeValue ) );
			_display.UpdateDisplay();
			_teleportOut.SetAnimation( true, fadeValue );


			_character2.teleportAlpha = fadeValue;

			if( fadeValue < 0f )
			{
				// Stepping back switches to the previous timeline and restores the state of stage
				// 1.
				_stage--;


				_gui.HideTimeDirection();

				_engine.MoveToPrevTimeline();
				_warpLine.Fade( 0 );

				_connection.forceEnabled = true;

				ChangeCharacterMasks( null );
			}
			else if( _reverse && fadeValue >= 1f || !_reverse && fadeValue >= 1f )
			{
				// At full fade all character masks are reset and the controller disables itself.
				ChangeCharacterMasks( null, true );
				enabled = false;

				_connection.forceEnabled = false;
			}
		}

		public void Update()
		{
			if( _stage == 0 )
			{
				Stage0();
			}
			else if( _stage == 1 )
			{
				Stage1();
			}
			else if( _stage == 2 )
			{
				Stage2();
			}

			_inputController.ShowNoise( 0, 0, 0 );
		}

		private void ChangeCharacterMasks( CharacterElement target, bool disable = false )
		{
			// Scans the current timeline's characters. Children of the jumping character and the
			// target get mask 255, as does every character when disable is set; the rest get 4.
			for( int i = 0, l = _engine.currentTimeline.charactersCount; i < l; ++i )
			{
				var newChar = _engine.currentTimeline.characters[ i ];
				var newCharDisplay = _display.GetDisplayForElement( newChar ) as CharacterDisplay;

				if( newChar.parent == _jump.character )
				{
					_character2 = newCharDisplay;
				}

				if( newCharDisplay != null )
				{
					newCharDisplay.SetMask( newChar.parent == _jump.character || newChar == target || disable ? 255 : 4 );
				}
			}
		}
	}
}
