using UnityEngine;

public class THCoinRevealBehaviour : StateMachineBehaviour
{
    /// <summary>
    /// On start we set the Blend parameter in the animator to 1. This should be the index into the sprite sheet 
    /// when the idle display for the coin should be shown.
    /// </summary>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Sets the float on every entry, overwriting any value set earlier.
        animator.SetFloat("Blend", 1.0f);
    }
}
