/// <summary>
/// The steps of the first-time tutorial, in the order the player passes them: steps are compared, so a step that is
/// done has a greater value than every step before it. Skipped follows Complete, as a player who skipped is past the
/// tutorial too.
/// </summary>
public enum OnBoardingStep
{
	NotStarted,
	Intro,
	StealTruck,
	Level1,
	Pedals1,
	Pedals2,
	Pedals3Pending,
	Upgrade,
	Complete,
	Skipped
}
