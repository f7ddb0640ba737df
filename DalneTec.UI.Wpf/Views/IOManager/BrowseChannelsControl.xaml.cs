/*
 * Hosts a channel browser that gives its Root element its own BrowseChannelsViewModel in the
 * constructor, leaving the control's own DataContext to come from its parent. Filter and Pairs are
 * dependency properties a parent can bind, and their change callbacks copy each new value into
 * that private view model. SelectedChannel is exposed for binding in the same way but has no
 * callback.
 */
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.ViewModels.IOManager;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    public partial class BrowseChannelsControl : UserControl
    {
        /// <summary>
        /// With no change callback, nothing in this class copies the selection to or from the view
        /// model.
        /// </summary>
        public static readonly DependencyProperty SelectedChannelProperty =
            DependencyProperty.Register("SelectedChannel", typeof(BaseNode), typeof(BrowseChannelsControl), new FrameworkPropertyMetadata(null));

        public BaseNode SelectedChannel
        {
            get { return (BaseNode)GetValue(SelectedChannelProperty); }
            set { SetValue(SelectedChannelProperty, value); }
        }

        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(ChannelSelectionFilter), typeof(BrowseChannelsControl), new FrameworkPropertyMetadata(null, OnFilterChanged));

        public ChannelSelectionFilter Filter
        {
            get { return (ChannelSelectionFilter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public ObservableCollection<PairViewModel> Pairs
        {
            get { return (ObservableCollection<PairViewModel>)GetValue(PairsProperty); }
            set { SetValue(PairsProperty, value); }
        }

        public static readonly DependencyProperty PairsProperty =
            DependencyProperty.Register(
                "Pairs",
                typeof(ObservableCollection<PairViewModel>),
                typeof(BrowseChannelsControl),
                new FrameworkPropertyMetadata(
                    null,
                    OnPairsChanged));

        public BrowseChannelsControl()
        {
            InitializeComponent();
            // Formats bound values such as numbers and dates with the user's current culture
            // instead of WPF's default language.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

            // Root gets this view model rather than the control itself, so bindings a parent sets
            // on the control's own properties still resolve against the parent's DataContext.
            Root.DataContext = new BrowseChannelsViewModel();
        }

        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Skips the update if the sender is not this control type or Root's DataContext is no
            // longer a BrowseChannelsViewModel, for example after something replaced it.
            if ((d as BrowseChannelsControl)?.Root.DataContext is not BrowseChannelsViewModel viewModel)
            {
                return;
            }

            // A value that is not a ChannelSelectionFilter, including null, reaches the view model
            // as null. The callback runs only on an actual change, so the default null is never
            // forwarded.
            viewModel.Filter = e.NewValue as ChannelSelectionFilter;
        }

        private static void OnPairsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as BrowseChannelsControl)?.Root.DataContext is not BrowseChannelsViewModel viewModel)
            {
                return;
            }

            // A cleared binding passes null on to the view model.
            viewModel.Pairs = e.NewValue as ObservableCollection<PairViewModel>;
        }
    }
}
