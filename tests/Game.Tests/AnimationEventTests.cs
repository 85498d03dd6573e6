/*
 * Checks that an animation-event component, two state behaviours and an event-code broadcaster
 * each route their event through the global router. Set writes their fields by reflection, because
 * the test builds these objects in code.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Animation events and state behaviours that route events.</summary>
public class AnimationEventTests : SceneTest
{
	static void Set(object target, string field, object value)
	{
		// Finds instance fields only, public or not. A misspelt name makes GetField return null,
		// and the SetValue call then throws.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	[Fact]
	public void AnimationEventsAndStateBehavioursRouteTheirEvents()
	{
		List<string> got = new List<string>();
		RouterSubscription strings = EventRouter.Global.Subscribe((string code, object parameter) => got.Add(code), "BoostUsed", "SelectTruck");
		RouterSubscription codes = EventRouter.Global.Subscribe(new EventRouter.Handler2((code, parameter) => got.Add(code + ":" + (parameter as GameObject)?.name)),
			UIEventCode.StuntEnd, UIEventCode.ToggleRecordButton);

		Make<AnimEventBroadcast>().RouteEvent("BoostUsed");
		Animator animator = Make<Animator>("Card");
		SelectionBehaviour selection = ScriptableObject.CreateInstance<SelectionBehaviour>();
		Set(selection, "m_selectionEvent", "SelectTruck");
		selection.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
		// An empty event name must route nothing, so the expected list holds SelectTruck only
		// once, from the first entry.
		Set(selection, "m_selectionEvent", "");
		selection.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
		SendUIEventOnEnd onEnd = ScriptableObject.CreateInstance<SendUIEventOnEnd>();
		Set(onEnd, "m_eventCode", UIEventCode.StuntEnd);
		onEnd.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
		UIEventCodeBroadcast broadcast = Make<UIEventCodeBroadcast>();
		Set(broadcast, "m_eventCode", UIEventCode.ToggleRecordButton);
		broadcast.Broadcast();
		// Both subscriptions are disposed before the assertion, so nothing routed later can be
		// added to the list.
		strings.Dispose();
		codes.Dispose();

		// ToggleRecordButton ends in a bare colon because its parameter is not a GameObject.
		// StuntEnd carries the animator's Card object, which is why its name appears.
		Assert.Equal(new[] { "BoostUsed", "SelectTruck", "StuntEnd:Card", "ToggleRecordButton:" }, got);
	}
}
