/*
 * On Awake, picks a random start frame and duration within the inspector ranges and writes them to
 * a TimelineAnimator on the same object, if there is one. Otherwise the values are discarded.
 */
using DG.Tweening;
using UnityEngine;

#pragma warning disable 649

namespace Causality.Game.Display.Tools
{
    public class TalvebexTimelineAnimatorRandomiser : MonoBehaviour
    {
        public float minStartFrame;
        public float maxStartFrame=4;
        public float minDuration=1;
        public float maxDuration=4;

        private void Awake()
        {
            float startFrame = Random.Range(minStartFrame, maxStartFrame);
            float duration = Random.Range(minDuration, maxDuration);
            var timelineAnimator = GetComponent<TimelineAnimator>();
            if (timelineAnimator)
            {
                timelineAnimator.startFrame = startFrame;
                timelineAnimator.duration = duration;
            }
        }

    }
}
