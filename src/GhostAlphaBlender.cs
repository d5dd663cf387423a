using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Fades the materials of this object depending on the distance to a target.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
[RequireComponent(typeof(MaterialSwitcher))]
public class GhostAlphaBlender : MonoBehaviour
{
	public Transform MyTransform;

	/// <summary>
	/// Fully opaque beyond this distance.
	/// </summary>
	public float MaxDistance = 10.0f;
	/// <summary>
	/// Fully transparent at or inside this distance.
	/// </summary>
	public float MinDistance = 3.0f;
	public Transform Target;
	private float m_Alpha;

	private MaterialSwitcher[] m_MaterialSwitchers;

	public float Alpha
	{
		get
		{
			return m_Alpha;
		}
		private set
		{
			m_Alpha = value;
		}
	}

	/// <summary>
	/// Reset
	/// </summary>
	public void Reset()
	{
		// Reset can come before Start (the editor calls it when the component is added), so the
		// switchers are fetched here too.
		if (m_MaterialSwitchers == null)
		{
			m_MaterialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
		}
		Alpha = 1f;
		SetMaterial(MaterialSwitcher.EMaterial.OPAQUE);
	}

	/// <summary>
	/// Start
	/// </summary>
	public void Start()
	{
		// grab transform
		if (MyTransform == null)
		{
			MyTransform = this.transform;
		}

		// grab all MaterialSwitchers
		m_MaterialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
	}

	/// <summary>
	/// Calculates the correct level of alpha for the material
	/// </summary>
	public void Update()
	{
		// don't do anything until we are ready
		if (Target == null)
		{
			return;
		}
		if (m_MaterialSwitchers.Length == 0)
		{
			return;
		}

		// decide how to show the model based on distance
		float distance = Vector3.Distance(MyTransform.position, Target.position);
		Alpha = 0f;
		MaterialSwitcher.EMaterial eMaterial = MaterialSwitcher.EMaterial.TRANSPARENT;
		if (distance > MaxDistance)
		{
			Alpha = 1f;
			eMaterial = MaterialSwitcher.EMaterial.OPAQUE;
		}
		else if (distance > MinDistance)
		{
			// With defaults 3..10, distance 6.5 gives alpha 0.5.
			Alpha = (distance - MinDistance) / (MaxDistance - MinDistance);
		}

		// update
		SetMaterial(eMaterial);
	}

	private void SetMaterial(MaterialSwitcher.EMaterial material)
	{
		foreach (MaterialSwitcher materialSwitcher in m_MaterialSwitchers)
		{
			MaterialSwitcher.EMaterial useMaterial = material;
			// Shader levels below 20 use the legacy transparent slot for a transparent request, but
			// only when the switcher has more than two materials.
			if (useMaterial != MaterialSwitcher.EMaterial.OPAQUE && SystemInfo.graphicsShaderLevel < 20 && materialSwitcher.Materials.Length > 2)
			{
				// use the legacy transparent material on shader model 1.x GPUs
				useMaterial = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
			}
			// The second argument is false only at alpha 0, when the model is fully faded.
			materialSwitcher.SetMaterial(useMaterial, Alpha != 0f);
			if (useMaterial != MaterialSwitcher.EMaterial.OPAQUE)
			{
				// shaders that don't have the dress customizer alpha will have a transparent material with the alpha in this property
				if (materialSwitcher.Materials[(int)useMaterial].HasProperty("_Color"))
				{
					Color color = materialSwitcher.Materials[(int)useMaterial].color;
					materialSwitcher.Materials[(int)useMaterial].color = new Color(color.r, color.g, color.b, Alpha);
				}
				// other shaders use _DiffuseColor.
				else if (materialSwitcher.Materials[(int)useMaterial].HasProperty("_DiffuseColor"))
				{
					Color color = materialSwitcher.Materials[(int)useMaterial].GetColor("_DiffuseColor");
					materialSwitcher.Materials[(int)useMaterial].SetColor("_DiffuseColor", new Color(color.r, color.g, color.b, Alpha));
				}
			}
		}
	}
}
