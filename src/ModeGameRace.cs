/// <summary>
/// The game's race mode, the leaf of ModePlay.
/// </summary>
public class ModeGameRace : ModeRace
{
}
