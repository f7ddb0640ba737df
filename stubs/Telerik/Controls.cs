// Plain stand-in for Telerik UI for WPF, not the vendor's code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}

namespace Telerik.Windows.Controls.FileDialogs
{
    public class DialogOpeningEventArgs : System.ComponentModel.CancelEventArgs
    {
    }

    public class ExplorerControl : Control
    {
        public System.Collections.Generic.IEnumerable<string> CustomPlacesPaths { get; set; }

        public string CurrentDirectoryPath { get; set; }

        public string SelectedFileName { get; set; }

        public string Filter { get; set; }

        public int FilterIndex { get; set; }
    }
}

namespace Telerik.Windows.Controls.MaskedInput.Tokens
{
    public enum TokenTypes
    {
        AlphaNumeric
    }

    public interface ITokenValidationRule
    {
        char Token { get; }

        TokenTypes Type { get; }

        string ValidChars { get; }

        bool IsRequired { get; }

        bool IsValid(char character);
    }

    public static class TokenLocator
    {
        /// <summary>
        /// Drops the rule in this stub; Telerik registers it so masks can use its token.
        /// </summary>
        public static void AddCustomValidationRule(ITokenValidationRule rule)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class Label : System.Windows.Controls.Label
    {
    }

    public class GroupBox : System.Windows.Controls.GroupBox
    {
    }

    public class RadButton : Button
    {
    }

    public class RadPathButton : RadButton
    {
    }

    public class RadToggleButton : ToggleButton
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadListBox : ListBox
    {
    }

    public class RadTreeView : TreeView
    {
        public string PathSeparator { get; set; } = "\\";

        /// <summary>
        /// Does nothing here; Telerik expands and shows the item at the path.
        /// </summary>
        public void BringPathIntoView(string path)
        {
        }
    }

    public class RadWatermarkTextBox : TextBox
    {
        public object WatermarkContent { get; set; }
    }

    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
    }

    public class RadTabControl : TabControl
    {
    }

    public class RadTabItem : TabItem
    {
    }

    public class RadToolBar : ToolBar
    {
    }

    public class RadExpander : Expander
    {
        public new event RadRoutedEventHandler Expanded;

        public new event RadRoutedEventHandler Collapsed;

        protected override void OnExpanded()
        {
            base.OnExpanded();
            Expanded?.Invoke(this, new RadRoutedEventArgs());
        }

        protected override void OnCollapsed()
        {
            base.OnCollapsed();
            Collapsed?.Invoke(this, new RadRoutedEventArgs());
        }
    }

    public class RadRangeBaseValueChangedEventArgs : RadRoutedEventArgs
    {
    }

    public class RadRangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(RadRangeBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; } = 100;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((RadRangeBase)d).ValueChanged?.Invoke(d, new RadRangeBaseValueChangedEventArgs());
    }

    public class RadNumericUpDown : RadRangeBase
    {
    }

    public class RadMaskedTextInput : Control
    {
        public string Value { get; set; }

        public string Mask { get; set; }

        public char Placeholder { get; set; }
    }

    public class RadMaskedDateTimeInput : Control
    {
        public int SelectionStart { get; set; }
    }

    /// <summary>A button showing the path; a click raises DialogOpening.</summary>
    public class RadFilePathPicker : Button
    {
        public event EventHandler<FileDialogs.DialogOpeningEventArgs> DialogOpening;

        public string FilePath
        {
            get => Content as string;
            set => Content = value;
        }

        /// <summary>
        /// Only the event is raised: no dialog opens and Cancel has no effect, whereas Telerik's
        /// picker opens its file dialog unless a handler cancels it.
        /// </summary>
        protected override void OnClick() => DialogOpening?.Invoke(this, new FileDialogs.DialogOpeningEventArgs());
    }

    public class RadContextMenu : ContextMenu
    {
        public static void SetContextMenu(FrameworkElement element, RadContextMenu menu) => element.ContextMenu = menu;

        /// <summary>The element of the given type under the mouse, or null.</summary>
        public T GetClickedElement<T>()
            where T : DependencyObject
        {
            // Looks at what is under the mouse when called, while Telerik gives the element that
            // was clicked to open the menu.
            var element = System.Windows.Input.Mouse.DirectlyOver as DependencyObject;
            while (element != null && element is not T)
            {
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }

    public class RadMenuItem : MenuItem
    {
    }

    public class RadRibbonGroup : HeaderedItemsControl
    {
    }

    public class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }

    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Setting it only stores the theme here; Telerik applies it to the Telerik controls of the
        /// application.
        /// </summary>
        public static Theme ApplicationTheme { get; set; }

        public static Theme GetTheme(DependencyObject element) => (Theme)element.GetValue(ThemeProperty);

        public static void SetTheme(DependencyObject element, Theme value) => element.SetValue(ThemeProperty, value);
    }

    public class RadDatePicker : DatePicker
    {
    }

    public class RadDateTimePicker : Control
    {
    }
}
