/// <summary>
/// The kind of a track (XmlGameTrackSetting.Type).
/// </summary>
public enum TrackType
{
	DEFAULT,
	PARALLEL
}
