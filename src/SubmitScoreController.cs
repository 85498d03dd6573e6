using UnityEngine;

/// <summary>
/// Reports each finished single-player race to the stage's platform leaderboard, as the race time
/// in hundredths of a second (the format Game registers the leaderboards with). The level
/// switches it on, or creates it, whenever a stage is loaded.
/// </summary>
public class SubmitScoreController : MonoBehaviour
{
	private RouterSubscription m_subscription;

	private void OnEnable()
	{
		m_subscription = EventRouter.Global.Subscribe(GameEventCode.Level_Finished, OnLevelFinished);
	}

	private void OnDisable()
	{
		if (m_subscription != null)
		{
			m_subscription.Dispose();
			m_subscription = null;
		}
	}

	private void OnLevelFinished()
	{
		Level level = Game.Level;
		if (level == null || level.StageInfo == null || !level.PlayerHasFinished || level.PlayerWasDebugMoved || Game.MultiplayerManager.IsInMultiplayer)
		{
			return;
		}
		long hundredths = (long)(level.RaceTime * 100f);
		ZalnoviaSocial.Get.ReportScore(level.StageInfo.m_leaderboardName, hundredths, ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
	}
}
