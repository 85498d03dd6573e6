/*
 * Checks PlayerLevel's XP and levels through a boot, a restart and the debug panel, recording
 * every level and XP event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerLevelTests : SceneTest
{
	static void Press(string control)
	{
		// GUI.s_press names the control to report as pressed, and the frame lets the panel's GUI
		// run and act on it.
		GUI.s_press = control;
		Frames(1);
	}

	[Fact]
	public void XPCarriesOverIntoLevelUpsEachAnnouncedKeptForTheNextLaunchAndSetFromTheDebugSection()
	{
		Boot.Start();
		PlayerLevel player = Game.Player.GetComponent<PlayerLevel>();
		List<string> events = new List<string>();
		EventRouter.Global.Subscribe((Enum code, object value) => events.Add(code + " " + value), GameEventCode.PlayerLevel_LevelChanged, GameEventCode.PlayerLevel_XPChanged);

		Assert.Equal(5, player.Level);
		// Worked: two level costs plus a lost match's XP, 2N + L, buys levels 6 and 7 and leaves
		// L, 100, as XP. Setting the level to 4 adds no event.
		player.XP += player.DefaultNextLevelXP * 2 + player.DefaultLoseMatchXP;
		player.Level = 4;
		Assert.Equal(new[] { "PlayerLevel_LevelChanged 6", "PlayerLevel_LevelChanged 7", "PlayerLevel_XPChanged 100" }, events);

		// The restart reloads the player, which still has level 7 and 100 XP.
		Boot.Restart();
		player = Game.Player.GetComponent<PlayerLevel>();
		Assert.Equal(7, player.Level);
		Assert.Equal(100, player.XP);

		Make<DebugPanel>();
		Frames(1);
		Press("+1");
		// +1 raises the level and sets XP to zero; Reset later returns to level 5 with no XP.
		Assert.Equal(8, player.Level);
		Assert.Equal(0, player.XP);
		Press("+100");
		Press("+100");
		Assert.Equal(200, player.XP);
		Press("Reset");
		Assert.Equal(5, player.Level);
		Assert.Equal(0, player.XP);
		// At the first level the debug section takes no level or XP away.
		Press("-1");
		Press("-100");
		Assert.Equal(5, player.Level);
		Assert.Equal(0, player.XP);
		Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
	}
}
