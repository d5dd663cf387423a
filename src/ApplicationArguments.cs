using Nullables;
using UnityEngine;

/// <summary>
/// What the application runs with: the build info (read on first use, since the UpdateManager
/// needs it before the config is loaded) and the edition from the config.
/// </summary>
public class ApplicationArguments : State
{
	private XmlBuildInfo buildInfo;

	public XmlAppEdition Edition;

	/// <summary>
	/// The resource "BuildInfo" (an XmlBuildInfo document).
	/// </summary>
	public XmlBuildInfo BuildInfo
	{
		get
		{
			if (this.buildInfo == null)
			{
				TextAsset asset = (TextAsset)Resources.Load("BuildInfo");
				this.buildInfo = (XmlBuildInfo)XmlTools.ReadXml(asset.text, typeof(XmlBuildInfo));
			}
			return this.buildInfo;
		}
	}

	/// <summary>
	/// Takes the edition from the loaded config.
	/// </summary>
	public void LoadEdition()
	{
		this.Edition = ConfigLoader.GetDocument<XmlAppEdition>();
		Debug.Log("ApplicationArguments: edition " + this.Edition.Id + ", build " + this.BuildInfo.BuildId);
	}
}
