/*
 * Shows a controls screen whose back button, sprites and text fade in using the level-select
 * colour of a theme. The theme comes from the show data, or from the data controller when that
 * data is a level. Each fade lasts 0.3 seconds, and the matching OnShowComplete or OnHideComplete
 * is invoked after the same 0.3 seconds. Pressing back while the view is active opens OverlayMenu
 * with the level, or the theme when there is no level. Input device changes switch between the
 * controller and keyboard layouts.
 */
using UnityEngine;
using UView;
using DG.Tweening;
using Causality.Model;
using Causality.Model.Data;
using Causality.IO;
using Causality.Game;
using Causality.View.Components;

namespace Causality.View
{
	public class OverlayControls : AbstractViewWithSelectables
	{
		[SerializeField] ComponentThemeButton _buttonBack;
		[SerializeField] Transform _layoutController;
		[SerializeField] Transform _layoutKeyboard;
		[SerializeField] tk2dBaseSprite[] _sprites;
		[SerializeField] tk2dTextMesh[] _text;
		
		ThemeVO _theme;
		LevelVO _level;

		protected override void OnCreate()
		{
			_buttonBack.ButtonPressedEvent += HandleBackPressed;
		}

		protected override void OnShowStart(object data)
		{
			Singleton<AnalyticsController>.instance.TrackScreen("Controls");

			// Only the level branch sets _level, and HandleBackPressed prefers it over _theme.
			if (data is LevelVO) {
				_level = data as LevelVO;
				_theme = Singleton<DataController>.instance.GetThemeForLevel(_level);

			} else {
				_theme = data as ThemeVO;
			}

			// Picks the layout for the current input source before the fades start.
			OnDeviceChanged(Singleton<UIInputController>.instance);

			_buttonBack.Setup(_theme.colorLevelSelect);
			_buttonBack.alpha = 0f;
			// Tweens are tagged with their target as id, so this kill stops any hide fade still
			// running on the button.
			DOTween.Kill(_buttonBack);
			DOTween.To(
				() => _buttonBack.alpha,
				x => _buttonBack.alpha = x,
				1, 0.3f
			).SetEase(Ease.OutQuad).SetId(_buttonBack);

			for (int i=0, ii=_sprites.Length; i<ii; i++)
			{
				tk2dBaseSprite sprite = _sprites[i];
				// The start colour is the theme colour at alpha 0; ToAlpha then raises only the
				// alpha to 1.
				sprite.color = _theme.colorLevelSelect.SetAlpha(0);
				DOTween.Kill(sprite);
				DOTween.ToAlpha(
					() => sprite.color,
					x => sprite.color = x,
					1, 0.3f
				).SetEase(Ease.OutQuad).SetId(sprite);
			}
			
			for (int i=0, ii=_text.Length; i<ii; i++)
			{
				tk2dTextMesh text = _text[i];
				text.color = _theme.colorLevelSelect.SetAlpha(0);
				// Text meshes show a colour only after Commit, so the tween also commits on every
				// update.
				text.Commit();
				DOTween.Kill(text);
				DOTween.ToAlpha(
					() => text.color,
					x => text.color = x,
					1, 0.3f
				).SetEase(Ease.OutQuad).SetId(text).OnUpdate(text.Commit);
			}
			
			// Selectable navigation is not set up on mobile.
			if (ApplicationController.platform != Platform.Mobile) {
				SetupSelectables(_buttonBack);	
			}
			// The delay equals the fade length, so the show completes as the fades end.
			Invoke("OnShowComplete", 0.3f);
		}

		protected override void OnHideStart()
		{
			DOTween.Kill(_buttonBack);
			DOTween.To(
				() => _buttonBack.alpha,
				x => _buttonBack.alpha = x,
				0, 0.3f
			).SetEase(Ease.InQuad).SetId(_buttonBack);
				
			for (int i=0, ii=_sprites.Length; i<ii; i++)
			{
				tk2dBaseSprite sprite = _sprites[i];
				DOTween.Kill(sprite);
				DOTween.ToAlpha(
					() => sprite.color,
					x => sprite.color = x,
					0, 0.3f
				).SetEase(Ease.InQuad).SetId(sprite);
			}
			
			for (int i=0, ii=_text.Length; i<ii; i++)
			{
				tk2dTextMesh text = _text[i];
				DOTween.Kill(text);
				DOTween.ToAlpha(
					() => text.color,
					x => text.color = x,
					0, 0.3f
				).SetEase(Ease.InQuad).SetId(text).OnUpdate(text.Commit);
			}
			
			Invoke("OnHideComplete", 0.3f);
		}

		void HandleBackPressed(tk2dButton source)
		{
			// Presses are ignored unless the view is active, for example during the show and hide
			// fades.
			if (state != ViewState.Active) {
				return;
			}
			
			// The cast gives ?? a common type, so either the level or the theme is passed on.
			_controller.OpenOverlay<OverlayMenu>(_level ?? (object)_theme, this);
		}

		public override void OnBack(UIInputController sender)
		{
			HandleBackPressed(null);
		}

		public override void OnDeviceChanged(UIInputController sender)
		{
			// Only the Controller source counts; any other source shows the keyboard layout.
			bool isController = (sender.activeInputSource == InputSource.Controller);
			_layoutController.gameObject.SetActive(isController);
			_layoutKeyboard.gameObject.SetActive(!isController);
		}
	}
}
