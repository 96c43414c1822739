// Stand-in for part of the Unity engine: Debug (the log, written to the console), SerializeField
// and UnityException. Not the engine rebuilt: only the members the plug-in and the game stand-in
// call.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string level = type == LogType.Log ? "Info" : type == LogType.Warning ? "Warning" : "Error";
            Console.WriteLine("[" + level + "] " + text);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message);
            if (exception.StackTrace != null)
            {
                Console.WriteLine(exception.StackTrace);
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
