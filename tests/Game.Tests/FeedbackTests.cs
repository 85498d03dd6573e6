/*
 * Boots the game, taps a garage button, routes a coin pickup and an explicit warning haptic, then
 * disables the feedback manager before routing a pipe explosion.
 */
using UnityEngine;
using Xunit;

public class FeedbackTests : SceneTest
{
	[Fact]
	public void GarageTapAndFeedbackEventsTriggerTheirHapticTypes()
	{
		Boot.Start();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		Race.Click(Game.ScreenManager.CurrentScreen, "NextButton");
		EventRouter.Global.RouteEvent(FeedbackEventCode.CoinPickup);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.HapticFeedback, (int)HapticFeedbackType.Warning);
		// While disabled, the manager sends no haptic for the explosion, so only three haptic
		// lines are logged.
		Object.FindObjectOfType<FeedbackManager>().enabled = false;
		EventRouter.Global.RouteEvent(FeedbackEventCode.PipeExplode);

		Assert.Equal(new[] { "Log: iOSHapticFeedback: SelectionChange", "Log: iOSHapticFeedback: ImpactLight", "Log: iOSHapticFeedback: Warning" }, m_log.FindAll(line => line.Contains("iOSHapticFeedback")));
	}
}
