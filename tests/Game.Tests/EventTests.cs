/*
 * Exercises the event router. Handlers subscribed to codes hear routed events with no, one or
 * several parameters. A persistent event reaches subscribers added after it. Subscriptions that
 * are disposed, disposed during the same routing, or tied to a destroyed object are skipped.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Xunit;

public class EventTests : SceneTest
{
	[Fact]
	public void RoutedEventReachesItsSubscribersWithItsParameters()
	{
		List<object> got = new List<object>();
		int plain = 0;
		// The parameter this handler gets is the single object routed, null when none is, and the
		// whole object array when several are, as the asserts at the end show.
		RouterSubscription a = EventRouter.Global.Subscribe(new EventRouter.Handler2((code, parameter) => got.Add(parameter)), UIEventCode.StuntStart, UIEventCode.StuntEnd);
		RouterSubscription b = EventRouter.Global.Subscribe(() => plain++, UIEventCode.StuntStart);
		RouterSubscription c = EventRouter.Global.Subscribe((string code, object parameter) => got.Add(code + parameter), "BoostUsed");

		EventRouter.Global.RouteEvent(UIEventCode.StuntStart, "StuntWheelie");
		EventRouter.Global.RouteEvent(UIEventCode.StuntEnd);
		EventRouter.Global.RouteEvent(UIEventCode.StuntEnd, 1, 2);
		// No handler is subscribed to this code, so it adds nothing to the four entries counted.
		EventRouter.Global.RouteEvent(UIEventCode.StuntAirStart, "not subscribed");
		EventRouter.Global.RouteEvent("BoostUsed", "!");
		a.Dispose();
		b.Dispose();
		c.Dispose();

		Assert.Equal(4, got.Count);
		Assert.Equal("StuntWheelie", got[0]);
		Assert.Null(got[1]);
		Assert.Equal(new object[] { 1, 2 }, (object[])got[2]);
		Assert.Equal("BoostUsed!", got[3]);
		Assert.Equal(1, plain);
	}

	[Fact]
	public void PersistentEventReachesALateSubscriber()
	{
		EventRouter router = new EventRouter();
		int early = 0;
		int late = 0;
		router.Subscribe(BootCodes.BOOT_GameStarted, () => early++);
		router.RoutePersistentEvent(BootCodes.BOOT_GameStarted);
		router.RouteEvent(BootCodes.BOOT_GameInitialized);
		// Only the persistent event reaches a handler added after it. The plain event routed
		// earlier is not replayed, so late ends at 1, not 11.
		router.Subscribe(BootCodes.BOOT_GameStarted, () => late++);
		router.Subscribe(BootCodes.BOOT_GameInitialized, () => late += 10);

		Assert.Equal(1, early);
		Assert.Equal(1, late);
	}

	[Fact]
	public void DisposedOrDestroyedSubscriberGetsNothing()
	{
		int called = 0;
		int alive = 0;
		RouterSubscription victim = null;
		// Disposed by a handler routed before it, in the same routing.
		RouterSubscription killer = EventRouter.Global.Subscribe(() => victim.Dispose(), GameEventCode.Level_Reset);
		victim = EventRouter.Global.Subscribe(() => called++, GameEventCode.Level_Reset);
		RouterSubscription disposed = EventRouter.Global.Subscribe(() => called++, GameEventCode.Level_Reset);
		MonoBehaviour owner = Make<MonoBehaviour>();
		// AddTo ties the subscription to the object's lifetime, so destroying the object ends it.
		EventRouter.Global.Subscribe(() => called++, GameEventCode.Level_Reset).AddTo(owner);
		MonoBehaviour keeper = Make<MonoBehaviour>();
		EventRouter.Global.Subscribe(() => alive++, GameEventCode.Level_Reset).AddTo(keeper);

		disposed.Dispose();
		UnityEngine.Object.Destroy(owner.gameObject);
		// Destroy takes effect at the end of the frame, so a frame passes before the event is
		// routed.
		Frames(1);
		EventRouter.Global.RouteEvent(GameEventCode.Level_Reset);
		// The killer handler is disposed here because it stays on the global router otherwise.
		killer.Dispose();

		Assert.Equal(0, called);
		Assert.Equal(1, alive);
	}
}
