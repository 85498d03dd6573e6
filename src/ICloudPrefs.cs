/// <summary>
/// Holds the prefs of the player's profile that are kept in the cloud; ZalnoviaPlayerPrefs keeps the profile values
/// there once the game hands it such an instance.
/// </summary>
public interface ICloudPrefs
{
	Prefs CloudPrefs { get; }
}
