/*
 * Plays back pre-captured particle frames on a paused ParticleSystem, choosing the frame from a
 * time value instead of simulating. Update maps time to a frame index and pushes that frame's
 * particles into the system. Time can be set directly, through the frame setter, or from a
 * timeline playhead. Setup has to run first to stop the system, build the particle array and draw
 * frame 0.
 */
using UnityEngine;
#pragma warning disable 0649

namespace Causality.Game.Display.Tools
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(ParticleSystem))]
    [System.Serializable]
    public class CapturedParticleSystem : MonoBehaviour
    {
        public bool looping = true;
        public bool syncWithTimeline = true;
        public float time;
        /// <summary>
        /// Length of the external timeline that UpdateToTimeline maps onto the data's duration.
        /// </summary>
        public float timelineDuration = 1.0f;
        public float startOffset;
        public Color colorOverride = new Color32(255,255,255,255);
        public CapturedFrame.ColorOverrideMode colorOverrideMode;

        private ParticleSystem _system;
        private ParticleSystem.Particle[] _particleCache;
        [SerializeField] private CapturedParticleSystemData _data;
        /// <summary>
        /// Time drawn last; Update skips redrawing while it is unchanged during play.
        /// </summary>
        private float _lastTime;
        private int _frame;
        private bool _isPlaying;

        public CapturedParticleSystemData data
        {
            get { return _data; }
            set
            {
                _data = value;
                if (_data != null)
                {
                    // The array is rebuilt only when the required length changes.
                    if (_particleCache == null || _particleCache.Length != _data.maxParticleArrayLength)
                    {
                        CreateParticleCache();
                    }
                    if (_system != null)
                    {
                        var main = _system.main;
                        main.maxParticles = _data.maxParticleArrayLength;
                    }
                    // New data is drawn on the next Update even when the time is unchanged.
                    _lastTime = -1f;
                }
            }
        }

        public bool IsSetup { get; private set; }

        public int frame
        {
            get { return _frame; }
            set
            {
                int frames = data.frames.Length;
                // Sets time rather than _frame, so the change shows on the next Update. Example:
                // 31 frames, looping, value 40 gives 9 and a time of duration × 9/30; without
                // looping the value is clamped to 30.
                int newFrame = Mathf.Clamp(looping ? value % frames : value, 0, frames - 1);
                if (newFrame == _frame)return;
                float normTime = (float) newFrame/(frames - 1);
                time = data.duration*normTime;
            }
        }

        protected void Awake()
        {
            if (Application.isPlaying)
            {
                Setup();
            }
        }

        public void Setup()
        {
            if (IsSetup) return;
            SetupSystem();
            Reset();
            CreateParticleCache();
            time = syncWithTimeline ? startOffset : 0f;
            // Draws the first frame at once, without waiting for an Update.
            Render(0);
            IsSetup = true;
        }

        public void Reset()
        {
            // The editor's Reset hook can come before Setup has found the system.
            if (_system == null) return;
            _system.Stop();
            _system.Clear();
            _system.time = 0f;
            var main = _system.main;
            // A simulation speed of zero, together with Pause in Render, keeps the system from
            // moving the particles that are set in directly.
            main.simulationSpeed = 0f;
            main.loop = true;
        }

        public void SetColorOverride(CapturedFrame.ColorOverrideMode mode, Color color)
        {
            colorOverrideMode = mode;
            colorOverride = color;
            // Redraws straight away, because during play Update skips frames whose time has not
            // changed.
            Render(_frame);
        }

        public void UpdateToTimeline(float playhead)
        {
            if (syncWithTimeline && data != null)
            {
                // Example: a timeline of 4, a start offset of 1 and a playhead of 5 give 6 % 4 =
                // 2, so time becomes half the data's duration.
                float offset = (playhead + startOffset)%timelineDuration;
                time = data.duration*(offset/timelineDuration);
            }
        }

        protected void Update()
        {
            if (data == null)return;
            // Looping wraps the time into the duration, and otherwise the time is clamped to it.
            float newTime = Mathf.Clamp(looping ? time%data.duration : time, 0, data.duration);
            // In the editor, every Update redraws, so edits to the data or colours show up
            // immediately.
            if (Mathf.Abs(newTime - _lastTime) <= Mathf.Epsilon && Application.isPlaying)
            {
                return;
            }
            float normTime = newTime/data.duration;
            // Example: 31 frames, duration 2, looping time 2.6 gives 0.6, normalised 0.3, and
            // frame round(30 × 0.3) = 9.
            _frame = Mathf.RoundToInt((data.frames.Length - 1)*normTime);
            Render(_frame);
            _lastTime = newTime;
        }

        private void SetupSystem()
        {
            _frame = 0;
            _system = GetComponent<ParticleSystem>();
            _system.Stop();
            _system.Clear();
            _system.time = 0f;
            var main = _system.main;
            main.playOnAwake = false;
            if (_data != null)
            {
                main.maxParticles = _data.maxParticleArrayLength;
            }
        }

        private void CreateParticleCache()
        {
            if (_data == null)return;
            _particleCache = new ParticleSystem.Particle[_data.maxParticleArrayLength];
        }

        private void Render(int frame)
        {
            if (_system == null || data == null || _particleCache == null)return;

            CapturedFrame capturedFrame = data.frames[frame];
            ParticleSystem.Particle[] particles = null;
            if (colorOverrideMode == CapturedFrame.ColorOverrideMode.None)
            {
                particles = CapturedFrame.GetParticles(capturedFrame, _particleCache);
            }
            else
            {
                particles = CapturedFrame.GetParticles(capturedFrame, _particleCache, colorOverride, colorOverrideMode);
            }
            // Passes the full array length, so the padding particles from CapturedFrame are set
            // too.
            _system.SetParticles(particles, particles.Length);
            _system.Pause();
        }
    }

    [System.Serializable]
    public class CapturedParticleSystemData : ScriptableObject
    {
        public float duration;
        public int fps;
        public CapturedFrame[] frames;
        public int maxParticleArrayLength;
    }
}
