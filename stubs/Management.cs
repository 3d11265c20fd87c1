// Stand-in for WMI's Win32_NetworkAdapterConfiguration (System.Management), which Mono does not
// implement. There is one instance per adapter of this machine; an adapter's DNSServerSearchOrder is
// kept in the file <temp>/adapters/<SettingID> (comma-separated), which is also where a user changes
// it by hand. Compiled into the exe only when the build is not on Windows.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    /// <summary>
    /// A path other than Win32_NetworkAdapterConfiguration throws here in this stub, unlike
    /// System.Management, which does not check the path when it constructs a ManagementClass.
    /// </summary>
    public class ManagementClass : Component
    {
        public ManagementClass(string path)
        {
            if (path != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException("Only Win32_NetworkAdapterConfiguration is stood in for, not " + path);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(NetworkInterface.GetAllNetworkInterfaces().Select(adapter => new ManagementObject(adapter)));
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
            objects.Clear();
        }
    }

    public class ManagementBaseObject : Component
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                object value;
                // A property name that was never set gives null in this stub, unlike WMI, which
                // throws a ManagementException for an unknown property.
                properties.TryGetValue(propertyName, out value);
                return value;
            }
            set { properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(NetworkInterface adapter)
        {
            IPInterfaceProperties properties = adapter.GetIPProperties();
            this["SettingID"] = adapter.Id;
            this["IPEnabled"] = properties.UnicastAddresses.Any(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork);
            string file = DnsFile();
            if (File.Exists(file))
                this["DNSServerSearchOrder"] = File.ReadAllText(file).Trim().Split(',');
            else if (properties.DnsAddresses.Count > 0)
                this["DNSServerSearchOrder"] = properties.DnsAddresses.Select(address => address.ToString()).ToArray();
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // The method name is ignored, and the object starts with no properties, whereas WMI
            // gives the named method's defined in-parameters.
            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (methodName != "SetDNSServerSearchOrder")
                throw new NotSupportedException("Only SetDNSServerSearchOrder is stood in for, not " + methodName);
            var servers = (string[])inParameters["DNSServerSearchOrder"];
            string file = DnsFile();
            if (servers == null)
                File.Delete(file);
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, string.Join(",", servers));
            }
            var result = new ManagementBaseObject();
            // ReturnValue is always 0 in this stub, whereas WMI returns the method's own status
            // code.
            result["ReturnValue"] = 0u;
            return result;
        }

        private string DnsFile()
        {
            return Path.Combine(Path.GetTempPath(), "adapters", (string)this["SettingID"]);
        }
    }
}
