/*
 * Builds a DSplineInterpolator spline from the child transforms and moves a target along it.
 * InitSpline, run from Start, gathers the nodes. SetupSplineNodes resets the interpolator and adds
 * one node per child, with a parameter that grows with the path length covered so far.
 * MoveAlongSpline advances splineParam and copies the interpolated pose onto ControlledObject. In
 * the editor, OnDrawGizmos rebuilds the nodes when the child count changes and draws the curve as
 * line segments.
 */
using UnityEngine;

/// <summary>
/// Moves ControlledObject along a spline built from this object's child transforms. splineParam
/// holds the spline parameter, clamped at 1.0.
/// </summary>
[RequireComponent(typeof(DSplineInterpolator))]
[AddComponentMenu("Spline/DSpline Controller")]
public class DSplineController : SplineControllerBase
{
    private DSplineInterpolator splineInterp;

    public DSplineInterpolator SplineInterp
    {
        get
        {
            return splineInterp;
        }
        private set
        {
            splineInterp = value;
        }
    }

    public void OnDrawGizmos()
    {
        if (HideControlPoints)
        {
            return;
        }

        DSplineInterpolator dSplineInterpolator = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
        if (dSplineInterpolator == null)
        {
            return;
        }
        // A child count that no longer matches the cached array forces a fresh GetNodeTransforms
        // call below.
        if (nodeTransforms == null || nodeTransforms.Length != base.transform.childCount)
        {
            ChangedChildsInEditor = true;
        }
        if (ChangedChildsInEditor)
        {
            ChangedChildsInEditor = false;
            nodeTransforms = GetNodeTransforms();
        }
        if (nodeTransforms == null || nodeTransforms.Length < 2)
        {
            return;
        }
        // Rebuilding nodes here also resets splineParam to 0.0, since SetupSplineNodes does that, so
        // in play mode the gizmo draws the spline that InitSpline set up.
        if (!Application.isPlaying || SplineInterp == null)
        {
            SetupSplineNodes(dSplineInterpolator, nodeTransforms);
            dSplineInterpolator.StartInterpolation(null, false, WrapMode);
        }
        Vector3 p0 = nodeTransforms[0].position;
        // Samples DrawSteps points at t = i/DrawSteps and joins each one to the previous point,
        // starting from the first node; with DrawSteps 4 the samples are 0.25, 0.5, 0.75 and 1.0.
        for (int i = 1; i <= DrawSteps; i++)
        {
            double t = (double)i / DrawSteps;
            Vector3 point = dSplineInterpolator.GetPosition(t).ToVector3();
            // Red intensity is twice the segment length, so a 0.25-unit segment draws at 0.5.
            float intensity = (point - p0).magnitude * 2f;
            Gizmos.color = new Color(intensity, 0f, 0f, 1f);
            Gizmos.DrawLine(p0, point);
            p0 = point;
        }
    }

    public void Start()
    {
        InitSpline(0.0);
    }

    public void InitSpline(double startPosition)
    {
        SplineInterp = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
        nodeTransforms = GetNodeTransforms();
        if (SplineInterp != null)
        {
            SplineInterp.Initialize();
            this.SetupSpline();
        }
        // splineParam is set after SetupSpline because SetupSplineNodes resets it to 0.0; the other
        // order would lose startPosition.
        splineParam = startPosition;
    }

    public void Update()
    {
        if (HideControlPoints)
        {
            // Deactivates every child once; clearing the flag afterwards lets OnDrawGizmos draw
            // the spline again.
            for (int i = 0; i < base.gameObject.transform.childCount; i++)
            {
                base.gameObject.transform.GetChild(i).gameObject.SetActive(false);
            }
            HideControlPoints = false;
        }
    }

    /// <summary>
    /// InitSpline must have run first, because SplineInterp is read here without a null check.
    /// Example: Speed 0.2 and deltaTime 0.5 add 0.1; once the sum passes 1.0 it stays at the end.
    /// </summary>
    public void MoveAlongSpline(float deltaTime)
    {
        splineParam += deltaTime * Speed;
        if (splineParam > 1.0)
        {
            splineParam = 1.0;
        }
        if (ControlledObject != null)
        {
            // The current pose seeds the ref arguments, and whatever GetPose leaves in them is
            // written back to the transform.
            Geometry.Vector3D localPosition = new Geometry.Vector3D(ControlledObject.transform.position);
            Geometry.Frame3D rotation = new Geometry.Frame3D(ControlledObject.transform.rotation);
            SplineInterp.GetPose(splineParam, ref localPosition, ref rotation);
            ControlledObject.transform.position = localPosition.ToVector3();
            ControlledObject.transform.rotation = rotation.ToQuaternion();
        }
    }

    private void SetupSpline()
    {
        if (nodeTransforms.Length > 0)
        {
            SetupSplineNodes(SplineInterp, nodeTransforms);
            SplineInterp.StartInterpolation(null, true, WrapMode);
        }
    }

    private void SetupSplineNodes(DSplineInterpolator interpolator, Transform[] nodes)
    {
        splineParam = 0.0;
        interpolator.Reset();
        double step = (!AutoClose) ? (1.0 / (nodes.Length - 1)) : (1.0 / nodes.Length);
        int i;
        double totalLength = 0.0;
        for (i = 1; i < nodes.Length; i++)
        {
            totalLength += (nodes[i].position - nodes[i - 1].position).magnitude;
        }
        if (AutoClose)
        {
            totalLength += (nodes[nodes.Length - 1].position - nodes[0].position).magnitude;
        }
        // Parameters follow chord length: nodes at distances 0, 3 and 4 on a path of length 4 get
        // 0, 0.75 and 1.0. With AutoClose the closing leg is part of totalLength, so the last node
        // stays below 1.0.
        double distance = 0.0;
        for (i = 0; i < nodes.Length; i++)
        {
            if (i > 0)
            {
                distance += (nodes[i].position - nodes[i - 1].position).magnitude;
            }
            double param = distance / totalLength;
            if (OrientationMode == EOrientationMode.NODE)
            {
                Geometry.Vector2D tension = new Geometry.Vector2D(0.0, 1.0);
                interpolator.AddNode(new Geometry.Vector3D(nodes[i].position), new Geometry.Frame3D(nodes[i].rotation), param, tension);
                continue;
            }
            // Any mode other than NODE and TANGENT adds no node at all.
            if (OrientationMode != EOrientationMode.TANGENT)
            {
                continue;
            }
            Quaternion quaternion;
            // TANGENT aims each node at the next one, using the node's up vector as the up hint.
            // The last node aims back at the first when AutoClose is set, and otherwise along its
            // incoming segment.
            if (i != nodes.Length - 1)
            {
                quaternion = Quaternion.LookRotation(nodes[i + 1].position - nodes[i].position, nodes[i].up);
            }
            else if (AutoClose)
            {
                quaternion = Quaternion.LookRotation(nodes[0].position - nodes[i].position, nodes[i].up);
            }
            else if (i == nodes.Length - 1)
            {
                quaternion = Quaternion.LookRotation(nodes[i].position - nodes[i - 1].position, nodes[i].up);
            }
            else
            {
                quaternion = nodes[i].rotation;
            }
            Geometry.Vector2D tangentTension = new Geometry.Vector2D(0.0, 1.0);
            interpolator.AddNode(new Geometry.Vector3D(nodes[i].position), new Geometry.Frame3D(quaternion), param, tangentTension);
        }
        if (AutoClose)
        {
            // The loop leaves i equal to nodes.Length, and step is 1/nodes.Length here, so the
            // closing node gets parameter 1.0 up to rounding (4 nodes: 0.25 × 4).
            interpolator.AddClosingNode(step * i);
        }
    }
}
