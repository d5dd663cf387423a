using Nullables;
using Utilities;

/// <summary>
/// The user's settings, saved as UserConfig.xml in the data directory. Without a save the config's
/// defaults are saved there and read back as the user's copy.
/// </summary>
public class UserConfigManager : State
{
	private XmlUserConfig config;

	private static string FilePath
	{
		get
		{
			return AppGlobals.DataDirectory() + "/UserConfig.xml";
		}
	}

	/// <summary>
	/// Loaded on first use, which must come after the config has been loaded.
	/// </summary>
	public XmlUserConfig Config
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

	public void save()
	{
		XmlTools.SaveXml(UserConfigManager.FilePath, this.Config);
	}

	private void Load()
	{
		this.config = XmlTools.LoadXml(UserConfigManager.FilePath, null, false) as XmlUserConfig;
		if (this.config == null)
		{
			XmlTools.SaveXml(UserConfigManager.FilePath, ConfigLoader.GetDocument<XmlUserConfig>());
			this.config = (XmlUserConfig)XmlTools.LoadXml(UserConfigManager.FilePath, null, true);
		}
		UnityEngine.Debug.Log("UserConfigManager: language " + this.config.Language);
	}
}
