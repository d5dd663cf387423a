// The race levels: engine content, not written. Each track with physics data in
// data/Resources/Tracks/ gets a blank placeholder level of that name: the named objects with the
// components the race code looks up, empty meshes, and the track's crash map as the posMap0
// bitmap. The player registers them; the tests do the same.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class RaceLevel
{
    /// <summary>Registers a level for every track file under data/Resources/Tracks.</summary>
    public static void Register(string dataFolder)
    {
        string tracks = Path.Combine(dataFolder, "Resources", "Tracks");
        if (!Directory.Exists(tracks))
            return;
        foreach (string file in Directory.GetFiles(tracks, "*.txt"))
        {
            string name = Path.GetFileNameWithoutExtension(file);
            EngineHost.RegisterScene(name, () => Build(name));
        }
    }

    /// <summary>Builds the level; its root is "World".</summary>
    private static GameObject Build(string track)
    {
        // Built inactive and then switched on, so that Awake sees the fields set, as in a loaded scene.
        GameObject world = new GameObject("World");
        world.SetActive(false);
        GameObject camera = Child(world, "Camera");
        GameObject lens = Child(camera, "Lens");
        lens.AddComponent<Camera>();
        lens.AddComponent<MobileTiltCam>();
        camera.AddComponent<SmoothFollowGame>();
        camera.AddComponent<FirstPersonCam>();
        camera.AddComponent<SmoothLookAtGame>();
        foreach (string name in new[] { "StartHutCam", "EndCamera", "HudAds" })
            Child(world, name);
        // The start camera's intro: one clip of three seconds.
        Child(world, "StartCam").AddComponent<Animation>().AddClip(new AnimationClip { length = 3f }, "StartCam");
        GameObject beep = Child(world, "StartBeep");
        beep.AddComponent<AudioSource>();
        beep.AddComponent<ScriptSoundGroup>().SoundGroup = SoundGroupManager.SoundGroup.STARTBEEP;
        // The HUD's input view: the brake and throttle hints with their images.
        GameObject input = Child(Child(world, "Hud"), "Input");
        Child(Child(input, "InputBrake"), "Brake").AddComponent<GUITexture>();
        Child(Child(input, "InputThrottle"), "Throttle").AddComponent<GUITexture>();
        // The replay's: the speed buttons and the speed read-out.
        GameObject replay = Child(input, "Replay");
        Child(Child(replay, "ButtonSlower"), "Slower").AddComponent<GUITexture>();
        Child(Child(replay, "ButtonFaster"), "Faster").AddComponent<GUITexture>();
        GameObject speed = Child(replay, "ReplaySpeed");
        Child(speed, "Speed").AddComponent<GUITexture>();
        Child(speed, "SpeedText").AddComponent<GUIText>();
        Child(world, "ShadowBlobs (DecalMesh)").AddComponent<DecalMesh>().gameObject.AddComponent<MeshRenderer>();
        Child(world, "RacingLines (DecalMesh)").AddComponent<DecalMesh>().gameObject.AddComponent<MeshRenderer>();
        CrashMap(Child(world, "posMap0"), track);
        // The race's skier is the avatar's model (the avatar screen opened from the race clones it) with the race's parts.
        SkierModel(AvatarScenes.BuildSkierModel(world));
        SkierBase(Child(world, "SkierModel_Base"));
        world.SetActive(true);
        return world;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>The "crashmap minX minZ maxX maxZ columns rows" and "row" lines ('#' allowed) as the map's
    /// bitmap (alpha 1 allowed, 0 not) over a quad of that footprint.</summary>
    private static void CrashMap(GameObject map, string track)
    {
        TextAsset data = Resources.Load("Tracks/" + track) as TextAsset;
        if (data == null)
            return;
        float[] bounds = null;
        Texture2D bitmap = null;
        int row = 0;
        foreach (string line in data.text.Split('\n'))
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 7 && words[0] == "crashmap")
            {
                bounds = new float[6];
                for (int i = 0; i < 6; i++)
                    bounds[i] = float.Parse(words[i + 1], CultureInfo.InvariantCulture);
                bitmap = new Texture2D((int)bounds[4], (int)bounds[5]);
            }
            else if (words.Length == 2 && words[0] == "row" && bitmap != null)
            {
                // The map is read flipped on both axes, so column c and row r go to the mirrored pixel.
                for (int c = 0; c < words[1].Length; c++)
                    bitmap.SetPixel(bitmap.width - 1 - c, bitmap.height - 1 - row, new Color(1f, 1f, 1f, words[1][c] == '#' ? 1f : 0f));
                row++;
            }
        }
        if (bounds == null)
            return;
        Mesh quad = new Mesh();
        quad.vertices = new[] { new Vector3(bounds[0], 0f, bounds[1]), new Vector3(bounds[2], 0f, bounds[1]), new Vector3(bounds[2], 0f, bounds[3]), new Vector3(bounds[0], 0f, bounds[3]) };
        quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        map.AddComponent<MeshFilter>().sharedMesh = quad;
        FeatureMap feature = map.AddComponent<FeatureMap>();
        feature.Name = "CrashMap";
        feature.Bitmap = bitmap;
    }

    private static void SkierModel(GameObject model)
    {
        SkierSetup setup = model.GetComponent<SkierSetup>();
        GameObject rig = Child(model, "Rig");
        rig.transform.localPosition = new Vector3(0f, 1f, 0f);
        setup.SkierRig = rig.transform;
        setup.CamTargetRoot = Child(rig, "CamTargetRoot").transform;
        setup.LeftFoot = Child(rig, "LeftFoot").transform;
        setup.RightFoot = Child(rig, "RightFoot").transform;
        GameObject meshes = Child(model, "Meshes");
        LevelOfDetail lod = meshes.AddComponent<LevelOfDetail>();
        lod.Distances = new[] { 10f, 40f, 80f };
        for (int i = 0; i < 3; i++)
        {
            GameObject level = Child(meshes, "LOD" + i);
            level.AddComponent<SkinnedMeshRenderer>();
            lod.LodRoot.Add(level.transform);
        }
        setup.MeshesRoot = meshes.transform;
        setup.Models = new[] { meshes.transform };
        GameObject head = Child(rig, "Head");
        setup.RenderersToDisableForFirstPersonMode = new Renderer[] { head.AddComponent<MeshRenderer>() };
        GameObject animation = Child(rig, "Animation");
        Animation clips = animation.AddComponent<Animation>();
        for (int i = 10; i <= 156; i++)
            clips.AddClip(new AnimationClip(), i.ToString(CultureInfo.InvariantCulture));
        foreach (string name in new[] { "jump0", "jump1", "jump2", "start_prepare", "start", "bind_pose", "finish_win", "finish_loose" })
            clips.AddClip(new AnimationClip(), name);
        animation.AddComponent<MaterialSwitcher>();
        setup.SkierAnimationRoot = animation.transform;
        setup.ShadowBlobMaterial = new Material { name = "ShadowBlob" };
        GameObject blob = Child(model, "ShadowBlob");
        MaterialSwitcher blobMaterials = blob.AddComponent<MaterialSwitcher>();
        blobMaterials.OriginalMaterial = setup.ShadowBlobMaterial;
        blobMaterials.Materials = new[] { new Material(setup.ShadowBlobMaterial) };
        setup.ShadowBlobMaterialSwitcher = blob;
        blob.AddComponent<MeshRenderer>().sharedMaterial = setup.ShadowBlobMaterial;
        blob.AddComponent<ShadowBlobCaster>().Source = rig.transform;
        setup.SkierSnowParticles = new[] { Child(model, "Snow").AddComponent<ParticleEmitter>() };
        setup.SkierLargeSnowParticles = new[] { Child(model, "Spray").AddComponent<ParticleEmitter>() };
        Child(model, "RacingLine").AddComponent<RacingLine>();
        Child(model, "Tracks").AddComponent<SkierTracks>();
        GameObject pelvis = Child(rig, "Pelvis");
        pelvis.AddComponent<Rigidbody>();
        pelvis.AddComponent<Collider>().enabled = false;
    }

    private static void SkierBase(GameObject skierBase)
    {
        SkierBaseSetup setup = skierBase.AddComponent<SkierBaseSetup>();
        setup.CamTarget = Child(skierBase, "CamTarget").transform;
        setup.SkierMountPoint = Child(skierBase, "Mount").transform;
        setup.SoundBaseNode = Child(skierBase, "Sound").transform;
        setup.SoundFlagHit = Child(skierBase, "SoundFlagHit").transform;
        GameObject ghost = Child(skierBase, "Ghost");
        ghost.AddComponent<MeshRenderer>();
        MaterialSwitcher materials = ghost.AddComponent<MaterialSwitcher>();
        materials.Materials = new[] { new Material { name = "Opaque" }, new Material { name = "Transparent", color = Color.white } };
        ghost.AddComponent<GhostAlphaBlender>();
    }
}
