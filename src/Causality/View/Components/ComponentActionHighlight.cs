/*
 * Animates a highlight, a circle plus a line arm reaching from a point toward a GUI point, using
 * DOTween. Setup must run first because it finds the two child sprites that SetColor and Show use.
 * Each Show tags its tweens with this component as their id and kills the earlier ones, so
 * repeated calls restart the animation.
 */
using UnityEngine;
using DG.Tweening;

namespace Causality.View.Components
{
	public sealed class ComponentActionHighlight : MonoBehaviour
	{	
		/// <summary>
		/// Circle radius in world units; the arm starts at the circle's edge and is shortened by
		/// this amount.
		/// </summary>
		private const float kCircleRadius = 55f;

		private tk2dSprite _spriteCircle;
		private tk2dTiledSprite _spriteLine;

		public float circleInTime = 0.3f;
		public float circleInScale = 1.7f;
		public float lineInSpeed = 30;
		public float lineInDelay = 0.2f;
		public float lineOutTime = 0.2f;
		public float hideDelay = 1f;

		public void Setup()
		{
			_spriteCircle = transform.FindChild("SpriteCircle").GetComponent<tk2dSprite>();
			_spriteLine = transform.FindChild("SpriteLine").GetComponent<tk2dTiledSprite>();
		}

		public void SetColor(Color c)
		{
			// Only the hue changes; each sprite keeps its current alpha, which Show animates.
			_spriteCircle.color = UtilsColor.SetAlpha(c, _spriteCircle.color.a);
			_spriteLine.color = UtilsColor.SetAlpha(c, _spriteLine.color.a);
		}

		public void Show(Vector3 directionPoint, Vector3 guiPoint)
		{
			// Set it's active
			gameObject.SetActive(true);
			DOTween.Kill(this);
			// The circle's point is raised 5 units, then both points are snapped to pixels.
			directionPoint = UtilsGeneric.SnapToPixel( directionPoint + new Vector3(0,5,0) );
			guiPoint = UtilsGeneric.SnapToPixel( guiPoint );

			// Position and calculate direction
			transform.position = directionPoint;

			// Vector2.Distance ignores z. Example: points 205 units apart give a 150-unit arm.
			float length = Vector2.Distance(directionPoint, guiPoint) - kCircleRadius;
			float angle = Mathf.Atan2(guiPoint.y - directionPoint.y, guiPoint.x - directionPoint.x);
			_spriteLine.transform.localEulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
			// The line's origin sits on the circle's edge along the computed angle.
			_spriteLine.transform.localPosition = new Vector3(Mathf.Cos(angle) * kCircleRadius, Mathf.Sin(angle) * kCircleRadius, 0);

			// Lines are x dimensioned, so they elongate along x
			float lineInTime = Mathf.Max(length / lineInSpeed, 0.1f);

			// Reset states
			_spriteCircle.color = UtilsColor.SetAlpha(_spriteCircle.color, 0f);
			// The circle starts enlarged and transparent, then shrinks to scale one while fading
			// in.
			_spriteCircle.scale = GameDefs.vectorOne * circleInScale;

			_spriteLine.color = UtilsColor.SetAlpha(_spriteLine.color, 1f);
			// The arm starts at zero length with a height of 4.
			_spriteLine.dimensions = new Vector2(0, 4);

			// Tween the circle first		
			DOTween.To(()=>_spriteCircle.scale, x=> _spriteCircle.scale = x, GameDefs.vectorOne, circleInTime).SetEase(Ease.OutQuad).SetId(this);
			DOTween.ToAlpha(()=>_spriteCircle.color, x=> _spriteCircle.color = x, 1, circleInTime).SetEase(Ease.OutQuad).SetId(this);

			// Then the arm
			DOTween.To(()=>_spriteLine.dimensions, x=> _spriteLine.dimensions = x, new Vector2(length, 4), lineInTime).SetEase(Ease.Linear).SetDelay(lineInDelay).SetId(this);
			// The arm starts fading at hideDelay whether or not its growth has finished.
			DOTween.ToAlpha(()=>_spriteLine.color, x=> _spriteLine.color = x, 0, lineOutTime).SetEase(Ease.InQuad).SetDelay(hideDelay).SetId(this);

			// Hide circle.
			DOTween.To(()=>_spriteCircle.scale, x=> _spriteCircle.scale = x, GameDefs.vectorOne * circleInScale, circleInTime).SetEase(Ease.InQuad).SetDelay(hideDelay + lineOutTime).SetId(this);
			// After the arm fades, the circle grows back to circleInScale and fades out; the game
			// object stays active.
			DOTween.ToAlpha(()=>_spriteCircle.color, x=> _spriteCircle.color = x, 0, circleInTime).SetEase(Ease.InQuad).SetDelay(hideDelay + lineOutTime).SetId(this);
		}
	}
}
