/*
 * Contract for receiving update, late-update and fixed-update ticks with elapsed seconds.
 */
using UnityEngine;

public interface IScheduledUpdatable
{
	void OnScheduledUpdate( float secondsElapsed );
	void OnScheduledLateUpdate( float secondsElapsed );
	void OnScheduledFixedUpdate( float secondsElapsed );
}
