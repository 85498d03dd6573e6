// Stand-in for UnityEngine.SocialPlatforms (Unity engine): the scopes with which a leaderboard is asked for.
namespace UnityEngine.SocialPlatforms
{
	public enum UserScope
	{
		Global,
		FriendsOnly
	}

	public enum TimeScope
	{
		AllTime = 2
	}
}
