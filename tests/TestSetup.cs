using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Points Application.persistentDataPath at a fresh temporary folder before any test runs: the server's
        /// MapDataServer.mapFolder is a static read once, so it must be set before that class is first touched.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "glade-tests-" + Guid.NewGuid().ToString("N")));
        }
    }
}
