using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class PlayerLevelTests : SceneTest
{
	[Fact]
	public void XPCarriesOverIntoLevelUpsEachAnnouncedAndKeptForTheNextLaunch()
	{
		Boot.Start();
		string[] sections = DebugPanelTests.Titles();
		Make<DebugPanel>();
		PlayerLevel player = Game.Player.GetComponent<PlayerLevel>();
		List<string> events = new List<string>();
		EventRouter.Global.Subscribe((Enum code, object value) => events.Add(code + " " + value), GameEventCode.PlayerLevel_LevelChanged, GameEventCode.PlayerLevel_XPChanged);

		Assert.Equal(5, player.Level);
		player.XP += player.DefaultNextLevelXP * 2 + player.DefaultLoseMatchXP;
		player.Level = 4;

		Assert.Equal(new[] { "PlayerLevel_LevelChanged 6", "PlayerLevel_LevelChanged 7", "PlayerLevel_XPChanged 100" }, events);
		Frames(2);
		Assert.Contains("PlayerLevel", DebugPanelTests.Titles());
		foreach (string title in DebugPanelTests.Titles().Except(sections))
		{
			DebugPanel.UnregisterSection(title);
		}

		Boot.Restart();
		player = Game.Player.GetComponent<PlayerLevel>();
		Assert.Equal(7, player.Level);
		Assert.Equal(100, player.XP);
		player.ClearFromPrefs();
		Assert.Equal(5, player.Level);
		Assert.Equal(0, player.XP);
		Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
	}
}
