using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Constant;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using System;
using System.Linq;

namespace DalneTec.Processors.Logging
{
    /// <summary>
    /// This class is responsible for logging values from a list of tags to a data logger 
    /// when a trigger is set. This is a specialised log process which logs data as per interval
    /// configured.
    /// </summary>
    /// <seealso cref="LogProcessBase" />
    /// <seealso cref="System.IObserver{Tag}" />
    public class TriggerLogProcess : LogProcessBase, IObserver<Tag>
    {
        #region Private Variables

        private readonly TagStore _tagStore;

        private IDisposable _unsubscriber;

        private TriggerSettings _triggerSetting;

        private TagId _triggerTag;

        private bool _fileCreated;
        
        #endregion

        public TriggerSettings TriggerSetting => _triggerSetting;

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerLogProcess"/> class.
        /// </summary>
        /// <param name="logSettings">The log settings.</param>
        public TriggerLogProcess(LogSettings logSettings) : base(logSettings)
        {
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // Subscribed before UpdateSettings, so trigger changes are observed from construction
            // on.
            _unsubscriber = _tagStore.Subscribe(this);
            UpdateSettings();
            // Starts at once if the trigger is already set, since no change event would arrive for
            // it.
            if (CheckIfTriggerIsActive())
            {
                StartLogging();
            }
        }
        /// <summary>
        /// Updates the settings.
        /// </summary>
        public override void UpdateSettings()
        {
            // The trigger setting is null if no trigger has the configured name; the trigger tag
            // id is still built.
            _triggerSetting = _settings.TriggerConfiguration.Triggers.FirstOrDefault(x => x.Name == _logSettings.TriggerName);
            _triggerTag = new TagId(Constants.TagPrefixTriggers, _logSettings.TriggerName);
            base.UpdateSettings();
        }

        /// <summary>
        /// Checks if trigger is active.
        /// </summary>
        /// <returns></returns>
        private bool CheckIfTriggerIsActive()
        {
            var isTriggerActive = false;
            if (_triggerTag != null)
            {
                isTriggerActive = _tagStore.ReadTagValue<bool>(_triggerTag);
            }

            return isTriggerActive;
        }

        /// <summary>
        /// Provides the observer with new data.
        /// </summary>
        /// <param name="tag">The current Tag subscribed to</param>
        public void OnNext(Tag tag)
        {
            // Only the trigger tag matters; all other tag updates are ignored.
            if (tag.Id == _triggerTag)
            {
                if (tag.GetValue<bool>())
                {
                    // The file-name tag may be null when the feature is off; how the helper
                    // handles null is decided there.
                    string tagValueForFileName = ProcessHelper.GetTagValueAsString(_tagNameForFileName);

                    // A new file is opened on the first rising edge, or when the file-name tag
                    // value has changed since the last one.
                    if (!_fileCreated || (_logSettings.IsIncludeTagValueInFileName && tagValueForFileName != _logSettings.TagValueForFileName))
                    {
                        _logSettings.TagValueForFileName = tagValueForFileName;
                        _fileCreated = true;
                        InitializeStorage();
                    }
                    StartLogging();
                }
                else
                {
                    StopLogging();
                    // Clearing this makes the next trigger open a new file.
                    _fileCreated = false;
                }
            }
        }

        /// <summary>
        /// Notifies the observer that the provider has experienced an error condition.
        /// </summary>
        /// <param name="error">An object that provides additional information about the error.</param>
        public void OnError(Exception error)
        {
        }

        /// <summary>
        /// Notifies the observer that the provider has finished sending push-based notifications.
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Releases the tag store subscription and stops logging for the
        /// <see cref="TriggerLogProcess"/>.
        /// </summary>
        public override void Dispose()
        {
            if (_unsubscriber != null)
            {
                // Unsubscribes first so no trigger event can restart logging during disposal.
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }
            base.Dispose();
        }
    }
}
