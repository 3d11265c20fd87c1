/*
 * Registers this executable as a Windows service when the assembly is run through the installer
 * tooling, such as ManagedInstallerClass.InstallHelper in SelfInstaller. The RunInstaller
 * attribute lets that tooling find the class. InitializeComponent builds a process installer set
 * to LocalSystem and a service installer named DNSLockdown, then adds both to Installers. That
 * name must match the one Service1 and Main use, or install, start and uninstall would address
 * different services.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;


namespace DNSLockdown
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {

        public ProjectInstaller()
        {
            // Builds and adds the child installers; without this call Installers stays empty and
            // installing registers nothing.
            InitializeComponent();
        }

        // Installer overrides Dispose to clean up the
        // component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Component Designer.
        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Component Designer.
        // it can be modified by using the Component Designer.
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            ServiceProcessInstaller1 = new ServiceProcessInstaller();
            ServiceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            ServiceInstaller1 =new ServiceInstaller();
            ServiceProcessInstaller1.Password = null;
            ServiceProcessInstaller1.Username = null;
            ServiceInstaller1.ServiceName = "DNSLockdown";
            this.Installers.AddRange(new System.Configuration.Install.Installer[] { ServiceProcessInstaller1, ServiceInstaller1 });
        }
        private ServiceProcessInstaller _ServiceProcessInstaller1;

        internal virtual ServiceProcessInstaller ServiceProcessInstaller1
        {
            get
            {
                return _ServiceProcessInstaller1;
            }
            // Synchronized locks on the instance while the field is replaced.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _ServiceProcessInstaller1 = value;
            }
        }

        private ServiceInstaller _ServiceInstaller1;

        internal virtual ServiceInstaller ServiceInstaller1
        {
            get
            {
                return _ServiceInstaller1;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _ServiceInstaller1 = value;
            }
        }
    }
}
