// Stand-in for Kochava.Tracker (the Kochava attribution SDK), which no registry serves. Nothing is
// sent anywhere: the device id is this machine's, as SystemInfo reports it. Called members only.
using UnityEngine;

namespace Kochava
{
    public static class Tracker
    {
        public static string GetDeviceId()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
