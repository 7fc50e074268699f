// Stand-in for the Unity engine's device facts and remote settings (UnityEngine): SystemInfo
// describes the host this runs on; RemoteSettings has no server, so every key keeps its default.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceModel => Environment.MachineName;
        public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
        public static string graphicsDeviceName => "none";
        public static string graphicsDeviceVersion => "none";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsMemorySize => 0;
    }

    public static class RemoteSettings
    {
        public static bool HasKey(string key) => false;
        public static bool GetBool(string key, bool defaultValue = false) => defaultValue;
        public static string GetString(string key, string defaultValue = "") => defaultValue;
    }
}
