// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>Log to the console: messages to stdout, warnings and errors to stderr.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(Format(message));
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + Format(message));
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Format(message));
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        private static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
