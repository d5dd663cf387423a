/*
 * Lists the game modes on offer and whether they run in parallel.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Xml.Serialization;

[ProtoContract, XmlType("GameModeSettings")]
public class XmlGameModeSettings
{
	[XmlAttribute, ProtoMember(1)]
	public bool ParallelMode;

	/// <summary>
	/// Starts as an empty list, so it is never null before deserialization.
	/// </summary>
	[ProtoMember(2), XmlArray, XmlArrayItem("GameMode")]
	public List<Magic.Game.Common.User.GameMode> GameModes = new List<Magic.Game.Common.User.GameMode>();
}
