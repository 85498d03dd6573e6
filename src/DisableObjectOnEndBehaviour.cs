/*
 * Hides the animated object once its state has played through: entering the state arms a flag, and
 * the first update at normalized time 1 or later deactivates the GameObject and disarms the flag.
 */
using UnityEngine;

public class DisableObjectOnEndBehaviour : StateMachineBehaviour
{
    private bool m_endOfState = false;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_endOfState = true;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(m_endOfState == true)
        {
            float normalizedTime = stateInfo.normalizedTime;

            if (normalizedTime >= 1f)
            {
                animator.gameObject.SetActive(false);
                m_endOfState = false;
            }
        }
    }
}
