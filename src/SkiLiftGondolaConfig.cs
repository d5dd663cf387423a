using UnityEngine;


/// <summary>
/// Simple marker script for all gondolas placed by the <see cref="SkiLift"/> script.
/// 
/// It is mainly used to clean up the script from old gondolas, when it is executed a second time.
/// </summary>
	[AddComponentMenu ( "SC16/SkiLift/SkiLiftGondolaConfig" )]
	[ObfuscatorSkipMonoBehaviour]
	public class SkiLiftGondolaConfig : MonoBehaviour
{      
        
}
