/*
 * Holds a player's profile data, serializable both as protobuf and as XML. Reading Location checks
 * the stored id against the current edition's location list. If the id is not in the list, a
 * random listed location replaces it. If the list is empty, it falls back to DEFAULT_LOCATION.
 * Either replacement clears OnlineSaved so the changed profile is treated as unsaved.
 */
using ProtoBuf;
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
	[ProtoContract, XmlType("Player")]
	public class XmlPlayer
	{
		[ProtoMember(2), XmlAttribute]
		public string Nickname;

		[ProtoMember(3), XmlAttribute]
		public bool OnlineSaved;

		[ProtoMember(4), XmlAttribute]
		public string Password;

		[ProtoMember(5), XmlAttribute]
		public string SocialId;

		[ProtoMember(6), XmlAttribute]
		public string SocialName;

		[ProtoMember(8), XmlAttribute]
		public bool ShowAgb;

		[ProtoMember(1, IsRequired = true), XmlElement("Location")]
		public int RawLocation = -1;

		public const int DEFAULT_LOCATION = 1;

		[XmlIgnore]
		public int Location
		{
			get
			{
				var locations = State.FetchOrCreate<GameArgumentsBase>().Edition.Locations;
				if (locations.Length > 0)
				{
					if (locations.Any(l => l.Id == RawLocation))
					{
						return RawLocation;
					}
					
					var rnd = new System.Random();
					// Rounding NextDouble times (Length - 1) keeps the index within 0..Length-1;
					// with three locations, 0.3 * 2 = 0.6 rounds to index 1.
					int index = (int)Mathf.Round((float)rnd.NextDouble() * (locations.Length - 1));
					RawLocation = locations[index].Id;
					OnlineSaved = false;
				}
				else
				{
					if (RawLocation != DEFAULT_LOCATION)
					{
						OnlineSaved = false;
					}
					
					RawLocation = DEFAULT_LOCATION;
				}
				return RawLocation;
			}
			set
			{
				RawLocation = value;
			}
		}
	}
}
