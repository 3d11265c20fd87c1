using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DNSLockdown.Tests
{
    // Runs the built exe as its own process, as a user would, with its own temp folder (where the
    // stand-ins in stubs/ keep the services) and stubs/ on PATH for sc.exe.
    public class InstallTests : IDisposable
    {
        private readonly string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DNSLockdown.exe");

        private string Service(string file = "")
        {
            return Path.Combine(temp, "services", "DNSLockdown", file);
        }

        private int Run(string switches)
        {
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                stubs = Path.GetDirectoryName(stubs);
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + switches) { UseShellExecute = false };
            info.EnvironmentVariables["TMPDIR"] = temp;
            info.EnvironmentVariables["PATH"] = Path.Combine(stubs, "stubs") + ":" + info.EnvironmentVariables["PATH"];
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // sc.exe and the service start in the background, so their files fill a little later.
        private static string WaitFor(string file)
        {
            string text = "";
            for (int tries = 0; tries < 100 && text == ""; tries++)
            {
                System.Threading.Thread.Sleep(100);
                text = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            }
            return text;
        }

        // Whether the process still runs after the given time. Mono can't wait for a process that it
        // didn't start itself.
        private static bool RunsAfter(int id, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (Directory.Exists("/proc/" + id) && watch.ElapsedMilliseconds < milliseconds)
                System.Threading.Thread.Sleep(100);
            return Directory.Exists("/proc/" + id);
        }

        [Fact]
        public void InstallStartsTheServiceAndUninstallStopsAndRemovesIt()
        {
            Assert.Equal(0, Run("/is"));
            Assert.Equal(exe, File.ReadAllText(Service("path")));
            Assert.Equal("auto", WaitFor(Service("start")));
            int service = int.Parse(WaitFor(Service("lock")));
            // mono-service ends at once when Main doesn't reach ServiceBase.Run.
            Assert.True(RunsAfter(service, 2000));

            Assert.Equal(0, Run("/us"));
            Assert.False(RunsAfter(service, 10000));
            Assert.False(Directory.Exists(Service()));
        }

        [Fact]
        public void InstallThatCannotWriteTheRecordInstallsAndStartsNothing()
        {
            File.WriteAllText(Path.Combine(temp, "services"), "");

            // Starting a service that isn't installed would throw and end the exe with an error.
            Assert.Equal(0, Run("/is"));
            Assert.True(File.Exists(Path.Combine(temp, "services")));
        }

        public void Dispose()
        {
            if (Directory.Exists(Service()))
                Run("/us");
            Directory.Delete(temp, true);
        }
    }
}
