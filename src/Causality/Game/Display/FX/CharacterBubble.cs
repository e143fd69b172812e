//
//	Character display helper
//

using UnityEngine;

using Causality.Game.Display.Elements;
using Causality.Game.Elements;
using Causality.Game.Display;

namespace Causality.Game.Display.FX
{
	public class CharacterBubble : MonoBehaviour
	{
		[SerializeField] private Renderer _symbolCharacter;

		private CharacterDisplay	_display;
		private Vector3				_startScale;

		//
		// Setup
		//

		public void Setup(CharacterDisplay display)
		{
			// Captured once so UpdateDisplay scales relative to the object's own starting size.
			_startScale = transform.localScale;

			_display = display;

			CharacterGroup group = (display.element as CharacterElement).group;
			_symbolCharacter.material.mainTexture = GameDefs.GetSymbolForGroup(group);
			// Orange keeps its base group colour; every other group is brightened by 1.2.
			_symbolCharacter.material.color = (group == CharacterGroup.Orange) ? GameDefs.GetColorForGroup(group) : GameDefs.GetColorForGroup(group).SetBrightness(1.2f);
		}

		//
		// Update
		//

		public void UpdateDisplay(Transform lookAt)
		{
			Vector3 pos = _display.transform.position;
			// The bubble follows the character horizontally at a fixed height of 4.2.
			pos.y = 4.2f;

			transform.position = pos;
			// Shrinks to nothing as either the character's alpha or its teleportAlpha goes to
			// zero.
			transform.localScale = _startScale * _display.alpha * _display.teleportAlpha;
			// Copies lookAt's forward, so every bubble shares one facing.
			transform.rotation = Quaternion.LookRotation(lookAt.forward, Vector3.up);
		}
	}
}
