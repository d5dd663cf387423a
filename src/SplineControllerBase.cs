using UnityEngine;

/// <summary>
/// The settings of a spline made of this object's children: how nodes are oriented, whether it
/// closes, and the parameter aKc of the object it moves. Only the members DSplineController uses.
/// </summary>
public class SplineControllerBase : MonoBehaviour
{
	public enum EOrientationMode
	{
		NODE,
		TANGENT
	}

	public GameObject ControlledObject;
	public EOrientationMode OrientationMode = EOrientationMode.TANGENT;
	public WrapMode WrapMode = WrapMode.Once;
	public bool AutoClose;
	public bool HideControlPoints;
	public bool ChangedChildsInEditor;
	public float Speed = 0.1f;
	public float DrawSteps = 100f;
	protected Transform[] aKD;
	protected double aKc;

	/// <summary>
	/// The nodes: the children in order.
	/// </summary>
	protected Transform[] a()
	{
		Transform[] nodes = new Transform[transform.childCount];
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i] = transform.GetChild(i);
		}
		return nodes;
	}
}
