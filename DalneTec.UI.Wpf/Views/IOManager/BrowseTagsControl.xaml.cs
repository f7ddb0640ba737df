/*
 * Hosts a tag browser with a private BrowseTagsViewModel on its Root element. Pairs is the only
 * input a parent can bind, and its change callback copies each new collection into that view
 * model. SelectedTag can be bound as well, but it has no callback, so this class does not pass it
 * anywhere.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels.IOManager;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    public partial class BrowseTagsControl : UserControl
    {
        public static readonly DependencyProperty SelectedTagProperty =
            DependencyProperty.Register("SelectedTag", typeof(TagViewModel), typeof(BrowseTagsControl), new FrameworkPropertyMetadata(null));

        public TagViewModel SelectedTag
        {
            get { return (TagViewModel)GetValue(SelectedTagProperty); }
            set { SetValue(SelectedTagProperty, value); }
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
                typeof(BrowseTagsControl),
                new FrameworkPropertyMetadata(
                    null, 
                    OnPairsChanged));

        public BrowseTagsControl()
        {
            InitializeComponent();
            // Formats bound values with the user's current culture instead of WPF's default
            // language.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

            // Set on Root, not on the control, so a parent's bindings to Pairs and SelectedTag
            // still resolve against the parent's DataContext.
            Root.DataContext = new BrowseTagsViewModel() ;
        }

        private static void OnPairsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Ignores the change if Root's DataContext is not a BrowseTagsViewModel.
            if ((d as BrowseTagsControl)?.Root.DataContext is not BrowseTagsViewModel viewModel)
            {
                return;
            }

            // A null value or one of another type arrives as null. The default null never triggers
            // this callback.
            viewModel.Pairs = e.NewValue as ObservableCollection<PairViewModel>;
        }
    }
}
