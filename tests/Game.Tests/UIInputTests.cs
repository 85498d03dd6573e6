/*
 * Tests static UI input helpers. These cover the button-press gate, event-trigger entries built
 * from delegates, a component's scene path, persistent-listener lookup, and mapping one rect's
 * position onto another.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>UI input helpers: the press gate, event-trigger entries, paths and rect mapping.</summary>
public class UIInputTests : SceneTest
{
	public override void Dispose()
	{
		// The input switch and the screens flag are static, so they are restored after each test.
		GestureController.EnableInput(true);
		GestureController.WaitingForScreens = false;
		base.Dispose();
	}

	[Fact]
	public void GestureControllerGatesPressesByCooldownScreensAndInput()
	{
		GestureController.EnableInput(true);
		GestureController.WaitingForScreens = false;
		// Twenty frames let any cooldown from an earlier press run out.
		Frames(20);
		Assert.True(GestureController.CanPressButton());
		// A second press right after the first is refused, while the call with 0 and true is still
		// allowed through.
		Assert.False(GestureController.CanPressButton());
		Assert.True(GestureController.CanPressButton(0f, true));
		// Sixteen frames are enough for the cooldown to lapse.
		Frames(16);
		Assert.True(GestureController.CanPressButton());

		// Screens finish loading: presses wait out a short grace.
		Frames(16);
		GestureController.WaitingForScreens = true;
		Assert.False(GestureController.CanPressButton());
		GestureController.WaitingForScreens = false;
		// Clearing the flag doesn't free presses at once; they stay refused until four frames have
		// passed.
		Assert.False(GestureController.CanPressButton());
		Frames(4);
		Assert.True(GestureController.CanPressButton());

		GestureController.EnableInput(false);
		Frames(16);
		// With input disabled, presses stay refused even after the cooldown.
		Assert.False(GestureController.CanPressButton());
	}

	[Fact]
	public void TriggerEntriesCallTheirActionAndPathsAndRectsMap()
	{
		int clicks = 0;
		EventTrigger trigger = Make<EventTrigger>("Button");
		trigger.triggers.Add(UIUtils.CreateEventTriggerDelegate(EventTriggerType.PointerClick, () => ++clicks));
		trigger.triggers.Add(UIUtils.CreateEventTriggerDelegate(EventTriggerType.Select, data => clicks += 10));
		// Only the PointerClick entry fires; the Select entry would have added 10.
		trigger.OnPointerClick(new PointerEventData(null));
		Assert.Equal(1, clicks);
		// A fresh event with no prior click is not a double click.
		Assert.False(UIUtils.IsPointerDoubleClick(new PointerEventData(null)));

		GameObject panel = new GameObject("Panel");
		panel.transform.SetParent(new GameObject("Canvas").transform);
		trigger.transform.SetParent(panel.transform);
		// The path runs from the root object, with a leading slash.
		Assert.Equal("/Canvas/Panel/Button", UIUtils.GetComponentPath(trigger));

		// Only listeners set in the inspector count as persistent.
		Button button = Make<Button>("Play");
		button.onClick.AddListener(() => ++clicks);
		// A listener added at runtime through AddListener is not persistent, so the lookup finds
		// nothing.
		Assert.False(UIUtils.DoesPersistentEventExist(button.onClick, trigger, "OnPointerClick"));

		// The anchored position that puts one rect's pivot on another's.
		RectTransform from = new GameObject("From", typeof(RectTransform)).GetComponent<RectTransform>();
		from.position = new Vector3(100f, 50f, 0f);
		RectTransform to = new GameObject("To", typeof(RectTransform)).GetComponent<RectTransform>();
		to.anchoredPosition = new Vector2(30f, 20f);
		// Assigning the returned anchored position places the pivot of "to" at the world position
		// of "from".
		to.anchoredPosition = UIUtils.SwitchToRectTransform(from, to);
		Assert.Equal(from.position, to.position);
	}
}
