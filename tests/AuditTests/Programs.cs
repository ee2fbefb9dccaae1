/*
 * Locates the repository root and runs built programs as child dotnet processes with chosen
 * environment settings. Start takes the dll from the same build output folder as the tests, adds
 * the arguments and settings, and returns the running process with its standard output redirected.
 * Run waits up to two minutes for that process and collects its output, and Msol is Run for
 * MSOLcsharp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AuditTests
{
    /// <summary>Starts the built programs as a user does: a child process, with settings in its environment.</summary>
    static class Programs
    {
        public static readonly string Root = FindRoot();

        public static readonly Dictionary<string, string> MsolSettings = new Dictionary<string, string>
        {
            ["PSModulePath"] = Path.Combine(Root, "stubs"),
            ["TENANT_DATA"] = Path.Combine(Root, "stubs", "tenant.json"),
            ["AWS_REGION"] = "us-east-1",
            ["AWS_EC2_METADATA_DISABLED"] = "true",
        };

        static string FindRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Audit.slnx")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        /// <summary>The program's built dll, from the same configuration as this test build.</summary>
        static string Dll(string projectFolder, string name)
        {
            // If the tests run from Root/tests/AuditTests/bin/Debug/F/, output is bin/Debug/F, so
            // MSOLcsharp.dll is looked for in Root/002_MSOLcsharp/src/bin/Debug/F/.
            string output = Path.GetRelativePath(Path.Combine(Root, "tests", "AuditTests"), AppContext.BaseDirectory);
            return Path.Combine(Root, projectFolder, output, name + ".dll");
        }

        public static Process Start(string projectFolder, string name, IDictionary<string, string> settings, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Dll(projectFolder, name));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            foreach (var setting in settings)
            {
                // The child inherits this process's environment; these entries add to it or
                // replace variables of the same name.
                start.Environment[setting.Key] = setting.Value;
            }
            return Process.Start(start);
        }

        /// <summary>Runs a program to its end and returns its exit code and everything it printed.</summary>
        public static (int ExitCode, string Output) Run(string projectFolder, string name, IDictionary<string, string> settings, params string[] args)
        {
            using var process = Start(projectFolder, name, settings, args);
            // Output is read while waiting, so a child that fills the pipe buffer does not stall
            // and run into the timeout.
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(120000))
            {
                process.Kill(true);
                throw new TimeoutException(name + " did not end");
            }
            return (process.ExitCode, output.Result);
        }

        public static string Msol(IDictionary<string, string> settings, params string[] args)
        {
            return Run("002_MSOLcsharp/src", "MSOLcsharp", settings, args).Output;
        }
    }
}
