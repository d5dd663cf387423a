/*
 * Game-specific edition settings, serialized by both XML and protobuf. The settings cover free
 * avatar items, feature flags, mode settings and the allowed game types. The helper methods read
 * the mode settings or filter the inherited track list. They rely on each track's Setting being an
 * XmlGameTrackSetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ProtoBuf;

using Magic.Game.Common.User;

[System.Xml.Serialization.XmlType("GameEdition")]
[ProtoContract]
[XmlDynamicType]
public class XmlGameEdition : XmlAppEdition {

  [ProtoMember(1)]
  public XmlGameFreeAvatarItems FreeAvatarItems;

  [ProtoMember(2)]
  public bool DressCustomization;

  [ProtoMember(3)]
  public bool InAppBilling;

  [ProtoMember(4)]
  public bool NewsFeed;

  [ProtoMember(5)]
  public XmlGameModeSettings GameModeSettings;

  [ProtoMember(6)]
  [System.Xml.Serialization.XmlArray]
  [System.Xml.Serialization.XmlArrayItem("GameType")]
  public List<StateGameMenuModeSelection.GameType> GameTypes = new List<StateGameMenuModeSelection.GameType>();

  public XmlGameEdition() {
  }

  public List<GameMode> GetGameModes() {
    return GameModeSettings.GameModes;
  }

  /*
	 * Checks if current game edition supports parallel mode
	 * @return bool
	 */
  public bool SupportsParallelMode() {
    return GameModeSettings.ParallelMode;
  }

  /*
	 * Get tracks by game type
	 * @return List<XmlAppTrack>
	 */
  public List<XmlAppTrack> GetTracksByGameType(StateGameMenuModeSelection.GameType type) {
    List<XmlAppTrack> tracks = this.GetTracks();
    // A track is kept when its own GameTypes list contains the requested type. The order of the
    // inherited list is preserved, and a track with an empty list never matches.
    List<XmlAppTrack> returnTracks = tracks.Where((XmlAppTrack arg) => ((XmlGameTrackSetting)arg.Setting).GameTypes.Any((StateGameMenuModeSelection.GameType onlyType) => onlyType == type)).ToList();
    Utilities.AppGlobals.LogCategory(LogCat.MENU, "get tracks by game type: " + type + " returning " + returnTracks.Count + " tracks");
    return returnTracks;
  }

  /*
   * Check if track with given name is parallel
   */
  public bool IsParallelTrack(string trackName) {
    List<XmlAppTrack> tracks = this.GetTracks();
    // Find returns the first track whose name matches exactly, with a case-sensitive comparison.
    // An unknown name gives null and so returns false.
    XmlAppTrack track = tracks.Find((XmlAppTrack arg) => arg.Name.Equals(trackName));
    return track != null && ((XmlGameTrackSetting)track.Setting).Type == TrackType.PARALLEL;
  }

}
