// The engine stand-in (UnityEngine): not the engine; only what src calls.

namespace UnityEngine
{
	/// <summary>A material: its colour properties by name (any property name is accepted).</summary>
	public class Material : Object
	{
		private readonly System.Collections.Generic.Dictionary<string, Color> colors = new System.Collections.Generic.Dictionary<string, Color>();

		public Material()
		{
		}

		public Material(Material source)
		{
			this.name = source.name;
			foreach (var pair in source.colors)
				this.colors[pair.Key] = pair.Value;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Color GetColor(string property)
		{
			Color value;
			return colors.TryGetValue(property, out value) ? value : Color.white;
		}

		public void SetColor(string property, Color value)
		{
			colors[property] = value;
		}

		public bool HasProperty(string property)
		{
			return property == "_Color" || colors.ContainsKey(property);
		}
	}
}
