using System;

/// <summary>
/// What unlocks a stage or a truck: completing a stage. With no stage set it is always met.
/// </summary>
[Serializable]
public class UnlockCriterion
{
	public StageInfo m_stage;

	/// <summary>
	/// The stage to complete.
	/// </summary>
	public StageInfo Stage
	{
		get { return m_stage; }
		set { m_stage = value; }
	}

	public bool IsSatisfied()
	{
		return m_stage == null || m_stage.IsCompleted;
	}

	/// <summary>
	/// The condition as the player reads it, e.g. "Complete Level 3".
	/// </summary>
	public override string ToString()
	{
		if (m_stage == null)
		{
			return string.Empty;
		}
		return string.Format(ZalnoviaCore.Localise("UNLOCK_COMPLETE_STAGE"), m_stage.LevelIndex, m_stage.LocalisedName);
	}
}
