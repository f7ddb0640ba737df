using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Processors.Triggers;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Lists the configured triggers and adds, edits and deletes them through TriggerService.
    /// </summary>
    public class TriggerConfigurationViewModel : MessageViewModel
    {
        /// <summary>
        /// Shows the trigger settings windows over the main window.
        /// </summary>
        public TriggerConfigurationViewModel()
            : this( new DialogService<Views.TriggerConditionalSettingsWindow>(), new DialogService<Views.TriggerPercentageSettingsWindow>() )
        {
        }

        /// <summary>
        /// Shows the conditional and percentage trigger settings through the given dialog services.
        /// </summary>
        public TriggerConfigurationViewModel( IDialogService conditionalSettingsWindowDialog, IDialogService percentageSettingsWindowDialog )
        {
            _triggerService = ServiceLocator.Current.GetInstance<TriggerService>();

            ConditionalSettingsWindowDialog = conditionalSettingsWindowDialog;
            PercentageSettingsWindowDialog = percentageSettingsWindowDialog;

            AddConditionalTriggerCommand = new DelegateCommand( () =>
                AddTrigger( ShowSettings( ConditionalSettingsWindowDialog, new TriggerConditionalSettingsViewModel( ru, ru.TriggerConfiguration ), vm => vm.ReadAsSettings() ) ) );
            AddPercentageTriggerCommand = new DelegateCommand( () =>
                AddTrigger( ShowSettings( PercentageSettingsWindowDialog, new TriggerPercentageSettingsViewModel( ru ), vm => vm.ReadAsSettings() ) ) );

            // The service holds null for a trigger type without a process.
            TriggerListItems = new ObservableCollection<TriggerListItem>(
                _triggerService.TriggerProcesses.Where( p => p != null ).Select( p => new TriggerListItem( p, EditTrigger, DeleteTrigger ) ) );
        }

        public ObservableCollection<TriggerListItem> TriggerListItems { get; }

        public ICommand AddConditionalTriggerCommand { get; }
        public ICommand AddPercentageTriggerCommand { get; }

        public IDialogService ConditionalSettingsWindowDialog { get; }
        public IDialogService PercentageSettingsWindowDialog { get; }

        /// <summary>
        /// Shows a trigger settings window; on OK, the settings its view model reads, else null.
        /// </summary>
        private static TriggerSettings ShowSettings<T>( IDialogService dialog, T viewModel, Func<T, TriggerSettings> readAsSettings )
        {
            var dialogResult = dialog.ShowNewDialog( viewModel );
            return dialogResult.HasValue && dialogResult.Value ? readAsSettings( viewModel ) : null;
        }

        private void AddTrigger( TriggerSettings settings )
        {
            if( settings != null )
            {
                TriggerProcessBase process = _triggerService.AddProcess( settings );
                TriggerListItems.Add( new TriggerListItem( process, EditTrigger, DeleteTrigger ) );
            }
        }

        private void EditTrigger( TriggerListItem item )
        {
            var trigger = item.Process.TriggerSettings;

            // ReadAsSettings writes the edits into the trigger itself.
            var edited = trigger.SelectedType == TriggerType.Percentage
                ? ShowSettings( PercentageSettingsWindowDialog, new TriggerPercentageSettingsViewModel( trigger, ru ), vm => vm.ReadAsSettings() )
                : ShowSettings( ConditionalSettingsWindowDialog, new TriggerConditionalSettingsViewModel( trigger, ru.TriggerConfiguration, ru ), vm => vm.ReadAsSettings() );
            if( edited != null )
            {
                // Self-assignment triggers the setter so the edited trigger configuration is saved.
                ru.TriggerConfiguration = ru.TriggerConfiguration;

                item.Process.UpdateSettings();
                item.UpdateDescription();
            }
        }

        private void DeleteTrigger( TriggerListItem item )
        {
            TriggerListItems.Remove( item );
            _triggerService.DeleteProcess( item.Process );
        }

        private readonly TriggerService _triggerService;
    }
}
