using UnityEngine;
using Xunit;

public class FeedbackTests : SceneTest
{
	[Fact]
	public void FeedbackEventTriggersItsHapticType()
	{
		FeedbackManager feedback = Make<FeedbackManager>();
		EventRouter.Global.RouteEvent(FeedbackEventCode.CoinPickup);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.HapticFeedback, (int)HapticFeedbackType.Warning);
		feedback.enabled = false;
		EventRouter.Global.RouteEvent(FeedbackEventCode.PipeExplode);

		Assert.Equal(new[] { "Log: iOSHapticFeedback: ImpactLight", "Log: iOSHapticFeedback: Warning" }, m_log.FindAll(line => line.Contains("iOSHapticFeedback")));
	}
}
