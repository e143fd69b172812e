/*
 * A level-select arrow button that fades two sprites in and out together with DOTween and shows
 * one or the other depending on the input source. Setup must run before Show or Hide: it caches
 * the renderer, hides the object and subscribes to input-source changes, which OnDestroy undoes.
 * Show and Hide track _isShowing so that a repeated call does not restart the fade from
 * transparent. Hide deactivates the object only when its fade completes.
 */
using UnityEngine;

using DG.Tweening;

using Causality.IO;

namespace Causality.View.Components.LevelSelect
{
	public sealed class ComponentArrowButton : tk2dButton
	{
		[SerializeField]
		private tk2dSprite _spriteController;

		[SerializeField]
		private tk2dSprite _sprite;

		private bool _isShowing;

		private Renderer _spriteRenderer;

		public void Setup()
		{
			_isShowing = false;
			_spriteRenderer = _sprite.GetComponent<Renderer>();
			gameObject.SetActive(false);

			UIInputController.instance.EventInputSourceChanged += HandleInputSourceChanged;
			HandleInputSourceChanged(UIInputController.instance, UIInputController.instance.activeInputSource);
		}

		private void OnDestroy () {
			
			UIInputController.instance.EventInputSourceChanged -= HandleInputSourceChanged;
        }

		public void Toggle(bool show, Color c) 
		{
			if(show) Show(c);
			else     Hide();
		}

		public void Show(Color c) 
		{
			// The sprites start from transparent only when hidden, so a Show during a fade-out
			// tweens on from the current alpha instead of popping to zero.
			if(!_isShowing)
			{
				_sprite.color = c.SetAlpha(0f);
				_spriteController.color = c.SetAlpha(0f);
			}

			gameObject.SetActive(true);
			_isShowing = true;

			// Each tween uses its sprite as id, so killing by sprite stops a running fade before a
			// new one starts, including a Hide fade whose completion would deactivate the object.
			DOTween.Kill(_sprite);
            DOTween.Kill(_spriteController);
			DOTween.To(() => _sprite.color, x => _sprite.color = x, c, 0.25f).SetEase(Ease.OutQuad).SetId(_sprite);
            DOTween.To(() => _spriteController.color, x => _spriteController.color = x, c, 0.25f).SetEase(Ease.OutQuad).SetId(_spriteController);
        }

		public void Hide()
		{
			if(!_isShowing) return;
			
			_isShowing = false;

			Color c = _sprite.color.SetAlpha(0f);
			
			DOTween.Kill(_sprite);
            DOTween.Kill(_spriteController);
            DOTween.To(() => _sprite.color, x => _sprite.color = x, c, 0.25f).SetEase(Ease.InQuad).SetId(_sprite).OnComplete(HandleHideComplete);
            DOTween.To(() => _spriteController.color, x => _spriteController.color = x, c, 0.25f).SetEase(Ease.InQuad).SetId(_spriteController);
        }

		private void HandleHideComplete()
		{
			gameObject.SetActive(false);
		}
		
		private void HandleInputSourceChanged(UIInputController sender, InputSource inputSource)
		{
			// With a controller, this component and the plain sprite's renderer are disabled and
			// only the controller sprite shows; any other source gives the reverse.
			enabled = inputSource != InputSource.Controller;
			_spriteRenderer.enabled = inputSource != InputSource.Controller;
            _spriteController.gameObject.SetActive(inputSource == InputSource.Controller);
		}
	}
}
