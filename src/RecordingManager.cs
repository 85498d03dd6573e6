using System;

/// <summary>
/// The player's screen recording and broadcasting of races, through ZalnoviaBroadcast: the record
/// and broadcast buttons (UIEventCode.ToggleRecordButton/ToggleBroadcastButton) switch them, the
/// race screens pause, resume, stop and discard them. Where no provider is available, every start
/// and stop reports failure at once.
/// </summary>
public class RecordingManager
{
	/// <summary>
	/// What happens to a recording once it has stopped.
	/// </summary>
	public enum StopRecordingAction
	{
		None,
		Preview,
		Discard
	}

	private bool m_recordingEnabled;
	private bool m_broadcastingEnabled;
	private StopRecordingAction m_stopAction;
	private Action<bool> m_onRecordingStarted;
	private Action<bool> m_onRecordingStopped;
	private Action<bool> m_onBroadcastStarted;

	public RecordingManager()
	{
		EventRouter.Global.Subscribe(UIEventCode.ToggleRecordButton, ToggleRecording);
		EventRouter.Global.Subscribe(UIEventCode.ToggleBroadcastButton, ToggleBroadcasting);
		ZalnoviaBroadcast.OnRecordingStarted += OnRecordingStarted;
		ZalnoviaBroadcast.OnRecordingStopped += OnRecordingStopped;
		ZalnoviaBroadcast.OnBroadcastStarted += OnBroadcastStarted;
	}

	private static ZalnoviaBroadcast Broadcast
	{
		get { return ZalnoviaSingleton<ZalnoviaBroadcast>.Exists ? ZalnoviaSingleton<ZalnoviaBroadcast>.Get : null; }
	}

	/// <summary>
	/// The player has switched recording on for the race.
	/// </summary>
	public bool RecordingEnabled
	{
		get { return m_recordingEnabled; }
	}

	/// <summary>
	/// The player has switched broadcasting on.
	/// </summary>
	public bool BroadcastingEnabled
	{
		get { return m_broadcastingEnabled; }
		set { m_broadcastingEnabled = value; }
	}

	public bool IsRecordingAvailable
	{
		get { return Broadcast != null && Broadcast.IsAvailable(); }
	}

	public bool IsMicrophoneEnabled
	{
		get { return Broadcast != null && Broadcast.IsMicrophoneEnabled(); }
	}

	public bool IsBroadcastingAvailable
	{
		get { return Broadcast != null && Broadcast.IsBroadcastingAvailable(); }
	}

	/// <summary>
	/// A broadcast is live.
	/// </summary>
	public bool IsBroadcasting
	{
		get { return Broadcast != null && Broadcast.IsBroadcasting(); }
	}

	/// <summary>
	/// Starts (or resumes) recording; onStarted hears whether it did.
	/// </summary>
	public void StartRecording(Action<bool> onStarted)
	{
		if (!IsRecordingAvailable)
		{
			m_recordingEnabled = false;
			Report(onStarted, false);
			return;
		}
		m_recordingEnabled = true;
		m_onRecordingStarted = onStarted;
		Broadcast.StartRecording(true);
	}

	/// <summary>
	/// Stops the recording; onStopped hears whether there is one, which is then previewed,
	/// discarded or kept as the action says.
	/// </summary>
	public void StopRecording(StopRecordingAction action, Action<bool> onStopped)
	{
		m_recordingEnabled = false;
		if (!IsRecordingAvailable)
		{
			Report(onStopped, false);
			return;
		}
		m_stopAction = action;
		m_onRecordingStopped = onStopped;
		Broadcast.StopRecording(action == StopRecordingAction.Preview);
	}

	public void DiscardRecording()
	{
		m_recordingEnabled = false;
		if (Broadcast != null)
		{
			Broadcast.DiscardRecording();
		}
	}

	/// <summary>
	/// Starts (or resumes) the broadcast; onStarted hears whether it did.
	/// </summary>
	public void StartBroadcast(Action<bool> onStarted)
	{
		if (!IsBroadcastingAvailable)
		{
			m_broadcastingEnabled = false;
			Report(onStarted, false);
			return;
		}
		m_broadcastingEnabled = true;
		m_onBroadcastStarted = onStarted;
		Broadcast.StartBroadcast();
	}

	private void ToggleRecording()
	{
		if (m_recordingEnabled)
		{
			StopRecording(StopRecordingAction.Discard, null);
		}
		else
		{
			StartRecording(null);
		}
	}

	private void ToggleBroadcasting()
	{
		if (m_broadcastingEnabled)
		{
			m_broadcastingEnabled = false;
			if (Broadcast != null)
			{
				Broadcast.StopBroadcast();
			}
		}
		else
		{
			StartBroadcast(null);
		}
	}

	private void OnRecordingStarted(bool success, ZalnoviaBroadcast.RecordError error)
	{
		m_recordingEnabled = success;
		Action<bool> callback = m_onRecordingStarted;
		m_onRecordingStarted = null;
		Report(callback, success);
	}

	private void OnRecordingStopped(bool success, ZalnoviaBroadcast.RecordError error)
	{
		if (success && m_stopAction == StopRecordingAction.Discard)
		{
			DiscardRecording();
		}
		Action<bool> callback = m_onRecordingStopped;
		m_onRecordingStopped = null;
		Report(callback, success);
	}

	private void OnBroadcastStarted(bool success, ZalnoviaBroadcast.RecordError error)
	{
		m_broadcastingEnabled = success;
		Action<bool> callback = m_onBroadcastStarted;
		m_onBroadcastStarted = null;
		Report(callback, success);
	}

	private static void Report(Action<bool> callback, bool success)
	{
		if (callback != null)
		{
			callback(success);
		}
	}
}
