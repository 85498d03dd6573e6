/// <summary>
/// Binds the generic save manager to the game's Save type; all behaviour comes from the base class.
/// </summary>
public class SaveManager : ZalnoviaSaveManager<Save>
{
	public SaveManager()
	{
	}
}
