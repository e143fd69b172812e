/*
 * Drives one dot on a timeline. The dot's opacity shows whether its slot is active. When a
 * Timeslot gains actions, the dot pops a highlight and spawns a column of action markers centred
 * on itself. UpdateAction compares the slot with the cached HasActions flag, so the animations
 * play only on transitions. ToggleActive runs Setup lazily, but SetColor and UpdateAction assume
 * Setup has already run.
 */
using System.Collections.Generic;
using Causality.Game;
using DG.Tweening;
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class ComponentTimelineFrame : MonoBehaviour
	{
		private const float kScale = 0.3846154f;

		/// <summary>
		/// The vertical distance between neighbouring action markers, in local units.
		/// </summary>
		private const float kSpacing = 5f;

		private tk2dSprite _sprite;

		private tk2dSprite _spriteMask;

		private tk2dSprite _spriteHighlight;

		private List<ComponentTimelineAction> _actions;

		private Tweener _tweenHighlight;

		public bool IsActive { get; private set; }

		public bool HasActions { get; private set; }

		public void SetColor(Color main, Color bg)
		{
			// An inactive dot is drawn at 30% alpha, and an active one at full alpha, whatever
			// alpha main carries.
			_sprite.color = UtilsColor.SetAlpha(main, (!IsActive) ? 0.3f : 1f);
			_spriteMask.color = bg;
			int i = 0;
			for (int count = _actions.Count; i < count; i++)
			{
				_actions[i].SetColor(main, bg);
			}
		}

		public void Setup()
		{
			_actions = new List<ComponentTimelineAction>();
			_sprite = base.transform.FindChild("SpriteDot").GetComponent<tk2dSprite>();
			_spriteMask = base.transform.FindChild("SpriteDotMask").GetComponent<tk2dSprite>();
			_spriteHighlight = base.transform.FindChild("SpriteHighlight").GetComponent<tk2dSprite>();
			_spriteHighlight.gameObject.SetActive(false);
		}

		public void ToggleActive(bool active)
		{
			if (_sprite == null)
			{
				Setup();
			}
			IsActive = active;
			_sprite.color = UtilsColor.SetAlpha(_sprite.color, (!active) ? 0.3f : 1f);
		}

		public void UpdateAction(Timeslot slot)
		{
			bool hasActions = slot.HasActions;
			// On gaining actions, the highlight grows from zero to 1.5 scale while its alpha falls
			// from 1 to 0 over 0.6 s, and the markers pop in from zero scale.
			if (hasActions && !HasActions)
			{
				HasActions = true;
				_spriteHighlight.gameObject.SetActive(true);
				_spriteHighlight.color = UtilsColor.SetAlpha(_spriteHighlight.color, 1f);
				_spriteHighlight.transform.localScale = GameDefs.vectorZero;
				// Stops any scale tween left over from an earlier transition, so the two tweens
				// don't fight over the same transform.
				_spriteHighlight.transform.DOKill(false);
				_spriteHighlight.transform.DOScale(GameDefs.vectorOne * 1.5f, 0.6f).SetEase(Ease.OutQuad);
				if (_tweenHighlight != null)
				{
					_tweenHighlight.Kill(false);
				}
				// OnKill clears the field, so the null checks before each new tween only find
				// tweens that haven't been killed.
				_tweenHighlight = DOTween.ToAlpha(() => _spriteHighlight.color, delegate(Color x)
				{
					_spriteHighlight.color = x;
				}, 0f, 0.6f).SetEase(Ease.OutQuad).OnKill(delegate
				{
					_tweenHighlight = null;
				});
				UpdateActions(slot.actionsCount);
				int i = 0;
				for (int count = _actions.Count; i < count; i++)
				{
					ComponentTimelineAction componentTimelineAction = _actions[i];
					componentTimelineAction.transform.localScale = GameDefs.vectorZero;
					componentTimelineAction.transform.DOKill(false);
					componentTimelineAction.transform.DOScale(GameDefs.vectorOne, 0.25f).SetEase(Ease.OutQuad);
				}
			}
			else if (!hasActions && HasActions)
			{
				// On losing actions, the highlight shrinks while its alpha goes back to 1, and the
				// markers shrink to zero but stay in _actions until a later count change removes
				// them.
				HasActions = false;
				_spriteHighlight.transform.DOKill(false);
				_spriteHighlight.transform.DOScale(GameDefs.vectorZero, 0.6f).SetEase(Ease.InQuad);
				if (_tweenHighlight != null)
				{
					_tweenHighlight.Kill(false);
				}
				_tweenHighlight = DOTween.ToAlpha(() => _spriteHighlight.color, delegate(Color x)
				{
					_spriteHighlight.color = x;
				}, 1f, 0.6f).SetEase(Ease.InQuad).OnKill(delegate
				{
					_tweenHighlight = null;
				});
				int j = 0;
				for (int count = _actions.Count; j < count; j++)
				{
					ComponentTimelineAction componentTimelineAction = _actions[j];
					componentTimelineAction.transform.DOKill(false);
					componentTimelineAction.transform.DOScale(GameDefs.vectorZero, 0.25f).SetEase(Ease.InQuad);
				}
			}
			else if (HasActions)
			{
				// While the slot still has actions, only the marker count is reconciled, and the
				// highlight doesn't replay.
				UpdateActions(slot.actionsCount);
			}
		}

		private void UpdateActions(int count)
		{
			int current = _actions.Count;
			// Surplus markers are destroyed from the front of the list, and LayoutActions then
			// renumbers and repositions the ones left.
			if (count < current)
			{
				while (current > count)
				{
					Object.Destroy(_actions[0].gameObject);
					_actions.RemoveAt(0);
					current--;
				}
				LayoutActions();
			}
			else if (count > current)
			{
				while (current < count)
				{
					// Each new marker is parented here, starts at the local origin, and copies the
					// dot's current colour and the mask colour.
					ComponentTimelineAction componentTimelineAction = UtilsGeneric.InstantiateFromResource<ComponentTimelineAction>("Prefabs/View/Components/PrefabTimelineAction", base.transform, true);
					componentTimelineAction.transform.localPosition = new Vector3(0f, 0f, 0f);
					componentTimelineAction.Setup();
					componentTimelineAction.SetColor(_sprite.color, _spriteMask.color);
					_actions.Add(componentTimelineAction);
					current++;
				}
				LayoutActions();
			}
		}

		private void LayoutActions()
		{
			int i = 0;
			int count = _actions.Count;
			// Centres the column on the dot. With 3 markers, offset is 5, so the markers sit at y
			// = -5, 0 and 5.
			float offset = kSpacing * (count - 1) * 0.5f;
			for (; i < count; i++)
			{
				ComponentTimelineAction componentTimelineAction = _actions[i];
				componentTimelineAction.SetIndex(i);
				Vector3 localPosition = componentTimelineAction.transform.localPosition;
				localPosition.y = -offset + kSpacing * i;
				componentTimelineAction.transform.localPosition = localPosition;
			}
		}
	}
}
