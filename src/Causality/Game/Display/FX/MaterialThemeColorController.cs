/*
 * Blends a renderer's colour and tint properties between themeColor and alternativeColor by
 * blendAmount, in edit mode as well as in play. Update writes only when blendAmount differs from
 * the last value written. For that reason, Start and SetThemeColor reset the last value to -1,
 * which lies outside the 0..1 range, to force one write.
 */
using UnityEngine;

namespace Causality.Game.Display.FX
{
	[RequireComponent(typeof(Renderer))]
	[ExecuteInEditMode]
	public class MaterialThemeColorController : MonoBehaviour
	{
		public Color themeColor = new Color32(188, 217, 196, 255);
		public Color alternativeColor = new Color(1f, 1f, 1f, 1f);
		[Range(0,1)] public float blendAmount = 1f;

		private float		_lastBlendAmount = 0f;
		private Material	_material;

		//
		// Utils
		//

		public void SetThemeColor(Color c)
		{
			themeColor = c;
			_lastBlendAmount = -1f;
		}

		//
		// Events
		//

		protected void Start()
		{
			_lastBlendAmount = -1f;

			GetMaterial();
		}
		
		protected void Update()
		{
			if (blendAmount == _lastBlendAmount || _material == null)
			{
				return;
			}
			
			Color c = Color.Lerp(themeColor, alternativeColor, blendAmount);
			_material.SetColor(ShaderPropertyDefs.k_Color, c);
			_material.SetColor(ShaderPropertyDefs.k_TintColor, c);
			
			_lastBlendAmount = blendAmount;
		}

		protected void OnDestroy()
		{
			// Only the play-mode material is this object's own copy.
			if (Application.isPlaying && _material != null) Destroy(_material);
		}
		
		//
		// Private
		//
		private void GetMaterial()
		{		
			// Outside play mode the shared material is edited directly. In play mode
			// Renderer.material gives a per-object instance, which OnDestroy destroys.
			_material = Application.isEditor && !Application.isPlaying ? GetComponent<Renderer>().sharedMaterial : GetComponent<Renderer>().material;
		}
	}
}
