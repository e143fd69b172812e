using UnityEngine;

public static class UtilsAnimation
{
	/// <summary>
	/// Samples the animation and holds it.
	/// </summary>
	/// <param name="anim">Animation component</param>
	/// <param name="clip">The name of the clip to sample and hold</param>
	/// <param name="sampleTimeNormalized">The time you want to hold in normalized format</param>
	public static void SampleAndHold(Animation anim, string clip, float sampleTimeNormalized)
	{
		// Indexing by an unknown clip name gives no state.
		AnimationState state = anim[clip];
		state.enabled = true;
		state.weight = 1;
		state.normalizedTime = sampleTimeNormalized;
		anim.Sample();
		
		// Disabling after Sample keeps the sampled pose without the state advancing on later
		// frames.
		state.enabled = false;
	}
	
	/// <summary>
	/// Samples the animation and holds it.
	/// </summary>
	/// <param name="anim">Animation component</param>
	/// <param name="state">The state of clip to sample and hold</param>
	/// <param name="sampleTimeNormalized">The time you want to hold in normalized format</param>
	public static void SampleAndHold(Animation anim, AnimationState state, float sampleTimeNormalized)
	{
		state.enabled = true;
		state.weight = 1;
		state.normalizedTime = sampleTimeNormalized;
		anim.Sample();
		
		state.enabled = false;
	}
	
	/// <summary>
	/// Play the specified Animation forwards from the beginning
	/// </summary>
	/// <param name="clipName">the name of the animation clip to play</param>
	/// <returns>The clip duration</returns>
	public static float PlayForwards(Animation anim, string clipName)
	{
		// The clip becomes the component's default clip, so later calls without a name reuse it.
		anim.clip = anim.GetClip(clipName);
		return PlayForwards(anim);
	}
	
	/// <summary>
	/// Play the specified Animation forwards from the beginning
	/// </summary>
	/// <returns>The clip duration</returns>
	public static float PlayForwards(Animation anim)
	{	
		// Stop clears any running state; sampling at time 0 applies the first frame at once,
		// before Play takes over.
		anim.Stop();
		string clipName = anim.clip.name;
		float length = anim.clip.length;
		AnimationState state = anim[clipName];
		state.enabled = true;
		state.weight = 1;
		state.speed = 1;
		state.time = 0f;
		anim.Sample();
		state.enabled = false;
		anim.Play();
		// The returned length ignores speed; with speed fixed at 1 it equals the playback
		// duration.
		return length;
	}
	
	/// <summary>
	/// Play the specified Animation backwards from the end
	/// </summary>
	/// <param name="clipName">the name of the animation clip to play</param>
	/// <returns>The clip duration</returns>
   	public static float PlayBackwards(Animation anim, string clipName)
	{
		anim.clip = anim.GetClip(clipName);
		return PlayBackwards(anim);
	}
	
	/// <summary>
	/// Play current clip in Animation backwards from the end
	/// </summary>
	/// <returns>The duration of animation clip</returns>
	public static float PlayBackwards(Animation anim)
	{	
		anim.Stop();
		string clipName = anim.clip.name;
		float length = anim.clip.length;
		AnimationState state = anim[clipName];
		state.enabled = true;
		state.weight = 1;
		// Speed -1 starting at time = length runs the clip from its end back to 0.
		state.speed = -1;
		state.time = length;
		anim.Sample();
		state.enabled = false;
		anim.Play();
		return length;
	}
}
