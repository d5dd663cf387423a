using System.Collections.Generic;
using System.Linq;
using Runtime.Splines;
using Runtime.Vegetation;
using UnityEngine;
using Xunit;

/// <summary>
/// A fresh world with no game in it, for scene components built on their own.
/// </summary>
public abstract class SceneTest : System.IDisposable
{
    private readonly string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "scene-" + System.Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        EngineHost.Start(this.temp, this.temp, 960, 640);
    }

    public void Dispose()
    {
        System.IO.Directory.Delete(this.temp, true);
    }
}

public class ForestTests
{
    /// <summary>
    /// A forest as a scene holds it: the tree system with its repo of kinds (a pine with a 3D
    /// model, a birch without), the tree data shipped in data/, and the camera.
    /// </summary>
    private static TreeSystem Forest(GameObject camera)
    {
        GameObject pine = new GameObject("Pine_3d");
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(-3f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(0f, 20f, 0f) };
        pine.AddComponent<MeshFilter>().sharedMesh = mesh;
        pine.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        GameObject forest = new GameObject("Forest");
        TreeRepo repo = forest.AddComponent<TreeRepo>();
        repo.Trees3D = new List<GameObject> { pine };
        repo.TreesBillboard = new List<Material> { new Material { name = "Pine_bb" }, new Material { name = "Birch_bb" } };
        TreeSystem trees = forest.AddComponent<TreeSystem>();
        trees.Camera = camera;
        trees.EditorCreateFromString(((TextAsset)Resources.Load("TreeData/Forest")).text);
        return trees;
    }

    private static Transform[] Children(Transform t)
    {
        return Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();
    }

    // Forest: billboard batches per kind, 3D models near the camera (yawed as stored), shadow
    // quads; LOW quality halves the trees and drops the shadows.
    [Fact]
    public void ForestBuildsBillboardsModelsNearTheCameraAndShadows()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateGameMenuMain>();
            GameObject camera = new GameObject("CameraInternal");
            TreeSystem trees = Forest(camera);
            EngineHost.RunFrames(2);
            Transform[] parts = Children(trees.transform);
            Assert.Equal(new[] { "Shadows", "TreeMesh_Pine_bb", "TreeMesh_Birch_bb" }, parts.Select(p => p.name));
            // Trees are dealt round robin: pines 0, 2, 4 and birches 1, 3, four corners each.
            Mesh pines = parts[1].GetComponent<MeshFilter>().sharedMesh;
            Mesh birches = parts[2].GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(12, pines.vertices.Length);
            Assert.Equal(8, birches.vertices.Length);
            Assert.Equal(20, parts[0].GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            // Pine quads take the model's size (6 x 20); birches the default 12 x 25, by scale 1.2.
            Assert.Equal(new Vector2(3f, 20f), pines.uv2[3]);
            Assert.Equal(7.2f, birches.uv2[3].x, 4);
            Assert.Equal(30f, birches.uv2[3].y, 4);
            Assert.Equal(-0.5f, pines.vertices[0].y);
            // The bounds hold each quad on its sunk base: pines of 6 x 20 by scales 1, 0.8, 1.5.
            Vector3 min = pines.bounds.center - pines.bounds.extents, max = pines.bounds.center + pines.bounds.extents;
            Assert.Equal(new[] { -7.4f, -0.5f, 0f, 14.5f, 29.5f, 84.5f },
                new[] { min.x, min.y, min.z, max.x, max.y, max.z }.Select(v => (float)System.Math.Round(v, 3)));

            // Pines within 50 m (+ the tree radius) of the camera have their model, yawed as stored.
            Transform[] models = Children(parts[1]);
            Assert.Equal(new[] { 10f, 30f }, models.Select(m => m.position.z));
            Assert.Equal(90f, models[0].rotation.eulerAngles.y, 2);
            // Each model takes its shade on its own mesh; the prefab's mesh stays as it is.
            Assert.Equal(Color.white, models[0].GetComponent<MeshFilter>().sharedMesh.colors[0]);
            Assert.Empty(trees.GetComponent<TreeRepo>().Trees3D[0].GetComponent<MeshFilter>().sharedMesh.colors);
            camera.transform.position = new Vector3(10f, 0f, 80f);
            EngineHost.RunFrame();
            Assert.Equal(new[] { 80f }, Children(parts[1]).Select(m => m.position.z));

            ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).TreeQuality = TreeSystem.TreeQuality.LOW;
            trees = Forest(camera);
            EngineHost.RunFrames(2);
            parts = Children(trees.transform);
            Assert.Equal(new[] { "TreeMesh_Pine_bb", "TreeMesh_Birch_bb" }, parts.Select(p => p.name));
            // Half the density: priority 0.5 and up (0.9, 0.7, 0.6 pines; no birch).
            Assert.Equal(12, parts[0].GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            Assert.Empty(parts[1].GetComponent<MeshFilter>().sharedMesh.vertices);
        }
    }

    // In the editor the forest shows only when asked, with the camera found by name, and goes
    // again when no longer asked.
    [Fact]
    public void ForestShowsInTheEditorOnlyWhenAsked()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateGameMenuMain>();
            EngineHost.EditMode = true;
            TreeSystem trees = Forest(null);
            EngineHost.RunFrames(2);
            Assert.Equal(0, trees.transform.childCount);
            GameObject camera = new GameObject("CameraInternal");
            trees.ShowInEditor = true;
            EngineHost.RunFrame();
            Assert.Same(camera, trees.Camera);
            Assert.Equal(3, trees.transform.childCount);
            // Lightmap mode shows every pine's model (at z 10, 30 and 80) and no billboards.
            trees.LightmapMode = true;
            EngineHost.RunFrames(2);
            Transform pines = trees.transform.GetChild(1);
            Assert.Equal(3, pines.childCount);
            Assert.False(pines.GetComponent<MeshRenderer>().enabled);
            trees.ShowInEditor = false;
            EngineHost.RunFrame();
            Assert.Equal(0, trees.transform.childCount);
        }
    }
}

public class SplineTests : SceneTest
{
    /// <summary>
    /// A spline through control points on the x axis (handles along x), a segment between each
    /// pair, as the spline editor lays them out.
    /// </summary>
    public static SplineSetup Spline(params float[] xs)
    {
        SplineSetup spline = new GameObject("Spline").AddComponent<SplineSetup>();
        ControlPointSetup previous = null;
        foreach (float x in xs)
        {
            ControlPointSetup point = new GameObject("Point").AddComponent<ControlPointSetup>();
            point.transform.parent = spline.transform;
            point.transform.position = new Vector3(x, 0f, 0f);
            if (previous != null)
            {
                SegmentSetup segment = new GameObject("Segment").AddComponent<SegmentSetup>();
                segment.transform.parent = spline.transform;
                segment.StartPoint = previous;
                segment.EndPoint = point;
                previous.PostSegment = segment;
                point.PreSegment = segment;
                spline.Segments.Add(segment);
            }
            previous = point;
        }
        return spline;
    }

    // Spline tools in the editor: handles keep their mode, a moved point re-samples the spline,
    // constant-speed and closest-point queries follow the arc length.
    [Fact]
    public void EditedSplineAnswersConstantSpeedAndClosestPointQueries()
    {
        EngineHost.EditMode = true;
        SplineSetup spline = Spline(0f, 10f, 40f);
        EngineHost.RunFrame();
        Assert.Equal(40f, spline.ArcLength, 3);
        Assert.Equal(20f, spline.GetPositionConstantSpeed(0.5f).x, 1);
        Assert.Equal(1f, spline.GetVelocityConstantSpeed(0.5f).normalized.x, 3);
        float t;
        int segment;
        Vector3 closest = spline.FindClosestPointOnSpline(out t, out segment, new Vector3(25f, 5f, 0f));
        Assert.Equal(25f, closest.x, 2);
        Assert.Equal(0.625f, t, 3);
        Assert.Equal(1, segment);

        ControlPointSetup last = spline.GetComponentsInChildren<ControlPointSetup>()[2];
        last.Mode = ControlPointSetup.ControlPointMode.MIRRORED;
        last.HandleA = new Vector3(-2f, 0f, 0f);
        Assert.Equal(new Vector3(2f, 0f, 0f), last.HandleB);
        last.transform.position = new Vector3(50f, 0f, 0f);
        EngineHost.RunFrame();
        Assert.Equal(50f, spline.ArcLength, 3);
    }
}

public class MeshCombinerTests : SceneTest
{
    /// <summary>
    /// A combiner that runs when its scene loads, over triangles at these x positions, of
    /// material Snow, one of them Rock and the last one skinned.
    /// </summary>
    private static GameObject Scene(SplineSetup spline, params float[] xs)
    {
        GameObject root = new GameObject("Props");
        root.SetActive(false);
        Material snow = new Material { name = "Snow" }, rock = new Material { name = "Rock" };
        for (int i = 0; i < xs.Length; i++)
        {
            GameObject prop = new GameObject("Prop" + i);
            prop.transform.parent = root.transform;
            prop.transform.position = new Vector3(xs[i], 0f, 0f);
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f) };
            mesh.triangles = new[] { 0, 1, 2 };
            Renderer renderer;
            if (i == xs.Length - 1)
            {
                SkinnedMeshRenderer skin = prop.AddComponent<SkinnedMeshRenderer>();
                skin.sharedMesh = mesh;
                renderer = skin;
            }
            else
            {
                prop.AddComponent<MeshFilter>().sharedMesh = mesh;
                renderer = prop.AddComponent<MeshRenderer>();
            }
            renderer.sharedMaterial = i == 1 ? rock : snow;
        }
        Runtime.MeshProcessing.MeshCombiner combiner = root.AddComponent<Runtime.MeshProcessing.MeshCombiner>();
        combiner.ExecuteOnSceneLoad = true;
        combiner.SliceGeometry = spline != null;
        combiner.SlicingGuideSpline = spline;
        root.SetActive(true);
        EngineHost.RunFrame();
        return GameObject.Find("NewCombinedMesh");
    }

    // Mesh combiner: on scene load the props merge into one mesh with a submesh per material, or
    // into one such object per 10 m slice along the guide spline.
    [Fact]
    public void PropsMergeByMaterialAndSliceAlongTheSpline()
    {
        GameObject all = Scene(null, 5f, 15f, 17f, 35f);
        Mesh mesh = all.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(new[] { "Snow", "Rock" }, all.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name));
        Assert.Equal(12, mesh.vertices.Length);
        Assert.Equal(new[] { 5f, 15f, 17f, 35f }, mesh.vertices.Where(v => v.y == 1f).Select(v => v.x).OrderBy(x => x));
        Object.DestroyImmediate(all);

        SplineSetup spline = SplineTests.Spline(0f, 10f, 40f);
        EngineHost.RunFrame();
        GameObject sliced = Scene(spline, 5f, 15f, 17f, 35f);
        Transform[] subs = Enumerable.Range(0, sliced.transform.childCount).Select(sliced.transform.GetChild).ToArray();
        Assert.Equal(new[] { "Sub", "Sub", "Sub" }, subs.Select(s => s.name));
        // The first slice holds one material only: its mesh is the result and stays.
        Assert.True(subs[0].GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(new[] { 3, 6, 3 }, subs.Select(s => s.GetComponent<MeshFilter>().sharedMesh.vertices.Length));
        Assert.Equal(2, subs[1].GetComponent<MeshRenderer>().sharedMaterials.Length);
    }

    // Props of two submeshes take each one under its own slot's material; an empty slot is left out.
    [Fact]
    public void SubmeshesMergeUnderTheirOwnMaterials()
    {
        Mesh triangle = new Mesh();
        triangle.vertices = new[] { new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f) };
        triangle.triangles = new[] { 0, 1, 2 };
        Mesh two = new Mesh();
        two.CombineMeshes(new[] { new CombineInstance { mesh = triangle }, new CombineInstance { mesh = triangle } }, false, false);
        Material snow = new Material { name = "Snow" }, rock = new Material { name = "Rock" };
        GameObject root = new GameObject("Props");
        foreach (Material[] slots in new[] { new[] { snow, rock }, new[] { null, rock } })
        {
            GameObject prop = new GameObject("Prop");
            prop.transform.parent = root.transform;
            prop.AddComponent<MeshFilter>().sharedMesh = two;
            prop.AddComponent<MeshRenderer>().sharedMaterials = slots;
        }
        SkinnedMeshRenderer skin = new GameObject("Skinned").AddComponent<SkinnedMeshRenderer>();
        skin.transform.parent = root.transform;
        skin.sharedMesh = two;
        skin.sharedMaterials = new[] { snow, rock };

        GameObject all = root.AddComponent<Runtime.MeshProcessing.MeshCombiner>().CombineAllMeshes();
        Assert.Equal(new[] { "Snow", "Rock" }, all.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name));
        // Snow: two triangles (first prop, skinned), Rock: three (one from each).
        Assert.Equal(15, all.GetComponent<MeshFilter>().sharedMesh.triangles.Length);
    }
}

public class ImageEffectTests : SceneTest
{
    // Image effects: the chain renders the camera into a screen-sized texture, runs its enabled
    // effects in order, and the final blit puts the last one's image on the screen.
    [Fact]
    public void ChainRunsItsEffectsInOrderAndTheResultReachesTheScreen()
    {
        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
        ImageEffectChain chain = camera.gameObject.AddComponent<ImageEffectChain>();
        ImageEffectBase bloom = new GameObject("Bloom").AddComponent<ImageEffectBase>();
        ImageEffectBase vignette = new GameObject("Vignette").AddComponent<ImageEffectBase>();
        chain.Cameras = new List<Camera> { camera };
        chain.PostFx = new List<ImageEffectBase> { bloom, vignette };
        new GameObject("Screen Camera").AddComponent<Camera>().gameObject.AddComponent<FinalBlitToScreen>().ImageEffectChain = chain;
        EngineHost.RunFrame();
        Assert.Equal(960, camera.targetTexture.width);
        Assert.Equal(640, camera.targetTexture.height);
        Assert.Equal("Vignette", chain.TargetTexture.name);
        Assert.Equal("Blit [0,0 960x640] <Vignette>", EngineHost.ScreenText().Trim());

        vignette.enabled = false;
        EngineHost.RunFrame();
        Assert.Equal("Blit [0,0 960x640] <Bloom>", EngineHost.ScreenText().Trim());
        chain.enabled = false;
        EngineHost.RunFrame();
        Assert.Null(camera.targetTexture);
        Assert.Empty(EngineHost.Screen);
    }
}

public class TextureSwitcherTests : SceneTest
{
    // Texture switching: the weather variant replaces the texture on the switcher's materials that
    // show the current one (other slots keep theirs); the switcher puts a variant on the renderer.
    [Fact]
    public void VariantTexturesReplaceTheCurrentOneOnTheSwitchersMaterials()
    {
        Texture sun = new Texture2D(1, 1) { name = "Sun" }, ice = new Texture2D(1, 1) { name = "Ice" }, snow = new Texture2D(1, 1) { name = "Snow" };
        Material opaque = new Material { name = "Opaque" }, transparent = new Material { name = "Transparent" }, decal = new Material { name = "Decal" };
        opaque.SetTexture("_MainTex", sun);
        transparent.SetTexture("_MainTex", sun);
        decal.SetTexture("_MainTex", new Texture2D(1, 1));
        GameObject flag = new GameObject("Flag");
        MeshRenderer renderer = flag.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { decal, opaque };
        MaterialSwitcher materials = flag.AddComponent<MaterialSwitcher>();
        materials.Materials = new[] { opaque, transparent, decal };
        materials.OriginalMaterial = opaque;
        TextureSwitcher textures = flag.AddComponent<TextureSwitcher>();
        textures.OriginalTexture = sun;
        textures.Textures = new List<Texture> { sun, ice, snow };

        textures.ApplyTexture(2);
        Assert.Equal(new[] { "Snow", "Snow" }, new[] { opaque, transparent }.Select(m => m.GetTexture("_MainTex").name));
        textures.ApplyTexture(1);
        textures.ApplyTexture(3);
        Assert.Equal(new[] { "Ice", "Ice", "" }, materials.Materials.Select(m => m.GetTexture("_MainTex").name));

        materials.SetMaterial(MaterialSwitcher.EMaterial.TRANSPARENT, false);
        Assert.Equal(new[] { decal, transparent }, renderer.sharedMaterials);
        Assert.False(renderer.enabled);
    }
}

public class SplineControllerTests : SceneTest
{
    // Spline controller: the child nodes make a spline placed by chord length; moving along it
    // carries the controlled object through the nodes, facing the next one, and stops at the end.
    [Fact]
    public void ControlledObjectFollowsTheNodesAndStopsAtTheEnd()
    {
        GameObject path = new GameObject("Path");
        foreach (Vector3 p in new[] { Vector3.zero, new Vector3(3f, 0f, 0f), new Vector3(3f, 4f, 0f) })
        {
            GameObject node = new GameObject("Node");
            node.transform.parent = path.transform;
            node.transform.position = p;
        }
        DSplineController controller = path.AddComponent<DSplineController>();
        GameObject sled = new GameObject("Sled");
        controller.ControlledObject = sled;
        controller.OrientationMode = EOrientationMode.TANGENT;
        controller.HideControlPoints = true;
        controller.Speed = 1f / 7f;
        EngineHost.RunFrame();
        Assert.False(path.transform.GetChild(0).gameObject.activeSelf);

        // The second node sits 3 m into the 7 m of chords.
        controller.MoveAlongSpline(3f);
        Assert.Equal(0f, (sled.transform.position - new Vector3(3f, 0f, 0f)).magnitude, 3);
        Assert.Equal(1f, (sled.transform.rotation * Vector3.forward).y, 3);
        // Drawing the gizmo in play mode leaves the object where it is on the spline.
        controller.OnDrawGizmos();
        controller.MoveAlongSpline(1.5f);
        Assert.InRange(sled.transform.position.y, 1f, 3f);
        controller.MoveAlongSpline(10f);
        Assert.Equal(0f, (sled.transform.position - new Vector3(3f, 4f, 0f)).magnitude, 3);
    }
}

public class TiltCamTests : SceneTest
{
    // Tilt camera: switched on after its start, it rolls against the sideways tilt (1 = 90°),
    // damped over the frames; switched off it levels.
    [Fact]
    public void CameraRollsAgainstTheTiltOnceSwitchedOn()
    {
        MobileTiltCam cam = new GameObject("CameraInternal").AddComponent<MobileTiltCam>();
        cam.Enabled = true;
        EngineHost.Tilt(new Vector3(0.5f, 0f, -1f));
        EngineHost.RunFrame();
        Assert.Equal(0f, cam.Angle);
        cam.Enabled = true;
        EngineHost.RunFrame();
        Assert.Equal(-0.5f / 30f, cam.Angle, 4);
        cam.Damping = 0f;
        EngineHost.RunFrame();
        Assert.Equal(360f - 45f, cam.transform.localRotation.eulerAngles.z, 2);
        cam.Enabled = false;
        Assert.Equal(Quaternion.identity, cam.transform.localRotation);
    }
}

public class PhysicsSceneObjectTests : SceneTest
{
    // Physics prop: its rigidbody is made kinematic; the body it is handed places it (the body's centre
    // sits at the stored offset from the pivot), blended between the body's last two steps at the sample
    // time; a resync puts the body back to its stored pose. A prop without a collider drops the component.
    [Fact]
    public void PropFollowsItsBodyAndResyncsToTheStoredPose()
    {
        GameObject gate = new GameObject("Gate");
        gate.AddComponent<Rigidbody>().isKinematic = false;
        gate.AddComponent<Collider>();
        PhysicsSceneObject prop = gate.AddComponent<PhysicsSceneObject>();
        prop.PhysicsObjectInfo = new J.PhysicsObjectData { BcR = new Geometry.Vector3D(0.0, 1.0, 0.0), BcQ = new Geometry.Vector3D(5.0, 5.0, 0.0) };
        GameObject loose = new GameObject("Loose");
        loose.AddComponent<Rigidbody>();
        loose.AddComponent<PhysicsSceneObject>();
        EngineHost.RunFrame();
        Assert.True(gate.GetComponent<Rigidbody>().isKinematic);
        Assert.Null(loose.GetComponent<PhysicsSceneObject>());
        Assert.Contains(EngineHost.Log, l => l.Contains("Loose needs a Collider"));

        J.PhysicsBody body = new J.PhysicsBody();
        prop.SetPhysicsBody(body);
        PhysicsSceneObject.SyncAllPhysicsObjects();
        EngineHost.RunFrame();
        Assert.Equal(0f, (gate.transform.position - new Vector3(5f, 4f, 0f)).magnitude, 4);

        body.Pose.AddSample(new Geometry.Vector3D(7.0, 5.0, 0.0), new Geometry.Frame3D(Quaternion.AngleAxis(90f, Vector3.forward)));
        PhysicsSceneObject.SetSampleTime(0.5);
        EngineHost.RunFrame();
        Assert.Equal(45f, gate.transform.rotation.eulerAngles.z, 2);
        Assert.Equal(0f, (gate.transform.position - new Vector3(6f + 0.7071f, 5f - 0.7071f, 0f)).magnitude, 3);

        PhysicsSceneObject.SyncAllPhysicsObjects();
        EngineHost.RunFrame();
        Assert.Equal(0f, (gate.transform.position - new Vector3(5f, 4f, 0f)).magnitude, 4);
        Assert.Equal(Quaternion.identity, gate.transform.rotation);
    }

    [Fact]
    public void PropsWakingTogetherGetDistinctIds()
    {
        GameObject group = new GameObject("Gates");
        group.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            GameObject gate = new GameObject("Gate" + i);
            gate.transform.parent = group.transform;
            gate.AddComponent<Rigidbody>();
            gate.AddComponent<Collider>();
            gate.AddComponent<PhysicsSceneObject>();
        }
        group.SetActive(true);
        Assert.Equal(new[] { 0, 1, 2 }, group.GetComponentsInChildren<PhysicsSceneObject>().Select(p => p.Id).OrderBy(id => id));
    }
}

public class RacingLineTests : SceneTest
{
    // Racing line: along a curve (radius 20, steps of 0.5 m) a pair is laid about every 2 m (the stripe's
    // minSegmentLength), each on the curve, so the line between them keeps to it.
    [Fact]
    public void LineAlongACurveLaysAPairAboutEveryMinimumSegment()
    {
        DecalMesh mesh = new GameObject("RacingLines (DecalMesh)").AddComponent<DecalMesh>();
        mesh.gameObject.AddComponent<MeshRenderer>();
        RacingLine line = new GameObject("Line").AddComponent<RacingLine>();
        EngineHost.RunFrame();
        for (float s = 0f; s <= 10f * Mathf.PI; s += 0.5f)
        {
            Vector3 side = new Vector3(Mathf.Cos(s / 20f), 0f, Mathf.Sin(s / 20f));
            line.ExtendLine(side * 19.95f, side * 20.05f);
        }
        List<Vector3> vertices = mesh.Decals.Single().Vertices;
        Vector3[] centres = Enumerable.Range(0, vertices.Count / 2).Select(i => (vertices[2 * i] + vertices[2 * i + 1]) * 0.5f).ToArray();
        Assert.InRange(centres.Length, 15, 18);
        for (int i = 1; i < centres.Length; i++)
        {
            Assert.InRange(Vector3.Distance(centres[i - 1], centres[i]), i < centres.Length - 1 ? 1.5f : 0f, 2.5f);
            Assert.InRange(((centres[i - 1] + centres[i]) * 0.5f).magnitude, 19.95f, 20.05f);
        }
    }
}
