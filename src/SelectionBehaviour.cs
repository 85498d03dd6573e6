/*
 * On entering the animator state, routes the configured event code through the global event
 * router, and a null or empty code sends nothing.
 */
using UnityEngine;

public class SelectionBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private string m_selectionEvent = string.Empty;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!string.IsNullOrEmpty(m_selectionEvent))
        {
            EventRouter.Global.RouteEvent(m_selectionEvent);
        }
    }
}
