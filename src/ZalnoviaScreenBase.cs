using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The base of every screen, popup and overlay. The screen manager makes it from its prefab, hands it
/// its content through RefreshContent and opens it; opening turns its canvas on and runs the
/// transition in, closing runs the transition out and turns the canvas off. With a ZalnoviaAnimatedUI
/// on the same object the transitions play its TransitionIn and TransitionOut triggers, otherwise
/// they end at once. Events subscribed through SubscribeToEvent are unsubscribed when it closes.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class ZalnoviaScreenBase : MonoBehaviour, IScreenEventListener, IScreenTransitionListener
{
	private const string k_transitionInTrigger = "TransitionIn";
	private const string k_transitionOutTrigger = "TransitionOut";

	private readonly List<RouterSubscription> m_openSubscriptions = new List<RouterSubscription>();
	private RouterSubscription m_findTagSubscription;
	private bool m_isOpen;

	private ZalnoviaScreenManager m_manager;
	private ScreenResource m_resource;

	public bool IsOpen
	{
		get { return m_isOpen; }
	}

	/// <summary>
	/// The name the screen was opened by, when the manager made it as a screen.
	/// </summary>
	public ScreenNames ScreenName { get; private set; }

	/// <summary>
	/// The manager's entry that this screen was made from; null for a screen that no manager made.
	/// </summary>
	internal ScreenResource Resource
	{
		get { return m_resource; }
	}

	internal void Setup(ZalnoviaScreenManager manager, ScreenResource resource)
	{
		m_manager = manager;
		m_resource = resource;
		if (resource.m_kind == ScreenResource.Kind.Screen)
		{
			ScreenName = (ScreenNames)Enum.Parse(typeof(ScreenNames), resource.m_name);
		}
	}

	#region Unity
	protected virtual void Awake()
	{
		m_findTagSubscription = EventRouter.Global.Subscribe(ZalnoviaUIEventCode.FindUITag, OnFindUITag);
	}

	protected virtual void OnDestroy()
	{
		m_findTagSubscription.Dispose();
		DisposeOpenSubscriptions();
	}
	#endregion

	#region IScreenTransitionListener
	/// <summary>
	/// Receives the data the screen was opened with (null when there is none), before it opens and
	/// each time its content is refreshed.
	/// </summary>
	public virtual void RefreshContent(object payload)
	{
	}

	public virtual void OnWillTransitionIn()
	{
	}

	public virtual void OnHasTransitionedIn()
	{
	}

	public virtual void OnWillTransitionOut()
	{
	}

	public virtual void OnHasTransitionedOut()
	{
	}
	#endregion

	#region IScreenEventListener
	public virtual void Open()
	{
		m_isOpen = true;
		EnableCanvas(true);
		OnWillTransitionIn();
		PlayTransition(k_transitionInTrigger, FinishOpen);
	}

	/// <summary>
	/// Closing twice does nothing. A popup is destroyed once it has transitioned out; one that closes while
	/// it is refreshed, before it opens, is not opened.
	/// </summary>
	public virtual void Close()
	{
		if (!m_isOpen)
		{
			if (m_manager != null && m_resource.m_kind == ScreenResource.Kind.Popup)
			{
				m_manager.OnScreenClosing(this);
			}
			return;
		}
		m_isOpen = false;
		if (m_manager != null)
		{
			m_manager.OnScreenClosing(this);
		}
		OnWillTransitionOut();
		DisposeOpenSubscriptions();
		PlayTransition(k_transitionOutTrigger, FinishClose);
	}

	/// <summary>
	/// A popup closes; an overlay (a top bar's back button) does what the device's back key does; a screen whose
	/// entry says so returns to the screen shown before.
	/// </summary>
	public virtual void OnBackButton()
	{
		if (m_resource == null)
		{
			return;
		}
		if (m_resource.m_kind == ScreenResource.Kind.Popup)
		{
			Close();
		}
		else if (m_resource.m_kind == ScreenResource.Kind.Overlay)
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		}
		else if (m_resource.m_backReturnsToPrevious)
		{
			m_manager.GoBack();
		}
	}

	/// <summary>
	/// A popup closes on confirm and on cancel.
	/// </summary>
	public virtual void Confirm(GameObject source = null)
	{
		ClosePopup();
	}

	public virtual void Cancel(GameObject source = null)
	{
		ClosePopup();
	}

	public virtual void Prev(GameObject source = null)
	{
	}

	public virtual void Next(GameObject source = null)
	{
	}

	public virtual void Select(int index, GameObject source = null)
	{
	}

	public virtual void Deselect(int index, GameObject source = null)
	{
	}

	/// <summary>
	/// Goes to the target screen with the payload that CreateScreenPayload makes for it.
	/// </summary>
	public void GoToScreen(ScreenNames target, GameObject source = null)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, target, CreateScreenPayload(target, source));
	}

	void IScreenEventListener.OpenPopup(PopupNames target, GameObject source)
	{
		OpenPopup(target, null);
	}
	#endregion

	#region Rapid actions
	/// <summary>
	/// A held button reports its press here; the answer tells whether the screen took it, which an
	/// open screen does.
	/// </summary>
	public virtual bool RapidActionStart(RapidActionType action, string custom, GameObject source)
	{
		return m_isOpen;
	}

	public virtual void RapidActionEnd(RapidActionType action, string custom, GameObject source)
	{
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Called after the screen has opened, once the overlays of the screen before have been let go:
	/// the screen opens its own overlays here; those that no one opens again are then closed.
	/// </summary>
	protected virtual void OnOverlaysRefreshed()
	{
	}

	internal void RefreshOverlays()
	{
		OnOverlaysRefreshed();
	}

	/// <summary>
	/// The data that the target screen receives when this screen goes to it; none by default.
	/// </summary>
	protected virtual object CreateScreenPayload(ScreenNames target, GameObject source)
	{
		return null;
	}

	public void OpenPopup(PopupNames popup, object data = null)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, popup, data);
	}

	/// <summary>
	/// Opens the overlay, or keeps it open if it is; an overlay that is open already refreshes its
	/// content only when refreshContent is set.
	/// </summary>
	public void OpenOverlay(OverlayNames overlay, bool refreshContent = true)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, overlay, refreshContent);
	}

	public void EnableCanvas(bool enable)
	{
		GetComponent<Canvas>().enabled = enable;
	}

	public void SubscribeToEvent(Action handler, Enum eventCode)
	{
		m_openSubscriptions.Add(EventRouter.Global.Subscribe(eventCode, handler));
	}

	public void SubscribeToEvent(Action<Enum, object> handler, Enum eventCode)
	{
		m_openSubscriptions.Add(EventRouter.Global.Subscribe(eventCode, handler));
	}

	public void SubscribeToEvent(Action<string, object> handler, string eventCode)
	{
		m_openSubscriptions.Add(EventRouter.Global.Subscribe(handler, eventCode));
	}
	#endregion

	#region Private
	private void ClosePopup()
	{
		if (m_resource != null && m_resource.m_kind == ScreenResource.Kind.Popup)
		{
			Close();
		}
	}

	private void PlayTransition(string trigger, Action onFinished)
	{
		ZalnoviaAnimatedUI animatedUI = GetComponent<ZalnoviaAnimatedUI>();
		if (animatedUI != null)
		{
			animatedUI.SetTrigger(trigger, onFinished);
		}
		else
		{
			onFinished();
		}
	}

	/// <summary>
	/// A screen closed again before its transition in ended does not report it.
	/// </summary>
	private void FinishOpen()
	{
		if (!m_isOpen)
		{
			return;
		}
		OnHasTransitionedIn();
		if (m_manager != null)
		{
			m_manager.OnScreenTransitionedIn(this);
		}
	}

	/// <summary>
	/// A screen opened again before its transition out ended stays on.
	/// </summary>
	private void FinishClose()
	{
		if (m_isOpen)
		{
			return;
		}
		OnHasTransitionedOut();
		EnableCanvas(false);
		if (m_manager != null)
		{
			m_manager.OnScreenClosed(this);
		}
	}

	private void DisposeOpenSubscriptions()
	{
		foreach (RouterSubscription subscription in m_openSubscriptions)
		{
			subscription.Dispose();
		}
		m_openSubscriptions.Clear();
	}

	/// <summary>
	/// Answers a tutorial's search with each element under this screen that carries the tag; the
	/// searcher picks among the answers of several screens.
	/// </summary>
	private void OnFindUITag(Enum eventCode, object parameter)
	{
		object[] parameters = (object[])parameter;
		string tag = (string)parameters[0];
		ITagSearcher searcher = (ITagSearcher)parameters[1];
		foreach (RectTransform element in GetComponentsInChildren<RectTransform>(true))
		{
			if (element.CompareTag(tag))
			{
				searcher.OnFoundTarget(element, tag);
			}
		}
	}
	#endregion
}
