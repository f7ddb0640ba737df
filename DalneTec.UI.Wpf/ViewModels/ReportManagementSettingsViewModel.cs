/*
 * Holds the editable report output settings shown in a dialog: report folder, PNG customer logo,
 * frequency, time of day, weekday and a day number. The constructor copies in the caller's values,
 * and the caller reads the properties back after the dialog is accepted. The two browse commands
 * change their path properties only when their own dialogs return true. Frequency is kept as the
 * name of a ReportFrequency member, and setting it through SelectedMode switches the IsModeDaily
 * and IsModeWeekly flags that go with it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.Resources;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ReportManagementSettingsViewModel : BindableBase
    {
        #region private members

        private string _reportPath;
        private string _customerLogoFilePath;
        /// <summary>
        /// Names of the three ReportFrequency members offered for selection, in Manual, Weekly,
        /// Daily order.
        /// </summary>
        private List<string> _reportMode;
        private List<string> _daysOfWeek;
        /// <summary>
        /// Stored as a plain English day name; nothing checks that it matches an entry of
        /// DaysOfWeek.
        /// </summary>
        private string _selectedDayOfWeek;
        private string _selectedMode;
        private TimeSpan _time;
        private bool _isModeDaily;
        private bool _isModeWeekly;
        /// <summary>
        /// Passed through unchanged between the constructor and the Day property; this class does
        /// not check its range.
        /// </summary>
        private int _day;

        #endregion

        #region constructor
        /// <summary>
        /// The option lists are filled before their selections are assigned. SelectedMode is set
        /// through its setter, so the daily and weekly flags start out matching the incoming
        /// frequency. For example, ReportFrequency.Weekly becomes "Weekly", which gives
        /// IsModeWeekly true and IsModeDaily false.
        /// </summary>
        public ReportManagementSettingsViewModel(string reportPath, string customerLogoPath, ReportFrequency reportFrequency, TimeSpan time, string selectedDayOfWeek, int day)
        {
            ReportPath = reportPath;
            CustomerLogoFilePath = customerLogoPath;
            Time = time;
            AddReportMode();
            this.SelectedMode = reportFrequency.ToString();
            AddDaysOfWeek();
            this.SelectedDayOfWeek = selectedDayOfWeek;
            this.Day = day;

            BrowseCommand = new DelegateCommand(BrowseSettings);
            BrowseCustomerLogoCommand = new DelegateCommand(BrowseCustomerLogoSettings);
        }

        #endregion

        #region public properties

        public ICommand BrowseCommand { get; private set; }

        public ICommand BrowseCustomerLogoCommand { get; private set; }

        public string ReportPath
        {
            get { return _reportPath; }
            set
            {
                _reportPath = value;
                RaisePropertyChanged(nameof(ReportPath));
            }
        }

        public string CustomerLogoFilePath
        {
            get { return _customerLogoFilePath; }
            set
            {
                _customerLogoFilePath = value;
                RaisePropertyChanged(nameof(CustomerLogoFilePath));
            }
        }

        public List<string> ReportMode
        {
            get { return _reportMode; }
            set
            {
                _reportMode = value;
                RaisePropertyChanged(nameof(ReportMode));
            }
        }

        public List<string> DaysOfWeek
        {
            get { return _daysOfWeek; }
            set
            {
                _daysOfWeek = value;
                RaisePropertyChanged(nameof(DaysOfWeek));
            }
        }

        public string SelectedDayOfWeek
        {
            get { return _selectedDayOfWeek; }
            set
            {
                _selectedDayOfWeek = value;
                RaisePropertyChanged(nameof(SelectedDayOfWeek));
            }
        }

        /// <summary>
        /// The flags are updated before the SelectedMode notification is raised, so a listener of
        /// SelectedMode already sees the new flag values.
        /// </summary>
        public string SelectedMode
        {
            get { return _selectedMode; }
            set
            {
                _selectedMode = value;
                EnableModeVisibility(_selectedMode);
                RaisePropertyChanged(nameof(SelectedMode));
            }
        }

        public TimeSpan Time
        {
            get { return _time; }
            set
            {
                _time = value;
                RaisePropertyChanged(nameof(Time));
            }
        }

        public bool IsModeDaily
        {
            get { return _isModeDaily; }
            set
            {
                _isModeDaily = value;
                RaisePropertyChanged(nameof(IsModeDaily));
            }
        }

        public bool IsModeWeekly
        {
            get { return _isModeWeekly; }
            set
            {
                _isModeWeekly = value;
                RaisePropertyChanged(nameof(IsModeWeekly));
            }
        }

        public int Day
        {
            get { return _day; }
            set
            {
                _day = value;
                RaisePropertyChanged(nameof(Day));
            }
        }
        #endregion

        #region private methods
        private void AddReportMode()
        {
            // Writes the backing field directly, so no ReportMode change notification is raised
            // for this list.
            _reportMode = new List<string>();
            _reportMode.Add(ReportFrequency.Manual.ToString());
            _reportMode.Add(ReportFrequency.Weekly.ToString());
            _reportMode.Add(ReportFrequency.Daily.ToString());
        }

        private void AddDaysOfWeek()
        {
            // Assigning through the property raises one DaysOfWeek notification. The Add calls
            // that follow raise none, because List does not notify.
            DaysOfWeek = new List<string>();
            DaysOfWeek.Add("Sunday");
            DaysOfWeek.Add("Monday");
            DaysOfWeek.Add("Tuesday");
            DaysOfWeek.Add("Wednesday");
            DaysOfWeek.Add("Thursday");
            DaysOfWeek.Add("Friday");
            DaysOfWeek.Add("Saturday");
        }

        /// <summary>
        /// Daily sets IsModeDaily, Weekly sets IsModeWeekly, Manual clears both. An unknown mode
        /// changes nothing.
        /// </summary>
        private void EnableModeVisibility(string mode)
        {
            if (mode == ReportFrequency.Manual.ToString())
            {
                IsModeDaily = false;
                IsModeWeekly = false;
            }
            else if (mode == ReportFrequency.Weekly.ToString())
            {
                IsModeDaily = false;
                IsModeWeekly = true;
            }
            else if (mode == ReportFrequency.Daily.ToString())
            {
                IsModeDaily = true;
                IsModeWeekly = false;
            }
        }

        private void BrowseCustomerLogoSettings()
        {
            // Browse customer logo in PNG format
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".png";
            // The filter joins a localized label with the pattern, giving the form label
            // (*.png)|*.png, so the dialog lists only PNG files.
            openFileDialog.Filter = StringResources.ReportManagement_Filter_Png + " (*.png)" + "|*.png";
            openFileDialog.Title = StringResources.ReportManagement_Select_CustomerLogo;

            // ShowDialog returns a nullable bool. Only an explicit true updates the path, so
            // cancelling keeps the previous logo.
            if (openFileDialog.ShowDialog() == true)
            {
                CustomerLogoFilePath = openFileDialog.FileName;
            }
        }

        private void BrowseSettings()
        {
            VistaFolderBrowserDialog openFolderDialog = new VistaFolderBrowserDialog();

            // The folder dialog opens at the current report path only when one is set. A null,
            // empty or whitespace path leaves the dialog at its default start folder.
            if (!string.IsNullOrWhiteSpace(ReportPath))
            {
                openFolderDialog.SelectedPath = ReportPath;
            }

            // Cancelling keeps the previous report path.
            if (openFolderDialog.ShowDialog() == true)
            {
                ReportPath = openFolderDialog.SelectedPath.ToString();
            }
        }

        #endregion
    }
}
