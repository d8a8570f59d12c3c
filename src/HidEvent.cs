/*
 * Integer codes used with the HID client: HID_INIT, HID_CONNECT, HID_DISCONNECT, HID_NORMAL and
 * HID_REMOTEWAKEUP are sent as commands, and the other four are matched against incoming events in
 * Update.
 */
namespace Prism.Modules.Hid
{
    class HidEvent
    {
        
        public const int HID_INIT = 2001;
        public const int HID_CONNECT = 1;
        public const int HID_DISCONNECT = 2;
        public const int HID_CONNECTED = 2005;
        public const int HID_DISCONNECTED = 2006;
        public const int HID_CONNECTING = 2007;
        public const int HID_NORMAL = 2009;
        public const int HID_REMOTEWAKEUP = 2010;
        public const int HID_REMOTEWAKEUPSUCCESS = 2012;
    }
}
