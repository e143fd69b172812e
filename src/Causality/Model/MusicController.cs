using DG.Tweening;
using UnityEngine;

namespace Causality.Model
{
	/// <summary>
	/// Plays looping music from AudioController's "Music" group on pooled sources routed to the
	/// music mixer group. Play cross-fades to a new key; playing the key already playing only fades
	/// it to the new volume. While rewinding, the music's pitch follows the timeline scroll speed
	/// (negative plays it backwards). The tesseract on the level select has its own looping hum.
	/// </summary>
	public class MusicController : Singleton<MusicController>
	{
		private const string kMusicGroup = "Music";
		private const string kTesseractKey = "tesseract";
		private const float kRewindPitchScale = 2.0f;
		private const float kTesseractFade = 1.0f;

		private AudioSource _source;
		private string _key;
		private AudioSource _sourceTesseract;

		public bool IsRewindActive { get; private set; }

		public void Play(string key, float fadeOut, float fadeIn, float delay, float volume)
		{
			if (_source != null && key == _key)
			{
				Fade(_source, volume, fadeIn, 0.0f, false);
				return;
			}

			if (_source != null)
			{
				Fade(_source, 0.0f, fadeOut, 0.0f, true);
			}

			_key = key;
			_source = StartLoop(key, volume, fadeIn, delay);
		}

		public void StartRewind(float speed, float playhead)
		{
			IsRewindActive = true;

			if (_source != null)
			{
				_source.pitch = Mathf.Clamp(speed * kRewindPitchScale, -kRewindPitchScale, kRewindPitchScale);
			}
		}

		public void StopRewind()
		{
			IsRewindActive = false;

			if (_source != null)
			{
				_source.pitch = 1.0f;
			}
		}

		public void StartTesseract()
		{
			if (_sourceTesseract == null)
			{
				_sourceTesseract = StartLoop(kTesseractKey, 1.0f, kTesseractFade, 0.0f);
			}
		}

		public void StopTesseract()
		{
			if (_sourceTesseract != null)
			{
				Fade(_sourceTesseract, 0.0f, kTesseractFade, 0.0f, true);
				_sourceTesseract = null;
			}
		}

		/// <summary>
		/// Starts the clip silent and fades it in after the delay.
		/// </summary>
		private AudioSource StartLoop(string key, float volume, float fadeIn, float delay)
		{
			AudioSource source = AudioController.instance.GetAudioSource();
			source.outputAudioMixerGroup = AudioController.instance.musicGroup;
			source.clip = AudioController.instance.GetAudioClip(key, kMusicGroup);
			source.loop = true;
			source.volume = 0.0f;
			source.Play();

			Fade(source, volume, fadeIn, delay, false);

			return source;
		}

		/// <summary>
		/// Replaces any fade running on the source; release hands the source back to the pool once
		/// it is silent.
		/// </summary>
		private void Fade(AudioSource source, float volume, float time, float delay, bool release)
		{
			DOTween.Kill(source);
			DOTween.To(() => source.volume, x => source.volume = x, volume, time)
				.SetDelay(delay)
				.SetId(source)
				.OnComplete(() =>
				{
					if (release)
					{
						AudioController.instance.ReleaseAudioSource(source);
					}
				});
		}
	}
}
