/*
 * Declares the native SetupAPI and Configuration Manager entry points, constants and structures
 * used to open a device by instance ID, check its node status and read its IRQ resource
 * descriptor. SetupDi functions report success with a nonzero return, while CM_ functions return a
 * code compared with CR_SUCCESS. IntPtr.Zero as the machine handle targets the local computer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace MSI_util
{
    /// <summary>
    /// Holder of SetupApi import table and some directives.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static partial class SetupAPI
    {
        /// <summary>
        /// CharSet.Unicode with ExactSpelling binds the wide-character entry point by its exact
        /// name, without a suffix search.
        /// </summary>
        [DllImport("Setupapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "SetupDiCreateDeviceInfoListExW")]
        internal static extern IntPtr SetupDiCreateDeviceInfoListExW([In]IntPtr ClassGuid, [In]IntPtr hwndParent, [In] IntPtr MachineName, [In]IntPtr Reserved);

        /// <summary>
        /// DeviceInfoData is passed by reference so the function can fill in ClassGuid and DevInst;
        /// the caller must set cbSize first.
        /// </summary>
        [DllImport("Setupapi.dll", CharSet = CharSet.Unicode, EntryPoint = "SetupDiOpenDeviceInfoW", ExactSpelling = true)]
        internal static extern int SetupDiOpenDeviceInfoW([In]IntPtr DeviceInfoSet, [In]string DeviceInstanceId, [In]IntPtr hwndParent,
            [In]int OpenFlags, [In, Out]ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("Setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList")]
        internal static extern int SetupDiDestroyDeviceInfoList([In] IntPtr DeviceInfoSet);

        /// <summary>
        /// Status and problem code arrive through out parameters and are valid only when the call
        /// returns CR_SUCCESS.
        /// </summary>
        [DllImport("Cfgmgr32.dll", EntryPoint = "CM_Get_DevNode_Status_Ex")]
        internal static extern int CM_Get_DevNode_Status_Ex(out int pulStatus, out int pulProblemNumber, [In] int dnDevInst, [In] int ulFlags, [In] IntPtr hMachine);

        [DllImport("Cfgmgr32.dll", EntryPoint = "CM_Get_First_Log_Conf_Ex")]
        internal static extern int CM_Get_First_Log_Conf_Ex([In, Out] ref IntPtr plcLogConf, [In] int dnDevInst, [In] int ulFlags, [In] IntPtr hMachine);

        [DllImport("Cfgmgr32.dll", EntryPoint = "CM_Free_Log_Conf_Handle")]
        internal static extern int CM_Free_Log_Conf_Handle([In] IntPtr lcLogConf);

        /// <summary>
        /// Writes the handle of the next descriptor of type ForResource after rdResDes; passing a
        /// log conf handle yields the first one.
        /// </summary>
        [DllImport("Cfgmgr32.dll", EntryPoint = "CM_Get_Next_Res_Des_Ex")]
        internal static extern int CM_Get_Next_Res_Des_Ex([In, Out] ref IntPtr prdResDes, [In] IntPtr rdResDes, [In] int ForResource, out int pResourceID,
             [In] int ulFlags, [In] IntPtr hMachine);

        [DllImport("Cfgmgr32.dll", EntryPoint = "CM_Free_Res_Des_Handle")]
        internal static extern int CM_Free_Res_Des_Handle([In] IntPtr rdResDes);

        /// <summary>
        /// Gives the byte count that CM_Get_Res_Des_Data_Ex expects as BufferLen.
        /// </summary>
        [DllImport("Cfgmgr32.dll", EntryPoint = "CM_Get_Res_Des_Data_Size_Ex")]
        internal static extern int CM_Get_Res_Des_Data_Size_Ex(out int pulSize, [In] IntPtr rdResDes, [In] int ulFlags, [In] IntPtr hMachine);

        [DllImport("Cfgmgr32.dll", EntryPoint = "CM_Get_Res_Des_Data_Ex")]
        internal static extern int CM_Get_Res_Des_Data_Ex([In] IntPtr rdResDes, [In] IntPtr Buffer, [In] int BufferLen, [In] int ulFlags, [In] IntPtr hMachine);

        internal static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        internal static int CR_SUCCESS = 0;
        /// <summary>
        /// Bit mask tested against the status from CM_Get_DevNode_Status_Ex.
        /// </summary>
        internal static int DN_HAS_PROBLEM = 1024; // device has a problem (use with status)

        /// <summary>
        /// Flags that select which logical configuration CM_Get_First_Log_Conf_Ex returns.
        /// </summary>
        internal static int ALLOC_LOG_CONF = 0x00000002;
        internal static int FORCED_LOG_CONF = 0x00000004;
        internal static int ResType_IRQ = 4;

        internal struct SP_DEVINFO_LIST_DETAIL_DATA_W
        {
            public int cbSize;
            public Guid ClassGuid;
            public IntPtr RemoteMachineHandle;
            /// <summary>
            /// Fixed inline char array so the structure marshals with a constant size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 263)]
            public char[] RemoteMachineName;
        }

        internal struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            /// <summary>
            /// Device node handle that CM_ functions take as dnDevInst.
            /// </summary>
            public int DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Fields follow the native order; PciDevice reads only IRQD_Alloc_Num.
        /// </summary>
        internal struct IRQ_DES_32
        {
            public int IRQD_Count;
            public int IRQD_Type;
            public int IRQD_Flags;
            public int IRQD_Alloc_Num;
            public int IRQD_Affinity;
        }
    }
}
