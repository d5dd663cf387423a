/*
 * Tests the ski lift's rope building. Each test parents towers to a lift along -z, then calls the
 * lift's rope-length, Bezier sampling, rope mesh or gondola methods and checks the numbers they
 * give. The last test adds a child that is not a tower and calls RebuildTowerEntries before
 * building.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SkiLiftTests : SceneTest
{
    /// <summary>
    /// A lift with towers placed along -z, each as a child carrying a SkiLiftTowerConfig.
    /// </summary>
    private static SkiLift Lift(params float[] towerZ)
    {
        GameObject lift = new GameObject("Lift");
        for (int i = 0; i < towerZ.Length; i++)
        {
            GameObject tower = new GameObject("Tower" + i);
            tower.transform.parent = lift.transform;
            tower.transform.position = new Vector3(0f, 0f, towerZ[i]);
            tower.AddComponent<SkiLiftTowerConfig>();
        }
        // The towers are parented before the SkiLift component is added.
        lift.AddComponent<SkiLift>();
        return lift.GetComponent<SkiLift>();
    }

    [Fact]
    public void BuildsRopeSpansBetweenPlacedTowers()
    {
        // Tower0's end handles (z -0.35) are 30 m from Tower1's start handles (z -30.7 + 0.35).
        SkiLift lift = Lift(0f, -30.7f);
        float left = 0f, right = 0f;
        lift.ComputeRopeLengths(ref left, ref right);
        // The left length covers the span plus the two 0.35 m handle sections, so taking off 0.7
        // leaves the curved span, just over the 30 m chord because of the sag.
        float span = left - 0.7f;
        Assert.InRange(span, 30.04f, 30.06f);
        Assert.Equal(left, right);

        // The control points sag by 30 / 3 * 0.1 = 1 m, so the middle of the rope hangs 0.75 m low.
        Vector3 forward = Vector3.zero;
        // Samples at parameter 0.5 between the span's two handle points; forward is written by the
        // call and is level at the lowest point of a symmetric sag.
        Vector3 middle = lift.SampleBezierPoint(new Vector3(-0.4f, 0.5f, -0.35f), new Vector3(-0.4f, 0.5f, -30.35f), 1f, 0.5f, ref forward);
        Assert.Equal(0.5f - 0.75f, middle.y, 4);
        Assert.Equal(0f, forward.y, 4);

        lift.BuildRopeMeshes();
        Transform ropes = lift.transform.Find("RopeMeshes");
        Assert.Equal(1, ropes.childCount);
        Mesh mesh = ropes.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal("Tower1Mesh", mesh.name);
        // Per strand: 11 rings along the curve and 1 at the end handle, 3 vertices each; 11 tube
        // sections of 6 triangles between them.
        Assert.Equal(2 * 12 * 3, mesh.vertices.Length);
        Assert.Equal(mesh.vertices.Length, mesh.normals.Length);
        Assert.Equal(mesh.vertices.Length, mesh.uv.Length);
        Assert.Equal(2 * 11 * 6 * 3, mesh.triangles.Length);
        // The first strand uses 11 * 6 * 3 = 198 indices, so the rest belong to the second strand,
        // whose vertices start at 12 * 3 = 36 and end at 71.
        Assert.Equal(36, mesh.triangles.Skip(198).Min());
        Assert.Equal(71, mesh.triangles.Max());
        // The lowest rope vertex lies at most one rope radius (0.1 m) below the sagged centre
        // line.
        Assert.InRange(mesh.vertices.Min(v => v.y), 0.5f - 0.75f - 0.1f, 0.5f - 0.75f);
    }

    [Fact]
    public void RopeRingsKeepTheRopeRadiusOnASlopedSpan()
    {
        SkiLift lift = Lift(0f, -30.7f, -47.4f);
        // Raising the third tower 12 m makes the second span slope.
        lift.transform.GetChild(2).position = new Vector3(0f, 12f, -47.4f);
        lift.RopeRadius = 0.1f;
        lift.BuildRopeMeshes();
        Mesh sloped = lift.transform.Find("RopeMeshes").GetChild(1).GetComponent<MeshFilter>().sharedMesh;
        // The centre of the first ring is the mean of its three vertices, so each vertex should
        // sit one rope radius from it.
        Vector3 centre = (sloped.vertices[0] + sloped.vertices[1] + sloped.vertices[2]) / 3f;
        Assert.Equal(0.1f, (sloped.vertices[0] - centre).magnitude, 4);
        Assert.Equal(1f, sloped.normals[0].magnitude, 4);
    }

    [Fact]
    public void AScaledLiftHasRopesTwiceAsLong()
    {
        SkiLift lift = Lift(0f, -30.7f);
        SkiLift scaled = Lift(0f, -30.7f);
        // Scaling the lift by 2 scales the tower positions it measures from.
        scaled.transform.localScale = new Vector3(2f, 2f, 2f);
        float left = 0f, right = 0f, scaledLeft = 0f, scaledRight = 0f;
        lift.ComputeRopeLengths(ref left, ref right);
        scaled.ComputeRopeLengths(ref scaledLeft, ref scaledRight);
        Assert.Equal(2f * left, scaledLeft, 3);
        Assert.Equal(2f * right, scaledRight, 3);
    }

    [Fact]
    public void RebuildingInTheEditorReplacesTheRopesAndGondolas()
    {
        EngineHost.EditMode = true;
        SkiLift lift = Lift(0f, -30.7f);
        lift.GondolaRef = new GameObject("Gondola");
        // Building twice checks that a rebuild replaces the ropes and gondolas and adds no second
        // set.
        for (int i = 0; i < 2; i++)
        {
            lift.BuildRopeMeshes();
            lift.SpawnGondolas();
        }
        Assert.Equal(new[] { "Tower0", "Tower1", "RopeMeshes", "LeftGondolas", "RightGondolas" }, Enumerable.Range(0, lift.transform.childCount).Select(i => lift.transform.GetChild(i).name));
        Assert.DoesNotContain(EngineHost.Log, l => l.Contains("Destroy may not be called"));
    }

    [Fact]
    public void SpansFollowTheTowerChildrenOnly()
    {
        SkiLift lift = Lift(0f, -20f, -40f);
        new GameObject("Cable car station").transform.parent = lift.transform;
        lift.RebuildTowerEntries();
        // With no looseness the left rope has no sag; the right rope keeps its own looseness, so
        // it comes out longer.
        lift.LeftRopeLooseness = 0f;
        lift.BuildRopeMeshes();
        Transform ropes = lift.transform.Find("RopeMeshes");
        Assert.Equal(new[] { "Tower1Mesh", "Tower2Mesh" }, Enumerable.Range(0, ropes.childCount).Select(i => ropes.GetChild(i).name));
        float left = 0f, right = 0f;
        lift.ComputeRopeLengths(ref left, ref right);
        // Without looseness the left rope runs straight: two sections of 0.7 m and two spans of 19.3 m.
        Assert.Equal(2 * 0.7f + 2 * 19.3f, left, 3);
        Assert.True(right > left);
    }
}
