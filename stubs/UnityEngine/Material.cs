// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A material: its shader (only a name) and, as nothing renders, the properties set on it.</summary>
	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public bool HasProperty(string propertyName)
		{
			return properties.ContainsKey(propertyName);
		}

		public void SetFloat(string propertyName, float value)
		{
			properties[propertyName] = value;
		}

		public void SetColor(string propertyName, Color value)
		{
			properties[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			object value;
			return properties.TryGetValue(propertyName, out value) && value is Color ? (Color)value : new Color(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string propertyName, Texture value)
		{
			properties[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			object value;
			return properties.TryGetValue(propertyName, out value) ? value as Texture : null;
		}
	}
}
