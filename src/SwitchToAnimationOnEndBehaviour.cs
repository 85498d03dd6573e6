/*
 * Fires an animator trigger when a state finishes its first play-through: entering arms a flag,
 * and the first update at normalized time 1 or later sets the trigger once.
 */
using UnityEngine;

public class SwitchToAnimationOnEndBehaviour : StateMachineBehaviour
{
    private const string k_defaultAnimation = "Normal";

    [SerializeField]
    string m_stateToChangeTo = k_defaultAnimation;

    private bool m_allowTrigger = false;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_allowTrigger = true;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(m_allowTrigger == true)
        {
            float normalizedTime = stateInfo.normalizedTime;

            if (normalizedTime >= 1f)
            {
                animator.SetTrigger(m_stateToChangeTo);
                m_allowTrigger = false;
            }
        }
    }
}
