using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Utilities;

/// <summary>
/// Answers the states' load requests from the bundle folders data/Bundles/&lt;id&gt;, one bundle a
/// frame, and counts the progress. A missing folder, or a bundle the settings' GsSimulateInvalidBundles
/// names, fails. Assets are then found in the loaded bundles by their path.
/// </summary>
public class AssetBundleManager : State
{
    private class LoadRequest
    {
        public string BundleName;
        public readonly List<State> Owners = new List<State>();
        public int Bytes;
        public int Assets;
    }

    private readonly List<LoadRequest> queue = new List<LoadRequest>();

    private readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

    private readonly List<KeyValuePair<MagicBehaviour, Object>> handedOut = new List<KeyValuePair<MagicBehaviour, Object>>();

    private int bytesLoaded;

    private int bytesTotal;

    private int assetsLoaded;

    private int assetsTotal;

    public static string BundleFolder(string bundleName)
    {
        return Path.Combine(Path.Combine(Application.streamingAssetsPath, "Bundles"), bundleName);
    }

    public bool IsBusy()
    {
        return this.queue.Count > 0;
    }

    /// <summary>
    /// Queues bundleName for owner; a new batch restarts the progress counts.
    /// </summary>
    public void Request(State owner, string bundleName)
    {
        if (this.queue.Count == 0)
        {
            this.bytesLoaded = this.bytesTotal = this.assetsLoaded = this.assetsTotal = 0;
        }
        LoadRequest request = this.queue.Find(r => r.BundleName == bundleName);
        if (request == null)
        {
            request = new LoadRequest { BundleName = bundleName };
            string folder = BundleFolder(bundleName);
            if (!this.bundles.ContainsKey(bundleName) && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    request.Bytes += (int)new FileInfo(file).Length;
                    request.Assets++;
                }
            }
            this.bytesTotal += request.Bytes;
            this.assetsTotal += request.Assets;
            this.queue.Add(request);
        }
        if (!request.Owners.Contains(owner))
        {
            request.Owners.Add(owner);
        }
        this.LoadingPhase = LoadingPhase.BUNDLES;
    }

    /// <summary>
    /// Bytes and assets loaded so far of the current batch, and their totals.
    /// </summary>
    public void GetManagerState(out int curLoading, out int targetLoading, out int curAssets, out int targetAssets)
    {
        curLoading = this.bytesLoaded;
        targetLoading = this.bytesTotal;
        curAssets = this.assetsLoaded;
        targetAssets = this.assetsTotal;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (this.queue.Count == 0)
        {
            return;
        }
        LoadRequest request = this.queue[0];
        this.queue.RemoveAt(0);
        bool loaded = this.bundles.ContainsKey(request.BundleName) || this.LoadBundle(request);
        foreach (State owner in request.Owners)
        {
            if (loaded)
            {
                owner.OnBundleLoaded(request.BundleName);
            }
            else
            {
                owner.OnBundleFailed(request.BundleName);
            }
        }
    }

    private bool LoadBundle(LoadRequest request)
    {
        if (AppGlobals.SimulatedInvalidBundles != null && System.Array.IndexOf(AppGlobals.SimulatedInvalidBundles, request.BundleName) >= 0)
        {
            AppGlobals.LogErrorCategory(LogCat.STREAMING, "AssetBundleManager: bundle '" + request.BundleName + "' is simulated invalid");
            return false;
        }
        if (!Directory.Exists(BundleFolder(request.BundleName)))
        {
            AppGlobals.LogErrorCategory(LogCat.STREAMING, "AssetBundleManager: bundle '" + request.BundleName + "' not found at " + BundleFolder(request.BundleName));
            return false;
        }
        this.bundles[request.BundleName] = AssetBundle.LoadFromFile(BundleFolder(request.BundleName));
        this.bytesLoaded += request.Bytes;
        this.assetsLoaded += request.Assets;
        Debug.Log("AssetBundleManager: loaded bundle '" + request.BundleName + "'");
        return true;
    }

    /// <summary>
    /// The texts of the loaded bundle's text assets, in file order; none if it is not loaded.
    /// </summary>
    public static List<string> GetTextAssets(string bundleName)
    {
        List<string> texts = new List<string>();
        AssetBundle bundle;
        if (State.FetchOrCreate<AssetBundleManager>().bundles.TryGetValue(bundleName, out bundle))
        {
            foreach (Object asset in bundle.LoadAllAssets())
            {
                TextAsset text = asset as TextAsset;
                if (text != null)
                {
                    texts.Add(text.text);
                }
            }
        }
        return texts;
    }

    /// <summary>
    /// The asset at assetPath from the loaded bundles, or null (logged unless optional).
    /// </summary>
    public static Object LoadAsset(MagicBehaviour owner, string assetPath, bool optional = false)
    {
        AssetBundleManager manager = State.FetchOrCreate<AssetBundleManager>();
        foreach (AssetBundle bundle in manager.bundles.Values)
        {
            Object asset = bundle.LoadAsset(assetPath);
            if (asset != null)
            {
                KeyValuePair<MagicBehaviour, Object> given = new KeyValuePair<MagicBehaviour, Object>(owner, asset);
                if (!manager.handedOut.Contains(given))
                {
                    manager.handedOut.Add(given);
                }
                return asset;
            }
        }
        if (!optional)
        {
            AppGlobals.LogError("AssetBundleManager: no loaded bundle holds '" + assetPath + "'", owner);
        }
        return null;
    }

    /// <summary>
    /// Releases the assets LoadAsset gave to states that are closed by now and to no one else
    /// (loaded again when asked for again).
    /// </summary>
    public static void ReleaseUnusedAssets()
    {
        AssetBundleManager manager = State.FetchOrCreate<AssetBundleManager>();
        foreach (KeyValuePair<MagicBehaviour, Object> given in manager.handedOut.ToArray())
        {
            ControlNode owner = given.Key as ControlNode;
            if (owner != null && !owner.IsAttached())
            {
                manager.handedOut.Remove(given);
                if (!manager.handedOut.Exists(other => other.Value == given.Value))
                {
                    Object.Destroy(given.Value);
                }
            }
        }
    }
}
