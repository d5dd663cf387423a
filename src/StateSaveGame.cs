using Utilities;

/// <summary>
/// Writes the player profile through ProfileManager, optionally closing this state afterwards.
/// </summary>
public class StateSaveGame : State
{
    #region Constructor

    public StateSaveGame()
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Saves the game and closes this state.
    /// </summary>
    public void SaveAndClose()
    {
        // The save runs before Close, so the profile is written even though the state is being
        // torn down.
        SaveToDisk();
        Close();
    }

    /// <summary>
    /// Saves the profile to disk.
    /// </summary>
    public void SaveToDisk()
    {
        AppGlobals.LogCategory(LogCat.MENU, "Save to Disk");

        FetchOrCreate<ProfileManager>().save();
    }

    #endregion
}
