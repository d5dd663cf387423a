using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;

[XmlDynamicType]
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
	/// <summary>
	/// The game server's address (no trailing slash).
	/// </summary>
	[XmlAttribute]
	public string ServerURL;

	/// <summary>
	/// The track, mode, race type and weather (2 ice, 4 snow, else sun) of the next race.
	/// </summary>
	[XmlAttribute]
	public string TrackName;

	[XmlAttribute]
	public GameMode GameMode;

	/// <summary>
	/// The game type whose tracks the mode selection offers.
	/// </summary>
	[XmlAttribute]
	public StateGameMenuModeSelection.GameType GameType;

	[XmlAttribute]
	public RaceType RaceType;

	[XmlAttribute]
	public int Weather;

	/// <summary>
	/// The loading hint shown last, and the mode hints the user has seen.
	/// </summary>
	[XmlAttribute]
	public string LastLoadingHint;

	[XmlArray]
	public List<string> SeenLoadingHints = new List<string>();

	/// <summary>
	/// How the forests are drawn (TreeSystem): OFF, LOW (half the trees, no shadows) or HIGH.
	/// </summary>
	[XmlAttribute]
	public Runtime.Vegetation.TreeSystem.TreeQuality TreeQuality = Runtime.Vegetation.TreeSystem.TreeQuality.HIGH;

	/// <summary>
	/// Ghosts are shown, or (ShowGhostLine) only their racing lines; a ghost starts GhostOffset
	/// ms ahead.
	/// </summary>
	[XmlAttribute]
	public bool ShowGhost = true;

	[XmlAttribute]
	public bool ShowGhostLine;

	[XmlAttribute]
	public int GhostOffset;

	/// <summary>
	/// The model detail of the followed skier and of the others.
	/// </summary>
	[XmlAttribute]
	public Cameras.SkierBase.SkierQuality SkierQuality = Cameras.SkierBase.SkierQuality.HIGH;

	[XmlAttribute]
	public Cameras.SkierBase.SkierQuality SkierGhostQuality = Cameras.SkierBase.SkierQuality.MEDIUM;

	/// <summary>
	/// The first-person camera shakes on the snow.
	/// </summary>
	[XmlAttribute]
	public bool CamJitter;

	/// <summary>
	/// Seconds between the race's rewind points.
	/// </summary>
	[XmlAttribute]
	public float SnapShotInterval = 2f;

	/// <summary>
	/// The tilt that counts as straight (the device's calibration).
	/// </summary>
	[XmlAttribute]
	public float AdjustSensor;

	/// <summary>
	/// The race's camera: first person, else third; the replay camera (a CameraRig.CameraType).
	/// </summary>
	[XmlAttribute]
	public bool FirstPerson;

	[XmlAttribute]
	public int ReplayCameraMode = 3;

	[XmlAttribute]
	public bool Vibration = true;

	/// <summary>
	/// The steering hint shows at the start until a race has started.
	/// </summary>
	[XmlAttribute]
	public bool ShowControlHint = true;

	/// <summary>
	/// Which training ghost the server picks for the next race ("" for none), with its nick or time.
	/// </summary>
	[XmlAttribute]
	public string GhostAutoChange = string.Empty;

	[XmlAttribute]
	public string GhostAutoNick = string.Empty;

	[XmlAttribute]
	public int GhostAutoTime;
}
