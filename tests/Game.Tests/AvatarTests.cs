using System.Linq;
using Appearance;
using CustomAvatar;
using RaceControls;
using UnityEngine;
using Xunit;

public class AvatarTests
{
    /// <summary>
    /// The last screen item whose text matches exactly, or null when none does. Later items win, so
    /// a label drawn twice yields its topmost copy.
    /// </summary>
    private static EngineHost.DrawItem Drawn(string text)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Text == text);
    }

    /// <summary>
    /// Maps a short path such as "Helmet/2" to the drawn texture
    /// "Gui/Textures/Avatar/Helmet/2.png", giving null when that picture is not on screen.
    /// </summary>
    private static EngineHost.DrawItem Picture(string path)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Texture == "Gui/Textures/Avatar/" + path + ".png");
    }

    /// <summary>
    /// Starts the game and, at the main menu, opens the avatar editor beside it as the menu bar opens
    /// its sub-menus (hiding the menu's content); frames run until the feature buttons show.
    /// </summary>
    private static StateGameAvatar OpenEditor(GameHost host)
    {
        StateGameMenuMain menu = GuiTests.StartAtMainMenu(host);
        menu.RootControl.IsVisible = false;
        StateGameAvatar avatar = State.FetchOrCreate<StateGameAvatar>();
        menu.Parent.AddChild(avatar);
        // The joined engine log is the failure message, so a run where the Helmet button never
        // shows still tells what happened.
        Assert.True(host.RunUntil(() => Drawn("Helmet") != null), string.Join("\n", EngineHost.Log));
        return avatar;
    }

    /// <summary>
    /// Opens a feature's chooser, waits for its pages to settle and taps the item with that picture.
    /// </summary>
    private static void Choose(string feature, string picture)
    {
        Assert.True(EngineHost.Press(feature), EngineHost.ScreenText());
        // Sixty frames are two seconds of game time at 1/30 s a frame, which gives the chooser's
        // pages time to slide into place before their rects are read.
        EngineHost.RunFrames(60);
        Rect r = Picture(picture).Rect;
        // Clicks the picture's centre. For example, a rect at x 100 with width 64 clicks at x 132.
        EngineHost.Click(r.x + r.width / 2f, r.y + r.height / 2f);
        EngineHost.RunFrames(3);
    }

    private static Material Body()
    {
        // The fourth material of the clone's MaterialSwitcher carries every feature texture and
        // dress colour that these tests check.
        return GameObject.Find("OptionsAvatarSkierModel").GetComponent<MaterialSwitcher>().Materials[3];
    }

    private static string Shown(string property)
    {
        // The texture name uses the same form as the picture paths, for example "Helmet/2", so the
        // two can be compared directly.
        return Body().GetTexture(property).name;
    }

    // Job 1: the spinner and the progress bar while the preview loads, then the feature buttons.
    [Fact]
    public void OpeningShowsTheSpinnerThenTheFeatureButtonsOverTheClonedModel()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuMain menu = GuiTests.StartAtMainMenu(host);
            StateGameAvatar avatar = State.FetchOrCreate<StateGameAvatar>();
            menu.Parent.AddChild(avatar);
            // The spinner must appear while the preview is still loading. The progress bar's width
            // is recorded so it can be checked to have grown by the time the buttons show.
            Assert.True(host.RunUntil(() => Picture("Spinner") != null, 5));
            float start = avatar.ImageProgress.Bounds.width;
            Assert.True(host.RunUntil(() => Drawn("Helmet") != null, 30));
            Assert.True(avatar.ImageProgress.Bounds.width > start);
            Assert.Null(Picture("Spinner"));
            foreach (string button in new[] { "Boots", "Gloves", "Poles", "Goggles", "Dress", "Number", "Skin", "Flag", "Randomize" })
            {
                Assert.NotNull(Drawn(button));
            }
            // The last three level loads, in order, must be the stage, the skier and InitScene.
            Assert.Equal(new[] { "OptionsAvatar", "Skier", "InitScene" }, EngineHost.LoadedLevels.Skip(EngineHost.LoadedLevels.Count - 3));
            GameObject clone = GameObject.Find("OptionsAvatarSkierModel");
            Assert.Equal("SkierPosition", clone.transform.parent.name);
            // Assert.Equal goes through Vector3.Equals, which compares components exactly here, so
            // the clone must sit precisely at its parent's origin.
            Assert.Equal(Vector3.zero, clone.transform.localPosition);
            Assert.True(clone.transform.Find("Skier").GetComponent<Animation>()["finish_win"].enabled);
            // While the editor is open, the scene's own camera and light are off and only the
            // editor's camera renders.
            Assert.False(GameObject.Find("Camera").GetComponent<Camera>().enabled);
            Assert.False(GameObject.Find("Light").GetComponent<Light>().enabled);
            Assert.True(GameObject.Find("OptionsAvatarCamera").GetComponent<Camera>().enabled);

            // Closing puts the cameras and lights back and removes the stage; opening again reuses the kept skier.
            avatar.Close();
            EngineHost.RunFrame();
            Assert.True(GameObject.Find("Camera").GetComponent<Camera>().enabled);
            Assert.True(GameObject.Find("Light").GetComponent<Light>().enabled);
            Assert.Null(GameObject.Find("OptionsAvatar"));
            menu.Parent.AddChild(avatar);
            Assert.True(host.RunUntil(() => Drawn("Helmet") != null, 30));
            // Reopening loads only the stage and InitScene, without Skier, because the cloned
            // skier from the first opening was kept.
            Assert.Equal(new[] { "OptionsAvatar", "InitScene" }, EngineHost.LoadedLevels.Skip(EngineHost.LoadedLevels.Count - 2));
            Assert.NotNull(GameObject.Find("OptionsAvatarSkierModel"));
        }
    }

    // Leaving before the preview has loaded keeps the saved appearance (nothing was loaded to save).
    [Fact]
    public void ClosingBeforeThePreviewLoadedKeepsTheSavedAppearance()
    {
        using (GameHost host = new GameHost())
        {
            StateGameMenuMain menu = GuiTests.StartAtMainMenu(host);
            string saved = State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.ToString();
            StateGameAvatar avatar = State.FetchOrCreate<StateGameAvatar>();
            menu.Parent.AddChild(avatar);
            // Two frames are too few for the preview to load, so the close happens mid-load and
            // the profile text must be unchanged.
            EngineHost.RunFrames(2);
            avatar.Close();
            EngineHost.RunFrame();
            Assert.Equal(saved, State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.ToString());
        }
    }

    // Job 2: a chosen item shows on the model; OK keeps it (in the profile), Cancel puts the previous one back.
    [Fact]
    public void ChosenItemShowsOnTheModelOkKeepsItCancelRestores()
    {
        using (GameHost host = new GameHost())
        {
            OpenEditor(host);
            int before = AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Helmet);
            // Picks a different one of the four helmets, wrapping around: a current index of 3
            // gives 0.
            int chosen = (before + 1) % 4;
            Choose("Helmet", "Helmet/" + chosen);
            Assert.Equal("Helmet/" + chosen, Shown("_HelmetTex"));
            // Choosing only previews the helmet on the model; the preference changes only after
            // OK.
            Assert.Equal(before, AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Helmet));
            Assert.True(EngineHost.Press("OK"));
            EngineHost.RunFrames(2);
            Assert.Equal(chosen, AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Helmet));
            Assert.NotNull(Picture("Helmet/" + chosen));

            Choose("Helmet", "Helmet/" + ((chosen + 1) % 4));
            Assert.Equal("Helmet/" + ((chosen + 1) % 4), Shown("_HelmetTex"));
            Assert.True(EngineHost.Press("Cancel"));
            EngineHost.RunFrames(2);
            // Cancel puts the OK'd helmet back on the model and leaves the preference at it.
            Assert.Equal("Helmet/" + chosen, Shown("_HelmetTex"));
            Assert.Equal(chosen, AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Helmet));
            Assert.NotNull(Drawn("Dress"));

            // The dress has three pages: the arrow swipes to the next, up to the last.
            Assert.True(EngineHost.Press("Dress"));
            // Two presses of ">" move from the first page to the third. That page shows Dress/10
            // and no longer shows Dress/0.
            for (int page = 0; page < 2; page++)
            {
                EngineHost.RunFrames(60);
                Assert.True(EngineHost.Press(">"));
            }
            EngineHost.RunFrames(60);
            Assert.NotNull(Picture("Dress/10"));
            Assert.Null(Picture("Dress/0"));
        }
    }

    // Job 3: dress colours from the wheel and the brightness slider, skin tone and gender, starting number and jersey.
    [Fact]
    public void DressColoursSkinToneAndStartingNumber()
    {
        using (GameHost host = new GameHost())
        {
            // A patterned dress (dresses 9 and 10 have no colours to choose).
            host.Reach<StateGameMenuMain>();
            // Set before the editor opens, so the preview starts with dress 0, which has colours
            // to choose.
            AvatarPreferences.GetInstance().SetFeatureIndex(FeatureId.Dress, 0);
            StateGameAvatar avatar = OpenEditor(host);
            Color first = Body().GetColor("_Color");
            Assert.True(EngineHost.Press("Dress"));
            EngineHost.RunFrames(60);
            Assert.True(EngineHost.Press("Colour 2"));
            Rect wheel = avatar.ImageColorWheel.Bounds;
            // A click near the wheel's right edge at mid height picks a hue whose red exceeds
            // green and blue. A click at the slider's left end drops brightness so the brightest
            // channel lands between 0.09 and 0.11.
            EngineHost.Click(wheel.xMax - 4f, wheel.y + wheel.height / 2f);
            Rect slider = avatar.SliderBrightness.Bounds;
            EngineHost.Click(slider.x + 1f, slider.y + slider.height / 2f);
            EngineHost.RunFrames(2);
            Color second = Body().GetColor("_SecColor");
            // Only the second dress colour changes; the first keeps the value read before the
            // edit.
            Assert.Equal(first, Body().GetColor("_Color"));
            Assert.InRange(Mathf.Max(second.r, Mathf.Max(second.g, second.b)), 0.09f, 0.11f);
            Assert.True(second.r > second.g && second.r > second.b, second.ToString());
            Assert.True(EngineHost.Press("OK"));
            EngineHost.RunFrames(2);
            // OK stores the colour in the profile under "DressColor2", in the text form
            // XmlProfile.ColorToString gives.
            Assert.Equal(Magic.Game.Common.Profile.XmlProfile.ColorToString(second), State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings["DressColor2"]);

            Assert.True(EngineHost.Press("Skin"));
            EngineHost.RunFrames(60);
            Assert.True(EngineHost.Press("Female"));
            EngineHost.RunFrames(3);
            GameObject clone = GameObject.Find("OptionsAvatarSkierModel");
            Assert.True(clone.transform.Find("Female").gameObject.activeSelf);
            Assert.False(clone.transform.Find("Male").gameObject.activeSelf);
            int tone = AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.SkinTone);
            // The female skin textures take the odd indices: tone 2 shows "SkinTone/5".
            Assert.Equal("SkinTone/" + (tone * 2 + 1), Shown("_SkinToneTex"));
            Assert.True(EngineHost.Press("OK"));

            EngineHost.RunFrames(2);
            Assert.True(EngineHost.Press("Number"));
            EngineHost.RunFrames(2);
            slider = avatar.SliderStartingNumber.Bounds;
            // From the slider's low end, "-" leaves the number at 1, so the label never drops
            // below it.
            EngineHost.Click(slider.x + 1f, slider.y + slider.height / 2f);
            Assert.True(EngineHost.Press("-"));
            Assert.Equal("1", avatar.LabelStartingNumber.Text);
            EngineHost.Click(slider.xMax - 1f, slider.y + slider.height / 2f);
            Assert.True(EngineHost.Press("+"));
            Assert.True(EngineHost.Press("-"));
            // From the slider's high end, "+" then "-" must land at 98.
            Assert.Equal("98", avatar.LabelStartingNumber.Text);
            int jersey = AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Jersey);
            Assert.True(EngineHost.Press("Jersey"));
            // One press of Jersey moves to the next of six jerseys, wrapping from 5 to 0. The
            // first drawn item whose texture mentions Jersey must show it.
            Assert.Equal("Gui/Textures/Avatar/Jersey/" + ((jersey + 1) % 6) + ".png", EngineHost.Screen.First(item => item.Texture != null && item.Texture.Contains("Jersey")).Texture);
            Assert.True(EngineHost.Press("OK"));
            // Twenty frames give OK time to pass the number on to the SkierStartingNumber
            // component of the model.
            EngineHost.RunFrames(20);
            Assert.Equal(98, clone.GetComponentInChildren<Cameras.SkierStartingNumber>().ShownNumber);
            Assert.Equal(98, AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.StartingNumber));
            Assert.Equal((jersey + 1) % 6, AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Jersey));
        }
    }

    // Job 4: Randomize changes the whole appearance, or, with a feature open, only that feature.
    [Fact]
    public void RandomizeChangesEverythingOrOnlyTheOpenFeature()
    {
        using (GameHost host = new GameHost())
        {
            OpenEditor(host);
            string before = State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.ToString();
            Assert.True(EngineHost.Press("Randomize"));
            EngineHost.RunFrames(2);
            Assert.NotEqual(before, State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.ToString());
            // A full randomize picks two different dress colours.
            Assert.NotEqual(Body().GetColor("_Color"), Body().GetColor("_SecColor"));

            Assert.True(EngineHost.Press("Boots"));
            EngineHost.RunFrames(2);
            string helmet = Shown("_HelmetTex"), boots = Shown("_BootsTex"), gloves = Shown("_GlovesTex");
            Color colour = Body().GetColor("_Color");
            // A randomize may pick the same boots again, so it retries up to 20 times. With Boots
            // open, only the boots texture may change; helmet, gloves and dress colour stay.
            for (int i = 0; i < 20 && Shown("_BootsTex") == boots; i++)
            {
                Assert.True(EngineHost.Press("Randomize"));
                EngineHost.RunFrames(2);
            }
            Assert.NotEqual(boots, Shown("_BootsTex"));
            Assert.Equal(helmet, Shown("_HelmetTex"));
            Assert.Equal(gloves, Shown("_GlovesTex"));
            Assert.Equal(colour, Body().GetColor("_Color"));
        }
    }

    // Job 5: the appearance is kept in the profile and read back at the next start; a flag sets the location.
    [Fact]
    public void AppearanceAndFlagAreSavedAndReadBackAtTheNextStart()
    {
        using (GameHost host = new GameHost())
        {
            OpenEditor(host);
            Choose("Flag", "Flag/de");
            Assert.True(EngineHost.Press("OK"));
            EngineHost.RunFrames(2);
            // OK on the "de" flag sets the player's Location to 3.
            Assert.Equal(3, State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Location);
            // The next of the three gloves, wrapping: index 2 gives 0.
            int gloves = (AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Gloves) + 1) % 3;
            Choose("Gloves", "Gloves/" + gloves);
            Assert.True(EngineHost.Press("OK"));
            EngineHost.RunFrames(2);
            string saved = State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.ToString();

            // Restarts the game on the same host, so the appearance and location must come back
            // from the saved profile.
            host.Start();
            OpenEditor(host);
            Assert.Equal(3, State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Location);
            Assert.Equal(saved, State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings.ToString());
            Assert.NotNull(Picture("Flag/de"));
            Assert.Equal("Gloves/" + gloves, Shown("_GlovesTex"));
        }
    }

    /// <summary>
    /// An avatar with a single Helmet feature and the given key textures. CollectSwitchers runs
    /// before it is returned, so ApplyAppearance can be called at once.
    /// </summary>
    private static AvatarCustomizer Customizer(params Texture2D[] keys)
    {
        GameObject avatar = new GameObject("Avatar");
        AvatarCustomizer customizer = avatar.AddComponent<AvatarCustomizer>();
        customizer.AvatarFeatures.Add(new AvatarFeature { Id = FeatureId.Helmet });
        customizer.TexturePairKeys.AddRange(keys);
        customizer.CollectSwitchers(avatar);
        return customizer;
    }

    /// <summary>
    /// Adds a one-pixel decal in the given colour as the patch's variation 0, placed at column left
    /// of the target texture.
    /// </summary>
    private static TexturePatch Patch(AvatarFeature feature, Texture2D target, int left, Color colour)
    {
        TexturePatch patch = feature.AddPatch();
        patch.AffectedTexture = target;
        patch.Left = left;
        Texture2D decal = new Texture2D(1, 1);
        decal.SetPixel(0, 0, colour);
        feature.SetPatchVariation(patch, 0, decal);
        return patch;
    }

    // Decals bake into the avatar's own copy of a key texture (past an empty key slot and a copy shared
    // through the cache); a removed decal goes; resized copies are filled and baked again.
    [Fact]
    public void PatchesBakeIntoTheCopiesOfTheKeyTextures()
    {
        using (new GameHost())
        {
            Texture2D own = new Texture2D(4, 4) { name = "Own" }, shared = new Texture2D(4, 4) { name = "Shared" };
            shared.SetPixel(0, 0, Color.green);
            // A first customizer applies the shared key once, which puts a copy holding the green
            // pixel into the cache that the second customizer meets.
            Customizer(shared).ApplyAppearance(new AvatarAppearance());
            // The null key comes first, so the copy of own is value 1 and the copy of shared is
            // value 2.
            AvatarCustomizer customizer = Customizer(null, own, shared);
            AvatarFeature feature = customizer.AvatarFeatures[0];
            Patch(feature, own, 1, Color.blue);
            TexturePatch removed = Patch(feature, own, 0, Color.red);
            customizer.ApplyAppearance(new AvatarAppearance());
            Texture2D copy = customizer.TexturePairValues[1];
            // The red decal at column 0 was added after the blue one and covers pixel (0, 0).
            Assert.Equal(Color.red, copy.GetPixel(0, 0));

            feature.RemovePatch(removed);
            customizer.ApplyAppearance(new AvatarAppearance());
            // Applying again after removing the red decal bakes from the key anew: pixel 0 is back
            // to white and the blue decal stays at column 1.
            Assert.Equal(Color.white, copy.GetPixel(0, 0));
            Assert.Equal(Color.blue, copy.GetPixel(1, 0));

            customizer.ReapplyAppearance();
            Assert.Equal(Color.blue, copy.GetPixel(1, 0));
            // Reapplying keeps the blue decal and leaves the shared copy's green pixel in place.
            Assert.Equal(Color.green, customizer.TexturePairValues[2].GetPixel(0, 0));
        }
    }

    // Merging the dress again gives the same texture: the customizer material keeps its colour mask.
    [Fact]
    public void MergingTheDressAgainReadsTheSameMask()
    {
        using (new GameHost())
        {
            GameObject dress = new GameObject("Dress");
            Material[] materials = { new Material(), new Material(), new Material(), new Material() };
            dress.AddComponent<MaterialSwitcher>().Materials = materials;
            Texture2D mask = new Texture2D(1, 1), clear = new Texture2D(1, 1);
            // A quarter-grey colour mask, with a fully transparent detail texture and shirt
            // texture so that neither adds anything.
            mask.SetPixel(0, 0, new Color(0.25f, 0.25f, 0.25f, 1f));
            clear.SetPixel(0, 0, new Color(0f, 0f, 0f, 0f));
            materials[3].SetTexture("_MainTex", mask);
            materials[3].SetTexture("_ColorDetailTex", clear);
            materials[3].SetTexture("_ShirtTex", clear);
            SkierDressCustomizer customizer = dress.AddComponent<SkierDressCustomizer>();
            customizer.Color0 = Color.red;
            customizer.Color1 = Color.blue;
            Color first = customizer.MergeTextures().GetPixel(0, 0);
            // Mask 0.25 weights Color0 by 0.25 and Color1 by 0.75: 0.25·red + 0.75·blue gives
            // (0.25, 0, 0.75) at full alpha.
            Assert.Equal(new Color(0.25f, 0f, 0.75f, 1f), first);
            // A second merge must read the same mask, so the first merge did not overwrite the
            // material's _MainTex.
            Assert.Equal(first, customizer.MergeTextures().GetPixel(0, 0));
        }
    }
}
