// Stand-ins for UnityEngine.Time (driven by UnityEngine.StandIn.PlayerLoop.Frame), UnityEngine.Random
// (Range(int,int) max-exclusive, Range(float,float) max-inclusive; seedable by the harness) and
// UnityEngine.Debug (writes to standard output with a short prefix for warnings and errors).
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time;
        internal static double s_TimeD;
        internal static float s_DeltaTime;
        internal static float s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static double s_Realtime;
        internal static int s_FrameCount;
        internal static float s_TimeScale = 1f;
        internal static float s_FixedDeltaTime = 0.02f;
        internal static float s_LevelLoadTime;

        public static float time { get { return s_Time; } }
        public static double timeAsDouble { get { return s_TimeD; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        /// <summary>
        /// Returns the raw frame delta in this stub, whereas Unity returns a smoothed deltaTime.
        /// </summary>
        public static float smoothDeltaTime { get { return s_DeltaTime; } }
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
        public static double realtimeSinceStartupAsDouble { get { return s_Realtime; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        /// <summary>
        /// fixedTime gives the frame time here; in Unity it is the time at which the latest
        /// FixedUpdate started.
        /// </summary>
        public static float fixedTime { get { return s_Time; } }
        public static float fixedUnscaledTime { get { return s_UnscaledTime; } }
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = value; } }
        public static float fixedUnscaledDeltaTime { get { return s_FixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || float.IsNaN(value)) { Debug.LogWarning("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_TimeScale = value;
            }
        }
        /// <summary>
        /// Always false in this stub; in Unity it is true while FixedUpdate callbacks run.
        /// </summary>
        public static bool inFixedTimeStep { get { return false; } }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 1 unless DF_RANDOM_SEED holds an integer, so runs repeat; Unity seeds its
        /// generator differently on each start.
        /// </summary>
        static System.Random s_Rng = new System.Random(DefaultSeed());

        static int DefaultSeed()
        {
            string s = Environment.GetEnvironmentVariable("DF_RANDOM_SEED");
            int seed;
            if (s != null && int.TryParse(s, out seed)) return seed;
            return 1;
        }

        internal static void Seed(int seed) { s_Rng = new System.Random(seed); }
        public static void InitState(int seed) { Seed(seed); }

        // uniform in [0, 1] inclusive of both ends
        static float Unit() { return s_Rng.Next(0, 16777217) / 16777216f; }

        public static float value { get { return Unit(); } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * Unit();
        }
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return s_Rng.Next(minInclusive, maxExclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            return s_Rng.Next(maxExclusive + 1, minInclusive + 1);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = insideUnitSphere;
                    float m = v.magnitude;
                    if (m > 1e-4f) return v / m;
                }
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
        public static Quaternion rotation
        {
            get
            {
                // uniform random rotation (Shoemake)
                double u1 = s_Rng.NextDouble(), u2 = s_Rng.NextDouble() * 2 * Math.PI, u3 = s_Rng.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// Fixed true here; Unity gives true only in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        internal static void Write(LogType type, string text)
        {
            StandIn.PlayerLoop.CountLog(type, text);
            // With StandIn.PlayerLoop.quietLog set, plain Log messages are counted but not
            // printed; Unity prints them.
            if (type == LogType.Log && StandIn.PlayerLoop.quietLog) return;
            string prefix;
            switch (type)
            {
                case LogType.Warning: prefix = "[warning] "; break;
                case LogType.Error: prefix = "[error] "; break;
                case LogType.Assert: prefix = "[assert] "; break;
                case LogType.Exception: prefix = "[exception] "; break;
                default: prefix = ""; break;
            }
            Console.Out.WriteLine(prefix + text);
        }
        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Str(message)); }
        public static void Log(object message, Object context) { Write(LogType.Log, Str(message)); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message)); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, Str(message)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Str(message)); }
        public static void LogError(object message, Object context) { Write(LogType.Error, Str(message)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception == null ? "Null" : exception.ToString()); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void LogAssertion(object message) { Write(LogType.Assert, Str(message)); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message)); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, Str(message)); }
        /// <summary>
        /// The draw calls and Break have empty bodies here; in the Editor Unity draws the line in
        /// the Scene view and Break pauses play.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }
    }
}
