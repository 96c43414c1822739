// Stand-in for BepInEx's logging: a named source whose lines go to the console and to one list
// that the example and the tests read.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public static class Logger
    {
        public static readonly List<string> Lines = new List<string>();
        public static bool Echo = true;

        internal static void Write(LogLevel level, string source, object data)
        {
            var line = $"[{level,-7}:{source,10}] {data}";
            lock (Lines) Lines.Add(line);
            if (Echo) Console.WriteLine(line);
        }
    }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void Log(LogLevel level, object data) => Logger.Write(level, SourceName, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
