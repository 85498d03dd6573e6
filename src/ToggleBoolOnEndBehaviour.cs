/*
 * Inverts an animator bool parameter once per entry into a state: entering arms a flag, and the
 * first update where normalized time reaches 1 reads the bool and writes its negation.
 */
using UnityEngine;

public class ToggleBoolOnEndBehaviour : StateMachineBehaviour
{
    private const string k_defaultAnimation = "Normal";

    [SerializeField]
    string m_boolToToggle = k_defaultAnimation;

    private bool m_allowSetBool = false;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_allowSetBool = true;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_allowSetBool == true)
        {
            float normalizedTime = stateInfo.normalizedTime;

            if (normalizedTime >= 1f)
            {
                bool curValue = animator.GetBool(m_boolToToggle);
                bool newValue = !curValue;
                animator.SetBool(m_boolToToggle, newValue);
                // Disarming stops a looping state, whose normalized time keeps growing past 1,
                // from flipping the bool back on each later update.
                m_allowSetBool = false;
            }
        }
    }
}
