using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The user's settings. The config holds the defaults; UserConfigManager keeps the user's copy.
/// </summary>
[XmlType("UserConfig")]
public class XmlUserConfig : XmlSection
{
	[XmlAttribute]
	public string Language;

	[XmlArray]
	public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

	/// <summary>
	/// The tutorial hint progress per menu state.
	/// </summary>
	[XmlArray]
	public List<UiHintPair> UiHints = new List<UiHintPair>();

	/// <summary>
	/// The personal bests by mode, track and weather.
	/// </summary>
	[XmlArray]
	public List<PersonalBest> PersonalBests = new List<PersonalBest>();

	/// <summary>
	/// The personal best's six checkpoint times (ms; the last is the total), zeros where none.
	/// </summary>
	public List<int> GetPersonalBest(string key)
	{
		PersonalBest best = this.PersonalBests.Find(pb => pb.Key == key);
		List<int> times = best != null ? new List<int>(best.Times) : new List<int>();
		while (times.Count < 6)
		{
			times.Add(0);
		}
		return times;
	}

	public void SetPersonalBest(string key, List<int> times)
	{
		PersonalBest best = this.PersonalBests.Find(pb => pb.Key == key);
		if (best == null)
		{
			best = new PersonalBest();
			best.Key = key;
			this.PersonalBests.Add(best);
		}
		best.Times = new List<int>(times);
	}

	[XmlType("PersonalBest")]
	public class PersonalBest
	{
		[XmlAttribute]
		public string Key;

		public List<int> Times = new List<int>();
	}
}
