/*
 * Holds a nullable DateTime in the Value dependency property and steps it up or down through the
 * class-wide IncreaseCommand and DecreaseCommand. Each command handler walks the visual tree with
 * FindVisualChildren and finds the Telerik masked input named txtDateTimeInput. The caret position
 * in that input decides whether hours, minutes, seconds or tenths of a second change. Every change
 * to Value passes through the static OnValueChanged callback, which raises the bubbling
 * ValueChanged routed event with the old and new values. On load the caret of the first masked
 * input found is put at position 9, and key presses are marked handled in the tunnelling phase.
 */
namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DalneTec.DALTATO.PresentationLayer.Common; 
    using DalneTec.DALTATO.Common;
    using Telerik.Windows.Controls;
    using System.ComponentModel;

    /// <summary>
    /// Spinner control for editing a time value
    /// </summary>
    public class DALTATODateTimeSpinnerControl : UserControl
    {
        #region Events
        /// <summary>
        /// Raised by OnValueChanged with RoutedPropertyChangedEventArgs&lt;DateTime?&gt;.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<DateTime?> ValueChanged
        {
            // Handlers go into the element's routed-event store under ValueChangedEvent, not into
            // a delegate field, so removing one needs the same delegate that was added.
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Yields every descendant of depObj that is a T, depth-first: each child is tested before
        /// its own children are searched, so a matching parent comes before its matching
        /// descendants. The sequence is lazy and walks the tree again on each enumeration; a null
        /// depObj yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (Int32 i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recurses even when the child itself matched, so T elements nested inside
                    // other T elements are all returned.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        #endregion Delegates

        #region Fields
        /// <summary>
        /// Static field initializers run before the static constructor body, so this value exists
        /// when Register uses it as the default for Value. The ceilings in OnIncreaseCommand
        /// compare against the same date, 1 Jan 2000.
        /// </summary>
        private static DateTime? DefaultValue = new DateTime(2000, 1, 1, 0, 0, 0, 0);
        private static readonly DependencyProperty ValueProperty;
        private static readonly RoutedEvent ValueChangedEvent;
        #endregion

        #region Constructors

        public DALTATODateTimeSpinnerControl()
        {
            Loaded += new RoutedEventHandler(DALTATODateTimeSpinnerControl_Loaded);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(DALTATODateTimeSpinnerControl_PreviewKeyDown);
        }

        /// <summary>
        /// Initializes static members of the <see cref="DALTATODateTimeSpinnerControl"/> class.
        /// </summary>
        static DALTATODateTimeSpinnerControl()
        {
            // Register Dependency Properties
            ValueProperty = DependencyProperty.Register(                                
                                     "Value",
                                     typeof(DateTime?),
                                     typeof(DALTATODateTimeSpinnerControl),
                                     new FrameworkPropertyMetadata(                     
                                        DefaultValue,
                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                        OnValueChanged,
                                        CoerceValue)
                                    );

            // Register Routed Events
            ValueChangedEvent = EventManager.RegisterRoutedEvent(                       
                                      "ValueChanged",
                                      RoutingStrategy.Bubble,
                                      typeof(RoutedPropertyChangedEventHandler<DateTime?>),
                                      typeof(DALTATODateTimeSpinnerControl)
                                    );

            // Initialize Commands
            InitializeCommands();
            // Makes WPF look up the implicit style keyed by this control's own type instead of the
            // one for the inherited UserControl type.
            DefaultStyleKeyProperty.OverrideMetadata(
                                    typeof(DALTATODateTimeSpinnerControl),
                                    new FrameworkPropertyMetadata(typeof(DALTATODateTimeSpinnerControl)));
        }
        #endregion

        #region Properties

        /// <summary>
        /// BindsTwoWayByDefault in the registration means a binding on Value writes the
        /// command-driven changes back to its source without an explicit Mode.
        /// </summary>
        [System.ComponentModel.Category("DALTATODateTimeSpinnerControl")]
        public DateTime? Value
        {
            get { return (DateTime?)(GetValue(ValueProperty)); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion Properties

        #region Events
        /// <summary>
        /// Callback registered in the property metadata; it wraps the old and new values in
        /// routed-event args and hands them to the virtual instance overload, so a subclass can
        /// override that overload to react before or instead of raising the event.
        /// </summary>
        private static void OnValueChanged(
                    DependencyObject obj,
                    DependencyPropertyChangedEventArgs args )
        {
            DALTATODateTimeSpinnerControl spinner = obj as DALTATODateTimeSpinnerControl;
            if (spinner != null)
            {
                DateTime? oldValue = (DateTime?)args.OldValue;
                DateTime? newValue = (DateTime?)args.NewValue;
                RoutedPropertyChangedEventArgs<DateTime?> e =
                            new RoutedPropertyChangedEventArgs<DateTime?>(
                                oldValue,
                                newValue,
                                ValueChangedEvent);

                spinner.OnValueChanged(e);
            }
        }

        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            // Raising from this element lets the Bubble strategy carry ValueChanged up to its
            // ancestors.
            RaiseEvent(e);
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Returns the value unchanged, so null and dates on any day are stored as given; the upper
        /// limits come from the checks in OnIncreaseCommand.
        /// </summary>
        private static object CoerceValue(
                                DependencyObject obj,
                                object value)
        {
            return value;
        }
        #endregion

        #region Commands

        public static RoutedCommand IncreaseCommand { get; set; }
        /// <summary>
        /// Caret 0-2 steps hours, 3-5 minutes, 6-8 seconds, anything else 100 ms. Each step applies
        /// only while Value is below its ceiling on 1 Jan 2000; otherwise the next branch is tried.
        /// With the caret at 1 and Value 23:30:00 the hour test fails and one minute is added,
        /// giving 23:31:00. A null Value fails every comparison and is left as it is.
        /// </summary>
        protected static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var spinner = sender as DALTATODateTimeSpinnerControl;
            if (spinner != null)
            {

                IEnumerable<RadMaskedDateTimeInput> controlsList = DALTATODateTimeSpinnerControl.FindVisualChildren<RadMaskedDateTimeInput>(spinner);
                foreach (RadMaskedDateTimeInput control in controlsList)
                {
                    // Only the input with this name decides the step; other masked inputs found in
                    // the tree are skipped.
                    if (control.Name == "txtDateTimeInput")
                    {
                        if (control.SelectionStart < 3 && spinner.Value < new DateTime(2000, 1, 1, 23, 0, 0, 0))
                        {
                            spinner.Value = (spinner.Value + new TimeSpan(0, 1, 0, 0, 0));
                        }
                        else if (control.SelectionStart < 6 && spinner.Value < new DateTime(2000, 1, 1, 23, 59, 0, 0))
                        {
                            spinner.Value = (spinner.Value + new TimeSpan(0, 0, 1, 0, 0));
                        }
                        else if (control.SelectionStart < 9 && spinner.Value < new DateTime(2000, 1, 1, 23, 59, 59, 0))
                        {
                            spinner.Value = (spinner.Value + new TimeSpan(0, 0, 0, 1, 0));
                        }
                        else if (spinner.Value < new DateTime(2000, 1, 1, 23, 59, 59, 900))
                        {
                            spinner.Value = (spinner.Value + new TimeSpan(0, 0, 0, 0, 100));
                        }
                    }
                }
            }
        }

        public static RoutedCommand DecreaseCommand { get; set; }
        /// <summary>
        /// Uses the same caret ranges as OnIncreaseCommand but has no lower limit, so one hour less
        /// than 1 Jan 2000 00:00:00 gives 31 Dec 1999 23:00:00. Subtracting from a null Value
        /// yields null again.
        /// </summary>
        protected static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var spinner = sender as DALTATODateTimeSpinnerControl;
            if (spinner != null)
            {
                if (spinner != null)
                {
                    IEnumerable<RadMaskedDateTimeInput> controlsList = DALTATODateTimeSpinnerControl.FindVisualChildren<RadMaskedDateTimeInput>(spinner);
                    foreach (RadMaskedDateTimeInput control in controlsList)
                    {
                        if (control.Name == "txtDateTimeInput")
                        {
                            if (control.SelectionStart < 3)
                            {
                                spinner.Value = (spinner.Value - new TimeSpan(0, 1, 0, 0, 0));
                            }
                            else if (control.SelectionStart < 6)
                            {
                                spinner.Value = (spinner.Value - new TimeSpan(0, 0, 1, 0, 0));
                            }
                            else if (control.SelectionStart < 9)
                            {
                                spinner.Value = (spinner.Value - new TimeSpan(0, 0, 0, 1, 0));
                            }
                            else
                            {
                                spinner.Value = (spinner.Value - new TimeSpan(0, 0, 0, 0, 100));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs from the static constructor. Class-level bindings make every instance handle these
        /// commands when they are executed on it or bubble up to it.
        /// </summary>
        private static void InitializeCommands()
        {
            IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DALTATODateTimeSpinnerControl));
            DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DALTATODateTimeSpinnerControl));

            CommandManager.RegisterClassCommandBinding(
                            typeof(DALTATODateTimeSpinnerControl),
                            new CommandBinding(
                                IncreaseCommand,
                                new ExecutedRoutedEventHandler(OnIncreaseCommand)));

            CommandManager.RegisterClassCommandBinding(
                            typeof(DALTATODateTimeSpinnerControl),
                            new CommandBinding(
                                DecreaseCommand,
                                new ExecutedRoutedEventHandler(OnDecreaseCommand)));
        }

        /// <summary>
        /// Event handler on the user control load
        /// Places the caret of the first date time input at position 9
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DALTATODateTimeSpinnerControl_Loaded(object sender, RoutedEventArgs e)
        {
            IEnumerable<RadMaskedDateTimeInput> controlsList = DALTATODateTimeSpinnerControl.FindVisualChildren<RadMaskedDateTimeInput>(sender as DALTATODateTimeSpinnerControl);

            if (controlsList != null)
            {
                foreach (RadMaskedDateTimeInput control in controlsList)
                {
                    // Position 9 falls in the tenths range of the command handlers, so until the
                    // user moves the caret, Increase and Decrease step by 100 ms.
                    control.SelectionStart = 9;
                    // Only the first input found, in depth-first order, gets its caret moved.
                    break;
                }
            }
        }

        private void DALTATODateTimeSpinnerControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking every key handled in the tunnelling preview stops KeyDown handlers of inner
            // elements that don't listen for handled events, so typing does not edit the time
            // directly.
            e.Handled = true;
        }
    }
}
