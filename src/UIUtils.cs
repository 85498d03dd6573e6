/*
 * Static helpers for UI code: hierarchy paths, touch double-tap checks, raycast hit tests,
 * EventTrigger entries built from delegates, persistent listener lookup, and moving positions
 * between RectTransforms.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Utility functions for UI objects, pointers and events
public sealed class UIUtils {
	public static string GetComponentPath(MonoBehaviour component) {
		var gameObject = component.gameObject; var output = "/" + gameObject.name;
		// Walks up to the root, prepending each name, so Button under Panel under Canvas gives
		// "/Canvas/Panel/Button".
		while (gameObject.transform.parent != null) { gameObject = gameObject.transform.parent.gameObject; output = "/" + gameObject.name + output; }
		return output;
	}

	public static bool IsPointerDoubleClick(PointerEventData pointerEventData) {
		var index = pointerEventData.pointerId;
		// Mouse pointer ids from the EventSystem are negative, so only touches can count; a third
		// tap gives tapCount 3 and returns false.
		if (index < 0) { return false; }
		foreach (var touch in Input.touches) { if (touch.fingerId == index) { return touch.tapCount == 2; } }
		return false;
	}

	public static bool IsPointerOverUIGameObject(Vector2 pointerPosition, GameObject uiObject) {
		var pointerEventData = new PointerEventData(EventSystem.current) { position = pointerPosition };
		var raycastResults = new List<RaycastResult>(); EventSystem.current.RaycastAll(pointerEventData, raycastResults);
		var raycastResultsCount = raycastResults.Count;
		if (raycastResultsCount > 0) {
			if (uiObject != null) {
				var raycastResult = raycastResults[0];
				// RaycastAll returns results front-most first, so only the top hit is compared,
				// and a hit on a child of uiObject does not match.
				if (raycastResult.gameObject == uiObject) { return true; }
			} else {
				return true;
			}
		}
		return false;
	}

	public static EventTrigger.Entry CreateEventTriggerDelegate(EventTriggerType triggerType, UnityAction action) {
		var unityEvent = new EventTrigger.TriggerEvent();
		// The event data is discarded; the returned entry still has to be added to an
		// EventTrigger's triggers.
		unityEvent.AddListener(delegate(BaseEventData eventData) { action(); });
		var entry = new EventTrigger.Entry(); entry.eventID = triggerType; entry.callback = unityEvent;
		return entry;
	}

	public static EventTrigger.Entry CreateEventTriggerDelegate(EventTriggerType triggerType, UnityAction<BaseEventData> action) {
		var unityEvent = new EventTrigger.TriggerEvent();
		unityEvent.AddListener(delegate(BaseEventData eventData) { action(eventData); });
		var entry = new EventTrigger.Entry(); entry.eventID = triggerType; entry.callback = unityEvent;
		return entry;
	}

	public static bool DoesPersistentEventExist(UnityEventBase unityEvent, Object target, string methodName) {
		var unityEventCount = unityEvent.GetPersistentEventCount();
		for (var x = 0; x < unityEventCount; ++x) {
			// Only listeners stored in the event's persistent list are counted, and target and
			// method name must match at the same index.
			if (unityEvent.GetPersistentTarget(x) == target && unityEvent.GetPersistentMethodName(x) == methodName) { return true; }
		}
		return false;
	}

	public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to) {
		var screenP = RectTransformUtility.WorldToScreenPoint(null, from.position);
		// In a RectTransform's local rect, xMin equals minus width times pivot x, so width 200
		// with pivot 0.5 and xMin -100 adds 0; the same holds for y and for size. The null camera
		// treats positions as screen-space overlay points.
		var offset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin) + screenP;
		var local = new Vector2();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(to, offset, null, out local);
		var size = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
		return to.anchoredPosition + local - size;
	}
}
