/*
 * Tutorial prompt that shows how to drag time forwards or backwards, with a finger, mouse or
 * controller icon picked by input source and platform. Setup must run first: it subscribes to
 * input-source changes, resets to the up clip and hides the object. ShowDown and ShowUp pick a
 * clip and a trigger sprite, then reset the animation. They start a coroutine that waits out the
 * delay, fades the controller sprite in and plays the clip. Stop halts at once, or fades every
 * animation adapter and the sprite out and deactivates after 0.25 seconds.
 */
using System.Collections;

using UnityEngine;

using DG.Tweening;

using Causality.IO;
using Causality.Model.Data;

namespace Causality.View.Components
{
	public sealed class PromptTimeDrag : MonoBehaviour
	{
		private const string kClipNameDown      = "AnimationTutorialTimeControlDownNew";
		private const string kClipNameUp 		= "AnimationTutorialTimeControlUpNew";
		private const string kClipNameController = "AnimationTutorialTimeControlController";
		
		[SerializeField]
		private Transform _iconController;

		[SerializeField]
		private Transform _iconMouse;

		[SerializeField]
		private Transform _iconFinger;

		private Animation _animation;
		/// <summary>
		/// Refilled by each Reset; still null when Setup calls SetColor for the SkyGarden theme, so
		/// that call skips the adapters.
		/// </summary>
		private tk2dAnimationAdapter[] _adaptors;
		/// <summary>
		/// The pending show coroutine, cleared when it finishes or is stopped, so a new show or a
		/// Stop can halt it first.
		/// </summary>
		private Coroutine _routine;
		private tk2dSprite _spriteController;
		
		public bool IsShowing {get; private set;}

		public void Setup(ThemeVO theme)
		{
			IsShowing = false;
			_animation = GetComponent<Animation>();
			_spriteController = _iconController.GetComponent<tk2dSprite>();

			if(theme.name == ThemeName.SkyGarden) SetColor(new Color(0f, 0f, 0f, 1f));

			UIInputController.instance.EventInputSourceChanged += HandleInputSourceChanged;
			HandleInputSourceChanged(UIInputController.instance, UIInputController.instance.activeInputSource);

			Reset(kClipNameUp);
			gameObject.SetActive(false);
		}

		public void SetColor(Color color)
		{
			_iconFinger.GetComponent<tk2dSprite>().color = color;
			_iconMouse.GetComponent<tk2dSprite>().color = color;
			_spriteController.color = color;

			if(_adaptors != null)
			{
				for (int i = 0, l = _adaptors.Length; i < l; i++) 
				{
					_adaptors[i].Setup();
				}
			}			
		}

		private void OnDestroy () {
			
			UIInputController.instance.EventInputSourceChanged -= HandleInputSourceChanged;
        }

		public void ShowDown(float delay = 0f)
		{
            IsShowing = true;
			// ShowUp doesn't cancel the pending hide here; both methods still cancel it through
			// Reset.
			CancelInvoke("HandleHideTweenComplete");
            _spriteController.SetSprite("control_xb1_rt");

            if(_routine != null) StopCoroutine(_routine);

            // A controller uses one shared clip for both directions, and only the trigger sprite
            // differs.
            string clip        = UIInputController.instance.activeInputSource == InputSource.Controller ? kClipNameController : kClipNameDown;

			gameObject.SetActive(true);
			Reset(clip);
			
			_routine = StartCoroutine(RoutineShow(clip, delay));
		}

		public void ShowUp(float delay = 0f)
		{
            IsShowing = true;
            _spriteController.SetSprite("control_xb1_lt");

            if(_routine != null) StopCoroutine(_routine);

            string clip        = UIInputController.instance.activeInputSource == InputSource.Controller ? kClipNameController : kClipNameUp;

			gameObject.SetActive(true);
			Reset(clip);

			_routine = StartCoroutine(RoutineShow(clip, delay));
		}

		public void Stop(bool force = false)
		{
			// Does nothing unless showing, so a repeated Stop doesn't restart the fade.
			if(!IsShowing) return;
			
			IsShowing = false;
			_animation.Stop();

			if(force)
			{
				gameObject.SetActive(false);
			}
			else
			{
				// All adapter fades use this component as id, so Kill(this) here and in Reset
				// stops them together.
				DOTween.Kill(this);
				
				for (int i = 0, l = _adaptors.Length; i < l; i++) 
				{
					var adaptor = _adaptors[i];
					DOTween.ToAlpha(() => adaptor.color, x => adaptor.color = x, 0f, 0.25f).SetEase(Ease.InQuad).SetId(this);
				}

				DOTween.Kill(_spriteController);
				DOTween.ToAlpha(() => _spriteController.color, x => _spriteController.color = x, 0f, 0.25f).SetEase(Ease.InQuad).SetId(_spriteController);

				// Deactivation is timed to match the 0.25-second fades; a later Reset cancels it.
				Invoke("HandleHideTweenComplete", 0.25f);
			}

			// Stopping the coroutine keeps a delayed show from fading the sprite back in after
			// this Stop.
			if(_routine != null) StopCoroutine(_routine);
			_routine = null;
		}
		
		private void HandleInputSourceChanged(UIInputController sender, InputSource inputSource)
		{
			// Finger icon on mobile, mouse icon elsewhere, and neither while a controller is the
			// input source.
			_iconFinger.gameObject.SetActive(inputSource != InputSource.Controller && ApplicationController.platform == Platform.Mobile);
			_iconMouse.gameObject.SetActive(inputSource != InputSource.Controller && ApplicationController.platform != Platform.Mobile);
			_iconController.gameObject.SetActive(inputSource == InputSource.Controller);
		}

		private void HandleHideTweenComplete()
		{
			gameObject.SetActive(false);
		}

		private IEnumerator RoutineShow(string clip, float delay)
		{
			// The sprite is made transparent before the delay, so it stays hidden until the
			// fade-in starts.
			_spriteController.color = _spriteController.color.SetAlpha(0f);
			DOTween.Kill(_spriteController);

			if(delay > 0f) yield return new WaitForSeconds(delay);
			
			DOTween.ToAlpha(() => _spriteController.color, x => _spriteController.color = x, 1f, 0.25f).SetEase(Ease.OutQuad).SetId(_spriteController);
			
			UtilsAnimation.PlayForwards(_animation, clip);
			_routine = null;
		}

		private void Reset(string clip)
		{
			DOTween.Kill(this);
            DOTween.Kill(_spriteController);

			CancelInvoke("HandleHideTweenComplete");

			// Samples the clip at its start and stops, so the children sit at its first frame;
			// DoUpdate(true) then runs on each adapter found.
			UtilsAnimation.SampleAndHold(_animation, clip, 0f);
			_animation.Stop();

			_adaptors = GetComponentsInChildren<tk2dAnimationAdapter>();
			for (int i = 0, l = _adaptors.Length; i < l; i++) 
			{
				_adaptors[i].DoUpdate(true);
			}
		}
	}
}
