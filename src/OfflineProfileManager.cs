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

	private void Load()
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
