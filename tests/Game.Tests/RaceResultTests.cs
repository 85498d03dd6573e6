using Xunit;
using Zalnovia.HillDash2.Tournaments;

/// <summary>The PvP race score: winner, time or distance bonus, coin bonus, win streak and modifiers.</summary>
public class RaceResultTests : SceneTest
{
	// Time bonus x2 a percent, distance bonus x1, coins x0.5, completion x0.5, streak capped at 3.
	readonly RaceResultCalculator m_calculator = new RaceResultCalculator(2f, 1f, 0.5f, 0.5f, 3);

	[Fact]
	public void FasterFinisherWinsWithTimeAndCoinBonusesAndACappedStreak()
	{
		// 30 s against 40 s over a 1000 m level: 25 % faster gives 50; 40 coins give 20; the streak of 3 stays at the cap.
		RaceResult result = m_calculator.CalculateRaceResult(3000, 1000, 4000, 1000, 1, 2, 40, 3, 1000);
		Assert.True(result.playerWon);
		Assert.Equal(50, result.score);
		Assert.Equal(20, result.coinBonus);
		Assert.Equal(3, result.winStreak);
		// 70 times the streak of 3, plus 70 times the modifiers 1 + 2.
		Assert.Equal(420, result.total);
	}

	[Fact]
	public void DistanceBonusCompletionBonusAndConsolation()
	{
		// The opponent stopped at 600 m: 40 % further gives 40, 10 coins give 5, the streak starts at 1.
		RaceResult win = m_calculator.CalculateRaceResult(5000, 1000, 0, 600, 0, 0, 10, 0, 1000);
		Assert.True(win.playerWon);
		Assert.Equal(40, win.score);
		Assert.Equal(1, win.winStreak);
		Assert.Equal(45, win.total);

		// Finished 40 s against 30 s: 75 % of the winner's pace, times 0.5; coins count nothing and the streak ends.
		RaceResult slower = m_calculator.CalculateRaceResult(4000, 1000, 3000, 1000, 1, 0, 50, 2, 1000);
		Assert.False(slower.playerWon);
		Assert.Equal(37, slower.score);
		Assert.Equal(0, slower.coinBonus);
		Assert.Equal(0, slower.winStreak);
		Assert.Equal(37 + 37, slower.total);

		// Neither finished and the opponent got further: a quarter of the level gives 25.
		RaceResult behind = m_calculator.CalculateRaceResult(0, 250, 0, 300, 0, 0, 0, 1, 1000);
		Assert.False(behind.playerWon);
		Assert.Equal(25, behind.total);
	}
}
