// Plain stand-in for the Bluetooth stack's HID profile and the remote device: it answers each
// command with the notifications a real stack sends, on a thread of its own.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommApiInterop.BtvSdk
{
    public delegate void HidNotify(UInt32 eventType, IntPtr param, UInt32 paramSize);

    public class HidProfile
    {
        // The stack's numbers for the HID profile's commands and events.
        const uint HID_CONNECT = 1;
        const uint HID_DISCONNECT = 2;
        const uint HID_CONNECTED = 2005;
        const uint HID_DISCONNECTED = 2006;
        const uint HID_CONNECTING = 2007;
        const uint HID_REMOTEWAKEUP = 2010;
        const uint HID_REMOTEWAKEUPSUCCESS = 2012;

        private readonly BlockingCollection<byte[]> commands = new BlockingCollection<byte[]>();
        private readonly HidNotify notify;

        public HidProfile(HidNotify notify)
        {
            this.notify = notify;
            new Thread(this.Run) { IsBackground = true, Name = "HID profile" }.Start();
        }

        /// <summary>
        /// Takes a command as the bytes of the client's HidCmd: flag, operation and audioId, 4
        /// bytes each, then the 8 raw bytes of the address.
        /// </summary>
        public void Send(byte[] command)
        {
            this.commands.Add(command);
        }

        private void Run()
        {
            foreach (byte[] command in this.commands.GetConsumingEnumerable())
            {
                CommApi.BT_ADDR addr = new CommApi.BT_ADDR { addr = new byte[6] };
                Array.Copy(command, 12, addr.addr, 0, 6);
                switch (BitConverter.ToUInt32(command, 4))
                {
                    case HID_CONNECT:
                        this.Notify(addr, HID_CONNECTING);
                        this.Notify(addr, HID_CONNECTED);
                        break;
                    case HID_DISCONNECT:
                        this.Notify(addr, HID_DISCONNECTED);
                        break;
                    case HID_REMOTEWAKEUP:
                        this.Notify(addr, HID_REMOTEWAKEUPSUCCESS);
                        break;
                }
            }
        }

        /// <summary>
        /// Hands the client an event as the stack lays it out: the message, then the
        /// APP_NOTIFY_EVENT, packed.
        /// </summary>
        private void Notify(CommApi.BT_ADDR addr, uint btEvent)
        {
            CommApi.APP_NOTIFY_EVENT ev = new CommApi.APP_NOTIFY_EVENT { btAddr = addr, btEvent = btEvent };
            int size = 4 + Marshal.SizeOf(ev);
            IntPtr param = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.WriteInt32(param, (int)btEvent);
                Marshal.StructureToPtr(ev, param + 4, false);
                this.notify(btEvent, param, (uint)size);
            }
            finally
            {
                Marshal.FreeHGlobal(param);
            }
        }
    }
}
