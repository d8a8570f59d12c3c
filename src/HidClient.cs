using System;
using System.Runtime.InteropServices;
using CommApiInterop;
using CommApiInterop.BtvSdk;

namespace Prism.Modules.Hid
{
    /// <summary>
    /// The module's client of the stack's HID profile. Commands go to the stack as the bytes of an
    /// HidCmd; the stack's notifications, each pointing at an HidEvt, reach OnHidEvent on the
    /// stack's own thread.
    /// </summary>
    public class HidClient
    {
        private readonly HidProfile profile;

        public event HidNotify OnHidEvent;

        public HidClient()
        {
            this.profile = new HidProfile(this.Notify);
        }

        public void SendHidCommand(int cmd, Win32.BLUETOOTH_ADDRESS addr)
        {
            HidCmd hidCmd = new HidCmd();
            hidCmd.operation = (uint)cmd;
            hidCmd.addr = addr;

            int size = Marshal.SizeOf(hidCmd);
            byte[] data = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(hidCmd, buffer, false);
                Marshal.Copy(buffer, data, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            this.profile.Send(data);
        }

        private void Notify(UInt32 eventType, IntPtr param, UInt32 paramSize)
        {
            HidNotify handler = this.OnHidEvent;
            if (handler != null)
            {
                handler(eventType, param, paramSize);
            }
        }
    }
}
