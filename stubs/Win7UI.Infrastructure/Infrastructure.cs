// Stand-in for the shell's infrastructure library, which can't be had: only the members that the
// HID module and the example shell call.
using System;
using System.ComponentModel;
using System.Windows.Threading;
using CommApiInterop;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Win7UI.Infrastructure
{
    public delegate void ProfilePropertyChanged();

    public abstract class BaseProfileService
    {
    }

    /// <summary>
    /// Published with "onConnecting" or "endConnecting" while a profile connects.
    /// </summary>
    public class ViewRequestedEvent : CompositePresentationEvent<string>
    {
    }

    public static class Logging
    {
        public static void Info(string message)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} INFO {1}", DateTime.Now, message);
        }
    }

    public class DeviceInfo
    {
        /// <summary>
        /// The class of device.
        /// </summary>
        public uint DeviceClass { get; set; }
    }

    /// <summary>
    /// The device the user selected, set by the shell.
    /// </summary>
    public class ApplicationInfo
    {
        private static readonly ApplicationInfo instance = new ApplicationInfo();

        public static ApplicationInfo Instance
        {
            get { return instance; }
        }

        public CommApi.BT_ADDR Address { get; set; }

        public DeviceInfo DeviceInfo { get; } = new DeviceInfo();
    }

    public static class CommData
    {
        // The major device class bits of a class of device, as in Windows' bthdef.h.
        private const uint COD_MAJOR_MASK = 0x001F00;
        private const int COD_MAJOR_BIT_OFFSET = 8;

        // The only local service that the stack stand-in offers: HID.
        private const uint HidService = 0x1114;

        public static uint GET_COD_MAJOR(uint cod)
        {
            return (cod & COD_MAJOR_MASK) >> COD_MAJOR_BIT_OFFSET;
        }

        public static bool isLocalSupport(uint service)
        {
            return service == HidService;
        }
    }

    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public static class DispatcherExtensions
    {
        /// <summary>
        /// Queues the delegate on the dispatcher unless it is shutting down.
        /// </summary>
        public static void BeginInvokeWithSecure(this Dispatcher dispatcher, DispatcherPriority priority, Delegate method)
        {
            if (!dispatcher.HasShutdownStarted)
            {
                dispatcher.BeginInvoke(priority, method);
            }
        }
    }
}
