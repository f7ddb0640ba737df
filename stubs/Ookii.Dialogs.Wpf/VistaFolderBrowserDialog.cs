// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog; not the vendor's code.
// Shows WPF's OpenFolderDialog, which the new folder button is always part of.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public string Description { get; set; }

        public bool UseDescriptionForTitle { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog { InitialDirectory = SelectedPath };
            if (UseDescriptionForTitle)
            {
                dialog.Title = Description;
            }
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }
            return result;
        }
    }
}
