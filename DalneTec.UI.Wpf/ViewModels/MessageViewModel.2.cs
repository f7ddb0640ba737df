/*
 * Base view model that holds the settings source and the last seen temperature unit text, and
 * re-raises change notifications when that unit differs from the current display setting.
 * RefreshView is the overridable entry point, and it calls RefreshTemperatureUnits.
 * RemoveViewModelChildren uses reflection to dispose the child view models exposed as public
 * properties.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using System;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Helpers;

#pragma warning disable CS1591

namespace DalneTec.UI.Wpf.ViewModels
{
    public class MessageViewModel : BindableBase, IConfigurableView
    {
        public virtual Settings.ViewConfiguration ViewConfiguration { get; set; }

        protected string TempUnitsString;
        /// <summary>
        /// Assigned by the parameterless constructor, and by the bool constructor only when it is
        /// passed true.
        /// </summary>
        protected SettingsBase ru;

        public MessageViewModel()
        {
            ru = Services.Settings;
        }

        /// <summary>
        /// With false, neither ru nor TempUnitsString is assigned, so the temperature refresh has
        /// no settings source to read.
        /// </summary>
        public MessageViewModel(bool hookUpLiveData)
        {
            if (hookUpLiveData)
            {
                ru = Services.Settings;
                TempUnitsString = ru.DisplaySettings.TemperatureUnits;
            }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Matches properties whose declared type is MessageViewModel or whose base type is exactly
        /// MessageViewModel, so a type two levels below is not collected. Null values are skipped.
        /// Any exception is logged and swallowed, which stops the loop at the first failing
        /// Dispose.
        /// </summary>
        public static void RemoveViewModelChildren(MessageViewModel vm)
        {
            try
            {
                var list = vm.GetType().GetProperties().ToList();
                List<MessageViewModel> handlerList = new();
                foreach (var item in list)
                {
                    if (item.PropertyType == typeof(MessageViewModel) ||
                        item.PropertyType.BaseType == typeof(MessageViewModel))
                        handlerList.Add((MessageViewModel)item.GetValue(vm, null));
                }

                foreach (var refItem in handlerList)
                {
                    if (refItem != null)
                        refItem.Dispose();
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(typeof(MessageViewModel), "RemoveViewModelChildren:", e);
            }

        }

        public void RefreshTemperatureUnits()
        {
            // Compares by string, so notifications fire only when the unit text actually changes.
            // For example, if "C" is cached and the settings still say "C", the method returns.
            if (TempUnitsString == ru.DisplaySettings.TemperatureUnits)
                return;

            TempUnitsString = ru.DisplaySettings.TemperatureUnits;
            RaisePropertyChanged(nameof(TemperatureUnits));
            this.NotifyTemperatureUnitsChanged();
        }

        /// <summary>
        /// Refresh all display setting using in the view model
        /// </summary>
        public virtual void RefreshView()
        {
            RefreshTemperatureUnits();
        }

        /// <summary>
        /// Override hook, run after TemperatureUnits has been raised, that lets derived view models
        /// notify their own unit-dependent properties.
        /// </summary>
        protected virtual void NotifyTemperatureUnitsChanged()
        {
            RaisePropertyChanged("");
        }
    }
}
