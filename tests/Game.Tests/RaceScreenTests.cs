using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The screens of a race: the HUD, the pause popup, the input record and playback tool, the respawn popup and the results.</summary>
public class RaceScreenTests : SceneTest
{
	static string Text(Component screen, string path)
	{
		return screen.transform.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void PedalsDriveTheTruckAndTheHudShowsDistanceTimeFuelAndTurbo()
	{
		UIRaceScreen hud = Race.Open(0, () => Game.Player.LoadedTruck.SelectedPrestigeLevel = 1);
		ZalnoviaRapidActionButton turbo = hud.transform.Find("Turbo").GetComponent<ZalnoviaRapidActionButton>();
		Assert.True(turbo.gameObject.activeSelf);
		Assert.Equal("x1", Text(hud, "Turbo/Count"));

		Race.Hold(hud, "Brake");
		Frames(1);
		Assert.True(Game.Level.HasRaceStarted);
		Assert.True(Race.Truck.LeftInput);
		Race.Hold(hud, "Brake", false);
		Race.Hold(hud, "Gas");
		Frames(1);
		Assert.False(Race.Truck.LeftInput);
		Assert.True(Race.Truck.RightInput);

		Race.DriveTo(50f);
		Frames(59);
		Assert.Equal("50m", Text(hud, "Distance"));
		Assert.Equal("0:01.00", Text(hud, "Time"));
		Assert.Equal("0m", Text(hud, "PersonalBest"));
		Image fuel = hud.transform.Find("FuelBar").GetComponent<Image>();
		Assert.Equal(Race.Truck.FuelLevel, fuel.fillAmount);
		Assert.True(fuel.fillAmount < 1f);

		// One boost a prestige level: the button is off while it runs and after the last one.
		Race.Hold(hud, "Turbo");
		Frames(1);
		Assert.True(Race.Truck.IsBoosting);
		Assert.Equal(1, Game.Level.NumBoostsUsed);
		Assert.False(turbo.interactable);
		Assert.True(FramesUntil(() => !Race.Truck.IsBoosting));
		Frames(1);
		Assert.Equal("x0", Text(hud, "Turbo/Count"));
		Assert.False(turbo.interactable);

		// An empty tank shows the out-of-fuel overlay; back then ends the run for the respawn popup.
		Assert.True(FramesUntil(() => Race.Truck.FuelLevel <= 0f, 6000));
		Frames(1);
		Assert.True(Game.ScreenManager.IsOverlayOpen(OverlayNames.OutOfFuel));
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		Assert.Equal(Player.CauseOfDeath.NoFuel, Race.Truck.CauseOfDeath);
		Race.Popup<UIRespawn>();
		Assert.False(Game.ScreenManager.IsOverlayOpen(OverlayNames.OutOfFuel));
	}
}
