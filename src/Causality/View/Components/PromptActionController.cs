/*
 * Fades two on-screen prompts, one for navigating and one for confirming, and picks between them
 * by whether the game input controller has a selection. Setup subscribes to its direction events
 * and hides both prompts at once; OnDestroy unsubscribes. While showing, each direction change
 * cross-fades to the prompt that fits. All tweens use their sprite as id, so a new fade kills the
 * running one.
 */
using DG.Tweening;
using UnityEngine;

namespace Causality.View.Components 
{
	public class PromptActionController : MonoBehaviour
	{
		[SerializeField]
		private tk2dSprite _promptNavigate;

		[SerializeField]
		private tk2dSprite _promptConfirm;

		private Causality.IO.GameInputController _inputController;

		public bool IsShowing {get; private set;}

		public void Setup(Causality.IO.GameInputController inputController)
		{
			_inputController = inputController;			
			_inputController.EventDirectionSelected += HandleDirectionSelected;

			this.Hide(true);
		}

		protected void OnDestroy()
		{
			if(_inputController != null)
			{
				_inputController.EventDirectionSelected -= HandleDirectionSelected;
				_inputController = null;
			}
		}

		public void Show() 
		{
			if(IsShowing) return;

			// Only the matching prompt fades in; the other one is left as it is.
			if(_inputController.selected != null)
			{
				DOTween.Kill(_promptConfirm);
				DOTween.ToAlpha(() => _promptConfirm.color, x => _promptConfirm.color = x, 1f, 0.5f).SetEase(Ease.OutQuad).SetId(_promptConfirm);
			}
			else
			{
				DOTween.Kill(_promptNavigate);
				DOTween.ToAlpha(() => _promptNavigate.color, x => _promptNavigate.color = x, 1f, 0.5f).SetEase(Ease.OutQuad).SetId(_promptNavigate);
			}

			IsShowing = true;
		}

		private void HandleDirectionSelected(Causality.IO.GameInputController sender)
		{
			// While hidden, a direction change shows nothing and leaves a running fade-out alone.
			if(!IsShowing) return;

			DOTween.Kill(_promptConfirm);
			DOTween.Kill(_promptNavigate);

			// The incoming prompt fades in over 0.5 seconds and the outgoing one fades out faster,
			// over 0.25 seconds.
			if(IsShowing && sender.selected != null)
			{
				DOTween.ToAlpha(() => _promptConfirm.color, x => _promptConfirm.color = x, 1f, 0.5f).SetEase(Ease.OutQuad).SetId(_promptConfirm);
				DOTween.ToAlpha(() => _promptNavigate.color, x => _promptNavigate.color = x, 0f, 0.25f).SetEase(Ease.InQuad).SetId(_promptNavigate);
			}
			else if(IsShowing && sender.selected == null)
			{
				DOTween.ToAlpha(() => _promptConfirm.color, x => _promptConfirm.color = x, 0f, 0.25f).SetEase(Ease.InQuad).SetId(_promptConfirm);
				DOTween.ToAlpha(() => _promptNavigate.color, x => _promptNavigate.color = x, 1f, 0.5f).SetEase(Ease.OutQuad).SetId(_promptNavigate);
			}
		}

		/// <summary>
		/// Running fades are killed first; force then sets alpha at once, else the prompts fade out.
		/// </summary>
		public void Hide(bool force = false) {
			
			// Setup passes force so that both prompts start invisible, even though IsShowing is
			// already false.
			if(!IsShowing && !force) return;
			
			IsShowing = false;
			
			DOTween.Kill(_promptNavigate);
			DOTween.Kill(_promptConfirm);

			if(force)
			{
				_promptNavigate.color = _promptNavigate.color.SetAlpha(0f);
				_promptConfirm.color = _promptConfirm.color.SetAlpha(0f);
			}
			else
			{
				DOTween.ToAlpha(() => _promptNavigate.color, x => _promptNavigate.color = x, 0f, 0.3f).SetEase(Ease.InQuad).SetId(_promptNavigate);
				DOTween.ToAlpha(() => _promptConfirm.color, x => _promptConfirm.color = x, 0f, 0.3f).SetEase(Ease.InQuad).SetId(_promptConfirm);
			}
		}
	}
}
