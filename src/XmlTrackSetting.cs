/*
 * Holds a named track's unlock category, stored as an XML attribute and as protobuf field 2, and
 * reports whether the track is free, early access or premium. The one serialized Unlock value is
 * copied into a list the first time UnlockFlags is read, and each Is check scans that list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using System.Linq;

[ProtoContract]
[XmlType("TrackSetting")]
public class XmlTrackSetting
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Name = string.Empty;

	[ProtoMember(2)]
	[XmlAttribute]
	public XmlTrackSetting.TrackUnlock Unlock;

	[XmlIgnore]
	private List<XmlTrackSetting.TrackUnlock> unlockFlags;

	[XmlIgnore]
	public List<XmlTrackSetting.TrackUnlock> UnlockFlags
	{
		get
		{
			// The list is built on first read only, so changing Unlock afterwards does not change
			// UnlockFlags.
			if (this.unlockFlags == null)
			{
				this.unlockFlags = new List<XmlTrackSetting.TrackUnlock>();
				this.unlockFlags.Add(this.Unlock);
			}
			return this.unlockFlags;
		}
	}

	/// <summary>
	/// True for a FREE or EARLY_ACCESS entry, so a list holding only PREMIUM gives false.
	/// </summary>
	public bool IsUnlockedOverTime()
	{
		return this.IsDefault() || this.IsEarlyAccess();
	}

	public bool IsDefault()
	{
		return this.UnlockFlags.Any(IsFreeUnlock);
	}

	public bool IsEarlyAccess()
	{
		return this.UnlockFlags.Any(IsEarlyAccessUnlock);
	}

	public bool IsPremium()
	{
		return this.UnlockFlags.Any(IsPremiumUnlock);
	}

	private static bool IsFreeUnlock(XmlTrackSetting.TrackUnlock unlock)
	{
		return unlock == XmlTrackSetting.TrackUnlock.FREE;
	}

	private static bool IsEarlyAccessUnlock(XmlTrackSetting.TrackUnlock unlock)
	{
		return unlock == XmlTrackSetting.TrackUnlock.EARLY_ACCESS;
	}

	private static bool IsPremiumUnlock(XmlTrackSetting.TrackUnlock unlock)
	{
		return unlock == XmlTrackSetting.TrackUnlock.PREMIUM;
	}

	public enum TrackUnlock
	{
		FREE = 0,
		EARLY_ACCESS = 1,
		PREMIUM = 2
	}
}
