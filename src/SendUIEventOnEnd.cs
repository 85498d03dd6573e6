/*
 * Routes the configured UI event code through the global event router, with the animator's
 * GameObject, whenever the attached animator state exits.
 */
using UnityEngine;

public class SendUIEventOnEnd : StateMachineBehaviour
{
	[SerializeField]
	private UIEventCode m_eventCode;

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		EventRouter.Global.RouteEvent(m_eventCode, animator.gameObject);
	}
}
