// Stands in for Unity's audio (AudioSource, AudioClip, AudioSettings, UnityEngine.Audio.AudioMixer/AudioMixerGroup): holders that keep their settings; a source records what it plays; no sound is heard.
using System.Collections.Generic;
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

		public void Play() { played.Add(clip); }
		public void PlayOneShot(AudioClip c, float volumeScale) { played.Add(c); }
		public void Stop() { }
	}

	public static class AudioSettings
	{
		public static int outputSampleRate { get { return 44100; } }
	}
}
