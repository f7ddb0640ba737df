/*
 * Base for view models that need the shared settings and that send close, message-box and alert
 * requests to their owning view as events. It subscribes to setting changes so the User binding
 * refreshes when the current user changes, and Dispose removes that subscription.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using Prism.Mvvm;
using System;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// details or bubbles messages up from viewmodel child to owner view
    /// </summary>
    public abstract class MessageViewModel: BindableBase, IMessageBoxService, IDisposable
    {
        // reference to settings
        protected SettingsBase ru;

        /// <summary>
        /// The bool is the dialog result passed by OnCloseRequest.
        /// </summary>
        public event EventHandler<bool> CloseRequest;

        public event EventHandler<string> MessageBoxRequest;

        public event EventHandler<string> WindowAlertRequest;

        public MessageViewModel()
            : this(true)
        {

        }

        /// <summary>
        /// With loadSettings false, ru stays null, so User and any subclass member that reads ru
        /// must not be used.
        /// </summary>
        public MessageViewModel(bool loadSettings)
        {
            if(loadSettings)
            {
                ru = ServiceLocator.Current.GetInstance<SettingsBase>();
                // The settings object keeps this instance subscribed until Dispose runs.
                ru.SettingChanged += SettingChanged;
            }
        }

        public UserRole User
        {
            get { return ru.CurrentUser; }
        }

        public void OnCloseRequest(bool dialogResult)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            var handler = CloseRequest;
            if (handler != null) handler(this, dialogResult);
        }

        public void OnMessageBoxRequest(string message)
        {
            var handler = MessageBoxRequest;
            if (handler != null) handler(this, message);
        }

        public void OnWindowAlertRequest(string message)
        {
            var handler = WindowAlertRequest;
            if (handler != null) handler(this, message);
        }

        /// <summary>
        /// Overrides should call this base version to keep the User change notification.
        /// </summary>
        protected virtual void SettingChanged(object sender, SettingChangedEventArgs e)
        {
            if (e.SettingName == nameof(SettingsBase.CurrentUser))
            {
                RaisePropertyChanged(nameof(User));
            }
        }

        public virtual void Dispose()
        {
            // ru is null when the instance was built with loadSettings false.
            if (ru != null)
            {
                ru.SettingChanged -= SettingChanged;
            }
        }
    }
}
