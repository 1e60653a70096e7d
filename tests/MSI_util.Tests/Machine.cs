using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MSI_util.Tests
{
    /// <summary>
    /// The machine that the tests' forms scan: Mono's registry in a fresh folder and a device table
    /// for the stand-ins of stubs/. Mono reads MONO_REGISTRY_PATH once a process, and the program
    /// decides WmiAvailable at the first form's load, so both are named before any test runs.
    /// </summary>
    internal static class Machine
    {
        private const string PciPath = @"SYSTEM\CurrentControlSet\Enum\PCI";
        private static readonly string folder = Path.Combine(Path.GetTempPath(), "msi_util_tests_" + Guid.NewGuid().ToString("N"));
        private static readonly string deviceTable = Path.Combine(folder, "devices.txt");

        static Machine()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.SetEnvironmentVariable("STUB_DEVICES", deviceTable);
        }

        /// <summary>
        /// Empties the PCI key and the device table; each line of the table is
        /// "instance-id state irq max-messages modes".
        /// </summary>
        public static void Reset(params string[] table)
        {
            File.WriteAllLines(deviceTable, table);
            Registry.LocalMachine.DeleteSubKeyTree(PciPath, false);
            Registry.LocalMachine.CreateSubKey(PciPath).Close();
        }

        /// <summary>
        /// Adds a device under PCI\id\instance with an Interrupt Management key, and returns that key.
        /// </summary>
        public static RegistryKey AddDevice(string id, string instance, string deviceDesc)
        {
            using (RegistryKey device = Registry.LocalMachine.CreateSubKey(PciPath + "\\" + id + "\\" + instance))
            {
                if (deviceDesc != null)
                {
                    device.SetValue("DeviceDesc", deviceDesc);
                }
                return device.CreateSubKey(@"Device Parameters\Interrupt Management");
            }
        }

        /// <summary>
        /// Reads a value of the key PCI\path, or null when it is missing.
        /// </summary>
        public static object ReadValue(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PciPath + "\\" + path))
            {
                return key.GetValue(name);
            }
        }

        public static RegistryValueKind ReadValueKind(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PciPath + "\\" + path))
            {
                return key.GetValueKind(name);
            }
        }

        /// <summary>
        /// Opens FormMain as Program does and waits for the first scan to end.
        /// </summary>
        public static FormMain Start()
        {
            FormMain form = new FormMain();
            form.Show();
            WaitForScan(form);
            return form;
        }

        public static void WaitForScan(FormMain form)
        {
            Timer timer = Get<Timer>(form, "timerDevices");
            ToolStripButton refresh = Get<ToolStripButton>(form, "RefreshButton");
            DateTime end = DateTime.Now.AddSeconds(20);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            while ((timer.Enabled || !refresh.Enabled) && DateTime.Now < end);
            Application.DoEvents();
        }

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }
    }
}
