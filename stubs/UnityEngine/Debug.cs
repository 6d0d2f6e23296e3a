// Stand-in for UnityEngine.Debug (Unity engine): log lines go to the console (standard error).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Off by default: the game logs a great deal; the host turns it on with SPADES_LOG=1.</summary>
        public static bool Verbose = Environment.GetEnvironmentVariable("SPADES_LOG") == "1";

        public static void Log(object message) { if (Verbose) Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Log("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

        public static void LogException(Exception exception)
        {
            lock (Engine.Exceptions) Engine.Exceptions.Add(exception);
            Console.Error.WriteLine("Exception: " + exception);
        }

    }
}
