/*
 * Tracks the Bluetooth HID connection for the device address held in ApplicationInfo. Commands go
 * out through a HidClient, and its notifications come back as status properties. The constructor
 * subscribes to the client and sends HID_INIT. Each notification is unpacked into HidEvt and
 * dropped unless its address matches; Update then sets HidStatus, labelHidStatus and HidTrigged,
 * and each change raises OnHidStatusChanged. Update also publishes onConnecting or endConnecting
 * and posts creation or removal of a tray icon. That icon's menu disconnects, opens hotkey
 * settings, starts the on-screen keyboard, or switches between local and remote mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Resources;
using CommApiInterop;
using CommApiInterop.BtvSdk;
using Win7UI.Infrastructure;
using Icon = System.Drawing.Icon;
using Microsoft.Practices.Composite.Events;

namespace Prism.Modules.Hid
{
    /// <summary>
    /// Holds two parallel sets: STATUS_* values feed labelHidStatus and DEVCIE_STATE_* values feed
    /// HidStatus, and BtnTextConverter maps each member to a resource string of the same name.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        STATUS_CONNECTED,
        STATUS_DISCONNECTED,
        STATUS_CONNECTING,
        DEVCIE_STATE_CONNECTED,
        DEVCIE_STATE_DISCONNECT,
        DEVCIE_STATE_CONNECTING,
        DEVCIE_STATE_DISCONNECTING,
    }

    public struct HidCmd
    {
        public uint flag;
        public uint operation;
        public uint audioId;
        public Win32.BLUETOOTH_ADDRESS addr;
    }

    /// <summary>
    /// Pack = 1 removes padding, so msg followed by Event must match the exact byte layout the
    /// native side writes for OnCommApiNotify to unpack it correctly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HidEvt
    {
        public uint msg;
        public CommApi.APP_NOTIFY_EVENT Event;
    }

    interface IHidProfileService
    {
        event ProfilePropertyChanged OnHidStatusChanged;
        DeviceConnectionStatus HidStatus { get; }
        bool HidTrigged { get; }
        DeviceConnectionStatus labelHidStatus { get; }
        void ConnectHid();
        void DisconnectHid();
    }

    public class HidProfileService : BaseProfileService, IHidProfileService
    {
        Guid guid;
        Win32.BLUETOOTH_ADDRESS addr;
        ProfilePropertyChanged onHidStatusChanged;
        SynchronizationContext SynchronizationContext { get; set; }
        NotifyIcon nIcon;
        DeviceConnectionStatus hidStatus;
        bool hidTrigged;
        DeviceConnectionStatus labelhidStatus;

        static readonly Guid BttrayGuid = new Guid("9FA24ACB-2576-4788-8221-46F24E7603A7");
        HidClient Client;

        public readonly IEventAggregator m_eventAgg;

        /// <summary>
        /// Loaded once per process by the static constructor; an entry is null when its resource is
        /// missing, and addNotifyIcon skips null entries.
        /// </summary>
        static readonly string[] menuTexts;
        /// <summary>
        /// Captions for the mode-switch menu item: index 0 is used while isRemote is true, index 1
        /// otherwise.
        /// </summary>
        static readonly string[] localRemote;

        #region Constructors
        static HidProfileService()
        {
            menuTexts = new string[]
                {
                    GetMuiString("HidKb_Disconnect"),
                    GetMuiString("HidKb_HotKeySetting"),
                    GetMuiString("HidKb_OpenSoftKb")
                };
            localRemote = new string[]
            {
                GetMuiString("HidKb_Switch2Remote"),
                GetMuiString("HidKb_Switch2Local")
            };
        }

        /// <summary>
        /// Starts true, so the tray menu offers the first choice of localRemote. It turns false
        /// after HID_REMOTEWAKEUPSUCCESS, and back to true when the menu sends HID_NORMAL.
        /// </summary>
        private bool isRemote = true;
        public HidProfileService(IEventAggregator eventAggregator)
        {
            // Captured so that Update, running inside client notifications, can post tray-icon
            // creation and removal to the context the service was built on.
            SynchronizationContext = SynchronizationContext.Current;
            guid = new Guid("5E15597F-C113-47C1-99CD-F41C6C6C6ADA");
            hidStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
            hidTrigged = false;
            labelhidStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;

            addr = new Win32.BLUETOOTH_ADDRESS();
            // ToRaw8BloothAddress converts the application's address into the rgBytes form every
            // command carries; OnCommApiNotify compares incoming addresses against the same
            // ApplicationInfo address.
            this.addr.rgBytes = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);
            Client = new HidClient();
            m_eventAgg = eventAggregator;
            // The handler is attached before HID_INIT is sent, so events the client raises in
            // reply already reach OnCommApiNotify.
            Client.OnHidEvent += this.OnCommApiNotify;
            SendCmd(HidEvent.HID_INIT);
        }
        #endregion

        #region HidStatus

        public DeviceConnectionStatus HidStatus
        {
            get
            {
                return hidStatus;
            }
            // Raises OnHidStatusChanged only when the value actually changes, so repeated
            // identical notifications stay silent.
            private set
            {
                if (value != hidStatus)
                {
                    hidStatus = value;
                    FireHidStatusChanged();
                }
            }
        }

        public bool HidTrigged
        {
            get
            {
                return hidTrigged;
            }
            // Unlike the two status setters, this raises OnHidStatusChanged on every assignment,
            // even when the value is unchanged.
            set
            {

                hidTrigged = value;
                FireHidStatusChanged();
            }
        }

        /// <summary>
        /// Lock-free add and remove: each loop builds a new combined delegate and retries
        /// CompareExchange until no other thread replaced the field in between, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        public event ProfilePropertyChanged OnHidStatusChanged
        {
            add
            {
                var handler = onHidStatusChanged;
                ProfilePropertyChanged newHandler;
                do
                {
                    newHandler = handler;
                    ProfilePropertyChanged tempHandler = (ProfilePropertyChanged)Delegate.Combine(newHandler, value);
                    handler = Interlocked.CompareExchange(ref onHidStatusChanged, tempHandler, newHandler);
                } while (handler != newHandler);
            }
            remove
            {
                var handler = onHidStatusChanged;
                ProfilePropertyChanged newHandler;
                do
                {
                    newHandler = handler;
                    ProfilePropertyChanged tempHandler = (ProfilePropertyChanged)Delegate.Remove(newHandler, value);
                    handler = Interlocked.CompareExchange(ref onHidStatusChanged, tempHandler, newHandler);
                } while (handler != newHandler);
            }
        }

        public DeviceConnectionStatus labelHidStatus
        {
            get
            {
                return labelhidStatus;
            }
            private set
            {
                if (value != labelhidStatus)
                {
                    labelhidStatus = value;
                    FireHidStatusChanged();
                }
            }
        }
        #endregion

        #region NotifyIcon

        void addNotifyIcon()
        {// Init notify icon
            // Returns early so that repeated HID_CONNECTED notifications do not add a second tray
            // icon.
            if (nIcon != null)
            {
                return;
            }

            ContextMenu cMenu = new ContextMenu();
            nIcon = new NotifyIcon();

            var resourceUri = new Uri(@"pack://application:,,,/Win7UI.Infrastructure;component/Resources/Icons/KEYBOARD.ico", UriKind.RelativeOrAbsolute);
            StreamResourceInfo streamInfo = System.Windows.Application.GetResourceStream(resourceUri);
            nIcon.Icon = new Icon(streamInfo.Stream);
            for (int i = 0; i < menuTexts.Length; i++)
            {
                if (menuTexts[i] == null) continue;
                MenuItem cmItem = new MenuItem();
                // menuClick picks its action from each item's Index, so this order sets the
                // mapping: disconnect, hotkey settings, on-screen keyboard, then the mode switch.
                cmItem.Index = i;
                cmItem.Text = menuTexts[i];
                cmItem.Click += new System.EventHandler(menuClick);
                cMenu.MenuItems.AddRange(new MenuItem[] { cmItem });
            }
            // The mode-switch caption is chosen from isRemote once, at the moment the icon is
            // built.
            if (isRemote)
            {
                MenuItem cmItemLocal = new MenuItem();
                cmItemLocal.Index = menuTexts.Length;
                cmItemLocal.Text = localRemote[0];
                cmItemLocal.Click += new System.EventHandler(menuClick);
                cMenu.MenuItems.AddRange(new MenuItem[] { cmItemLocal });

            }
            else
            {
                MenuItem cmItemLocal = new MenuItem();
                cmItemLocal.Index = menuTexts.Length;
                cmItemLocal.Text = localRemote[1];
                cmItemLocal.Click += new System.EventHandler(menuClick);
                cMenu.MenuItems.AddRange(new MenuItem[] { cmItemLocal });
            }
            

            nIcon.ContextMenu = cMenu;
            nIcon.Visible = true;
        }

        /// <summary>
        /// Returns null instead of throwing when the key is absent, the resource is not a string,
        /// or resource access fails, e.g. when there is no Application.Current.
        /// </summary>
        static string GetMuiString(string key)
        {
            try
            {
                return System.Windows.Application.Current.Resources[key] as string;
            }
            catch (Exception)
            {

                return null;
            }

        }

        void hideNotifyIcon()
        {
            if (nIcon != null)
            {
                nIcon.Dispose();
                nIcon = null;
            }
        }
        #endregion

        private void SendCmd(int cmd)
        {
            Client.SendHidCommand(cmd, addr);
        }
        private void menuClick(Object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            switch (menuItem.Index)
            {
                case 0:
                    DisconnectHid();
                    break;
                case 1:
                    CommApi.BtTrayDispatcher.Invoke(BttrayGuid, "COPYDATA_ID_HIDSETTING", IntPtr.Zero, 0);
                    break;
                case 2:
                    Win32.ShellExecute(IntPtr.Zero,
                                                   "open",
                                                   "OSK.exe",
                                                   String.Empty,
                                                   String.Empty,
                                                   1);
                    break;
                case 3:
                    // In remote mode the click only sends HID_REMOTEWAKEUP and leaves the flag to
                    // Update. In local mode the flag flips right after HID_NORMAL is sent, without
                    // waiting for a reply.
                    if (isRemote)
                    {
                        SendCmd(HidEvent.HID_REMOTEWAKEUP);
                    }
                    else
                    {
                        SendCmd(HidEvent.HID_NORMAL);
                        isRemote = true;
                    }
                    
                    break;
            }
        }

        public void ConnectHid()
        {
            SendCmd(HidEvent.HID_CONNECT);
        }

        public void DisconnectHid()
        {
            SendCmd(HidEvent.HID_DISCONNECT);
        }

        public Guid GUID
        {
            get { return guid; }
        }

        private void FireHidStatusChanged()
        {
            // Copies the delegate to a local first, so a concurrent unsubscribe cannot empty the
            // field between the null check and the call.
            ProfilePropertyChanged handler = onHidStatusChanged;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Unpacks the native payload into HidEvt and returns early when its address differs from
        /// the one in ApplicationInfo, so only this device's events reach Update.
        /// </summary>
        public void OnCommApiNotify(UInt32 eventType, IntPtr param, UInt32 paramSize)
        {
            HidEvt ev = CommApi.ToStructure<HidEvt>(param, paramSize);
            if (!ev.Event.btAddr.addr.SequenceEqual(ApplicationInfo.Instance.Address.addr))
            {
                return;
            }

            Update(ev);
        }

        public bool Update(HidEvt ev)
        {

            // Event codes other than the four handled here change nothing, and the method returns
            // true in every case.
            switch (ev.Event.btEvent)
            {
                case HidEvent.HID_CONNECTED:
                    HidStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTED;
                    labelHidStatus = DeviceConnectionStatus.STATUS_CONNECTED;
                    // Clearing HidTrigged once a final state arrives lets MainViewModel re-enable
                    // its connect button.
                    HidTrigged = false;
                    // Posted to the captured context so the icon and its menu are built there, not
                    // inside the notification call.
                    SynchronizationContext.Post(delegate { addNotifyIcon(); }, null);

                    // endConnecting follows both connected and disconnected results and pairs with
                    // the onConnecting published on HID_CONNECTING or by MainViewModel.HidExecute.
                    m_eventAgg.GetEvent<ViewRequestedEvent>().Publish("endConnecting");
                    break;

                case HidEvent.HID_DISCONNECTED:
                    HidStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
                    labelHidStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
                    HidTrigged = false;
                    SynchronizationContext.Post(delegate { hideNotifyIcon(); }, null);


                    m_eventAgg.GetEvent<ViewRequestedEvent>().Publish("endConnecting");

                    break;

                case HidEvent.HID_CONNECTING:
                    HidStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTING;
                    labelHidStatus = DeviceConnectionStatus.STATUS_CONNECTING;
                    // Set true while connecting so the view's button stays disabled until
                    // HID_CONNECTED or HID_DISCONNECTED arrives.
                    HidTrigged = true;

                    m_eventAgg.GetEvent<ViewRequestedEvent>().Publish("onConnecting");
                    break;
                case HidEvent.HID_REMOTEWAKEUPSUCCESS:
                    // No status property changes here, so OnHidStatusChanged is not raised for
                    // this event.
                    isRemote = false;
                    break;
            }

            return true;
        }
    }
}
