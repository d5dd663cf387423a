/*
 * Builds a scene's trees as child objects from serialized TreeData and a TreeRepo on the same
 * object. InitFromSerializedData removes existing children, then acts on the quality read from the
 * user config. It creates one TreeMesh per tree type and, at HIGH, one TreeShadows object, deals
 * the tree instances among them and asks each to build its geometry. Start and Update drive this
 * in play mode and, when ShowInEditor is set, in the editor. Update retries until initialization
 * succeeds and tears trees down when editor display is turned off. ReprojectToGround snaps
 * instance positions onto GroundCollision meshes and rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Runtime.Vegetation
{
    [ObfuscatorSkipMonoBehaviour]
    [ObfuscatorSkipNamespace]
    [ExecuteInEditMode]
    public class TreeSystem : MonoBehaviour
    {

        public float BlendNear = 30.0f;
        public float BlendCrossover = 40.0f;
        public float BlendFar = 50.0f;
        public float Density = 1.0f;
        public Vector2 DefaultScale = new Vector2(12.0f, 25.0f);

        // The camera that should be used by the trees to determine their level of detail.
        public GameObject Camera;

        public bool CreateShadows = true;

        public int MaxTreeTypes;
        public int LowAtQuality = 1;
        public int HighAtQuality = 2;

        public bool ShowOnlyHQ;

        public bool Precache3dTrees;
        public bool ShowInEditor;
        public bool LightmapMode;

        public List<GameObject> GroundCollision;
        public TreeData TreeData;

        private TreeQuality mCurrentQuality = TreeQuality.HIGH;
        private bool mIsInitialized;

        // Use this for initialization
        public void Start()
        {
            this.mIsInitialized = false;
            // The condition reduces to playing or ShowInEditor; mIsInitialized is cleared first so
            // that a failed init leaves Update to retry.
            if ((!UnityEngine.Application.isPlaying && this.ShowInEditor) || UnityEngine.Application.isPlaying)
            {
                this.SetupQualityLevel();
                this.InitFromSerializedData();
            }
        }

        /// <summary>
        /// Sets the quality level from the user configuration.
        /// </summary>
        public void SetupQualityLevel()
        {
            this.mCurrentQuality = ((XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config).TreeQuality;
        }

        public void EditorCreateFromString(string text)
        {
            // Null text keeps the current TreeData. Otherwise a new instance replaces it, and
            // nothing is rebuilt until InitFromSerializedData runs.
            if (text != null)
            {
                this.TreeData = ScriptableObject.CreateInstance<TreeData>();
                this.TreeData.InitializeFromString(text, true);
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public void Update()
        {
            // In the editor with ShowInEditor off, trees built earlier are destroyed once;
            // clearing the flag stops this from repeating.
            if (!UnityEngine.Application.isPlaying && !this.ShowInEditor)
            {
                if (this.mIsInitialized)
                {
                    this.RemoveTrees();
                    this.mIsInitialized = false;
                }
                return;
            }
            else if (!this.mIsInitialized)
            {
                // Failures in InitFromSerializedData return without setting mIsInitialized, so
                // this branch runs again every frame until it succeeds.
                this.SetupQualityLevel();
                if (this.Camera == null)
                {
                    // Only an unassigned Camera is looked up, by the object name CameraInternal;
                    // if no such object exists it stays null.
                    this.Camera = UnityEngine.GameObject.Find("CameraInternal");
                }
                this.InitFromSerializedData();
            }
            // Set on every call, including frames that did no other work.
            this.transform.hasChanged = true;
        }

        /// <summary>
        /// Removes all trees.
        /// </summary>
        public void RemoveTrees()
        {
            // DestroyImmediate removes the child at once, so index 0 is always the next one; every
            // child is destroyed, not only tree objects.
            while (this.transform.childCount > 0)
            {
                var t = this.transform.GetChild(0);
                GameObject.DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Reprojects the tree positions down onto the ground.
        /// </summary>
        public void ReprojectToGround()
        {
            // Only colliders added here go into createdMeshCollider, so existing MeshColliders
            // survive the cleanup below. Only enabled renderers contribute colliders.
            var createdMeshCollider = new List<Collider>();
            var colliders = new List<Collider>();
            if (this.GroundCollision != null)
            {
                foreach (var obj in this.GroundCollision)
                {
                    var renderers = obj.GetComponentsInChildren<MeshRenderer>().ToList();
                    foreach (var r in renderers)
                    {
                        if (r.enabled)
                        {
                            var c = r.gameObject.GetComponent<MeshCollider>();
                            if (c == null)
                            {
                                c = r.gameObject.AddComponent<MeshCollider>();
                                createdMeshCollider.Add(c);
                            }
                            colliders.Add(c);
                        }
                    }
                }
            }

            this.RemoveTrees();
            foreach (var ti in this.TreeData.TreeInstances)
            {
                foreach (var c in colliders)
                {
                    // The ray starts 100 units above the tree and is 200 long, so ground within
                    // 100 units above or below is found: a tree at y 10 tests from 110 down to
                    // -90. The first collider in list order that hits wins, not the nearest.
                    var ray = new Ray(ti.Position + Vector3.up * 100.0f, Vector3.down);
                    RaycastHit hit;
                    if (c.Raycast(ray, out hit, 200.0f))
                    {
                        // Positions are written into the TreeData instances, so the snap persists
                        // in the data the rebuild reads.
                        ti.Position = hit.point;
                        break;
                    }
                }
            }

            foreach (var c in createdMeshCollider)
            {
                GameObject.DestroyImmediate(c);
            }

            this.InitFromSerializedData();
        }

        /// <summary>
        /// Inits the instance based on the tree data.
        /// </summary>
        public void InitFromSerializedData()
        {
            var repo = this.GetComponent<TreeRepo>();
            if (repo == null)
            {
                Utilities.AppGlobals.LogError("no tree repo component found, can not initialize tree system", null);
                return;
            }

            // Initialization is refused when Trees3D outnumbers TreesBillboard; these checks
            // return without setting mIsInitialized.
            if (repo.Trees3D.Count > repo.TreesBillboard.Count)
            {
                Utilities.AppGlobals.LogError("tree repo has more 3d than billboard trees, can not initialize tree system", null);
                return;
            }

            if (this.TreeData == null)
            {
                Utilities.AppGlobals.LogError("tree data object is null, can not initialize tree system", null);
                return;
            }

            this.RemoveTrees();

            // The old children are already gone here, so at OFF the system ends up empty but
            // counted as initialized.
            if (this.mCurrentQuality == TreeQuality.OFF)
            {
                this.mIsInitialized = true;
                return;
            }

            var treeTypes = repo.GetTreePairsFromBillboards();
            var treeCount = treeTypes.Count;

            // Without tree types there is nothing to build; as at OFF quality the system is marked
            // initialized with no children.
            if (treeCount == 0)
            {
                this.mIsInitialized = true;
                return;
            }

            // A positive MaxTreeTypes caps the number of types used, while 0 or less keeps all;
            // with 5 types and a cap of 3, the first 3 are built.
            if (this.MaxTreeTypes > 0)
            {
                treeCount = System.Math.Min(this.MaxTreeTypes, treeCount);
            }
            var treeMeshes = new List<TreeMesh>();
            TreeShadows treeShadows = null;

            if (this.CreateShadows)
            {
                // Shadows are built only when CreateShadows is set and quality is HIGH; at LOW
                // treeShadows stays null.
                if (this.mCurrentQuality == TreeQuality.HIGH)
                {
                    var go = new GameObject();
                    go.transform.parent = this.transform;
                    go.name = "Shadows";
                    var mr = go.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
                    mr.receiveShadows = false;
                    go.AddComponent(typeof(MeshFilter));
                    treeShadows = go.AddComponent(typeof(TreeShadows)) as TreeShadows;
                    treeShadows.Camera = this.Camera;
                    treeShadows.UseGlobalBlendDistances = true;
                }
            }

            int i = 0;
            for (i = 0; i < treeCount; i++)
            {
                var treeData = treeTypes[i];
                var go = new GameObject();
                go.transform.parent = this.transform;
                go.name = "TreeMesh_" + treeData.Billboard.name;
                var mr = go.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
                mr.receiveShadows = false;
                go.AddComponent(typeof(MeshFilter));
                var tm = go.AddComponent(typeof(TreeMesh)) as TreeMesh;
                treeMeshes.Add(tm);
                if (tm != null)
                {
                    tm.Camera = this.Camera;
                    tm.UseGlobalBlendDistances = true;

                    // Without a prefab, PrefabMesh is left as it was; the billboard material is
                    // assigned either way.
                    if (treeData.Prefab != null)
                    {
                        tm.PrefabMesh = treeData.Prefab;
                    }
                    mr.sharedMaterial = treeData.Billboard;
                }
                else
                {
                    Utilities.AppGlobals.LogError("treemesh is null", null);
                }
            }

            var meshIndex = 0;
            foreach (var ti in this.TreeData.TreeInstances)
            {
                // Tilt is dropped and only the yaw (in degrees) is kept. The stored instance is
                // overwritten with the upright rotation.
                var euler = ti.Rotation.eulerAngles;
                ti.Rotation = Quaternion.AngleAxis(euler.y, Vector3.up);

                // The mesh and the shadows each get their own copy of the instance, so changes
                // made by one reach neither the other nor the TreeData.
                treeMeshes[meshIndex].AddTreeData(new TreeSystem.TreeInstance(ti));
                if (treeShadows)
                {
                    treeShadows.AddTreeData(new TreeSystem.TreeInstance(ti));
                }
                // treeCount is at least 1 here, so the modulo below never divides by zero.
                meshIndex++;
                // Instances are dealt round robin. With 3 meshes, instance 4 goes to mesh 0.
                meshIndex = meshIndex % treeMeshes.Count;
            }

            foreach (var tm in treeMeshes)
            {
                // Only HIGH and LOW reach this loop, since OFF returned earlier.
                if (this.mCurrentQuality == TreeQuality.HIGH)
                {
                    // Keep density as is
                    tm.Density = this.Density;
                }
                else if (this.mCurrentQuality == TreeQuality.LOW)
                {
                    // Reduce density by 50 percent
                    tm.Density = this.Density * 0.5f;
                }

                if (this.GroundCollision != null)
                {
                    tm.GroundCollision = this.GroundCollision;
                }

                tm.CreateTreeMesh(this.DefaultScale);
                tm.gameObject.transform.hasChanged = true;
            }

            // Shadows use the full Density, since they exist only at HIGH.
            if (treeShadows != null && this.CreateShadows)
            {
                treeShadows.Density = this.Density;
                treeShadows.GroundCollision = this.GroundCollision;
                treeShadows.CreateShadows();
            }

            this.mIsInitialized = true;
        }

        /// <summary>
        /// Read from the user config: OFF builds nothing, LOW halves density, and HIGH adds
        /// shadows.
        /// </summary>
        public enum TreeQuality
        {
            OFF,
            LOW,
            HIGH
        }

        /// <summary>
        /// Used as data container for single tree instances to be handled by the TreeSystem
        /// </summary>
        public class TreeInstance
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
            public GameObject Mesh;
            public Color Shade;
            public float Priority;
            public bool Visible;

            /// <summary>
            /// Copies the data fields; Mesh starts null and Visible starts true.
            /// </summary>
            public TreeInstance(TreeData.TreeInstance ti)
            {
                this.Position = ti.Position;
                this.Rotation = ti.Rotation;
                this.Scale = ti.Scale;
                this.Mesh = null;
                this.Shade = ti.Shade;
                this.Priority = ti.Priority;
                this.Visible = true;
            }
        }
    }
}
