/*
 * Shows or hides three pairs of on/off indicator images for recording, microphone and
 * broadcasting. Each setter combines the passed flag with the player's RecordingManager state and
 * the level's race-started flag. Record images appear only when broadcasting is unavailable, and
 * broadcast images appear only when it is available, so at most one of those two pairs can show.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRecordInterface : MonoBehaviour
{
	[SerializeField]
	private Image m_recordImageOn;

	[SerializeField]
	private Image m_recordImageOff;

	[SerializeField]
	private Image m_microphoneImageOn;

	[SerializeField]
	private Image m_microphoneImageOff;

	[SerializeField]
	private Image m_broadcastImageOn;

	[SerializeField]
	private Image m_broadcastImageOff;

	public void SetRecording(bool isRecording)
	{
		Level level = Game.Level;
		Player player = Game.Player;
		RecordingManager recordingManager = player.RecordingManager;
		bool isBroadcastingAvailable = recordingManager.IsBroadcastingAvailable;
		// The off image needs three things: not recording, broadcasting unavailable, and either
		// the race not yet started or the microphone enabled. For example, with the race started
		// and the microphone off, both record images hide.
		bool active = isRecording && !isBroadcastingAvailable;
		m_recordImageOn.gameObject.SetActive(active);
		bool active2 = !isRecording && !isBroadcastingAvailable && (!level.HasRaceStarted || recordingManager.IsMicrophoneEnabled);
		m_recordImageOff.gameObject.SetActive(active2);
	}

	public void SetMicrophoneEnabled(bool isMicrophoneEnabled)
	{
		Player player = Game.Player;
		RecordingManager recordingManager = player.RecordingManager;
		// If the recording manager's microphone is disabled, both images hide whatever
		// isMicrophoneEnabled says.
		bool active = isMicrophoneEnabled && recordingManager.IsMicrophoneEnabled;
		m_microphoneImageOn.gameObject.SetActive(active);
		bool active2 = !isMicrophoneEnabled && recordingManager.IsMicrophoneEnabled;
		m_microphoneImageOff.gameObject.SetActive(active2);
	}

	public void SetBroadcasting(bool isBroadcasting)
	{
		Level level = Game.Level;
		Player player = Game.Player;
		RecordingManager recordingManager = player.RecordingManager;
		bool isBroadcastingAvailable = recordingManager.IsBroadcastingAvailable;
		// This mirrors SetRecording with the availability test inverted.
		bool active = isBroadcasting && isBroadcastingAvailable;
		m_broadcastImageOn.gameObject.SetActive(active);
		bool active2 = !isBroadcasting && isBroadcastingAvailable && (!level.HasRaceStarted || recordingManager.IsMicrophoneEnabled);
		m_broadcastImageOff.gameObject.SetActive(active2);
	}
}
