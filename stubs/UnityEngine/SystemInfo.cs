// Stand-in for UnityEngine.SystemInfo (Unity's device information), which no registry serves.
// The device fields describe the machine the program runs on. There is no graphics device: the
// graphics fields answer plainly ("Stand-in", the Null device type, no video memory), and the host
// or a test may set them to describe a device (e.g. for the quality-settings rules). No render
// texture is ever allocated, so every format is supported. Called members only.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return RuntimeInformation.OSArchitecture.ToString(); }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string graphicsDeviceName { get; set; } = "Stand-in";
        public static string graphicsDeviceVendor { get; set; } = "Stand-in";
        public static string graphicsDeviceVersion { get; set; } = "Stand-in";
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Null;
        public static int graphicsDeviceID { get; set; }
        public static int graphicsDeviceVendorID { get; set; }
        public static bool graphicsMultiThreaded { get; set; }
        public static int graphicsShaderLevel { get; set; }

        /// <summary>Video memory in megabytes.</summary>
        public static int graphicsMemorySize { get; set; }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return Enum.IsDefined(typeof(RenderTextureFormat), format);
        }
    }
}
