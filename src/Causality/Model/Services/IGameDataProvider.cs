using Causality.Model.Data;

namespace Causality.Model.Services
{
	/// <summary>
	/// Saves and loads game data by key and keeps achievement unlocks. Init must run before the
	/// data calls; achievements are evaluated once the provider reports it is authenticated.
	/// </summary>
	public interface IGameDataProvider
	{
		event DataProviderEvent EventInitialised;
		event DataProviderEvent EventAuthenticated;

		bool IsInitialised { get; }
		bool IsAuthenticated { get; }

		void Init();
		void Authenticate(bool showUI);

		void SaveData(string key, object data);
		T LoadData<T>(string key) where T : new();

		void UnlockAchievement(AchievementVO achievement);
		bool HasUnlockedAchievement(AchievementVO achievement);
		void ResetAchievements();
	}
}
