using System.Collections.Generic;
using Causality.Model.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Causality.Model.Services
{
	/// <summary>
	/// Keeps everything on this machine: data is stored as JSON in PlayerPrefs under its key, and
	/// unlocked achievement ids are kept in one list under kKeyAchievements. There is no account, so
	/// Authenticate always succeeds.
	/// </summary>
	public class LocalDataService : IGameDataProvider
	{
		private const string kKeyAchievements = "keyAchievements";

		public event DataProviderEvent EventInitialised;
		public event DataProviderEvent EventAuthenticated;

		public bool IsInitialised { get; private set; }
		public bool IsAuthenticated { get; private set; }

		private List<string> _unlocked;

		public void Init()
		{
			_unlocked = LoadData<List<string>>(kKeyAchievements);
			IsInitialised = true;

			if (EventInitialised != null)
			{
				EventInitialised(this);
			}
		}

		public void Authenticate(bool showUI)
		{
			IsAuthenticated = true;

			if (EventAuthenticated != null)
			{
				EventAuthenticated(this);
			}
		}

		public void SaveData(string key, object data)
		{
			PlayerPrefs.SetString(key, JsonConvert.SerializeObject(data));
			PlayerPrefs.Save();
		}

		/// <summary>
		/// A key never saved gives a new empty object.
		/// </summary>
		public T LoadData<T>(string key) where T : new()
		{
			return PlayerPrefs.HasKey(key) ? JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(key)) : new T();
		}

		public void UnlockAchievement(AchievementVO achievement)
		{
			if (!HasUnlockedAchievement(achievement))
			{
				_unlocked.Add(achievement.id);
				SaveData(kKeyAchievements, _unlocked);
			}
		}

		public bool HasUnlockedAchievement(AchievementVO achievement)
		{
			return _unlocked.Contains(achievement.id);
		}

		public void ResetAchievements()
		{
			_unlocked.Clear();
			SaveData(kKeyAchievements, _unlocked);
		}
	}
}
