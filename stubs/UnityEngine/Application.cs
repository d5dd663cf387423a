// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.IO;

namespace UnityEngine
{
    /// <summary>The running application: its folders (set by the host), platform, levels, URLs and quit.</summary>
    public static class Application
    {
        static Application()
        {
            platform = RuntimePlatform.Android;
            systemLanguage = SystemLanguage.English;
            srcValue = string.Empty;
        }

        /// <summary>The data folder (the repo's data/).</summary>
        public static string dataPath { get; private set; }

        public static string streamingAssetsPath { get; private set; }

        /// <summary>The save folder the host set.</summary>
        public static string persistentDataPath { get; private set; }

        public static string temporaryCachePath { get; private set; }

        /// <summary>A phone: Android, unless the host says otherwise.</summary>
        public static RuntimePlatform platform { get; set; }

        public static SystemLanguage systemLanguage { get; set; }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isWebPlayer
        {
            get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; }
        }

        /// <summary>The web player's page address; empty outside a web player.</summary>
        public static string srcValue { get; set; }

        public static string loadedLevelName { get; internal set; }

        internal static void SetFolders(string dataFolder, string saveFolder)
        {
            dataPath = dataFolder;
            streamingAssetsPath = dataFolder;
            persistentDataPath = saveFolder;
            temporaryCachePath = Path.Combine(saveFolder, "Cache");
            Directory.CreateDirectory(saveFolder);
            Directory.CreateDirectory(temporaryCachePath);
            loadedLevelName = string.Empty;
        }

        /// <summary>Recorded in EngineHost.OpenedUrls; nothing is opened.</summary>
        public static void OpenURL(string url)
        {
            EngineHost.OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Scripts get OnApplicationQuit and the host sees QuitRequested.</summary>
        public static void Quit()
        {
            if (EngineHost.QuitRequested)
                return;
            EngineHost.Broadcast("OnApplicationQuit");
            EngineHost.QuitRequested = true;
        }

        /// <summary>Destroys what is not kept by DontDestroyOnLoad and builds the scene the host registered,
        /// at the end of the frame.</summary>
        public static void LoadLevel(string name)
        {
            EngineHost.RequestLevel(name);
        }

        /// <summary>Builds the scene the host registered beside what is there, at once.</summary>
        public static void LoadLevelAdditive(string name)
        {
            EngineHost.LoadLevelAdditive(name);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        Unknown = 40,
    }
}
