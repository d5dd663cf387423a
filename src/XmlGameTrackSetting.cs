using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

#pragma warning disable 1591

[XmlDynamicType]
[ProtoBuf.ProtoContract()]
[XmlTypeAttribute("GameTrackSetting")]
public class XmlGameTrackSetting : XmlTrackSetting
{
	public XmlGameTrackSetting()
	{
	}

	[XmlAttribute]
	[ProtoMember(2)]
	public TrackType Type;

	[XmlAttribute]
	[ProtoMember(1)]
	public string GameType;

	[XmlIgnore]
	private List<StateGameMenuModeSelection.GameType> _gameTypes;

	/// <summary>
	/// Parses the comma-separated GameType once and caches the result, so later changes to GameType
	/// are not seen. Empty segments, as in "A,,B", are skipped; a missing GameType gives no types.
	/// </summary>
	[XmlIgnore]
	public List<StateGameMenuModeSelection.GameType> GameTypes
	{
		get
		{
			if (_gameTypes == null)
			{
				_gameTypes = new List<StateGameMenuModeSelection.GameType>();

				string[] gameParts = (GameType ?? string.Empty).Split(',');
				if (gameParts != null && gameParts.Length > 0)
				{
					foreach (string part in gameParts)
					{
						if (!string.IsNullOrEmpty(part))
						{
							// Enum.Parse is case-sensitive and throws on a name that is not in
							// GameType.
							StateGameMenuModeSelection.GameType gameTypeEnum = (StateGameMenuModeSelection.GameType)Enum.Parse(typeof(StateGameMenuModeSelection.GameType), part);
							_gameTypes.Add(gameTypeEnum);
						}
					}
				}
			}
			return _gameTypes;
		}
	}
}
