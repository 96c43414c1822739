// Stand-in for part of the Unity engine: Debug (the log), Application, LayerMask, the attributes
// and UnityException. Not the engine rebuilt: only the members the plug-in and the game stand-in
// call. Debug writes to the console and keeps the lines for tests and the example (Debug.Lines,
// Debug.Logged: stand-in only).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static readonly List<string> _lines = new List<string>();

        /// <summary>
        /// Stand-in only: every line logged since the last Frames.Reset, as "[Info] ...",
        /// "[Warning] ..." or "[Error] ..." (a copy).
        /// </summary>
        public static List<string> Lines
        {
            get
            {
                lock (_lines)
                {
                    return new List<string>(_lines);
                }
            }
        }

        /// <summary>Stand-in only: raised for each line logged, with its type and message.</summary>
        public static event Action<LogType, string> Logged;

        internal static void ClearLines()
        {
            lock (_lines)
            {
                _lines.Clear();
            }
        }

        private static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            string level = type == LogType.Log ? "Info" : type == LogType.Warning ? "Warning" : "Error";
            string line = "[" + level + "] " + text;
            lock (_lines)
            {
                _lines.Add(line);
            }
            Console.WriteLine(line);
            Logged?.Invoke(type, text);
            Application.RaiseLog(text, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        /// <summary>Logged as "[Error] Type: message"; the stack trace goes to the console and to Application.logMessageReceived.</summary>
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
            if (exception.StackTrace != null)
            {
                Console.WriteLine(exception.StackTrace);
            }
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message);
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);

        public static bool isPlaying => true;
        public static bool isEditor => false;

        /// <summary>True without a graphics device (a dedicated server).</summary>
        public static bool isBatchMode => SystemInfo.graphicsDeviceType == Rendering.GraphicsDeviceType.Null;

        public static string version => "2022.3.17f1";
        public static string unityVersion => "2022.3.17";
        public static string productName => "Valheim";
        public static string companyName => "IronGate";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static string persistentDataPath => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valheim-standin");
        public static string dataPath => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valheim-standin", "valheim_Data");

        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();
    }

    /// <summary>Layers by a fixed table of the game's layer names.</summary>
    public struct LayerMask
    {
        private int m_Mask;

        private static readonly string[] Names = Table();

        private static string[] Table()
        {
            var names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "effect";
            names[9] = "character";
            names[10] = "piece";
            names[11] = "terrain";
            names[12] = "item";
            names[13] = "ghost";
            names[14] = "character_trigger";
            names[15] = "static_solid";
            names[16] = "piece_nonsolid";
            names[17] = "character_ghost";
            names[18] = "hitbox";
            names[19] = "skybox";
            names[20] = "Default_small";
            names[21] = "WaterVolume";
            names[22] = "weapon";
            names[23] = "blocker";
            names[24] = "pathblocker";
            names[25] = "viewblock";
            names[26] = "character_net";
            names[27] = "character_noenv";
            names[28] = "vehicle";
            names[29] = "smoke";
            return names;
        }

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>The layer's number, or -1 for a name not in the table.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeReference : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }
}
