/*
 * Tests the double-precision vectors, the axis frame transform, the Bezier helpers, the HSV colour
 * conversion and the sampled curve's length queries, each against hand-worked numbers. The two
 * Near overloads and the Tolerance comparer compare within a bound rather than exactly, because
 * the results carry rounding. The curve tests share the static Bend samples; LoopCurve is the same
 * curve set as looped, so times past either end wrap round.
 */
using System;
using DragInput;
using Geometry;
using Runtime.Splines;
using UnityEngine;
using Xunit;

public class MathsTests
{
    /// <summary>
    /// Passes when the difference vector is shorter than 1e-9; the message prints both vectors so a
    /// failure shows the value actually got.
    /// </summary>
    private static void Near(Vector3D expected, Vector3D actual)
    {
        Assert.True((expected - actual).Magnitude() < 1e-9, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// Single-precision counterpart with a looser 1e-4 bound, for the Bezier results.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void VectorOperationsAndTransformIntoAFrame()
    {
        Vector3D a = new Vector3D(1, 2, 3);
        Vector3D b = new Vector3D(4, 5, 6);
        // Here * is the dot product, 4 + 10 + 18 = 32, and % the cross product, (2*6 - 3*5, 3*4 -
        // 1*6, 1*5 - 2*4) = (-3, 6, -3).
        Assert.Equal(32.0, a * b);
        Assert.Equal(new Vector3D(-3, 6, -3), a % b);
        Assert.Equal(new Vector3D(5, 7, 9), a + b);
        Vector3D v = new Vector3D(3, 4, 0);
        // Normalize returns the old length, 5, and scales the vector itself, as the next assertion
        // reads v afterwards.
        Assert.Equal(5.0, v.Normalize());
        Near(new Vector3D(0.6, 0.8, 0), v);
        Near(new Vector3D(0, 0, -1), Vector3D.UnitX.RotateAround(Vector3D.UnitY, Math.PI / 2));

        Vector2D p = new Vector2D(3, 4);
        Assert.Equal(5.0, p.Length());
        Assert.Equal(11.0, p * new Vector2D(1, 2));
        Assert.Equal(new Vector2D(4, 6), p + new Vector2D(1, 2));

        // A frame turned 90 degrees about y: its x axis points along -z, its z axis along +x.
        Vector3D x = new Vector3D(0, 0, -1), y = Vector3D.UnitY, z = Vector3D.UnitX;
        AxisFrame toWorld = new AxisFrame(ref x, ref y, ref z, false);
        Vector3D local = new Vector3D(1, 2, 3);
        Vector3D world;
        Vector3D.TransformTo(ref local, ref toWorld, out world);
        // world = 1*x + 2*y + 3*z = (0, 0, -1) + (0, 2, 0) + (3, 0, 0) = (3, 2, -1); the last
        // constructor argument, false here and true below, picks the direction.
        Assert.Equal(new Vector3D(3, 2, -1), world);
        AxisFrame toLocal = new AxisFrame(ref x, ref y, ref z, true);
        Assert.Equal(local, Vector3D.Transform(world, toLocal));
    }

    [Fact]
    public void VectorEdgeRules()
    {
        // A length of 1e-13 counts as zero, so Normalize reports 0 and IsZero holds.
        Vector3D tiny = new Vector3D(1e-13, 0, 0);
        Assert.Equal(0.0, tiny.Normalize());
        Assert.True(tiny.IsZero());
        // A factor of 3 does not extrapolate to 15; the result stops at the end point.
        Assert.Equal(new Vector3D(5, 5, 5), Vector3D.Lerp(Vector3D.Zero, new Vector3D(5), 3.0));
        // Dividing by zero gives double.MaxValue in every component, even the negative and zero
        // ones.
        Assert.Equal(new Vector3D(double.MaxValue), new Vector3D(1, -1, 0) / 0.0);
    }

    [Fact]
    public void BezierPointsAndTangents()
    {
        Vector3 p0 = new Vector3(0, 0, 0), p1 = new Vector3(1, 2, 0), p2 = new Vector3(3, 2, 0), p3 = new Vector3(4, 0, 0);
        // Cubic weights at t = 0.5 are 1/8, 3/8, 3/8, 1/8: x = (0 + 3 + 9 + 4) / 8 = 2 and y = (6
        // + 6) / 8 = 1.5.
        Near(new Vector3(2, 1.5f, 0), Bezier.CubicInterpolation(p0, p1, p2, p3, 0.5f));
        Near(new Vector3(3, 6, 0), Bezier.CubicFirstDerivative(p0, p1, p2, p3, 0f));
        // 3(1-t)^2(p1-p0) + 6t(1-t)(p2-p1) + 3t^2(p3-p2) at 0.5 is 0.75(1, 2) + 1.5(2, 0) +
        // 0.75(1, -2) = (4.5, 0).
        Near(new Vector3(4.5f, 0, 0), Bezier.CubicFirstDerivative(p0, p1, p2, p3, 0.5f));
        Assert.Equal(1.5f, Bezier.CubicInterpolation(0f, 2f, 2f, 0f, 0.5f), 4);
        // Quadratic weights at 0.5 are 1/4, 1/2, 1/4: x = 0.5 + 0.75 = 1.25 and y = 1 + 0.5 = 1.5.
        Near(new Vector3(1.25f, 1.5f, 0), Bezier.QuadraticInterpolation(p0, p1, p2, 0.5f));
        Near(new Vector3(3, 2, 0), Bezier.QuadraticFirstDerivative(p0, p1, p2, 0.5f));
    }

    [Fact]
    public void BezierClampsTExceptQuadraticTangent()
    {
        Vector3 p0 = Vector3.zero, p1 = new Vector3(1, 2, 0), p2 = new Vector3(2, 0, 0);
        // Interpolation clamps t: 2 gives p2 and -1 gives p0.
        Near(p2, Bezier.QuadraticInterpolation(p0, p1, p2, 2f));
        Near(p0, Bezier.CubicInterpolation(p0, p1, p1, p2, -1f));
        // The quadratic tangent takes t = 2 as it is: 2(1-t)(p1-p0) + 2t(p2-p1) = -2(1, 2) + 4(1,
        // -2) = (2, -12).
        Near(new Vector3(2, -12, 0), Bezier.QuadraticFirstDerivative(p0, p1, p2, 2f));
    }

    [Fact]
    public void HsvToRgbAndBack()
    {
        Color rgb = new Color(0.2f, 0.4f, 0.8f, 0.5f);
        HsvColor hsv = new HsvColor(rgb);
        // Max 0.8 and min 0.2 give value 0.8 and saturation 0.6 / 0.8 = 0.75; blue is the max, so
        // hue = 240 + 60 * (0.2 - 0.4) / 0.6 = 220 degrees, kept as a share of 360.
        Assert.Equal(220f / 360f, hsv.Hue, 4);
        Assert.Equal(0.75f, hsv.Saturation, 4);
        Assert.Equal(0.8f, hsv.Value, 4);
        Color back = hsv.ToColor();
        Assert.Equal(new[] { 0.2f, 0.4f, 0.8f, 0.5f }, new[] { back.r, back.g, back.b, back.a }, new Tolerance());
        Assert.Equal(1f / 3f, HsvColor.ConvertFromColor(Color.green).Hue, 4);
    }

    [Fact]
    public void HsvEdgeRules()
    {
        HsvColor black = HsvColor.ConvertFromColor(Color.black);
        Assert.Equal(new[] { 0f, 0f, 0f }, new[] { black.Hue, black.Saturation, black.Value });
        // A hue above 1 gives black here rather than wrapping round to a colour.
        Color beyond = new HsvColor(1.5f, 1f, 1f).ToColor();
        Assert.Equal(new[] { 0f, 0f, 0f }, new[] { beyond.r, beyond.g, beyond.b });
        // 350 and 30 degrees meet at 10 degrees, across red rather than through green.
        Assert.Equal(10f / 360f, HsvColor.Lerp(new HsvColor(350f / 360f, 1, 1), new HsvColor(30f / 360f, 1, 1), 0.5f).Hue, 4);
    }

    /// <summary>
    /// A sampled curve 2 m apart along two legs of 40 m, x then z, 80 m in all; the parameter is
    /// the share of the length.
    /// </summary>
    private static Vector3D[] Bend = { Vector3D.Zero, new Vector3D(40, 0, 0), new Vector3D(40, 0, 40) };

    private sealed class LoopCurve : Splines.SplineCurve
    {
        public LoopCurve() : base(Bend, 2.0)
        {
            IsLooped = true;
        }
    }

    [Fact]
    public void CurveLengthsBetweenSamplesPastTheLastAndBackwardsOnALoop()
    {
        Splines.SplineCurve open = new Splines.SplineCurve(Bend, 2.0);
        // 0.9875 of 80 m is 79 m, between the samples at 78 m and 80 m.
        Assert.Equal(80.0, open.GetLength(), 9);
        Assert.Equal(79.0, open.GetArcLength(0.9875), 9);
        // The window 45..55 m holds the samples on the second leg, near (40, 0, 10).
        Assert.Equal(50.0, open.GetLengthInRange(new Vector3D(40, 0, 10), 45.0, 55.0), 9);

        Splines.SplineCurve loop = new LoopCurve();
        Assert.Equal(80.0 + 79.0, loop.GetArcLength(1.9875), 9);
        // Negative times give negative lengths: -0.25 * 80 = -20 and -1.25 * 80 = -100.
        Assert.Equal(-20.0, loop.GetArcLength(-0.25), 9);
        Assert.Equal(-100.0, loop.GetArcLength(-1.25), 9);
        Assert.Equal(-1.0 / 80.0, loop.GetTimeAtLength(-1.0), 9);
        Vector3D tangent;
        // -0.25 wraps to 0.75, 60 m in, on the second leg, which runs along +z.
        Assert.True(loop.TryGetTangent(out tangent, -0.25));
        Near(Vector3D.UnitZ, tangent);
    }

    /// <summary>
    /// GetHashCode returns 0 for every value, so values that compare equal within 1e-4 never differ
    /// by hash.
    /// </summary>
    private sealed class Tolerance : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b)
        {
            return Math.Abs(a - b) < 1e-4f;
        }

        public int GetHashCode(float value)
        {
            return 0;
        }
    }
}
