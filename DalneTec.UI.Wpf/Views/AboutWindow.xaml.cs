using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using DalneTec.Common;
using DalneTec.Common.GenericMethods;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        private AboutWindowViewModel _viewModel;

        public AboutWindow()
        {
            InitializeComponent();
            // Makes bindings in the window format numbers and dates with the user's current
            // culture rather than WPF's default en-US language.
            this.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.Name);

            _viewModel = new AboutWindowViewModel(
                GetAssemblyAttributes.GetAssemblyAttribute<AssemblyTitleAttribute>
                    ((a) => a.Title),
                GetAssemblyVersion(),
                GetAssemblyAttributes.
                    GetAssemblyAttribute<AssemblyCopyrightAttribute>(
                    (a) => a.Copyright));

            _viewModel.ProgressWindowDialog = new DialogService<ProgressReportingWindow>();
            this.DataContext = _viewModel;
        }

        private string GetAssemblyVersion()
        {
            var versionAttribute = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                as AssemblyInformationalVersionAttribute[];


            string versionState = string.Empty;

            if (versionAttribute.Length > 0)
            {
                if (versionAttribute[0].InformationalVersion.ToLower().Contains("beta") || versionAttribute[0].InformationalVersion.ToLower().Contains("alpha"))
                {
                    versionState = versionAttribute[0].InformationalVersion;
                }
            }
            var assemblyVersion = GetAssemblyAttributes.GetAssemblyAttribute<AssemblyFileVersionAttribute>
                    ((a) => a.Version);

            if (string.IsNullOrEmpty(versionState))
            {
                return assemblyVersion;
            }


            int betaStartPos = 0;
            string _version = "alpha";
            // Beta is chosen when both words appear; the tag runs from the first occurrence of
            // that word to the end, with any trailing '>' removed.
            if (versionState.Contains("beta", StringComparison.InvariantCultureIgnoreCase))
            {
                _version = "beta";
            }
            betaStartPos = versionState.IndexOf(_version, 0, StringComparison.InvariantCultureIgnoreCase);

            if (betaStartPos < 0)
            {
                return assemblyVersion;
            }

            return assemblyVersion + " (" + versionState.Substring(betaStartPos).TrimEnd('>') + ")";
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Does nothing when the file is missing; otherwise the shell opens it with its associated
        /// program, and a failed launch is logged rather than thrown.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(_viewModel.LicencesPath))
            {
                var pinfo = new ProcessStartInfo()
                {
                    FileName = _viewModel.LicencesPath,
                    UseShellExecute = true,
                    CreateNoWindow = true
                };

                try
                {
                    Process p = new Process() { StartInfo = pinfo };
                    p.Start();
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(this.GetType(), "Error opening licences path", ex, nameof(Hyperlink_Click));
                }
            }
        }
    }
}
