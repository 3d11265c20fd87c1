/*
 * Runs as a Windows service that, every 30 seconds, checks each active network adapter whose first
 * IPv4 address starts with 10.45 or 10.97, and rewrites a changed DNS server list back to a fixed
 * pair through WMI. Setting the Timer1 property wires timer1_tick to the timer's Elapsed event,
 * and OnStart and OnStop only enable and disable it. timer1_tick hands each matching adapter id to
 * SetDNS, which compares and restores the setting and reports through AddEventLog. Main doubles as
 * a command-line installer: unless the service control manager is starting this service, it
 * handles the /i, /is, /u and /us switches instead of running it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Net.NetworkInformation;
using System.Management;
using System.Net.Sockets;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace DNSLockdown
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class Service1 : ServiceBase
    {

        public Service1()
            :base()
        {
            // The timer must exist before anything else runs; assigning through the property is
            // what attaches timer1_tick.
            Timer1 = new System.Timers.Timer();
            InitializeComponent();
        }
        private System.Timers.Timer _Timer1;

        private System.Timers.Timer Timer1
        {
            get { return _Timer1; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // A fresh delegate works for removal too, because delegates compare equal when
                // target and method match; unhooking the old timer first keeps it from still
                // calling timer1_tick after a swap.
                System.Timers.ElapsedEventHandler obj = new System.Timers.ElapsedEventHandler(timer1_tick);
                if (_Timer1 != null)
                {
                    _Timer1.Elapsed -= obj;
                }
                _Timer1 = value;
                if (_Timer1 != null)
                {
                    _Timer1.Elapsed += obj;
                }
            }
        }
        protected override void OnStart(string[] args)
        {
            // 30000 ms is 30 seconds; System.Timers.Timer repeats by default, so the check runs on
            // every interval until OnStop.
            Timer1.Interval = 30000;
            Timer1.Enabled = true;
        }

        protected override void OnStop()
        {
            // Disabling stops further ticks but does not abort a tick already running.
            Timer1.Enabled = false;
        }

        public void timer1_tick(object source, ElapsedEventArgs e)
        {
            //handle your timer events here
            string DNSServer = "10.97.20.66,10.45.20.66";
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // With no adapters there is nothing to check.
            if (networkInterfaces.Length == 0)
            {

                return;
            }
            foreach (NetworkInterface Net in networkInterfaces)
            {
                // Adapters that are down are skipped even if their DNS differs.
                if (Net.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties ipProperties = Net.GetIPProperties();
                    string firstOctet = "";
                    try
                    {
                        // The first IPv4 address; an adapter without one throws here and falls
                        // into the catch.
                        firstOctet = ipProperties.UnicastAddresses.First(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();
                        firstOctet = firstOctet.Substring(0, firstOctet.IndexOf("."));
                    }
                    catch (Exception ex)
                    {
                        // Conversion.Val reads "NOPE" as 0, so the next test rejects the adapter.
                        firstOctet = "NOPE";
                    }
                    // Rejects 0 (no usable address), 169 (link-local) and 127 (loopback); a value
                    // of 10 passes.
                    if (((((Conversion.Val(firstOctet) > 0d & Conversion.Val(firstOctet) != 169d)) & Conversion.Val(firstOctet) != 127d)))
                    {
                        string prefix = Strings.Left(ipProperties.UnicastAddresses.First(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString(), 5);
                        if ((Microsoft.VisualBasic.CompilerServices.Operators.CompareString(prefix, "10.45", false) == 0 | Microsoft.VisualBasic.CompilerServices.Operators.CompareString(prefix, "10.97", false) == 0))
                        {
                            // Only a DNSServer of "nothing", in any letter case, would pass null;
                            // with the fixed list above, the string itself is passed.
                            SetDNS(Net.Id, Microsoft.VisualBasic.CompilerServices.Operators.CompareString(DNSServer.ToLower(), "nothing", false) == 0 ? null : DNSServer);
                        }
                    }
                }

            }
        }
        public void SetDNS(string ID, string DNSServer)
        {
            // Enumerates every adapter configuration in WMI and acts only on the one whose
            // SettingID equals the id from timer1_tick.
            ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");

            ManagementObjectCollection objMOC = objMC.GetInstances();
            foreach (ManagementObject objMO in objMOC)
            {
                // Configurations without IP enabled are skipped.
                if (Conversions.ToBoolean(objMO["IPEnabled"]))
                {
                    if (Microsoft.VisualBasic.CompilerServices.Operators.ConditionalCompareObjectEqual(objMO["SettingID"], ID, false))
                    {
                        string[] searchOrder = null;
                        // A null search order, meaning no DNS configured, turns into a null currentDNS. It
                        // then differs from any non-null DNSServer and triggers a restore.
                        searchOrder = (string[])objMO["DNSServerSearchOrder"];
                        string currentDNS = "";
                        if ((searchOrder == null))
                            currentDNS = null;
                        else
                        {
                            currentDNS = Strings.Join(searchOrder, ",");
                        }
                        // The false flag makes this a binary, case-sensitive compare.
                        // CompareString treats null like an empty string, so a null current list
                        // matches a null target and no restore happens.
                        if (((Microsoft.VisualBasic.CompilerServices.Operators.CompareString(currentDNS, DNSServer, false) != 0)))
                        {
                            AddEventLog("DNS change detected (Set to " + currentDNS + ".  Restoring Ixmeza defaults (Should be " + DNSServer + ")...");
                            try
                            {
                                ManagementBaseObject objnewDNS = objMO.GetMethodParameters("SetDNSServerSearchOrder");
                                // For a null target the parameter is left unset before the call.
                                if ((Microsoft.VisualBasic.CompilerServices.Operators.CompareString(DNSServer, null, false) != 0))
                                    objnewDNS["DNSServerSearchOrder"] = DNSServer.Split(',');
                                // WMI returns 0, or 1 when a reboot is needed, on success; any other
                                // return code counts as a failure, as an exception does.
                                ManagementBaseObject objResult = objMO.InvokeMethod("SetDNSServerSearchOrder", objnewDNS, null);
                                if (Conversions.ToUInteger(objResult["ReturnValue"]) > 1)
                                    throw new Exception("SetDNSServerSearchOrder returned " + Conversions.ToString(objResult["ReturnValue"]));

                            }
                            catch (Exception ex)
                            {
                                // A service has no desktop for a message box, so the error goes to
                                // the event log.
                                AddEventLog(ex.Message);
                            }
                        }
                    }
                }
                // Each WMI object is disposed after its check, whether or not it matched.
                objMO.Dispose();
            }
            objMOC.Dispose();
            objMC.Dispose();
        }
        public void AddEventLog(string message)
        {
            // Creating the source writes to the registry and needs administrative rights, which
            // the LocalSystem account from ProjectInstaller has.
            if (!EventLog.SourceExists("DNSLock"))
                EventLog.CreateEventSource("DNSLock", "Application");
            // eLog is static and shared, so the source is set again on every call before writing.
            eLog.Source = "DNSLock";
            eLog.WriteEntry(message, EventLogEntryType.Information);

        }
        public static System.Diagnostics.EventLog eLog = new System.Diagnostics.EventLog();
        // Component overrides dispose to clean up the component list.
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

        // Required by the Component Designer
        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Component Designer
        // It can be modified using the Component Designer.
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "DNSLockdown";
        }

        [System.MTAThread()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            // Main decides between acting as an installer and running as the service by checking
            // the service's current state.
            bool serviceIsInstalled = false;
            bool serviceIsStarting = false;
            string serviceName = "DNSLockdown";
            // Scans every installed service for one named DNSLockdown.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName.Equals(serviceName))
                {
                    serviceIsInstalled = true;
                    // StartPending means the service control manager launched this process to run
                    // the service.
                    if (service.Status == ServiceControllerStatus.StartPending)
                    {
                        //If the service exists and the status is StartPending
                        //the service control manager is starting it
                        serviceIsStarting = true;
                    }

                }//end of if  

            }//end of foreach

            // When not being started as the service, this process acts as a command-line tool and
            // returns without running any service.
            if (!serviceIsStarting)
            {
                if ((serviceIsInstalled == true))
                {
                    //If the service is installed and the command line parameter of /u is present on the command line

                    //call the uninstall routine        
                    if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/u", false) == 0 | Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/us", false) == 0)
                    {
                        // Interaction.Command returns the whole argument string, so "/U" matches
                        // after ToLower, but any extra argument matches nothing. The "/us" form
                        // does the same work without message boxes.
                        if ((SelfInstaller.UninstallMe()))
                        {
                            if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/u", false) == 0)
                                System.Windows.Forms.MessageBox.Show("Uninstalled " + serviceName, "Status", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }

                        else
                        {
                            if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/u", false) == 0)
                                System.Windows.Forms.MessageBox.Show("Uninstall failed for " + serviceName + "\r" + "Try running as administrator", "Status", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                    }
                }//end of if (serviceInstalled == true)

                else
                {
                    //If the service is not installed and the command line parameter of /i is present on the command line

                    //call the install routine    
                    if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/i", false) == 0 | Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/is", false) == 0)
                    {
                        if (SelfInstaller.InstallMe())
                        {
                            // Starts the service at once; an install that already ran is not
                            // repeated, since this branch needs the service absent.
                            ServiceController myService = new ServiceController("DNSLockdown");
                            myService.Start();

                            System.Diagnostics.Process PRC = new Process();
                            // The service installer keeps its default manual start type, so sc.exe
                            // switches it to automatic start. The process is started and not
                            // waited on.
                            PRC.StartInfo.FileName = "sc.exe";
                            PRC.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            PRC.StartInfo.Arguments = "config DNSLockdown start=auto";
                            PRC.Start();
                            // Only "/i" shows a message; "/is" installs silently.
                            if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/i", false) == 0)
                                System.Windows.Forms.MessageBox.Show("Installed " + serviceName, "Status", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }

                        else
                        {
                            if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(Interaction.Command().ToLower(), "/i", false) == 0)
                                System.Windows.Forms.MessageBox.Show("Install failed for " + serviceName + "\r" + "Try running as administrator", "Status", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                    }
                }
            }//end of if serviceIsStarting
            else
            {
                ServiceBase[] ServicesToRun;

                // Hands control to the service control manager, which then calls OnStart and
                // OnStop.
                ServicesToRun = new ServiceBase[] { new Service1() };

                ServiceBase.Run(ServicesToRun);
            }//end of if serviceIsStarting  Else

        }
    }
}
