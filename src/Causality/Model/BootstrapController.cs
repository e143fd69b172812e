/*
 * Runs the startup sequence as a coroutine started from Awake. It installs a LocalDataService as
 * the application data provider, initialises it and waits for it and for localisation. It then
 * loads options, player and achievement data in that order before raising EventLoaded.
 */
using System.Collections;
using UnityEngine;
using Causality.Model.Services;

namespace Causality.Model
{
	public class BootstrapController : Singleton<BootstrapController>
	{
		public delegate void BootstrapControllerEvent(BootstrapController sender);
		public event BootstrapControllerEvent EventLoaded;

		public bool IsDone { get; private set; }

		public string error { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			StartCoroutine(RoutineLoad());
		}

		private IEnumerator RoutineLoad()
		{
			IGameDataProvider dataProvider = null;

			dataProvider = new LocalDataService();

			ApplicationController.SetDataProvider(dataProvider);
			dataProvider.Init();

			while (!dataProvider.IsInitialised)
			{
				yield return null;
			}

			// Wait for localisation data to be parsed before anything else as it may be required
			while (!Singleton<LocalisationController>.instance.IsLoaded)
			{
				yield return null;
			}

			Singleton<OptionsController>.instance.Load();
			Singleton<PlayerController>.instance.Load();
			// Achievements load after the player because their evaluation asks PlayerController
			// which levels are complete.
			Singleton<AchievementController>.instance.Load();

			yield return null;

			IsDone = true;
			error = null;

			if (EventLoaded != null)
			{
				EventLoaded(this);
			}
		}
	}
}
