using UnityEngine;

/// <summary>
/// Reports the player's achievements to the social services (the game centres), by the achievement ids that they
/// are set up with.
/// </summary>
public class AchievementManager : MonoBehaviour
{
	private const string k_refuelWhenEmpty = "RefuelWhenEmpty";

	/// <summary>
	/// The player picked up fuel with an empty tank.
	/// </summary>
	public void RefuelWhenEmpty()
	{
		ZalnoviaSocial.Get.ReportAchievement(k_refuelWhenEmpty, 100f);
	}
}
