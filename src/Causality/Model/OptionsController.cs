using UnityEngine;

namespace Causality.Model
{
	/// <summary>
	/// Player options kept in PlayerPrefs under the ApplicationDefs keys. Load reads them and pushes
	/// the language and volumes into LocalisationController and AudioController; each setter saves at
	/// once. AllLevelsUnlocked is a debug switch that is only ever set by hand in the prefs.
	/// </summary>
	public class OptionsController : Singleton<OptionsController>
	{
		public delegate void OptionsControllerEvent(OptionsController sender);
		public event OptionsControllerEvent EventColorBlindMode;

		private bool _colorBlindMode;

		public bool AllLevelsUnlocked { get; private set; }

		public bool ColorBlindMode
		{
			get { return _colorBlindMode; }
			set
			{
				if (value == _colorBlindMode)
				{
					return;
				}

				_colorBlindMode = value;
				PlayerPrefs.SetInt(ApplicationDefs.KEY_OPTION_COLOR_BLIND_MODE, value ? 1 : 0);
				PlayerPrefs.Save();

				if (EventColorBlindMode != null)
				{
					EventColorBlindMode(this);
				}
			}
		}

		public string CurrentLanguage
		{
			get { return LocalisationController.instance.currentLanguage; }
			set
			{
				LocalisationController.instance.currentLanguage = value;
				PlayerPrefs.SetString(ApplicationDefs.KEY_LANGUAGE_CODE, LocalisationController.instance.currentLanguage);
				PlayerPrefs.Save();
			}
		}

		public float SFXVolume
		{
			get { return AudioController.instance.SFXVolume; }
			set
			{
				AudioController.instance.SFXVolume = value;
				PlayerPrefs.SetFloat(ApplicationDefs.KEY_AUDIO_SFX, value);
				PlayerPrefs.Save();
			}
		}

		public float MusicVolume
		{
			get { return AudioController.instance.MusicVolume; }
			set
			{
				AudioController.instance.MusicVolume = value;
				PlayerPrefs.SetFloat(ApplicationDefs.KEY_AUDIO_MUSIC, value);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Options never saved keep their defaults: off, the first language, the mixer's volumes.
		/// </summary>
		public void Load()
		{
			AllLevelsUnlocked = PlayerPrefs.GetInt(ApplicationDefs.KEY_DEBUG_UNLOCK_ALL) == 1;
			_colorBlindMode = PlayerPrefs.GetInt(ApplicationDefs.KEY_OPTION_COLOR_BLIND_MODE) == 1;

			if (PlayerPrefs.HasKey(ApplicationDefs.KEY_LANGUAGE_CODE))
			{
				LocalisationController.instance.currentLanguage = PlayerPrefs.GetString(ApplicationDefs.KEY_LANGUAGE_CODE);
			}

			if (PlayerPrefs.HasKey(ApplicationDefs.KEY_AUDIO_SFX))
			{
				AudioController.instance.SFXVolume = PlayerPrefs.GetFloat(ApplicationDefs.KEY_AUDIO_SFX);
			}

			if (PlayerPrefs.HasKey(ApplicationDefs.KEY_AUDIO_MUSIC))
			{
				AudioController.instance.MusicVolume = PlayerPrefs.GetFloat(ApplicationDefs.KEY_AUDIO_MUSIC);
			}
		}
	}
}
