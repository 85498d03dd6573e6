/*
 * Checks that ZalnoviaBroadcast sends each call to the providers its mask selects.
 * TwoProviderBroadcast carries two RecordingService fields, one unavailable and one available, and
 * each records every call that reaches it. The test compares those recordings and the query
 * results with what each mask should select, and asserts that nothing was logged.
 */
using System.Collections.Generic;
using Xunit;
using Provider = ZalnoviaBroadcast.EBroadcastProvider;

public class BroadcastTests : SceneTest
{
	/// <summary>A recording service as a device offers it: it notes each call that reaches it.</summary>
	public class RecordingService : ZalnoviaBroadcast.IBroadcastProvider
	{
		public readonly List<string> m_calls = new List<string>();
		readonly Provider m_id;
		readonly bool m_available;

		public RecordingService(Provider id, bool available)
		{
			m_id = id;
			m_available = available;
		}

		public Provider Id => m_id;
		public bool IsActive => true;
		public void Awake() => m_calls.Add("Awake");
		public void OnDestroy() => m_calls.Add("OnDestroy");
		public void OnApplicationFocus(bool focused) => m_calls.Add("Focus " + focused);
		public bool IsAvailable() => m_available;
		public bool IsMicrophoneEnabled() => false;
		/// <summary>
		/// Reports recording once StartRecording has ever been called; StopRecording does not clear
		/// it.
		/// </summary>
		public bool IsRecording() => m_calls.Contains("StartRecording");
		public bool IsBroadcastingAvailable() => m_available;
		public bool IsBroadcasting() => false;
		public bool IsPaused() => false;
		public void StartRecording(bool enableMic) => m_calls.Add("StartRecording");
		public void StopRecording(bool previewImmediately = false) => m_calls.Add("StopRecording");
		public void DiscardRecording() => m_calls.Add("DiscardRecording");
		public void PreviewRecording() => m_calls.Add("PreviewRecording");
		public void ShowBroadcastUI(bool autoStart = true) => m_calls.Add("ShowBroadcastUI");
		public void StartBroadcast() => m_calls.Add("StartBroadcast");
		public void StopBroadcast() => m_calls.Add("StopBroadcast");
		public void PauseBroadcast() => m_calls.Add("PauseBroadcast");
		public void ResumeBroadcast() => m_calls.Add("ResumeBroadcast");
	}

	/// <summary>The broadcast singleton of a build with two providers; ReplayKit's own stays inactive.</summary>
	public class TwoProviderBroadcast : ZalnoviaBroadcast
	{
		public RecordingService m_kit = new RecordingService(Provider.k_eReplayKit, false);
		public RecordingService m_everyPlay = new RecordingService(Provider.k_eEveryPlay, true);
	}

	[Fact]
	public void EachCallReachesTheProvidersOfItsMask()
	{
		// Cleared first, so the final empty-log check covers only the calls of this test.
		m_log.Clear();
		TwoProviderBroadcast broadcast = Make<TwoProviderBroadcast>();

		broadcast.StartRecording(true, Provider.k_eEveryPlay);
		// No mask is given, and both recordings show StopBroadcast, so the default reaches both
		// providers.
		broadcast.StopBroadcast();
		// k_eNone selects no provider, so PauseBroadcast is absent from both recordings.
		broadcast.PauseBroadcast(Provider.k_eNone);
		broadcast.SendMessage("OnApplicationFocus", false);

		Assert.Equal(new[] { "Awake", "StopBroadcast", "Focus False" }, broadcast.m_kit.m_calls);
		Assert.Equal(new[] { "Awake", "StartRecording", "StopBroadcast", "Focus False" }, broadcast.m_everyPlay.m_calls);
		Assert.False(broadcast.IsAvailable(Provider.k_eReplayKit));
		// True here because the second provider is available, although the first is not.
		Assert.True(broadcast.IsAvailable());
		// A combined mask reports recording when either provider records; the first provider alone
		// does not.
		Assert.True(broadcast.IsRecording(Provider.k_eEveryPlay | Provider.k_eReplayKit));
		Assert.False(broadcast.IsRecording(Provider.k_eReplayKit));
		Assert.Empty(m_log);
	}
}
