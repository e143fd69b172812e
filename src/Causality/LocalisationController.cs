using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Causality
{
	/// <summary>
	/// Loads the strings file (Resources "Data/Strings", JSON: the language codes in menu order and,
	/// per key, its text in each language) on Awake. The first language is current until another is
	/// chosen; a key missing in a language falls back to the first language, then to the key itself.
	/// </summary>
	public class LocalisationController : Singleton<LocalisationController>
	{
		private class StringsFile
		{
			public string[] languages;
			public Dictionary<string, Dictionary<string, string>> strings;
		}

		public delegate void LocalisationControllerEvent(LocalisationController sender, string currentLanguage);
		public event LocalisationControllerEvent EventLanguageChanged;

		private const string kStringsPath = "Data/Strings";

		private StringsFile _file;
		private string _currentLanguage;

		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Setting a language that is not supported keeps the current one.
		/// </summary>
		public string currentLanguage
		{
			get { return _currentLanguage; }
			set
			{
				if (value == _currentLanguage || System.Array.IndexOf(_file.languages, value) < 0)
				{
					return;
				}

				_currentLanguage = value;

				if (EventLanguageChanged != null)
				{
					EventLanguageChanged(this, _currentLanguage);
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();

			_file = JsonConvert.DeserializeObject<StringsFile>(Resources.Load<TextAsset>(kStringsPath).text);
			_currentLanguage = _file.languages[0];
			IsLoaded = true;
		}

		public string[] GetSupportedLanguages()
		{
			return _file.languages;
		}

		public string GetString(string key)
		{
			return GetString(key, _currentLanguage);
		}

		public string GetString(string key, string language)
		{
			Dictionary<string, string> texts;
			string text;

			if (key == null || !_file.strings.TryGetValue(key, out texts))
			{
				return key;
			}

			if (texts.TryGetValue(language, out text) || texts.TryGetValue(_file.languages[0], out text))
			{
				return text;
			}

			return key;
		}
	}
}
