// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;

namespace UnityEngine
{
	/// <summary>A data asset that is not on a scene object.</summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}
}
