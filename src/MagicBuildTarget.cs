/// <summary>
/// The platforms a build (and a bundle) is made for.
/// </summary>
public enum MagicBuildTarget
{
    Android
}
