// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController), which
// Mono does not implement. An installed service is the folder <temp>/services/<name> with a file
// "path" holding the exe's path; a started service runs under mono-service, whose process id is in
// the folder's file "lock". Compiled into the exe only when the build is not on Windows.
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        internal static string Folder(string name)
        {
            return Path.Combine(Path.GetTempPath(), "services", name);
        }

        public static ServiceController[] GetServices()
        {
            string services = Folder("");
            if (!Directory.Exists(services))
                return new ServiceController[0];
            return Directory.GetDirectories(services).Select(folder => new ServiceController(Path.GetFileName(folder))).ToArray();
        }

        public ServiceControllerStatus Status
        {
            get
            {
                int id = LockProcess();
                if (id == 0 || kill(id, 0) != 0)
                    return ServiceControllerStatus.Stopped;
                return id == Process.GetCurrentProcess().Id ? ServiceControllerStatus.StartPending : ServiceControllerStatus.Running;
            }
        }

        public void Start()
        {
            string path = Path.Combine(Folder(ServiceName), "path");
            if (!File.Exists(path))
                throw new InvalidOperationException("Service " + ServiceName + " is not installed.");
            // setsid runs the service in a session of its own, apart from the caller's terminal and signals.
            var info = new ProcessStartInfo("setsid", "mono-service -l:\"" + Path.Combine(Folder(ServiceName), "lock") + "\" \"" + File.ReadAllText(path) + "\"") { UseShellExecute = false };
            Process.Start(info).WaitForExit();
        }

        public void Stop()
        {
            kill(LockProcess(), SIGTERM);
            while (Status != ServiceControllerStatus.Stopped)
                Thread.Sleep(100);
        }

        // The process id that mono-service wrote to the lock file, or 0 when there is none.
        private int LockProcess()
        {
            int id;
            try
            {
                int.TryParse(File.ReadAllText(Path.Combine(Folder(ServiceName), "lock")).Trim(), out id);
            }
            catch (IOException)
            {
                id = 0;
            }
            return id;
        }

        private const int SIGTERM = 15;

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);
    }
}
