using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// The colour switcher of one avatar feature: one colour per variant, set on the materials of
	/// the object's MaterialSwitchers that have the property.
	/// </summary>
	[RequireComponent(typeof(MaterialSwitcher))]
	[ObfuscatorSkipMonoBehaviour]
	public class ColorSwitcher : MonoBehaviour
	{
		public FeatureId Id;

		public string PropertyName = "_Color";

		public List<Color> Colors = new List<Color>();

		public void ApplyVariant(int variant)
		{
			foreach (MaterialSwitcher materialSwitcher in gameObject.GetComponents<MaterialSwitcher>())
			{
				foreach (Material material in materialSwitcher.Materials)
				{
					if (material != null && material.HasProperty(PropertyName))
					{
						material.SetColor(PropertyName, Colors[variant]);
					}
				}
			}
		}
	}
}
