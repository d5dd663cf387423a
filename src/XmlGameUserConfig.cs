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
}
