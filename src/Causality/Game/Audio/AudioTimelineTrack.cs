/*
 * Mixes audio clips placed at times on a timeline into one interleaved stream that can be read
 * sample by sample. `LoadClip` caches each clip's PCM data by key, `AddAudioEvent` places a cached
 * clip at a time, and `GetSampleAt` sums every placed clip that covers a position. A static lock
 * guards the event list, because `AudioTimeline` reads it from the audio thread while events are
 * cleared and added from elsewhere. Times and sample positions convert through `scale`,
 * `frequency` and `channels`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Causality.IO;
using Causality.Model;

namespace Causality.Game.Audio
{
    public class AudioTimelineTrack
    {
        public float length{get; private set;}
        public float scale{get; private set;}
        public int sampleCount{get; private set;}
        public int channels{get; private set;}
        public int frequency{get; private set;}

        /// <summary>
        /// Equals 1/scale for a non-zero length; for example, scale 2 gives 0.5.
        /// </summary>
        private float _invertScale;
        /// <summary>
        /// Static, so every track instance shares one lock.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// One cached clip placed at a start position. Equality uses the clip id and start only, so
        /// the same clip at the same position is kept once.
        /// </summary>
        private class AudioSample
        {
            private string _clipID;
            private int _start;
            private int _end;
            private float[] _data;

            public AudioSample(string clipID, int position, float[] data)
            {
                _clipID = clipID;
                _start = position;
                // The end is inclusive; for example, start 100 with 50 values gives end 149.
                _end = position + data.Length-1;
                _data = data;
            }

            public override int GetHashCode()
            {
                return _clipID.GetHashCode() + _start.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                AudioSample o = obj as AudioSample;
                if (o != null)
                {
                    return (o._clipID == _clipID) && (o._start == _start);
                }
                return false;
            }

            public float GetSampleAt(int samplePosition)
            {
                // Positions outside the clip contribute 0, so the track can sum every clip without
                // range checks.
                if (samplePosition < _start || samplePosition > _end)
                {
                    return 0;
                }
                else
                {
                    return _data[samplePosition - _start];
                }
            }
        }

        private List<AudioSample> _samples;
        /// <summary>
        /// Arrays here are shared by every AudioSample made from that key.
        /// </summary>
        private Dictionary<string, float[]> _dataCache;

        public AudioTimelineTrack(float length, float scale, int channels, int frequency)
        {
            this.channels = channels;
            this.frequency = frequency;

            _invertScale = length / (length * scale);
            this.scale = scale;
            this.length = length;
            // Example: length 2, scale 1, 44100 Hz and 2 channels gives 176400.
            this.sampleCount = ConvertTimeToSample(length);
            
            _samples = new List<AudioSample>();
            _dataCache = new Dictionary<string, float[]>();
        }

        public void LoadClip(string key, string group)
        {
            if (!_dataCache.ContainsKey(key))
            {
                AudioClip clip = Singleton<AudioController>.instance.GetAudioClip(key, group);
                // A missing clip caches nothing, and later AddAudioEvent calls for that key are
                // ignored.
                if (clip == null)
                {
                    return;
                }

                // Sized for interleaved data: frames times channels.
                float[] data = new float[clip.samples*clip.channels];
                clip.GetData(data, 0);
                
                _dataCache.Add(key, data);
            }
        }


        public void Dispose()
        {
            // After this, the list and cache are null, so any further call that uses them throws.
            _dataCache = null;
            _samples = null;
        }

        public void ClearEvents()
        {
            lock (lockObject)
            {
            _samples.Clear();
            }
        }

        public void AddAudioEvent(string key, float time)
        {
            // Keys that have not been loaded are dropped silently.
            if (!_dataCache.ContainsKey(key))
            {
                return;
            }

            AudioSample s = new AudioSample(key, ConvertTimeToSample(time), _dataCache[key]);
            
            lock (lockObject)
            {
            // Contains uses AudioSample.Equals, so a duplicate of the same key at the same start
            // is not added.
            if (!_samples.Contains(s))
            {
                _samples.Add(s);
            }
            }
        }

        public float GetSampleAt(int samplePosition)
        {
            lock (lockObject)
            {
            float value = 0;
            for (int i = 0, l = _samples.Count; i < l; i++)
            {
                AudioSample sample = _samples[i];
                if (sample != null)
                {
                    // Overlapping clips are added together without clamping.
                    value += sample.GetSampleAt(samplePosition);
                }
            }
            return value;
            }
        }



        public float ConvertSampleToTime(int samplePosition)
        {
            return (float)samplePosition/channels/frequency * _invertScale;
        }

        public int ConvertTimeToSample(float time)
        {
            // Rounds up to whole frames and then multiplies by channels, so the result is always
            // frame-aligned. Example: 0.5 s at scale 1, 44100 Hz and 2 channels gives 22050 × 2 =
            // 44100.
            return Mathf.CeilToInt(time * scale * frequency) * channels;
        }
    }
}
