// PLACEHOLDER, to be removed when the ghost, ranking, replay and upload files (the next race issue)
// join the build: only the members that the race states reach, so that they build before those
// states do. Each of these states opens and does nothing.

/// <summary>
/// Placeholder of StateGameRaceRanking.cs: the fields the race states set.
/// </summary>
public class StateGameRaceRanking : State
{
	public Appearance.RaceGhostData GhostDataTraining;

	public string cachedResult;

	public Magic.Gui.Unity.Controls.Canvas CanvasRankingRoot;
}

/// <summary>
/// Placeholder of StateGameRaceStartReplay.cs: the run to replay.
/// </summary>
public class StateGameRaceStartReplay : State
{
	public int IsSingleGhostReplay;

	public Appearance.RaceGhostData ReplayData;
}

/// <summary>
/// Placeholder of MyStateUpload.cs: the result to upload.
/// </summary>
public class MyStateUpload : State
{
	public string url;
	public string nick;
	public string raceData;
	public string ghostData;
	public State parentState;
	public System.Action<string> MyStateUploadCallback;
}

/// <summary>
/// Placeholder of MyStateGhostDownload.cs: the request for a training ghost.
/// </summary>
public class MyStateGhostDownload : State
{
	public string url;
	public string nick;
	public string data;
	public System.Action<string> MyStateGhostDownloadCallback;
}

namespace Game
{
	/// <summary>
	/// Placeholder of Game/ReplayHud.cs: the replay's input view.
	/// </summary>
	public class ReplayHud : FadingOverlay
	{
		public void setCamSkierControl(SkiPlayer control)
		{
		}
	}
}
