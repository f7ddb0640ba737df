using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace DalneTec.Processors.ROIFunctions;

/// <summary>
/// Owns one runtime block per saved function entry, keyed by Id. Settings changes are serialized by
/// _settingsLock, and the block map is a concurrent dictionary updated outside that lock.
/// </summary>
public sealed class ROIFunctionService : IDisposable
{
    private readonly SettingsBase _settings;
    private readonly ROIFunctionSettings _roiFunctionSettings;
    private readonly ConcurrentDictionary<Guid, RoiFunctionBlock> _roiFunctionBlocks = new();
    private readonly object _settingsLock = new();
    private readonly Dictionary<ROIFunctionTypes, IRoiFunctionFactory> _factories;
    private bool _disposed;

    public ROIFunctionService(SettingsBase settingsBase, IEnumerable<IRoiFunctionFactory> factories)
    {
        ArgumentNullException.ThrowIfNull(settingsBase);
        ArgumentNullException.ThrowIfNull(factories);

        // Build factory lookup dictionary
        _factories = factories.ToDictionary(f => f.FunctionType);
        _settings = settingsBase;
        _roiFunctionSettings = _settings.ROIFunctionSettings;

        // Entries with no factory, or whose factory throws or returns null, are skipped but stay
        // in settings.
        InitializeFromSettings();
    }

    /// <summary>
    /// Initializes function blocks from current ROIFunctionSettings
    /// using the correct factory per FunctionType.
    /// </summary>
    private void InitializeFromSettings()
    {
        foreach (ROIFunctionBlockSettings config in _roiFunctionSettings.Functions)
        {
            if (TryCreateFunctionBlock(config, out RoiFunctionBlock? block))
            {
                // A duplicate Id in saved settings keeps the last block created and drops the
                // earlier one without disposing it.
                _roiFunctionBlocks[config.Id] = block!;
            }
        }
    }

    private bool TryCreateFunctionBlock(ROIFunctionBlockSettings config, out RoiFunctionBlock? block)
    {
        block = null;

        if (!_factories.TryGetValue(config.FunctionType, out IRoiFunctionFactory? factory))
        {
            ErrorLogService.Warn(GetType(), $"No factory registered for function type {config.FunctionType}", nameof(TryCreateFunctionBlock));
            return false;
        }

        try
        {
            block = factory.Create(config);
            // A factory that returns null counts as a failure, so callers never store a null
            // block.
            return block is not null;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), $"Failed to create function block for {config.FunctionType}", ex, nameof(TryCreateFunctionBlock));
            return false;
        }
    }

    /// <summary>
    /// Adds a new functionBlock to the settings and runtime collection.
    /// </summary>
    public bool AddFunction(ROIFunctionBlockSettings blockSettings)
    {
        ArgumentNullException.ThrowIfNull(blockSettings);

        // Fast exit if service has been disposed — avoids unnecessary work and settings writes.
        if (_disposed)
        {
            return false;
        }

        // This check only covers the runtime map; the settings list is checked again under the
        // lock below.
        if (_roiFunctionBlocks.ContainsKey(blockSettings.Id))
        {
            ErrorLogService.Warn(GetType(), $"Function with ID {blockSettings.Id} already exists", nameof(AddFunction));
            return false;
        }

        // Create (and any factory-level validation) outside the settings lock so the
        // settings list isn't polluted when creation fails (e.g. NullReferenceException
        // from a factory that relies on settings shape).
        if (!TryCreateFunctionBlock(blockSettings, out RoiFunctionBlock? functionBlock))
        {
            return false;
        }

        // Re-check under the settings lock to close the TOCTOU window against Dispose.
        lock (_settingsLock)
        {
            if (_disposed)
            {
                SafeDisposeBlock(functionBlock);
                return false;
            }

            if (_roiFunctionSettings.Functions.Any(f => f.Id == blockSettings.Id))
            {
                // Lost a TOCTOU race — another caller already set up this id.
                SafeDisposeBlock(functionBlock);
                return false;
            }

            _roiFunctionSettings.Functions.Add(blockSettings);
            // Assigning the settings object back to its owner is how the change is persisted.
            SaveNow();
        }

        // The block is published after the lock is released, so GetFunction can briefly miss an
        // entry that is already saved.
        _roiFunctionBlocks[blockSettings.Id] = functionBlock!;

        return true;
    }

    /// <summary>
    /// Removes a function by Id from both settings and runtime collection.
    /// </summary>
    /// <param name="id">The Id of the function block to remove.</param>
    public bool RemoveFunction(Guid id)
    {
        // Fast exit if service has been disposed — avoids unnecessary work.
        if (_disposed)
        {
            return false;
        }

        lock (_settingsLock)
        {
            // Re-check under the lock — Dispose could have run between
            // the fast-exit and the lock acquire.
            if (_disposed)
            {
                return false;
            }

            ROIFunctionBlockSettings? settingsToRemove = _roiFunctionSettings.Functions
                .FirstOrDefault(f => f.Id == id);

            if (settingsToRemove == null)
            {
                ErrorLogService.Warn(GetType(), $"Function with ID {id} not found", nameof(RemoveFunction));
                return false;
            }

            _roiFunctionSettings.Functions.Remove(settingsToRemove);
            SaveNow();
        }

        // Settings are removed first; a block missing from the map, for example because its
        // creation failed at startup, still counts as success.
        if (_roiFunctionBlocks.TryRemove(id, out RoiFunctionBlock? blockToRemove))
        {
            SafeDisposeBlock(blockToRemove);
        }

        return true;
    }

    /// <summary>
    /// Replace a function in both settings and runtime collection.
    /// Updates both the ROIFunctionSettings and ROIFunctionBlocks.
    /// </summary>
    /// <param name="id">The Id of the function to replace.</param>
    /// <param name="updated">The new function block to update.</param>
    public bool ReplaceFunction(Guid id, ROIFunctionBlockSettings updated)
    {
        ArgumentNullException.ThrowIfNull(updated);

        // Fast exit if service has been disposed — avoids unnecessary work and settings writes.
        if (_disposed)
        {
            return false;
        }

        // Ensure consistent ID, update both dictionary and block settings
        updated.Id = id;

        // Replace runtime instance migration.
        if (_roiFunctionBlocks.TryRemove(id, out RoiFunctionBlock? oldBlock))
        {
            SafeDisposeBlock(oldBlock);
        }

        // Create outside the settings lock — a factory failure shouldn't leave the
        // old settings entry removed.
        if (!TryCreateFunctionBlock(updated, out RoiFunctionBlock? replacementBlock))
        {
            // The old block was disposed above, so it is built again from its own settings.
            if (oldBlock is not null && TryCreateFunctionBlock(oldBlock.Settings, out RoiFunctionBlock? restoredBlock))
            {
                _roiFunctionBlocks[id] = restoredBlock!;
            }
            return false;
        }

        lock (_settingsLock)
        {
            if (_disposed)
            {
                SafeDisposeBlock(replacementBlock);
                return false;
            }

            // Replace settings entry
            var existingSettings = _roiFunctionSettings.Functions.FirstOrDefault(f => f.Id == id);
            if (existingSettings != null)
            {
                _roiFunctionSettings.Functions.Remove(existingSettings);

                if (existingSettings.FunctionType != updated.FunctionType)
                {
                    // Type mismatch could be intentional, but log it to make debugging easier
                    ErrorLogService.Warn(GetType(), $"Function type changed from {existingSettings.FunctionType} to {updated.FunctionType}.", nameof(ReplaceFunction));
                }
            }

            // Adds the entry even when no old entry had this Id, so replacing an unknown Id
            // behaves like an add.
            _roiFunctionSettings.Functions.Add(updated);
            SaveNow();
        }

        _roiFunctionBlocks[id] = replacementBlock!;

        return true;
    }

    /// <summary>
    /// Retrieves a function block by its Id.
    /// </summary>
    public RoiFunctionBlock? GetFunction(Guid id)
    {
        _roiFunctionBlocks.TryGetValue(id, out RoiFunctionBlock? block);
        return block;
    }

    /// <summary>
    /// Returns a read-only snapshot of all function blocks.
    /// </summary>
    public ReadOnlyCollection<RoiFunctionBlock> GetAllFunctions() =>
        new(_roiFunctionBlocks.Values.ToList());

    /// <summary>
    /// Exposes settings for external code that needs read access.
    /// </summary>
    public ROIFunctionSettings Settings => _roiFunctionSettings;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void SaveNow() => _settings.ROIFunctionSettings = _roiFunctionSettings;

    private static void SafeDisposeBlock(RoiFunctionBlock? block)
    {
        if (block is null)
        {
            return;
        }
        try
        {
            block.Dispose();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(typeof(ROIFunctionService), $"Error disposing function block {block.Settings?.Name}", ex, nameof(SafeDisposeBlock));
        }
    }

    /// <summary>
    /// Disposes the runtime blocks; the saved function list is left as it is.
    /// </summary>
    public void Dispose()
    {
        // Idempotent guard.
        if (_disposed)
        {
            return;
        }
        _disposed = true;

        // Snapshot the current blocks before we clear, so every block gets disposed even if
        // a single block's Dispose throws.
        RoiFunctionBlock[] snapshot = _roiFunctionBlocks.Values.ToArray();
        _roiFunctionBlocks.Clear();

        foreach (RoiFunctionBlock? blk in snapshot)
        {
            SafeDisposeBlock(blk);
        }
    }
}
