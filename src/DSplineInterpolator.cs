using System.Collections.Generic;
using Geometry;
using UnityEngine;

/// <summary>
/// A Hermite (Catmull-Rom) spline through nodes placed at parameters 0..1, with orientations
/// blended between the nodes. StartInterpolation starts it, GetPosition and GetPose evaluate it; once started
/// with WrapMode.Loop the parameter wraps, otherwise it clamps. No caller passes a callback.
/// </summary>
public class DSplineInterpolator : MonoBehaviour
{
    public delegate void OnEndCallback();

    private struct Node
    {
        public Vector3D Position;
        public Frame3D Rotation;
        public double Param;
        public Vector2D Tension;
    }

    private readonly List<Node> nodes = new List<Node>();
    private bool rotations;
    private WrapMode wrapMode = WrapMode.Once;

    /// <summary>
    /// Initialises: not started.
    /// </summary>
    public void Initialize()
    {
        this.rotations = false;
        this.wrapMode = WrapMode.Once;
    }

    /// <summary>
    /// Drops the nodes.
    /// </summary>
    public void Reset()
    {
        this.nodes.Clear();
    }

    public void AddNode(Vector3D position, Frame3D rotation, double param, Vector2D tension)
    {
        this.nodes.Add(new Node { Position = position, Rotation = rotation, Param = param, Tension = tension });
    }

    /// <summary>
    /// Closes the spline: it returns to the first node at closingParam.
    /// </summary>
    public void AddClosingNode(double closingParam)
    {
        Node first = this.nodes[0];
        first.Param = closingParam;
        this.nodes.Add(first);
    }

    /// <summary>
    /// Starts the interpolation: rotations says whether evaluating also sets the orientation.
    /// </summary>
    public void StartInterpolation(OnEndCallback callback, bool rotations, WrapMode mode)
    {
        this.rotations = rotations;
        this.wrapMode = mode;
    }

    /// <summary>
    /// The number of nodes.
    /// </summary>
    public double GetNodeCount()
    {
        return this.nodes.Count;
    }

    public Vector3D GetPosition(double t)
    {
        int i;
        double u = this.Locate(t, out i);
        return this.Hermite(i, u);
    }

    /// <summary>
    /// The pose at t; the orientation is set only when started with rotations. With no nodes the
    /// pose is left as handed.
    /// </summary>
    public void GetPose(double t, ref Vector3D position, ref Frame3D rotation)
    {
        if (this.nodes.Count == 0)
        {
            return;
        }
        int i;
        double u = this.Locate(t, out i);
        position = this.Hermite(i, u);
        if (this.rotations)
        {
            int next = System.Math.Min(i + 1, this.nodes.Count - 1);
            rotation = new Frame3D(Quaternion.Slerp(this.nodes[i].Rotation.ToQuaternion(), this.nodes[next].Rotation.ToQuaternion(), (float)u));
        }
    }

    /// <summary>
    /// The node i that starts the span holding t, and where in it (0..1, eased by the node's
    /// tension).
    /// </summary>
    private double Locate(double t, out int i)
    {
        double end = this.nodes[this.nodes.Count - 1].Param;
        if (this.wrapMode == WrapMode.Loop && end > 0.0)
        {
            t -= System.Math.Floor(t / end) * end;
        }
        i = 0;
        if (this.nodes.Count < 2)
        {
            return 0.0;
        }
        while (i < this.nodes.Count - 2 && t >= this.nodes[i + 1].Param)
        {
            i++;
        }
        double span = this.nodes[i + 1].Param - this.nodes[i].Param;
        double u = span > 0.0 ? (t - this.nodes[i].Param) / span : 0.0;
        u = u < 0.0 ? 0.0 : (u > 1.0 ? 1.0 : u);
        return Ease(u, this.nodes[i].Tension.X, this.nodes[i].Tension.Y);
    }

    /// <summary>
    /// Eases in below k1 and out above k2 along sine arcs, linear between; (0, 1) is linear.
    /// </summary>
    private static double Ease(double t, double k1, double k2)
    {
        double half = System.Math.PI / 2.0;
        double total = k1 * 2.0 / System.Math.PI + k2 - k1 + (1.0 - k2) * 2.0 / System.Math.PI;
        double s;
        if (t < k1)
        {
            s = k1 * (2.0 / System.Math.PI) * (System.Math.Sin(t / k1 * half - half) + 1.0);
        }
        else if (t < k2 || k2 >= 1.0)
        {
            s = 2.0 * k1 / System.Math.PI + t - k1;
        }
        else
        {
            s = 2.0 * k1 / System.Math.PI + k2 - k1 + (1.0 - k2) * (2.0 / System.Math.PI) * System.Math.Sin((t - k2) / (1.0 - k2) * half);
        }
        return s / total;
    }

    /// <summary>
    /// The curve between node i and i + 1 at u, with Catmull-Rom tangents (half the chord
    /// between the neighbours; the end nodes stand in for missing ones).
    /// </summary>
    private Vector3D Hermite(int i, double u)
    {
        int last = this.nodes.Count - 1;
        Vector3D p0 = this.nodes[System.Math.Max(i - 1, 0)].Position;
        Vector3D p1 = this.nodes[i].Position;
        Vector3D p2 = this.nodes[System.Math.Min(i + 1, last)].Position;
        Vector3D p3 = this.nodes[System.Math.Min(i + 2, last)].Position;
        Vector3D t1 = (p2 - p0) * 0.5;
        Vector3D t2 = (p3 - p1) * 0.5;
        double u2 = u * u, u3 = u2 * u;
        return p1 * (2.0 * u3 - 3.0 * u2 + 1.0) + t1 * (u3 - 2.0 * u2 + u) + p2 * (-2.0 * u3 + 3.0 * u2) + t2 * (u3 - u2);
    }
}
