/*
 * View model for the HID connect button. It owns a HidProfileService and copies that service's
 * HidStatus, labelHidStatus and HidTrigged through the application Dispatcher whenever the service
 * signals a change. HidCommand connects or disconnects, and HidTrigged gates the command so it
 * fires once per toggle. HidSupported hides the feature based on the device class and local
 * support.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Commands;
using Win7UI.Infrastructure;
using Microsoft.Practices.Composite.Events;


namespace Prism.Modules.Hid
{
    public class MainViewModel : NotificationObject
    {

        IHidProfileService hidProfile;
        private DeviceConnectionStatus hidStatus;
        private DeviceConnectionStatus labelhidStatus;
        private bool hidTrigged;
        private readonly IEventAggregator m_eventAgg;

        public MainViewModel(IEventAggregator eventAggregator)
        {


            this.Dispatcher = Application.Current.Dispatcher;
            this.HidCommand = new DelegateCommand<object>(this.HidExecute, this.CanHidExecute);
            // The service is created here rather than injected, so each view model gets its own
            // service, tray icon and HID_INIT command.
            this.hidProfile = new HidProfileService(eventAggregator);
            Initialize();
            // Assigned after Initialize, which only subscribes to the service; HidExecute, the
            // first reader of this field, runs later.
            m_eventAgg = eventAggregator;
        }

        private void Initialize()
        {
            hidTrigged = false;
            labelhidStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
            hidStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
            hidProfile.OnHidStatusChanged += new ProfilePropertyChanged(OnHidStatusChanged);
        }

        private System.Windows.Threading.Dispatcher Dispatcher
        {
            get;
            set;
        }

        private void OnHidStatusChanged()
        {
            // Reads the service values inside a callback on the application Dispatcher, so
            // property-change notifications and RaiseCanExecuteChanged run through the UI
            // dispatcher.
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal,
                                           (Action)(() =>
                                           {
                                               this.HidStatus = hidProfile.HidStatus;
                                               this.labelHidStatus = hidProfile.labelHidStatus;
                                               this.HidTrigged = hidProfile.HidTrigged;
                                           })
                                           );
        }

        private DelegateCommand<object> hidCommand;
        public DelegateCommand<object> HidCommand
        {
            get { return this.hidCommand; }
            set
            {
                if (value != this.hidCommand)
                {
                    this.hidCommand = value;
                    this.RaisePropertyChanged("HidCommand");
                }
            }
        }

        private void HidExecute(object param)
        {
            // Reads the local field, not the service: a click while disconnected starts a connect,
            // and any other state sends a disconnect.
            if (this.hidStatus == DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT)
            {
                m_eventAgg.GetEvent<ViewRequestedEvent>().Publish("onConnecting");

                // Local state is set before the service confirms anything; later notifications
                // overwrite it through OnHidStatusChanged.
                this.HidStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTED;
                this.labelHidStatus = DeviceConnectionStatus.STATUS_CONNECTING;
                this.hidProfile.ConnectHid();
            }
            else
            {
                this.hidProfile.DisconnectHid();
            }
            // Disables the command until the service reports a final state. Example: a disconnect
            // click sets HidTrigged true and the button disables. HID_DISCONNECTED then clears the
            // service flag, OnHidStatusChanged copies false, and the button enables again.
            this.HidTrigged = true;

        }

        private bool CanHidExecute(object param)
        {
            //Our Connect & Disconnect Button just triggled once per toggling
            return !this.hidTrigged;

        }

        private bool HidTrigged
        {
            get
            {
                return this.hidTrigged;
            }
            // Always calls RaiseCanExecuteChanged so bound controls re-query CanHidExecute;
            // hidCommand must already exist, which holds because the constructor creates it before
            // Initialize.
            set
            {
                this.hidTrigged = value;
                this.hidCommand.RaiseCanExecuteChanged();
            }


        }

        public System.Windows.Visibility HidSupported
        {

            get
            {
                // Visible only when GET_COD_MAJOR of the device class is 1 or 2 and
                // isLocalSupport(0x1114) returns true; both checks run again on each read.
                if (CommData.GET_COD_MAJOR(ApplicationInfo.Instance.DeviceInfo.DeviceClass) != 1 &&
                    CommData.GET_COD_MAJOR(ApplicationInfo.Instance.DeviceInfo.DeviceClass) != 2)
                {
                    return System.Windows.Visibility.Collapsed;
                }

                if (!CommData.isLocalSupport(0x1114))
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public DeviceConnectionStatus HidStatus
        {
            get { return this.hidStatus; }
            private set
            {
                if (this.hidStatus != value)
                {
                    this.hidStatus = value;
                    this.RaisePropertyChanged("HidStatus");
                }
            }
        }

        public DeviceConnectionStatus labelHidStatus
        {
            get { return this.labelhidStatus; }
            private set
            {
                if (this.labelhidStatus != value)
                {
                    this.labelhidStatus = value;
                    this.RaisePropertyChanged("labelHidStatus");
                }
            }
        }

    }
}
