/*
 * Plays named clips through either an Animator or a legacy Animation component on the same
 * GameObject. Awake picks one of them and binds two delegates to the matching pair of private
 * wrappers, so Play and CrossFade never check which component exists. When neither component is
 * present, the delegates stay null and both public methods do nothing.
 */
using UnityEngine;
using System.Collections;

public class AnimatorClipPlayer : MonoBehaviour
{
	public string onEnableClipName;
	public float delayOnEnable;
	public bool crossFadeOnEnable;

	Animator animator;
	Animation myAnimation;

	System.Action<string> onPlayClipByName;
	System.Action<string, float> onCrossFadeClipByName;

	void Awake()
	{
		animator = GetComponent<Animator>();

		if (animator != null)
		{
			onPlayClipByName = PlayAnimatorClipNamed;
			onCrossFadeClipByName = CrossFadeAnimatorClipNamed;
		}
		else
		{
			myAnimation = GetComponent<Animation>();

			if (myAnimation != null)
			{
				onPlayClipByName = PlayAnimationClipNamed;
				onCrossFadeClipByName = CrossFadeAnimationClipNamed;
			}
		}
	}

	void OnEnable()
	{
		// On enable, the configured clip either plays after delayOnEnable or cross-fades over a
		// fixed 0.1 seconds. The cross-fade path ignores the delay.
		if(crossFadeOnEnable == false)
			Play(onEnableClipName, delayOnEnable);
		else
			CrossFade (onEnableClipName, 0.1f);

	}

	public void Play(string clipName, float delay = 0)
	{
		if (!string.IsNullOrEmpty(clipName) && onPlayClipByName != null)
		{
			// A delay of exactly 0 plays in the same call. Any other value waits in the
			// DelayAndPlay coroutine.
			if (delay == 0)
			{
				onPlayClipByName(clipName);
			}
			else
			{
				StartCoroutine(DelayAndPlay(clipName, delay));
			}
		}
	}

	public void CrossFade(string clipName, float transitionDuration)
	{
		if (!string.IsNullOrEmpty(clipName) && onPlayClipByName != null)
		{
			onCrossFadeClipByName(clipName, transitionDuration);
		}
	}

	void PlayAnimatorClipNamed(string clipName)
	{
		animator.Play(clipName);
	}

	void CrossFadeAnimatorClipNamed(string clipName, float transition)
	{
		// Layer -1 lets the Animator find the named state on any layer, and normalized time 0.0
		// starts the target state from its beginning.
		animator.CrossFade(clipName, transition, -1, 0.0f);
	}

	void PlayAnimationClipNamed(string clipName)
	{
		myAnimation.Play(clipName);
	}

	void CrossFadeAnimationClipNamed(string clipName, float transition)
	{		
		myAnimation.CrossFade(clipName, transition);
	}

	IEnumerator DelayAndPlay(string clipName, float delay)
	{
		yield return new WaitForSeconds(delay);

		onPlayClipByName(clipName);
	}
}
