using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProfileTests
{
    private static EngineHost.DrawItem Drawn(string text)
    {
        return EngineHost.Screen.LastOrDefault(item => item.Text == text);
    }

    private static void StartAtMainMenu(GameHost host)
    {
        host.Reach<StateGameMenuMain>();
        Assert.True(host.RunUntil(() => ControlNode.Instance.LoadingPhase == LoadingPhase.FINISHED && Drawn("Credits") != null), EngineHost.ScreenText());
    }

    // Job 5: a volume slider stores and applies the volume; another language is stored, the screen
    // redraws in it and the next start keeps it.
    [Fact]
    public void OptionsStoreVolumeAndLanguage()
    {
        using (GameHost host = new GameHost())
        {
            StartAtMainMenu(host);
            State.FetchOrCreate<StateGameMenuMain>().PushState<StateGameOptions>();
            EngineHost.RunFrame();
            Rect slider = EngineHost.Screen.First(item => item.Kind.Contains("Slider")).Rect;
            EngineHost.Click(slider.x + slider.width / 4f, slider.y + slider.height / 2f);
            Assert.InRange(AudioListener.volume, 0.2f, 0.3f);
            Assert.True(EngineHost.Press("Deutsch"));
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("Lautstärke"));
            string saved = File.ReadAllText(Directory.GetFiles(host.Save, "UserConfig.xml", SearchOption.AllDirectories).Single());
            Assert.Contains("Language=\"de\"", saved);

            host.Start();
            StartAtMainMenu(host);
            Assert.InRange(AudioListener.volume, 0.2f, 0.3f);
            State.FetchOrCreate<StateGameMenuMain>().PushState<StateGameOptions>();
            EngineHost.RunFrame();
            Assert.NotNull(Drawn("Steuerung"));
        }
    }
}
