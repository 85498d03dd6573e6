/// <summary>
/// Binds the generic save manager to the game's Save type; a conflict with the server's save is shown to the player
/// (the conflict popup resolves it), the rest comes from the base class.
/// </summary>
public class SaveManager : ZalnoviaSaveManager<Save>
{
	public SaveManager()
	{
	}

	protected override void OnConflict(Save local, Save server)
	{
		ZalnoviaScreenManager.OpenPopup(PopupNames.ConflictPopup, new Zalnovia.UIConflictPopup.Data(local, server));
	}
}
