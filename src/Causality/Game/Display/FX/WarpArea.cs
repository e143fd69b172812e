/*
 * Grows and shrinks a portal by tweening scaleWorld with DOTween, while Update applies startScale
 * × scaleWorld to the "PortalWorld" child every frame. Setup must run before the first Update,
 * because it finds that child. A Show that arrives during a Hide kills the hide tween, so its
 * completion never deactivates the object.
 */
using DG.Tweening;
using UnityEngine;

namespace Causality.Game.Display.FX
{
    public class WarpArea : MonoBehaviour
    {
        public bool IsShowing { get; private set; }
        public float scaleWorld { get; set; }

        private float _startScale;
        private Transform _portalWorld;

        public void Setup(float startScale=3f)
        {
            IsShowing = false;
            _portalWorld = transform.FindChild("PortalWorld");
            _startScale = startScale;
            scaleWorld = 1f;
        }

        public void Show(float size, float time)
        {
            if (IsShowing) return;
            IsShowing = true;
            gameObject.SetActive(true);
            // Tweens are tagged with this object as their id, so this call cancels whichever tween
            // is still running.
            DOTween.Kill(this);
            DOTween.To(()=>scaleWorld, x=>scaleWorld = x, size, time).SetEase(Ease.Linear).SetId(this);
        }

        public void Hide(float time)
        {
            if (IsShowing == false) return;
            IsShowing = false;
            DOTween.Kill(this); 
            // The object is deactivated only when this tween finishes.
            DOTween.To(()=>scaleWorld, x=>scaleWorld = x, 0f, time).SetEase(Ease.InOutExpo).SetId(this).OnComplete(OnHideComplete);
        }

        private void OnHideComplete()
        {
            gameObject.SetActive(false);
        }

        protected void Update()
        {
            _portalWorld.localScale = GameDefs.vectorOne * (_startScale * scaleWorld);
        }
    }
}
