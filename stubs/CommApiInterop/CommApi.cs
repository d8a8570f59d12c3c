// Stand-in for the Bluetooth stack's interop library, which can't be had: only the members that
// the HID module calls.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CommApiInterop
{
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct BLUETOOTH_ADDRESS
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] rgBytes;
        }

        /// <summary>
        /// Starts the program that lpFile names, with lpParameters.
        /// </summary>
        public static IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd)
        {
            Process.Start(new ProcessStartInfo(lpFile, lpParameters) { UseShellExecute = true, Verb = lpOperation });
            return IntPtr.Zero;
        }
    }

    public static class CommApi
    {
        /// <summary>
        /// A device address as the stack gives it: 6 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BT_ADDR
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] addr;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct APP_NOTIFY_EVENT
        {
            public BT_ADDR btAddr;
            public uint btEvent;
        }

        /// <summary>
        /// The 6 bytes of a device address in the first 6 of the 8 raw bytes, the last two zero.
        /// </summary>
        public static byte[] ToRaw8BloothAddress(byte[] addr)
        {
            byte[] raw = new byte[8];
            Array.Copy(addr, raw, 6);
            return raw;
        }

        /// <summary>
        /// Reads a T from a notification's data, refusing data smaller than T.
        /// </summary>
        public static T ToStructure<T>(IntPtr param, uint size) where T : struct
        {
            if (size < Marshal.SizeOf(typeof(T)))
            {
                throw new ArgumentException("The notification is smaller than " + typeof(T).Name, "size");
            }
            return Marshal.PtrToStructure<T>(param);
        }

        /// <summary>
        /// Plain stand-in for the tray program: it logs the request.
        /// </summary>
        public static class BtTrayDispatcher
        {
            public static void Invoke(Guid guid, string id, IntPtr data, int size)
            {
                Console.WriteLine("BtTray {0}: {1} ({2} bytes)", guid, id, size);
            }
        }
    }
}
