/*
 * Plays sound effects through one shared one-shot AudioSource routed to the SFX mixer group, using
 * a coroutine for any delay. Clips come from named AudioLibraryGroup objects that Awake indexes by
 * name. A lookup without a known group falls back to the first group. The class also lends pooled
 * AudioSources to callers, who give them back with ReleaseAudioSource. It exposes mixer volumes
 * converted between linear 0 to 1 values and decibels.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

namespace Causality.Model
{
	public class AudioController : Singleton<AudioController>
	{
		[SerializeField]
		private AudioMixer _audioMixer;
		[SerializeField]
		private AudioMixerGroup _musicGroup;
		[SerializeField]
		private AudioMixerGroup _sfxGroup;
		[SerializeField]
		private int _audioSourceCacheSize = 10;
		[SerializeField]
		private List<AudioLibraryGroup> _audioGroups = new List<AudioLibraryGroup>();

		private AudioSource _sourceOneShot;
		private Queue<AudioSource> _sourcePool;
		private Dictionary<string, AudioLibraryGroup> _audioGroupLookup;

		protected override void Awake()
		{
			base.Awake();

			_sourceOneShot = CreateAudioSource("AudioSource OneShot");
			_sourceOneShot.outputAudioMixerGroup = _sfxGroup;
			_sourcePool = new Queue<AudioSource>();
			// Creates _audioSourceCacheSize sources in advance as children of this object;
			// GetAudioSource makes more when the pool is empty.
			for (int i = 0; i < _audioSourceCacheSize; i++)
			{
				_sourcePool.Enqueue(CreateAudioSource(string.Format("AudioSource ({0})", i)));
			}

			_audioGroupLookup = new Dictionary<string, AudioLibraryGroup>();
			for (int i = 0; i < _audioGroups.Count; i++)
			{
				AudioLibraryGroup group = _audioGroups[i];
				group.Setup();
				// Dictionary.Add throws on a duplicate group name, and AddGroup behaves the same
				// way.
				_audioGroupLookup.Add(group.name, group);
			}
		}

		public AudioMixerGroup sfxGroup { get { return _sfxGroup; } }

		public AudioMixerGroup musicGroup { get { return _musicGroup; } }

		public float MasterVolume
		{
			get
			{
				// Each volume getter returns -1 when no mixer is assigned, and the setters then do
				// nothing. The names passed to GetFloat and SetFloat must match parameters exposed
				// on the mixer.
				if (_audioMixer == null) return -1;
				float volume;
				_audioMixer.GetFloat("MasterVolume", out volume);
				return DBToLinear(volume);
			}
			set
			{
				if (_audioMixer == null) return;
				_audioMixer.SetFloat("MasterVolume", LinearToDB(value));
			}
		}

		public float SFXVolume
		{
			get
			{
				if (_audioMixer == null) return -1;
				float volume;
				_audioMixer.GetFloat("SFXVolume", out volume);
				return DBToLinear(volume);
			}
			set
			{
				if (_audioMixer == null) return;
				_audioMixer.SetFloat("SFXVolume", LinearToDB(value));
			}
		}

		public float MusicVolume
		{
			get
			{
				if (_audioMixer == null) return -1;
				float volume;
				_audioMixer.GetFloat("MusicVolume", out volume);
				return DBToLinear(volume);
			}
			set
			{
				if (_audioMixer == null) return;
				_audioMixer.SetFloat("MusicVolume", LinearToDB(value));
			}
		}

		public void PlayRandom(string groupName, float delay = 0, float volumeScale = 1, bool excludeLast = true)
		{
			AudioLibraryGroup group = GetGroup(groupName);

			// Unlike GetAudioClip, a null or unknown group name throws here instead of falling
			// back.
			if (group == null)
			{
				throw new UnityException(string.Format("Audio group not found: {0}", groupName));
			}

			AudioClip clip = group.GetRandom(excludeLast);
			Play(clip, delay, volumeScale);
		}

		public void Play(string key, string groupName = null, float delay = 0, float volumeScale = 1)
		{
			AudioClip clip = GetAudioClip(key, groupName);

			if (clip == null)
			{
				return;
			}

			StartCoroutine(RoutinePlay(clip, delay, volumeScale));
		}

		public void Play(AudioClip clip, float delay = 0, float volumeScale = 1)
		{
			if (clip == null)
			{
				return;
			}

			StartCoroutine(RoutinePlay(clip, delay, volumeScale));
		}

		private IEnumerator RoutinePlay(AudioClip clip, float delay, float volumeScale)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}

			// Every clip plays on the one shared source, so overlapping clips mix instead of
			// cutting each other off.
			_sourceOneShot.PlayOneShot(clip, volumeScale);
		}
			
		public void AddGroup(AudioLibraryGroup group)
		{
			_audioGroups.Add(group);
			_audioGroupLookup.Add(group.name, group);
		}

		public AudioLibraryGroup GetGroup(string groupName)
		{
			if (groupName != null && _audioGroupLookup.ContainsKey(groupName))
			{
				return _audioGroupLookup[groupName];
			}
			return null;
		}

		public AudioClip GetAudioClip(string key, string groupName = null)
		{
			AudioLibraryGroup group = GetGroup(groupName);

			if (group == null)
			{
				// A null or unknown name uses the first configured group, and only an empty group
				// list throws.
				if (_audioGroups.Count > 0)
				{
					group = _audioGroups[0];
				}
				else
				{
					throw new UnityException(string.Format("Audio group not found: {0}", groupName));
				}
			}
			return group.GetAudioClip(key);
		}

		public AudioSource GetAudioSource()
		{
			AudioSource source;

			if (_sourcePool.Count > 0)
			{
				source = _sourcePool.Dequeue();
			}
			else
			{
				source = CreateAudioSource("AudioSource");
			}

			// Settings are reset on every loan because a reused source keeps whatever the previous
			// borrower left on it, including its mixer group.
			source.outputAudioMixerGroup = null;
			source.volume = 1;
			source.playOnAwake = false;
			source.loop = false;
			// The suffix marks the GameObject while the source is lent out, and ReleaseAudioSource
			// removes it.
			source.name += " (Allocated)";

			return source;
		}

		public void ReleaseAudioSource(AudioSource source)
		{
			source.Stop();
			source.clip = null;
			source.name = source.name.Replace(" (Allocated)", string.Empty);
			// Sources created beyond the initial count stay in the pool after release, so the pool
			// grows to match peak demand.
			_sourcePool.Enqueue(source);
		}

		private AudioSource CreateAudioSource(string name)
		{
			GameObject gameObject = new GameObject(name);
			gameObject.transform.SetParent(transform, false);
			AudioSource source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			return source;
		}

		public static float LinearToDB(float linear)
		{
			float dB;

			// Example: 0.5 gives about -6.02 dB. Zero or negative input maps to -144 dB instead of
			// the negative infinity that Log10 would produce.
			if (linear > 0)
			{
				dB = 20 * Mathf.Log10(linear);
			}
			else
			{
				dB = -144.0f;
			}

			return dB;
		}

		public static float DBToLinear(float dB)
		{
			// This is the inverse of LinearToDB, clamped so any gain above 0 dB reads back as 1.
			// -144 dB gives about 6e-8.
			float linear = Mathf.Clamp01(Mathf.Pow(10.0f, dB / 20.0f));
			return linear;
		}
	}
}
