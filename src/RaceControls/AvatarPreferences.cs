using Magic.Game.Common.Profile;
using System;
using System.Linq;
using UnityEngine;
using Appearance;
using DragInput;
using Nullables;

namespace RaceControls
{
	public class AvatarPreferences
	{
		/// <summary>
		/// Created lazily by GetInstance; not thread-safe.
		/// </summary>
		private static AvatarPreferences s_Instance;

		private System.Random m_Random = new System.Random();
		private AvatarAppearance m_Values = new AvatarAppearance();

		private AvatarPreferences()
		{
			var edition = (XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition;
			if (edition.FreeAvatarItems != null)
			{
				// Defaults hold item counts, used by LoadFeatures as the random-index range for
				// each feature.
				m_Values.Dress = edition.FreeAvatarItems.DressCount;
				m_Values.Helmet = edition.FreeAvatarItems.HelmetCount;
				m_Values.Boots = edition.FreeAvatarItems.BootsCount;
				m_Values.Gloves = edition.FreeAvatarItems.GlovesCount;
				m_Values.SkiDesign = edition.FreeAvatarItems.SkisCount;
				m_Values.Bindings = edition.FreeAvatarItems.BindingsCount;
				m_Values.PlayerModel = edition.FreeAvatarItems.GenderCount;
				m_Values.SkinTone = edition.FreeAvatarItems.SkinToneCount;
				m_Values.SkiSticksBindings = edition.FreeAvatarItems.SkiSticksBindingsCount;
				m_Values.Goggles = edition.FreeAvatarItems.GogglesCount;
			}
			else
			{
				m_Values.Dress = 1;
				m_Values.Helmet = 1;
				m_Values.Boots = 1;
				m_Values.Gloves = 1;
				m_Values.SkiDesign = 1;
				m_Values.Bindings = 1;
				m_Values.PlayerModel = 1;
				m_Values.SkinTone = 1;
				m_Values.SkiSticksBindings = 1;
				m_Values.Goggles = 1;
			}
			m_Values.Jersey = 1;
			// Jersey and starting number are set regardless of edition.
			m_Values.StartingNumber = 99;
		}

		/// <summary>
		/// Makes sure every feature and both dress colors have a stored value, picking random ones where missing.
		/// </summary>
		public void InitializeColors()
		{
			AvatarAppearance dress = new AvatarAppearance();
			// The loaded values are discarded; the call is made for the side effect of storing
			// random values for missing settings.
			LoadFeatures(ref dress, m_Values);
			GetOrCreateColor((CustomAvatar.FeatureId.DressColor1).ToString());
			GetOrCreateColor((CustomAvatar.FeatureId.DressColor2).ToString());
		}

		public static AvatarPreferences GetInstance()
		{
			if (s_Instance == null)
			{
				s_Instance = new AvatarPreferences();
			}
			return s_Instance;
		}

		#region dress accessors

		/// <summary>
		/// Returns the user stored color for the given dress name or random color otherwise.
		/// </summary>
		/// <param name="dress">Name of the dress (clothing) or accessory to persist.</param>
		public Color GetOrCreateColor(string dress)
		{
			XmlDictionary<string> settings = State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings;
			var color = Color.white;

			string value;
			// An unparsable stored color falls back to white and is not overwritten.
			if (settings.TryGetValue(dress, out value))
			{
				try
				{
					color = XmlProfile.ColorFromString(value);
				}
				catch (FormatException)
				{
					// The requested Number was not correctly formatted.
					// (color is white at this point)
				}
				catch (OverflowException)
				{
					// The value of Number was less than Int32.MinValue or
					// greater than Int32.MaxValue.
					// (color is white at this point)
				}
			}
			else
			{
				float randomHue = (float)m_Random.NextDouble();
				float randomSaturation = (float)m_Random.NextDouble();
				// Brightness stays in 0.098..0.745, so a new random color is never near black or
				// full white.
				float randomBrightness = Mathf.Lerp(0.098f, 0.745f, (float)m_Random.NextDouble()); // we don't want pitch black
				HsvColor randomHSBColor = new HsvColor(randomHue, randomSaturation, randomBrightness);
				color = randomHSBColor.ToColor();
				SetColor(dress, color);
			}
			return color;
		}

		/// <summary>
		/// Persists color in the current profile.
		/// </summary>
		/// <param name="subject">Name of the dress (clothing) or accessory to persist.</param>
		public void SetColor(string subject, Color c)
		{
			SetPersistent(subject, XmlProfile.ColorToString(c));
		}

		/// <summary>
		/// Returns the user stored selection for the given user profile.
		/// </summary>
		public int GetLocation()
		{
			return State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Location;
		}

		/// <summary>
		/// Persists the location in the current profile.
		/// </summary>
		public void SetLocation(int location)
		{
			var profile = State.FetchOrCreate<ProfileManager>().CurrentProfile;
			// Clears the online-saved flag only on an actual change.
			if (profile.Player.Location != location)
			{
				profile.Player.Location = location;
				profile.Player.OnlineSaved = false;
			}
		}

		private int GetIndex(string subject, int maxIndex)
		{
			int index = 0;
			XmlDictionary<string> dictionary = State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings;

			string stored;
			if (dictionary.TryGetValue(subject, out stored))
			{
				try
				{
					// An unparsable stored index gives 0 and stays as is in the profile.
					index = Int32.Parse(stored);
				}
				catch (FormatException)
				{
					// The requested Number was not correctly formatted.
				}
				catch (OverflowException)
				{
					// The value of Number was less than Int32.MinValue or
					// greater than Int32.MaxValue.
				}
			}
			else
			{
				// Picks 0..maxIndex-1 inclusive; with maxIndex 4 and a draw of 0.5, 1.5 rounds to
				// 2. Rounding makes the end values half as likely.
				index = (int)Mathf.Round((float)m_Random.NextDouble() * (maxIndex - 1));
				SetPersistent(subject, index.ToString());
			}

			return index;
		}

		/// <summary>
		/// Persists given index in the current profile.
		/// </summary>
		/// <param name="feature">Dress (clothing) or accessory to persist.</param>
		public void SetFeatureIndex(CustomAvatar.FeatureId feature, int index)
		{
			SetPersistent(feature.ToString(), string.Empty + index);
		}

		/// <summary>
		/// Returns the user stored index for the given dress feature.
		/// </summary>
		/// <param name="feature">Dress (clothing) or accessory to look up.</param>
		/// <returns>Persistent index for the given dress type. If not found a random value is returned.</returns>
		public int GetFeatureIndex(CustomAvatar.FeatureId feature)
		{
			// With maxIndex 1 a missing index is always 0.
			return GetIndex(feature.ToString(), 1);
		}

		/// <summary>
		/// Stores the given value in the profile settings if it differs from the stored one.
		/// </summary>
		/// <param name="dressType">Name of the setting.</param>
		/// <param name="persistent">What's stored in the setting (probably an index for a collection of objects).</param>
		private void SetPersistent(string dressType, string persistent)
		{
			var profile = State.FetchOrCreate<ProfileManager>().CurrentProfile;

			string storedValue;
			// Avoids marking the profile dirty when nothing changed.
			if (!profile.Settings.TryGetValue(dressType, out storedValue) || storedValue != persistent)
			{
				profile.Settings[dressType] = persistent;
				profile.Settings.OnlineSaved = (NullableValue<bool>)false;
			}
		}

		#endregion

		public void SaveFeatures(AvatarAppearance dress)
		{
			// Relies on Dress being the first feature id and NumberOfFeatures following the last.
			for (CustomAvatar.FeatureId f = CustomAvatar.FeatureId.Dress; f < CustomAvatar.FeatureId.NumberOfFeatures; f++)
			{
				switch (f)
				{
					case CustomAvatar.FeatureId.DressColor1:
						SetColor(f.ToString(), (Color)dress[f]);
						break;
					case CustomAvatar.FeatureId.DressColor2:
						SetColor(f.ToString(), (Color)dress[f]);
						break;
					default:
						SetPersistent(f.ToString(), dress[f].ToString());
						break;
				}
			}
		}

		public void LoadFeatures(ref AvatarAppearance dressValues, AvatarAppearance defaults)
		{
			for (CustomAvatar.FeatureId f = CustomAvatar.FeatureId.Dress; f < CustomAvatar.FeatureId.NumberOfFeatures; f++)
			{
				switch (f)
				{
					case CustomAvatar.FeatureId.DressColor1:
						dressValues[f] = GetOrCreateColor(f.ToString());
						break;
					case CustomAvatar.FeatureId.DressColor2:
						dressValues[f] = GetOrCreateColor(f.ToString());
						break;
					default:
						// The default value of each feature is the range for its random pick.
						dressValues[f] = GetIndex(f.ToString(), (int)defaults[f]);
						break;
				}
			}
		}
	}
}
