/*
 * Fades a full-screen sliced sprite to a colour and back to carry the game between locations,
 * driven by a TransitionVO given as show data. Showing fades the sprite in, or snaps it opaque for
 * Out transitions, then changes location. The overlay then closes at once or, when the transition
 * says to wait, after the controller reports the target view shown. Hiding fades the sprite out,
 * except for In transitions, which hide instantly. Every later step reads the TransitionVO stored
 * on show.
 */
using DG.Tweening;
using UnityEngine;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;
using UView;

namespace Causality.View
{
    //================================================================================
    // OverlayTransition (Sliced)
    //================================================================================
    public sealed class OverlayTransition : AbstractViewWithSelectables
    {
        //================================================================================
        // Serialized
        //================================================================================
        [SerializeField] private tk2dSlicedSprite _spriteFade;

        //================================================================================
        // Members
        //================================================================================
        private TransitionVO _transition;

        //================================================================================
        // Constructor
        //================================================================================
        public OverlayTransition() : base() {}

        //================================================================================
        // Public
        //================================================================================
        protected override void OnCreate()
        {
            // Only the RGB of this assignment survives, since the next line zeroes alpha: at
            // startup the sprite begins as transparent white, elsewhere it keeps its scene colour
            // at alpha 0.
            if (_controller.currentLocation is ViewStartup)
            {
                _spriteFade.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
            _spriteFade.color = UtilsColor.SetAlpha(_spriteFade.color, 0f);
        }

        public override void DestroyView()
        {
            // Removes the handler added in OnShowComplete in case the overlay is destroyed before
            // the target view finishes showing.
            _controller.EventShowComplete -= HandleEventShowComplete;
            base.DestroyView();
        }

        //================================================================================
        // Internal Implementation
        //================================================================================
        protected override void OnShowStart(object data)
        {
            // Data must be a TransitionVO; the cast gives null otherwise and the next line
            // dereferences it.
            _transition = data as TransitionVO;
            // An Out transition starts from an already covered screen, so the sprite is made
            // opaque in the fade colour and the show completes without a tween.
            if (_transition.type == TransitionType.Out)
            {
                _spriteFade.color = UtilsColor.SetAlpha(_transition.fadeColor, 1.0f);
                OnShowComplete();
                return;
            }

            _spriteFade.color = UtilsColor.SetAlpha(_transition.fadeColor, 0f);

            // Killing by the sprite id, set on the tween below, stops any fade still running from
            // an earlier show or hide before this one writes the same colour.
            DOTween.Kill(_spriteFade);
            DOTween.ToAlpha(() => { return _spriteFade.color; }, x => _spriteFade.color = x, 1.0f, 0.50f)
                .SetEase(Ease.InOutQuad)
                .SetId(_spriteFade)
                .SetDelay(_transition.delay)
                .OnComplete(OnShowComplete);
        }

        protected override void OnShowComplete()
        {
            base.OnShowComplete();

            if (_transition.waitTillShowComplete)
            {
                // Subscribing before ChangeLocation means a show-complete raised during that call
                // is still caught.
                _controller.EventShowComplete += HandleEventShowComplete;
                this.ChangeLocation(_transition.targetLocation, _transition.targetData);
            }
            else
            {
                this.ChangeLocation(_transition.targetLocation, _transition.targetData);
                this.CloseOverlay<OverlayTransition>();
            }
        }

        protected override void OnHideStart()
        {
            if (_transition.type == TransitionType.In)
            {
                OnHideComplete();
                return;
            }

            _spriteFade.color = UtilsColor.SetAlpha(_spriteFade.color, 1.0f);
            // This value is the fade-out duration, not an alpha: a fade colour with red above 0.9,
            // such as white, clears over 1.0 s, while black (red 0) clears over 0.4 s.
            var target = (_transition.fadeColor.r > 0.9f) ? 1.0f : 0.4f;

            DOTween.Kill(_spriteFade);
            DOTween.ToAlpha(() => { return _spriteFade.color; }, x => _spriteFade.color = x, 0, target)
                .SetEase(Ease.InOutQuad)
                .SetId(_spriteFade)
                .OnComplete(OnHideComplete);
        }

        //================================================================================
        // EVENT HANDLERS
        //================================================================================
        private void HandleEventShowComplete(ViewController sender, System.Type view, ViewDisplayMode displayMode)
        {
            // Completions of other views are ignored; the handler removes itself before closing so
            // it acts only once.
            if (view == _transition.targetLocation)
            {
                _controller.EventShowComplete -= HandleEventShowComplete;
                CloseOverlay<OverlayTransition>();
            }
        }
    }
}
