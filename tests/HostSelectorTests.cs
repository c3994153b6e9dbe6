/*
 * Runs the built selector as a child process and checks which host program, if any, was handed the
 * link. RunSelector writes an executable shell script named after the host beside the selector.
 * The script writes its first argument to a .args file. The tests compare that file's text with
 * the link, or expect that no file appears.
 */
using System.Diagnostics;
using Xunit;

namespace ProFit.Tests
{
    /// <summary>
    /// Remote-fitting link: the host selector hands a remote-fitting link to the host program its osName names.
    /// Runs the built selector, with stand-in host programs (shell scripts) beside it that record
    /// the link they are given.
    /// </summary>
    public class HostSelectorTests
    {
        private static readonly string Selector = Path.Combine(AppContext.BaseDirectory, "ProFit.Host.Selector");

        private static string RunSelector(string host, int waitTenths, params string[] args)
        {
            var record = Path.Combine(AppContext.BaseDirectory, host + ".args");
            var script = Path.Combine(AppContext.BaseDirectory, host + ".exe");
            // Removes the record left by an earlier run, so an existing file can only mean that
            // this run started the host.
            File.Delete(record);
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s' \"$1\" > \"" + record + "\"\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var startInfo = new ProcessStartInfo(Selector);
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (var selector = Process.Start(startInfo))
            {
                selector.WaitForExit();
                // The selector must exit with 0 even when it starts nothing, as in every case of
                // the second theory.
                Assert.Equal(0, selector.ExitCode);
            }
            // The host may still be running after the selector exits, so this polls every 100 ms
            // up to waitTenths times: 50 allows about 5 seconds, 10 about one second.
            for (var i = 0; i < waitTenths && !File.Exists(record); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(record) ? File.ReadAllText(record) : null;
        }

        [Theory]
        [InlineData("PB", "ProFit.Host.PatientBase")]
        [InlineData("NOAH4", "ProFit.Host.Noah4Host")]
        public void LinkIsHandedToTheHostItsOsNameNames(string osName, string host)
        {
            var link = "profitremotefitting://osName=" + osName + "&session=a b";

            Assert.Equal(link, RunSelector(host, 50, link));
        }

        [Theory]
        [InlineData("osName=PB")]
        [InlineData("profitremotefitting://session=1")]
        [InlineData("profitremotefitting://osName=pb")]
        [InlineData("profitremotefitting://osName=PB", "second")]
        public void LinkWithoutSchemeOsNameOrKnownHostStartsNothing(params string[] args)
        {
            // The four cases are a link without the scheme, one without osName, a lowercase
            // osName, and a correct link followed by an extra argument. Each must leave the
            // PatientBase host unstarted.
            Assert.Null(RunSelector("ProFit.Host.PatientBase", 10, args));
        }
    }
}
