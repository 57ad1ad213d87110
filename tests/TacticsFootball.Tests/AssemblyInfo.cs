using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game's tests share the engine stand-in's one frame loop and process-wide settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TacticsFootball.Tests
{
    internal static class TestSettings
    {
        /// <summary>
        /// Before anything reads Application.persistentDataPath, which keeps the first folder it
        /// sees: the tests' PlayerPrefs, statistics and logs go to a fresh folder of their own.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tf-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        }
    }
}
