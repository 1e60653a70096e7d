/*
 * Represents one device's interrupt settings. Init reads MSI enablement, the message limit and the
 * device priority from registry subkeys supplied by the caller, gets the assigned IRQ through
 * SetupAPI and Configuration Manager, and, when WMI supports it, reads the maximum message count
 * and the supported interrupt modes. The Msi, Limit and Priority setters validate input, mark the
 * object Dirty and raise PropertyChanged. Save writes only the values that differ from those last
 * read or saved, creating subkeys under the interrupt-management key when needed, and Close
 * releases the keys. Init must run before the other members hold meaningful values, and the static
 * WMI scope is shared by every instance.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

namespace MSI_util
{
    /// <summary>
    /// Holds a device's name and instance ID plus three registry keys it owns. MSI and limit values
    /// live under the message-signaled subkey and priority under the affinity subkey; either subkey
    /// may be null until Save creates it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class PciDevice : INotifyPropertyChanged
    {
        private RegistryKey _msiPropsRK, _affinityPropsRK, _interruptManRK;

        /// <summary>
        /// Shared by all instances and assigned only inside the WmiAvailable getter, so they stay
        /// null until that getter has run once.
        /// </summary>
        private static ManagementScope wmiScope;
        private static ObjectGetOptions wmiOptions;
        /// <summary>
        /// Null means not yet probed; after the first probe the result is cached for the life of
        /// the process.
        /// </summary>
        private static bool? wmiAvailable;
        [Browsable(false)]
        public static bool WmiAvailable
        {
            get
            {
                if (!wmiAvailable.HasValue)
                {
                    // Set to false before probing so that any exception below leaves the cached
                    // answer false, and the probe is not retried.
                    wmiAvailable = false;
                    try
                    {
                        wmiScope = new ManagementScope(@"\\.\Root\CIMV2");
                        wmiScope.Connect();
                        // Bounds each WMI get to one second; Init reuses these options for its
                        // per-device lookups.
                        wmiOptions = new ObjectGetOptions() { Timeout = TimeSpan.FromSeconds(1) };
                        using (ManagementClass cn = new ManagementClass(wmiScope, new ManagementPath("Win32_PnPEntity"), wmiOptions))
                        {
                            MethodData method = cn.Methods["GetDeviceProperties"];
                            // WMI counts as available only when Win32_PnPEntity exposes
                            // GetDeviceProperties and its Implemented qualifier is true; a missing
                            // method or qualifier keeps the answer false.
                            if (null != method)
                            {
                                QualifierData implemented = method.Qualifiers["Implemented"];
                                if (null != implemented)
                                {
                                    wmiAvailable = (bool)implemented.Value;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                return wmiAvailable.Value;
            }
        }

        /// <summary>
        /// The *Original fields hold the values last read from or written to the registry; Save
        /// compares against them to decide what to write.
        /// </summary>
        private bool _msi;
        private bool _msiOriginal;
        /// <summary>
        /// Only _priorityOriginal gets the empty-string initializer. It stays empty unless an
        /// in-range stored priority is read or a priority is saved, and Save treats empty as no
        /// value stored.
        /// </summary>
        private string _limit, _limitOriginal, _priorityOriginal = string.Empty;
        private int _priority;

        /// <summary>
        /// Initialized with an empty delegate so NotifyPropertyChanged can invoke it without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Takes ownership of the registry keys, which Close later closes; the two subkeys may be
        /// null when they do not exist yet.
        /// </summary>
        public PciDevice(string name, string id, RegistryKey interruptManRK, RegistryKey msiPropsRK, RegistryKey affinityPropsRK)
        {
            this.Name = name;
            this.Id = id;
            this._interruptManRK = interruptManRK;
            this._msiPropsRK = msiPropsRK;
            this._affinityPropsRK = affinityPropsRK;
            this.Dirty = false;
        }

        [SuppressUnmanagedCodeSecurity]
        public bool Init()
        {
            bool devPresent;
            // The IRQ lookup also reports whether the device node exists without a problem flag.
            // When it does not, Init returns false before reading anything else, leaving MSI,
            // limit and priority at their defaults.
            this.Irq = this.GetDeviceIrq(this.Id, out devPresent);
            if (!devPresent)
            {
                return false;
            }
            if (this._msiPropsRK != null)
            {
                object value = this._msiPropsRK.GetValue("MSISupported");
                // Boxed-value equality means only an int 1, which is what a DWORD reads as, counts
                // as enabled; a string "1" or a QWORD 1 (read as long) gives false.
                this._msiOriginal = (this._msi = 1.Equals(value)); //do not use Convert or it may thrown on garbage data
                value = this._msiPropsRK.GetValue("MessageNumberLimit");
                if (value == null)
                {
                    // An absent value becomes the empty string, the same form Save uses to mean no
                    // limit.
                    this._limitOriginal = this._limit = string.Empty;
                }
                else
                {
                    this._limitOriginal = this._limit = value.ToString();
                }
            }
            else
            {
                this._msiOriginal = this._msi = false;
                this._limitOriginal = this._limit = string.Empty;
            }
            if (this._affinityPropsRK != null)
            {
                // Starts at 0 so that a missing, unconvertible or out-of-range DevicePriority all
                // read as 0 with no original recorded.
                this._priority = 0;
                object value = this._affinityPropsRK.GetValue("DevicePriority");
                if (value != null)
                {
                    try
                    {
                        this._priority = Convert.ToInt32(value);
                        // Values outside the enum's Undefined..High range are discarded. Only
                        // accepted values are remembered in _priorityOriginal, so Save can tell an
                        // unchanged stored value from no value.
                        if (this._priority < (int)InterruptCtl.DEVICE_IRQ_PRIORITY.IrqPriorityUndefined ||
                            this._priority > (int)InterruptCtl.DEVICE_IRQ_PRIORITY.IrqPriorityHigh)
                        {
                            this._priority = 0;
                        }
                        else
                        {
                            this._priorityOriginal = this._priority.ToString();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Reading WmiAvailable also initializes wmiScope and wmiOptions, which are used below,
            // so this check must come first.
            if (WmiAvailable)
            {
                try
                {
                    // Binds directly to the device's Win32_PnPEntity instance by its key instead
                    // of running a query.
                    ManagementPath np = new ManagementPath("Win32_PnPEntity.DeviceID='" + this.Id + "'");
                    using (ManagementObject mo = new ManagementObject(wmiScope, np, wmiOptions))
                    {
                        using (ManagementBaseObject mboInParams = mo.GetMethodParameters("GetDeviceProperties")) //GetDeviceProperties(String[])
                        {
                            // Requests only these two property keys; the results come back as an
                            // array of objects, each holding KeyName and Data.
                            mboInParams["devicePropertyKeys"] = new string[]
                            {
                                "DEVPKEY_PciDevice_InterruptMessageMaximum",
                                "DEVPKEY_PciDevice_InterruptSupport"
                            };
                            using (ManagementBaseObject mboOutParams = mo.InvokeMethod("GetDeviceProperties", mboInParams, null /* InvokeMethodOptions */))
                            {
                                uint returnValue = Convert.ToUInt32(mboOutParams["returnValue"]);
                                ManagementBaseObject[] dprops = (ManagementBaseObject[])mboOutParams["deviceProperties"];
                                if (dprops != null)
                                {
                                    foreach (ManagementBaseObject dprop in dprops)
                                    {
                                        // Each property has its own try block, so a malformed
                                        // entry skips only that property.
                                        try
                                        {
                                            object key = dprop["KeyName"];
                                            // MaxLimit and SupportedModes stay null when WMI is
                                            // unavailable or the property is not returned.
                                            if (object.Equals(key, "DEVPKEY_PciDevice_InterruptMessageMaximum"))
                                            {
                                                this.MaxLimit = Convert.ToString(dprop["Data"]);
                                            }
                                            else if (object.Equals(key, "DEVPKEY_PciDevice_InterruptSupport"))
                                            {
                                                // The unchecked cast from uint means a value above
                                                // int.MaxValue wraps instead of throwing. Flags
                                                // combine, so 6 prints as "Msi, MsiX" and 0 as
                                                // "unknown".
                                                InterruptType type = (InterruptType)Convert.ToUInt32(dprop["Data"]);
                                                this.SupportedModes = type.ToString();
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Returns true for any present device, even if some registry or WMI reads failed
            // partway.
            return true;
        }

        public string Name { get; private set; }

        [Browsable(false)]
        public string Id { get; private set; }

        public string Irq { get; private set; }

        /// <summary>
        /// The setters change only in-memory state, and nothing reaches the registry until Save.
        /// Assigning an equal value neither marks the object Dirty nor raises a notification.
        /// </summary>
        public bool Msi
        {
            get
            {
                return this._msi;
            }
            set
            {
                if (this._msi != value)
                {
                    this._msi = value;
                    this.Dirty = true;
                    NotifyPropertyChanged("Msi");
                }
            }
        }

        public string Limit
        {
            get
            {
                return this._limit;
            }
            set
            {
                // Null becomes empty and whitespace is trimmed before the comparison, so setting "
                // 16 " when the value is already "16" does nothing.
                string newValue = string.Empty;
                if (value != null)
                {
                    newValue = value.Trim();
                }
                if (string.Equals(this._limit, newValue))
                {
                    return;
                }
                if (!string.IsNullOrWhiteSpace(newValue))
                {
                    // int.Parse throws FormatException or OverflowException for non-numeric or
                    // oversized text, and the previous value stays in place.
                    int limit = int.Parse(newValue);
                    // Accepted range is 0 to 2048 inclusive. A 0 is stored as empty, so after
                    // entering 0, Save deletes MessageNumberLimit instead of writing 0.
                    if (limit < 0 || limit > 2048)
                    {
                        throw new ArgumentOutOfRangeException("Limit");
                    }
                    if (limit == 0)
                    {
                        newValue = string.Empty;
                    }
                }
                this._limit = newValue;
                this.Dirty = true;
                NotifyPropertyChanged("Limit");
            }
        }

        /// <summary>
        /// Set only by Init from WMI; null when not reported.
        /// </summary>
        public string MaxLimit { get; private set; }

        public string SupportedModes { get; private set; }

        /// <summary>
        /// Accepts any int without a range check; Save writes it only when the resulting value is
        /// non-negative.
        /// </summary>
        public int Priority
        {
            get
            {
                return this._priority;
            }
            set
            {
                if (this._priority != value)
                {
                    this._priority = value;
                    this.Dirty = true;
                    NotifyPropertyChanged("Priority");
                }
            }
        }

        /// <summary>
        /// Set by any setter call that changes a value, and cleared only by Save.
        /// </summary>
        [Browsable(false)]
        public bool Dirty { get; private set; }

        /// <summary>
        /// Handles each setting independently by comparing it with its original. After each write
        /// the original is updated, so a second Save with no changes writes nothing.
        /// </summary>
        public void Save()
        {
            //msi:
            if (this._msi != this._msiOriginal)
            {
                if (this._msi)
                {
                    // The subkey is created only when a value must be stored. Disabling MSI when
                    // no subkey exists writes nothing, because a missing value already reads as
                    // disabled.
                    if (this._msiPropsRK == null)
                    {
                        this._msiPropsRK = this._interruptManRK.CreateSubKey("MessageSignaledInterruptProperties");
                    }
                    this._msiPropsRK.SetValue("MSISupported", 1, RegistryValueKind.DWord);
                }
                else if (this._msiPropsRK != null)
                {
                    this._msiPropsRK.SetValue("MSISupported", 0, RegistryValueKind.DWord);
                }
                this._msiOriginal = this._msi;
            }
            //limits:
            if (!string.Equals(this._limit, this._limitOriginal))
            {
                if (!string.IsNullOrWhiteSpace(this._limit))
                {
                    if (this._msiPropsRK == null)
                    {
                        this._msiPropsRK = this._interruptManRK.CreateSubKey("MessageSignaledInterruptProperties");
                    }
                    // A non-empty _limit that differs from the original can only have come through
                    // the Limit setter, so here it is a validated value from 1 to 2048 written as
                    // a DWORD.
                    this._msiPropsRK.SetValue("MessageNumberLimit", int.Parse(this._limit), RegistryValueKind.DWord);
                }
                else if (this._msiPropsRK != null)
                {
                    // An empty limit removes the value rather than writing 0.
                    this._msiPropsRK.DeleteValue("MessageNumberLimit");
                }
                this._limitOriginal = this._limit;
            }

            //device priority:
            int devicePriority = -1;
            // Worked cases: with original "2", priority 2 gives -1 (skip) and priority 0 gives 0
            // (delete). With no original, priority 3 gives 3 (write) and priority 0 gives -1
            // (skip).
            if (int.TryParse(_priorityOriginal, out devicePriority))
            {
                if (this._priority == devicePriority)
                {
                    devicePriority = -1;
                }
                else
                {
                    devicePriority = this._priority;
                }
            }
            else
            {
                devicePriority = -1;
                if (this._priority != 0)
                {
                    devicePriority = this._priority;
                }
            }

            // -1 marks nothing to do, 0 means remove the stored value, and a positive value is
            // written.
            if (devicePriority >= 0)
            {
                if (this._affinityPropsRK == null)
                {
                    this._affinityPropsRK = this._interruptManRK.CreateSubKey("Affinity Policy");
                }
                if (devicePriority == 0)
                {
                    this._affinityPropsRK.DeleteValue("DevicePriority");
                    // Clearing the original after deletion makes a later non-zero priority count
                    // as a fresh write.
                    _priorityOriginal = string.Empty;
                }
                else
                {
                    this._affinityPropsRK.SetValue("DevicePriority", devicePriority, RegistryValueKind.DWord);
                    _priorityOriginal = devicePriority.ToString();
                }
            }

            // Dirty is cleared even when nothing needed writing.
            this.Dirty = false;
        }

        /// <summary>
        /// Closes each owned key and nulls its field, so a second Close call does nothing.
        /// </summary>
        public void Close()
        {
            if (this._msiPropsRK != null)
            {
                this._msiPropsRK.Close();
                this._msiPropsRK = null;
            }
            if (this._interruptManRK != null)
            {
                this._interruptManRK.Close();
                this._interruptManRK = null;
            }
            if (this._affinityPropsRK != null)
            {
                this._affinityPropsRK.Close();
                this._affinityPropsRK = null;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch-all below also catch
        /// corrupted-state exceptions, such as access violations from the native calls. A failed
        /// lookup then yields an empty IRQ instead of ending the process.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private string GetDeviceIrq(string devInstance, out bool devPresent)
        {
            devPresent = false;
            string devIrq = "";
            try
            {
                // All-zero arguments create an empty device-info set for the local machine; the
                // device is then opened into it by instance ID.
                IntPtr hDeviceInfoList = SetupAPI.SetupDiCreateDeviceInfoListExW(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (hDeviceInfoList != SetupAPI.INVALID_HANDLE_VALUE)
                {
                    try
                    {
                        SetupAPI.SP_DEVINFO_DATA deviceInfoData = new SetupAPI.SP_DEVINFO_DATA();
                        // SetupDiOpenDeviceInfoW requires cbSize to hold the struct size, which is
                        // computed at run time because the pointer field makes it differ between
                        // 32- and 64-bit processes.
                        deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);

                        if (SetupAPI.SetupDiOpenDeviceInfoW(
                                hDeviceInfoList,
                                devInstance,
                                IntPtr.Zero,
                                0,
                                ref deviceInfoData
                            ) != 0)
                        {
                            int status, problemCode;
                            // The device counts as present only if its status can be read and the
                            // DN_HAS_PROBLEM bit is clear. devPresent is then true even if no IRQ
                            // is found.
                            if (SetupAPI.CR_SUCCESS == SetupAPI.CM_Get_DevNode_Status_Ex(
                                out status,
                                out problemCode,
                                deviceInfoData.DevInst,
                                0/*ulFlags must be zero */,
                                IntPtr.Zero) &&
                                (SetupAPI.DN_HAS_PROBLEM & status) != SetupAPI.DN_HAS_PROBLEM)
                            {
                                devPresent = true;
                                IntPtr hLogConf = IntPtr.Zero;
                                // Tries the allocated configuration first; the short-circuit ||
                                // asks for the forced one only when that call fails.
                                if (SetupAPI.CR_SUCCESS == SetupAPI.CM_Get_First_Log_Conf_Ex(
                                        ref hLogConf,
                                        deviceInfoData.DevInst,
                                        SetupAPI.ALLOC_LOG_CONF,
                                        IntPtr.Zero
                                    ) ||
                                    SetupAPI.CR_SUCCESS == SetupAPI.CM_Get_First_Log_Conf_Ex(
                                        ref hLogConf,
                                        deviceInfoData.DevInst,
                                        SetupAPI.FORCED_LOG_CONF,
                                        IntPtr.Zero
                                    ))
                                {
                                    try
                                    {
                                        IntPtr hRD = hLogConf;
                                        IntPtr hNextRD = IntPtr.Zero;
                                        int resourceID = SetupAPI.ResType_IRQ;
                                        int resDesSize = 0;
                                        // Fetches only the first IRQ resource descriptor, so a
                                        // device with several interrupts reports just one number.
                                        if (SetupAPI.CM_Get_Next_Res_Des_Ex(
                                                ref hNextRD,
                                                hRD,
                                                SetupAPI.ResType_IRQ,
                                                out resourceID,
                                                0/*must be zero*/,
                                                IntPtr.Zero
                                            ) == SetupAPI.CR_SUCCESS)
                                        {
                                            if (hRD != hLogConf)
                                            {
                                                SetupAPI.CM_Free_Res_Des_Handle(hRD);
                                            }
                                            hRD = hNextRD;
                                            // The descriptor data size is queried first so the
                                            // unmanaged buffer has exactly the size the data call
                                            // expects.
                                            if (SetupAPI.CM_Get_Res_Des_Data_Size_Ex(out resDesSize, hNextRD, 0/*must be zero*/, IntPtr.Zero) == SetupAPI.CR_SUCCESS)
                                            {
                                                IntPtr prdAllocated = Marshal.AllocHGlobal(resDesSize);
                                                if (IntPtr.Zero != prdAllocated)
                                                {
                                                    try
                                                    {
                                                        if (SetupAPI.CM_Get_Res_Des_Data_Ex(hNextRD, prdAllocated, resDesSize, 0 /*must be zero*/, IntPtr.Zero) == SetupAPI.CR_SUCCESS)
                                                        {
                                                            // Reads the buffer's leading fields as IRQ_DES_32
                                                            // and reports the allocated IRQ number as text.
                                                            SetupAPI.IRQ_DES_32 irqd = (SetupAPI.IRQ_DES_32)Marshal.PtrToStructure(prdAllocated, typeof(SetupAPI.IRQ_DES_32));
                                                            devIrq = irqd.IRQD_Alloc_Num.ToString();
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        // Freed in a finally block so the buffer is released
                                                        // even if marshaling throws.
                                                        Marshal.FreeHGlobal(prdAllocated);
                                                    }
                                                }
                                            }
                                            // hRD now equals hNextRD, so this frees the descriptor
                                            // handle obtained above.
                                            SetupAPI.CM_Free_Res_Des_Handle(hRD);
                                        }
                                    }
                                    finally
                                    {
                                        // The log conf handle and then the device-info list are
                                        // released in finally blocks, in reverse order of
                                        // acquisition.
                                        SetupAPI.CM_Free_Log_Conf_Handle(hLogConf);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        SetupAPI.SetupDiDestroyDeviceInfoList(hDeviceInfoList);
                    }
                }
            }
            catch
            {
            }
            return devIrq;
        }
        /// <summary>
        /// Interpreted as bit flags of the InterruptSupport property; the Flags attribute makes
        /// ToString join the names of all set bits.
        /// </summary>
        [Flags]
        private enum InterruptType
        {
            unknown = 0,
            LineBased = 1,
            Msi = 2,
            MsiX = 4
        };
    }
}
