/*
 * Turns a DeviceConnectionStatus into display text for WPF bindings by looking up an application
 * resource whose key is the enum member's name. A missing or non-string resource gives an empty
 * string, and a value outside the enum's named members throws. Conversion back is not supported,
 * so bindings that use it must be one-way.
 */
using System;
using System.Windows.Data;

namespace Prism.Modules.Hid
{
    [ValueConversion(typeof(DeviceConnectionStatus), typeof(string))]
    public class BtnTextConverter : IValueConverter
    {
        public BtnTextConverter()
        {
        }

        /// <summary>
        /// Looks up id in Application.Current.Resources; the as-cast turns a missing key or a
        /// non-string resource into null, and null becomes string.Empty.
        /// </summary>
        private string GetStringFromResource(string id)
        {
            string result = System.Windows.Application.Current.Resources[id] as string;

            if (result != null)
            {
                return result;
            }

            return string.Empty;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing assumes the binding source is a DeviceConnectionStatus; a null or
            // differently typed value throws here, before the switch.
            DeviceConnectionStatus status = (DeviceConnectionStatus)value;
            string result;

            switch (status)
            {
                case DeviceConnectionStatus.STATUS_CONNECTED:
                    result = GetStringFromResource("STATUS_CONNECTED");
                    break;
                case DeviceConnectionStatus.STATUS_DISCONNECTED:
                    result = GetStringFromResource("STATUS_DISCONNECTED");
                    break;
                case DeviceConnectionStatus.STATUS_CONNECTING:
                    result = GetStringFromResource("STATUS_CONNECTING");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTED:
                    result = GetStringFromResource("DEVCIE_STATE_CONNECTED");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTING:
                    result = GetStringFromResource("DEVCIE_STATE_CONNECTING");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT:
                    result = GetStringFromResource("DEVCIE_STATE_DISCONNECT");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECTING:
                    result = GetStringFromResource("DEVCIE_STATE_DISCONNECTING");
                    break;
                // Reached only for values outside the seven named members, e.g. an integer cast to
                // the enum.
                default:
                    throw new ArgumentException("BtnTextConverter");
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
