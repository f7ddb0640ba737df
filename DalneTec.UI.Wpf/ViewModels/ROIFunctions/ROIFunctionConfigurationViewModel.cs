/*
 * Backs the window that lists ROI function blocks and lets the user add, edit and delete them
 * through ROIFunctionService. On construction it fills ROIFunctionItems from the service's current
 * settings, wrapping each block in a ROIFunctionConfigurationItem that receives this view model's
 * delete and edit handlers as callbacks. Adding and editing share one path: the settings are
 * deep-cloned, edited in a modal dialog, and written back only when the dialog returns true, so
 * cancelling leaves both the list and the service untouched. Each change goes to the service
 * first, and the list is updated only when the service accepts it.
 */
using Prism.Commands;

using System.Collections.ObjectModel;

using DalneTec.Processors.ROIFunctions;

using CommonServiceLocator;

using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;

using DalneTec.Common;

using DalneTec.UI.Wpf.Views.ROIFunctions;

using System.Windows;
using System.Windows.Input;
using System.Linq;

using System;


namespace DalneTec.UI.Wpf.ViewModels.ROIFunctions
{
    public class ROIFunctionConfigurationViewModel : MessageViewModel
    {
        #region Private variables

        /// <summary>
        /// Resolved once in the constructor and handed to every item built here, so the list items
        /// and this view model all work against this one reference.
        /// </summary>
        private readonly ROIFunctionService _roiFunctionService;
        #endregion

        #region Public properties

        /// <summary>
        /// Bound list of items; after the initial build, every add, replace and remove changes it
        /// only after the matching service call returns true.
        /// </summary>
        public ObservableCollection<ROIFunctionConfigurationItem> ROIFunctionItems { get; } = new();

        public ROIFunctionConfigurationViewModel()
        {
            // Must be assigned before BuildListFromCurrentSettings runs, since the list is read
            // from the service's Settings.
            _roiFunctionService
                = ServiceLocator.Current.GetInstance<ROIFunctionService>();

            CloseCommand = new DelegateCommand(CloseAndExit);
            AddROIFunctionCommand = new DelegateCommand(HandleAddNewEntryCommand);

           
            BuildListFromCurrentSettings();
        }
        /// <summary>
        /// Read only when AddROIFunctionCommand runs and raises no change notification; types other
        /// than Wedge and AnchorBasedRegionTracking make the add fail with a logged
        /// NotSupportedException.
        /// </summary>
        public ROIFunctionTypes SelectedFunctionType { get; set; }

        public ICommand CloseCommand { get; }
        public ICommand AddROIFunctionCommand { get; }
        #endregion

        #region Command Handlers

        private void CloseAndExit()
        {
            try
            {
                // Requests closing through the base class with false; no settings are written
                // here, because each edit is saved when its dialog is confirmed.
                OnCloseRequest(false);
            }
            catch (Exception error)
            {
                ErrorLogService.Error(GetType(), "Error while closing", error, "CloseAndExit");
            }
        }

        private void HandleAddNewEntryCommand()
        {
            try
            {
                // The new item is not put into ROIFunctionItems here; ShowEditDialog adds it only
                // if the user confirms, so a cancelled add leaves nothing behind.
                ROIFunctionConfigurationItem newItem = new ROIFunctionConfigurationItem(
                    CreateNewFunctionSettings(SelectedFunctionType),
                    DeleteFromList,
                    ShowEditDialog,
                    _roiFunctionService
                    );

                ShowEditDialog(newItem);
            }
            catch (Exception error)
            {
                ErrorLogService.Error(GetType(),
                                      "Error while adding new ROI function.",
                                      error,
                                      nameof(HandleAddNewEntryCommand));
            }
        }

        /// <summary>
        /// A fresh Guid gives the new block an Id distinct from existing ones;
        /// CreateFunctionSetting throws for unsupported types, which aborts the add before any
        /// dialog opens.
        /// </summary>
        private static ROIFunctionBlockSettings CreateNewFunctionSettings(
              ROIFunctionTypes type)
        {
            return new ROIFunctionBlockSettings
            {
                Id            = Guid.NewGuid(),
                Name          = GetDefaultName(type),
                FunctionType  = type,
                FunctionSetting = CreateFunctionSetting(type),
            };
        }

         /// <summary>
         /// Types without an explicit case fall back to the enum name followed by "Function", the
         /// same pattern the two explicit cases produce.
         /// </summary>
         private static string GetDefaultName(ROIFunctionTypes type) => type switch
        {
            ROIFunctionTypes.Wedge            => "WedgeFunction",
            ROIFunctionTypes.AnchorBasedRegionTracking => "AnchorBasedRegionTracking",
            _                                          => $"{type}Function",
        };

        private static FunctionSetting CreateFunctionSetting(ROIFunctionTypes type)
        {
            return type switch
            {
                ROIFunctionTypes.Wedge            => new WedgeFunctionSetting(),
                ROIFunctionTypes.AnchorBasedRegionTracking => new AnchorBasedRegionTrackingFunctionSetting(),

                _ => throw new NotSupportedException($"Function type {type} is not supported.")
            };
        }


        /// <summary>
        /// Edits a deep copy, so changes made in the dialog and then cancelled never reach the
        /// original item's settings.
        /// </summary>
        private void ShowEditDialog(ROIFunctionConfigurationItem item)
        {
            if (item is null)
            {
                ErrorLogService.Error(GetType(),
                                      "Edit requested for a null item.",
                                      null);
                return;
            }

            try
            {
                ROIFunctionBlockSettings clone = item.ItemSettings.DeepClone();
                if (clone is null)
                {
                    ErrorLogService.Error(GetType(),
                                          "DeepClone returned null.",
                                          null);
                    return;
                }

                // The editing item gets the same callbacks as a list item, so it behaves like any
                // other entry while the dialog is open.
                ROIFunctionConfigurationItem editingItem
                    = new ROIFunctionConfigurationItem(
                        clone,
                        DeleteFromList,
                        ShowEditDialog,
                        _roiFunctionService);

                // Owned by the main window and kept topmost so the modal dialog stays above the
                // application.
                ROIFunctionItemsConfiguration view
                    = new ROIFunctionItemsConfiguration
                      {
                            IsTopmost = true,
                            DataContext = editingItem,         
                            Owner = Application.Current.MainWindow      
                      };

                // ShowDialog returns a nullable bool; false and null both count as cancel and the
                // clone is discarded.
                if (view.ShowDialog() != true)
                {
                    return;
                }

                SaveEditedFunction(item, editingItem.ItemSettings);
            }
            catch (Exception error)
            {
                ErrorLogService.Error(GetType(),
                                      "Error while editing ROI function.",
                                      error,
                                      nameof(ShowEditDialog));
            }
        }

        /// <summary>
        /// Chooses add or replace by whether originalItem is already in ROIFunctionItems: an item
        /// made by HandleAddNewEntryCommand is not, so IndexOf gives -1 and AddFunction runs; a
        /// listed item gives its index and ReplaceFunction runs.
        /// </summary>
        private void SaveEditedFunction(ROIFunctionConfigurationItem originalItem,
                                        ROIFunctionBlockSettings     newSettings)
        {
            if (newSettings is null)
            {
                ErrorLogService.Error(GetType(),
                                      "New settings returned null after confirmation.",
                                      null);
                return;
            }

            // Read before UpdateSettings swaps in the new settings, so the service is told which
            // stored block to replace.
            Guid originalId = originalItem.ItemSettings.Id;
            int index = ROIFunctionItems.IndexOf(originalItem);

            bool success;
            if (index < 0)
            {
                success = _roiFunctionService.AddFunction(newSettings);
                if (success)
                {
                    // A new wrapper is built around the edited settings rather than reusing the
                    // dialog's item.
                    ROIFunctionItems.Add(new ROIFunctionConfigurationItem(
                        newSettings, DeleteFromList, ShowEditDialog, _roiFunctionService));
                }
            }
            else
            {
                success = _roiFunctionService.ReplaceFunction(originalId, newSettings);
                if (success)
                {
                    originalItem.UpdateSettings(newSettings);
                }
            }

            // A rejection changes neither the list nor the original item; it is only logged.
            if (!success)
            {
                ErrorLogService.Error(
                    GetType(),
                    $"Service rejected {(index < 0 ? "add" : "update")} operation for function '{newSettings.Name}'",
                    null);
            }
        }


        /// <summary>
        /// Removes from the service first and touches the list only if the service reports success.
        /// </summary>
        private void DeleteFromList(ROIFunctionConfigurationItem item)
        {
            try
            {
                if (item?.ItemSettings is null)
                {
                    ErrorLogService.Error(GetType(),
                                          "Attempted to delete null item.",
                                          null);
                    return;
                }

                if (_roiFunctionService.RemoveFunction(item.ItemSettings.Id))
                {
                    // Looks up the list entry by Id because the caller may be a different instance
                    // from the listed one, such as the editing copy built in ShowEditDialog, which
                    // gets this same callback; if no Id matches, the passed item itself is
                    // removed, which does nothing when it is not listed.
                    ROIFunctionItems.Remove(
                        ROIFunctionItems.FirstOrDefault(i => i.ItemSettings?.Id == item.ItemSettings.Id) ?? item);
                }
                else
                {
                    ErrorLogService.Error(
                        GetType(),
                        $"Service rejected delete operation for function '{item.ItemSettings.Name}'",
                        null);
                }
            }
            catch (Exception error)
            {
                ErrorLogService.Error(GetType(),
                                      "Error deleting ROI function",
                                      error,
                                      nameof(DeleteFromList));
            }
        }
        #endregion

        #region Private methods

        private void BuildListFromCurrentSettings()
        {
            try
            {
                // ToList takes a snapshot, so the loop does not enumerate the service's collection
                // directly.
                var blocks = _roiFunctionService.Settings.Functions.ToList();

                // Clearing first means a repeated call rebuilds the list rather than duplicating
                // entries.
                ROIFunctionItems.Clear();

                foreach (ROIFunctionBlockSettings block in blocks)
                {
                    if (block is null)
                    {
                        ErrorLogService.Error(GetType(),
                                              "Encountered null block in Settings.Functions.",
                                              null);
                        continue;
                    }

                    // A per-block try logs and skips one block that fails to wrap while the
                    // remaining blocks still load.
                    try
                    {
                        var dataItem = new ROIFunctionConfigurationItem(
                            block,
                            DeleteFromList,
                            ShowEditDialog,
                            _roiFunctionService);

                        ROIFunctionItems.Add(dataItem);
                    }
                    catch (Exception error)
                    {
                        ErrorLogService.Error(
                            GetType(),
                            $"Error creating configuration item for function '{block.Name}'",
                            error,
                            nameof(BuildListFromCurrentSettings));
                    }
                }
            }
            catch (Exception error)
            {
                ErrorLogService.Error(GetType(),
                                      "Error while building ROI function list.",
                                      error,
                                      nameof(BuildListFromCurrentSettings));
            }
        }
        #endregion
    }
}
