/*
 * Plays a door's open and close animation in step with the timeline states and schedules the door
 * sounds on an audio track.
 */
using Causality.Game.Audio;
using Causality.Game.Elements;
using Causality.Game.States;
using UnityEngine;

namespace Causality.Game.Display.Elements
{
	public sealed class DoorDisplay : AbstractElementDisplay, IAudioEventGenerator
	{
		const string kClipOpen = "AnimationDoorOpen";
		const string kClipClose = "AnimationDoorClose";
		
		public void SetupAudio(AudioTimelineTrack track)
		{
			track.LoadClip("doorOpen", "Game");
			track.LoadClip("doorClose", "Game");
		}
		
		public override void Setup(AbstractElement element, FloorTile tile, GameDisplay display)
		{
			this.element = element;
			SetPosition(element.startX, element.startZ);
		}

		public override void LerpState(AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta)
		{
			DoorState currentState = current as DoorState;
			DoorState nextState = next as DoorState;

			if (nextState.open != currentState.open)
				SetAnimation(nextState.open, nextState.open ? delta : Mathf.Max(0f, delta - 0.5f) / 0.5f);
			else
				SetAnimation(nextState.open, 1f);
		}

		public void UpdateAudioEvents(Timeline timeline, AudioTimelineTrack track)
		{
			DoorState prevState = null;
			
			for (int i = 0; i < timeline.Count; i++)
			{
				Timeslot timeslot = timeline.GetSlotAt(i);
				DoorState state = timeslot.GetStateForElement(element) as DoorState;

				if (prevState == null)
					prevState = state;
				
				// The first slot is compared with itself and sounds nothing; openings are
				// scheduled a full slot early and closings 0.6 early.
				if (state.open && !prevState.open)
					track.AddAudioEvent("doorOpen", i - 1);
				else if (!state.open && prevState.open)
					track.AddAudioEvent("doorClose", i - 0.6f);
				
				prevState = state;
			}
		}

		void SetAnimation(bool enabled, float delta)
		{
			// An opening door samples the close clip backwards, so at delta 0.3 the close clip is
			// held at 0.7; a closing door does the same with the open clip.
			string clip = !enabled ? kClipOpen : kClipClose;
			
			UtilsAnimation.SampleAndHold(GetComponent<Animation>(), clip, 1f - delta);
		}
	}
}
