/*
 * Copies a built net48 program and the example registry record into a fresh temporary folder. It
 * runs a program from that folder under mono, through xvfb-run when a window is needed, with
 * MONO_REGISTRY_PATH pointing at the copied record. It reads string values back from the record's
 * values.xml files. The folder is deleted on Dispose, so each instance changes only its own copy.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace ProFit.Tests.Setup
{
    /// <summary>
    /// Runs a program built for net48 under Mono (xvfb-run for a window), with a copy of the Windows Installer
    /// stand-in's example record (stubs/msi/record, Mono's registry format) that MONO_REGISTRY_PATH names.
    /// </summary>
    internal sealed class MonoProgram : IDisposable
    {
        private static readonly DirectoryInfo TestOutput = new DirectoryInfo(AppContext.BaseDirectory);
        /// <summary>
        /// Four folders up from the test output folder is taken as the repository root. The output
        /// folder's parent name is taken as the build configuration.
        /// </summary>
        private static readonly string RepoRoot = TestOutput.Parent.Parent.Parent.Parent.FullName;

        public string Folder { get; } = Directory.CreateTempSubdirectory("profit-setup-").FullName;

        public string Record => Path.Combine(Folder, "record");

        /// <summary>
        /// Copies the built program (build/&lt;project&gt;/bin/&lt;configuration&gt;/net48) and the example record.
        /// </summary>
        public MonoProgram(string project)
        {
            // For example, test output under .../bin/Release/<framework> copies
            // build/<project>/bin/Release/net48.
            Copy(Path.Combine(RepoRoot, "build", project, "bin", TestOutput.Parent.Name, "net48"), Folder);
            Copy(Path.Combine(RepoRoot, "stubs/msi/record"), Record);
        }

        private static void Copy(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // The relative path keeps the source's subfolders in the copy.
                var copy = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
                // Gives the copy the source's Unix mode, so executable bits match.
                File.SetUnixFileMode(copy, File.GetUnixFileMode(file));
            }
        }

        /// <summary>
        /// The folder of a registry key of the record (HKEY_LOCAL_MACHINE).
        /// </summary>
        public string Key(string key) => Path.Combine(Record, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));

        public string Value(string key, string name)
        {
            var values = Path.Combine(Key(key), "values.xml");
            // Only a value of type string matches. A missing file or no match returns null.
            var match = File.Exists(values) ? Regex.Match(File.ReadAllText(values), "<value name=\"" + name + "\"\\s+type=\"string\">([^<]*)</value>") : Match.Empty;
            return match.Success ? match.Groups[1].Value : null;
        }

        public (int ExitCode, string Output) Run(bool window, string program, params string[] args)
        {
            // Standard output is captured, and the working folder is the copy.
            var startInfo = new ProcessStartInfo(window ? "xvfb-run" : "mono") { RedirectStandardOutput = true, WorkingDirectory = Folder };
            if (window)
            {
                // With -a, xvfb-run picks a free display number.
                startInfo.ArgumentList.Add("-a");
                startInfo.ArgumentList.Add("mono");
            }
            startInfo.ArgumentList.Add(program);
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            startInfo.Environment["MONO_REGISTRY_PATH"] = Record;
            // The copy comes first on PATH, so programs started by name are found there before
            // anywhere else.
            startInfo.Environment["PATH"] = Folder + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(startInfo))
            {
                // Reading output before waiting keeps a full pipe from blocking the child while
                // the test waits up to 120000 ms, two minutes.
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000), program + " did not end");
                return (process.ExitCode, output.Result);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
