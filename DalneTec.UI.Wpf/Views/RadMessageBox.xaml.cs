/*
 * Modal message window that binds to itself, shows a text and records whether the user confirmed
 * it, plus a static helper that shows an error alert through Telerik's dialog instead. A caller
 * constructs it, may set CancelButtonVisibility (which raises PropertyChanged so bindings
 * refresh), then calls DisplayDialog, which blocks until OK or Cancel closes the window, and reads
 * ConfirmOK afterwards.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.UI.Wpf.Resources;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for RadMessageBox.xaml
    /// </summary>
    public partial class RadMessageBox : RadWindow, INotifyPropertyChanged
    {

        bool _confirmOK;
        /// <summary>
        /// Stays false unless OK was clicked, so Cancel or closing the window another way reads as
        /// not confirmed; read it after DisplayDialog returns.
        /// </summary>
        public bool ConfirmOK
        {
            get { return _confirmOK; }
            set { _confirmOK = value; }
        }

        Visibility _cancelButtonVisibility;

        public Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set 
            { 
                _cancelButtonVisibility = value;
                // The string must match the property name exactly or bound views won't refresh.
                OnPropertychanged("CancelButtonVisibility");
            }
        }

        public RadMessageBox()
        {
            InitializeComponent();
            // Self as DataContext lets the XAML bind to this window's own properties.
            DataContext = this;
            // Makes bound number and date formatting follow the user's current culture.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            // Needs a running Application whose MainWindow is set.
            Owner = (ContentControl)Application.Current.MainWindow;
        }

        public void DisplayDialog(string message)
        {
            radMsgBoxText.Text = message;
            // Blocks until a button handler calls Close.
            ShowDialog();
        }


        /// <summary>
        /// this will usually pop up a MessageBox for any critical error which would otherwise be unhandled
        /// and crash the app.
        /// </summary>
        public static void Alert(string errorMessage)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Owner = (ContentControl)Application.Current.MainWindow;
            parameters.Header = StringResources.Error;
            parameters.OkButtonContent = StringResources.OK;
            parameters.Content = errorMessage;
            RadWindow.Alert(parameters);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the caller sees true once ShowDialog returns.
            _confirmOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

       

        #region INotifyPropertyChanged Members

        /// <summary>
        /// 需要数据绑定的属性，使用此事件进行界面数据刷新
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertychanged(string propertyName)
        {
            // Null when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
