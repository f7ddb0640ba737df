/*
 * Reads speed and exit and quench temperatures from a tag store and publishes a quench rate tag,
 * computed from them, about every 100 ms on a background task. OnNext runs on the store's
 * notifications and replaces the cached readings. Process reads a snapshot of those readings and
 * of the current distance setting on each cycle. The constructor loads the settings, hooks the
 * settings-changed event, subscribes, registers the two Extrusion tags and only then starts the
 * loop, so the tags exist before the first update. Dispose cancels the loop and undoes the
 * subscription and the event hook.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Processors.Resources;
using DalneTec.Tags;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalneTec.Processors.Applications
{
    /// <summary>
    /// Observes every tag the store publishes and does its own filtering by device name and tag
    /// name.
    /// </summary>
    public class ExtrusionProcessor : IObserver<Tag>, IDisposable
    {
        //fields
        #region Fields
        private TagCreator _tagCreator;
        /// <summary>
        /// Returned by the tag store's Subscribe and released in Dispose to end the subscription.
        /// </summary>
        private IDisposable _subscription;
        /// <summary>
        /// Recreated by each Start; its token ends the Process loop and cuts short the loop's wait
        /// when cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationSource;

        /// <summary>
        /// Makes Dispose act only once.
        /// </summary>
        private bool _disposed;
        #endregion Fields


        // enums or consts
        #region Constants
        private const string ExtrusionName = "Extrusion";
        /// <summary>
        /// Device names compared against tag ids in OnNext; Speed and QuenchRate are also the names
        /// of the tags registered under the Extrusion device.
        /// </summary>
        private const string QuenchName = "Quench";
        private const string ExitName = "Exit";
        private const string SpeedTagName = "Speed";
        private const string QuenchTagName = "QuenchRate";
        #endregion Constants

        // variables
        #region Variables
        private SettingsBase _settings;
        /// <summary>
        /// Replaced as a whole on each settings change; Process reads its Distance once per cycle.
        /// </summary>
        private ExtrusionSettings _extrusionSettings;
        /// <summary>
        /// These start invalid, so no rate is computed until real values arrive for the
        /// speed and both temperature tags.
        /// </summary>
        private TimedDouble _speed = new TimedDouble(0, DateTime.Now, false);
        private TimedDouble _exitTemp = new TimedDouble(0, DateTime.Now, false);
        private TimedDouble _quenchTemp = new TimedDouble(0, DateTime.Now, false);
        #endregion Variables


        // constructor
        #region Constructor
        public ExtrusionProcessor(SettingsBase settings, TagStore tagStore, TagCreator tagCreator)
        {
            _tagCreator = tagCreator;
            _settings = settings;
            // An empty or whitespace setting value gives the default distance of 10 (see
            // ExtrusionSettings.FromString).
            _extrusionSettings = ExtrusionSettings.FromString(_settings.ApplicationSettings.GetSetting(ExtrusionSettings.SettingsName).Value);

            // Any application setting change re-parses the extrusion settings, because the handler
            // does not check which setting changed.
            _settings.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            _subscription = tagStore.Subscribe(this);
            // Speed is read-write, and OnNext picks up an Extrusion/Speed tag, which is how the
            // speed reaches the rate calculation.
            _tagCreator.AddTag(new TagId(ExtrusionName, SpeedTagName), StringResources.SpeedTagDescription,
                new TimedDouble(0), new TimedDouble(0), new TimedDouble(100), TagAccess.ReadWrite, TagStatus.DataTag, true);
            // QuenchRate is read-only; Process is the only code here that writes it.
            _tagCreator.AddTag(new TagId(ExtrusionName, QuenchTagName), StringResources.QuenchRateTagDescription,
                new TimedDouble(0), new TimedDouble(0), new TimedDouble(100), TagAccess.Read, TagStatus.DataTag, true);
            Start();
        }
        #endregion Constructor

        // methods
        #region Methods
        public void OnNext(Tag tag)
        {
            // Other devices and other tag names fall through and leave the cached values
            // unchanged.
            switch (tag.Id.DeviceName)
            {
                case ExtrusionName:
                    if (tag.Id.TagName == SpeedTagName)
                    {
                        // Replacing the whole field lets Process take a snapshot of the value with
                        // a single read.
                        _speed = tag.GetValue<TimedDouble>();
                    }
                    break;
                case ExitName:
                    // Both temperature devices use the tag name Temperature, so the device name
                    // alone decides which field is set.
                    if (tag.Id.TagName == "Temperature")
                    {
                        _exitTemp = tag.GetValue<TimedDouble>();
                    }
                    break;
                case QuenchName:
                    if (tag.Id.TagName == "Temperature")
                    {
                        _quenchTemp = tag.GetValue<TimedDouble>();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Errors and completion from the store are ignored, and the loop keeps publishing from the
        /// last cached values.
        /// </summary>
        public void OnError(Exception error) { }

        public void OnCompleted() { }

        private void Start()
        {
            // Frees any previous source before it is replaced, so Start can run again.
            _cancellationSource?.Dispose();
            _cancellationSource = new CancellationTokenSource();
            var processRunningToken = _cancellationSource.Token;
            // The task is not awaited; passing the token also keeps the task from starting if
            // cancellation comes first.
            var processTask = Task.Factory.StartNew(() => Process(processRunningToken), processRunningToken);
        }

        private void Stop()
        {
            // The loop ends at its next check or wakes early from its 100 ms wait.
            _cancellationSource.Cancel();
        }

        private void Process(CancellationToken cancellationToken)
        {
            TimeSpan timeBetweenProcesses = TimeSpan.FromMilliseconds(100);
            while (true)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;
                var time = DateTime.Now;
                double distance = _extrusionSettings.Distance;
                // Each field is read once so that the whole cycle works from one set of values
                // even if OnNext runs meanwhile.
                TimedDouble speed = _speed;
                TimedDouble exitTemp = _exitTemp;
                TimedDouble quenchTemp = _quenchTemp;
                // The default output is an invalid zero. It is published when any input is invalid
                // or when speed is not positive.
                TimedDouble rate = new TimedDouble(0, time, false);
                if (speed.IsValid && exitTemp.IsValid && quenchTemp.IsValid)
                {
                    // Guards the division below; zero or negative speed counts as stopped.
                    if (speed.Value > 0)
                    {
                        // Both temperatures are converted to Fahrenheit from the unit named by
                        // each value's data context, so their difference is in Fahrenheit degrees.
                        var exit = TemperatureConverter.ConvertValue(exitTemp.Value, exitTemp.DataContext.ConvertToTemperatureUnit(), Common.Enumerations.TemperatureUnits.F);
                        var quench = TemperatureConverter.ConvertValue(quenchTemp.Value, quenchTemp.DataContext.ConvertToTemperatureUnit(), Common.Enumerations.TemperatureUnits.F);
                        // Example: distance 10 and speed 2 give mpms 5. With exit 900 and quench
                        // 400 the rate is (900 - 400) / 5 = 100.0.
                        var mpms = distance / speed.Value;
                        rate = new TimedDouble(Math.Round((exit - quench) / mpms,1), time, true, Common.Enumerations.TagDataContext.RocTemperatureCSec);
                    }
                }
                // Published on every cycle, including the invalid zero, so readers see the rate
                // turn invalid when its inputs do.
                _tagCreator.UpdateTag(new TagId(ExtrusionName, QuenchTagName), rate);
                // Returns early on cancellation. The result is discarded because the loop checks
                // the token again at the top.
                _ = cancellationToken.WaitHandle.WaitOne(timeBetweenProcesses);
            }
        }

        private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Replaces the object instead of changing it, so Process sees either the old distance
            // or the new one.
            _extrusionSettings = ExtrusionSettings.FromString(_settings.ApplicationSettings.GetSetting(ExtrusionSettings.SettingsName).Value);
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Cancels the loop; a cycle already in progress may still finish.
                    Stop();
                    _subscription?.Dispose();
                    _subscription = null;
                    // Unhooking stops the settings event from re-parsing into this processor after
                    // disposal.
                    _settings.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
                }
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable Support
        #endregion Methods
    }
}
