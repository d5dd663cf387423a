using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;

using Nullables;
using Splines;

using JetBrains.Annotations;

using ProtoBuf;
using ProtoBuf.Meta;

using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Utilities
{
    /// <summary>
    /// Static helper hub: logging, cached settings and runtime flags, command-line and URL
    /// parameters, file I/O, reversible string encoding, deep copies and colour or rectangle
    /// conversion. All state is static and process-wide.
    /// </summary>
    public class AppGlobals
    {
        [CanBeNull]
        public static StringProvider ValueProvider;

        public static bool IsEnabled;

        private static readonly string[] SizeSuffixes = new[]
        {
            "B", "kB", "MB", "GB", "TB", "PB"
        };

        public delegate string StringProvider();

        private static Dictionary<string, string> urlParameters = new Dictionary<string, string>();

        public static string CustomValue = null;

        public static bool IsSimulated = false;

        public static string[] SimulatedInvalidBundles;

        [CanBeNull]
        public static Predicate<string> StringFilter;

        [CanBeNull]
        private static MagicBuildTarget? cachedBuildTarget = null;

        private static Dictionary<LogCat, bool> categoryEnabled = new Dictionary<LogCat, bool>()
        {
            { LogCat.DEFAULT, true }
        };

        private static bool traceEnabled;

        private static bool forceEnabled = false;

        [CanBeNull]
        private static DeviceInfo deviceInfo;

        [CanBeNull]
        private static XmlLocalSettingsDialogApp dialogSettings;

        /// <summary>
        /// retrieve the seconds since the app was started (same as RootNode.AppTime)
        /// </summary>
        /// <returns></returns>
        public static float AppTimeSeconds()
        {
            return RootNode.AppTime;
        }

        /// <summary>
        /// retrieve the seconds since the app was started and had focus (same as RootNode.AppTimeFocused)
        /// </summary>
        /// <returns></returns>
        public static float FocusedAppTimeSeconds()
        {
            return RootNode.AppTimeFocused;
        }

        /// <summary>
        /// is running on macOS (editor or player)
        /// </summary>
        /// <returns></returns>
        public static bool IsMacOsPlatform()
        {
            return Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;
        }

        /// <summary>
        /// returns the current used build target
        /// </summary>
        /// <returns></returns>
        public static MagicBuildTarget DefaultBuildTarget()
        {
            return MagicBuildTarget.Android;
        }

        /// <summary>
        /// global path to the user-specific storage area (can also use Application.persistentDataPath)
        /// </summary>
        /// <returns></returns>
        public static string DataDirectory()
        {
            // The fallback is used only when persistentDataPath is null; an empty string is
            // returned as it is.
            return Application.persistentDataPath ?? Application.temporaryCachePath;
        }

        /// <summary>
        /// Retrieves the gs gui debug border.
        /// </summary>
        /// <returns>The gs gui debug border.</returns>
        public static bool GuiDebugBorderEnabled()
        {
            return DialogSettings().GsGuiDebugBorder;
        }

        /// <summary>
        /// Retrieves the gs gui debug text.
        /// </summary>
        /// <returns>The gs gui debug text.</returns>
        public static bool GuiDebugTextEnabled()
        {
            return DialogSettings().GsGuiDebugText;
        }

        public static bool GuiHidden()
        {
            return DialogSettings().GsGuiHide;
        }

        public static DeviceInfo GetDeviceInfo()
        {
            // Created lazily on first call and kept for the life of the process.
            return deviceInfo ?? (deviceInfo = new DeviceInfo());
        }

        /// <summary>
        /// Retrieves the gs hud debug border.
        /// </summary>
        /// <returns>The gs hud debug border.</returns>
        public static bool HudDebugBorderEnabled()
        {
            return DialogSettings().GsHudDebugBorder;
        }

        /// <summary>
        /// get an id assigned at installation (it changes with reinstallation and clear userdata)
        /// </summary>
        /// <returns></returns>
        public static string GetOrCreateInstallationId()
        {
            // The value is an upper-case hex string of the 16 GUID bytes, 32 characters, built
            // once and stored in PlayerPrefs. It is kept until the prefs are cleared.
            string installationId = PlayerPrefs.GetString("InstallationId", null);

            if (string.IsNullOrEmpty(installationId))
            {
                System.Guid guid = System.Guid.NewGuid();
                byte[] guidBytes = guid.ToByteArray();

                installationId = string.Empty;

                for (int index = 0; index < guidBytes.Length; ++index)
                {
                    // Bytes follow Guid.ToByteArray order, which is not the same as the order in
                    // the GUID's usual text form.
                    installationId += guidBytes[index].ToString("X2");
                }

                PlayerPrefs.SetString("InstallationId", installationId);
            }

            return installationId;
        }

        /// <summary>
        /// is batchmode enabled
        /// </summary>
        /// <returns></returns>
        public static bool IsBatchMode()
        {
            // In the web player only the URL parameter counts, and only the exact value "1";
            // ParseSrcValueQuery must have run first or the answer is false.
            if (Application.isWebPlayer)
            {
                return AppGlobals.GetUrlParameter("batchmode") == "1";
            }
            string[] args = AppGlobals.CommandLineArgs();

            if (args != null && args.Length > 0)
            {
                return args.Any(AppGlobals.IsBatchModeArgument);
            }
            return false;
        }

        /// <summary>
        /// dependency injection to retrieve the platform depending function to retrieve the command line arguments (unit-testing)
        /// </summary>
        /// <returns></returns>
        internal static string[] CommandLineArgs()
        {
            return System.Environment.GetCommandLineArgs();
        }

        /// <summary>
        /// Retrieves the gs dynamic settings
        /// </summary>
        /// <value>The gs dynamic settings.</value>
        /// <returns></returns>
        [CanBeNull]
        public static XmlLocalSettingsApp Settings()
        {
            return DialogSettings() != null ? DialogSettings().Settings : null;
        }

        /// <summary>
        /// Retrieves the gs local settings app.
        /// </summary>
        /// <returns>The gs local settings app.</returns>
        [CanBeNull]
        public static XmlLocalSettingsDialogApp DialogSettings()
        {
            return AppGlobals.dialogSettings;
        }

        /// <summary>
        /// Gets the app real sec.
        /// </summary>
        /// <value>The app real sec.</value>
        public static float RealtimeSinceStartup()
        {
            return RootNode.RealtimeSinceStartup;
        }

        public static void AssertFail([CanBeNull] string message)
        {
            AssertWithMessage(false, message);
        }

        [AssertionMethod]
        public static void AssertCondition(bool condition)
        {
        }

        public static void NoOp()
        {
        }

        [AssertionMethod]
        public static void AssertWithMessage(bool condition, [CanBeNull] string message)
        {
            if (condition)
            {
                return;
            }

            traceError(LogCat.DEFAULT, message);
        }

        public static string DecodeToString(byte[] data)
        {
            byte[] decoded;
            ByteDecoder.a(out decoded, data, data.Length);

            return StringDecoder.A(decoded);
        }

        /// <summary>
        /// create a deep copy of the source
        /// source: http://stackoverflow.com/questions/129389/how-do-you-do-a-deep-copy-of-an-object-in-net-c-specifically/11308879#11308879
        /// </summary>
        public static T DeepCopy<T>([CanBeNull] T source)
        {
            // BinaryFormatter needs [Serializable] on the declared type and on every object
            // reachable from the source, or Serialize throws.
            if (!typeof(T).IsSerializable)
            {
                throw new System.ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (source == null)
            {
                return default(T);
            }

#pragma warning disable SYSLIB0011 // BinaryFormatter: gone from .NET 9 on (it throws there); DeepCopy has no caller
            System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
#pragma warning restore SYSLIB0011
            System.IO.Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// converts a HSV color to a RGB color
        /// </summary>
        /// <param name="hue">Hue</param>
        /// <param name="saturation">Saturation</param>
        /// <param name="value">Value</param>
        /// <returns></returns>
        public static Color HsvToColor(float hue, float saturation, float value)
        {
            // The hue is in degrees: 60 degrees per sector, sector 0 red to yellow. 90 degrees
            // gives sector 1 and fraction 0.5. A negative hue gives a negative sector, which falls
            // to the default branch.
            int sector = ((int)Mathf.Floor(hue / 60f)) % 6;

            // Position inside the current 60-degree sector, always in [0, 1).
            float fraction = (hue / 60f) - Mathf.Floor(hue / 60f);

            float p = value * (1f - saturation);
            float q = value * (1f - (fraction * saturation));
            float t = value * (1f - ((1f - fraction) * saturation));

            switch (sector)
            {
                // Sector 5 (300 to 360 degrees) lands here, along with negative hues.
                default:
                    return new Color(value, p, q);

                case 0:
                    return new Color(value, t, p);

                case 1:
                    return new Color(q, value, p);

                case 2:
                    return new Color(p, value, t);

                case 3:
                    return new Color(p, q, value);

                case 4:
                    return new Color(t, p, value);
            }
        }

        /// <summary>
        /// create directory including the parent if it not already exists
        /// </summary>
        /// <param name="path"></param>
        public static void CreateDirectory(string path)
        {
            CreateDirectory(new DirectoryInfo(path));
        }

        public static AudioListener SetAudioListenerEnabled(string objectName, bool enabled)
        {
            GameObject gameObject = GameObject.Find(objectName);

            if (gameObject != null)
            {
                AudioListener listener = gameObject.GetComponentInChildren<AudioListener>();

                if (listener != null)
                {
                    listener.enabled = enabled;
                    return listener;
                }
            }

            return null;
        }

        /// <summary>
        /// The body is empty, so enabling or disabling a category by name has no effect on logging.
        /// </summary>
        public static void SetCategoryEnabled(LogCat logCat, bool enabled)
        {
        }

        public static void SetCategoryEnabledByName(string logCatName, bool enabled)
        {
            // Matching is exact and case-sensitive. An unknown name only writes a warning.
            var logCats = (LogCat[])Enum.GetValues(typeof(LogCat));

            foreach (var cat in logCats)
            {
                if (cat.ToString().Equals(logCatName))
                {
                    SetCategoryEnabled(cat, enabled);

                    return;
                }
            }

            AppGlobals.TraceWarningMessage("EnableLogging: no match found for logCat " + logCatName);
        }

        /// <summary>
        /// encrypt a string
        ///
        /// This is not secure! Don't use this in case security is needed!!!
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncodeValue(string text)
        {
            return EncodeAsciiValue(text);
        }

        /// <summary>
        /// decrypts a string which has been encrypted with EncodeUtf8Value
        ///
        /// This is not secure! Don't use this in case security is needed!!!
        /// </summary>
        /// <param name="encoded"></param>
        /// <returns></returns>
        public static string DecodeValue(string encoded)
        {
            // Null or empty input gives an empty string; input that is not valid Base64 throws a
            // FormatException.
            if (!string.IsNullOrEmpty(encoded))
            {
                byte[] data = Convert.FromBase64String(encoded);
                // The key is turned into bytes as ASCII and passed to XorTransform. Decoding reads
                // the result as UTF-8. Strings that EncodeAsciiValue produced from non-ASCII text
                // lose those characters, which were replaced during encoding.
                var transform = new XorTransform(Encoding.ASCII.GetBytes("REPLACE_WITH_24_BYTE_KEY"));

                byte[] decoded = transform.Decrypt(data, 0);

                return Encoding.UTF8.GetString(decoded);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// encrypt a string
        ///
        /// This is not secure! Don't use this in case security is needed!!!
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncodeAsciiValue(string text)
        {
            // Null and empty both give the empty string, so after decoding a null cannot be told
            // apart from an empty string.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            else
            {
                var transform = new XorTransform(Encoding.ASCII.GetBytes("REPLACE_WITH_24_BYTE_KEY"));

                // ASCIIEncoding replaces characters outside 7-bit ASCII with '?', so those
                // characters do not survive a round trip; EncodeUtf8Value keeps them.
                return Convert.ToBase64String(transform.Encrypt(new ASCIIEncoding().GetBytes(text), 0));
            }
        }

        /// <summary>
        /// encrypt a string
        ///
        /// This is not secure! Don't use this in case security is needed!!!
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncodeUtf8Value(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            else
            {
                var transform = new XorTransform(Encoding.ASCII.GetBytes("REPLACE_WITH_24_BYTE_KEY"));

                return Convert.ToBase64String(transform.Encrypt(System.Text.Encoding.UTF8.GetBytes(text), 0));
            }
        }

        /// <summary>
        /// copies that passed file to the destination, including creation of the intermediate destination directory if it does not exist
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="overwrite"></param>
        public static void CopyFileCreatingDirectory(string source, string destination, bool overwrite)
        {
            // An index of 0 means the path is rooted at "/"; no directory is created then, the
            // same as with a bare file name.
            int separatorIndex = destination.LastIndexOfAny(new char[] { '/', '\\' });

            if (separatorIndex > 0)
            {
                string directory = destination.Remove(separatorIndex);

                System.IO.Directory.CreateDirectory(directory);
            }

            File.Copy(source, destination, overwrite);
        }

        /// <summary>
        /// copies that passed file to the destination, including creation of the intermediate destination directory if it does not exist (throws on existing destination file)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void CopyFile(string source, string destination)
        {
            string directory = AppGlobals.GetDirectoryPath(destination);

            if (directory.Length > 0)
            {
                CreateDirectory(directory);
            }

            File.Copy(source, destination);
        }

        /// <summary>
        /// checks if the file existing
        /// </summary>
        /// <param name="path">the path to the file to check</param>
        /// <returns>false if the file not exists else true</returns>
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static List<T> FindControlNodes<T>([CanBeNull] GameObject root) where T : ControlNode
        {
            if (root == null)
            {
                return new List<T>();
            }

            return root.GetComponentsInChildren<T>().ToList();
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <returns>The fields.</returns>
        /// <param name="type">Type is the parent</param>
        public static IEnumerable<FieldInfo> GetAllFields([CanBeNull] Type type)
        {
            if (type == null)
            {
                return Enumerable.Empty<FieldInfo>();
            }

            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance |
                                       BindingFlags.DeclaredOnly;

            // Walks up the base types because DeclaredOnly skips inherited fields; Union drops
            // duplicates. Recursion ends at object, whose BaseType is null.
            return type.GetFields(flags).Union(AppGlobals.GetAllFields(type.BaseType));
        }

        public static string GetUrlParameter(string name)
        {
            string value;

            return urlParameters.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// get a parameter passed on the command line - if no such parameter available null will be retrieved
        /// sample: Game.ina commandline: -myparam=test
        ///         call AppGlobals.GetCommandLineValue("-myparam") to get "test"
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetCommandLineValue(string name)
        {
            string[] args = AppGlobals.CommandLineArgs();

            if (args == null)
            {
                return null;
            }

            foreach (string arg in args)
            {
                // Only arguments with exactly one '=' match, so "-p=a=b" is never returned and a
                // bare "-p" yields null. Matching is case-sensitive.
                string[] parts = arg.Split('=');

                if (parts.Length == 2 && parts[0].Equals(name))
                {
                    return parts[1];
                }
            }

            return null;
        }

        /// <summary>
        /// retrieve the directoy path from a file path
        /// </summary>
        public static string GetDirectoryPath(string filePath)
        {
            int separatorIndex = filePath.LastIndexOfAny(new char[] { '/', '\\' });

            // Index 0 is treated as "no directory", so "/a.txt" gives "" instead of "/".
            return separatorIndex > 0 ? filePath.Remove(separatorIndex) : string.Empty;
        }

        /// <summary>
        /// retrieve all files in a directory and if desired without its subdirectories
        /// </summary>
        /// <param name="directory">full path</param>
        /// <param name="topDirectoryOnly">skip the search in subdirectories</param>
        /// <returns>full path of the resulting files containing the directory as prefix</returns>
        public static IEnumerable<string> ListFiles(string directory, bool topDirectoryOnly = false)
        {
            if (!Directory.Exists(directory))
            {
                AppGlobals.LogError("GetDirectoryContent(" + directory + "): Directory does not exist!");

                return new List<string>();
            }

            IEnumerable<string> files = CollectFiles(directory, topDirectoryOnly);

            // Separators come back as '/' on every platform. A missing directory logs an error and
            // returns an empty list rather than throwing.
            return files.Select<string, string>(NormalizeSlashes);
        }

        /// <summary>
        /// retrieve the most derived type implementing the type argument
        /// </summary>
        /// <param name="baseType">the base type</param>
        /// <param name="candidates">the types to search</param>
        /// <param name="checkAmbiguity">check for multiple possible leaf types</param>
        /// <returns>the most derived type</returns>
        public static Type SelectLeafType(Type baseType, IEnumerable<Type> candidates, bool checkAmbiguity)
        {
            Type leafType = baseType;

            // Only candidates assignable to the base type are considered. A candidate replaces the
            // current leaf when it derives from it, so the result depends on the order the types
            // are listed in.
            foreach (Type candidate in candidates.Where(baseType.IsAssignableFrom))
            {
                if (leafType.IsAssignableFrom(candidate))
                {
                    // is more specific type than current leaf type found
                    leafType = candidate;
                }
                else if (checkAmbiguity && !candidate.IsAssignableFrom(leafType))
                {
                    // search for the one leaf implementing the base type
                    AppGlobals.LogError(string.Format("GetLeafType<{0}>: multiple possible types found: {1}, {2}",
                                  baseType.Name,
                                  leafType.Name,
                                  candidate.Name));
                }
            }

            return leafType;
        }

        /// <summary>
        /// retrieve the most derived type implementing the type argument
        /// </summary>
        /// <param name="baseType">the base type</param>
        /// <returns>the most derived type</returns>
        public static Type GetLeafType(Type baseType)
        {
            return AppGlobals.SelectLeafType(baseType, baseType.Assembly.GetTypes(), true);
        }

        /// <summary>
        /// formatted string of "value" with byte/kb/MB/GB as size postfix (http://stackoverflow.com/questions/281640/how-do-i-get-a-human-readable-file-size-in-bytes-abbreviation-using-net)
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string FormatByteSize(int size)
        {
            // Index is floor(log base 1024 of size); 1536 gives index 1 and 1.5 after rounding, so
            // "1.5kB". Zero and negative sizes use index 0 and print as bytes. An int never
            // exceeds the GB range, so the suffix table is never overrun.
            int suffixIndex = size <= 0 ? 0 : Convert.ToInt32(Math.Floor(Math.Log(size, 1024)));
            // Rounded to one decimal place, so 1023 stays "1023B" and 1048575 becomes "1024kB".
            double value = Math.Round(size / Math.Pow(1024, suffixIndex), 1);

            return value + SizeSuffixes[suffixIndex];
        }

        public static void SetTraceEnabled(bool enabled)
        {
            traceEnabled = enabled;
        }

        public static void SetForceEnabled(bool enabled)
        {
            AppGlobals.forceEnabled = enabled;
        }

        public static bool IsCommandLineArgPresent(string expected)
        {
            if (Application.isWebPlayer)
            {
                return false;
            }

            string[] args = CommandLineArgs();

            if (args == null)
            {
                return false;
            }

            return args.Any(arg => arg.Equals(expected));
        }

        /// <remarks>
        /// Format of the string must be a hex string like: 0A3BC13F
        /// Described here: http://www.thescripts.com/forum/thread65334.html
        /// </remarks>
        public static byte[] HexToBytes(string hexText)
        {
            // Takes two characters at each even index: "0A3B" gives {0x0A, 0x3B}. An odd length
            // makes the last Substring run past the end and throw; a non-hex pair throws a
            // FormatException.
            return Enumerable.Range(0, hexText.Length)
                             .Where(index => IsEven(index))
                             .Select(index => Convert.ToByte(hexText.Substring(index, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// caches the settings retrieved from the gs dialog binary
        /// </summary>
        public static void InitCachedSettings()
        {
            // Must run before IsRuntimeFlagEnabled, SetRuntimeFlag or Settings are used; until
            // then they report an assert failure and return false or do nothing. On a failed load
            // it returns early, leaving SimulatedInvalidBundles and the flags untouched.
            AppGlobals.dialogSettings = SettingsLoader.Load<XmlLocalSettingsDialogApp>();

            if (AppGlobals.dialogSettings == null)
            {
                AppGlobals.LogError("Global.InitCachedSettings: could not load XmlLocalSettingsApp");

                return;
            }

            // Runs before SyncRuntimeFlags, so it reads the flag array as stored, not yet
            // overwritten from the runtime groups.
            FrameworkConfig.FirstRuntimeFlag = AppGlobals.IsRuntimeFlagEnabled(CrashFlags.aif);

            if (!string.IsNullOrEmpty(AppGlobals.dialogSettings.GsSimulateInvalidBundles))
            {
                // "\w*" also matches empty strings, so the result holds empty entries; "a,b"
                // yields "a", "", "b", "" (four entries).
                MatchCollection matches = Regex.Matches(AppGlobals.dialogSettings.GsSimulateInvalidBundles, "\\w*");

                AppGlobals.SimulatedInvalidBundles = new string[matches.Count];

                for (int index = 0; index < matches.Count; ++index)
                {
                    AppGlobals.SimulatedInvalidBundles[index] = matches[index].Value;
                }
            }
            else
            {
                AppGlobals.SimulatedInvalidBundles = null;
            }

            // Runs last so flag states from the groups overwrite the stored flags after the
            // simulated bundles are set up.
            AppGlobals.SyncRuntimeFlags();
        }

        public static void ParseSrcValueQuery()
        {
            if (!Application.isWebPlayer)
            {
                return;
            }

            // Parameters from a previous call are cleared first so removed keys do not linger.
            AppGlobals.urlParameters.Clear();

            int index = Application.srcValue.IndexOf('?');

            if (index < 0)
            {
                return;
            }

            // The query runs to the end of srcValue; a '#' fragment stays inside the last value.
            string query = Application.srcValue.Substring(index + 1);

            string[] tuples = query.Split('&');

            // A tuple without '=' only raises an assert failure and is skipped. The value keeps
            // everything after the first '=', so "a=b=c" maps "a" to "b=c". A repeated key keeps
            // its last value.
            foreach (string tuple in tuples)
            {
                index = tuple.IndexOf('=');

                if (index < 0)
                {
                    AppGlobals.AssertFail("could not parse Application.srcValue, tuple '" + tuple + "'");
                }
                else
                {
                    string key = tuple.Substring(0, index);
                    string value = tuple.Substring(index + 1);
                    AppGlobals.urlParameters[key] = value;
                }
            }
        }

        /// <summary>
        /// Determines whether the gs option with the specified name is enabled.
        /// </summary>
        /// <returns><c>true</c> if the gs option with the specified name is enabled; otherwise, <c>false</c>.</returns>
        public static bool IsRuntimeFlagEnabled(CrashFlags flag)
        {
            if (AppGlobals.Settings() == null)
            {
                AppGlobals.AssertFail("Global.IsEnabled called without prior Global.InitCachedSettings");

                return false;
            }

            var index = (int)flag;

            // A flag index beyond the stored array, or a null array, counts as disabled instead of
            // throwing.
            return AppGlobals.Settings().GsRuntimeFlags != null && AppGlobals.Settings().GsRuntimeFlags.Length > index && AppGlobals.Settings().GsRuntimeFlags[index];
        }

        public static bool IsFeatureEnabled()
        {
            if (AppGlobals.IsRuntimeFlagEnabled(CrashFlags.aiM))
            {
                return true;
            }

            // The runtime flag wins; otherwise the forced setting decides.
            return AppGlobals.forceEnabled;
        }

        public static bool IsTraceEnabled()
        {
            return AppGlobals.traceEnabled;
        }

        public static void LogInfo(string text)
        {
            AppGlobals.LogCategory(LogCat.DEFAULT, text);
        }

        public static void LogObject(object value)
        {
            AppGlobals.LogCategory(LogCat.DEFAULT, AppGlobals.FormatLogLine(string.Empty, value));
        }

        public static void LogCategory(LogCat logCat, string text)
        {
            trace(logCat, text, null);
        }

        /// <summary>
        /// dumps the hierarchy of the control nodes
        /// </summary>
        public static void DumpTree(ControlNode node = null, int depth = 0)
        {
            if (node == null)
            {
                node = ControlNode.Instance;
            }

            var builder = new StringBuilder();

            for (int index = 0; index < depth; ++index)
            {
                builder.Append('-');
            }

            builder.Append(node.GetType().Name);

            AppGlobals.TraceMessage(builder.ToString());

            foreach (ControlNode child in node.ChildList)
            {
                AppGlobals.DumpTree(child, depth + 1);
            }
        }

        [Conditional("UNITY_EDITOR")]
        public static void LogDebug(string text, [CanBeNull] UnityEngine.Object unityObject = null)
        {
        }

        public static void LogError(string text, [CanBeNull] UnityEngine.Object unityObject = null)
        {
            traceError(LogCat.DEFAULT, text, null, unityObject);
        }

        public static void LogErrorCategory(LogCat logCat, string text, [CanBeNull] UnityEngine.Object unityObject = null)
        {
            traceError(logCat, text, null, unityObject);
        }

        public static void LogException(string text, Exception exception, [CanBeNull] UnityEngine.Object unityObject = null)
        {
            traceError(LogCat.DEFAULT, text, exception, unityObject);
        }

        public static bool isTrace()
        {
            return false;
        }

        public static void trace(LogCat logCat, string text)
        {
            trace(logCat, text, null);
        }

        public static void trace(string text, UnityEngine.Object unityObject = default(UnityEngine.Object))
        {
            trace(LogCat.DEFAULT, text, unityObject);
        }

        public static void trace(LogCat logCat, string text, UnityEngine.Object unityObject = default(UnityEngine.Object))
        {
            // isTrace always returns false, so these Debug.Log calls never run. Warnings and
            // errors are always written.
            if (isTrace())
            {
                Debug.Log(prepareTraceMessage(logCat, text, null), unityObject);
            }
        }

        public static void traceWarning(string text, UnityEngine.Object unityObject = default(UnityEngine.Object))
        {
            traceWarning(LogCat.DEFAULT, text, unityObject);
        }

        public static void traceWarning(LogCat logCat, string text, UnityEngine.Object unityObject = default(UnityEngine.Object))
        {
            Debug.LogWarning(prepareTraceMessage(logCat, text, null), unityObject);
        }

        public static void traceError(string text, UnityEngine.Object unityObject = null)
        {
            traceError(LogCat.DEFAULT, text, null, unityObject);
        }

        public static void traceError(LogCat logCat, string text, UnityEngine.Object unityObject = null)
        {
            traceError(logCat, text, null, unityObject);
        }

        public static void traceError(string text, Exception exception, UnityEngine.Object unityObject = null)
        {
            traceError(LogCat.DEFAULT, text, exception, unityObject);
        }

        public static void traceError(LogCat logcat, string text, Exception exception, UnityEngine.Object unityObject = null)
        {
            string message = prepareTraceMessage(logcat, text, exception);
            Debug.LogError(message, unityObject);
        }

        public static void TraceMessage(string text, UnityEngine.Object unityObject = null)
        {
            trace(LogCat.DEFAULT, text, unityObject);
        }

        public static void TraceCategory(LogCat logCat, string text, UnityEngine.Object unityObject = null)
        {
            if (isTrace())
            {
                string message = prepareTraceMessage(logCat, text, null);
                Debug.Log(message, unityObject);
            }
        }

        public static void TraceWarningMessage(string text, UnityEngine.Object unityObject = null)
        {
            traceWarning(LogCat.DEFAULT, text, unityObject);
        }

        public static void TraceWarningCategory(LogCat logCat, string text, UnityEngine.Object unityObject = null)
        {
            Debug.LogWarning(prepareTraceMessage(logCat, text, null), unityObject);
        }

        public static int Modulo(int value, int divisor)
        {
            // C# % keeps the sign of the dividend; adding the divisor maps -1 mod 5 from -1 to 4.
            // A zero divisor throws, and a negative divisor does not give a result in [0,
            // divisor).
            int result = value % divisor;

            if (result < 0)
            {
                result += divisor;
            }

            return result;
        }

        /// <returns>true if the text could be parsed into the enum value</returns>
        public static bool TryParseEnum<T>(string text, ref T value)
        {
            return AppGlobals.TryParseEnumIgnoreCase<T>(text, ref value, false);
        }

        /// <returns>true if the text could be parsed into the enum value</returns>
        public static bool TryParseEnumIgnoreCase<T>(string text, ref T value, bool ignoreCase)
        {
            try
            {
                // Enum.Parse also accepts numeric text such as "7", even when no member has that
                // value. On failure, value is left as it was.
                value = (T)Enum.Parse(typeof(T), text, ignoreCase);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// create a deep copy of the source
        /// https://code.google.com/p/protobuf-net/wiki/BCL#Deep_cloning_(DeepClone)
        /// </summary>
	    public static T ProtoCopy<T>([CanBeNull] T source)
        {
            // Deserializes with the runtime type of source, so a subclass held in a base-typed
            // variable comes back as that subclass. A null source throws at GetType after
            // serializing.
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, source);

                stream.Seek(0, SeekOrigin.Begin);

                return (T)RuntimeTypeModel.Default.Deserialize(stream, null, source.GetType());
            }
        }

        /// <summary>
        /// Quits the application.
        /// </summary>
        public static void Quit()
        {
            Application.Quit();
        }

        public static byte[] ReadAllBytes(FileInfo file)
        {
            if (!file.Exists)
            {
                // A missing file returns null rather than throwing; an empty file returns an empty
                // array.
                return null;
            }

            // FileShare.ReadWrite lets the file be read while another writer has it open. The loop
            // repeats until the whole length is read, because Read may return fewer bytes. If the
            // file shrinks in the meantime, the tail of the buffer stays zero.
            FileStream stream = null;

            try
            {
                stream = File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                var data = new byte[stream.Length];
                int offset = 0;
                int remaining = data.Length;

                while (remaining > 0)
                {
                    int read = stream.Read(data, offset, remaining);

                    if (read <= 0)
                    {
                        break;
                    }

                    remaining -= read;
                    offset += read;
                }

                return data;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        public static string ReadTextFile(string path)
        {
            return AppGlobals.ReadTextFileLogged(path, true);
        }

        public static string ReadTextFileLogged(string path, bool logErrors)
        {
            try
            {
                // Paths under Assets/Resources/ go through Resources.Load; the prefix and the
                // extension are removed because Resources paths have neither.
                // "Assets/Resources/cfg/a.txt" loads "cfg/a". Only an extension in the last dot
                // position is removed, so "v1.2/a" would be cut at the dot.
                if (path.StartsWith("Assets/Resources/"))
                {
                    string resourcePath = path.Substring("Assets/Resources/".Length);

                    int extensionIndex = resourcePath.LastIndexOf('.');

                    if (extensionIndex > 0)
                    {
                        resourcePath = resourcePath.Remove(extensionIndex);
                    }

                    var asset = Resources.Load(resourcePath) as TextAsset;

                    if (asset == null)
                    {
                        AppGlobals.LogError("ReadTextFile(" + path + "): could not load TextAsset");

                        return null;
                    }
                    else
                    {
                        using (var reader = new StringReader(asset.text))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                else
                {
                    using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The inner exception is logged when there is one, since it usually carries the
                // real cause. The method returns null on every failure, whether errors are logged
                // or not.
                if (logErrors)
                {
                    AppGlobals.LogException("Failed to load " + path,
                         exception.InnerException != null ? exception.InnerException : exception);
                }

                return null;
            }
        }

        /// <summary>
        /// converts the bottom-left coordinate origin rectangle to a top-left coordinate origin rectangle
        /// </summary>
        public static Rect ToScreenRect(Rect rect)
        {
            // Flips y from a bottom-left origin to a top-left one. Screen height 1080 and a rect
            // at y=100 with height 50 gives y = 1080 - 150 = 930.
            return new Rect(rect.x, Screen.height - (rect.y + rect.height), rect.width, rect.height);
        }

        /// <summary>
        /// Sets the active simultaneously for the passed object and its childs.
        /// </summary>
        public static void SetActiveRecursive(GameObject gameObject, bool active)
        {
            // The parent is set before its children; deactivating also runs on every descendant,
            // whatever each one's own state is.
            gameObject.SetActive(active);

            for (int index = 0; index < gameObject.transform.childCount; ++index)
            {
                AppGlobals.SetActiveRecursive(gameObject.transform.GetChild(index).gameObject, active);
            }
        }

        public static void SetRuntimeFlag(CrashFlags flag, bool enabled)
        {
            if (AppGlobals.Settings() == null)
            {
                AppGlobals.AssertFail("Global.SetEnabled called without prior Global.InitCachedSettings");

                return;
            }

            var index = (int)flag;

            // Out-of-range or missing flag arrays are silently ignored; the array is never grown
            // here.
            if (AppGlobals.Settings().GsRuntimeFlags != null && AppGlobals.Settings().GsRuntimeFlags.Length > index)
            {
                AppGlobals.Settings().GsRuntimeFlags[index] = enabled;
            }
        }

        /// <summary>
        /// formats a value in the pattern: PARAM=PARAMVALUE
        /// </summary>
        public static string FormatLogLine(string name, object value)
        {
            return (string.IsNullOrEmpty(name) ? string.Empty : name + "=") + AppGlobals.FormatObject(value, 0, 5);
        }

        /// <summary>
        /// converts a string to a double value (returns defaultValue if conversion fails)
        /// </summary>
        public static double ParseDouble(string text, double defaultValue)
        {
            double result;

            try
            {
                // Parsing uses the current culture, so a decimal comma or point is read according
                // to the locale. A null text converts to 0, not the default.
                result = Convert.ToDouble(text);
            }
            catch (Exception)
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// converts a string to a float value (returns defaultValue if conversion fails)
        /// </summary>
        public static float ParseFloat(string text, float defaultValue)
        {
            float result;

            try
            {
                result = Convert.ToSingle(text);
            }
            catch (Exception)
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// converts a string to a integer value (returns defaultValue if conversion fails)
        /// </summary>
        /// <param name="text">the text to convert</param>
        /// <param name="defaultValue">the default value used on conversion failed</param>
        /// <param name="fromBase">the base of the number in text</param>
        public static int ParseInt(string text, int defaultValue, int fromBase = 10)
        {
            if (text == null)
            {
                return defaultValue;
            }

            int result;

            try
            {
                // A null text returns the default up front; invalid digits, overflow or an
                // unsupported base (Convert accepts only 2, 8, 10 or 16) also give the default.
                result = Convert.ToInt32(text, fromBase);
            }
            catch (Exception)
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// converts a string to a long value (returns defaultValue if conversion fails)
        /// </summary>
        /// <param name="text">the text to convert</param>
        /// <param name="defaultValue">the default value used on conversion failed</param>
        public static long convertToLong(string text, long defaultValue)
        {
            if (text == null)
            {
                return defaultValue;
            }

            long retValue;

            try
            {
                retValue = Convert.ToInt64(text, 10);
            }
            catch (Exception)
            {
                retValue = defaultValue;
            }

            return retValue;
        }

        #region File

        public static void WriteAllBytes(FileInfo file, byte[] data)
        {
            FileStream stream = null;

            try
            {
                // FileMode.Create truncates, so no old tail is left behind a shorter write, as in
                // WriteFile.
                stream = File.Open(file.FullName, FileMode.Create, FileAccess.Write);

                stream.Write(data, 0, data.Length);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Failures, including a null path or null data, are logged and swallowed, so the caller
        /// never sees an exception.
        /// </summary>
        public static void WriteFile(string path, byte[] data)
        {
            try
            {
                string directory = AppGlobals.GetDirectoryPath(path);

                if (directory.Length > 0)
                {
                    AppGlobals.CreateDirectory(directory);
                }

                using (var stream = new FileStream(path, FileMode.Create))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception exception)
            {
                AppGlobals.LogException("WriteFile('" + path + "') failed", exception);
            }
        }

        #endregion

        /// <summary>
        /// generate an URI style path name for an Transform
        /// </summary>
        public static string GetTransformPath(UnityEngine.Transform transform)
        {
            if (transform == null)
            {
                return string.Empty;
            }

            string path = transform.name;

            // Walks up by parent until the root; "Root.Child.Leaf" joins the names with '.', the
            // root first.
            for (Transform parent = transform.parent ? transform.parent.transform : null; parent; parent = transform.parent ? transform.parent.transform : null)
            {
                transform = parent;
                path = transform.name + "." + path;
            }

            return path;
        }

        /// <summary>
        /// create directory including the parent if it not already exists
        /// </summary>
        private static void CreateDirectory(DirectoryInfo directory)
        {
            // The recursion reaches the topmost missing ancestor first, then creates each level on
            // the way back down.
            if (directory.Exists)
            {
                return;
            }

            if (directory.Parent != null)
            {
                AppGlobals.CreateDirectory(directory.Parent);
            }

            directory.Create();
        }

        /// <summary>
        /// Format: seconds since startup in "000.000", then "|category|text", a newline, and for an
        /// exception its message and stack trace on the lines after.
        /// </summary>
        private static string prepareTraceMessage(LogCat logCat, string text, Exception exception)
        {
            var builder = new StringBuilder();
            builder.Append(AppGlobals.RealtimeSinceStartup().ToString("000.000"));
            builder.Append("|");
            builder.Append(logCat.ToString());
            builder.Append("|");
            builder.Append(text);
            builder.AppendLine();

            if (exception != null)
            {
                builder.AppendLine(exception.Message);
                builder.AppendLine(exception.StackTrace);
            }

            return builder.ToString();
        }

        private static IEnumerable<string> CollectFiles(string directory, bool topDirectoryOnly)
        {
            // Any path containing ".svn" is dropped, so this also skips ordinary files whose names
            // merely contain that text.
            var files = Directory.GetFiles(directory).Where(IsNotSvnPath).ToList();

            if (topDirectoryOnly)
            {
                return files;
            }

            string[] subDirectories = Directory.GetDirectories(directory);

            foreach (string subDirectory in subDirectories)
            {
                files.AddRange(AppGlobals.CollectFiles(subDirectory, topDirectoryOnly));
            }

            return files;
        }

        private static string PersistentDataPath()
        {
            return Application.persistentDataPath;
        }

        /// <summary>
        /// synchronizes the cached runtime flags with the states of their runtime groups
        /// </summary>
        private static void SyncRuntimeFlags()
        {
            // Bails out when groups or the group map are missing, or when the flag array exists
            // but its length differs from the group map; the loop below indexes both arrays by the
            // same flag index.
            if (AppGlobals.Settings().GsRuntimeGroups == null || AppGlobals.Settings().RuntimeFlagsGroup == null ||
                (AppGlobals.Settings().GsRuntimeFlags != null &&
                 AppGlobals.Settings().GsRuntimeFlags.Length != AppGlobals.Settings().RuntimeFlagsGroup.Length))
            {
                AppGlobals.LogError(
                    string.Format(
                        "cached settings out of date, open/focus the build dialog for automatic synchronization ({0}, {1}, {2})",
                        AppGlobals.Settings().GsRuntimeGroups != null ? AppGlobals.Settings().GsRuntimeGroups.Length.ToString() : "null",
                        AppGlobals.Settings().RuntimeFlagsGroup != null ? AppGlobals.Settings().RuntimeFlagsGroup.Length.ToString() : "null",
                        AppGlobals.Settings().GsRuntimeFlags != null ? AppGlobals.Settings().GsRuntimeFlags.Length.ToString() : "null"));

                return;
            }

            if (AppGlobals.Settings().GsRuntimeFlags == null)
            {
                // A missing flag array is created with one slot per entry of the group map, all
                // false, so the sync can still apply group states.
                AppGlobals.Settings().GsRuntimeFlags = new bool[AppGlobals.Settings().RuntimeFlagsGroup.Length];
            }

            // Each flag takes the state of its group: one group value forces it on, another forces
            // it off, any other value leaves the stored flag unchanged.
            for (int flagIndex = 0; flagIndex < AppGlobals.Settings().GsRuntimeFlags.Length; ++flagIndex)
            {
                int groupIndex = AppGlobals.Settings().RuntimeFlagsGroup[flagIndex];

                // A group index past the end of the groups array logs an error and leaves that
                // flag unchanged, then the loop moves on.
                if (AppGlobals.Settings().GsRuntimeGroups.Length > groupIndex)
                {
                    switch ((RuntimeGroup)AppGlobals.Settings().GsRuntimeGroups[groupIndex])
                    {
                        case RuntimeGroup.aFb:
                            AppGlobals.Settings().GsRuntimeFlags[flagIndex] = true;

                            break;

                        case RuntimeGroup.aFC:
                            AppGlobals.Settings().GsRuntimeFlags[flagIndex] = false;

                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    AppGlobals.LogError("cached settings out of date, open/focus the build dialog for automatic synchronization (groupIdx > RuntimeGroups.Length)");
                }
            }
        }

        /// <summary>
        /// Depth is capped at maxDepth, where "..." is returned, which also stops cycles from
        /// recursing forever. Checks run in order: arrays, then collections, then enums, then
        /// non-System types by public field, and finally ToString.
        /// </summary>
        private static string FormatObject(object value, int depth, int maxDepth)
        {
            if (depth == maxDepth)
            {
                return "...";
            }

            if (value == null)
            {
                return "null";
            }

            var type = value.GetType();
            var builder = new StringBuilder();

            if (value is Array)
            {
                var array = value as Array;

                var elementType = type.GetElementType();

                // AssertCondition has an empty body, so a null element type is not caught here.
                AppGlobals.AssertCondition(elementType != null);

                // ReSharper disable PossibleNullReferenceException
                builder.Append(elementType.Name);
                // ReSharper restore PossibleNullReferenceException
                builder.Append("[" + array.Length + "]");

                builder.Append("{");

                for (var index = 0; index < array.Length; ++index)
                {
                    if (index != 0)
                    {
                        builder.Append(", ");
                    }

                    var element = array.GetValue(index);

                    builder.Append(AppGlobals.FormatObject(element, depth + 1, maxDepth));
                }

                builder.Append("}");

                return builder.ToString();
            }

            if (value is ICollection)
            {
                var collection = value as ICollection;

                builder.Append(type.ToString());

                builder.Append("[" + collection.Count + "]");

                builder.Append("{");

                var first = true;
                // ReSharper disable UseMethodAny.9
                foreach (var item in collection)
                {
                    if (!first)
                    {
                        builder.Append(", ");
                    }

                    first = false;

                    builder.Append(AppGlobals.FormatObject(item, depth + 1, maxDepth));
                }
                // ReSharper restore UseMethodAny.9

                builder.Append("}");

                return builder.ToString();
            }

            if (value is Enum)
            {
                return value.ToString();
            }

            // Types outside System namespaces are expanded field by field. Types in a namespace
            // starting with "System", including primitives and strings, use ToString instead.
            if (type.Namespace == null || !type.Namespace.StartsWith("System"))
            {
                builder.Append(type.ToString());
                builder.Append("{");

                var first = true;
                // ReSharper disable LoopCanBeConvertedToQuery
                foreach (var field in type.GetFields().Where(IsPublicField))
                {
                    if (!first)
                    {
                        builder.Append(", ");
                    }

                    first = false;

                    builder.Append(field.Name + "=" + AppGlobals.FormatObject(field.GetValue(value), depth + 1, maxDepth));
                }
                // ReSharper restore LoopCanBeConvertedToQuery

                builder.Append("}");

                return builder.ToString();
            }

            return value.ToString();
        }

        /// <summary>
        /// returns true if the argument indicated batchmode
        /// </summary>
        private static bool IsBatchModeArgument(string argument)
        {
            return argument.Equals("-batchmode");
        }

        /// <summary>
        /// converts backslashes to slashes
        /// </summary>
        private static string NormalizeSlashes(string path, int index)
        {
            return path.Replace('\\', '/');
        }

        private static bool IsEven(int value)
        {
            return value % 2 == 0;
        }

        /// <summary>
        /// simple helper function to skip subversion files
        /// </summary>
        private static bool IsNotSvnPath(string path)
        {
            return !path.Contains(".svn");
        }

        private static bool IsPublicField(FieldInfo field)
        {
            return field.IsPublic;
        }
    }
}
