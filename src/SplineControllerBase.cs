using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The settings and state of a spline controller: its child transforms are the spline's nodes, splineParam
/// is the controlled object's parameter on the spline (0..1).
/// </summary>
public class SplineControllerBase : MonoBehaviour
{
    public GameObject ControlledObject;
    public float Speed = 0.1f;
    public bool AutoClose;
    public bool HideControlPoints;
    public EOrientationMode OrientationMode = EOrientationMode.NODE;
    public WrapMode WrapMode = WrapMode.Once;
    public float DrawSteps = 100f;

    [HideInInspector]
    public bool ChangedChildsInEditor;

    protected Transform[] nodeTransforms;
    protected double splineParam;

    /// <summary>
    /// The node transforms: the children, in order.
    /// </summary>
    protected Transform[] GetNodeTransforms()
    {
        List<Transform> nodes = new List<Transform>();
        for (int i = 0; i < base.transform.childCount; i++)
        {
            nodes.Add(base.transform.GetChild(i));
        }
        return nodes.ToArray();
    }
}
