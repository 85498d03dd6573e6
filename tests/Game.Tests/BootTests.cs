using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BootTests : SceneTest
{
	[Fact]
	public void FirstStartCreatesTheSaveLoadsTruckAndStageAndOpensTheMainScreen()
	{
		Game game = Boot.Start();

		Assert.True(ZalnoviaSaveManager<Save>.HasSave(Game.k_saveName));
		Assert.Equal(OnBoardingStep.Skipped, ZalnoviaSaveManager<Save>.Current.m_onboardingStep);
		Assert.Equal(new[] { 1, 2 }, Game.SetLibrary.Stages.ConvertAll(s => s.LevelIndex));
		Assert.All(Game.SetLibrary.Stages, s => Assert.True(s.Initialized));
		foreach (Truck truck in Game.TruckLibrary.Trucks)
		{
			Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("Currency_" + truck.CurrencyName, -1));
		}
		Assert.Equal("Micro", Game.Player.LoadedTruck.Name);
		Assert.NotNull(Game.Player.LoadedTruck.TruckController);
		Assert.Equal("Countryside", Game.Level.StageInfo.m_name);
		Assert.Same(Game.Level.StageInfo, Game.Player.SelectedStage);
		Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
		Assert.DoesNotContain(m_log, line => line.StartsWith("Exception"));

		ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased = 3;
		ZalnoviaSaveManager<Save>.SaveLocal();
		Boot.Restart();

		Assert.NotSame(game, ZalnoviaSingleton<Game>.Get);
		Assert.Equal(3, ZalnoviaSaveManager<Save>.Current.m_numProductsPurchased);
		Assert.Equal(OnBoardingStep.Skipped, ZalnoviaSaveManager<Save>.Current.m_onboardingStep);
	}
}
