using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

using CommonServiceLocator;

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Tags;

namespace DalneTec.Processors.ProcessControl
{
    /// <summary>
    /// This class makes up the ProcessControl subsystem
    /// </summary>
    public sealed class ProcessControlService : IDisposable, IObserver<Tag>
    {
        #region Properties
        /// <summary>
        /// The Processor block creators by function type
        /// </summary>
        private readonly Dictionary<ProcessFunctionTypes, ProcessBlockFunctionCreatorData> _functionCreators = new();
        /// <summary>
        /// Returns the live settings object that the loop compares against the running blocks.
        /// </summary>
        public ProcessControlSettings Settings => _processControlSettings;
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor override
        /// </summary>
        public ProcessControlService()
        {
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            SettingsBase settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _settings = settings;
            // The block types must be registered before any block can be created from the
            // settings.
            EvaluateProcessControlTypes();
            _processControlSettings = settings.ProcessControlSettings;

            _tagStoreObserverUnsubscriber = _tagStore.Subscribe(this);

            // The loop starts at once in the constructor, so every field it uses must be set
            // before this point.
            _processControlThread = new(ProcessControlLoop);
            _runThread = true;
            _processControlThread.Start();
        }
        #endregion Constructors

        #region Public Methods
        public void SaveNow()
        {
            _settings.ProcessControlSettings = _processControlSettings;
        }

        /// <summary>
        /// Statisfy <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _runThread = false;
                // Waits for the loop to finish its current pass before unsubscribing, so no tag
                // update reaches a block after disposal.
                while (_processControlThread?.IsAlive ?? false)
                {
                    Thread.Sleep(20);
                }
                _tagStoreObserverUnsubscriber.Dispose();
            }
        }

        /// <summary>
        /// Statisfy <see cref="IObserver{T}.OnCompleted"/>
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Statisfy <see cref="IObserver{T}.OnError(Exception)"/>
        /// </summary>
        /// <param name="error">Error to propegate from the observer</param>
        public void OnError(Exception error) { }

        /// <summary>
        /// Statisfy <see cref="IObserver{T}.OnNext(T)"/>
        /// </summary>
        /// <param name="value"><see cref="Tag"/> to process by the ProcessControlService</param>
        public void OnNext(Tag value)
        {
            // Locked on the block list so a tag update never runs while the list is being rebuilt.
            lock (_processBlockList)
            {
                for (int i = 0; i < _processBlockList.Count; i++)
                {
                    _processBlockList[i].ProcessNewValue(value);
                }
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Finds every direct subclass of ProcessBlock and builds a throwaway instance only to read
        /// its function type; a duplicate function type makes Add throw.
        /// </summary>
        private void EvaluateProcessControlTypes()
        {
            //Find all the types in the assembly
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            Type parentType = typeof(ProcessBlock);
            List<Type> blockTypes = new List<Type>();

            //evaluate the types
            foreach (Type t in types)
            {
                //if it is the parent this is OK, the ones we want are the child processor blocks
                if (t == parentType) { continue; }

                //Is it looking at one of the child types
                //This works so far as the ProcessBlocks are the only immediate child of ProcessBlock, the DataStoreBlock is a descendent
                if (t.BaseType == parentType)
                {
                    //it is a child type
                    blockTypes.Add(t);

                    ProcessControlBlockSettings tempSettings = new ProcessControlBlockSettings();
                    ConstructorInfo? cInfo = t.GetConstructor(new Type[] { typeof(ProcessControlBlockSettings) });
                    // Each block type needs a public constructor taking
                    // ProcessControlBlockSettings, or start-up fails here.
                    ProcessBlock tempBlock = cInfo?.Invoke(new object[] { tempSettings }) as ProcessBlock ?? throw new InvalidOperationException("Cannot have a null ProcessBlock Object");

                    var data = new ProcessBlockFunctionCreatorData();

                    data.ClassType = t;
                    data.ProcessFunctionType = tempBlock.BlockFunction;
                    data.Constructor = cInfo ?? throw new NullReferenceException();

                    _functionCreators.Add(tempBlock.BlockFunction, data);
                }
            }
        }

        /// <summary>
        /// Compares settings with the running blocks; small changes are applied in place, anything
        /// else rebuilds the list.
        /// </summary>
        private void CheckSettingsMatchRunning()
        {
            bool createNew = false;
            //first check simplest condidtion block count equal
            //check count equal
            lock (_processControlSettings.processControlBlocks)
            {
                if (_processControlSettings.processControlBlocks.Count != _processBlockList.Count)
                {
                    createNew = true;
                }
                else //test they match
                {
                    for (int i = 0; i < _processControlSettings.processControlBlocks.Count; i++)
                    {
                        bool replaceBlock = false;
                        var pcBlock = _processBlockList[i];

                        // Tag names are synced from settings before the comparison, so a rename
                        // alone does not force a rebuild.
                        if (pcBlock.Settings.OutputTagName != pcBlock.OutputTagName)
                        {
                            pcBlock.OutputTagName = pcBlock.Settings.OutputTagName;
                        }
                        if (pcBlock.Settings.InputTagName != pcBlock.InputTagName)
                        {
                            pcBlock.InputTagName = pcBlock.Settings.InputTagName;
                        }
                        // Compares by reference, so a settings entry replaced with a new object
                        // counts as a different block.
                        if (_processControlSettings.processControlBlocks[i] != pcBlock.Settings)
                        {
                            replaceBlock = true;
                        }
                        else if (pcBlock.BlockFunction != pcBlock.Settings.ProcessFunctionType)
                        {
                            replaceBlock = true;
                        }
                        else if (!_tagStore.ContainsTag(pcBlock.OutputTagId))
                        {
                            replaceBlock = true;
                        }

                        createNew |= replaceBlock;
                        // The Changed flag is cleared before applying so each change is applied
                        // only once.
                        if (!replaceBlock && pcBlock.Settings.Changed)
                        {
                            pcBlock.Settings.Changed = false;
                            pcBlock.SettingsChanged();
                        }
                    }
                }
            }

            //if we definitely need to create a new list, lock the processor block list or any settings change whilst trying this
            if (createNew)
            {
                //lock the blocks
                lock (_processBlockList)
                {
                    //move the existing blocks to a temp list
                    List<ProcessBlock> tempBlockList = new List<ProcessBlock>();
                    // Old blocks stay in this list until matched; any left over at the end have
                    // their tags removed.
                    tempBlockList.AddRange(_processBlockList);

                    //clear the main list
                    _processBlockList.Clear();

                    //new blocks is the number we've created already, removed is how many of the old blockes we've kept hold of
                    int keptBlocks = 0;
                    int newBlocks = 0;
                    int replacedBlocks = 0;
                    int tagsRemoved = 0;

                    //loop through all the settings
                    for (int i = 0; i < _processControlSettings.processControlBlocks.Count; i++)
                    {
                        ProcessBlock? pcBlock = null;

                        //look through the existing blocks to see if any fit the settings we're running
                        foreach (ProcessBlock block in tempBlockList)
                        {
                            // Blocks are matched by settings reference, which keeps a block's
                            // state when entries are only reordered.
                            if (block.Settings == _processControlSettings.processControlBlocks[i])
                            {
                                pcBlock = block;
                                break;
                            }
                        }

                        //if we found one
                        if (pcBlock != null)
                        {
                            tempBlockList.Remove(pcBlock);
                            //If the settings match, add it to the new list
                            if (pcBlock.BlockFunction == pcBlock.Settings.ProcessFunctionType)
                            {
                                keptBlocks++;
                                //We haven't changed anything
                                //But the tags were removed
                                if (!_tagStore.ContainsTag(pcBlock.OutputTagId))
                                {
                                    pcBlock.RemoveBlockTags();
                                    pcBlock = CreateNewBlock(_processControlSettings.processControlBlocks[i]);
                                    tagsRemoved++;
                                }
                            }
                            else
                            {
                                //Otherwise create a new one as this isnt the block they created!
                                replacedBlocks++;
                                pcBlock.RemoveBlockTags();
                                pcBlock = CreateNewBlock(_processControlSettings.processControlBlocks[i]);
                            }
                        }
                        else
                        {
                            pcBlock = CreateNewBlock(_processControlSettings.processControlBlocks[i]);
                            newBlocks++;
                        }
                        //add it to the list
                        _processBlockList.Add(pcBlock);
                    }
                    int removedBlocks = tempBlockList.Count;
                    //clean up
                    foreach (ProcessBlock? bl in tempBlockList)
                    {
                        bl.RemoveBlockTags();
                    }
                    // Writes the settings back after the rebuild so the stored settings match the
                    // running blocks.
                    _settings.ProcessControlSettings = _processControlSettings;
                }
            }
        }

        /// <summary>
        /// An unregistered function type throws, which the loop logs, leaving that rebuild
        /// incomplete.
        /// </summary>
        private ProcessBlock CreateNewBlock(ProcessControlBlockSettings settings)
        {
            if (_functionCreators.TryGetValue(settings.ProcessFunctionType, out ProcessBlockFunctionCreatorData? data))
            {
                ProcessBlock newBlock = (data.Constructor.Invoke(new object[] { settings }) as ProcessBlock)
                    ?? throw new NullReferenceException("Error creating ProcessControl Block");
                newBlock.SettingsChanged();

                return newBlock;
            }
            else
            {
                throw new Exception("Unknown Process Function");
            }
        }

        /// <summary>
        /// Thread process for the ProcessControlService
        /// </summary>
        private void ProcessControlLoop()
        {
            TagId uptimeID = TagId.TagIdFromString("Application", "UptimeProcCtrl");
            var uptimeTag = new Tag(uptimeID, "Process Control System Uptime", typeof(int), 0, 0, 100, TagState.Unknown, TagAccess.Read, TagUserLevel.FieldEngg, TagStatus.StatusTag, false, true, true, TagDataContext.None);
            _tagStore.AddTag(uptimeTag);
            var uptimeTimer = Stopwatch.StartNew();

            //every 100ms calculate the function times for each output and if > then call calculate output
            int settingCheckCounter = 0;

            //try and make it evaluate in 100ms, use the performance counter
            Stopwatch sw = new();
            sw.Start();

            while (_runThread)
            {
                // Uptime in whole seconds since the loop started.
                _tagStore.UpdateTag(uptimeID, (int)(uptimeTimer.ElapsedMilliseconds / 1000));
                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                // Sleeps in short steps of at most 5 ms toward the 100 ms mark at raised priority,
                // to keep the tick close to 100 ms.
                while (sw.ElapsedMilliseconds < 100)
                {
                    int sleep = Math.Min(5, (100 - (int)sw.ElapsedMilliseconds) / 4);
                    if (sleep > 100) { sleep = 100; }
                    if (sleep < 1) { sleep = 1; }
                    Thread.Sleep(sleep);
                }
                sw.Restart();

                Thread.CurrentThread.Priority = ThreadPriority.Normal;

                try
                {
                    //calculate the outputs
                    lock (_processBlockList)
                    {
                        for (int i = 0; i < _processBlockList.Count; i++)
                        {
                            // Each block is told an interval has passed; a block that throws stops
                            // the rest of that pass, which is logged.
                            _processBlockList[i]?.ProcessTimeInterval();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(this.GetType(), "Error evaluating process control blocks", ex, nameof(ProcessControlLoop));
                }

                settingCheckCounter++;
                // Settings are checked about every 21 ticks, roughly every 2.1 s.
                if (settingCheckCounter > 20)
                {
                    try
                    {
                        CheckSettingsMatchRunning();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogService.Error(this.GetType(), "Error updating ProcessControl block settings", ex, nameof(ProcessControlLoop));
                    }

                    settingCheckCounter = 0;
                }
            }
        }
        #endregion Private Methods

        #region Private Members
        private readonly Thread _processControlThread;
        private readonly TagStore _tagStore;
        private readonly List<ProcessBlock> _processBlockList = new();
        private bool _runThread;
        private bool _disposed;
        private readonly ProcessControlSettings _processControlSettings;
        private readonly SettingsBase _settings;
        private readonly IDisposable _tagStoreObserverUnsubscriber;

        private sealed class ProcessBlockFunctionCreatorData
        {
            public Type ClassType { get; set; } = null!;
            public ProcessFunctionTypes ProcessFunctionType { get; set; }
            public ConstructorInfo Constructor { get; set; } = null!;
        }
        #endregion Private Members
    }
}
