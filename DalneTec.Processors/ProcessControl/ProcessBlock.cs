/*
 * Base for blocks that turn values from one input tag into a single output tag they own. The
 * settings give the tag names, and GenerateTagIds turns them into ids, dropping any earlier output
 * tag and registering a new one through the tag creator. Incoming tags pass through
 * ProcessNewValue, which converts them to double and hands them to the subclass's
 * ProcessNewInputValue. Separately, ProcessTimeInterval passes the subclass the time since its
 * previous call, and subclasses publish results through UpdateOutput.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DalneTec.Common;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Tags;
using TagStore = DalneTec.Tags.TagStore;

namespace DalneTec.Processors.ProcessControl;

/// <summary>
/// Provides a base class for process blocks. This class contains convenience functions and holds the input and output
/// tags, as well as the settings.
/// </summary>
internal abstract class ProcessBlock
{
    protected TagId _inputTagId;

    protected TagId _outputTagId;

    protected Tag _outputTag;

    private TagCreator _tagCreator;

    private TagStore _tagStore;

    /// <summary>
    /// Measures the time between ProcessTimeInterval calls; it is created stopped and first started
    /// by Restart.
    /// </summary>
    private readonly Stopwatch _intervalTimer;

    protected ProcessControlBlockSettings _settings;

    private string _inputTagName;

    private string _outputTagName;

    internal abstract ProcessFunctionTypes BlockFunction { get; }

    internal abstract void ProcessTimeInterval(double msInterval);

    internal abstract void ProcessNewInputValue(double input);

    internal TagId InputTagId { get => _inputTagId; set => _inputTagId = value; }

    internal TagId OutputTagId => _outputTagId;

    internal ProcessControlBlockSettings Settings => _settings;

    internal virtual bool IsOutputBoolean => false;

    public bool IsBlockFunctionValid
    {
        get
        {
            return BlockFunction == _settings.ProcessFunctionType;
        }
    }

    public ProcessBlock(ProcessControlBlockSettings settings)
    {
        _settings = settings;
        try
        {
            // Both services come from the global locator here; SetTagStore can replace them later
            // and regenerate the ids.
            _tagCreator = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagCreator>();
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            
            GenerateTagIds();
        }
        catch
        {
        }
        
        _intervalTimer = new Stopwatch();
    }

    /// <summary>
    /// Swaps in the given store and creator and rebuilds the tags against them, so the output tag
    /// is created in the new store.
    /// </summary>
    internal void SetTagStore(TagStore tagStore, TagCreator tagCreator)
    {
        _tagCreator = tagCreator;
        _tagStore = tagStore;
        GenerateTagIds();
    }

    /// <summary>
    /// The getter returns the last name GenerateTagIds accepted, so after an invalid assignment it
    /// still shows the previous name.
    /// </summary>
    public string InputTagName
    {
        get => _inputTagName;
        set
        {
            _settings.InputTagName = value;
            GenerateTagIds();
        }
    }

    public string OutputTagName
    {
        get => _outputTagName;
        set
        {
            _settings.OutputTagName = value;
            GenerateTagIds();
        }
    }

    public void RemoveBlockTags()
    {
        // Without a store, for example after a failed locator lookup, there is nothing to remove.
        if (_tagStore is null) return;

        if (_outputTagId != null)
        {
            _tagStore.RemoveTag(_outputTagId);
        }
    }

    /// <summary>
    /// Deleting the old output tag first means a rename never leaves a stale tag behind.
    /// </summary>
    private void GenerateTagIds()
    {
        if (_outputTagId != null)
        {
            if (_tagStore.ContainsTag(_outputTagId))
            {
                _tagStore.RemoveTag(_outputTagId);
            }
            _outputTag = null;
            _outputTagId = null;
        }

        var inputTagName = _settings.InputTagName;
        var outputTagName = _settings.OutputTagName;

        // On any rejection below, the output tag stays null and the old input id is kept, so
        // ProcessNewValue(Tag) ignores input until valid names are set.
        if (inputTagName is null || outputTagName is null)
        {
            return;
        }

        if ((inputTagName == string.Empty) || (outputTagName == string.Empty))
        {
            return;
        }

        if (outputTagName.Contains(' '))
        {
            return;
        }

        // Output names may hold only letters or digits: "Level1" passes, while "Level_1" or "Level
        // 1" is rejected.
        if (outputTagName.Any(ch => !char.IsLetterOrDigit(ch)))
        {
            return;
        }

        _inputTagId = TagId.TagIdFromString(inputTagName);
        _outputTagId = new TagId("Process", outputTagName);
        _outputTagName = outputTagName;
        _inputTagName = inputTagName;

        if (!IsOutputBoolean)
        {
            _tagCreator.AddTag(_outputTagId, $"ProcessControl {outputTagName}", 0.0, -10000, 10000, TagAccess.Read,
                null, TagStatus.DataTag, false, true, true);
        }
        else
        {
            _tagCreator.AddTag(_outputTagId, $"ProcessControl {outputTagName}", false, false, true, TagAccess.Read,
                null, TagStatus.DataTag, false, true, true);
        }

        // Cached so UpdateOutput can write without a store lookup.
        _outputTag = _tagStore.GetTag(_outputTagId);
    }

    /// <summary>
    /// Does nothing while no valid output tag exists; otherwise it also records the value in the
    /// settings as LastOutput.
    /// </summary>
    protected void UpdateOutput(object outputValue)
    {
        if (_outputTag != null)
        {
            _outputTag.SetValue(outputValue);
            _tagStore.NotifyTagChanged(_outputTag);
            _settings.LastOutput = outputValue;
        }
    }

    protected void UpdateNewOutputTag(TagId newOutputTagId, object newOutputValue)
    {
        if (newOutputTagId != null)
        {
            Tag outputTag = _tagStore.GetTag(newOutputTagId);
            outputTag.SetValue(newOutputValue);
            _tagStore.NotifyTagChanged(outputTag);
        }
    }

    internal virtual void ProcessNewValue(Tag inputTag)
    {
        // check if the tag id matches
        if (_inputTagId != inputTag.Id) return;
        if (_outputTag is null) return;

        // Booleans become 1.0 or 0.0, and DateTime values are read as strings and parsed, which
        // drops the value silently if parsing fails.
        if (inputTag.DataType is Type t && t == typeof(bool))
        {
            ProcessNewValue(inputTag.GetValue<bool>());
            return;
        }

        if (inputTag.DataType is Type t2 && t2 == typeof(DateTime))
        {
            ProcessNewValue(inputTag.GetValue<string>());
            return;
        }

        // Only numeric outputs inherit the input's data context; boolean outputs have no
        // meaningful context.
        if (IsOutputBoolean)
        {
            _settings.DataContext = Common.Enumerations.TagDataContext.Unknown; // compare block outputs bool
        }
        else
        {
            _outputTag.DataContext = inputTag.DataContext;
            _settings.DataContext = _outputTag.DataContext;
        }

        ProcessNewValue(inputTag.GetValue<double>());
    }

    internal void ProcessNewValue(int input)
    {
        ProcessNewValue((double)input);
    }

    internal void ProcessNewValue(bool input)
    {
        ProcessNewValue(input ? 1.0 : 0.0);
    }

    internal void ProcessNewValue(string input)
    {
        if (double.TryParse(input, out double value))
        {
            ProcessNewValue(value);
        }
    }

    internal void ProcessNewValue(double input)
    {
        // Rebuilds the ids lazily when names were set but no id exists yet.
        if (_inputTagId == null)
        {
            GenerateTagIds();
        }

        ProcessNewInputValue(input);
    }

    internal void ProcessTimeInterval()
    {
        // On the first call the stopwatch has never run, so the interval passed is 0 ms.
        ProcessTimeInterval(_intervalTimer.ElapsedMilliseconds);
        _intervalTimer.Restart();
    }

    internal virtual void SettingsChanged()
    {
    }
}
