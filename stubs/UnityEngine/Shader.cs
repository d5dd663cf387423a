// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A shader is only its name here: Find gives the one shader of that name.</summary>
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader shader;
			if (!shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				shaders[name] = shader;
			}
			return shader;
		}
	}
}
