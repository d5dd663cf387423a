/*
 * Stores mini-mode settings: an arcade layout per track, time-attack bonuses per track, and a
 * penalty factor.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


[ProtoContract(Name = "j"), System.Xml.Serialization.XmlTypeAttribute("GameMiniModes")]
public class XmlGameMiniModes : XmlSection
{
    /// <summary>
    /// One track's arcade layout: TrackName is an XML attribute, and the item list starts empty
    /// rather than null.
    /// </summary>
    [ProtoContract]
    public class ArcadeInfo
    {
        [ProtoMember(1)]
        public List<ArcadeItem> ArcadeItems = new List<ArcadeItem>();

        [XmlAttribute]
        [ProtoMember(2)]
        public string TrackName;
    }

    /// <summary>
    /// One placed arcade item: its distance, offset and oscillation as floats, plus integer type
    /// codes used as given.
    /// </summary>
    [ProtoContract]
    public class ArcadeItem
    {
        [ProtoMember(1), System.Xml.Serialization.XmlAttribute]
        public float Dist;

        [System.Xml.Serialization.XmlAttribute, ProtoMember(2)]
        public int MysteryType;

        [ProtoMember(3), System.Xml.Serialization.XmlAttribute]
        public float Offset;

        [ProtoMember(4), System.Xml.Serialization.XmlAttribute]
        public float Oscillate;

        [ProtoMember(5), System.Xml.Serialization.XmlAttribute]
        public int Type;
    }

    /// <summary>
    /// One track's time-attack setup, a list of bonus items plus TrackName; the list starts empty.
    /// </summary>
    [ProtoContract]
    public class TimeAttackInfo
    {
        [ProtoMember(1)]
        public List<TimeAttackItem> TimeAttackItems = new List<TimeAttackItem>();

        [ProtoMember(2)]
        [XmlAttribute]
        public string TrackName;
    }

    /// <summary>
    /// Holds one bonus time value for time attack.
    /// </summary>
    [ProtoContract]
    public class TimeAttackItem
    {
        [XmlAttribute, ProtoMember(1)]
        public float BonusTime;
    }

    /// <summary>
    /// Has no initializer, so it stays null unless the input supplies it; the nested lists, by
    /// contrast, start empty.
    /// </summary>
    [ProtoMember(1)]
    public List<ArcadeInfo> Arcade;

    [ProtoMember(2)]
    public List<TimeAttackInfo> TimeAttack;

    /// <summary>
    /// Serializes as a child element because it has no XmlAttribute.
    /// </summary>
    [ProtoMember(3)]
    public float TimeAttackPenaltyFactor;
}
