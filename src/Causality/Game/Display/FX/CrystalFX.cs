/*
 * Spins a shader rotation matrix on targetMaterial about Y by playhead times rotationSpeed
 * degrees, so the spin follows the playhead rather than frame time: playhead 45 at speed 2 gives
 * 90 degrees. SetDisplay only stores the display, which OnDestroy drops.
 */
using UnityEngine;

using Causality.Model;
using Causality.Model.Data;

using Causality.Game.Display;

namespace Causality.Game.Display.FX
{
	public class CrystalFX : AbstractGameDisplaySynced
	{
		public Material targetMaterial;
		public float rotationSpeed = 2.0f;

		private GameDisplay _display;

		public override void SetDisplay(GameDisplay display, ThemeVO theme)
		{
			_display = display;
		}

		protected void OnDestroy()
		{
			if (_display != null)
			{
				_display = null;
			}
		}

		//
		// Update
		//

		public override void OnDisplayUpdate(float playhead)
		{
			Quaternion rotation = Quaternion.Euler(0.0f, playhead * rotationSpeed, 0.0f);

			targetMaterial.SetMatrix(ShaderPropertyDefs.k_Rotation, Matrix4x4.TRS(GameDefs.vectorZero, rotation, new Vector3(1.0f, 1.0f, 1.0f)));
		}
	}
}
