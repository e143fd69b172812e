/*
 * The highlight shown over the selected level, animated with one Animation clip played forwards to
 * show and backwards to hide. MoveTo either jumps there and shows at once, or hides first. When
 * the hide finishes, the completion that Hide schedules with Invoke for the clip's length moves
 * the highlight and shows it again, or deactivates it if no move is pending. Particle times count
 * from the last Show, so their effects restart with each appearance.
 */
using UnityEngine;

namespace Causality.View.Components.LevelSelect
{
	public sealed class ComponentLevelSelected : MonoBehaviour
	{
        private const string kClipShow = "AnimationLevelSelectShow";

		private Game.Display.Tools.CapturedParticleSystem _particleStreaks;
		private Game.Display.Tools.CapturedParticleSystem _particleBeads;
		private MaterialColorController _darkener;
		private Animation _animation;
		
		private float _timeOffset;
		
        private bool _move;
        private Vector3 _position;

		public bool IsShowing {get; private set;}
		
		public void Setup()
		{
			IsShowing = false;
			_animation = GetComponent<Animation>();
			_particleStreaks = transform.Find("Particle System Streaks").GetComponent<Game.Display.Tools.CapturedParticleSystem>();
			_particleBeads = transform.Find("Particle System Beads").GetComponent<Game.Display.Tools.CapturedParticleSystem>();
			_darkener = transform.Find("Darkener").GetComponent<MaterialColorController>();
			_darkener.color = _darkener.color.SetAlpha(0f);
			_darkener.ForceUpdate();
			gameObject.SetActive(false);
		}

		public void MoveTo(Vector3 position, bool fast = false)
		{
			_position = position;
			_move = true;

			if(fast)
			{
				transform.position = _position;
				Show(true, true);
			}
			else
			{
				Hide();
			}
		}
		
		public void Show(bool force, bool fast = false)
		{
			// force restarts the show even while showing, which MoveTo and OnHideComplete rely on.
			if(IsShowing && !force) return;
			
			_move = false;
			_timeOffset = Time.time;
			IsShowing = true;

			// Cancels a pending hide completion so it can't deactivate the object that is being
			// shown.
			CancelInvoke("OnHideComplete");
			gameObject.SetActive(true);

			if(fast)
			{
				_darkener.color = _darkener.color.SetAlpha(0.5f);
				_darkener.ForceUpdate();
				// A fast show holds the clip sampled at 1 with the darkener at half alpha instead
				// of playing the clip.
				UtilsAnimation.SampleAndHold(_animation, kClipShow, 1f);		
			}
			else
			{
				_darkener.color = _darkener.color.SetAlpha(0f);
				_darkener.ForceUpdate();
				UtilsAnimation.PlayForwards(_animation, kClipShow);
			}
		}

		public void Hide()
		{
			if(!IsShowing) return;
			
			IsShowing = false;

			UtilsAnimation.PlayBackwards(_animation, kClipShow);

			Invoke("OnHideComplete", _animation.GetClip(kClipShow).length);
		}
		
        private void OnHideComplete()
        {
            // _move is still set only if no Show ran since MoveTo, because Show clears it.
            if(_move)
            {
                transform.position = _position;
                Show(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

		private void LateUpdate()
		{
			_particleStreaks.time = (Time.time - _timeOffset) * 0.6f;
			_particleBeads.time   = (Time.time - _timeOffset) * 1.0f;
		}
	}
}
