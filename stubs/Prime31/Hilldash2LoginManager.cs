// Stand-in for P31.Hilldash2LoginManager (Prime31's REST sign-in kit as set up for this game): the game's login manager; it signs in and links accounts as LoginManager does.
namespace P31
{
	/// <summary>
	/// The login manager of the game's boot object.
	/// </summary>
	public class Hilldash2LoginManager : LoginManager
	{
	}
}
