using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// An edition of the application: its id, culture, locations and tracks. Each track's Setting is
/// the track setting of the same name.
/// </summary>
[ProtoContract]
[XmlType("AppEdition")]
public class XmlAppEdition
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute]
	public string Culture;

	[ProtoMember(3)]
	[XmlArray]
	public XmlAppLocation[] Locations = new XmlAppLocation[0];

	[ProtoMember(4)]
	[XmlArray]
	public List<XmlAppTrack> Tracks = new List<XmlAppTrack>();

	[ProtoMember(5)]
	[XmlArray]
	public List<XmlTrackSetting> TrackSettings = new List<XmlTrackSetting>();

	/// <summary>
	/// The edition's flag where it has no locations to choose from.
	/// </summary>
	[ProtoMember(6)]
	[XmlAttribute]
	public string Flag;

	/// <summary>
	/// The flag of the location with that id; empty when the edition has no such location.
	/// </summary>
	public string GetLocationFlag(int locationId)
	{
		foreach (XmlAppLocation location in this.Locations)
		{
			if (location.Id == locationId)
			{
				return location.Flag;
			}
		}
		return string.Empty;
	}

	public List<XmlAppTrack> GetTracks()
	{
		foreach (XmlAppTrack track in this.Tracks)
		{
			XmlTrackSetting setting = this.TrackSettings.Find(candidate => candidate.Name == track.Name);
			if (setting != null)
			{
				track.Setting = setting;
			}
		}
		return this.Tracks;
	}

	/// <summary>
	/// Null when the edition has no track of that name.
	/// </summary>
	public XmlAppTrack GetTrack(string name)
	{
		return this.GetTracks().Find(track => track.Name == name);
	}
}
