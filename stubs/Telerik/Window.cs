// Plain stand-in for Telerik UI for WPF, not the vendor's code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>A window whose content is shown in a plain WPF host window.</summary>
    public class RadWindow : HeaderedContentControl
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.Register(nameof(DialogResult), typeof(bool?), typeof(RadWindow));

        private Window _host;

        public event EventHandler<WindowClosedEventArgs> Closed;

        public bool? DialogResult
        {
            get => (bool?)GetValue(DialogResultProperty);
            set => SetValue(DialogResultProperty, value);
        }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        public ContentControl Owner { get; set; }

        public ResizeMode ResizeMode { get; set; }

        public bool CanClose { get; set; } = true;

        public bool IsTopmost { get; set; }

        public void Show() => Host().Show();

        /// <summary>Shows the window modally and gives the DialogResult it closed with.</summary>
        public bool? ShowDialog()
        {
            Host().ShowDialog();
            return DialogResult;
        }

        public void Close() => _host?.Close();

        protected virtual bool OnClosing() => true;

        public static void Alert(object content) => Alert(new DialogParameters { Content = content });

        /// <summary>
        /// Shows a plain message box, not Telerik's styled alert window; OkButtonContent and Owner
        /// are ignored.
        /// </summary>
        public static void Alert(DialogParameters parameters) =>
            MessageBox.Show(parameters.Content?.ToString(), parameters.Header?.ToString());

        private Window Host()
        {
            _host = new Window
            {
                Content = this,
                Title = Header?.ToString(),
                Owner = Owner == null ? null : Window.GetWindow(Owner),
                WindowStartupLocation = WindowStartupLocation,
                ResizeMode = ResizeMode,
                Topmost = IsTopmost,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            _host.Closing += (s, e) => e.Cancel = !OnClosing();
            _host.Closed += (s, e) =>
            {
                _host.Content = null;
                Closed?.Invoke(this, new WindowClosedEventArgs());
            };
            return _host;
        }
    }

    public class WindowClosedEventArgs : EventArgs
    {
    }

    public class DialogParameters
    {
        public object Content { get; set; }

        public object Header { get; set; }

        public object OkButtonContent { get; set; }

        public ContentControl Owner { get; set; }
    }

    public enum AlertScreenPosition
    {
        BottomRight
    }

    public class RadDesktopAlert : HeaderedContentControl
    {
        public ICommand Command { get; set; }

        public int ShowDuration { get; set; }

        public bool CanAutoClose { get; set; }
    }

    /// <summary>Shows desktop alerts as plain message boxes.</summary>
    public class RadDesktopAlertManager
    {
        public RadDesktopAlertManager(AlertScreenPosition position)
        {
        }

        /// <summary>
        /// Shows a blocking message box, unlike Telerik's non-blocking popup alert; Command,
        /// ShowDuration, CanAutoClose and the constructor's position are ignored.
        /// </summary>
        public void ShowAlert(RadDesktopAlert alert, bool useAnimation) =>
            MessageBox.Show(alert.Content?.ToString(), alert.Header?.ToString());

        public void CloseAlert(RadDesktopAlert alert, bool useAnimation)
        {
        }

        public void CloseAllAlerts(bool useAnimation)
        {
        }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    public static class RadWindowInteropHelper
    {
        /// <summary>
        /// Does nothing in this stub, unlike Telerik, which sets whether the window's host shows in
        /// the taskbar.
        /// </summary>
        public static void SetShowInTaskbar(DependencyObject obj, bool value)
        {
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public enum AutomationMode
    {
        Disabled
    }

    public static class AutomationManager
    {
        public static AutomationMode AutomationMode { get; set; }
    }
}
