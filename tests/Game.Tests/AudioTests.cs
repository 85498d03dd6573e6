using UnityEngine;
using Xunit;

/// <summary>The audio players of the game and the front end: routed audio events play their sources; the streamed music ducks and fades.</summary>
public class AudioTests : SceneTest
{
	static AudioSource Source(GameObject owner, string name)
	{
		AudioSource source = new GameObject(name).AddComponent<AudioSource>();
		source.transform.SetParent(owner.transform, false);
		source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
		source.playOnAwake = false;
		return source;
	}

	[Fact]
	public void RoutedAudioEventPlaysItsSource()
	{
		Boot.Start();
		GameObject level = Object.FindObjectOfType<InGameAudio>().gameObject;
		AudioSource hawk = level.transform.Find("HawkCry").GetComponent<AudioSource>();
		AudioSource fuel = level.transform.Find("FuelPickup").GetComponent<AudioSource>();
		FrontEndAudio frontEnd = Object.FindObjectOfType<FrontEndAudio>();
		frontEnd.raceWon = Source(frontEnd.gameObject, "won");
		frontEnd.collectCoins = Source(frontEnd.gameObject, "coins");
		AnimAudioEventRouter animation = Make<AnimAudioEventRouter>();
		Frames(1);

		// From an animation event, and routed by a script.
		animation.RouteAudioEvent(AudioEventCode.HawkCry);
		EventRouter.Global.RouteEvent(AudioEventCode.RaceWon);
		EventRouter.Global.RouteEvent(AudioEventCode.GiftDiamond);
		Assert.True(hawk.isPlaying);
		Assert.True(frontEnd.raceWon.isPlaying);
		Assert.False(fuel.isPlaying);
		Assert.False(frontEnd.collectCoins.isPlaying);

		// Destroyed players hear nothing.
		Object.Destroy(level);
		Object.Destroy(frontEnd.gameObject);
		Frames(1);
		EventRouter.Global.RouteEvent(AudioEventCode.FuelCollected);
		EventRouter.Global.RouteEvent(AudioEventCode.GiftCoins);
		Assert.False(fuel.isPlaying);
	}

	[Fact]
	public void EngineRevClimbsInPitchAndDecaysWhenIdle()
	{
		FrontEndAudio frontEnd = Make<FrontEndAudio>();
		frontEnd.engineRev = Source(frontEnd.gameObject, "rev");
		Frames(1);

		EventRouter.Global.RouteEvent(AudioEventCode.UIEngineRev);
		EventRouter.Global.RouteEvent(AudioEventCode.UIEngineRev);
		float quick = frontEnd.engineRev.pitch;
		Frames(30);
		EventRouter.Global.RouteEvent(AudioEventCode.UIEngineRev);

		Assert.Equal(1.25f, quick);
		Assert.Equal(1f, frontEnd.engineRev.pitch, 3);
		Assert.True(frontEnd.engineRev.isPlaying);
	}

	[Fact]
	public void StreamedMusicDucksRestoresAndFadesInAfterPause()
	{
		Boot.Start();
		StreamedMusicFixer music = Object.FindObjectOfType<StreamedMusicFixer>();
		AudioSource source = music.GetComponent<AudioSource>();
		// The front-end music plays from the boot, looping.
		Assert.True(source.isPlaying && source.loop);
		Assert.Equal("FrontendMusic", source.clip.name);

		EventRouter.Global.RouteEvent(AudioEventCode.SetMusicVolumeMultiplier, 0.25f);
		Frames(8, 0.05f);
		Assert.Equal(0.25f, source.volume, 3);
		// Multiplier and duck rate: back up at 4 a second.
		EventRouter.Global.RouteEvent(AudioEventCode.SetMusicVolumeMultiplier, 1f, 4f);
		Frames(1, 0.1f);
		Assert.Equal(0.65f, source.volume, 3);
		Frames(1, 0.1f);
		Assert.Equal(1f, source.volume, 3);

		// Back from a pause: silent for half a second, then faded in over half a second.
		music.SendMessage("OnApplicationPause", false);
		Frames(4, 0.1f);
		Assert.Equal(0f, source.volume);
		Frames(1, 0.35f);
		Assert.Equal(0.5f, source.volume, 3);
		Frames(3, 0.1f);
		Assert.Equal(1f, source.volume, 3);
	}
}
