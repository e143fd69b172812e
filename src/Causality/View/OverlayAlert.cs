/*
 * Shows a modal alert described by an AlertVO: localised message and button texts, all tinted with
 * the alert's colour, over a fade backdrop. The box drops in from above and leaves downward. Its
 * finished show tween triggers OnShowComplete, which starts RoutineTimer when the AlertVO has a
 * positive timeout. OK, Cancel, Back and timer expiry each run the matching optional callback and
 * close the overlay.
 */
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
    public sealed class OverlayAlert : AbstractViewWithSelectables
    {
        #region Fields

        [SerializeField]
        ComponentThemeButton _buttonOk;

        [SerializeField]
        ComponentThemeButton _buttonCancel;

        [SerializeField]
        tk2dTextMesh _textInfo;

        [SerializeField]
        tk2dSlicedSprite _spriteFade;

        [SerializeField]
        tk2dSlicedSprite _spriteBox;

        [SerializeField]
        tk2dSlicedSprite _spriteDivider;

        [SerializeField]
        tk2dSpriteAnimator _spriteTimerAnimation;

        [SerializeField]
        tk2dSprite _spriteTimer;

        [SerializeField]
        tk2dSprite _spriteTimerOutline;

        AlertVO _alertVO;

        #endregion

        #region Constructors
        #endregion

        #region AbstractView

        protected override void OnCreate ()
        {
            _buttonOk.ButtonPressedEvent += HandleOkPressed;
            _buttonCancel.ButtonPressedEvent += HandleCancelPressed;
        }

        protected override void OnShowStart (object data)
        {
            // The data must be an AlertVO. A null here would fail on the next line.
            _alertVO = data as AlertVO;

            // The timer graphic shows only for alerts with a positive timeout, and it always
            // starts on frame 0.
            _spriteTimerAnimation.gameObject.SetActive(_alertVO.timeout > 0);
            _spriteTimerAnimation.SetFrame(0);

            _buttonOk.Setup(_alertVO.color);
            _buttonOk.textLabel.text = LocalisationController.instance.GetString(_alertVO.okText);
            _buttonOk.textLabel.Commit();

            _buttonCancel.Setup(_alertVO.color);
            _buttonCancel.textLabel.text = LocalisationController.instance.GetString(_alertVO.cancelText);
            _buttonCancel.textLabel.Commit();

            _spriteBox.color = _alertVO.color;
            _spriteDivider.color = _alertVO.color;

            _spriteTimer.color = _alertVO.color;
            _spriteTimerOutline.color = _alertVO.color;

            _textInfo.color = _alertVO.color;
            _textInfo.text = LocalisationController.instance.GetString(_alertVO.text);
            _textInfo.Commit();

            DOTween.Kill(_spriteFade);
            DOTween.Kill(_spriteBox);
            _spriteFade.color = _spriteFade.color.SetAlpha(0f);
            // The backdrop fades from clear to 0.7 alpha and stays partly see-through.
            DOTween.ToAlpha(() => _spriteFade.color, x => _spriteFade.color = x, 0.7f, 0.3f)
                .SetEase(Ease.OutQuad)
                .SetId(_spriteFade);


            // The current local position is kept as the target, and the box is placed 200 units
            // above half the screen height, so it slides down into place.
            Vector3 position = _spriteBox.transform.localPosition;
            Vector3 newPosition = position;
            position.y = Screen.height * 0.5f + 200f;
            _spriteBox.transform.localPosition = position;

            // The slide starts after a 0.2 s delay, and OutBack overshoots slightly.
            // OnShowComplete fires only when the slide finishes, so the view is not active until
            // then.
            _spriteBox.transform.DOLocalMove(newPosition, 0.3f)
                .SetEase(Ease.OutBack)
                .SetDelay(0.2f)
                .SetId(_spriteBox)
                .OnComplete(OnShowComplete);

            if (ApplicationController.platform != Platform.Mobile)
            {
                SetupSelectables(_buttonCancel);
            }

            AudioController.instance.Play("alertIn", "UI", 0.2f);

            AnalyticsController.instance.TrackScreen("Alert/" + _alertVO.tag);
        }

        protected override void OnShowComplete ()
        {
            base.OnShowComplete();

            if (_alertVO.timeout > 0)
            {
                // It is started by name so that StopCoroutine("RoutineTimer") in OnHideStart can
                // stop it.
                StartCoroutine("RoutineTimer");
            }
        }

        protected override void OnHideStart ()
        {
            StopCoroutine("RoutineTimer");

            DOTween.Kill(_spriteFade);
            DOTween.Kill(_spriteBox);
            DOTween.ToAlpha(() => _spriteFade.color, x => _spriteFade.color = x, 0f, 0.3f)
                .SetEase(Ease.InQuad)
                .SetId(_spriteFade);

            Vector3 position = _spriteBox.transform.localPosition;
            // Only y changes, so the box drops straight down past the bottom by the same 200-unit
            // margin it came in from above.
            position.y = -(Screen.height * 0.5f + 200f);
            _spriteBox.transform.DOLocalMove(position, 0.3f)
                .SetEase(Ease.InBack)
                .SetId(_spriteBox)
                .OnComplete(OnHideComplete);

            AudioController.instance.Play("alertOut", "UI", 0.1f);
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The OK callback is optional and runs before the overlay starts closing.
        /// </summary>
        void HandleOkPressed(tk2dButton source)
        {
            if (state != ViewState.Active) return;

            if (_alertVO.onOk != null)
            {
                _alertVO.onOk();
            }

            CloseOverlay(this);
        }

        void HandleCancelPressed(tk2dButton source)
        {
            if (state != ViewState.Active) return;

            if (_alertVO.onCancel != null)
            {
                _alertVO.onCancel();
            }

            CloseOverlay(this);
        }

        #endregion

        #region Routines

        IEnumerator RoutineTimer ()
        {
            // Index of the last frame of the timer clip, so the frames run across the whole
            // timeout.
            int l = _spriteTimerAnimation.CurrentClip.frames.Length - 1;

            _spriteTimerAnimation.SetFrame(0);

            float startTime = Time.time;
            while (Time.time - startTime < _alertVO.timeout)
            {
                // The elapsed fraction maps onto the frames. With 11 frames (l = 10) and a 5 s
                // timeout, 2 s in gives p = 0.4 and frame 4.
                float p = (Time.time - startTime) / _alertVO.timeout;
                _spriteTimerAnimation.SetFrame(Mathf.RoundToInt(p * l));

                yield return null;
            }

            // Timeout counts as a cancel. It runs onCancel and closes, but only while the view is
            // still active.
            HandleCancelPressed(null);
        }

        #endregion

        #region IEscapable

        /// <summary>
        /// The back input acts as Cancel.
        /// </summary>
        public override void OnBack (UIInputController sender)
        {
            HandleCancelPressed(null);
        }

        #endregion
    }
}
