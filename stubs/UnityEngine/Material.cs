// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A material: a shader and the properties set on it (it has a property once one is set, and
	/// always "_Color", white until set); nothing is rendered.</summary>
	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			this.name = source.name;
			this.shader = source.shader;
			foreach (KeyValuePair<string, object> pair in source.properties)
				this.properties[pair.Key] = pair.Value;
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return this.GetColor("_Color"); }
			set { this.SetColor("_Color", value); }
		}

		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || this.properties.ContainsKey(propertyName);
		}

		public Texture GetTexture(string propertyName)
		{
			object value;
			return this.properties.TryGetValue(propertyName, out value) ? value as Texture : null;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			this.properties[propertyName] = texture;
		}

		public Color GetColor(string propertyName)
		{
			object value;
			return this.properties.TryGetValue(propertyName, out value) && value is Color ? (Color)value : Color.white;
		}

		public void SetColor(string propertyName, Color color)
		{
			this.properties[propertyName] = color;
		}
	}
}
