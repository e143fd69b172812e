/*
 * Shows the video settings overlay: resolution, fullscreen, vsync and anti-aliasing controls
 * coloured by a theme picked from the show data, plus Apply and Cancel. On show the active
 * controls fade in on a delay schedule, and UpdateSettings reads their values from the live Screen
 * and QualitySettings state. UpdateSettings runs again on revert and on language change. Apply
 * turns the chosen list indices back into a resolution and sample count, hands them to
 * DisplayController and opens an alert carrying a revert callback. Back and Cancel reopen the
 * settings overlay with the stored level or theme.
 */
using DG.Tweening;
using UnityEngine;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;
using Causality.View.Components;
using UView;

namespace Causality.View
{
    //================================================================================
    // OverlayVideoSettings
    //================================================================================
    public sealed class OverlayVideoSettings : AbstractViewWithSelectables
    {
        //================================================================================
        // Constants
        //================================================================================
        private const float kDelayStep = 0.00f;

        //================================================================================
        // Serialized
        //================================================================================
        [SerializeField] private ComponentThemeButton _buttonApply;
        [SerializeField] private ComponentThemeButton _buttonCancel;
        [SerializeField] private ComponentThemeToggleButton _buttonVSync;
        [SerializeField] private ComponentThemeToggleButton _buttonFullscreen;
        [SerializeField] private ComponentThemeList _buttonResolution;
        [SerializeField] private ComponentThemeList _buttonAliasing;
        [SerializeField] private tk2dSlicedSprite _spriteDivider;

        //================================================================================
        // Members
        //================================================================================
        private LevelVO _level;
        private ThemeVO _theme;
        private IThemeUIComponent[] _buttons;

        //================================================================================
        // Constructor
        //================================================================================
        public OverlayVideoSettings() : base() {}

        //================================================================================
        // Public
        //================================================================================
        protected override void OnCreate()
        {
            _buttonApply.ButtonPressedEvent += HandleApplyPressed;
            _buttonCancel.ButtonPressedEvent += HandleBackPressed;

            // Fixed fade order used by show and hide; OnShowStart skips inactive entries while
            // OnHideStart tweens all of them.
            _buttons = new IThemeUIComponent[] {
                _buttonResolution,
                _buttonFullscreen,
                _buttonVSync,
                _buttonAliasing,
                _buttonApply,
                _buttonCancel
            };

            // Subscribed on create and removed in Unity's OnDestroy, so labels rebuild whenever
            // the language changes while the overlay exists.
            Singleton<LocalisationController>.instance.EventLanguageChanged += HandleLanguageChanged;
        }

        private void OnDestroy()
        {
            Singleton<LocalisationController>.instance.EventLanguageChanged -= HandleLanguageChanged;
        }

        //================================================================================
        // Internal Implementation
        //================================================================================
        protected override void OnShowStart(object data)
        {
            Singleton<AnalyticsController>.instance.TrackScreen("Video Settings");

            // Theme choice: a ThemeVO is used as is, a LevelVO yields the theme of its level set,
            // and anything else, null included, gets the default theme. _level is assigned only in
            // the LevelVO case.
            if (data is ThemeVO)
            {
                _theme = (data as ThemeVO);
            }
            else if (data is LevelVO)
            {
                _level = (data as LevelVO);
                _theme = Singleton<DataController>.instance.GetThemeForName(Singleton<DataController>.instance.GetLevelSetForID(_level.levelSetId).theme);
            }
            else
            {
                _theme = Singleton<DataController>.instance.GetThemeForName(ThemeName.Default);
            }

            // The divider starts transparent in the theme colour and fades in when the loop
            // reaches the Apply button.
            _spriteDivider.color = UtilsColor.SetAlpha(_theme.colorLevelSelect, 0f);

            // delay is the start offset of the next control, growing by delayStep per active
            // control and by delaySeq at Apply. kDelayStep and delaySeq are both 0, so every tween
            // starts at once and OnShowComplete fires after 0.3 s.
            var delay = 0.0f;
            var delayStep = OverlayVideoSettings.kDelayStep;
            var delaySeq = 0.0f;

            for (int ii = 0, length = _buttons.Length; ii < length; ++ii)
            {
                var button = _buttons[ii];
                // Hidden controls get no setup and no tween, and add no delay.
                if (button.gameObject.activeInHierarchy == true)
                {
                    if (button == _buttonApply)
                    {
                        DOTween.ToAlpha(() => { return _spriteDivider.color; }, x => _spriteDivider.color = x, 1.0f, 0.3f)
                            .SetEase(Ease.OutQuad)
                            .SetId(_spriteDivider)
                            .SetDelay(delaySeq);

                        delay += delaySeq;
                    }

                    button.Setup(_theme.colorLevelSelect);
                    button.alpha = 0.0f;

                    // Kills by the id set on the tween so a hide fade still running on this
                    // control does not fight the new one.
                    DOTween.Kill(button);
                    DOTween.To(() => { return button.alpha; }, x => button.alpha = x, 1.0f, 0.3f)
                        .SetEase(Ease.OutQuad)
                        .SetId(button)
                        .SetDelay(delay);

                    delay += delayStep;
                }
            }

            // Fills the toggles and lists from the live display state each time the overlay shows.
            UpdateSettings();

            // Selectables are set up, with _buttonCancel passed in, only off mobile.
            if (ApplicationController.platform != Platform.Mobile)
            {
                this.SetupSelectables(_buttonCancel);
            }
            // Invoke calls by method name, so the string must match OnShowComplete; 0.3 s is the
            // fade length plus the last start offset.
            this.Invoke("OnShowComplete", 0.3f + delay);
        }

        protected override void OnHideStart()
        {
            DOTween.Kill(_spriteDivider);
            DOTween.ToAlpha(() => { return _spriteDivider.color; }, x => _spriteDivider.color = x, 0.0f, 0.3f)
                .SetEase(Ease.InQuad)
                .SetId(_spriteDivider);

            for (int ii = 0, length = _buttons.Length; ii < length; ++ii)
            {
                var button = _buttons[ii];

                DOTween.Kill(button);
                DOTween.To(() => { return button.alpha; }, x => button.alpha = x, 0.0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(button);
            }

            // Hide has no staggering: everything fades over 0.3 s and OnHideComplete is invoked by
            // name when it ends.
            this.Invoke("OnHideComplete", 0.3f);
        }

        private void UpdateSettings()
        {
            _buttonFullscreen.IsToggled = UnityEngine.Screen.fullScreen;
            _buttonVSync.IsToggled = (QualitySettings.vSyncCount != 0);

            var label = Singleton<LocalisationController>.instance.GetString("VideoAntiAlias");
            var native = Singleton<LocalisationController>.instance.GetString("Native");

            // The list has one entry per Screen.resolutions element in the same order, so an index
            // chosen from it maps straight back into Screen.resolutions on Apply.
            var resolutions = UnityEngine.Screen.resolutions;
            var list = new string[resolutions.Length];

            var index = 0;
            for (int ii = 0, length = resolutions.Length; ii < length; ++ii)
            {
                var res = resolutions[ii];
                // Entries matching the current screen resolution get the localised native tag; if
                // several share that size, each gets it.
                if ((res.width == UnityEngine.Screen.currentResolution.width) &&
                    (res.height == UnityEngine.Screen.currentResolution.height))
                {
                    list[ii] = string.Format("{0}X{1} ^c999f({2})", res.width, res.height, native);
                }
                else
                {
                    list[ii] = string.Format("{0}X{1}", res.width, res.height);
                }

                // The selection is the entry equal to the window's size; with no match it stays 0,
                // and with duplicates the last one wins. Example: a 1280x720 window matching
                // element 3 selects 3.
                if ((UnityEngine.Screen.width == res.width) && (UnityEngine.Screen.height == res.height))
                {
                    index = ii;
                }
            }

            _buttonResolution.SetList(list, index);

            list = new string[] {
                string.Format("{0} {1}", label, Singleton<LocalisationController>.instance.GetString("Off")),
                string.Format("{0} X2", label),
                string.Format("{0} X4", label),
                string.Format("{0} X8", label)
            };

            // Maps a sample count to its list position, 0→0, 2→1, 4→2, 8→3, the inverse of the
            // switch in HandleApplyPressed.
            switch (QualitySettings.antiAliasing)
            {
                case 0:
                    index = 0;
                    break;
                case 2:
                    index = 1;
                    break;
                case 4:
                    index = 2;
                    break;
                case 8:
                    index = 3;
                    break;
            }

            _buttonAliasing.SetList(list, index);
        }

        //================================================================================
        // EVENT HANDLERS
        //================================================================================
        public override void OnBack(UIInputController sender)
        {
            HandleBackPressed(null);
        }

        private void HandleBackPressed(tk2dButton source)
        {
            // Ignores presses while the overlay is still showing or hiding.
            if (this.state != ViewState.Active) return;

            // Goes back with the LevelVO if one was ever given on show, otherwise with the theme.
            _controller.OpenOverlay<OverlaySettings>((_level != null) ? (object)_level : _theme, this);
        }

        private void HandleApplyPressed(tk2dButton source)
        {
            if (this.state != ViewState.Active) return;

            var aliasing = 0;
            switch (_buttonAliasing.selectedIndex)
            {
                case 0:
                    aliasing = 0;
                    break;
                case 1:
                    aliasing = 2;
                    break;
                case 2:
                    aliasing = 4;
                    break;
                case 3:
                    aliasing = 8;
                    break;
            }

            // selectedIndex indexes Screen.resolutions directly because UpdateSettings built the
            // list in that order.
            var resolution = UnityEngine.Screen.resolutions[_buttonResolution.selectedIndex];
            Singleton<DisplayController>.instance.UpdateVideoSettings(resolution.width, resolution.height, _buttonFullscreen.IsToggled, aliasing, _buttonVSync.IsToggled);

            // HandleRevert is handed to the alert as a callback that undoes the change just
            // applied.
            var vo = new AlertVO(_theme.colorLevelSelect, "MessageVideo", "VideoSettings", "AlertOk", "AlertReset", null, HandleRevert, 15.0f);
            this.OpenOverlay<OverlayAlert>(vo);
        }

        private void HandleRevert()
        {
            Singleton<DisplayController>.instance.RevertVideoSettings();
            // Refreshes the controls so they show the restored settings rather than the rejected
            // choice.
            UpdateSettings();
        }

        private void HandleLanguageChanged(LocalisationController sender, string currentLanguage)
        {
            // Labels come from localised strings, so the lists are rebuilt; this also resets every
            // control to the live settings.
            UpdateSettings();
        }
    }
}
