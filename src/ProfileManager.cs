using System;
using Magic.Game.Common.Profile;
using Utilities;

/// <summary>
/// The player profiles, saved as Profiles.xml in the data directory. Without a save a profile
/// for the default user is created and saved.
/// </summary>
public class ProfileManager : State
{
	private XmlProfiles config;

	private static string FilePath
	{
		get
		{
			return AppGlobals.DataDirectory() + "/Profiles.xml";
		}
	}

	/// <summary>
	/// Loaded on first use.
	/// </summary>
	public XmlProfiles Config
	{
		get
		{
			if (this.config == null)
			{
				this.load();
			}
			return this.config;
		}
	}

	public XmlProfile CurrentProfile
	{
		get
		{
			return this.Config.ProfilList[this.Config.CurrentProfile];
		}
	}

	public void load()
	{
		this.config = XmlTools.LoadXml(ProfileManager.FilePath, null, false) as XmlProfiles;
		if (this.config == null)
		{
			this.config = new XmlProfiles();
			XmlProfile profile = (XmlProfile)Activator.CreateInstance(AppGlobals.GetLeafType(typeof(XmlProfile)));
			profile.Player = new XmlPlayer();
			profile.Player.Nickname = "DefaultUser";
			this.config.ProfilList.Add(profile);
			this.save();
		}
		UnityEngine.Debug.Log("ProfileManager: " + this.config.ProfilList.Count + " profiles, current " + this.config.CurrentProfile);
	}

	public void save()
	{
		XmlTools.SaveXml(ProfileManager.FilePath, this.Config);
	}
}
