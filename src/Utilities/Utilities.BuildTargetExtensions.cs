/*
 * Extension method giving a linear membership test over build-target arrays; an empty array yields
 * false.
 */
namespace Utilities
{
    public static class BuildTargetExtensions
    {
		public static bool Contains(this MagicBuildTarget[] targets, MagicBuildTarget target)
		{
			foreach (MagicBuildTarget magicBuildTarget in targets)
			{
				if (magicBuildTarget == target)
				{
					return true;
				}
			}
			return false;
		}
    }
}
