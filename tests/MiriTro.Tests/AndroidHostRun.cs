using System;
using System.Diagnostics;
using System.IO;

namespace MiriTro.Tests
{
    /// <summary>
    /// Runs the program as the README starts it: the Android host with a data folder of its own,
    /// fed one command a line; the output holds the screen after each.
    /// </summary>
    public static class AndroidHostRun
    {
        private static readonly string HostDll = Built("AndroidHost", "AndroidHost.dll");

        /// <summary>A program of stubs/ as the build left it, in the configuration the tests run in.</summary>
        public static string Built(string project, string dll) => Path.Combine(RepositoryRoot(), "stubs", project, "bin",
            new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name, "net10.0", dll);

        public static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "MiriTro.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string NewDataFolder() => Directory.CreateTempSubdirectory("zalrebex-test-").FullName;

        public static string Run(string dataFolder, string device, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{HostDll}\" --data \"{dataFolder}\" --device {device}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using var process = Process.Start(start);
            foreach (var command in commands)
                process.StandardInput.WriteLine(command);
            process.StandardInput.Close();
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(120_000))
                process.Kill();
            return output + error.Result;
        }
    }
}
