using System;

namespace MSI_util
{
    /// <summary>
    /// Owns an unmanaged buffer of the requested size, released at most once by Dispose or by the
    /// finalizer.
    /// </summary>
    public abstract class StructWrapper : IDisposable
    {
        protected IntPtr m_pBuffer;
        private bool disposed;
        private System.Type m_type;

        public System.Type structType
        {
            get { return m_type; }
        }

        /// <summary>
        /// AllocHGlobal throws OutOfMemoryException on failure. The type is only stored here, for
        /// subclasses that tear down the buffer's contents.
        /// </summary>
        public StructWrapper(int iSize, System.Type t_type)
        {
            m_type = t_type;
            m_pBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(iSize);
        }
        protected virtual void CleanUp() // защищенная виртуальная процедура освобождения _полуручного_ управления памятью 
        {
            // A zeroed pointer means the buffer was handed off (see Stealmemory), so there is
            // nothing to free.
            if (m_pBuffer != IntPtr.Zero) // если буфер ещё не удалён
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pBuffer);
                // вызов API процедуры освобождения памяти
            }
        }
        ~StructWrapper()  // служебный деструктор объекта
        {
            Dispose(false); // автоматический финализирующий вызов 
            // освобождения памяти
        }
        public void Dispose()  // ручной финализирующий вызов освобождения 
        {
            Dispose(true); // памяти 
        }
        // true, если это явный программный вызов 
        // false, если это неявный системный вызов
        void Dispose(bool disposing)
        {
            // CleanUp does not reset m_pBuffer, so this flag alone keeps a second Dispose from
            // freeing the same memory twice.
            if (!disposed) // главный защитный механизм - объект может 
            {
                // быть очищен только один раз
                CleanUp(); // удаление "полуручное" управляемых объектов
                if (disposing) // если это чистяк программный,
                {
                    // Only the explicit path suppresses the finalizer; on the finalizer path it is
                    // already running.
                    GC.SuppressFinalize(this);
                    // clean-up then suppress finalization
                    // то завершающая инициализация в любом случае не нужна
                }
                disposed = true; // теперь объект полностью очищен от управляемых 
                // и неуправляемых объектов
            }
        }
    }

    public static partial class SetupAPI
    {
        /// <summary>
        /// LPStruct passes the Guid by pointer, and the enumerator goes as an ANSI string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
        public static extern SafeDeviceInfoSetHandle SetupDiGetClassDevs(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)]Guid InterfaceClassGuid,
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]string Enumerator,
            System.IntPtr hwndParent,
            DiGetClassFlags Flags);

        public enum DiGetClassFlags : uint
        {
        }

        public enum DeviceRegistryProperty : uint
        {
        }

        [System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool SetupDiEnumDeviceInfo(
            SafeDeviceInfoSetHandle DeviceInfoSet,
            uint MemberIndex,
            ref DeviceInfoData DeviceInfoData);

        /// <summary>
        /// The explicit W entry point needs no CharSet because the value comes back as raw bytes in
        /// propertyBuffer; requiredSize reports how many bytes are needed.
        /// </summary>
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiGetDevicePropertyW(
          SafeDeviceInfoSetHandle deviceInfoSet,
          ref DeviceInfoData deviceInfoData,
          ref DEVPROPKEY propertyKey,
          out uint propertyType,
          IntPtr propertyBuffer,
          uint propertyBufferSize,
          out uint requiredSize,
          uint flags);

        [System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool SetupDiGetDeviceRegistryProperty(
          SafeDeviceInfoSetHandle deviceInfoSet,
          ref DeviceInfoData deviceInfoData,
          DeviceRegistryProperty property,
          out uint regType,
          IntPtr propBuffer,
          uint propBufferSize,
          out uint requiredSize);

        [System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
        private static extern int SetupDiDestroyDeviceInfoList(SafeDeviceInfoSetHandle deviceInfoSet);

        /// <summary>
        /// Wraps a device information list; both 0 and -1 count as invalid, so ReleaseHandle runs
        /// only for a real list.
        /// </summary>
        public class SafeDeviceInfoSetHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
        {
            [System.Security.SecurityCritical]
            public SafeDeviceInfoSetHandle()
                : base(true)
            {
            }

            [System.Security.SecurityCritical]
            protected override bool ReleaseHandle()
            {
                // The handle is already closed here, so the raw value is passed. A zero result
                // reports the release as failed to the runtime.
                return SetupDiDestroyDeviceInfoList(handle) != 0;
            }
        }

        /// <summary>
        /// Field order and types must stay as they are to match the native layout; size must hold
        /// the structure's byte size before SetupDiEnumDeviceInfo is called.
        /// </summary>
        public struct DeviceInfoData
        {
            internal int size;

            internal Guid classGuid;

            internal uint instanceId;

            internal IntPtr reserved;
        }

        /// <summary>
        /// A GUID followed by a 32-bit property id, matching the native key layout.
        /// </summary>
        public struct DEVPROPKEY
        {
            public Guid fmtid;
            public UInt32 pid;
        }

    }

    public static class ComboDiAPI
    {
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.InteropServices.DllImport("cfgmgr32.dll")]
        public static extern UInt32 CM_Get_Device_IDA(
          UInt32 dnDevInst,
          IntPtr buffer,
          UInt32 bufferLen,
          UInt32 ulFlags);
    }

    public static partial class AdvApi
    {
        [System.Security.SuppressUnmanagedCodeSecurity()]
        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern UInt32 RegOpenKeyEx(
            [System.Runtime.InteropServices.In]UIntPtr hKey,
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string lpSubKey,
            UInt32 ulOptions,
            [System.Runtime.InteropServices.In]RegSAM samDesired,
            out UIntPtr hkResult);

        public enum RegSAM : uint
        {
        }
    }

    public class InterruptCtl
    {
        public class MsiContext : StructWrapper
        {
            public MsiContext(int iSize) : base(iSize, typeof(MsiContext))
            {
            }
            /// <summary>
            /// The structure is destroyed before the base frees the memory it lives in; reversing
            /// the two would read freed memory. There is none to destroy once Stealmemory has
            /// taken the buffer, nor when the stored type has no layout.
            /// </summary>
            protected override void CleanUp()
            {
                if (m_pBuffer != IntPtr.Zero && !structType.IsAutoLayout)
                {
                    System.Runtime.InteropServices.Marshal.DestroyStructure(m_pBuffer, structType);
                }
                base.CleanUp();
            }

            /// <summary>
            /// After this call the caller owns the buffer and must free it, because the base
            /// CleanUp skips a zero pointer.
            /// </summary>
            public System.IntPtr Stealmemory()
            {
                System.IntPtr retval = m_pBuffer;
                m_pBuffer = IntPtr.Zero;
                return retval;
            }
        }

        /// <summary>
        /// The values are set explicitly on a uint base, so numbers read elsewhere can be cast
        /// straight to these members.
        /// </summary>
        internal enum MSI_SETTABLE_LIMITS : uint
        {
            MSI_SETTABLE_LIMIT_NONE = 0,
            MSI_SETTABLE_LIMIT_DEVICE = 1,
            MSI_SETTABLE_LIMIT_OR_GREATER = 2,
        };

        /// <summary>
        /// The members are numbered implicitly from 0 to 3, and FormMain stores these numbers as
        /// combo values, so inserting a member shifts every value after it.
        /// </summary>
        internal enum DEVICE_IRQ_PRIORITY
        {
            IrqPriorityUndefined = 0,
            IrqPriorityLow,
            IrqPriorityNormal,
            IrqPriorityHigh
        };

    }
}
