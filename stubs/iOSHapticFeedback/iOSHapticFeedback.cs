// Stand-in for the iOSHapticFeedback plug-in (iOS haptics): there is no haptic engine here, so each triggered type is logged.
using UnityEngine;

public class iOSHapticFeedback : MonoBehaviour
{
	public enum iOSFeedbackType
	{
		SelectionChange,
		ImpactLight,
		ImpactMedium,
		ImpactHeavy,
		Success,
		Warning,
		Failure,
		None
	}

	static iOSHapticFeedback s_instance;

	/// <summary>The plug-in's object, made on first use.</summary>
	public static iOSHapticFeedback Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<iOSHapticFeedback>();
			}
			if (s_instance == null)
			{
				s_instance = new GameObject("iOSHapticFeedback").AddComponent<iOSHapticFeedback>();
			}
			return s_instance;
		}
	}

	public void Trigger(iOSFeedbackType feedbackType)
	{
		Debug.Log("iOSHapticFeedback: " + feedbackType);
	}
}
