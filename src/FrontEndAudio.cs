using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays front-end sounds in answer to audio event codes from the global router. Start subscribes
/// one handler per code and keeps each subscription, and OnDestroy disposes them. OnEngineRev
/// varies pitch with how quickly revs follow one another.
/// </summary>
public class FrontEndAudio : MonoBehaviour
{
	private void Start()
	{
		// A separate subscription per code; each one is stored so OnDestroy can dispose it.
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.GiftOpens
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.GiftContentsAppear
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.GiftCoins
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.GiftDiamond
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.GiftTruck
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.RaceWon
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSimpleOneShot), new Enum[]
		{
			AudioEventCode.RaceLost
		}));
		this.m_eventSubscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnEngineRev), new Enum[]
		{
			AudioEventCode.UIEngineRev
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
		// Clearing after disposal makes a second OnDestroy call do nothing.
		this.m_eventSubscriptions.Clear();
	}

	private void OnSimpleOneShot(Enum enumValue, object parameter)
	{
		// Codes from other enums are ignored, as is any AudioEventCode without a case here.
		if (enumValue is AudioEventCode)
		{
			AudioEventCode audioEventCode = (AudioEventCode)((object)enumValue);
			switch (audioEventCode)
			{
			case AudioEventCode.GiftOpens:
				this.collectGiftStart.Play();
				break;
			case AudioEventCode.GiftContentsAppear:
				this.collectGift.Play();
				break;
			case AudioEventCode.GiftCoins:
				this.collectCoins.Play();
				break;
			case AudioEventCode.GiftTruck:
				this.collectTruck.Play();
				break;
			case AudioEventCode.RaceWon:
				this.raceWon.Play();
				break;
			case AudioEventCode.RaceLost:
				this.raceLost.Play();
				break;
			}
		}
	}

	private void OnEngineRev(Enum enumValue, object parameter)
	{
		// Pitch drops 0.5 for each second since the last rev, clamped to 0.75–1.5. From a stored
		// 1.25, a rev 0.2 s later gets 1.15 and a rev 1 s later gets 0.75.
		float pitch = Mathf.Clamp(this.m_nextRevPitch - (Time.unscaledTime - this.m_lastRev) / 2f, 0.75f, 1.5f);
		this.engineRev.pitch = pitch;
		// The stored pitch grows by each rev's pitch but is capped at 1.25, so quick repeated revs
		// settle near that value.
		this.m_nextRevPitch += pitch;
		this.m_lastRev = Time.unscaledTime;
		if (this.m_nextRevPitch > 1.25f)
		{
			this.m_nextRevPitch = 1.25f;
		}
		// Stopping first restarts the clip from the beginning even if the previous rev is still
		// sounding.
		this.engineRev.Stop();
		this.engineRev.Play();
	}

	public AudioSource buttonClicked;

	public AudioSource buttonNegative;

	public AudioSource upgradeSuccess;

	public AudioSource purchaseSuccess;

	public AudioSource newRecord;

	public AudioSource collectOnResults;

	public AudioSource collectGift;

	public AudioSource collectGiftStart;

	public AudioSource collectCoins;

	public AudioSource collectTruck;

	public AudioSource collectCurrencyFromGhost;

	public AudioSource unlockTruck;

	public AudioSource unlockTreasureHuntTruck;

	public AudioSource screenTransition;

	public AudioSource raceWon;

	public AudioSource raceLost;

	public AudioSource engineRev;

	private float m_lastRev;

	private List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

	private float m_nextRevPitch = 1f;
}
