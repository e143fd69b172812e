/*
 * Shows a settings overlay for audio volumes, language, colour-blind mode, lower framerate mode,
 * video settings and a data reset, coloured with the theme of the level or theme it is opened
 * with. OnCreate wires the handlers, fills the language list and fixes the layout order in
 * _buttons. OnShowStart lays out and fades in the active entries and loads the current values from
 * the audio, display and options controllers. Slider changes go straight to AudioController and
 * are copied into OptionsController when the overlay hides. Back reopens OverlayMenu with the same
 * level or theme.
 */
using DG.Tweening;
using UnityEngine;
using UView;

namespace Causality.View
{
    using Causality.IO;
    using Causality.Model;
    using Causality.Model.Data;
    using Causality.View.Components;

    public sealed class OverlaySettings : AbstractViewWithSelectables
    {
        /// <summary>
        /// At zero, every row's fade delay in OnShowStart stays 0, so all rows appear together.
        /// </summary>
        private const float kDelayStep = 0.0f;

        [Header("Components")]
        [SerializeField]
        private Transform _containerButtons;

        [SerializeField]
        private tk2dSlicedSprite _spriteDivider;

        [SerializeField]
        private ComponentThemeButton _buttonBack;

        [SerializeField]
        private ComponentThemeButton _buttonResetData;

        [SerializeField]
        private ComponentThemeToggleButton _buttonLowFPS;
        
        [SerializeField]
        private ComponentThemeToggleButton _buttonColorBlind;

        [SerializeField]
        private ComponentThemeList _buttonLanguage;

        [SerializeField]
        private ComponentThemeButton _buttonVideoSettings;

        [SerializeField]
        private ComponentThemeSlider _sliderSFX;

        [SerializeField]
        private ComponentThemeSlider _sliderMusic;

        /// <summary>
        /// The order, fixed in OnCreate, sets the layout from top to bottom and puts Back last,
        /// below the divider.
        /// </summary>
        private IThemeUIComponent[] _buttons;

        private ThemeVO _theme;
        private LevelVO _level;

        protected override void OnCreate()
        {
            base.OnCreate();

            _buttonBack.ButtonPressedEvent += HandleBackPressed;
            _buttonResetData.ButtonPressedEvent += HandleResetPressed;
            _buttonLowFPS.ButtonPressedEvent += HandleLowFPSPressed;
            _buttonVideoSettings.ButtonPressedEvent += HandleVideoSettingsPressed;
            _buttonLanguage.EventChanged += HandleLanguageChanged;
            _buttonColorBlind.ButtonPressedEvent += HandleColorBlindModePressed;

            // Setup language list.
            var languages = LocalisationController.instance.GetSupportedLanguages();
            // Each language's display name is its "Language" string in that language. The list
            // index matches the order of GetSupportedLanguages, which HandleLanguageChanged relies
            // on to map a selection back.
            var strings = new string[languages.Length];
            int i = 0;
            int length = languages.Length;
            // If the current language is not in the supported list, the first entry stays
            // selected.
            int selectedLanguageIndex = 0;

            for (; i < length; ++i)
            {
                strings[i] = LocalisationController.instance.GetString("Language", languages[i]);

                if (languages[i] == OptionsController.instance.CurrentLanguage)
                {
                    selectedLanguageIndex = i;
                }
            }

            _buttonLanguage.SetList(strings, selectedLanguageIndex);

            // Cache buttons.
            _buttons = new IThemeUIComponent[]
            {
                _sliderMusic,
                _sliderSFX,
                _buttonLanguage,
                _buttonLowFPS,
                _buttonColorBlind,
                _buttonVideoSettings,
                _buttonResetData,
                _buttonBack,
            };
        }

        /// <summary>
        /// The data must be a LevelVO or a ThemeVO; anything else leaves _theme null and the colour
        /// lookups below throw.
        /// </summary>
        protected override void OnShowStart(object data)
        {
            // Setup.
            if (data is LevelVO)
            {
                _level = data as LevelVO;
                _theme = DataController.instance.GetThemeForLevel(_level);
            }
            else
            {
                _theme = data as ThemeVO;
            }

            // Low FPS is shown only on mobile and Video Settings only on desktop; on any other
            // platform both are hidden.
            _buttonLowFPS.gameObject.SetActive(ApplicationController.platform == Platform.Mobile);
            _buttonVideoSettings.gameObject.SetActive(ApplicationController.platform == Platform.Desktop);

            _spriteDivider.color = _theme.colorLevelSelect.SetAlpha(0);

            float y = 0.0f;
            float delay = 0.0f;

            // The layout runs as in OverlayMenu but starts at 0. For example, on desktop six rows
            // sit at 0 to -250 and y becomes -300; the divider goes to -290, Back to -332, and y
            // ends at -382.
            for (int i = 0, length = _buttons.Length; i < length; ++i)
            {
                var button = _buttons[i];

                if (button.gameObject.activeInHierarchy)
                {
                    // Divider.
                    if (button == _buttonBack)
                    {
                        _spriteDivider.transform.localPosition = new Vector3(0.0f, y + 10.0f, 0.0f);
                        DOTween.ToAlpha(() => _spriteDivider.color, x => _spriteDivider.color = x, 1.0f, 0.3f).SetEase(Ease.OutQuad).SetId(_spriteDivider).SetDelay(delay);
                        y -= 32.0f;
                        delay += kDelayStep;
                    }

                    button.Setup(_theme.colorLevelSelect);
                    button.alpha = 0.0f;
                    button.transform.localPosition = new Vector3(0.0f, y);

                    DOTween.Kill(button);
                    DOTween.To(() => button.alpha, x => button.alpha = x, 1.0f, 0.3f).SetDelay(delay).SetEase(Ease.OutQuad).SetId(button);
                    delay += kDelayStep;
                    y -= 50.0f;
                }
            }

            // Setup sliders.
            _sliderSFX.amount = AudioController.instance.SFXVolume;
            _sliderMusic.amount = AudioController.instance.MusicVolume;

            _sliderSFX.EventChanged += HandleAudioChanged;
            _sliderMusic.EventChanged += HandleAudioChanged;
            // The toggles are read from the controllers on every show, so they reflect the current
            // state.
            _buttonLowFPS.IsToggled = DisplayController.instance.LowerFramerateMode;
            _buttonColorBlind.IsToggled = OptionsController.instance.ColorBlindMode;

            // Centres the column on the last row: (-382 + 50) * -0.5 = 166 in the example above.
            _containerButtons.transform.localPosition = new Vector3(0.0f, ((y + 50.0f) * -0.5f), -11.0f);

            if (ApplicationController.platform != Platform.Mobile)
            {
                SetupSelectables(_buttonBack);
            }

            AnalyticsController.instance.TrackScreen("Settings");

            // Completion waits for the 0.3 s fade plus the accumulated delay, which stays 0 while
            // kDelayStep is zero.
            Invoke("OnShowComplete", 0.3f + delay);
        }

        /// <summary>
        /// Volumes are saved before the transition check, so they are kept on both hide paths.
        /// </summary>
        protected override void OnHideStart()
        {
            // Save options set.
            OptionsController.instance.SFXVolume = AudioController.instance.SFXVolume;
            OptionsController.instance.MusicVolume = AudioController.instance.MusicVolume;

            // Transitions handle the popup close.
            if (_controller.IsOverlayOpen<OverlayTransition>() ||
                _controller.IsOverlayOpen<OverlayTransitionIris>())
            {
                Invoke("OnHideComplete", 0.5f);

                return;
            }

            // Hide dividers.
            DOTween.Kill(_spriteDivider);
            DOTween.ToAlpha(() => _spriteDivider.color, x => _spriteDivider.color = x, 0.0f, 0.3f).SetEase(Ease.InQuad).SetId(_spriteDivider);

            // Hide buttons.
            for (int i = 0, length = _buttons.Length; i < length; ++i)
            {
                // Unlike the show loop, every entry is faded here, including inactive ones.
                var button = _buttons[i];

                DOTween.Kill(button);
                DOTween.To(() => button.alpha, x => button.alpha = x, 0.0f, 0.3f).SetEase(Ease.InQuad).SetId(button);
            }

            // Finish up.
            Invoke("OnHideComplete", 0.3f);
        }

        private void HandleResetPressed(tk2dButton source)
        {
            // The reset runs only through HandleResetConfirmed, which the alert calls if the
            // player confirms.
            var vo = new AlertVO(_theme.colorLevelSelect, "MessageResetData", "Reset", "AlertOk", "AlertCancel", HandleResetConfirmed);
            OpenOverlay<OverlayAlert>(vo);
        }

        private void HandleResetConfirmed()
        {
            // The reset event is tracked after AnalyticsController.Reset, so it is recorded after
            // that reset. The transition is opened before the two closes, and OnHideStart skips
            // its own fade-out when it finds an OverlayTransition open.
            AnalyticsController.instance.Reset();
            PlayerController.instance.Reset();
            AnalyticsController.instance.TrackEvent("Settings", "Reset");

            OpenOverlay<OverlayTransition>(TransitionVO.InAndOut<ViewLevelSelect>(_level, 0.0f, true, false, UnityEngine.Color.black));
            CloseOverlay<OverlayFade>();
            CloseOverlay<OverlaySettings>();
        }

        private void HandleBackPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            // Back returns to OverlayMenu with the level if one is set, otherwise the theme.
            _controller.OpenOverlay<OverlayMenu>((object)_level ?? _theme, this);
        }

        private void HandleLowFPSPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            // The mode is flipped first, and then the new value is reported as On or Off.
            DisplayController.instance.LowerFramerateMode = !DisplayController.instance.LowerFramerateMode;
            AnalyticsController.instance.TrackEvent("Settings", "LowPowerMode", DisplayController.instance.LowerFramerateMode ? "On" : "Off");
        }

        private void HandleLanguageChanged(ComponentThemeList sender, int index)
        {
            // The index is mapped back through the same GetSupportedLanguages order used to build
            // the list in OnCreate.
            OptionsController.instance.CurrentLanguage = LocalisationController.instance.GetSupportedLanguages()[index];
            AnalyticsController.instance.TrackEvent("Settings", "Language", OptionsController.instance.CurrentLanguage);
        }

        private void HandleVideoSettingsPressed(tk2dButton source)
        {
            _controller.OpenOverlay<OverlayVideoSettings>((object)_level ?? _theme, this);
        }

        public override void OnBack(UIInputController sender)
        {
            // The null source is never read; the Active check in HandleBackPressed still applies.
            HandleBackPressed(null);
        }

        private void HandleAudioChanged(ComponentThemeSlider sender, float amount)
        {
            // Any sender other than the SFX slider is treated as the music slider.
            if (sender == _sliderSFX)
            {
                AudioController.instance.SFXVolume = amount;
            }
            else
            {
                AudioController.instance.MusicVolume = amount;
            }
        }

        private void HandleColorBlindModePressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            // The mode is flipped first, and then the new value is reported as On or Off.
            OptionsController.instance.ColorBlindMode = !OptionsController.instance.ColorBlindMode;
            AnalyticsController.instance.TrackEvent("Settings", "ColorBlindMode", OptionsController.instance.ColorBlindMode ? "On" : "Off");
        }
    }
}
