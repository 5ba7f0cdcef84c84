// Stand-in for Unity's device services: plain answers about this machine, no device is rebuilt.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string s_id;

        public static string deviceModel { get { return "StandIn"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int systemMemorySize { get { return 4096; } }
        public static string graphicsDeviceName { get { return "none"; } }

        // Stable per machine: a hash of the machine name.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                    s_id = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return s_id;
            }
        }
    }

    public enum FullScreenMovieControlMode { CancelOnInput = 2, Hidden = 3 }

    public enum FullScreenMovieScalingMode { AspectFill = 2 }

    public static class Handheld
    {
        // No movie player: nothing is shown. As on a device, the game is paused while the movie
        // plays and resumes on the next frame, when the movie is over.
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            EngineLoop.SendToAll("OnApplicationPause", true);
            EngineLoop.NextFrame(() => EngineLoop.SendToAll("OnApplicationPause", false));
            return false;
        }
    }

    public static class QualitySettings
    {
        static readonly string[] s_names = { "Low", "High" };
        static int s_level = s_names.Length - 1;

        public static string[] names { get { return (string[])s_names.Clone(); } }

        public static int GetQualityLevel() { return s_level; }

        public static void SetQualityLevel(int index)
        {
            if (index >= 0 && index < s_names.Length) s_level = index;
        }
    }
}
