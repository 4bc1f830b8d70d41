/*
 * Finds the repository root by walking up from the test output folder to the folder holding
 * Challenger.sln, then builds the paths of the launcher and server executables in the same build
 * configuration as the tests, and of test data files. NewHome makes a fresh, empty temporary
 * folder for each call.
 */
using System;
using System.IO;

namespace Challenger.Tests.Driver
{
    // Where the built programs lie: beside this test assembly's configuration (bin/<Configuration>/net48).
    static class Paths
    {
        /// <summary>
        /// The trailing separator of BaseDirectory is trimmed so that Output names the net48 folder
        /// itself, on which Configuration and FindRoot rely.
        /// </summary>
        static readonly DirectoryInfo Output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

        public static readonly string Root = FindRoot();

        /// <summary>
        /// From .../bin/Debug/net48 the parent's name is Debug, so the launcher and server are
        /// taken from their own bin/Debug/net48.
        /// </summary>
        static string Configuration => Output.Parent.Name;

        public static string Launcher => Path.Combine(Root, "stubs", "Android", "Launcher", "bin", Configuration, "net48", "Launcher.exe");

        public static string Server => Path.Combine(Root, "stubs", "ChgServer", "bin", Configuration, "net48", "ChgServer.exe");

        public static string Data(string name) => Path.Combine(Root, "tests", "Challenger.Tests", "Data", name);

        static string FindRoot()
        {
            for (var dir = Output; dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Challenger.sln")))
                {
                    return dir.FullName;
                }
            }
            // With no Challenger.sln in any folder up to the drive root, every path here is
            // unusable, so the type's initialization fails.
            throw new InvalidOperationException("Challenger.sln not found above " + Output.FullName);
        }

        public static string NewHome()
        {
            // The GUID in N form is 32 hex digits without hyphens, so each call gets its own
            // folder name.
            string home = Path.Combine(Path.GetTempPath(), "chg-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }
    }
}
