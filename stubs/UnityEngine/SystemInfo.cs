// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>The device: this machine's OS, processors and memory; no graphics device (the stand-in draws nothing).</summary>
    public static class SystemInfo
    {
        /// <summary>Stable for this machine and user: a hash of the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static string deviceModel
        {
            get { return "Engine stand-in (" + Environment.MachineName + ")"; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static string processorType
        {
            get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        /// <summary>In megabytes.</summary>
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static string graphicsDeviceName
        {
            get { return "none"; }
        }

        public static string graphicsDeviceVendor
        {
            get { return "none"; }
        }

        public static int graphicsDeviceID
        {
            get { return 0; }
        }

        public static int graphicsDeviceVendorID
        {
            get { return 0; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "none"; }
        }

        public static int graphicsShaderLevel
        {
            get { return 0; }
        }

        public static bool supportsShadows
        {
            get { return false; }
        }

        /// <summary>Render textures are plain pixel buffers here (see RenderTexture).</summary>
        public static bool supportsRenderTextures
        {
            get { return true; }
        }

        public static bool supportsImageEffects
        {
            get { return false; }
        }
    }
}
