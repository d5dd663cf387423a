using System;
using Utilities;

public class StateGameInitLoadBase : StateInitLoad
{
  public StateGameInitLoadBase() {}
  
  public override void OnStart()
  {
    base.OnStart();

    // Profile, offline profile and user config managers are added after the base startup has run.
    ControlNode.Instance.AddChild(State.FetchOrCreate<ProfileManager>());
    ControlNode.Instance.AddChild(State.FetchOrCreate<OfflineProfileManager>());
    ControlNode.Instance.AddChild(State.FetchOrCreate<UserConfigManager>());
  }
  
  protected override void OnAssetLoadFailed(string bundleName)
  {
    // A missing ad bundle is only a warning and goes to IgnoreFailedBundle; any other failed
    // bundle takes the base failure path.
    if (bundleName.StartsWith("Ads_"))
    {
      AppGlobals.TraceWarningMessage("could not load adbundle " + bundleName, null);
      IgnoreFailedBundle(bundleName);
    }
    else
    {
      base.OnAssetLoadFailed(bundleName);
    }
  }
}
