// Stand-in for UnityEngine.SystemInfo (Unity's device information), which no registry serves.
// The fields describe the machine the program runs on. Called members only.
using System;
using System.Runtime.InteropServices;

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
    }
}
