/*
 * Watches a window's messages and reports which drive roots of one vendor and product arrived or
 * were removed. GetStorage lists the logical drives, keeps those whose storage descriptor strings
 * match, and stores the result. WndProc runs GetStorage again on each arrival or removal message
 * and compares the new list with the previous one. Call GetStorage once before messages come,
 * because the list starts empty and the first message would otherwise report every matching drive
 * as an arrival.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace USBHelper.DeviceDetector
{
    public delegate void DeviceArrivalEventHandler(string path);
    public delegate void DeviceRemovalEventHandler(string path);

    public class DeviceProvider : NativeWindow
    {
        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        const int IOCTL_STORAGE_QUERY_PROPERTY = 0x2D1400;

        private string m_Vendor;
        private string m_Product;
        private string[] m_Storages = new string[0];

        public event DeviceArrivalEventHandler OnDeviceArrival;
        public event DeviceRemovalEventHandler OnDeviceRemoval;

        public DeviceProvider(IntPtr handle, string vendor, string product)
        {
            m_Vendor = vendor;
            m_Product = product;
            AssignHandle(handle);
        }

        public string[] GetStorage()
        {
            byte[] drives = new byte[1024];
            int length = GetLogicalDriveStrings(drives.Length, drives);
            // The returned count leaves out the final null, and the roots, such as "C:\", are
            // separated by nulls, so splitting and removing empty entries yields the roots.
            m_Storages = Encoding.ASCII.GetString(drives, 0, length).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).Where(IsDevice).ToArray();
            return m_Storages;
        }

        private bool IsDevice(string root)
        {
            // A root "E:\" becomes the device path \\.\E: once its trailing backslash is trimmed.
            IntPtr handle = CreateFile(@"\\.\" + root.TrimEnd('\\'), 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
            byte[] descriptor = new byte[1024];
            int returned;
            bool queried = DeviceIoControl(handle, IOCTL_STORAGE_QUERY_PROPERTY, new byte[12], 12, descriptor, descriptor.Length, out returned, IntPtr.Zero);
            CloseHandle(handle);
            // The returned descriptor holds 32-bit offsets at bytes 12 and 16, and the strings
            // they point to are compared with the vendor and product. A failed query returns false
            // before either string is read.
            return queried && ReadString(descriptor, 12) == m_Vendor && ReadString(descriptor, 16) == m_Product;
        }

        private static string ReadString(byte[] descriptor, int offsetField) => Encoding.ASCII.GetString(descriptor).Substring(BitConverter.ToInt32(descriptor, offsetField)).Split('\0')[0].Trim();

        protected override void WndProc(ref Message m)
        {
            long wParam = m.WParam.ToInt64();
            if (m.Msg == WM_DEVICECHANGE && (wParam == DBT_DEVICEARRIVAL || wParam == DBT_DEVICEREMOVECOMPLETE))
            {
                string[] storages = m_Storages;
                GetStorage();
                // Roots found only in the refreshed list raise arrivals, and roots found only in
                // the snapshot raise removals, so a drive present in both raises nothing.
                Array.ForEach(m_Storages.Except(storages).ToArray(), path => OnDeviceArrival?.Invoke(path));
                Array.ForEach(storages.Except(m_Storages).ToArray(), path => OnDeviceRemoval?.Invoke(path));
            }
            base.WndProc(ref m);
        }

        [DllImport("kernel32")]
        static extern int GetLogicalDriveStrings(int bufferLength, byte[] buffer);

        [DllImport("kernel32")]
        static extern IntPtr CreateFile(string fileName, int access, int share, IntPtr security, int creation, int flags, IntPtr template);

        [DllImport("kernel32")]
        static extern bool DeviceIoControl(IntPtr device, int controlCode, byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, out int returned, IntPtr overlapped);

        [DllImport("kernel32")]
        static extern bool CloseHandle(IntPtr handle);
    }
}
