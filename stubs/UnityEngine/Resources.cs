// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Assets read from data/Resources/: text files as TextAsset, images as blank placeholder textures.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        private static string Root
        {
            get { return Path.Combine(Application.dataPath ?? string.Empty, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>The asset at path (no extension) of the type, the same object on each call; null if none.</summary>
        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset != null)
                return asset;
            asset = AssetFile.Load(FindFile(Root, path), path, type);
            if (asset != null)
                loaded[key] = asset;
            return asset;
        }

        /// <summary>Forgets the loaded assets that have been destroyed since.</summary>
        public static void UnloadUnusedAssets()
        {
            foreach (string key in loaded.Where(pair => pair.Value == null).Select(pair => pair.Key).ToList())
                loaded.Remove(key);
        }

        internal static void Reset()
        {
            loaded.Clear();
        }

        /// <summary>The file at folder/path with any extension (or exactly path), or null.</summary>
        internal static string FindFile(string folder, string path)
        {
            string full = Path.Combine(folder, path);
            if (File.Exists(full))
                return full;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            string name = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                    return file;
            }
            return null;
        }
    }

    /// <summary>Turns a data file into an asset, as Resources and AssetBundle load them.</summary>
    internal static class AssetFile
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };

        /// <summary>A texture request or an image file gives a blank texture named after the path (there is no
        /// art); any other file is a TextAsset; no file and no texture request gives null.</summary>
        internal static Object Load(string file, string path, Type type)
        {
            bool image = file != null && ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
            if (typeof(Texture).IsAssignableFrom(type) || (image && type.IsAssignableFrom(typeof(Texture2D))))
            {
                int width = 256, height = 256;
                if (image)
                    ReadPngSize(file, ref width, ref height);
                Texture2D texture = new Texture2D(width, height);
                texture.name = path;
                return texture;
            }
            if (file == null || image || !type.IsAssignableFrom(typeof(TextAsset)))
                return null;
            TextAsset text = new TextAsset(File.ReadAllBytes(file));
            text.name = Path.GetFileNameWithoutExtension(file);
            return text;
        }

        private static void ReadPngSize(string file, ref int width, ref int height)
        {
            byte[] head = new byte[24];
            using (FileStream stream = File.OpenRead(file))
            {
                if (stream.Read(head, 0, 24) < 24 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G')
                    return;
            }
            width = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
            height = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
        }
    }

    /// <summary>A text or binary file as an asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public byte[] bytes
        {
            get { return (byte[])this.data.Clone(); }
        }

        /// <summary>The bytes as UTF-8 (a byte order mark is dropped).</summary>
        public string text
        {
            get
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(this.data), System.Text.Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}
