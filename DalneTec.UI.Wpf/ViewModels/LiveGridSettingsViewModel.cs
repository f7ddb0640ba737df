/*
 * Holds the editable state of the live grid settings dialog: a tag selection view model
 * pre-checked from the current settings, and a rounding digits value. ReadAsSettings carries only
 * the checked tags, so the live grid view model copies RoundDigits onto the result itself.
 */
using DalneTec.Common;
using DalneTec.UI.Wpf.DisplaySettings;

using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Viewmodel for LiveGridSettingsWindow
    /// </summary>
    public class LiveGridSettingsViewModel : BindableBase
    {
        public SelectDataTagControlViewModel SelectDataTagVM { get; }

        public int RoundDigits { get; set; }

        public LiveGridSettingsViewModel( LiveGridControlSettings settings )
        {
            SelectDataTagVM = new SelectDataTagControlViewModel( true, false );

            UpdateFromSettings( settings );
        }

        private void UpdateFromSettings( LiveGridControlSettings settings )
        {
            // Pre-checks the tags that are already selected, so the dialog opens showing the
            // current selection.
            SelectDataTagVM.SetCheckedTags( settings.SelectedTagIds );
            RoundDigits = settings.RoundDigits;
        }

        internal LiveGridControlSettings ReadAsSettings()
        {
            return new LiveGridControlSettings( SelectDataTagVM.CheckedTags );
        }
    }
}
