using System.Collections;
using Causality.Model;
using Causality.Model.Data;
using UnityEngine;
using UView;

namespace Causality.View
{
	/// <summary>
	/// The first location. It waits until BootstrapController has loaded the services and saved
	/// state, then fades through white to the level select, which plays the title intro when it
	/// comes from here.
	/// </summary>
	public sealed class ViewStartup : AbstractView
	{
		protected override void OnShowStart(object data)
		{
			StartCoroutine(RoutineStart());
		}

		private IEnumerator RoutineStart()
		{
			while (!Singleton<BootstrapController>.instance.IsDone)
			{
				yield return null;
			}

			OnShowComplete();

			OpenOverlay<OverlayTransition>(TransitionVO.InAndOut<ViewLevelSelect>(null, fadeColor: Color.white));
		}
	}
}
