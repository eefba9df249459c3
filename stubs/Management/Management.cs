// REPLACEMENT for WMI (System.Management), a Windows service this machine lacks. Only what
// Camera.PingCheck uses: the StatusCode of a Win32_PingStatus object, got by really pinging its address.
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly string path;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(path); }
        }

        /// <summary>Nothing to release: each ping is made and disposed within the property read.</summary>
        public void Dispose()
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly string path;

        internal PropertyDataCollection(string path)
        {
            this.path = path;
        }

        /// <summary>StatusCode: 0 when the address answers, the IPStatus number otherwise, null when it cannot be pinged.</summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                Match address = Regex.Match(path, @"^Win32_PingStatus\.address='(.*)'$");
                if (propertyName != "StatusCode" || !address.Success)
                    return new PropertyData(null);
                try
                {
                    using (Ping ping = new Ping())
                        return new PropertyData((uint)ping.Send(address.Groups[1].Value).Status);
                }
                catch (PingException)
                {
                    return new PropertyData(null);
                }
            }
        }
    }

    public class PropertyData
    {
        public PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
