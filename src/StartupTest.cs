/*
 * Logs seconds since startup when its Awake runs.
 */
using UnityEngine;

public class StartupTest: MonoBehaviour
{
	private void Awake() {
		Debug.Log($"###### Min boot time: {Time.realtimeSinceStartup}");
	}
}
