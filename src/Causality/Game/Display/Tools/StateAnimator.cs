/*
 * Blends several animation clips into one pose by hand. Setup registers each state's clip with the
 * Animation component, and callers set per-state weights and start frames. UpdateAnimator then
 * samples every clip at a time taken from a shared timeline, normalising the weights and disabling
 * the states again afterwards so the Animation component never plays them on its own. Setup must
 * run before UpdateAnimator, because it fills in the clip names.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649

namespace Causality.Game.Display.Tools
{
    [System.Serializable]
    public class StateAnimator : MonoBehaviour
    {
        public Animation animation;
        public List<StateAnimatorState> states = new List<StateAnimatorState>();

        public void Setup()
        {
            animation.Stop();
            for(int i = 0, c = states.Count; i < c; i++)
            {
                var state = states[i];
                state.weight = 0f;
                state.startFrame = 0f;
                // Clips are registered under their own names, and UpdateAnimator later looks them
                // up by that name.
                state.clipName=state.clip.name;
                if (animation.GetClip(state.clip.name) == null)
                {
                    animation.AddClip(state.clip, state.clipName);
                }
            }
        }

        public void SetStateWeight(string stateName, float weight)
        {
            var state = GetStateForName(stateName);
            // Unknown names are ignored, and weights are clamped to 0–1 before the normalisation
            // in UpdateAnimator.
            if(state!=null)state.weight = Mathf.Clamp01(weight);
        }

        public StateAnimatorState GetStateForName(string name)
        {
            for (int i = 0, c = states.Count; i < c; i++)
            {
                var state = states[i];
                // Returns the first state with a matching name, or null.
                if (state.name == name)
                {
                    return state;
                }
            }
            return null;
        }

        public void SetStateStartFrame(string stateName, float frame)
        {
            var state = GetStateForName(stateName);
            if(state!=null)state.startFrame = frame;
        }

        public void UpdateAnimator(float delta, float totalDelta, float duration)
        {
            float totalWeight = 0f;
            int i = 0;
            int c = states.Count;
            for (; i < c; i++)
            {
                var state = states[i];
                totalWeight += state.weight;
            }
            // If every weight is zero every state keeps weight zero.
            float iTotalWeight = totalWeight > 0f ? 1f/totalWeight : 0f;

            i = 0;
            for (; i < c; i++)
            {
                var state = states[i];
                AnimationState animationState = animation[state.clipName];
                // Example: duration 60, totalDelta 0.5, startFrame 10 give 20; a frameDuration of
                // 40 makes that a normalised time of 0.5. Times before the start frame hold at 0.
                float animTime = Mathf.Max(0f, duration*totalDelta - state.startFrame);
                float normTime = (animTime/state.frameDuration)%1f;
                animationState.enabled = true;
                // Weights are divided by their sum. Example: 0.5 and 1.5 become 0.25 and 0.75.
                animationState.weight = state.weight*iTotalWeight;
                animationState.normalizedTime = normTime;
            }

            // Samples the blended pose once, while all the states are enabled.
            animation.Sample();
            i = 0;
            for (; i < c; i++)
            {
                var state = states[i];
                AnimationState animationState = animation[state.clipName];
                // Disabling them after sampling keeps the pose without the clips advancing by
                // themselves.
                animationState.enabled = false;
            }
        }
    }

    [System.Serializable]
    public class StateAnimatorState
    {
        public string name;
        public float frameDuration;
        public AnimationClip clip;
        [System.NonSerialized] public float weight;
        [System.NonSerialized] public float startFrame;
        [System.NonSerialized] public string clipName;
    }
}
