using UnityEngine;
using Xunit;

/// <summary>The engine-sound envelopes: a truck's audio curves played, cross-faded and entered at a matching point.</summary>
public class TruckAudioTests : SceneTest
{
	static AnimationCurve Line(float from, float to)
	{
		return new AnimationCurve(new Keyframe(0f, from, to - from, to - from), new Keyframe(1f, to, to - from, to - from));
	}

	static TruckAudioCurve Curve(float volumeFrom, float volumeTo, float pitchFrom, float pitchTo, bool loop = false)
	{
		return new TruckAudioCurve { Volume = Line(volumeFrom, volumeTo), Pitch = Line(pitchFrom, pitchTo), Length = 2f, Scale = 1f, Loop = loop, CrossFadeTime = 0.5f };
	}

	/// <summary>Steps frames and updates the player after each, as the truck's audio does.</summary>
	static void Run(TruckAudioCurvePlayer player, int frames)
	{
		for (int i = 0; i < frames; ++i)
		{
			Frames();
			player.Update();
		}
	}

	[Fact]
	public void PlaysCrossFadesEntersAtTheClosestPointAndFinishes()
	{
		TruckAudioCurvePlayer player = new TruckAudioCurvePlayer();
		TruckAudioCurve rev = Curve(0f, 1f, 0.5f, 1.5f);
		player.Play(rev);
		Run(player, 60);
		Assert.Equal(0.5f, player.Volume, 2);
		Assert.Equal(1f, player.Pitch, 2);

		player.CrossFade(Curve(0.2f, 0.2f, 0.8f, 0.8f, true), 0.5f);
		Run(player, 15);
		Assert.Equal(0.5f, player.CrossFadeRatio, 2);
		Assert.Equal(0.5f * 0.2f + 0.5f * 0.625f, player.Volume, 2);
		Run(player, 16);
		Assert.Equal(0f, player.CrossFadeRatio);
		Assert.Equal(0.2f, player.Volume, 3);
		Assert.False(player.IsFinished);

		// Volume 0.2 is reached at 0.4 s on the rising curve.
		player.PlayFromClosestVolume(rev);
		Assert.Equal(0.4f, player.CurveTime, 2);
		// Pitch 0.7 is reached at 1.6 s on a falling curve.
		player.PlayFromClosestPitch(Curve(1f, 0f, 1.5f, 0.5f));
		Assert.Equal(1.6f, player.CurveTime, 2);
		Run(player, 20);
		Assert.False(player.IsFinished);
		Run(player, 6);
		Assert.True(player.IsFinished);

		// A level as loud as the rising curve's end, or as high as its pitch's end, is entered at its last sample, the end.
		player.Play(Curve(1f, 1f, 1.5f, 1.5f));
		player.PlayFromClosestVolume(rev);
		Assert.Equal(2f, player.CurveTime, 2);
		player.Play(Curve(1f, 1f, 1.5f, 1.5f));
		player.PlayFromClosestPitch(rev);
		Assert.Equal(2f, player.CurveTime, 2);
	}

	[Fact]
	public void StoppedPlayerIsSilentAndACrossFadeFromSilenceStartsAtOnce()
	{
		TruckAudioCurvePlayer player = new TruckAudioCurvePlayer();
		player.Play(Curve(1f, 1f, 1f, 1f));
		Run(player, 1);
		player.Play(null);
		Run(player, 1);
		Assert.Equal(0f, player.Volume);
		Assert.Equal(0f, player.Pitch);
		Assert.True(player.IsFinished);
		Assert.Equal(0f, player.CurveTime);

		player.CrossFade(Curve(0.6f, 0.6f, 1f, 1f));
		Run(player, 1);
		Assert.Equal(0f, player.CrossFadeRatio);
		Assert.Equal(0.6f, player.Volume, 3);
	}
}
