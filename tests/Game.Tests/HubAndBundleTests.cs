using System;
using System.Collections.Generic;
using System.Reflection;
using Caching;
using Nullables;
using Timing;
using Utilities;
using Xunit;

public class HubAndBundleTests
{
    // TimingHub: its views follow its lists; the first cooldown answers IsFirstReady; enabling all
    // restarts the cooldowns that are not ready and keeps the ready ones.
    [Fact]
    public void EnablingAllRestartsTheCooldownsThatAreNotReady()
    {
        TimingHub hub = new TimingHub();
        Assert.Throws<ArgumentOutOfRangeException>(() => hub.IsFirstReady());
        List<CooldownTimer> timers = (List<CooldownTimer>)typeof(TimingHub).GetField("CooldownTimers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hub);
        CooldownTimer ready = new CooldownTimer(1.0) { Elapsed = 1.5 }, cooling = new CooldownTimer(2.0) { Elapsed = 1.5 };
        timers.Add(ready);
        timers.Add(cooling);
        Assert.Equal(new[] { ready, cooling }, hub.GetCooldownTimers());
        Assert.True(hub.IsFirstReady());
        hub.SetAllEnabled(false);
        Assert.False(hub.IsFirstReady());
        hub.SetAllEnabled(true);
        Assert.True(hub.IsFirstReady());
        Assert.Equal(0.0, cooling.Elapsed);
        Assert.Equal(1.5, ready.Elapsed);
    }

    // Bundles section: the config lists the game's bundles; a bundle is found by id and platform,
    // also in a protobuf copy, which keeps the bundle's kind.
    [Fact]
    public void BundlesSectionFindsTheGamesBundlesByIdAndPlatform()
    {
        using (GameHost host = new GameHost())
        {
            host.Reach<StateInitApplication>();
            XmlAppSectionBundles section = ConfigLoader.GetDocument<XmlAppSectionBundles>();
            Assert.IsType<XmlAppAssetBundle>(section.GetBundle(MagicBuildTarget.Android, "Gui"));
            Assert.Null(section.GetBundle(MagicBuildTarget.Android, "Track01"));
            XmlAppBundle copy = AppGlobals.ProtoCopy(section).GetBundle(MagicBuildTarget.Android, "Fonts");
            Assert.IsType<XmlAppAssetBundle>(copy);
            Assert.Equal(new[] { MagicBuildTarget.Android }, copy.Platforms);
        }
    }
}
