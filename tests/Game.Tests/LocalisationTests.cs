/*
 * Checks the localisation layer: the pause popup's fixed texts after a switch to French, a missing
 * key and an unknown language, and the debug panel's language section coming and going with its
 * component. Dispose switches back to EN so that a test which changed the language leaves the next
 * test in English.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalisationTests : SceneTest
{
	public override void Dispose()
	{
		Language.SwitchLanguage("EN");
		base.Dispose();
	}

	[Fact]
	public void PausePopupsFixedTextsAreLocalisedInTheLanguageSwitchedTo()
	{
		// GetLanguages reports upper-case codes, yet the switch below is given "fr" and the popup
		// still reads in French, so the switch accepts the lower-case code.
		Assert.Equal(new[] { "EN", "FR" }, Language.GetLanguages());
		UIRaceScreen hud = Race.Open();
		Language.SwitchLanguage("fr");
		Race.Hold(hud, "Gas");
		Race.Click(hud, "Pause");
		UIPausePopup pause = Race.Popup<UIPausePopup>();

		Assert.Equal("Reprendre", pause.transform.Find("Resume/Text").GetComponent<Text>().text);
		Assert.Equal("Pause", pause.transform.Find("Title").GetComponent<Text>().text);
		// An explicit language argument looks up that language whatever the current one is, so
		// Cancel comes back in English while French is active.
		Assert.Equal("Cancel", ZalnoviaCore.Localise("BUTTON_CANCEL", "en"));
	}

	[Fact]
	public void MissingKeyGivesItselfAndUnknownLanguageIsRefused()
	{
		// Verbose is on only around this one lookup, so the missing-key warning asserted below
		// comes from this call.
		Language.m_verbose = true;
		string missing = ZalnoviaCore.Localise("NO_SUCH_KEY");
		Language.m_verbose = false;
		// "xx" is not among the languages, so the switch is refused with a logged warning and EN
		// stays current, which the last Cancel lookup confirms.
		Language.SwitchLanguage("xx");

		Assert.Equal("NO_SUCH_KEY", missing);
		Assert.False(ZalnoviaCore.LocaliseKeyExists("NO_SUCH_KEY"));
		Assert.True(ZalnoviaCore.LocaliseKeyExists("BUTTON_OK"));
		Assert.Contains("Warning: Language: no text for 'NO_SUCH_KEY' in EN", m_log);
		Assert.Contains("Warning: Language: no language 'xx', keeping EN", m_log);
		Assert.Equal("Cancel", ZalnoviaCore.Localise("BUTTON_CANCEL"));
	}

	[Fact]
	public void LanguageDebugSectionIsDrawnByThePanel()
	{
		Make<DebugPanel>();
		DebugSwitchLanguage section = Make<DebugSwitchLanguage>();
		Frames(2);
		Assert.Contains("Language", DebugPanelTests.Titles());
		Assert.DoesNotContain(m_log, line => line.StartsWith("Exception"));

		// Destroying the section's object takes its title out of the panel after one frame.
		Object.Destroy(section.gameObject);
		Frames(1);
		Assert.DoesNotContain("Language", DebugPanelTests.Titles());
	}
}
