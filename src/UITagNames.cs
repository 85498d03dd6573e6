/// <summary>
/// Tags that mark interface elements for the tutorial to find; Custom takes its name from a string.
/// </summary>
public enum UITagNames
{
	None,
	Custom
}
