/*
 * Builds a localized connection-status label from two bound values: an enable flag first, then a
 * status. A disabled flag or a null entry gives the disabled text. Otherwise the status text
 * selects the connected or connecting label, and any other status falls back to disconnected.
 */
using DalneTec.UI.Wpf.Resources;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{
    public class DeviceConnectionStatusToTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The array must hold at least two entries. The flag counts as disabled only when its
            // text equals "False", so any other text counts as enabled.
            if (values == null || values[0] == null || values[1] == null ||
                values[0].ToString() == bool.FalseString)
            {
                return StringResources.ConnectionStatus + ": " + StringResources.BrowseDevices_DisabledStatus;
            }

            if (values[1].ToString() == "Connected")
            {
                return StringResources.ConnectionStatus + ": " + StringResources.BrowseDevices_ConnectedStatus;
            }
            else if (values[1].ToString() == "Connecting")
            {
                return StringResources.ConnectionStatus + ": " + StringResources.BrowseDevices_ConnectingStatus;
            }

            // Unknown status strings land here as well as an explicit disconnected state.
            return StringResources.ConnectionStatus + ": " + StringResources.BrowseDevices_DisconnectedStatus;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
