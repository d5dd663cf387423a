using System.Collections.Generic;
using System.Linq;
using Runtime.Vegetation;
using UnityEngine;
using Xunit;

public class SceneTests
{
    private static Mesh MeshOf(string name, params Vector3[] vertices)
    {
        Mesh mesh = new Mesh { name = name };
        mesh.vertices = vertices;
        mesh.triangles = Enumerable.Range(0, vertices.Length / 3 * 3).ToArray();
        return mesh;
    }

    private static GameObject Model(string name, Mesh mesh, params Material[] materials)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterials = materials;
        return go;
    }

    /// <summary>
    /// A forest as a scene holds it: the tree system with its repo of kinds (a pine with a 3D
    /// model, a birch without), the tree data shipped in data/, and the camera.
    /// </summary>
    private static TreeSystem Forest(GameObject camera)
    {
        GameObject pine = Model("Pine_3d", MeshOf("Pine", new Vector3(-3f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(0f, 20f, 0f)), new Material { name = "Pine" });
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

            // Pines within 50 m (+ the tree radius) of the camera have their model, yawed as stored.
            Transform[] models = Children(parts[1]);
            Assert.Equal(new[] { 10f, 30f }, models.Select(m => m.position.z));
            Assert.Equal(90f, models[0].rotation.eulerAngles.y, 2);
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
}
