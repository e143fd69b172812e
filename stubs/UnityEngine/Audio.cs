// Stands in for Unity's audio (AudioSource, AudioClip, AudioSettings, UnityEngine.Audio.AudioMixer/AudioMixerGroup): holders that keep their settings; a source records what it plays and streams its filters; no sound is heard.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
		// A parameter never set reads as 0 (0 dB, full volume).
		public bool GetFloat(string name, out float value) { parameters.TryGetValue(name, out value); return true; }
	}

	public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples, channels = 1;
		// A placeholder clip holds silence.
		public bool GetData(float[] data, int offsetSamples) { System.Array.Clear(data, 0, data.Length); return true; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, playOnAwake = true;
		public AudioMixerGroup outputAudioMixerGroup;

		public readonly List<AudioClip> played = new List<AudioClip>();
		static readonly List<AudioSource> playing = new List<AudioSource>();
		static bool hooked;
		// Unity's default output is stereo.
		const int kChannels = 2;

		public void Play()
		{
			played.Add(clip);
			if (!playing.Contains(this)) playing.Add(this);
			if (!hooked) { hooked = true; EngineHost.AfterUpdate += Stream; }
		}
		public void PlayOneShot(AudioClip c, float volumeScale) { played.Add(c); }
		public void Stop() { playing.Remove(this); }

		// Once a frame, the frame's output values go through OnAudioFilterRead of the behaviours beside each playing source.
		static void Stream()
		{
			foreach (var s in playing.ToArray())
			{
				if (s == null) { playing.Remove(s); continue; }
				if (!s.isActiveAndEnabled) continue;
				var data = new float[Mathf.RoundToInt(Time.deltaTime * AudioSettings.outputSampleRate) * kChannels];
				foreach (var mb in s.GetComponents<MonoBehaviour>())
				{
					var m = mb.GetType().GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (m == null || !mb.isActiveAndEnabled) continue;
					try { m.Invoke(mb, new object[] { data, kChannels }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				}
			}
		}
	}

	public static class AudioSettings
	{
		public static int outputSampleRate { get { return 44100; } }
	}
}
