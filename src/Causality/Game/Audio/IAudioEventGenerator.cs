/*
 * Contract for objects that prepare an audio track and refresh its events from a timeline.
 */
using UnityEngine;

namespace Causality.Game.Audio
{
    public interface IAudioEventGenerator
    {
        void SetupAudio(AudioTimelineTrack track);

        void UpdateAudioEvents(Timeline timeline, AudioTimelineTrack track);
    }
}
