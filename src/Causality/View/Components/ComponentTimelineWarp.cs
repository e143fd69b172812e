/*
 * Draws one warp on the timeline as a WarpLine sized by width and height, with an icon placed at
 * half the width and at the line's height. A thicker background line is added only when the
 * display controller reports a scaled game camera. Setup must run first. Show and Hide animate the
 * line and icon with tweens held in fields, and every running tween is killed before new ones
 * start. Reveal and Fade instead set values directly from a 0–1 delta, and SetPlayhead sets the
 * line's fill from the playhead.
 */
using Causality.Model;
using DG.Tweening;
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class ComponentTimelineWarp : MonoBehaviour
	{
		/// <summary>
		/// The height for row 0. Each further row adds kRowHeight, so row 2 gives 20 + 2 × 12 = 44.
		/// </summary>
		private const float kBaseHeight = 20f;

		private const float kRowHeight = 12f;

		[SerializeField]
		private WarpLine _prefabWarpLine;

		private WarpLine _warpLine;

		private WarpLine _warpLineBackground;

		private tk2dSprite _spriteIcon;

		private tk2dSprite _spriteIconMask;

		private float _width;

		private float _height;

		private Tweener _tweenerReveal;

		private Tweener _tweenerFade;

		private Tweener _tweenerColor;

		private Tweener _tweenerIcon;

		private Tweener _tweenerIconMask;

		public int start { get; private set; }

		public int end { get; private set; }

		public int row { get; private set; }

		public bool IsShowing { get; private set; }

		public float width
		{
			get
			{
				return _width;
			}
			set
			{
				// Only an actual change resizes the lines and moves the icon, snapped to a pixel,
				// to the horizontal middle.
				if (_width != value)
				{
					_width = value;
					_warpLine.SetDimensions(_width, _height);
					if (_warpLineBackground != null)
					{
						_warpLineBackground.SetDimensions(_width, _height);
					}
					Vector3 localPosition = _spriteIcon.transform.localPosition;
					localPosition.x = _width * 0.5f;
					localPosition = UtilsGeneric.SnapToPixel(localPosition);
					_spriteIcon.transform.localPosition = localPosition;
					_spriteIconMask.transform.localPosition = localPosition;
				}
			}
		}

		public void SetColor(Color main, Color bg)
		{
			_spriteIcon.color = main;
			_warpLine.color = main;
			_spriteIconMask.color = bg;
			if (_warpLineBackground != null)
			{
				_warpLineBackground.color = bg;
			}
		}

		public void Setup()
		{
			_width = 0f;
			row = 0;
			_warpLine = Object.Instantiate(_prefabWarpLine, base.transform);
			_warpLine.Setup(2f);
			if (Singleton<DisplayController>.instance.GetScaleGameCamera())
			{
				_warpLineBackground = Object.Instantiate(_prefabWarpLine, base.transform);
				_warpLineBackground.Setup(6f);
			}
			_spriteIcon = base.transform.FindChild("SpriteIcon").GetComponent<tk2dSprite>();
			_spriteIconMask = base.transform.FindChild("SpriteIconMask").GetComponent<tk2dSprite>();
		}

		public void Init(int start, int end)
		{
			this.start = start;
			this.end = end;
		}

		public void Fade(float delta)
		{
			// A delta of 0 gives a fade of 1, and a delta of 1 gives 0.3; the background is held
			// at 1.
			_warpLine.fade = Mathf.Lerp(1f, 0.3f, delta);
			if (_warpLineBackground != null)
			{
				_warpLineBackground.fade = 1f;
			}
		}

		public void Reveal(float delta)
		{
			// A delta of zero deactivates the object at once, with no tween.
			IsShowing = delta > 0f;
			base.gameObject.SetActive(IsShowing);
			_warpLine.fill = 1f;
			// Reveal runs opposite to delta, so a delta of 1 gives a reveal of 0, the value Show
			// tweens toward.
			_warpLine.reveal = 1f - delta;
			_warpLine.color = UtilsColor.SetAlpha(_warpLine.color, 1f);
			if (_warpLineBackground != null)
			{
				_warpLineBackground.fill = 1f;
				_warpLineBackground.reveal = 0f;
			}
			// The icon and mask scale only across the 0.45–0.55 band of delta, as mapped by
			// GetScalarBetween.
			float scalarBetween = UtilsMath.GetScalarBetween(delta, 0.45f, 0.55f);
			_spriteIconMask.scale = _spriteIcon.scale = Vector3.Lerp(GameDefs.vectorZero, GameDefs.vectorOne, scalarBetween);
		}

		/// <summary>
		/// Ignored while already showing unless force is set. Without force the line keeps its
		/// current fade and reveal, and the icon stays at zero scale; the line is opaque either way.
		/// </summary>
		public void Show(int start, int end, bool force, float time = 1f)
		{
			if (IsShowing && !force)
			{
				return;
			}
			IsShowing = true;
			Init(start, end);
			// Each Show puts the warp back on row 0, at height 20.
			SetRow(0);
			base.gameObject.SetActive(true);
			_spriteIcon.scale = GameDefs.vectorZero;
			_spriteIconMask.scale = GameDefs.vectorZero;
			if (force)
			{
				_warpLine.fade = 1f;
				_warpLine.reveal = 1f;
			}
			_warpLine.color = UtilsColor.SetAlpha(_warpLine.color, 1f);
			if (_warpLineBackground != null)
			{
				// The background's fade from Hide is tracked by its id.
				DOTween.Kill(_warpLineBackground);
				_warpLineBackground.fill = 1f;
				_warpLineBackground.reveal = 0f;
				_warpLineBackground.fade = 1f;
				_warpLineBackground.color = UtilsColor.SetAlpha(_warpLineBackground.color, 1f);
			}
			// Killing all five tweens stops a pending Hide fade from later deactivating the
			// object.
			if (_tweenerReveal != null)
			{
				_tweenerReveal.Kill();
			}
			if (_tweenerFade != null)
			{
				_tweenerFade.Kill();
			}
			if (_tweenerColor != null)
			{
				_tweenerColor.Kill();
			}
			if (_tweenerIcon != null)
			{
				_tweenerIcon.Kill();
			}
			if (_tweenerIconMask != null)
			{
				_tweenerIconMask.Kill();
			}
			// The reveal tweens to 0 over time. The fade waits time seconds, so it begins as the
			// reveal ends, then drops to 0.3 over 0.5 s.
			_tweenerFade = DOTween.To(() => _warpLine.fade, delegate(float x)
			{
				_warpLine.fade = x;
			}, 0.3f, 0.5f).SetEase(Ease.Linear).SetDelay(time)
				.OnKill(delegate
				{
					_tweenerFade = null;
				});
			_tweenerReveal = DOTween.To(() => _warpLine.reveal, delegate(float x)
			{
				_warpLine.reveal = x;
			}, 0f, time).SetEase(Ease.OutQuad).OnKill(delegate
			{
				_tweenerReveal = null;
			});
			// Only a forced Show grows the icon, starting a quarter of the way into the reveal.
			if (force)
			{
				_tweenerIcon = DOTween.To(() => _spriteIcon.scale, delegate(Vector3 x)
				{
					_spriteIcon.scale = x;
				}, GameDefs.vectorOne, 0.3f).SetEase(Ease.OutQuad).SetDelay(time * 0.25f)
					.OnKill(delegate
					{
						_tweenerIcon = null;
					});
				_tweenerIconMask = DOTween.To(() => _spriteIconMask.scale, delegate(Vector3 x)
				{
					_spriteIconMask.scale = x;
				}, GameDefs.vectorOne, 0.3f).SetEase(Ease.OutQuad).SetDelay(time * 0.25f)
					.OnKill(delegate
					{
						_tweenerIconMask = null;
					});
			}
		}

		public void Hide()
		{
			if (IsShowing)
			{
				IsShowing = false;
				if (_tweenerReveal != null)
				{
					_tweenerReveal.Kill();
				}
				if (_tweenerFade != null)
				{
					_tweenerFade.Kill();
				}
				if (_tweenerColor != null)
				{
					_tweenerColor.Kill();
				}
				if (_tweenerIcon != null)
				{
					_tweenerIcon.Kill();
				}
				if (_tweenerIconMask != null)
				{
					_tweenerIconMask.Kill();
				}
				// The object is deactivated only when this alpha fade completes, so a Show that
				// kills the fade first keeps the object active.
				_tweenerColor = DOTween.ToAlpha(() => _warpLine.color, delegate(Color x)
				{
					_warpLine.color = x;
				}, 0f, 0.3f).SetEase(Ease.InQuad).OnComplete(OnHideComplete)
					.OnKill(delegate
					{
						_tweenerColor = null;
					});
				_tweenerIcon = DOTween.To(() => _spriteIcon.scale, delegate(Vector3 x)
				{
					_spriteIcon.scale = x;
				}, GameDefs.vectorZero, 0.3f).SetEase(Ease.InQuad).OnKill(delegate
				{
					_tweenerIcon = null;
				});
				_tweenerIconMask = DOTween.To(() => _spriteIconMask.scale, delegate(Vector3 x)
				{
					_spriteIconMask.scale = x;
				}, GameDefs.vectorZero, 0.3f).SetEase(Ease.InQuad).OnKill(delegate
				{
					_tweenerIconMask = null;
				});
				if (_warpLineBackground != null)
				{
					// The background tween isn't stored in a field. Its id lets Show and later
					// Hide calls stop it through DOTween.Kill.
					DOTween.Kill(_warpLineBackground);
					DOTween.ToAlpha(() => _warpLineBackground.color, delegate(Color x)
					{
						_warpLineBackground.color = x;
					}, 0f, 0.3f).SetEase(Ease.InQuad).SetId(_warpLineBackground);
				}
			}
		}

		public void SetPlayhead(float playhead)
		{
			float progress = Mathf.Clamp01(UtilsMath.GetScalarBetween(playhead, start - 0.01f, end));
			_warpLine.fill = 1f - progress;
		}

		public bool Overlaps(ComponentTimelineWarp warp)
		{
			// The ranges are inclusive. Example: this warp spans 3–5 and the other warp 2–6.
			// Neither of the other warp's ends falls in 3–5, so the result is false.
			return warp.row == row && ((warp.start >= start && warp.start <= end) || (warp.end >= start && warp.end <= end));
		}

		public void SetRow(int row)
		{
			this.row = row;
			_height = kBaseHeight + row * kRowHeight;
			_warpLine.SetDimensions(_width, _height);
			if (_warpLineBackground != null)
			{
				_warpLineBackground.SetDimensions(_width, _height);
			}
			Vector3 localPosition = _spriteIcon.transform.localPosition;
			// The icon sits at the line's height, so each row raises it by 12.
			localPosition.y = _height;
			_spriteIcon.transform.localPosition = localPosition;
			_spriteIconMask.transform.localPosition = localPosition;
		}

		private void OnHideComplete()
		{
			base.gameObject.SetActive(false);
		}
	}
}
