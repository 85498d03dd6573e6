/// <summary>
/// How a quest is generated, read as a number from the quest sheet.
/// </summary>
public enum QuestGenerationType
{
}
