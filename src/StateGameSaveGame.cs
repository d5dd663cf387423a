/// <summary>
/// The game's save state: opened below a menu bar, it saves the profile and closes, which lets the
/// menu bar run the action it keeps for after the save.
/// </summary>
public class StateGameSaveGame : StateSaveGame
{
    /// <summary>
    /// Saves and closes.
    /// </summary>
    public void SaveNow()
    {
        this.SaveAndClose();
    }
}
