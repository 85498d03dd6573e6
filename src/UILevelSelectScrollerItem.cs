using UnityEngine;

/// <summary>
/// Scroller row for one stage of the level select: its name, level number and whether it is locked.
/// A tap hands the row's index to the screen it sits on.
/// </summary>
public class UILevelSelectScrollerItem : ZalnoviaScrollerItem
{
	[SerializeField] private ZalnoviaText m_nameText;
	[SerializeField] private ZalnoviaText m_levelNumberText;
	[SerializeField] private GameObject m_lockedObject;

	protected override void OnIndexChanged(int index)
	{
		base.OnIndexChanged(index);

		StageInfo stage = Game.SetLibrary.AvailableStages[index];
		m_nameText.text = stage.LocalisedName;
		m_levelNumberText.text = stage.LevelIndex.ToString();
		m_lockedObject.SetActive(!stage.IsUnlocked);
	}

	public void OnButtonClicked()
	{
		GetComponentInParent<ZalnoviaScreenBase>().Select(Index, gameObject);
	}
}
