/*
 * Plays a sample-addressed audio track through Unity's audio filter callback. A playhead,
 * `_samplePosition`, steps by `_sampleDir` for each output value, reading mixed values from the
 * track, and falls silent once it reaches `_targetPosition`. The transport calls (`Play`, `Pause`,
 * `Stop`, `SetSpeed` and `JumpTo`) reset the target, the direction and the AudioSource pitch.
 * `SetSpeed`, `JumpTo`, `Play` and `Pause` also kill any tween tagged with this object. `Setup`
 * must run first, because it fetches the AudioSource and creates the generator list; `SetTrack`
 * must then run before `time`, positioning or generator calls.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Causality.IO;

namespace Causality.Game.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioTimeline : MonoBehaviour
    {
        /// <summary>
        /// Set by SetTrack and read by every transport method; OnDestroy disposes it, so it must be
        /// set before the object is destroyed.
        /// </summary>
        public AudioTimelineTrack track{get; private set;}

        public int channels = 2;

        private AudioSource _source;

        /// <summary>
        /// Index into the track's interleaved data, so one step is one channel value rather than
        /// one frame.
        /// </summary>
        private int _samplePosition;
        /// <summary>
        /// -1, 0 or 1; added to the playhead for each value written in OnAudioFilterRead.
        /// </summary>
        private int _sampleDir;
        private int _targetPosition;
        /// <summary>
        /// Captured by Pause and restored by JumpTo when smoothPitch is set.
        /// </summary>
        private float _lastPitch;

        private GameEngine _engine;

        /// <summary>
        /// Upper bound on the pitch that SetSpeed can set.
        /// </summary>
        private float kMaxPitch = 6.0f;

        private IList<IAudioEventGenerator> _generators;

        /// <summary>
        /// Zeroes the playhead and target, so the filter outputs silence until a transport call
        /// moves the target.
        /// </summary>
        public void Setup(GameEngine engine)
        {
            _targetPosition = 0;
            _samplePosition = 0;
            _sampleDir = 0;

            _source = GetComponent<AudioSource>();
            _source.Play();
            _engine = engine;

            _generators = new List<IAudioEventGenerator>();
        }

        public void SetTrack(AudioTimelineTrack track, bool listenForEngineUpdates = true)
        {
            this.track = track;

            // Passing false removes the handler, so the track is then rebuilt only by explicit
            // UpdateAudio calls.
            if (_engine != null && listenForEngineUpdates)
            {
                _engine.EventUpdated += HandleEngineUpdated;
            }
            else if (_engine != null)
            {
                _engine.EventUpdated -= HandleEngineUpdated;
            }
        }

        public float time
        {
            get
            {
                // Example: with 2 channels, 44100 Hz and scale 1, sample 88200 gives 88200/2/44100
                // = 1.0 second.
                return track.ConvertSampleToTime(_samplePosition);
            }
        }

        public void AddAudioGenerator(IAudioEventGenerator ag)
        {
            // Passes the current track to the generator, so SetTrack must come first.
            ag.SetupAudio(track);
            _generators.Add(ag);
        }

        public void UpdateAudio()
        {
            // Events are rebuilt from scratch against the engine's current timeline on each
            // update.
            track.ClearEvents();

            for (int i = 0, l = _generators.Count; i < l; i++)
            {
                _generators[i].UpdateAudioEvents(_engine.currentTimeline, track);
            }
        }

        public void SetPosition(float position)
        {
            // Setting both to the same value parks the playhead, so nothing is output until a
            // transport call moves the target.
            _samplePosition = _targetPosition = track.ConvertTimeToSample(position);
        }

        public void SetSpeed(float speed)
        {
            // Example: a speed of -2 with scale 1 gives pitch 2, target 0 and direction -1. A
            // speed of exactly 0 counts as forward.
            speed *= track.scale;

            // Stops any JumpTo tween (tagged with this object) without completing it.
            DOTween.Kill(this, false);
            _source.pitch = Mathf.Min(kMaxPitch, Mathf.Abs(speed));
            _targetPosition = (speed >= 0) ? track.sampleCount : 0;
            _sampleDir = (speed >= 0) ? 1 : -1;
        }

        public void JumpTo(float position, float t, Ease ease=Ease.Linear, bool smoothPitch=false)
        {
            // Only the duration is scaled; position is converted to samples through the track.
            t *= track.scale;

            DOTween.Kill(this, false);
            _targetPosition = track.ConvertTimeToSample(position);
            // If the target equals the current position, the direction is -1, but the filter is
            // already silent at the target.
            _sampleDir = (_targetPosition > _samplePosition) ? 1 : -1;

            if (smoothPitch)
            {
                _source.pitch = _lastPitch;
            }
            else
            {
                // Example: the playhead is at 2 s and the jump goes to 5 s with t 1.5, giving
                // pitch 2. That is at least 1, so pitch stays 1 and a tween drives the playhead
                // over t. Jumping 1 s with t 2 gives pitch 0.5, and the filter moves the playhead
                // instead.
                float distance = Mathf.Abs(position - time);
                float pitch = distance/t;

                if (pitch >= 1)
                {
                    _source.pitch = 1;
                    // SetId(this) lets the DOTween.Kill(this) calls in the other transport methods
                    // stop this tween.
                    DOTween.To(()=>{return _samplePosition;}, x=>{_samplePosition = x;}, _targetPosition, t).SetId(this).SetEase(ease);
                }
                else
                {
                    _source.pitch = pitch;
                }
            }
        }

        public void Play(bool forwards)
        {
            DOTween.Kill(this, false);
            _source.pitch = 1;
            _targetPosition = (forwards) ? track.sampleCount : 0;
            _sampleDir = forwards ? 1 : -1;
        }

        public void Pause()
        {
            DOTween.Kill(this, false);
            // Pitch is saved before it is reset, so a later JumpTo with smoothPitch can restore
            // it.
            _lastPitch = _source.pitch;
            _source.pitch = 1;
            // Parking the target on the playhead makes the filter output silence from the next
            // buffer.
            _targetPosition = _samplePosition;
            _sampleDir = 0;
        }

        public void Stop()
        {
            _source.pitch = 1;
            // Rewinds to the start and parks there, so the output is silent.
            _samplePosition = 0;
            _targetPosition = 0;
            _sampleDir = 0;
        }


        #region MonoBehaviour

        void OnDestroy()
        {
            if (_engine != null)
            {
                _engine.EventUpdated -= HandleEngineUpdated;
            }

            _engine = null;

            // Requires a track to have been set, otherwise this throws.
            track.Dispose();
            track = null;
        }

        #endregion

        #region Event Handlers

        void HandleEngineUpdated (GameEngine sender)
        {
            UpdateAudio();
        }

        /// <summary>
        /// Runs on Unity's audio thread. Each element of data, including every channel of every
        /// frame, consumes one track value, so the track's interleaving must match the output's.
        /// </summary>
        void OnAudioFilterRead (float[] data, int channels)
        {
            for (int i = 0, l = data.Length; i < l; i++)
            {
                // Once the playhead reaches the target, the rest of the buffer is zeros.
                if (_samplePosition == _targetPosition)
                {
                    data[i] = 0;
                }
                else
                {
                    data[i] = track.GetSampleAt(_samplePosition);
                    // Clamped so the playhead stops at the track's ends; sampleCount, one past the
                    // end, is a target it reaches, and silence follows.
                    _samplePosition = Mathf.Clamp(_samplePosition + _sampleDir, 0, track.sampleCount);
                }
            }
        }

        #endregion

    }
}
