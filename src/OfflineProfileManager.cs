using System;
using Magic.Game.Common.Profile;
using Utilities;

/// <summary>
/// The offline profiles, saved as OfflineProfiles.xml in the data directory. Without a save one
/// for the default user is created and saved.
/// </summary>
public class OfflineProfileManager : State
{
	private XmlOfflineProfiles config;

	private static string FilePath
	{
		get
		{
			return AppGlobals.DataDirectory() + "/OfflineProfiles.xml";
		}
	}

	/// <summary>
	/// Loaded on first use.
	/// </summary>
	public XmlOfflineProfiles Config
	{
		get
		{
			if (this.config == null)
			{
				this.Load();
			}
			return this.config;
		}
	}

	public XmlOfflineProfile CurrentProfile
	{
		get
		{
			return this.Config.ProfilList[this.Config.CurrentProfile];
		}
	}

	public void save()
	{
		XmlTools.SaveXml(OfflineProfileManager.FilePath, this.Config);
	}

	/// <summary>
	/// The profile of the default user.
	/// </summary>
	public XmlOfflineProfile DefaultProfile
	{
		get
		{
			XmlOfflineProfile defaultProfile = this.Config.ProfilList.Find(profile => profile.IsDefaultProfile);
			// Once the player has a nickname of his own, the default user's profile is made again
			// for the runs that are kept there.
			if (defaultProfile == null)
			{
				defaultProfile = (XmlOfflineProfile)Activator.CreateInstance(AppGlobals.GetLeafType(typeof(XmlOfflineProfile)));
				defaultProfile.Nickname = "DefaultUser";
				this.Config.ProfilList.Add(defaultProfile);
			}
			return defaultProfile;
		}
	}

	/// <summary>
	/// All ghosts of the analyst profile are raced (a setting of the save).
	/// </summary>
	public bool isMultiGhost
	{
		get
		{
			return this.Config.MultiGhost;
		}
	}

	/// <summary>
	/// Replays show the followed skier's recorded controls (a setting of the save).
	/// </summary>
	public bool isShowControls
	{
		get
		{
			return this.Config.ShowControls;
		}
	}

	/// <summary>
	/// The profile of that nickname, or null.
	/// </summary>
	public XmlOfflineProfile FindProfile(string nickname)
	{
		return this.Config.ProfilList.Find(profile => profile.Nickname == nickname);
	}

	/// <summary>
	/// (Re)reads the save.
	/// </summary>
	public void Load()
	{
		this.config = XmlTools.LoadXml(OfflineProfileManager.FilePath, null, false) as XmlOfflineProfiles;
		if (this.config == null)
		{
			this.config = new XmlOfflineProfiles();
			XmlOfflineProfile profile = (XmlOfflineProfile)Activator.CreateInstance(AppGlobals.GetLeafType(typeof(XmlOfflineProfile)));
			profile.Nickname = "DefaultUser";
			this.config.ProfilList.Add(profile);
			this.save();
		}
	}
}
