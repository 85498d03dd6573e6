/*
 * Static gate for input, combining an input switch, a drag switch and a screen-wait flag with two
 * timers that throttle button presses.
 */
using UnityEngine;

public static class GestureController {
	private const float k_buttonPressDeltaTime = 0.25f;
	private static float m_nextButtonPress = k_buttonPressDeltaTime;

	private const float k_nextFrameTime = 0.06f;
	private static float m_nextFrameTimer;

	private static bool m_inputIsEnabled = true;

	private static bool m_dragIsEnabled = true;
	
	private static bool m_waitingForScreens;

	public static void EnableInput(bool state) {
		m_inputIsEnabled = state;
	}

	public static void EnableDrag(bool state) {
		m_dragIsEnabled = state;
	}

	public static bool CanDrag {
		get {
			return m_dragIsEnabled;
		}
	}

	public static bool WaitingForScreens {
		get { return m_waitingForScreens; }
		set {
			if (m_waitingForScreens && !value) {
				// Presses stay blocked for 0.06s after the wait ends.
				m_nextFrameTimer = Time.unscaledTime + k_nextFrameTime;
			}
			m_waitingForScreens = value;
		}
	}

	/// <summary>
	/// Passing also starts the cooldown, so call this only when about to act: a press at 10s with
	/// delay 0.5 blocks the next until 10.75s. allowMultitouch skips the cooldown but still
	/// restarts it.
	/// </summary>
	public static bool CanPressButton(float delay = 0f, bool allowMultitouch = false) {
		if (m_inputIsEnabled && !m_waitingForScreens && Time.unscaledTime >= m_nextFrameTimer) {
			if (Time.unscaledTime >= m_nextButtonPress || allowMultitouch) {
				m_nextButtonPress = Time.unscaledTime + k_buttonPressDeltaTime + delay;
				return true;
			}
		}

		return false;
	}
}
