using UnityEngine;
using Xunit;

/// <summary>The animator state behaviours, called as the animator calls them: on entering a state, then each frame with the state's time.</summary>
public class AnimatorBehaviourTests : SceneTest
{
	/// <summary>The animator starts the state and tells the behaviour.</summary>
	static void Enter(StateMachineBehaviour behaviour, Animator animator)
	{
		animator.Play("Pop", 0, 0f);
		behaviour.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
	}

	/// <summary>Runs frames of the state, telling the behaviour after each.</summary>
	static void Run(StateMachineBehaviour behaviour, Animator animator, int frames)
	{
		for (int i = 0; i < frames; ++i)
		{
			Frames();
			behaviour.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
		}
	}

	[Fact]
	public void DisableObjectOnEndHidesTheObjectWhenTheStateEnds()
	{
		Animator animator = Make<Animator>("Popup");
		DisableObjectOnEndBehaviour behaviour = ScriptableObject.CreateInstance<DisableObjectOnEndBehaviour>();
		Enter(behaviour, animator);
		Run(behaviour, animator, 59);
		Assert.True(animator.gameObject.activeSelf);
		Run(behaviour, animator, 3);
		Assert.False(animator.gameObject.activeSelf);
	}

	[Fact]
	public void SwitchToAnimationOnEndFiresItsTriggerOncePerEntry()
	{
		Animator animator = Make<Animator>("Button");
		SwitchToAnimationOnEndBehaviour behaviour = ScriptableObject.CreateInstance<SwitchToAnimationOnEndBehaviour>();
		Enter(behaviour, animator);
		Run(behaviour, animator, 59);
		Assert.False(animator.GetBool("Normal"));
		Run(behaviour, animator, 3);
		Assert.True(animator.GetBool("Normal"));

		// The animator takes the trigger; the state looping on does not fire it again.
		animator.ResetTrigger("Normal");
		Run(behaviour, animator, 60);
		Assert.False(animator.GetBool("Normal"));
	}

	[Fact]
	public void ToggleBoolOnEndFlipsItsBoolOncePerEntry()
	{
		Animator animator = Make<Animator>("Panel");
		animator.SetBool("Normal", true);
		ToggleBoolOnEndBehaviour behaviour = ScriptableObject.CreateInstance<ToggleBoolOnEndBehaviour>();
		Enter(behaviour, animator);
		Run(behaviour, animator, 62);
		Assert.False(animator.GetBool("Normal"));
		Run(behaviour, animator, 60);
		Assert.False(animator.GetBool("Normal"));
		Enter(behaviour, animator);
		Run(behaviour, animator, 62);
		Assert.True(animator.GetBool("Normal"));
	}

	[Fact]
	public void CoinRevealShowsTheIdleFrameOnEntry()
	{
		Animator animator = Make<Animator>("Coin");
		animator.SetFloat("Blend", 0.3f);
		ScriptableObject.CreateInstance<THCoinRevealBehaviour>().OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
		Assert.Equal(1f, animator.GetFloat("Blend"));
	}
}
