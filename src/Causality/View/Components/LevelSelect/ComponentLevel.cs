/*
 * One level marker on the level-select screen. Setup fetches the level's data by id, finds named
 * child objects and colours the marker from its unlocked, complete and bonus state. It must run
 * before UpdateTransition or ToggleSelected, which use the cached transform state and children.
 * UpdateTransition raises and widens the marker as its set comes in. ToggleSelected plays sounds
 * and shows or hides the mask object either at once or after a delay through Invoke.
 */
using UnityEngine;

using DG.Tweening;

using Causality.View.Components;
using Causality.Model.Data;
using Causality.Model;

namespace Causality.View.Components.LevelSelect
{
	public sealed class ComponentLevel : MonoBehaviour
	{
		/// <summary>
		/// Key passed to DataController in Setup to fetch vo.
		/// </summary>
		public int id;
		
        private GameObject _masks;
		private Renderer _model;
		private Renderer _highlight;

        private tk2dTextMesh _textNumber;

		public BoxCollider boxCollider {get; private set;}

		public LevelVO vo {get; private set;}

        public Texture2D textureComplete;

        public void FadeInText()
        {
            // Finds the text child by name on each call instead of using _textNumber, so it does
            // not depend on Setup having run; Commit runs on every tween step so the mesh picks up
            // each new alpha.
            var text = transform.FindChild("TextNumber").GetComponent<tk2dTextMesh>();
            text.color = text.color.SetAlpha(0f);
            DOTween.Kill(text);
			DOTween.ToAlpha(() => text.color, x => text.color = x, 1f, 1f).SetEase(Ease.OutQuad).OnUpdate(text.Commit).SetId(text);
        }

		public void Setup(ThemeVO theme, LevelVO nextLevel)
		{
			vo 					= DataController.instance.GetLevelForID(id);
			boxCollider 		= GetComponent<BoxCollider>();
			_highlight          = transform.Find("BaseLight").GetComponent<Renderer>();
			_model              = transform.Find("TeleporterCentre").GetComponent<Renderer>();
            _masks              = transform.Find("Masks").gameObject;

            bool unlocked       = PlayerController.instance.IsUnlocked(vo);
            bool complete       = PlayerController.instance.HasCompleted(vo);

			_textNumber         = transform.Find("TextNumber").GetComponent<tk2dTextMesh>();
			// Locked levels show no number; unlocked ones show their zero-based set index plus one
			// in two digits, so index 4 shows "05".
			_textNumber.text    = (unlocked) ? (vo.setIndex+1).ToString("00") : string.Empty;

			// A locked level's collider is off, so it can't be hit.
			boxCollider.enabled = unlocked;

			Color c1, c2;
			c1 = new Color(0.3f, 0.3f, 0.3f, 1f);
            c2 = theme.colorLevelSelect;

            // c1 colours the centre model and c2 the base light and number; the default is a grey
            // centre and a theme-coloured light. Bonus levels ignore the theme: white light and
            // grey centre until complete, then a dark grey light and white centre. A completed
            // regular level swaps to a theme-coloured centre and a white light.
            if(vo.isBonus)
            {
                c2 = (complete) ? new Color(0.2f, 0.2f, 0.2f, 1f) : new Color(1f, 1f, 1f, 1f);
                c1 = (complete) ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1f);
            }
            else if(complete)
            {
                c2 = Color.white;
                c1 = theme.colorLevelSelect;
            }

            _textNumber.color = c2;
            _textNumber.Commit();

			_model.material.SetColor("_Color", c1);
			_highlight.material.SetColor("_Color", c2);
			
			if(complete && textureComplete != null) _model.material.mainTexture = textureComplete;

			// Unlocked markers turn toward upright; the next level snaps fully, and the others
			// move 80% of the way from their current rotation.
			if(unlocked) transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.identity, nextLevel == vo ? 1f : 0.8f);

            _masks.SetActive(false);
		}
		
		/// <summary>
		/// d runs from 0 to 1: at 0 the marker sits at y -1.5 with zero x and z scale, at 1 it sits
		/// at y 0 with full scale, and at 0.5 it is at y -0.75 with scale 0.5. The y scale is left
		/// alone.
		/// </summary>
		public void UpdateTransition(float d)
		{
			var p = transform.localPosition;
			p.y = Mathf.Lerp(-1.5f, 0f, d);
			transform.localPosition = p;

			var s = transform.localScale;
			s.x = s.z = Mathf.Lerp(0f, 1f, d);
			transform.localScale = s;
		}

		public void ToggleSelected(bool selected, bool delayMasks, bool keyboard)
		{
            // A pending show from a quick select would otherwise switch on the masks of a level
            // deselected since.
            CancelInvoke("ShowMasks");

            if(selected)
            {
                AudioController.instance.Play("levelPress", "Level Select");

                // Keyboard selection plays only the press sound; otherwise swoosh and particle
                // sounds follow, 0.25 seconds later when the masks are delayed.
                if(!keyboard)
				{
					AudioController.instance.Play("levelSwoosh", "Level Select", delayMasks ? 0.370f : 0.120f);
                	AudioController.instance.Play("levelParticles", "Level Select", delayMasks ? 0.420f : 0.170f);
				}

                // Stops a delayed hide from switching the masks off after this select.
                CancelInvoke("HideMasks");

				if(delayMasks) Invoke("ShowMasks", 0.416f);
				else ShowMasks();
            }
            else if(_masks.activeInHierarchy)
            {
				// Only reached while the masks are active; the delayed hide uses the same 0.416
				// seconds as the delayed show.
				if(delayMasks) Invoke("HideMasks",  0.416f);
				else HideMasks();
            }
		}

        private void ShowMasks()
        {
            _masks.SetActive(true);
        }

        private void HideMasks()
        {
            _masks.SetActive(false);
        }

	}
}
