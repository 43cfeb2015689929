using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace MonsterShooter.Tests
{
    /// <summary>
    /// Points HOME at a temporary folder before any test runs, so that the user folders
    /// (PathHelper: saves, logs, config) are made there and not in the real home; removed at exit.
    /// </summary>
    internal static class TempHome
    {
        [ModuleInitializer]
        internal static void Redirect()
        {
            string home = Path.Combine(Path.GetTempPath(), "MonsterShooter.Tests." + Environment.ProcessId);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(home, true);
        }
    }
}
