// Stand-in for System.Configuration.Install.ManagedInstallerClass, which Mono does not implement
// (and whose service installers don't run there). It records or removes each service that an
// installer marked [RunInstaller(true)] describes, in the files that stubs/ServiceController.cs
// keeps. Compiled into the exe only when the build is not on Windows.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace System.Configuration.Install
{
    public static class ManagedInstallerClass
    {
        // The last argument is the assembly's path; a "/u" before it uninstalls.
        public static void InstallHelper(string[] args)
        {
            string path = args[args.Length - 1];
            bool uninstall = args.Take(args.Length - 1).Contains("/u");
            foreach (Type type in Assembly.LoadFrom(path).GetTypes())
            {
                var run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (run == null || !run.RunInstaller)
                    continue;
                var installer = (Installer)Activator.CreateInstance(type);
                foreach (ServiceInstaller service in installer.Installers.OfType<ServiceInstaller>())
                {
                    string folder = ServiceController.Folder(service.ServiceName);
                    if (uninstall)
                    {
                        if (!Directory.Exists(folder))
                            throw new InvalidOperationException("Service " + service.ServiceName + " is not installed.");
                        var controller = new ServiceController(service.ServiceName);
                        if (controller.Status != ServiceControllerStatus.Stopped)
                            controller.Stop();
                        Directory.Delete(folder, true);
                    }
                    else
                    {
                        if (Directory.Exists(folder))
                            throw new InvalidOperationException("Service " + service.ServiceName + " is already installed.");
                        Directory.CreateDirectory(folder);
                        File.WriteAllText(Path.Combine(folder, "path"), path);
                    }
                }
            }
        }
    }
}
