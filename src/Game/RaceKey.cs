using System;
using System.Globalization;
using Magic.Game.Common.User;

namespace Game
{
	/// <summary>
	/// The settings a race was skied with: mode, track, weather, control scheme and the ski's
	/// tuning (carve, grip, speed, each 0..1). A ghost fits a race with the same mode, track and
	/// weather.
	/// </summary>
	public class RaceKey
	{
		public GameMode gameMode;
		public string track = string.Empty;
		public Weather weather;
		public string control = string.Empty;
		public double carve = 0.5;
		public double grip = 0.5;
		public double speed = 0.5;

		public RaceKey()
		{
		}

		public RaceKey(GameMode gameMode, string track, Weather weather)
		{
			this.gameMode = gameMode;
			this.track = track ?? string.Empty;
			this.weather = weather;
		}

		public RaceKey(RaceKey other)
		{
			if (other == null)
			{
				return;
			}
			gameMode = other.gameMode;
			track = other.track;
			weather = other.weather;
			control = other.control;
			carve = other.carve;
			grip = other.grip;
			speed = other.speed;
		}

		/// <summary>
		/// True when these settings belong to a race of that mode on that track in that weather.
		/// </summary>
		public bool Matches(GameMode mode, string trackName, Weather raceWeather)
		{
			return gameMode == mode && weather == raceWeather && string.Equals(track, trackName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A ski of another race: its settings go back to the defaults.
		/// </summary>
		public void ResetSki()
		{
			this.control = string.Empty;
			this.carve = 0.5;
			this.grip = 0.5;
			this.speed = 0.5;
		}

		/// <summary>
		/// The profile's settings key of the ski of this mode, track and weather.
		/// </summary>
		public string SettingsKey()
		{
			return "Ski" + this.gameMode + this.track + this.weather;
		}

		/// <summary>
		/// Stores the ski in the current profile's settings, for the races of its mode, track and
		/// weather.
		/// </summary>
		public void StoreInProfile()
		{
			State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings[this.SettingsKey()] = RaceKey.encodeSettings(this);
		}

		/// <summary>
		/// The settings as the server takes them: "mode,track,weather,control,carve,grip,speed".
		/// </summary>
		public string ToMessage()
		{
			return string.Join(",", (int)this.gameMode, this.track, (int)this.weather, this.control, Number(this.carve), Number(this.grip), Number(this.speed));
		}

		/// <summary>
		/// The text stored in ghost data: "mode|track|weather|control|carve|grip|speed".
		/// </summary>
		public static string encodeSettings(RaceKey key)
		{
			if (key == null)
			{
				return null;
			}
			return string.Join("|", (int)key.gameMode, key.track, (int)key.weather, key.control, Number(key.carve), Number(key.grip), Number(key.speed));
		}

		/// <summary>
		/// The settings of a stored text; default settings for a text that is missing or not in
		/// that form.
		/// </summary>
		public static RaceKey decodeSettings(string text)
		{
			RaceKey key = new RaceKey();
			string[] parts = (text ?? string.Empty).Split('|');
			int mode, weather;
			double carve, grip, speed;
			if (parts.Length == 7 && int.TryParse(parts[0], out mode) && int.TryParse(parts[2], out weather) && TryNumber(parts[4], out carve) && TryNumber(parts[5], out grip) && TryNumber(parts[6], out speed))
			{
				key.gameMode = (GameMode)mode;
				key.track = parts[1];
				key.weather = (Weather)weather;
				key.control = parts[3];
				key.carve = carve;
				key.grip = grip;
				key.speed = speed;
			}
			return key;
		}

		private static string Number(double value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		private static bool TryNumber(string text, out double value)
		{
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
