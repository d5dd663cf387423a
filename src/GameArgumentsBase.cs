/// <summary>
/// The game's arguments; the package template is the build's product identifier.
/// </summary>
public class GameArgumentsBase : ApplicationArguments
{
	public string PackageTemplateId
	{
		get
		{
			return this.BuildInfo.ProductIdentifier;
		}
	}
}
