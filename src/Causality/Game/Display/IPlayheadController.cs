/*
 * Contract for a playhead with current position, total time, enabled flag, and movement controls.
 */
using DG.Tweening;
using UnityEngine;

namespace Causality.Game.Display
{
    public interface IPlayheadController
    {
        float playhead { get; }

        float timeTotal { get; }

        bool enabled { get; }

        void ChangePlayhead(float amount);

        /// <summary>
        /// The ease defaults to DOTween's OutQuad curve.
        /// </summary>
        void MovePlayheadTo(float target, float time, Ease ease = Ease.OutQuad, bool smoothStop = false);

        void StopPlayhead();
    }
}
