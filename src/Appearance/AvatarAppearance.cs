/*
 * Holds one avatar's look as a set of per-feature values, mostly variant numbers plus two dress
 * colours, all keyed by FeatureId through a single indexer. The XML constructor, CopyFrom and
 * ToString all loop over the FeatureId range and read or write through that indexer, so a feature
 * id in that range that the indexer does not handle throws there. For protobuf serialization the
 * two colours travel as three-float arrays. Those arrays are filled just before writing, turned
 * back into colours after reading, and nulled in between. The ToString text is also used by
 * AvatarCustomizer as part of its texture cache key.
 */
using System;
using System.Runtime.Serialization;
using CustomAvatar;
using ProtoBuf;
using UnityEngine;
using Racing;

#region Type: AvatarAppearance

namespace Appearance
{
	/// <summary>
	/// Field numbers in the ProtoMember attributes are the wire identity, so renumbering one breaks
	/// reading data written before; DressColor1, DressColor2 and Flag carry no number and are not
	/// written directly.
	/// </summary>
	[ProtoContract]
	public class AvatarAppearance : IAppearanceData
	{
		[ProtoMember(4)]
		public int Dress;

		/// <summary>
		/// Serialized only as dressColor1Values; just red, green and blue survive, and a
		/// deserialized colour comes back with alpha 1.
		/// </summary>
		public Color DressColor1;

		public Color DressColor2;

		[ProtoMember(6)]
		public int PlayerModel;

		[ProtoMember(5)]
		public int Ski;

		[ProtoMember(2)]
		private float[] dressColor1Values;

		[ProtoMember(3)]
		private float[] dressColor2Values;

		[ProtoMember(7)]
		public int Helmet;

		[ProtoMember(8)]
		public int Gloves;

		[ProtoMember(9)]
		public int StartingNumber;

		[ProtoMember(10)]
		public int Boots;

		[ProtoMember(11)]
		public int Bindings;

		[ProtoMember(12)]
		public int SkinTone;

		[ProtoMember(13)]
		public int Jersey;

		[ProtoMember(14)]
		public int SkiDesign;

		[ProtoMember(15)]
		public int SkiSticksBindings;

		[ProtoMember(16)]
		public int Goggles;

		/// <summary>
		/// Has no ProtoMember, so a protobuf round trip leaves it at 0; the XML constructor,
		/// CopyFrom and the indexer still carry it.
		/// </summary>
		public int Flag;

		public AvatarAppearance()
		{
		}

		/// <summary>
		/// Keys are the FeatureId names; a missing key leaves that field at its default. A colour
		/// that fails to parse is skipped, but an integer that fails to parse is still stored, as
		/// 0, because TryParse's result is ignored.
		/// </summary>
		public AvatarAppearance(XmlDictionary<string> entries)
		{
			for (var featureId = CustomAvatar.FeatureId.Dress; featureId < CustomAvatar.FeatureId.NumberOfFeatures; featureId = featureId + 1)
			{
				string entry;
				switch (featureId)
				{
				case CustomAvatar.FeatureId.DressColor1:
				case CustomAvatar.FeatureId.DressColor2:
					if (entries.TryGetValue(featureId.ToString(string.Empty), out entry))
					{
						try
						{
							// FormatException and OverflowException from the parser are swallowed,
							// so a bad colour string leaves the colour at its default instead of
							// aborting the whole load.
							this[featureId] = Magic.Game.Common.Profile.XmlProfile.ColorFromString(entry);
						}
						catch (FormatException)
						{
						}
						catch (OverflowException)
						{
						}
					}

					continue;
				}

				if (entries.TryGetValue(featureId.ToString(string.Empty), out entry))
				{
					int value;
					int.TryParse(entry, out value);
					this[featureId] = value;
				}
			}
		}

		public AvatarAppearance(AvatarAppearance other)
		{
			this.CopyFrom(other);
		}

		/// <summary>
		/// Goes through the indexer on both sides, so each feature is read as a boxed value and
		/// written back with its type checked.
		/// </summary>
		public void CopyFrom(AvatarAppearance other)
		{
			for (var featureId = CustomAvatar.FeatureId.Dress; featureId < CustomAvatar.FeatureId.NumberOfFeatures; featureId = featureId + 1)
			{
				this[featureId] = other[featureId];
			}
		}

		/// <summary>
		/// Runs after protobuf has filled the arrays; it reads indices 0 to 2 of both, so both
		/// arrays must have been written with three values.
		/// </summary>
		[OnDeserialized]
		private void RestoreDressColors()
		{
			this.DressColor1 = new Color(this.dressColor1Values[0], this.dressColor1Values[1], this.dressColor1Values[2]);
			this.DressColor2 = new Color(this.dressColor2Values[0], this.dressColor2Values[1], this.dressColor2Values[2]);
			this.dressColor2Values = null;
			this.dressColor1Values = null;
		}

		/// <summary>
		/// Drops the temporary arrays once writing is done, so they don't linger between
		/// serializations.
		/// </summary>
		[OnSerialized]
		private void ClearDressColorValues()
		{
			this.dressColor1Values = null;
			this.dressColor2Values = null;
		}

		/// <summary>
		/// Protobuf reads the arrays, not the Color fields, so they must be rebuilt from the
		/// current colours right before every write.
		/// </summary>
		[OnSerializing]
		private void StoreDressColors()
		{
			this.dressColor1Values = new float[3];
			this.dressColor2Values = new float[3];
			this.dressColor1Values[0] = this.DressColor1.r;
			this.dressColor1Values[1] = this.DressColor1.g;
			this.dressColor1Values[2] = this.DressColor1.b;
			this.dressColor2Values[0] = this.DressColor2.r;
			this.dressColor2Values[1] = this.DressColor2.g;
			this.dressColor2Values[2] = this.DressColor2.b;
		}

		/// <summary>
		/// Returns boxed ints for every feature except the two dress colours, which are Colors; an
		/// unhandled id throws NotImplementedException.
		/// </summary>
		public object this[FeatureId feature]
		{
			get
			{
				switch (feature)
				{
				case CustomAvatar.FeatureId.Bindings:
					return this.Bindings;
				case CustomAvatar.FeatureId.Boots:
					return this.Boots;
				case CustomAvatar.FeatureId.Dress:
					return this.Dress;
				case CustomAvatar.FeatureId.DressColor1:
					return this.DressColor1;
				case CustomAvatar.FeatureId.DressColor2:
					return this.DressColor2;
				case CustomAvatar.FeatureId.Gloves:
					return this.Gloves;
				case CustomAvatar.FeatureId.Helmet:
					return this.Helmet;
				case CustomAvatar.FeatureId.Jersey:
					return this.Jersey;
				case CustomAvatar.FeatureId.PlayerModel:
					return this.PlayerModel;
				case CustomAvatar.FeatureId.Ski:
					return this.Ski;
				case CustomAvatar.FeatureId.SkinTone:
					return this.SkinTone;
				case CustomAvatar.FeatureId.StartingNumber:
					return this.StartingNumber;
				case CustomAvatar.FeatureId.Flag:
					return this.Flag;
				case CustomAvatar.FeatureId.SkiDesign:
					return this.SkiDesign;
				case CustomAvatar.FeatureId.SkiSticksBindings:
					return this.SkiSticksBindings;
				case CustomAvatar.FeatureId.Goggles:
					return this.Goggles;
				}

				throw new NotImplementedException("get " + feature.ToString(string.Empty) + " is not handled");
			}
			// Value types must match exactly: an int for a colour, or a Color for an int feature,
			// leaves the switch and ends in the FormatException below.
			set
			{
				switch (feature)
				{
				case CustomAvatar.FeatureId.Bindings:
					if (value is int)
					{
						this.Bindings = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Boots:
					if (value is int)
					{
						this.Boots = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Dress:
					if (value is int)
					{
						this.Dress = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.DressColor1:
					if (value is Color)
					{
						this.DressColor1 = (Color)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.DressColor2:
					if (value is Color)
					{
						this.DressColor2 = (Color)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Gloves:
					if (value is int)
					{
						this.Gloves = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Helmet:
					if (value is int)
					{
						this.Helmet = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Jersey:
					if (value is int)
					{
						this.Jersey = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.PlayerModel:
					if (value is int)
					{
						this.PlayerModel = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Ski:
					if (value is int)
					{
						this.Ski = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.SkinTone:
					if (value is int)
					{
						this.SkinTone = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.StartingNumber:
					if (value is int)
					{
						this.StartingNumber = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Flag:
					if (value is int)
					{
						this.Flag = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.SkiDesign:
					if (value is int)
					{
						this.SkiDesign = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.SkiSticksBindings:
					if (value is int)
					{
						this.SkiSticksBindings = (int)value;
						return;
					}

					break;
				case CustomAvatar.FeatureId.Goggles:
					if (value is int)
					{
						this.Goggles = (int)value;
						return;
					}

					break;
				default:
					throw new NotImplementedException("set " + feature.ToString(string.Empty) + " is not handled");
				}

				throw new FormatException(feature.ToString(string.Empty) + " does not handle " + value.GetType());
			}
		}

		/// <summary>
		/// Builds "Name=value|" for each feature in enum order, for example "Dress=3|…|Goggles=0|";
		/// the colours print through Color's own ToString.
		/// </summary>
		public override string ToString()
		{
			string text = string.Empty;
			for (var featureId = CustomAvatar.FeatureId.Dress; featureId < CustomAvatar.FeatureId.NumberOfFeatures; featureId = featureId + 1)
			{
				text = text + featureId.ToString(string.Empty) + "=" + this[featureId] + "|";
			}

			return text;
		}

		public enum ToggleState
		{
			Disabled,
			Enabled
		}

		public enum LevelKind
		{
			Low,
			Medium,
			High
		}
	}
}

#endregion
