// A stand-in for WMI (the framework's System.Management), which these machines lack. It has only
// the members that src/PciDevice.cs calls, and answers Win32_PnPEntity.GetDeviceProperties from
// the device table named by STUB_DEVICES, the one that stubs/setupapi.c reads:
//   instance-id state irq max-messages modes
// with '-' where there is none and '#' starting a comment.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// The path is ignored here, unlike the framework's ManagementScope, which keeps it as the
        /// WMI namespace to connect to.
        /// </summary>
        public ManagementScope(string path)
        {
        }

        /// <summary>
        /// WMI counts as absent when no device table is named.
        /// </summary>
        public void Connect()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STUB_DEVICES")))
            {
                throw new InvalidOperationException("WMI is not available: STUB_DEVICES names no device table.");
            }
        }
    }

    public class ObjectGetOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            this.Path = path;
        }

        internal string Path { get; private set; }
    }

    public class QualifierData
    {
        internal QualifierData(object value)
        {
            this.Value = value;
        }

        public object Value { get; private set; }
    }

    public class QualifierDataCollection
    {
        public QualifierData this[string qualifierName]
        {
            get
            {
                return qualifierName == "Implemented" ? new QualifierData(true) : null;
            }
        }
    }

    public class MethodData
    {
        public QualifierDataCollection Qualifiers
        {
            get
            {
                return new QualifierDataCollection();
            }
        }
    }

    /// <summary>
    /// Win32_PnPEntity has the method GetDeviceProperties; no other class has a method here.
    /// </summary>
    public class MethodDataCollection
    {
        private readonly string className;

        internal MethodDataCollection(string className)
        {
            this.className = className;
        }

        public MethodData this[string methodName]
        {
            get
            {
                return this.className == "Win32_PnPEntity" && methodName == "GetDeviceProperties" ? new MethodData() : null;
            }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // A missing property gives null in this stub, where the framework's
            // ManagementBaseObject throws a ManagementException.
            get
            {
                object value;
                return this.properties.TryGetValue(propertyName, out value) ? value : null;
            }
            set
            {
                this.properties[propertyName] = value;
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass : ManagementBaseObject
    {
        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.Methods = new MethodDataCollection(path.Path);
        }

        public MethodDataCollection Methods { get; private set; }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private const string DeviceIdPrefix = "Win32_PnPEntity.DeviceID='";
        private readonly string path;

        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.path = path.Path;
        }

        /// <summary>
        /// Returns an empty object whatever the method name, where the framework's returns one
        /// holding the method's declared in-parameters.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        /// <summary>
        /// GetDeviceProperties gives, for each requested key that the device has a value for in
        /// the table, an object with KeyName and Data (a uint).
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // Failures throw InvalidOperationException here, where the framework reports WMI
            // errors as ManagementException.
            if (methodName != "GetDeviceProperties" || !this.path.StartsWith(DeviceIdPrefix) || !this.path.EndsWith("'"))
            {
                throw new InvalidOperationException("Not supported: " + this.path + "." + methodName);
            }
            string deviceId = this.path.Substring(DeviceIdPrefix.Length, this.path.Length - DeviceIdPrefix.Length - 1);
            string[] fields = FindDevice(deviceId);
            List<ManagementBaseObject> deviceProperties = new List<ManagementBaseObject>();
            foreach (string key in (string[])inParameters["devicePropertyKeys"])
            {
                string data = key == "DEVPKEY_PciDevice_InterruptMessageMaximum" ? fields[3]
                    : key == "DEVPKEY_PciDevice_InterruptSupport" ? fields[4] : "-";
                if (data != "-")
                {
                    ManagementBaseObject property = new ManagementBaseObject();
                    property["KeyName"] = key;
                    property["Data"] = uint.Parse(data);
                    deviceProperties.Add(property);
                }
            }
            ManagementBaseObject outParameters = new ManagementBaseObject();
            outParameters["returnValue"] = 0u;
            outParameters["deviceProperties"] = deviceProperties.ToArray();
            return outParameters;
        }

        private static string[] FindDevice(string deviceId)
        {
            foreach (string line in File.ReadAllLines(Environment.GetEnvironmentVariable("STUB_DEVICES")))
            {
                string[] fields = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length >= 5 && string.Equals(fields[0], deviceId, StringComparison.OrdinalIgnoreCase))
                {
                    return fields;
                }
            }
            throw new InvalidOperationException("Not found: " + deviceId);
        }
    }
}
