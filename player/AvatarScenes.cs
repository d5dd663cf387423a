// Placeholder scenes of the avatar preview (engine scenes are not written): "OptionsAvatar", the stage with its
// camera, and "Skier", the skier model that the avatar screen clones, carrying the components the code looks up,
// blank textures and no meshes. The item counts come from the edition's free avatar items.
using System.Collections.Generic;
using Cameras;
using CustomAvatar;
using UnityEngine;

public static class AvatarScenes
{
    /// <summary>
    /// Layer number given to the stage; Child copies each parent's layer, so every object under
    /// "OptionsAvatar" ends up on layer 8, while the "Skier" scene's objects keep the default
    /// layer.
    /// </summary>
    private const int PreviewLayer = 8;

    /// <summary>
    /// Pairs each scene name with the method that builds its objects; nothing is built until the
    /// host asks for that scene.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("OptionsAvatar", BuildStage);
        EngineHost.RegisterScene("Skier", BuildSkier);
    }

    private static void BuildStage()
    {
        GameObject stage = new GameObject("OptionsAvatar");
        stage.layer = PreviewLayer;
        Child(stage, "OptionsAvatarCamera").AddComponent<Camera>();
        Child(stage, "OptionsAvatarLight").AddComponent<Light>();
        Child(stage, "SkierPosition");
        Child(stage, "SkierPlane").SetActive(false);
    }

    private static void BuildSkier()
    {
        GameObject scene = new GameObject("SkierScene");
        Child(scene, "Camera").AddComponent<Camera>();
        Child(scene, "Light").AddComponent<Light>();
        BuildSkierModel(scene);
    }

    /// <summary>The "SkierModel" below parent (a race level's skier can be the same).</summary>
    public static GameObject BuildSkierModel(GameObject parent)
    {
        // The cast requires the edition to be an XmlGameEdition; when it has no FreeAvatarItems, a
        // new XmlGameFreeAvatarItems supplies the counts instead.
        XmlGameFreeAvatarItems items = ((XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition).FreeAvatarItems ?? new XmlGameFreeAvatarItems();
        GameObject model = Child(parent, "SkierModel");
        Material body = new Material(Shader.Find("Dynamic Dress Shader"));
        body.name = "SkierBody";
        body.SetColor("_Color", Color.white);
        body.SetColor("_SecColor", Color.white);
        model.AddComponent<MeshRenderer>().sharedMaterial = body;
        // The switcher is given the one body material four times.
        model.AddComponent<MaterialSwitcher>().Materials = new[] { body, body, body, body };
        List<Texture2D> dresses = Textures("Dress", items.DressCount);
        // Reading dresses[0] requires DressCount to be at least 1, or this index throws.
        body.SetTexture("_MainTex", dresses[0]);
        model.AddComponent<SkierDressCustomizer>().ColorblendTextures = dresses;
        // Must come before the Feature calls, which look this component up with GetComponent.
        AvatarCustomizer customizer = model.AddComponent<AvatarCustomizer>();
        // Only this feature is added without a texture switcher.
        customizer.AvatarFeatures.Add(new AvatarFeature { Id = FeatureId.StartingNumber });
        Feature(model, body, FeatureId.Helmet, items.HelmetCount);
        Feature(model, body, FeatureId.Boots, items.BootsCount);
        Feature(model, body, FeatureId.Gloves, items.GlovesCount);
        Feature(model, body, FeatureId.SkiSticksBindings, items.SkiSticksBindingsCount);
        Feature(model, body, FeatureId.Goggles, items.GogglesCount);
        // One variant for each skin tone and gender pair; for example, 3 tones and 2 genders give
        // 6 textures.
        Feature(model, body, FeatureId.SkinTone, items.SkinToneCount * items.GenderCount);
        Feature(model, body, FeatureId.Jersey, 6);
        model.AddComponent<FeatureMapModulator>();
        GameObject skier = Child(model, "Skier");
        skier.AddComponent<Animation>().AddClip(new AnimationClip(), "finish_win");
        skier.AddComponent<SkierStartingNumber>();
        // The Male and Female children are empty transforms that serve as the setup's two models.
        model.AddComponent<SkierSetup>().Models = new[] { Child(model, "Male").transform, Child(model, "Female").transform };
        return model;
    }

    /// <summary>A feature whose variants are blank textures that its switcher puts into the body's "_(Id)Tex".</summary>
    private static void Feature(GameObject model, Material body, FeatureId id, int count)
    {
        // Each call adds a further AvatarFeatureTextureSwitcher to the same model, so the model
        // ends with one switcher per feature added here.
        model.GetComponent<AvatarCustomizer>().AvatarFeatures.Add(new AvatarFeature { Id = id });
        AvatarFeatureTextureSwitcher switcher = model.AddComponent<AvatarFeatureTextureSwitcher>();
        switcher.Id = id;
        // Enum ToString gives the member name, so FeatureId.Helmet becomes "_HelmetTex".
        switcher.PropertyName = "_" + id + "Tex";
        switcher.Textures = new List<Texture>(Textures(id.ToString(), count).ToArray());
        // The first variant is both the original and the texture set on the body, which requires
        // count to be at least 1.
        switcher.OriginalTexture = switcher.Textures[0];
        body.SetTexture(switcher.PropertyName, switcher.OriginalTexture);
    }

    private static List<Texture2D> Textures(string name, int count)
    {
        List<Texture2D> textures = new List<Texture2D>();
        for (int i = 0; i < count; i++)
        {
            // Each texture is a blank 16×16 named "name/index", for example "Helmet/0"; a count of
            // zero gives an empty list.
            Texture2D texture = new Texture2D(16, 16);
            texture.name = name + "/" + i;
            textures.Add(texture);
        }
        return textures;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // Copying the layer is what puts the whole stage subtree on the preview layer.
        child.layer = parent.layer;
        child.transform.parent = parent.transform;
        return child;
    }
}
