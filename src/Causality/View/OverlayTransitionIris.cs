/*
 * Plays an iris wipe as an overlay between locations, driven by a TransitionVO passed as show
 * data. The iris has an outer and an inner size, each animated between zero and the camera's
 * half-diagonal. A shown iris rests at outer full and inner zero; every show path ends there and
 * every animated hide starts from it. After showing, a coroutine waits two frames and changes
 * location, then closes the overlay at once or, if the transition says to wait, once the target
 * view reports its show complete. In transitions hide instantly; others play the closing half of
 * the wipe.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;
using UView;

namespace Causality.View
{
    //================================================================================
    // OverlayTransitionIris (Animated)
    //================================================================================
    public sealed class OverlayTransitionIris : AbstractViewWithSelectables
    {
        //================================================================================
        // Serialized
        //================================================================================
        [SerializeField] private Iris _iris;

        //================================================================================
        // Members
        //================================================================================
        private float _size;
        /// <summary>
        /// Stored by OnShowStart and read by the coroutine, OnHideStart and the event handler, so a
        /// show must come before any of them.
        /// </summary>
        private TransitionVO _transition;

        //================================================================================
        // Constructor
        //================================================================================
        public OverlayTransitionIris() : base() {}

        //================================================================================
        // Public
        //================================================================================
        protected override void OnCreate()
        {
        	_iris.gameObject.SetActive(true);
            _iris.outerSize = 0.0f;
            _iris.innerSize = 0.0f;
            _iris.Setup();

            // _size is half the diagonal of the main camera in pixels, the distance from its
            // centre to a corner: 1920x1080 gives sqrt(960² + 540²) ≈ 1101.5.
            var width = UnityEngine.Camera.main.pixelWidth * 0.5f;
            var height = UnityEngine.Camera.main.pixelHeight * 0.5f;
            _size = Mathf.Sqrt(width * width + height * height);
        }

        public override void DestroyView()
        {
            _controller.EventShowComplete -= HandleEventShowComplete;
            base.DestroyView();
        }

        //================================================================================
        // Internal Implementation
        //================================================================================
        protected override void OnShowStart(object data)
        {
            _transition = data as TransitionVO;
            // An Out transition opens straight into the shown state with no animation.
            if (_transition.type == TransitionType.Out)
            {
                _iris.outerSize = _size;
                _iris.innerSize = 0.0f;
                _iris.ForceUpdate();
                OnShowComplete();
                return;
            }

            // Stops any iris tween still running from a previous show or hide; every iris tween
            // uses _iris as its id.
            DOTween.Kill(_iris);

            // Reverse starts with both sizes at full and shrinks inner to zero; forward keeps the
            // current sizes (both zero right after OnCreate) and grows outer to full. Both end at
            // outer full, inner zero.
            if (_transition.reverse)
            {
                Singleton<AudioController>.instance.Play("transitionLevelOut", "Level Select", _transition.delay, 1.0f);

                _iris.outerSize = _size;
                _iris.innerSize = _size;
                _iris.ForceUpdate();

                DOTween.To(() => { return _iris.innerSize; }, x => _iris.innerSize = x, 0.0f, 0.4f)
                    .SetEase(Ease.InQuad)
                    .SetId(_iris)
                    .SetDelay(_transition.delay)
                    .OnComplete(OnShowComplete);
            }
            else
            {
                // Unlike the reverse branch, this sound is not delayed by the transition delay,
                // though the tween below is.
                Singleton<AudioController>.instance.Play("transitionLevelIn", "Level Select", 0.0f, 1.0f);

                _iris.ForceUpdate();

                DOTween.To(() => { return _iris.outerSize; }, x => _iris.outerSize = x, _size, 0.3f)
                    .SetEase(Ease.InQuad)
                    .SetId(_iris)
                    .SetDelay(_transition.delay)
                    .OnComplete(OnShowComplete);
            }
        }

        protected override void OnShowComplete()
        {
            base.OnShowComplete();
            // base.OnShowComplete runs now, while the location change waits two frames in the
            // coroutine.
            StartCoroutine(RoutineDelayedShowComplete());
        }

        private IEnumerator RoutineDelayedShowComplete()
        {
            yield return null;
            yield return null;

            if (_transition.waitTillShowComplete)
            {
                _controller.EventShowComplete += HandleEventShowComplete;
                this.ChangeLocation(_transition.targetLocation, _transition.targetData);
            }
            else
            {
                ChangeLocation(_transition.targetLocation, _transition.targetData);
                this.CloseOverlay(this);
            }
        }

        protected override void OnHideStart()
        {
            if (_transition.type == TransitionType.In)
            {
                OnHideComplete();
                return;
            }

            DOTween.Kill(_iris);

            _iris.outerSize = _size;
            _iris.innerSize = 0.0f;
            _iris.ForceUpdate();

            // Only Out transitions wait the delay here; other kinds already waited it on the show
            // tween.
            var delay = (_transition.type == TransitionType.Out) ? _transition.delay : 0.0f;

            // Reverse closes by shrinking outer to zero in 0.3 s; forward closes by growing inner
            // to full in 0.4 s, the mirror of the reverse opening.
            if (_transition.reverse)
            {
                DOTween.To(() => { return _iris.outerSize; }, x => _iris.outerSize = x, 0.0f, 0.30f)
                    .SetEase(Ease.OutQuad)
                    .SetId(_iris)
                    .SetDelay(delay)
                    .OnComplete(OnHideComplete);
            }
            else
            {
                Singleton<AudioController>.instance.Play("transitionLevelIn2", "Level Select", 0.0f, 1.0f);

                DOTween.To(() => { return _iris.innerSize; }, x => _iris.innerSize = x, _size, 0.40f)
                    .SetEase(Ease.InQuad)
                    .SetId(_iris)
                    .SetDelay(delay)
                    .OnComplete(OnHideComplete);
            }
        }

        //================================================================================
        // EVENT HANDLERS
        //================================================================================
        private void HandleEventShowComplete(ViewController sender, System.Type view, ViewDisplayMode displayMode)
        {
            // Only the target view's completion counts; the handler unsubscribes before closing so
            // it runs once.
            if (view == _transition.targetLocation)
            {
                _controller.EventShowComplete -= HandleEventShowComplete;
                CloseOverlay(this);
            }
        }
    }
}
