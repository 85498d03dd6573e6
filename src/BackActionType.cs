/// <summary>
/// What the back button does on a confirm popup; the popup data holds one only when it was set.
/// </summary>
public enum BackActionType
{
}
