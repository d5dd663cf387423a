/// <summary>
/// A stretch of track with its replay camera; CamType says what the camera films.
/// </summary>
public class ReplaySegment
{
	public enum CamType
	{
		REPLAY,
		CRASH
	}
}
