/*
 * Runs a one-second dispatcher timer that checks the report schedule from the settings: daily,
 * weekly on a named weekday, or monthly on a day number. When the configured time of day falls
 * between two ticks, it builds one PDF. For each section and report item, it resolves the view and
 * adds a snapshot page, plus an analysis page when the view supplies analysis configuration. The
 * cached configuration is replaced whenever the settings report a "ReportConfiguration" change, so
 * the next tick uses the new schedule. Dispose stops the timer.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Reports;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telerik.Windows.Documents.Fixed.Model;

namespace DalneTec.UI.Wpf
{
    public class ReportService : IDisposable
    {
        private const string PdfExtn = ".pdf";

        private SettingsBase _settings;
        private ReportConfiguration _reportConfiguration;
        private DispatcherTimer _updateTimer;
        private ViewService _viewService;
        /// <summary>
        /// End of the last checked interval; each tick tests the window (previous, now], so a
        /// scheduled moment fires once even if ticks drift.
        /// </summary>
        private DateTime _lastTickTime;

        public ReportService(SettingsBase settings, ViewService viewService)
        {
            _settings = settings;
            // Cached here and refreshed only by SettingChanged.
            _reportConfiguration = _settings.ReportConfiguration;
            _viewService = viewService;
            SettingChangedEventManager.AddHandler(_settings,
                                            SettingChanged);
            // DispatcherTimer ticks on the dispatcher of the constructing thread, so exports and
            // view snapshots run on that thread.
            StartTimer();
        }

        private void StartTimer()
        {
            _updateTimer = new DispatcherTimer();
            _updateTimer.Tick += UpdateTimer_Tick;
            _updateTimer.Interval = new TimeSpan(0, 0, 1);
            // Starting at now means a scheduled time already past at construction does not fire on
            // the first tick.
            _lastTickTime = DateTime.Now;
            _updateTimer.Start();
        }

        private bool IsScheduledTimeReached(DateTime previous, DateTime now)
        {
            // Fractional seconds are dropped, so 08:30:00.7 schedules 08:30:00. With previous
            // 08:29:59.9 and now 08:30:00.9 it fires; on the next tick previous is already past
            // the scheduled time, so it does not fire again. Across midnight, with previous
            // 23:59:59.5 and now 00:00:00.5, a 00:00 schedule still fires.
            DateTime scheduled = now.Date.AddSeconds((int)_reportConfiguration.Time.TotalSeconds);
            return scheduled > previous && scheduled <= now;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            ReportFrequency frequency = _reportConfiguration.ReportFrequency;
            DateTime now = DateTime.Now;
            // The window advances on every tick, whatever the frequency, so a later match cannot
            // pick up an old interval.
            DateTime previous = _lastTickTime;
            _lastTickTime = now;

            switch (frequency)
            {
                case ReportFrequency.Daily:
                    // Uses whole seconds since midnight, e.g. 08:30:00 gives 30600. The export runs
                    // on the first tick at or after that time, once per scheduled day.
                    if (IsScheduledTimeReached(previous, now))
                    {
                        ExportReportItemToSinglePdfFile();
                    }
                    break;

                case ReportFrequency.Weekly:
                    // Compares the enum name, such as "Monday", to the stored string by exact,
                    // case-sensitive match.
                    if (now.DayOfWeek.ToString() == _reportConfiguration.SelectedDayOfWeek)
                    {
                        if (IsScheduledTimeReached(previous, now))
                        {
                            ExportReportItemToSinglePdfFile();
                        }
                    }
                    break;

                case ReportFrequency.Monthly:
                    // A configured day beyond the month's length, such as 31 in April, matches no
                    // day of that month.
                    if (now.Day == _reportConfiguration.Day)
                    {
                        if (IsScheduledTimeReached(previous, now))
                        {
                            ExportReportItemToSinglePdfFile();
                        }
                    }

                    break;
            }
        }

        private void ExportReportItemToSinglePdfFile()
        {
            string outputDirPath = _reportConfiguration.ReportPath;

            //Create the folder if it doesn't exist
            Helper.CreateDirectoryIfNotExist(outputDirPath);

            //Generate a filename
            string filePath = Helper.GenerateReportFilePath(outputDirPath, PdfExtn);

            //Create a new RadFixedDocument and add the pages to it from the configured Views & SnapShot configuration
            RadFixedDocument fixedDocument = new RadFixedDocument();
            // Pages go in section order, then item order, with each item's snapshot before its
            // analysis page. The PDF is exported even if no page was added.
            foreach (var sectionSettings in _reportConfiguration.Sections)
            {
                foreach (ReportItemSettings reportItem in sectionSettings.ReportItemsSettings)
                {
                    // Views that do not implement IReportableView add no pages.
                    IConfigurableView configurableView = _viewService.ResolveView(reportItem.ViewId);

                    if (configurableView is IReportableView)
                    {
                        IReportableView view = configurableView as IReportableView;
                        if (view != null)
                        {
                            RadFixedPage page = null;

                            //Get the raw bitmapsource
                            BitmapSource bitmapSource = view.GetBitmapSource();

                            // A missing bitmap skips only the snapshot page; the analysis page can
                            // still be added.
                            if (bitmapSource != null)
                            {
                                page = ReportHelper.GetRadFixedPage(_reportConfiguration.CustomerLogoFilePath,
                                                                   bitmapSource,
                                                                   sectionSettings.Title,
                                                                   sectionSettings.Header,
                                                                   reportItem);
                            }


                            if (page != null)
                            {
                                fixedDocument.Pages.Add(page);
                            }

                            // If it has analysis configuration to display/report on
                            if (configurableView is IReportAnalysisConfiguration)
                            {
                                IReportAnalysisConfiguration reportAnalysisConfigView =configurableView as IReportAnalysisConfiguration;

                                if (reportAnalysisConfigView != null)
                                {
                                    Tuple<ImageFrame, RoiConfiguration> analysisConfiguration = reportAnalysisConfigView.GetAnalysisConfiguration();

                                    if (analysisConfiguration != null)
                                    {
                                        RadFixedPage analysisPage = ReportHelper.GetRadFixedPage(_reportConfiguration.CustomerLogoFilePath,
                                                                   analysisConfiguration.Item1,
                                                                   analysisConfiguration.Item2,
                                                                   sectionSettings.Title,
                                                                   sectionSettings.Header,
                                                                   reportItem);

                                        if (analysisPage != null)
                                        {
                                            fixedDocument.Pages.Add(analysisPage);
                                        }
                                    }
                                }
                                
                            }

                        }
                    }
                    
                }
            }

            //Finally, create the pdf
            ReportHelper.ExportToPdf(filePath, fixedDocument);
        }

        private void SettingChanged(object sender, SettingChangedEventArgs eventArgs)
        {
            // Other setting names are ignored; the running timer reads the refreshed frequency and
            // time on its next tick.
            if (eventArgs.SettingName == "ReportConfiguration")
            {
                _reportConfiguration = _settings.ReportConfiguration;
            }

        }

        public void Dispose()
        {
            // The null check and reset make a second Dispose call do nothing.
            if (_updateTimer != null)
            {
                _updateTimer.Stop();
                _updateTimer.Tick -= UpdateTimer_Tick;
                _updateTimer = null;
            }
        }
    }
}
