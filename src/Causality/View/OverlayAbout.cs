#region Using Statements
using System.Collections;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;
using Causality.View.Components;
using DG.Tweening;
using UView;
using UnityEngine;
#endregion

namespace Causality.View
{
    public sealed class OverlayAbout : AbstractViewWithSelectables
    {
        #region Constants

        /// <summary>
        /// Added to the shared delay after each fade-in. At 0 every fade starts at once, and
        /// OnShowComplete runs after 0.3 s, the fade length.
        /// </summary>
        const float kDelayStep = 0f;

        const string kAbout = "CAUSALITY ^c999fV.{0}";

        const string kAbout2 = "^c999f{0} ^cffff{1}";

        #endregion

        #region Fields

        [SerializeField]
        ComponentThemeButton _buttonBack;

        [SerializeField]
        ComponentThemeButton _buttonMoreInfo;

        [SerializeField]
        tk2dTextMesh _textAbout;

        [SerializeField]
        tk2dTextMesh _textAbout2;

        [SerializeField]
        tk2dTextMesh _textCopyright;

        [SerializeField]
        tk2dSprite _spriteLogo;

        [SerializeField]
        tk2dSlicedSprite _spriteDivider;

        [SerializeField]
        tk2dCameraAnchor _anchorLowerCenter;

        ThemeVO _theme;

        LevelVO _level;

        /// <summary>
        /// Counts up with each credit swap and is never reset after OnCreate. It is taken modulo
        /// the credit count, so it wraps around the credits.
        /// </summary>
        int _creditIndex;

        string[] _credits;

        #endregion

        #region Constructors
        #endregion

        #region AbstractView

        protected override void OnCreate ()
        {
            // The lower-centre anchor follows the main camera.
            _anchorLowerCenter.AnchorCamera = Camera.main;

            _buttonBack.ButtonPressedEvent += HandleBackPressed;
            _buttonMoreInfo.ButtonPressedEvent += HandleMoreInfoPressed;

            // Each entry pairs a localised role label with a name through kAbout2, giving one line
            // per contributor for RoutineCredits to cycle through.
            _credits = new string[] {
                                string.Format(kAbout2, LocalisationController.instance.GetString("AboutCreatedBy"), "DORNERIA"),
                                string.Format(kAbout2, LocalisationController.instance.GetString("AboutCodeBy"), "ALEX MORGAN"),
                                string.Format(kAbout2, LocalisationController.instance.GetString("AboutArtBy"), "SAM TAYLOR"),
                                string.Format(kAbout2, LocalisationController.instance.GetString("AboutSoundBy"), "JORDAN BLAKE")
                                };

            // The serialized text of _textAbout is itself the format string, so it must hold a {0}
            // placeholder for the version. Commit rebuilds the mesh with the new text.
            _textAbout.text = string.Format(_textAbout.text, ApplicationDefs.kAppVersion);
            _textAbout.Commit();

            // Starting at 0 makes RoutineCredits show the first credit at once.
            _creditIndex = 0;
            StartCoroutine(RoutineCredits());
        }

        protected override void OnShowStart (object data)
        {
            // A LevelVO gives the theme indirectly: its levelSetId finds the level set, and that
            // set's theme name finds the ThemeVO. Any other data is read as a ThemeVO. Either way
            // the result must not be null, since its colour is read just below.
            if (data is LevelVO)
            {
                _level = data as LevelVO;
                _theme = DataController.instance.GetThemeForName(DataController.instance.GetLevelSetForID(_level.levelSetId).theme);
            }
            else
            {
                _theme = data as ThemeVO;
            }

            _buttonMoreInfo.Setup(_theme.colorLevelSelect);
            _buttonBack.Setup(_theme.colorLevelSelect);

            // Every element starts fully transparent in the theme colour, so the fade-ins below
            // run from 0 to 1.
            _buttonMoreInfo.alpha = 0f;
            _buttonBack.alpha = 0f;

            _spriteDivider.color = _theme.colorLevelSelect.SetAlpha(0f);
            _spriteLogo.color = _theme.colorLevelSelect.SetAlpha(0f);
            _textAbout.color = _theme.colorLevelSelect.SetAlpha(0f);
            _textAbout2.color = _theme.colorLevelSelect.SetAlpha(0f);
            _textCopyright.color = _theme.colorLevelSelect.SetAlpha(0f);

            // The delay builds up across the fades. With kDelayStep at 0 it stays 0 throughout.
            float delay = 0f;

            // Each tween is tagged with its target through SetId. Killing by that target first
            // stops a show or hide tween still running on the same element, so the two never fight
            // over its alpha.
            DOTween.Kill(_spriteLogo);
            DOTween.ToAlpha(() => _spriteLogo.color, x => _spriteLogo.color = x, 1f, 0.3f)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .SetId(_spriteLogo);
            delay += kDelayStep;

            DOTween.Kill(_textAbout);
            // Commit runs on every tween step so the text mesh is rebuilt with the new alpha.
            DOTween.ToAlpha(() => _textAbout.color, x => _textAbout.color = x, 1f, 0.3f)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .SetId(_textAbout)
                    .OnUpdate(_textAbout.Commit);
            delay += kDelayStep;

            DOTween.Kill(_textAbout2);
            DOTween.ToAlpha(() => _textAbout2.color, x => _textAbout2.color = x, 1f, 0.3f)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .SetId(_textAbout2)
                    .OnUpdate(_textAbout2.Commit);
            delay += kDelayStep;

            DOTween.Kill(_buttonMoreInfo);
            DOTween.To(() => _buttonMoreInfo.alpha, x => _buttonMoreInfo.alpha = x, 1f, 0.3f)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .SetId(_buttonMoreInfo);
            delay += kDelayStep;

            DOTween.Kill(_spriteDivider);
            DOTween.ToAlpha(() => _spriteDivider.color, x => _spriteDivider.color = x, 1f, 0.3f)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .SetId(_spriteDivider);
            delay += kDelayStep;


            DOTween.Kill(_buttonBack);
            DOTween.To(() => _buttonBack.alpha, x => _buttonBack.alpha = x, 1f, 0.3f)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .SetId(_buttonBack);
            delay += kDelayStep;

            DOTween.Kill(_textCopyright);
            DOTween.ToAlpha(() => _textCopyright.color, x => _textCopyright.color = x, 1f, 0.3f)
                    .SetEase(Ease.OutQuad)
                    .SetDelay(delay)
                    .SetId(_textCopyright)
                    .OnUpdate(_textCopyright.Commit);

            // Selection-based navigation is set up only off mobile, with the back button passed
            // in.
            if (ApplicationController.platform != Platform.Mobile)
            {
                SetupSelectables(_buttonBack);
            }

            AnalyticsController.instance.TrackScreen("About");

            // The wait is the 0.3 s fade plus the last added delay. With kDelayStep at 0,
            // OnShowComplete runs after 0.3 s.
            Invoke("OnShowComplete", 0.3f + delay);
        }

        protected override void OnHideStart ()
        {
            // Stops RoutineCredits, so no credit swap tween starts during or after the fade-out.
            StopAllCoroutines();

            DOTween.Kill(_spriteLogo);
            DOTween.ToAlpha(() => _spriteLogo.color, x => _spriteLogo.color = x, 0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_spriteLogo);

            DOTween.Kill(_textAbout);
            DOTween.ToAlpha(() => _textAbout.color, x => _textAbout.color = x, 0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_textAbout)
                    .OnUpdate(_textAbout.Commit);

            DOTween.Kill(_textAbout2);
            DOTween.ToAlpha(() => _textAbout2.color, x => _textAbout2.color = x, 0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_textAbout2)
                    .OnUpdate(_textAbout2.Commit);


            DOTween.Kill(_buttonMoreInfo);
            DOTween.To(() => _buttonMoreInfo.alpha, x => _buttonMoreInfo.alpha = x, 0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_buttonMoreInfo);

            DOTween.Kill(_spriteDivider);
            DOTween.ToAlpha(() => _spriteDivider.color, x => _spriteDivider.color = x, 0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_spriteDivider);

            DOTween.Kill(_buttonBack);
            DOTween.To(() => _buttonBack.alpha, x => _buttonBack.alpha = x, 0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_buttonBack);

            DOTween.Kill(_textCopyright);
            DOTween.ToAlpha(() => _textCopyright.color, x => _textCopyright.color = x, 0f, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_textCopyright)
                    .OnUpdate(_textCopyright.Commit);

            Invoke("OnHideComplete", 0.3f);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the current credit, then loops forever. Every 2 s it fades the line out over 0.25
        /// s, fades it back in and sets the next credit text just as the fade-in starts.
        /// </summary>
        IEnumerator RoutineCredits()
        {
            _textAbout2.text = _credits[_creditIndex];
            _textAbout2.Commit();

            while (true)
            {
                yield return new WaitForSeconds(2f);

                _creditIndex++;

                // Kills any tween on _textAbout2 still running, such as the show fade-in, before
                // the fade-out starts.
                DOTween.Kill(_textAbout2);
                DOTween.ToAlpha(() => _textAbout2.color, x => _textAbout2.color = x, 0f, 0.25f)
                        .SetEase(Ease.InQuad)
                        .SetId(_textAbout2)
                        .OnUpdate(_textAbout2.Commit);

                yield return new WaitForSeconds(0.25f);

                DOTween.ToAlpha(() => _textAbout2.color, x => _textAbout2.color = x, 1f, 0.25f)
                        .SetEase(Ease.OutQuad)
                        .SetId(_textAbout2)
                        .OnUpdate(_textAbout2.Commit);

                // The modulo wraps the index. With 4 credits, _creditIndex 5 gives 5 % 4 = 1, the
                // second credit.
                _textAbout2.text = _credits[_creditIndex%_credits.Length];
                _textAbout2.Commit();
            }
        }

        #endregion

        #region IEscapable

        public override void OnBack (UIInputController sender)
        {
            HandleBackPressed(null);
        }

        #endregion

        #region Handlers

        void HandleBackPressed(tk2dButton source)
        {
            // Presses are ignored unless the view is active, so a press during a show or hide
            // transition does nothing.
            if (state != ViewState.Active) return;

            // Passes back the LevelVO if one was given, otherwise the ThemeVO, so the menu opens
            // in the same context.
            _controller.OpenOverlay<OverlayMenu>(_level != null ? (object)_level : _theme, this);
        }

        void HandleMoreInfoPressed(tk2dButton source)
        {
            if (state != ViewState.Active) return;

            AnalyticsController.instance.TrackEvent("About", "More info", string.Empty, 0);

            Application.OpenURL("http://moreinfo.example/");
        }

        #endregion
    }
}
