/*
 * Gathers hardware and OS details for the running device and derives two strings from them, a
 * fingerprint and a device key. The constructor builds the fingerprint first: it joins model, OS,
 * CPU, memory, graphics, hardware address and device identifier values into a query-like string,
 * then Base64-encodes the UTF-8 bytes. The device key is ByteDecoder.A applied to the device's
 * unique identifier on iOS and Android, or to the fingerprint on other platforms. The static
 * helpers read Android system files for CPU details and fall back to Unity's SystemInfo elsewhere.
 */
namespace Utilities
{
    using Splines;
    using System;
    using System.Text;
    using UnityEngine;

    public class DeviceInfo
    {
        private string deviceKey;
        private string fingerprint;

        public DeviceInfo()
        {
            // The fingerprint must be set before the switch, because the default branch reads it
            // back through GetFingerprint.
            this.SetFingerprint(this.BuildFingerprint());
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    this.SetDeviceKey(ByteDecoder.A(SystemInfo.deviceUniqueIdentifier));
                    break;

                default:
                    this.SetDeviceKey(ByteDecoder.A(this.GetFingerprint()));
                    break;
            }
        }

        public static string GetCpuInfo()
        {
            string processorType = SystemInfo.processorType;
            // Only Android replaces Unity's processor string. Elsewhere, or when the file can't be
            // read, SystemInfo.processorType is returned unchanged.
            if (Application.platform == RuntimePlatform.Android)
            {
                string path = "/proc/cpuinfo";
                string input = AppGlobals.ReadTextFile(path);
                if (input == null)
                {
                    AppGlobals.LogError("could not read cpu info.", null);
                }
                else
                {
                    string implementer = string.Empty;
                    string architecture = string.Empty;
                    string variant = string.Empty;
                    string part = string.Empty;
                    string revision = string.Empty;
                    // Each line is checked against five prefixes. If a prefix occurs on more than
                    // one line the last one wins, and a field never found stays empty.
                    string[] lines = input.Split(new char[] { '\n' });
                    foreach (string line in lines)
                    {
                        if (line.StartsWith("CPU implementer"))
                        {
                            implementer = ExtractValue(line);
                        }
                        else if (line.StartsWith("CPU architecture"))
                        {
                            architecture = ExtractValue(line);
                        }
                        else if (line.StartsWith("CPU variant"))
                        {
                            variant = ExtractValue(line);
                        }
                        else if (line.StartsWith("CPU part"))
                        {
                            part = ExtractValue(line);
                        }
                        else if (line.StartsWith("CPU revision"))
                        {
                            revision = ExtractValue(line);
                        }
                    }
                    // The five fields are joined by semicolons, so a file with none of them gives
                    // ";;;;".
                    processorType = string.Concat(new object[] { implementer, ";", architecture, ";", variant, ";", part, ";", revision });
                }
            }
            return processorType;
        }

        /// <summary>
        /// Returns an empty string on every platform but Android, and on Android when the file
        /// can't be read.
        /// </summary>
        public static string GetCpuMaxFrequency()
        {
            string frequency = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                string path = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
                string input = AppGlobals.ReadTextFile(path);
                if (input == null)
                {
                    AppGlobals.LogError("could not read cpu frequency.", null);
                }
                else
                {
                    // The file text is returned as read, without trimming.
                    frequency = input;
                }
            }
            return frequency;
        }

        /// <summary>
        /// Works like GetCpuMaxFrequency but reads the current scaling frequency file.
        /// </summary>
        public static string GetCpuCurrentFrequency()
        {
            string frequency = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                string path = "/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq";
                string input = AppGlobals.ReadTextFile(path);
                if (input == null)
                {
                    AppGlobals.LogError("could not read current cpu frequency.", null);
                }
                else
                {
                    frequency = input;
                }
            }
            return frequency;
        }

        /// <summary>
        /// The major version, "10.3" yields 10. Returns -1 off iOS, and 0 when it is not a number.
        /// </summary>
        public static float GetIosVersion()
        {
            float result = -1f;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string version = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
                float.TryParse(version.Split('.')[0], out result);
            }
            return result;
        }

        public static string GetDeviceModel()
        {
            string deviceModel = SystemInfo.deviceModel;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iOS, a non-empty "platform" value saved in PlayerPrefs takes precedence over
                // SystemInfo.deviceModel.
                string platform = PlayerPrefs.GetString("platform");
                if (!string.IsNullOrEmpty(platform))
                {
                    deviceModel = platform;
                }
            }
            return deviceModel;
        }

        private string BuildFingerprint()
        {
            int index;
            string macAddress = string.Empty;
            string[] macAddresses = VibrationService.GetHardwareAddresses();
            if (macAddresses != null)
            {
                // Puts "/" between the addresses, so ["a", "b"] becomes "a/b"; a null array leaves
                // the field empty.
                for (index = 0; index < macAddresses.Length; index++)
                {
                    macAddress = macAddress + macAddresses[index];
                    if (index < (macAddresses.Length - 1))
                    {
                        macAddress = macAddress + "/";
                    }
                }
            }
            // Calls the CPU helpers, so on Android building the fingerprint reads the system files
            // and may log errors.
            string description = string.Concat(new object[] { "U1&MODEL=", GetDeviceModel(), "&OS=", SystemInfo.operatingSystem, "&CPU=", GetCpuInfo(), "&CPU_COUNT=", SystemInfo.processorCount, "&CPU_FREQ=", GetCpuMaxFrequency(), "&SYS_MEM=", SystemInfo.systemMemorySize, "&VIDEO_MEMSIZE=", SystemInfo.graphicsMemorySize, "&VIDEO=", SystemInfo.graphicsDeviceName, "&GFX_VENDOR=", SystemInfo.graphicsDeviceVendor, "&GFX_DEVICEID=", SystemInfo.graphicsDeviceID, "&GFX_VENDORID=", SystemInfo.graphicsDeviceVendorID, "&GFX_APIVERSION=", SystemInfo.graphicsDeviceVersion, "&GFX_SHADERVERSION=", SystemInfo.graphicsShaderLevel, "&GFX_CAP_SHADOWS=", SystemInfo.supportsShadows, "&GFX_CAP_RENDERTEX=", SystemInfo.supportsRenderTextures, "&GFX_CAP_IMAGEFX=", SystemInfo.supportsImageEffects, "&MAC=", macAddress, "&DEVICE=", SystemInfo.deviceUniqueIdentifier });
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(description));
        }

        private static string ExtractValue(string line)
        {
            string value = string.Empty;
            // Takes the text after the first colon and trims it: "CPU part : 7" gives "7". A line
            // without a colon gives an empty string.
            int index = line.IndexOf(':');
            if (index >= 0)
            {
                value = line.Substring(index + 1);
                value = value.Trim();
            }
            return value;
        }

        public string GetDeviceKey() => 
            this.deviceKey;

        private void SetDeviceKey(string value)
        {
            this.deviceKey = value;
        }

        public string GetFingerprint() => 
            this.fingerprint;

        private void SetFingerprint(string value)
        {
            this.fingerprint = value;
        }
    }
}
