/// <summary>
/// Actions of the buttons that are held down: the pedals and the turbo.
/// </summary>
public enum RapidActionType
{
	Gas,
	Brake,
	Turbo
}
