using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the interface under the UI root: one screen at a time, popups stacked over it and overlays
/// beside it, each made from its ScreenResource entry. It is driven by the ZalnoviaUIEventCode events:
/// GoToScreen (a ScreenNames, [name, data] or an EventPayloadGoToScreen), OpenPopup (a PopupNames or
/// [name, data]), ClosePopup, OpenOverlay (an OverlayNames or [name, refreshContent]), CloseOverlay,
/// RefreshContent ([name, data], for whatever is open under that name) and Back (to the top popup,
/// else the current screen), which the device's back key routes. Screens and overlays are made once and
/// kept; a popup is made each time it opens and destroyed once it has closed.
/// </summary>
public class ZalnoviaScreenManager : MonoBehaviour
{
	private const string k_abTestGroupKey = "UIABTestGroup";

	private static ScreenResource.ABGroup? s_abTestingGroup;

	[SerializeField] private ScreenResource[] m_screens = new ScreenResource[0];

	private readonly Dictionary<ScreenResource, ZalnoviaScreenBase> m_instances = new Dictionary<ScreenResource, ZalnoviaScreenBase>();
	private readonly List<ZalnoviaScreenBase> m_popups = new List<ZalnoviaScreenBase>();
	private readonly HashSet<ZalnoviaScreenBase> m_usedOverlays = new HashSet<ZalnoviaScreenBase>();
	private readonly List<KeyValuePair<ScreenNames, object>> m_history = new List<KeyValuePair<ScreenNames, object>>();
	private readonly List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();
	private ZalnoviaScreenBase m_currentScreen;
	private object m_currentPayload;

	/// <summary>
	/// The player's group of the interface A/B test, as saved by the debug panel; read once, so a new
	/// choice takes effect at the next start.
	/// </summary>
	public static ScreenResource.ABGroup ABTestingGroup
	{
		get
		{
			if (!s_abTestingGroup.HasValue)
			{
				s_abTestingGroup = (ScreenResource.ABGroup)PlayerPrefs.GetInt(k_abTestGroupKey, (int)ScreenResource.ABGroup.A);
			}
			return s_abTestingGroup.Value;
		}
	}

	public ZalnoviaScreenBase CurrentScreen
	{
		get { return m_currentScreen; }
	}

	#region Unity
	private void Awake()
	{
		EventRouter router = EventRouter.Global;
		m_subscriptions.Add(router.Subscribe(ZalnoviaUIEventCode.GoToScreen, OnGoToScreen));
		m_subscriptions.Add(router.Subscribe(ZalnoviaUIEventCode.OpenPopup, OnOpenPopup));
		m_subscriptions.Add(router.Subscribe(ZalnoviaUIEventCode.ClosePopup, OnClosePopup));
		m_subscriptions.Add(router.Subscribe(ZalnoviaUIEventCode.OpenOverlay, OnOpenOverlay));
		m_subscriptions.Add(router.Subscribe(ZalnoviaUIEventCode.CloseOverlay, OnCloseOverlay));
		m_subscriptions.Add(router.Subscribe(ZalnoviaUIEventCode.RefreshContent, OnRefreshContent));
		m_subscriptions.Add(router.Subscribe(ZalnoviaUIEventCode.Back, OnBackButton));
	}

	/// <summary>
	/// The device's back key (Escape, Android's back key) routes Back when the press gate lets a press through.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && GestureController.CanPressButton())
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		}
	}

	private void OnDestroy()
	{
		foreach (RouterSubscription subscription in m_subscriptions)
		{
			subscription.Dispose();
		}
		m_subscriptions.Clear();
	}
	#endregion

	#region Public
	/// <summary>
	/// Opens the popup over whatever is shown, with the data it receives in RefreshContent.
	/// </summary>
	public static void OpenPopup(PopupNames popup, object data = null)
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, popup, data);
	}

	public bool IsOverlayOpen(OverlayNames overlay)
	{
		ZalnoviaScreenBase instance;
		ScreenResource resource = FindResource(ScreenResource.Kind.Overlay, overlay.ToString());
		return resource != null && m_instances.TryGetValue(resource, out instance) && instance.IsOpen;
	}

	public bool IsPopupOpen(PopupNames popup)
	{
		return m_popups.Exists(p => p.Resource.m_name == popup.ToString());
	}

	public bool IsAnyPopupOpen()
	{
		return m_popups.Count > 0;
	}

	/// <summary>
	/// The boot queue's tasks that make the screens and overlays marked for preloading, while the
	/// GestureController waits for screens.
	/// </summary>
	public List<Action> CreatePreloadTasks()
	{
		List<Action> tasks = new List<Action>();
		tasks.Add(() => GestureController.WaitingForScreens = true);
		foreach (ScreenResource resource in m_screens)
		{
			if (resource.m_preload && resource.m_kind != ScreenResource.Kind.Popup && FindResource(resource.m_kind, resource.m_name) == resource)
			{
				tasks.Add(() => GetInstance(resource));
			}
		}
		tasks.Add(() => GestureController.WaitingForScreens = false);
		return tasks;
	}
	#endregion

	#region Navigation
	private void GoToScreen(ScreenNames screenName, object payload, bool clearHistory)
	{
		ZalnoviaScreenBase screen = GetInstance(ScreenResource.Kind.Screen, screenName.ToString());
		if (screen == null)
		{
			return;
		}
		if (clearHistory)
		{
			m_history.Clear();
		}
		else if (m_currentScreen != null && m_currentScreen != screen && !m_currentScreen.Resource.m_keptOutOfHistory)
		{
			m_history.Add(new KeyValuePair<ScreenNames, object>(m_currentScreen.ScreenName, m_currentPayload));
		}
		ShowScreen(screen, payload);
	}

	/// <summary>
	/// Returns to the screen shown before the current one, with the data it had; nothing happens when
	/// there is none.
	/// </summary>
	internal void GoBack()
	{
		if (m_history.Count == 0)
		{
			return;
		}
		KeyValuePair<ScreenNames, object> previous = m_history[m_history.Count - 1];
		m_history.RemoveAt(m_history.Count - 1);
		ShowScreen(GetInstance(ScreenResource.Kind.Screen, previous.Key.ToString()), previous.Value);
	}

	/// <summary>
	/// Closes the current screen, opens the new one, lets it open its overlays and closes the overlays
	/// that were not opened again. Going to the screen that is shown only refreshes it.
	/// </summary>
	private void ShowScreen(ZalnoviaScreenBase screen, object payload)
	{
		ZalnoviaScreenBase previous = m_currentScreen;
		m_currentScreen = screen;
		m_currentPayload = payload;
		m_usedOverlays.Clear();

		if (previous != null && previous != screen)
		{
			previous.Close();
		}
		screen.RefreshContent(payload);
		if (!screen.IsOpen)
		{
			GestureController.WaitingForScreens = true;
			screen.Open();
		}
		screen.RefreshOverlays();

		foreach (KeyValuePair<ScreenResource, ZalnoviaScreenBase> pair in new List<KeyValuePair<ScreenResource, ZalnoviaScreenBase>>(m_instances))
		{
			if (pair.Key.m_kind == ScreenResource.Kind.Overlay && pair.Value.IsOpen && !m_usedOverlays.Contains(pair.Value))
			{
				pair.Value.Close();
			}
		}
	}

	private void ShowPopup(PopupNames popupName, object data)
	{
		ScreenResource resource = FindResource(ScreenResource.Kind.Popup, popupName.ToString());
		if (resource == null)
		{
			Debug.LogError("ZalnoviaScreenManager: no popup " + popupName);
			return;
		}
		ZalnoviaScreenBase popup = Create(resource);
		m_popups.Add(popup);
		popup.RefreshContent(data);
		// A popup that closed itself while it was refreshed (it has nothing to show) is not opened.
		if (!m_popups.Contains(popup))
		{
			Destroy(popup.gameObject);
			return;
		}
		popup.Open();
	}

	private void ShowOverlay(OverlayNames overlayName, bool refreshContent)
	{
		ZalnoviaScreenBase overlay = GetInstance(ScreenResource.Kind.Overlay, overlayName.ToString());
		if (overlay == null)
		{
			return;
		}
		m_usedOverlays.Add(overlay);
		// An overlay is given the name of the screen it opens over (the top bar turns that screen's tab off).
		object screenName = m_currentScreen != null ? (object)m_currentScreen.ScreenName : null;
		if (!overlay.IsOpen)
		{
			overlay.RefreshContent(screenName);
			overlay.Open();
		}
		else if (refreshContent)
		{
			overlay.RefreshContent(screenName);
		}
	}

	private void OnBackButton()
	{
		if (m_popups.Count > 0)
		{
			m_popups[m_popups.Count - 1].OnBackButton();
		}
		else if (m_currentScreen != null)
		{
			m_currentScreen.OnBackButton();
		}
	}
	#endregion

	#region Screen callbacks
	internal void OnScreenClosing(ZalnoviaScreenBase screen)
	{
		m_popups.Remove(screen);
		if (screen == m_currentScreen)
		{
			m_currentScreen = null;
		}
	}

	internal void OnScreenTransitionedIn(ZalnoviaScreenBase screen)
	{
		if (screen == m_currentScreen)
		{
			GestureController.WaitingForScreens = false;
		}
	}

	internal void OnScreenClosed(ZalnoviaScreenBase screen)
	{
		if (screen.Resource.m_kind == ScreenResource.Kind.Popup)
		{
			Destroy(screen.gameObject);
		}
	}
	#endregion

	#region Events
	private void OnGoToScreen(Enum eventCode, object parameter)
	{
		EventPayloadGoToScreen payload = parameter as EventPayloadGoToScreen;
		if (payload != null)
		{
			GoToScreen(payload.m_screen, payload.m_data, payload.m_clearHistory);
			return;
		}
		object data;
		GoToScreen((ScreenNames)Split(parameter, out data), data, false);
	}

	private void OnOpenPopup(Enum eventCode, object parameter)
	{
		object data;
		ShowPopup((PopupNames)Split(parameter, out data), data);
	}

	/// <summary>
	/// Closes the top popup of that name.
	/// </summary>
	private void OnClosePopup(Enum eventCode, object parameter)
	{
		string popupName = parameter.ToString();
		ZalnoviaScreenBase popup = m_popups.FindLast(p => p.Resource.m_name == popupName);
		if (popup != null)
		{
			popup.Close();
		}
	}

	private void OnOpenOverlay(Enum eventCode, object parameter)
	{
		object refreshContent;
		object overlayName = Split(parameter, out refreshContent);
		ShowOverlay((OverlayNames)overlayName, refreshContent == null || (bool)refreshContent);
	}

	private void OnCloseOverlay(Enum eventCode, object parameter)
	{
		ScreenResource resource = FindResource(ScreenResource.Kind.Overlay, parameter.ToString());
		ZalnoviaScreenBase overlay;
		if (resource != null && m_instances.TryGetValue(resource, out overlay))
		{
			overlay.Close();
		}
	}

	/// <summary>
	/// Refreshes the screen, overlay or popups open under the name (a ScreenNames, OverlayNames or
	/// PopupNames) with the data.
	/// </summary>
	private void OnRefreshContent(Enum eventCode, object parameter)
	{
		object data;
		object target = Split(parameter, out data);
		ScreenResource.Kind kind = target is ScreenNames ? ScreenResource.Kind.Screen : target is OverlayNames ? ScreenResource.Kind.Overlay : ScreenResource.Kind.Popup;
		string targetName = target.ToString();
		List<ZalnoviaScreenBase> open = new List<ZalnoviaScreenBase>(m_popups);
		open.AddRange(m_instances.Values);
		foreach (ZalnoviaScreenBase screen in open)
		{
			if (screen.IsOpen && screen.Resource.m_kind == kind && screen.Resource.Answers(targetName))
			{
				screen.RefreshContent(data);
			}
		}
	}

	/// <summary>
	/// A parameter is a name, or an array of the name and its data.
	/// </summary>
	private static object Split(object parameter, out object data)
	{
		object[] parameters = parameter as object[];
		if (parameters == null)
		{
			data = null;
			return parameter;
		}
		data = parameters.Length > 1 ? parameters[1] : null;
		return parameters[0];
	}
	#endregion

	#region Instances
	/// <summary>
	/// The entry that answers the name for the player's A/B group, else the first entry that answers it.
	/// </summary>
	private ScreenResource FindResource(ScreenResource.Kind kind, string resourceName)
	{
		ScreenResource found = null;
		foreach (ScreenResource resource in m_screens)
		{
			if (resource.m_kind != kind || !resource.Answers(resourceName))
			{
				continue;
			}
			if (resource.m_abGroup == ABTestingGroup)
			{
				return resource;
			}
			if (found == null)
			{
				found = resource;
			}
		}
		return found;
	}

	private ZalnoviaScreenBase GetInstance(ScreenResource.Kind kind, string resourceName)
	{
		ScreenResource resource = FindResource(kind, resourceName);
		if (resource == null)
		{
			Debug.LogError("ZalnoviaScreenManager: no " + kind + " " + resourceName);
			return null;
		}
		return GetInstance(resource);
	}

	private ZalnoviaScreenBase GetInstance(ScreenResource resource)
	{
		ZalnoviaScreenBase instance;
		if (!m_instances.TryGetValue(resource, out instance) || instance == null)
		{
			instance = Create(resource);
			m_instances[resource] = instance;
		}
		return instance;
	}

	/// <summary>
	/// Makes the entry's prefab under the manager, closed.
	/// </summary>
	private ZalnoviaScreenBase Create(ScreenResource resource)
	{
		ZalnoviaScreenBase instance = Instantiate(resource.m_prefab, transform);
		instance.Setup(this, resource);
		instance.EnableCanvas(false);
		return instance;
	}
	#endregion
}
