using UnityEngine;
using UView;
using DG.Tweening;

namespace Causality.View
{
	/// <summary>
	/// Dark backdrop that fades to 80% opacity behind other overlays.
	/// </summary>
	public sealed class OverlayFade : AbstractView
	{
		[SerializeField] tk2dSlicedSprite _spriteFade;

		protected override void OnShowStart(object data)
		{
			_spriteFade.color = _spriteFade.color.SetAlpha(0);
			DOTween.Kill(this);
			DOTween.ToAlpha(() => _spriteFade.color, x => _spriteFade.color = x, 0.8f, 0.3f)
				.SetEase(Ease.OutQuad)
				.OnComplete(OnShowComplete)
				.SetId(this);
			// Completes the show straight away rather than waiting for the tween, so the overlay
			// counts as shown while it is still fading in.
			OnShowComplete();
		}

		protected override void OnHideStart()
		{
			// fade handles it's own cleanup
			// Don't reset the colour of the sprite
			// if another overlay is going to replace it, will see a flicker.
			if (_controller.IsOverlayOpen<OverlayTransition>() || _controller.IsOverlayOpen<OverlayTransitionIris>()) {				
				// When a transition overlay follows, the sprite stays dark and only the hide is
				// completed after a delay.
				Invoke("OnHideComplete", 0.5f);
			} else {
				DOTween.Kill(this);
				DOTween.ToAlpha(() => _spriteFade.color, x => _spriteFade.color = x, 0, 0.3f)
					.SetEase(Ease.InQuad)
					.SetDelay(0.1f)
					.OnComplete(OnHideComplete)
					.SetId(this);
			}
		}
	}
}
