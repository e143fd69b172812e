/*
 * Shows a prompt by playing its Animation forwards. Hides it by fading the Highlight adapter's
 * alpha to zero and deactivating the object 0.25 s later through Invoke. Setup must run first.
 * Reset rewinds the clip to its first frame and cancels any pending hide, and Show calls Reset so
 * a hide in progress can't switch the object off afterwards. A forced Hide skips the fade and
 * deactivates the object at once.
 */
using DG.Tweening;
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class PromptAction : MonoBehaviour
	{
		private Animation _animation;

		private tk2dAnimationAdapter _adapter;

		public bool IsShowing { get; private set; }

		public void Setup()
		{
			_animation = base.transform.GetComponent<Animation>();
			_adapter = base.transform.Find("Highlight").GetComponent<tk2dAnimationAdapter>();
			IsShowing = false;
			Reset();
			base.gameObject.SetActive(false);
		}

		public void Reset()
		{
			if (_animation != null)
			{
				_adapter.DOKill();
				CancelInvoke("HandleHideTweenComplete");
				UtilsAnimation.SampleAndHold(_animation, _animation.clip.name, 0f);
				_adapter.DoUpdate(true);
			}
		}

		public void Show()
		{
			IsShowing = true;
			base.gameObject.SetActive(true);
			Reset();
			UtilsAnimation.PlayForwards(_animation);
		}

		public void Hide(bool force = false)
		{
			if (IsShowing)
			{
				IsShowing = false;
				_animation.Stop();
				if (force)
				{
					base.gameObject.SetActive(false);
					return;
				}
				_adapter.DOKill();
				DOTween.ToAlpha(() => _adapter.color, delegate(Color x)
				{
					_adapter.color = x;
				}, 0f, 0.25f).SetEase(Ease.InQuad).SetId(_adapter);
				Invoke("HandleHideTweenComplete", 0.25f);
			}
		}

		private void HandleHideTweenComplete()
		{
			base.gameObject.SetActive(false);
		}
	}
}
