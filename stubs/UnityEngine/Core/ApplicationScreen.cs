// Stand-ins for UnityEngine.Application (paths are real folders under one root: the environment
// variable DF_DATA_ROOT, else <temp>/df-standin; created on first use; streaming assets are the
// shipped data beside the binaries), Screen, Resolution,
// RefreshRate, QualitySettings and their enums. State only.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        internal static string s_Version = "1.0.0";
        internal static bool s_IsEditor = false;
        internal static string s_Root;

        internal static string Root
        {
            get
            {
                if (s_Root == null)
                {
                    string r = Environment.GetEnvironmentVariable("DF_DATA_ROOT");
                    if (string.IsNullOrEmpty(r)) r = Path.Combine(Path.GetTempPath(), "df-standin");
                    s_Root = Path.GetFullPath(r);
                }
                return s_Root;
            }
        }
        static string Folder(string sub)
        {
            string p = Path.Combine(Root, sub);
            Directory.CreateDirectory(p);
            return p;
        }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return s_IsEditor; } }
        /// <summary>
        /// This stub always reports batch mode, whereas Unity's isBatchMode is true only when the
        /// player was launched with the -batchmode command-line argument.
        /// </summary>
        public static bool isBatchMode { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isConsolePlatform { get { return false; } }
        public static string version { get { return s_Version; } }
        public static string productName { get { return "Game"; } }
        public static string companyName { get { return "Company"; } }
        public static string unityVersion { get { return "stand-in"; } }
        public static string identifier { get { return "stand-in"; } }
        /// <summary>
        /// The stub picks only from the host operating system and always gives a Player value, even
        /// when s_IsEditor is set. Unity gives the Editor values (WindowsEditor, OSXEditor,
        /// LinuxEditor) when running inside the editor.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }
        /// <summary>
        /// The stub is fixed to English, whereas Unity reports the language of the operating
        /// system.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string dataPath { get { return Folder("Data"); } }
        // The game's shipped data: DF_STREAMING_ASSETS, else the StreamingAssets folder that the
        // build copies beside the binaries, else a folder under the root.
        public static string streamingAssetsPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("DF_STREAMING_ASSETS");
                if (!string.IsNullOrEmpty(p)) return Path.GetFullPath(p);
                p = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
                return Directory.Exists(p) ? p : Folder("StreamingAssets");
            }
        }
        public static string temporaryCachePath { get { return Folder("cache"); } }

        public static void Quit() { StandIn.PlayerLoop.quitRequested = true; }
        public static void Quit(int exitCode) { StandIn.PlayerLoop.quitRequested = true; StandIn.PlayerLoop.quitExitCode = exitCode; }
        /// <summary>
        /// The stub only logs the URL, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value { get { return denominator == 0 ? 0.0 : (double)numerator / denominator; } }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate { get { return (int)Math.Round(refreshRateRatio.value); } set { refreshRateRatio = new RefreshRate { numerator = (uint)value, denominator = 1 }; } }
        public override string ToString() { return width + " x " + height + " @ " + refreshRateRatio.value + "Hz"; }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        static Resolution Res(int w, int h) { Resolution r = new Resolution(); r.width = w; r.height = h; r.refreshRate = 60; return r; }
        internal static Resolution[] s_Resolutions = { Res(1280, 720), Res(1600, 900), Res(1920, 1080) };
        internal static int s_Width = 1920;
        internal static int s_Height = 1080;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        /// <summary>
        /// The stub gives a fixed 96, whereas Unity reports the display's actual DPI, or 0 when it
        /// cannot be determined.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static Resolution[] resolutions { get { return (Resolution[])s_Resolutions.Clone(); } }
        public static Resolution currentResolution { get { return Res(s_Width, s_Height); } }
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// The stub changes width and height at once, whereas Unity applies a resolution switch at
        /// the end of the current frame. Neither overload checks or clamps the values it is given.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width; s_Height = height; fullScreen = fullscreen;
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = width; s_Height = height; fullScreenMode = fullscreenMode;
        }
    }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    public static class QualitySettings
    {
        internal static string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = 3;
        public static string[] names { get { return (string[])s_Names.Clone(); } }
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        /// <summary>
        /// The stub ignores applyExpensiveChanges and only stores the index, silently dropping any
        /// out-of-range value. In Unity, changing the level also changes shadows, antiAliasing,
        /// vSyncCount and the other settings of that level; here those properties keep whatever
        /// values were last set on them.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index >= 0 && index < s_Names.Length) s_Level = index;
        }
        public static int globalTextureMipmapLimit { get; set; }
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static int vSyncCount { get; set; } = 1;
    }
}
