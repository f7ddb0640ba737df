/*
 * Shows live values of a configured set of tags as LiveViewTag rows. The constructor subscribes to
 * the TagStore as an observer, loads this view's settings by view id from ru.DisplaySettings and
 * builds one row per selected tag. OnNext then formats each incoming tag update into its row's
 * text, using RoundDigits as the number of decimal places. The settings command edits the
 * selection in a dialog, saves the serialized settings under the view id and rebuilds the rows.
 * Dispose ends the store subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.CustomTag;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Base viewmodel for Live Grid control
    /// </summary>
    public class LiveGridViewControlViewModel : MessageViewModel, ISlowObserver<Tag>
    {
        public LiveGridViewControlViewModel( string viewId )
        {
            _viewId = viewId;
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // The subscription starts before any rows exist. Updates arriving before SetTags runs
            // are dropped by OnNext's null check on _tags.
            _unsubscriber = _tagStore.Subscribe(this);
            // The stored setting for this view id is a string, which FromString parses back into
            // settings.
            _liveGridSettings = LiveGridControlSettings.FromString( ru.DisplaySettings.GetControlSetting( viewId ).Value );
            _customTagService = ServiceLocator.Current.GetInstance<CustomTagService>();

            SettingsCommand = new DelegateCommand( OnShowSettings );

            // Must come before SetTags, because SetTags calls OnNext, which picks its format
            // string by RoundDigits.
            RoundDigits = _liveGridSettings.RoundDigits;
            SetTags();
        }

        public IDialogService SettingsDialog { get; set; }
        public IDialogService ExceptionWindowDialog { get; set; }

        public ICommand SettingsCommand { get; private set; }

        public bool ShowDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Indexed by RoundDigits, so RoundDigits must stay between 0 and 5. For example,
        /// RoundDigits 2 selects "F2", and 3.14159 is shown as "3.14" with its unit.
        /// </summary>
        private string[] _stringDpFormats = { "F0", "F1", "F2", "F3", "F4", "F5" };
        public int RoundDigits { get; set; } = 1;

        private ObservableCollection<LiveViewTag> _liveViewTagCollection;
        public ObservableCollection<LiveViewTag> LiveViewTagCollection
        {
            get { return _liveViewTagCollection; }
            set
            {
                _liveViewTagCollection = value;
                RaisePropertyChanged( "LiveViewTagCollection" );
            }
        }

        /// <summary>
        /// Completion and error notifications from the store are ignored.
        /// </summary>
        public void OnCompleted()
        {
        }

        public void OnError( Exception error )
        {
        }

        /// <summary>
        /// Updates the row for a known tag id, choosing the formatting by the tag's data type. Ids
        /// with no row are ignored.
        /// </summary>
        public void OnNext( Tag tag )
        {
            if( _tags != null && _tags.TryGetValue( tag.Id, out var liveViewTag ) )
            {
                if( tag.DataType == typeof( TimedDouble ) )
                {
                    var timedDouble = tag.GetValue<TimedDouble>();
                    // An invalid TimedDouble leaves the row's previous text in place.
                    if( timedDouble.IsValid )
                    {
                        liveViewTag.TagValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit( timedDouble.Value, timedDouble.DataContext, _stringDpFormats[RoundDigits] );
                    }
                }
                else if( tag.DataType == typeof( double ) )
                {
                    var dblValue = tag.GetValue<double>();

                    // A double tag from a device whose name contains "UserData", and which is an
                    // expression tag, is evaluated by the custom tag service instead of being read
                    // directly. appendUnit decides between appending a unit and plain ToString,
                    // which does not apply the rounding format.
                    if( tag.Id.DeviceName.Contains( "UserData" ) && tag.IsExpressionTag )
                    {
                        var evaluatedValue = _customTagService.EvaluateCustomTag( tag, out bool appendUnit );
                        liveViewTag.TagValue = appendUnit ? MetricToDisplayUnitConverter.AppendUnit( evaluatedValue, _stringDpFormats[RoundDigits] ) : evaluatedValue.ToString();
                    }
                    else
                        liveViewTag.TagValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit( dblValue, tag.DataContext, _stringDpFormats[RoundDigits] );
                }
                else if( tag.DataType == typeof( int ) )
                {
                    var intValue = tag.GetValue<int>();

                    liveViewTag.TagValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit( intValue, tag.DataContext, _stringDpFormats[RoundDigits] );
                }
                else if( tag.DataType == typeof( short ) )
                {
                    // short values take the same conversion path as int.
                    var intValue = tag.GetValue<short>();

                    liveViewTag.TagValue = MetricToDisplayUnitConverter.ConvertAndAppendUnit( intValue, tag.DataContext, _stringDpFormats[RoundDigits] );
                }
                else
                {
                    // Every other data type is shown as the store's string value.
                    liveViewTag.TagValue = tag.GetValue<string>()!;
                }
            }
        }

        /// <summary>
        /// Replaces both the row collection and the lookup dictionary. Assigning a new collection
        /// raises LiveViewTagCollection, so the view rebinds. A tag id repeated in SelectedTagIds
        /// makes Dictionary.Add throw.
        /// </summary>
        private void SetTags()
        {
            LiveViewTagCollection = new ObservableCollection<LiveViewTag>();
            _tags = new Dictionary<TagId, LiveViewTag>();

            foreach( var tagId in _liveGridSettings.SelectedTagIds )
            {
                LiveViewTag viewTag = CreateViewTag( tagId );
                // Starts the row with the raw string value. The row is added to _tags before
                // OnNext so that OnNext finds it and can overwrite the text with the formatted
                // value.
                viewTag.TagValue = _tagStore.ReadTagValue<string>( tagId );
                _tags.Add( tagId, viewTag );

                var actualTag = _tagStore.GetTag( tagId );
                if( actualTag is not null )
                    OnNext( actualTag );

                LiveViewTagCollection.Add( viewTag );
            }
        }

        /// <summary>
        /// A virtual hook that lets derived view models supply their own row type.
        /// </summary>
        protected virtual LiveViewTag CreateViewTag( TagId tagId )
        {
            return new LiveViewTag( tagId );
        }

        private void OnShowSettings()
        {
            try
            {
                LiveGridSettingsViewModel viewModel = new LiveGridSettingsViewModel( _liveGridSettings );
                var dialogResult = SettingsDialog.ShowDialog( viewModel );
                if( dialogResult.HasValue && dialogResult.Value )
                {
                    // ReadAsSettings carries only the tags, so the dialog's RoundDigits is copied
                    // onto both the new settings and this view model before the rows are rebuilt.
                    _liveGridSettings = viewModel.ReadAsSettings();
                    _liveGridSettings.RoundDigits = viewModel.RoundDigits;
                    RoundDigits = viewModel.RoundDigits;
                    // Saved before SetTags, so the persisted settings match the rows being built.
                    SaveDisplaySettings();
                    SetTags();
                }
            }
            catch( Exception e )
            {
                ErrorLogService.Error( GetType(), "Unable to open live grid settings window", e, "OnShowSettings" );
                ExceptionWindowViewModel viewModel = new ExceptionWindowViewModel( e );
                ExceptionWindowDialog.ShowDialog( viewModel );
            }
        }

        private void SaveDisplaySettings()
        {
            ru.DisplaySettings.UpdateControlSetting( new SimpleConfiguration( _viewId, _liveGridSettings.AsString() ) );
            // Assigns the property to itself so that its setter runs after the in-place update.
            ru.DisplaySettings = ru.DisplaySettings;
        }

        /// <summary>
        /// Writes the current settings under the view id without the self-assignment done by
        /// SaveDisplaySettings. Does nothing when ru is null.
        /// </summary>
        internal void UpdateControlSetting()
        {
            if( ru != null )
            {

                ru.DisplaySettings.UpdateControlSetting( new SimpleConfiguration( _viewId, _liveGridSettings.AsString() ) );
            }
        }

        /// <summary>
        /// Replaces the settings and rebuilds the rows. It neither saves the settings nor changes
        /// RoundDigits.
        /// </summary>
        public void LoadLiveGridSettings( LiveGridControlSettings liveGridControlSettings )
        {
            _liveGridSettings = liveGridControlSettings;
            SetTags();
        }

        #region IDisposable
        /// <summary>
        /// Clearing _unsubscriber after disposing it makes repeated Dispose calls skip the
        /// unsubscribe.
        /// </summary>
        public override void Dispose()
        {
            if( _unsubscriber != null )
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }

            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Maps each tag id to its row for lookup in OnNext. It is null until SetTags first runs.
        /// </summary>
        private Dictionary<TagId, LiveViewTag>? _tags;

        private TagStore _tagStore;
        private IDisposable? _unsubscriber;
        protected string _viewId;
        private LiveGridControlSettings _liveGridSettings;
        private CustomTagService _customTagService;
    }
}
