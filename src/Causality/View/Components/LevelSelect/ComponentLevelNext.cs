/*
 * Marks the next level to play with a light column and two particle systems tinted from the theme.
 * Setup finds the children and colours them. Until it runs, Update does nothing; afterwards both
 * systems follow the game clock every frame.
 */
using UnityEngine;

using Causality.Game.Display.Tools;
using Causality.Model.Data;

namespace Causality.View.Components.LevelSelect
{
	public sealed class ComponentLevelNext : MonoBehaviour
	{
		private CapturedParticleSystem _system1;
		private CapturedParticleSystem _system2;
		private Transform _light;
		
		public void Setup(ThemeVO theme)
		{
			_light        = transform.Find("LightColumn");
			_system1 	  = transform.Find("Particle System Idle").GetComponent<CapturedParticleSystem>();
			_system2 	  = transform.Find("Particle System Beads").GetComponent<CapturedParticleSystem>();
			
			_system1.GetComponent<ParticleSystemRenderer>().material.SetColor("_Color", theme.colorLevelSelect.SetAlpha(0.8f));
			_system2.colorOverride = theme.colorLevelSelect;
			_light.rotation = Quaternion.identity;
		}

		private void Update()
		{
			if(_system1 != null)
			{
				_system1.time     = Time.time;
				_system2.time     = Time.time;
			}
		}
	}
}
