/*
 * Drives the highway card animator from globally routed highway events and gives other code public
 * methods to call at points in the card sequence. Start resets the triggers. ShowCards fires Intro
 * and sets IsRoadblock. CardSelected fires Move. NextMile and RetryMile clear IsFail and fire
 * Outro. Abandon readiness only sets IsFail. EndOutro raises the manager's m_cardOutroIsDone flag,
 * which HighwayManager waits on before it routes QueryReady_Continue.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;
using UnityEngine.UI;

public class HighwayCardAnimHandler : UIBehaviour {

	private Animator m_animator;
	private int m_index;

	/// <summary>
	/// Holds four card slots. CardKill indexes this array with the value stored by OnCardSelected,
	/// so OnCardSelected must run first, and an index outside 0 to 3 throws.
	/// </summary>
	[SerializeField] private UIHighwayCard[] m_cardObjects = new UIHighwayCard[4];

	protected override void Awake() {
		base.Awake();
		m_animator = GetComponent<Animator>();

		EventRouter.Global.Subscribe(ResetAnim, HighwayEventCode.Start).AddTo(this);
		EventRouter.Global.Subscribe(CardsAppear, HighwayEventCode.ShowCards).AddTo(this);
		EventRouter.Global.Subscribe(CardsMove, HighwayEventCode.CardSelected).AddTo(this);
		EventRouter.Global.Subscribe(CardsDisappear, HighwayEventCode.NextMile).AddTo(this);
		EventRouter.Global.Subscribe(CardsDisappear, HighwayEventCode.RetryMile).AddTo(this);
		EventRouter.Global.Subscribe(SetRoadblock, HighwayEventCode.ShowCards).AddTo(this);
		EventRouter.Global.Subscribe(CardsDisappearFail, HighwayEventCode.QueryReady_Abandon).AddTo(this);
	}

	public void OnCardSelected(int index) {
		m_index = index;
	}

	public void CardKill() {
		m_cardObjects[m_index].RemoveCardFromHand();
	}

	/// <summary>
	/// Clears any pending Intro, Move or Outro trigger so that one left over from an earlier run
	/// cannot fire after Reset.
	/// </summary>
	private void ResetAnim() {
		m_animator.ResetTrigger("Intro");
		m_animator.ResetTrigger("Move");
		m_animator.ResetTrigger("Outro");
		m_animator.SetTrigger("Reset");
	}

	private void CardsAppear() {
		// Different number of cards causes a layout mismatch as it's altering the icon and text spacings each lose-able card
		if (Game.HighwayManager.CurrentState.lostPrizesThisStep.Count == 3) {
			UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
		}
		m_animator.SetTrigger("Intro");
	}

	public void FanCardsAudioEffect() {
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.HtwShowCards);
	}

	public void MakeCardsInteractable() {
		foreach (UIHighwayCard card in m_cardObjects) {
			// Only cards active in the hierarchy become interactable, while
			// MakeCardsNotInteractable disables every slot whether it is active or not.
			if (card.gameObject.activeInHierarchy) {
				card.MakeInteractable(true);
			}
		}
	}

	public void MakeCardsNotInteractable() {
		foreach (UIHighwayCard card in m_cardObjects) {
			card.MakeInteractable(false);
		}
	}

	private void CardsMove() {
		m_animator.SetTrigger("Move");
		// Intro is reset after Move is set so that an Intro still pending cannot replay the fan-in
		// after the cards start moving.
		m_animator.ResetTrigger("Intro");
	}

	public void SetRoadblock() {
		m_animator.SetBool("IsRoadblock", Game.HighwayManager.CurrentState.currentStepIsRoadblock);
	}

	private void CardsDisappear() {
		m_animator.SetBool("IsFail", false);
		m_animator.SetTrigger("Outro");
	}

	private void CardsDisappearFail() {
		// Only sets the bool and fires no Outro, so the exit animation must be started by
		// something else.
		m_animator.SetBool("IsFail", true);
	}

	public void EndOutro() {
		// QueryContinueSuccess and WaitForCardOutro read this flag and clear it after routing
		// QueryReady_Continue.
		Game.HighwayManager.m_cardOutroIsDone = true;

		foreach (UIHighwayCard card in m_cardObjects) {
			card.AddCardToHand();
		}
	}
}
