// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A bundle is a folder under data/: its files are its assets, named by file name without extension.</summary>
    public sealed class AssetBundle : Object
    {
        private readonly string folder;
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        private AssetBundle(string folder)
        {
            this.folder = folder;
            this.name = Path.GetFileName(folder.TrimEnd('/', '\\'));
        }

        /// <summary>The bundle at path (a folder, absolute or under data/), or null if there is none.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.IsPathRooted(path) ? path : Path.Combine(Application.dataPath, path);
            // A path naming a file, not a folder, gives null here, unlike Unity, which loads a
            // bundle archive from a file.
            if (!Directory.Exists(full))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle(full);
        }

        private string FindAsset(string assetName)
        {
            string direct = Resources.FindFile(this.folder, assetName);
            if (direct != null)
                return direct;
            string name = Path.GetFileNameWithoutExtension(assetName);
            return Directory.GetFiles(this.folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        public Object LoadAsset(string assetName, Type type)
        {
            string file = this.FindAsset(assetName);
            if (file == null)
                return null;
            string key = file + "|" + type.FullName;
            Object asset;
            if (this.loaded.TryGetValue(key, out asset) && asset != null)
                return asset;
            asset = AssetFile.Load(file, assetName, type);
            if (asset != null)
                this.loaded[key] = asset;
            return asset;
        }

        public Object LoadAsset(string assetName)
        {
            return this.LoadAsset(assetName, typeof(Object));
        }

        public Object[] LoadAllAssets()
        {
            return Directory.GetFiles(this.folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => this.LoadAsset(f.Substring(this.folder.Length).TrimStart('/', '\\'), typeof(Object)))
                .Where(a => a != null).ToArray();
        }
    }
}
