/*
 * Plays in-game one-shot sounds when the global router delivers matching audio event codes. Start
 * subscribes the same handler once per code, OnSimpleOneShot maps each code to its source, and
 * OnDestroy disposes every stored subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InGameAudio : MonoBehaviour
{
	private void Start()
	{
		// Each code gets its own subscription, kept in the list so it can be disposed later.
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.BombTimer
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.RunOutOfFuel
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.SuccessStunt
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.SuccessWheelie
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.SuccessBigAir
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.FuelCollected
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.HawkCry
		}));
	}

	private void OnDestroy()
	{
		int i = 0;
		int count = this.m_eventSubscriptions.Count;
		while (i < count)
		{
			this.m_eventSubscriptions[i].Dispose();
			i++;
		}
		// After disposal the list is emptied, so a repeated OnDestroy does nothing.
		this.m_eventSubscriptions.Clear();
	}

	private void OnSimpleOneShot(Enum enumValue, object parameter)
	{
		// Codes from other enums fall through silently, as does any AudioEventCode without a case
		// below.
		if (enumValue is AudioEventCode)
		{
			AudioEventCode audioEventCode = (AudioEventCode)((object)enumValue);
			switch (audioEventCode)
			{
			case AudioEventCode.BombTimer:
				this.m_bombTimer.Play();
				break;
			case AudioEventCode.RunOutOfFuel:
				this.m_runOutOfFuel.Play();
				break;
			case AudioEventCode.SuccessStunt:
				this.m_successStunt.Play();
				break;
			case AudioEventCode.SuccessWheelie:
				this.m_successWheelie.Play();
				break;
			case AudioEventCode.SuccessBigAir:
				this.m_successBigAir.Play();
				break;
			case AudioEventCode.FuelCollected:
				this.m_fuelPickup.Play();
				break;
			case AudioEventCode.HawkCry:
				this.m_hawkCry.Play();
				break;
			}
		}
	}

	[SerializeField]
	private AudioSource m_fuelPickup;

	[SerializeField]
	private AudioSource m_bombTimer;

	[SerializeField]
	private AudioSource m_runOutOfFuel;

	[SerializeField]
	private AudioSource m_successStunt;

	[SerializeField]
	private AudioSource m_successWheelie;

	[SerializeField]
	private AudioSource m_successBigAir;

	[SerializeField]
	private AudioSource m_hawkCry;

	private List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();
}
