/*
 * Installs or uninstalls the running executable as a service by handing its own path to
 * ManagedInstallerClass.InstallHelper, which runs the installers found in it, such as
 * ProjectInstaller. Each method turns any exception into a false return.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.VisualBasic;
using System.Management;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Timers;

using System.Reflection;

namespace DNSLockdown
{
    public class SelfInstaller
    {
        /// <summary>
        /// Read once when the type loads; this is the path of the file holding this code, which is
        /// what gets registered.
        /// </summary>
        static readonly string _exePath = Assembly.GetExecutingAssembly().Location;

        public SelfInstaller()
        {
        }

        public static bool InstallMe()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new string[] { _exePath });
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        //Uninstall this service
        public static bool UninstallMe()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new string[] { "/u", _exePath });
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
