/*
 * Drives the time-direction indicator, which has two parts: a rewind or fast-forward arrow over a
 * background mask, and a clock. The arrow fades in and slides toward the side time is flowing. The
 * clock's animation frame and hand angle follow a progress value clamped to 0..1. Setup should run
 * first to reset the clock animator and hide the arrow. SetColor then assigns base colors, leaving
 * the arrow and its mask transparent so ShowRewind can fade them in. Each tween is tagged with its
 * sprite or this component as id, so a new show or hide call kills the running tween on that
 * target first.
 */
using System.Linq;
using UnityEngine;

using Causality.Model;
using Causality.View.Components;
using DG.Tweening;

namespace Causality.View.Components {
	public sealed class ComponentTimeDirection : MonoBehaviour {
		#region Variables (Unity)
		[SerializeField] tk2dSprite _spriteRewind;
		[SerializeField] tk2dSprite _spriteClock;
		[SerializeField] tk2dSprite _spriteClockOutline;
		[SerializeField] tk2dSpriteAnimator _spriteClockAnimator;
		[SerializeField] tk2dSprite _spriteHand;
		[SerializeField] tk2dSprite _spriteHand2;
		[SerializeField] tk2dSprite _maskRewind;
		[SerializeField] tk2dSprite _maskOutline;

		#endregion

		#region Variables (Private)
		bool _showingRewind;
		int _lastDir;
		/// <summary>
		/// Overall clock opacity multiplier applied by the clockAlpha setter; starts fully opaque.
		/// </summary>
		float _clockAlpha = 1f;
		#endregion

		#region API
		public float clockAlpha {
			get {
				return _clockAlpha;
			}
			set {
				_clockAlpha = value;

				_spriteHand2.color = _spriteHand2.color.SetAlpha(_clockAlpha);
				_spriteHand.color = _spriteHand.color.SetAlpha(_clockAlpha);
				// The clock face keeps its quarter opacity from SetColor, scaled by the overall
				// alpha; e.g. clockAlpha 0.5 gives 0.125.
				_spriteClock.color = _spriteClock.color.SetAlpha(0.25f * _clockAlpha);
				_spriteClockOutline.color = _spriteClockOutline.color.SetAlpha(_clockAlpha);
				_maskOutline.color = _maskOutline.color.SetAlpha(_clockAlpha);
			}
		}

		public void Setup() {
			_spriteClockAnimator.SetFrame(0);
			_spriteClockAnimator.gameObject.SetActive(false);
			_spriteRewind.gameObject.SetActive(false);
		}

		public void SetColor(Color gui, Color bg) {
			_spriteHand2.color = gui.SetAlpha(1f);
			_spriteHand.color = gui.SetAlpha(1f);
			// Arrow and mask start transparent; ShowRewind fades both to 1.
			_spriteRewind.color = gui.SetAlpha(0f);
			_spriteClock.color = gui.SetAlpha(0.25f);
			_spriteClockOutline.color = gui.SetAlpha(1);
			_maskRewind.color = bg.SetAlpha(0f);
			_maskOutline.color = bg.SetAlpha(1f);
		}

		/// <summary>
		/// Convenience API for the common use case of rewinding and fastforwards
		/// </summary>
		/// <param name="delta">Direction of the time flow, negative or positive value expected</param>
		public void ShowRewind(float delta, float timeDelta) {
			// Any non-negative delta, zero included, counts as forward (1); only a negative delta
			// gives -1.
			int rd = delta < 0 ? -1 : 1;
			// First call while hidden: the arrow is placed 30 units toward the flow side, slides
			// to 50 and fades in over 0.25s, with the mask fading 0.1s later.
			if (_showingRewind == false) {
				_showingRewind = true;
				_spriteRewind.gameObject.SetActive(true);
				_spriteClockOutline.gameObject.SetActive(true);
				var position = _spriteRewind.transform.localPosition;
				position.x = delta >= 0 ? 30 : -30;
				_spriteRewind.transform.localPosition = position;

				// Stops any running hide fade so it cannot fight the new fade-in.
				DOTween.Kill(_spriteRewind, false);
				DOTween.Kill(_maskRewind, false);

				DOTween.ToAlpha(() => _spriteRewind.color, x => _spriteRewind.color = x, 1f, 0.25f).SetEase(Ease.OutQuad).SetId(_spriteRewind);
				DOTween.ToAlpha(() => _maskRewind.color, x => _maskRewind.color = x, 1f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutQuad).SetId(_maskRewind);
				_spriteRewind.transform.DOLocalMoveX(delta >= 0 ? 50 : -50, 0.5f).SetEase(Ease.OutQuad).SetId(_spriteRewind);
				// Storing the direction here keeps the check below from replaying the same
				// animation.
				_lastDir = rd;
			}
			// Direction flipped while shown: both snap to transparent and replay a slower 0.5s
			// fade from the new side.
			if (_lastDir != rd) {
				_maskRewind.color = _maskRewind.color.SetAlpha(0f);
				_spriteRewind.color = _spriteRewind.color.SetAlpha(0f);

				var position = _spriteRewind.transform.localPosition;
				position.x = delta >= 0 ? 30 : -30;
				_spriteRewind.transform.localPosition = position;
				DOTween.Kill(_spriteRewind, false);
				DOTween.Kill(_maskRewind, false);

				DOTween.ToAlpha(() => _spriteRewind.color, x => _spriteRewind.color = x, 1f, 0.5f).SetEase(Ease.InOutQuad).SetId(_spriteRewind);
				DOTween.ToAlpha(() => _maskRewind.color, x => _maskRewind.color = x, 1f, 0.5f).SetEase(Ease.InOutQuad).SetDelay(0.1f).SetId(_maskRewind);
				_spriteRewind.transform.DOLocalMoveX(delta >= 0 ? 50 : -50, 0.5f).SetEase(Ease.OutQuad).SetId(_spriteRewind);

			}
			// A negative x scale mirrors arrow and mask so they point backwards.
			_spriteRewind.scale = new Vector3(rd, 1f, 1f);
			_maskRewind.scale = new Vector3(rd, 1f, 1f);

			_lastDir = rd;
		}

		public void HideRewind() {
			if (_showingRewind == true) {
				DOTween.Kill(_spriteRewind, false);
				DOTween.Kill(_maskRewind, false);

				// Only fades out; the arrow object stays active, and the mask reaches zero before
				// the arrow.
				DOTween.ToAlpha(() => _spriteRewind.color, x => _spriteRewind.color = x, 0f, 0.25f).SetEase(Ease.InQuad).SetId(_spriteRewind);
				DOTween.ToAlpha(() => _maskRewind.color, x => _maskRewind.color = x, 0f, 0.15f).SetEase(Ease.InQuad).SetId(_maskRewind);
				_showingRewind = false;
			}
		}

		public void ShowClock() {
			// Killing tweens with this id keeps a show and a hide from running against each other.
			DOTween.Kill(this, false);
			DOTween.To(() => clockAlpha, x => clockAlpha = x, 1f, 0.25f)
				.SetEase(Ease.InCubic).SetId(this);
		}

		public void HideClock() {
			DOTween.Kill(this, false);
			DOTween.To(() => clockAlpha, x => clockAlpha = x, 0f, 0.25f)
				.SetEase(Ease.OutCubic).SetId(this);
		}

		public void UpdateClock(float timeDelta) {
			timeDelta = Mathf.Clamp(timeDelta, 0f, 1f);
			// Maps progress onto clip frames; e.g. 9 frames at 0.5 gives floor(8*0.5)=4, and 1
			// gives the last frame, 8.
			var frame = Mathf.FloorToInt((_spriteClockAnimator.CurrentClip.frames.Length-1) * timeDelta);
			frame = Mathf.Max(0,frame);

			_spriteClockAnimator.SetFrame(frame);
			// The animator object is hidden at zero progress.
			_spriteClockAnimator.gameObject.SetActive(timeDelta > 0);
			// The hand makes one full clockwise turn across the 0..1 range.
			_spriteHand.transform.localEulerAngles = new Vector3(0,0, (-timeDelta)*360) ;
		}
		#endregion

		#region Other methods

		/// <summary>
		/// Turns off the rewind arrow's object.
		/// </summary>
		void OnHideComplete() {
			_spriteRewind.gameObject.SetActive(false);
		}
		#endregion
	}
}
