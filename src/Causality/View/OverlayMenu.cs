/*
 * Builds and animates a themed menu overlay whose visible buttons depend on the platform, the
 * active input source and whether the current location is ViewGame. OnCreate wires each button's
 * press event once. OnShowStart picks a theme, and optionally a level, from the data it is given,
 * lays out the active buttons top to bottom and fades them in with DOTween, using each element as
 * its tween id so later Kill calls can stop it. OnHideStart fades everything out unless a
 * transition overlay is open. Button handlers check that the view is Active, then open other
 * overlays, leave the game or quit, passing on the level or theme so those overlays use the same
 * colours.
 */
using DG.Tweening;
using UnityEngine;
using UView;

namespace Causality.View
{
    using Causality.IO;
    using Causality.Model;
    using Causality.Model.Data;
    using Causality.Model.Services;
    using Causality.View.Components;

    public sealed class OverlayMenu : AbstractViewWithSelectables
    {
        /// <summary>
        /// With the step at zero, every delay computed in OnShowStart stays 0, so all elements fade
        /// in together; a positive value would stagger each successive row by that many seconds.
        /// </summary>
        private const float kDelayStep = 0.0f;

        [Header("Components")]
        [SerializeField]
        private Transform _containerButtons;

        [SerializeField]
        private tk2dSprite _spriteIcon;

        [SerializeField]
        private tk2dSlicedSprite _spriteDivider;

        [SerializeField]
        private ComponentLevelName _levelName;

        [SerializeField]
        private ComponentThemeButton _buttonBack;

        [SerializeField]
        private ComponentThemeButton _buttonAbout;

        [SerializeField]
        private ComponentThemeButton _buttonSettings;

        [SerializeField]
        private ComponentThemeButton _buttonControls;

        [SerializeField]
        private ComponentThemeButton _buttonAchievements;

        [SerializeField]
        private ComponentThemeButton _buttonQuitToMenu;

        [SerializeField]
        private ComponentThemeButton _buttonQuitToDesktop;

        /// <summary>
        /// _buttons is a serialized list whose order sets the top-to-bottom layout. Only entries
        /// active in the hierarchy are placed, and the entry equal to _buttonBack gets the divider
        /// drawn above it.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        private ComponentThemeButton[] _buttons;

        /// <summary>
        /// Set only when OnShowStart receives a LevelVO. When non-null it adds the level name row
        /// and is handed to follow-up overlays in place of the theme.
        /// </summary>
        private LevelVO _level;
        private ThemeVO _theme;

        /// <summary>
        /// Handlers are attached once, when the view is created, rather than on every show.
        /// </summary>
        protected override void OnCreate()
        {
            _buttonAchievements.ButtonPressedEvent += HandleAchievementsPressed;
            _buttonAbout.ButtonPressedEvent += HandleAboutPressed;
            _buttonBack.ButtonPressedEvent += HandleBackPressed;
            _buttonSettings.ButtonPressedEvent += HandleSettingsPressed;
            _buttonControls.ButtonPressedEvent += HandleControlsPressed;
            _buttonQuitToMenu.ButtonPressedEvent += HandleQuitToMenuPressed;
            _buttonQuitToDesktop.ButtonPressedEvent += HandleQuitToDesktopPressed;
        }

        protected override void OnShowStart(object data)
        {
            AnalyticsController.instance.TrackScreen("Menu");

            float delayStep = kDelayStep;

            // The fade backdrop is opened only if it isn't open already, so an open fade is reused
            // rather than opened a second time.
            if (!_controller.IsOverlayOpen<OverlayFade>())
            {
                OpenOverlay<OverlayFade>();
                delayStep = 0.0f;
            }

            // Setup.
            if (data is ThemeVO)
            {
                _theme = data as ThemeVO;
            }
            else if (data is LevelVO)
            {
                // A level's theme takes two lookups: levelSetId gives the level set, and that
                // set's theme name gives the ThemeVO.
                _level = data as LevelVO;
                _theme = DataController.instance.GetThemeForName(DataController.instance.GetLevelSetForID(_level.levelSetId).theme);
            }
            else
            {
                // Any other data, including null, falls back to the default theme.
                _theme = DataController.instance.GetThemeForName(ThemeName.Default);
            }

            // inGame hides About and shows Quit to Menu while the game view is the current
            // location, and does the reverse elsewhere.
            bool inGame = (_controller.currentLocation is ViewGame);

            _buttonAbout.gameObject.SetActive(!inGame);
            // Controls appears only on desktop, and only when the active input source is something
            // other than the mouse.
            _buttonControls.gameObject.SetActive(ApplicationController.platform == Platform.Desktop &&
                                                 UIInputController.instance.activeInputSource != InputSource.Mouse);

            _buttonQuitToMenu.gameObject.SetActive(inGame);
            _buttonQuitToDesktop.gameObject.SetActive(ApplicationController.platform == Platform.Desktop);

            // Achievements is hidden on every show, so the layout loop below always skips it.
            _buttonAchievements.gameObject.SetActive(false);

            // Both sprites start at the theme colour with alpha 0. Killing the tweens by id first
            // stops any fade left running from an earlier show or hide, so it can't overwrite
            // these starting values.
            _spriteIcon.color = _spriteDivider.color = _theme.colorLevelSelect.SetAlpha(0.0f);
            DOTween.Kill(_spriteIcon);
            DOTween.Kill(_spriteDivider);
            DOTween.Kill(_levelName);

            DOTween.ToAlpha(() => _spriteIcon.color, x => _spriteIcon.color = x, 1.0f, 0.3f).
                    SetEase(Ease.OutQuad).SetId(_spriteIcon);

            _spriteIcon.transform.localPosition = new Vector3(0.0f, 0.0f);
            // y tracks where the next row goes and decreases as rows are placed. Rows start at
            // -100, or at -180, the same value given to the level name, when a level is set.
            float y = -100.0f;
            float delay = delayStep;

            if (_level != null)
            {
                _levelName.gameObject.SetActive(true);
                _levelName.Setup(_level, _theme);
                _levelName.transform.localPosition = new Vector3(0.0f, -180.0f);
                y = -180.0f;
                DOTween.To(() => _levelName.alpha, x => _levelName.alpha = x, 1.0f, 0.3f).SetDelay(delay).SetEase(Ease.OutQuad).SetId(_levelName);
                delay += delayStep;
            }
            else
            {
                _levelName.gameObject.SetActive(false);
            }

            // Each active button sits 50 below the previous one, and _buttonBack gets an extra 32
            // gap with the divider 10 above its row. For example, with no level and two active
            // buttons before Back: -100, -150, then y is -200, the divider goes to -190, Back goes
            // to -232 and y ends at -282.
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
                        delay += delayStep;
                    }

                    // The same button instances are reused on every show, so each one is re-themed
                    // and reset to alpha 0 before its fade-in.
                    button.Setup(_theme.colorLevelSelect);
                    button.alpha = 0.0f;
                    button.transform.localPosition = new Vector3(0.0f, y);

                    DOTween.Kill(button);
                    DOTween.To(() => button.alpha, x => button.alpha = x, 1.0f, 0.3f).SetDelay(delay).SetEase(Ease.OutQuad).SetId(button);
                    delay += delayStep;
                    y -= 50.0f;
                }
            }

            // After the loop y is one step past the last row, so y + 50 is that row; the container
            // moves up by half of it to centre the column. Continuing the example, (-282 + 50) *
            // -0.5 = 116.
            _containerButtons.transform.localPosition = new Vector3(0.0f, ((y + 50.0f) * -0.5f), -11.0f);

            // Selectable focus starting at _buttonBack is set up on every platform except mobile.
            if (ApplicationController.platform != Platform.Mobile)
            {
                SetupSelectables(_buttonBack);
            }

            // OnShowComplete is called by name after 0.3 s, the length of the fades; because the
            // delays are zero, no further wait is added.
            Invoke("OnShowComplete", 0.3f);
        }

        /// <summary>
        /// The authentication listener is removed first, so a sign-in started from Achievements
        /// can't call back after the menu has started hiding.
        /// </summary>
        protected override void OnHideStart()
        {
            // Cleanup event handlers
            ApplicationController.dataProvider.EventAuthenticated -= HandleEventAuthenicated;

            // Transitions handle the popup close.
            if (_controller.IsOverlayOpen<OverlayTransition>() ||
                _controller.IsOverlayOpen<OverlayTransitionIris>())
            {
                // While a transition overlay is open, the elements are left untouched and
                // completion is signalled after 0.5 s.
                Invoke("OnHideComplete", 0.5f);

                return;
            }

            DOTween.Kill(_spriteIcon);
            DOTween.Kill(_spriteDivider);
            DOTween.Kill(_levelName);

            DOTween.ToAlpha(() => _spriteIcon.color, x => _spriteIcon.color = x, 0.0f, 0.3f).
                    SetEase(Ease.InQuad).SetId(_spriteIcon);

            DOTween.ToAlpha(() => _spriteDivider.color, x => _spriteDivider.color = x, 0.0f, 0.3f).SetEase(Ease.InQuad).SetId(_spriteDivider);
            DOTween.To(() => _levelName.alpha, x => _levelName.alpha = x, 0.0f, 0.3f).SetEase(Ease.InQuad).SetId(_levelName);

            // Only buttons active in the hierarchy are faded out, the same set that was faded in.
            for (int i = 0, length = _buttons.Length; i < length; ++i)
            {
                var button = _buttons[i];
                if (button.gameObject.activeInHierarchy)
                {
                    DOTween.Kill(button);
                    DOTween.To(() => button.alpha, x => button.alpha = x, 0.0f, 0.3f).SetEase(Ease.InQuad);
                }
            }

            Invoke("OnHideComplete", 0.3f);
        }

        /// <summary>
        /// The back input calls HandleBack directly, without the Active check and the 0.2 s delay
        /// that a button press goes through.
        /// </summary>
        public override void OnBack(UIInputController sender)
        {
            HandleBack();
        }

        private void HandleBackPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            // The press waits 0.2 s before HandleBack runs. Invoke finds the method by its name
            // string, so renaming HandleBack breaks this call.
            Invoke("HandleBack", 0.2f);
        }

        /// <summary>
        /// The tracked screen is the one being returned to. In game it is the level, with trackedId
        /// padded to three digits (7 becomes "Level/007"), or "Level/Test" without a level; outside
        /// the game it is "LevelSelect".
        /// </summary>
        private void HandleBack()
        {
            if (_controller.currentLocation is ViewGame)
            {
                if (_level != null)
                {
                    AnalyticsController.instance.TrackScreen("Level/" + _level.trackedId.ToString("000"));
                }
                else
                {
                    AnalyticsController.instance.TrackScreen("Level/Test");
                }
            }
            else
            {
                AnalyticsController.instance.TrackScreen("LevelSelect");
            }

            // The fade and the menu are closed together, and Back's selected state is cleared so
            // it doesn't show as selected on the next show.
            CloseOverlay<OverlayFade>();
            CloseOverlay<OverlayMenu>();
            _buttonBack.ToggleSelected(false, false);
        }

        private void HandleAboutPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            // The (object) cast lets ?? join two unrelated types: the level is passed when set,
            // otherwise the theme.
            _controller.OpenOverlay<OverlayAbout>((object)_level ?? _theme, this);
        }

        private void HandleSettingsPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            _controller.OpenOverlay<OverlaySettings>((object)_level ?? _theme, this);
        }

        private void HandleControlsPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            _controller.OpenOverlay<OverlayControls>((object)_level ?? _theme, this);
        }

        private void HandleQuitToMenuPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            CloseOverlay<OverlayFade>();
            CloseOverlay<OverlayMenu>();

            // The menu holds no reference to the game view, so it is found in the scene and handed
            // the current level.
            GameObject.FindObjectOfType<ViewGame>().ExitToMenu(_level, 0.4f);
        }

        private void HandleQuitToDesktopPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            // Quitting happens only through HandleQuitConfirmed, which the alert calls if the
            // player confirms.
            var vo = new AlertVO(_theme.colorLevelSelect, "MessageQuit", "QuitToDesktop", "AlertOk", "AlertCancel", HandleQuitConfirmed);
            OpenOverlay<OverlayAlert>(vo);
        }

        private void HandleQuitConfirmed()
        {
            Application.Quit();
        }

        private void HandleAchievementsPressed(tk2dButton source)
        {
            if (state != ViewState.Active)
            {
                return;
            }

            // When not signed in, a listener is attached and authentication starts; the
            // achievements UI opens only once that listener sees success.
            if (!ApplicationController.dataProvider.IsAuthenticated)
            {
                ApplicationController.dataProvider.EventAuthenticated += HandleEventAuthenicated;
                ApplicationController.dataProvider.Authenticate(true);
            }
            else
            {
                UnityEngine.Social.ShowAchievementsUI();
            }
        }

        private void HandleEventAuthenicated(IGameDataProvider dataProvider)
        {
            // The handler removes itself first so it runs once per request; if authentication
            // fails, nothing is shown.
            ApplicationController.dataProvider.EventAuthenticated -= HandleEventAuthenicated;

            if (dataProvider.IsAuthenticated)
            {
                UnityEngine.Social.ShowAchievementsUI();
            }
        }
    }
}
