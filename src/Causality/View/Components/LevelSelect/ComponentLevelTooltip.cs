/*
 * Drives a level-select tooltip that shows a localised level label with play and controller button
 * sprites, and fades them in and out with DOTween. Setup must run first: it looks up child objects
 * by name and hooks the input-source and language events. On a first-time play it shows a pulsing
 * start prompt instead of a level label. MoveTo changes the level either by an immediate Show or
 * by Hide, whose completion callback calls Show again with the stored name. Every tween uses this
 * component as its id, so each Show or Hide kills the earlier fades before starting new ones.
 */
using UnityEngine;
using DG.Tweening;
using Causality.Model.Data;
using Causality.IO;

namespace Causality.View.Components.LevelSelect
{
	public sealed class ComponentLevelTooltip : MonoBehaviour
	{
		private const float kOffset = 65f;
		private const float kDropOffset = 20f;
		
		
		private tk2dTextMesh _textLevelName;
		private tk2dSprite _spriteIcon;
		private tk2dSprite _spriteButton;
		private tk2dSprite _spriteControllerButton;
		/// <summary>
		/// Set by MoveTo to mark a level change in progress. While it is set, Hide and Show fade
		/// only the text and leave the button sprites alone, and Show clears it at the end.
		/// </summary>
		private bool _move;
		private string _levelName;
		/// <summary>
		/// Fixed at Setup. It picks which language handler is subscribed and keeps the play button
		/// sprite hidden.
		/// </summary>
		private bool _isFirstTimePlay;
		
		
		// Properties --------------------------------------------------------------+
		
		public bool IsShowing { get; private set; }
		
		public tk2dButton buttonPlay { get; private set; }
		
		
		// Public Methods ----------------------------------------------------------+
		
		public void Setup(bool isFirstTimePlay)
		{
			IsShowing = false;
			_isFirstTimePlay = isFirstTimePlay;
			
			// Children are found by fixed names, so renaming them in the hierarchy makes Find
			// return null and these lines throw.
			_textLevelName = transform.Find("TextLabel").GetComponent<tk2dTextMesh>();
			_spriteButton = transform.Find("ButtonPlay").GetComponent<tk2dSprite>();
			_spriteIcon = _spriteButton.transform.Find("SpriteIcon").GetComponent<tk2dSprite>();
			_spriteControllerButton = transform.Find("SpriteControllerButton").GetComponent<tk2dSprite>();
			
			buttonPlay = _spriteButton.GetComponent<tk2dButton>();
			buttonPlay.viewCamera = Camera.main;
			
			Singleton<UIInputController>.instance.EventInputSourceChanged += HandleInputSourceChanged;
			
			if(_isFirstTimePlay)
			{
				// Writes the start prompt at once, so the label is filled before any language
				// event arrives.
				HandleLanguageChangedFirstPlay(null, null);
				Singleton<LocalisationController>.instance.EventLanguageChanged += HandleLanguageChangedFirstPlay;
				
				// Pulses endlessly between the current alpha and 0.4, one second each way. Because
				// it uses this as id, the first Show or Hide kills it.
				DOTween.ToAlpha(() => _textLevelName.color, x => { _textLevelName.color = x; }, 0.4f, 1f).SetEase(Ease.InQuad).SetId(this).OnUpdate(_textLevelName.Commit).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				Singleton<LocalisationController>.instance.EventLanguageChanged += HandleLanguageChanged;
			}
			
			// Only the first-time prompt starts visible; otherwise the tooltip waits for Show.
			gameObject.SetActive(_isFirstTimePlay);
			
			// Applies the current input source now, since the event only reports later changes.
			HandleInputSourceChanged(Singleton<UIInputController>.instance, Singleton<UIInputController>.instance.activeInputSource);
		}
		
		private void OnDestroy()
		{
			// Both handlers are removed because Setup attached only one of them, and removing an
			// unattached handler has no effect.
			Singleton<LocalisationController>.instance.EventLanguageChanged -= HandleLanguageChangedFirstPlay;
			Singleton<LocalisationController>.instance.EventLanguageChanged -= HandleLanguageChanged;
			Singleton<UIInputController>.instance.EventInputSourceChanged -= HandleInputSourceChanged;
		}
		
		public void SetTheme(ThemeVO theme)
		{
			// Alpha is forced to 1, but Show still zeroes the text alpha before fading it in.
			_textLevelName.color = theme.colorLevelSelect.SetAlpha(1f);
			_spriteControllerButton.color = theme.colorLevelSelect.SetAlpha(1f);
		}
		
		public void MoveTo(string levelName, bool fast = false)
		{
			_move = true;
			_levelName = levelName;
			if(fast)
			{
				// Clearing IsShowing lets Show pass its early return. Because _move is set, only
				// the text is faded again and the sprites keep their alpha.
				IsShowing = false;
				Show(_levelName);
			}
			else
			{
				// The text fade-out ends in OnHideComplete, which shows the stored level. If the
				// tooltip is not showing, Hide returns early and _move stays set until the next
				// Show.
				Hide(false);
			}
		}
		
		public void Show(string levelName)
		{
			if(IsShowing == true)
			{
				return;
			}
			
			IsShowing = true;
			
			gameObject.SetActive(true);
			
			_levelName = levelName;
			// Puts the localised word before the name: level "3" gives "Level 3" when GetString
			// returns "Level".
			_textLevelName.text = string.Format("{1} {0}", levelName, Singleton<LocalisationController>.instance.GetString("Level"));
			_textLevelName.color = _textLevelName.color.SetAlpha(0f);
			_textLevelName.Commit();
			
			// Stops any running fades, including the first-play pulse, so they do not compete with
			// the new ones.
			DOTween.Kill(this);
			
			// The text reaches full alpha 0.3 s later (0.1 s delay plus 0.2 s). OnUpdate commits
			// each step so the text mesh shows the new colour.
			DOTween.ToAlpha(() => _textLevelName.color, x => { _textLevelName.color = x; }, 1f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.1f).SetId(this).OnUpdate(_textLevelName.Commit);
			
			if(_move == false)
			{
				_spriteButton.color = _spriteButton.color.SetAlpha(0f);
				_spriteIcon.color = _spriteIcon.color.SetAlpha(0f);
				_spriteControllerButton.color = _spriteControllerButton.color.SetAlpha(0f);
				
				DOTween.ToAlpha(() => _spriteIcon.color, x => { _spriteIcon.color = x; }, 1f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.1f).SetId(this);
				DOTween.ToAlpha(() => _spriteButton.color, x => { _spriteButton.color = x; }, 1f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.1f).SetId(this);
				DOTween.ToAlpha(() => _spriteControllerButton.color, x => { _spriteControllerButton.color = x; }, 1f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.1f).SetId(this);
			}
			
			_move = false;
		}
		
		public void Hide(bool force = false)
		{
			if(IsShowing == false && force == false)
			{
				return;
			}
			
			IsShowing = false;
			
			DOTween.Kill(this);
			
			// Only the text tween carries OnHideComplete, so the object is deactivated once the
			// text is fully transparent.
			DOTween.ToAlpha(() => _textLevelName.color, x => { _textLevelName.color = x; }, 0f, 0.2f).SetEase(Ease.InQuad).SetId(this).OnUpdate(_textLevelName.Commit).OnComplete(OnHideComplete);
			
			if(_move == false)
			{
				DOTween.ToAlpha(() => _spriteIcon.color, x => { _spriteIcon.color = x; }, 0f, 0.2f).SetEase(Ease.InQuad).SetId(this);
				DOTween.ToAlpha(() => _spriteButton.color, x => { _spriteButton.color = x; }, 0f, 0.2f).SetEase(Ease.InQuad).SetId(this);
				DOTween.ToAlpha(() => _spriteControllerButton.color, x => { _spriteControllerButton.color = x; }, 0f, 0.2f).SetEase(Ease.InQuad).SetId(this);
			}
		}
		
		
		// Private Methods ---------------------------------------------------------+
		
		private void OnHideComplete()
		{
			gameObject.SetActive(false);
			
			// Completes a MoveTo by bringing the tooltip back with the level name stored there.
			if(_move == true)
			{
				Show(_levelName);
			}
		}
		
		
		// Event handlers ----------------------------------------------------------+
		
		private void HandleLanguageChangedFirstPlay(LocalisationController sender, string currentLanguage)
		{
			// Mobile always gets the tap prompt; elsewhere the wording depends on whether a
			// controller is the active input.
			_textLevelName.text = ApplicationController.platform == Platform.Mobile ? Singleton<LocalisationController>.instance.GetString("LevelsTapToStart") : Singleton<UIInputController>.instance.activeInputSource == InputSource.Controller ? Singleton<LocalisationController>.instance.GetString("LevelsPressToStart") : Singleton<LocalisationController>.instance.GetString("LevelsClickToStart");
			_textLevelName.Commit();
		}
		
		private void HandleLanguageChanged(LocalisationController sender, string currentLanguage)
		{
			_textLevelName.text = string.Format("{1} {0}", _levelName, Singleton<LocalisationController>.instance.GetString("Level"));
			_textLevelName.Commit();
		}
		
		private void HandleInputSourceChanged(UIInputController sender, InputSource inputSource)
		{
			// The play button sprite shows only for non-controller input outside first-time play.
			// The controller sprite shows whenever a controller is active.
			_spriteButton.gameObject.SetActive(inputSource != InputSource.Controller && _isFirstTimePlay == false);
			_spriteControllerButton.gameObject.SetActive(inputSource == InputSource.Controller);
			
			if(_isFirstTimePlay == true)
			{
				// The prompt wording depends on the input source, so it is rewritten on every
				// change.
				HandleLanguageChangedFirstPlay(Singleton<LocalisationController>.instance, Singleton<LocalisationController>.instance.currentLanguage);
			}
		}
	}
}
