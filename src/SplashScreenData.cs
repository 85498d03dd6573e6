using UnityEngine;

/// <summary>
/// Shared by the splash screen and Game: how many boot tasks a boot takes, which Game records when a boot ends and the
/// splash screen's progress bar counts towards on the next one.
/// </summary>
[CreateAssetMenu(fileName = "SplashScreenData", menuName = "Boot/SplashScreenData", order = 1)]
public class SplashScreenData : ScriptableObject
{
	[SerializeField] private int m_assumedBootTaskCount = 0;

	public int AssumedBootTaskCount
	{
		get { return m_assumedBootTaskCount; }
		set { m_assumedBootTaskCount = value; }
	}
}
