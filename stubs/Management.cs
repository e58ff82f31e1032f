// Stand-in for the WMI of the Windows host (System.Management), used off Windows. It answers the
// one Win32_OperatingSystem object with the Caption and Version of the Windows that this client
// stands for; the version comes from UOFF_WINDOWS_VERSION (default: a Windows 10 version).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            string version = Environment.GetEnvironmentVariable("UOFF_WINDOWS_VERSION") ?? "10.0.19045";
            return new ManagementObjectCollection(new ManagementObject(version));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly ManagementObject[] objects;

        internal ManagementObjectCollection(params ManagementObject[] _objects)
        {
            objects = _objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string _version)
        {
            properties["Caption"] = "Microsoft Windows " + _version;
            properties["Version"] = _version;
        }

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }
}
