using UnityEngine;

/// <summary>
/// The level select: the stages available in the current game state, one row each, with the
/// stage of the payload (else the selected stage) shown selected. Opened while a stage waits to be
/// unlocked, it unlocks that stage, selects it and announces it with the level unlock popup. A tap
/// on an unlocked stage loads it, as the garage's race button does, and goes to the main screen; a
/// tap on a locked stage shows its unlock rule and loads nothing.
/// </summary>
public class UILevelSelectScreen : ZalnoviaScreenBase
{
	[SerializeField] private ZalnoviaScrollRect m_stageScrollRect;
	[SerializeField] private ZalnoviaText m_unlockRuleText;

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);

		StageInfo selected = payload as StageInfo ?? Game.Player.SelectedStage;
		StageInfo pending = Game.SetLibrary.GetPendingStageUnlock();
		if (pending != null)
		{
			pending.IsUnlocked = true;
			selected = pending;
			OpenPopup(PopupNames.LevelUnlockPopup, pending);
		}

		m_unlockRuleText.gameObject.SetActive(false);
		m_stageScrollRect.ItemCount = Game.SetLibrary.AvailableStages.Count;
		m_stageScrollRect.SelectedIndex = Game.SetLibrary.AvailableStages.IndexOf(selected);
	}

	/// <summary>
	/// A tap on the row of the stage at index (a UILevelSelectScrollerItem).
	/// </summary>
	public override void Select(int index, GameObject source = null)
	{
		StageInfo stage = Game.SetLibrary.AvailableStages[index];
		m_stageScrollRect.SelectedIndex = index;
		EventRouter.Global.RouteEvent(FeedbackEventCode.LevelSelect);

		if (!stage.IsUnlocked)
		{
			m_unlockRuleText.text = string.Join("\n", stage.m_unlockCriteria);
			m_unlockRuleText.gameObject.SetActive(true);
			return;
		}

		Player player = Game.Player;
		player.StageToLoad = stage;
		player.SelectedStage = stage;
		if (stage != player.LastLoadedStage)
		{
			UILoadingOverlay.Show();
			Game.OnLevelLoaded += OnLevelLoaded;
			ZalnoviaSingleton<Game>.Get.LoadStage(stage, true, false);
		}
		else
		{
			OnLevelLoaded(false);
		}
	}

	private void OnLevelLoaded(bool levelChanged)
	{
		Game.OnLevelLoaded -= OnLevelLoaded;
		Game.Player.LastLoadedStage = Game.Player.SelectedStage;
		UILoadingOverlay.Hide();
		GoToScreen(ScreenNames.MainScreen);
	}
}
