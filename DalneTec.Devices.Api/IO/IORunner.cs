/*
 * Builds and starts the IO server from the IO manager settings, returning null if setup fails. A
 * ModuleManager is initialised first. Each configured module is then created, connected if
 * enabled, configured and registered, and its unique id is written back into the settings. Next,
 * each pair setting whose interface is Modbus or a registered module becomes an IOPair, with a
 * default tag created when the store lacks one. The pairs go to a new IOServer, together with an
 * optional Modbus client or server chosen by the Modbus type, before the server is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.IOModules;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Modbus;
using DalneTec.Tags;

namespace DalneTec.Devices.Api.IO;

/// <summary>
/// Class for starting IO devices
/// </summary>
/// <remarks>
/// Creates, configures and starts all of the IO devices to be used and pairs their channels with tags
/// </remarks>
public static class IORunner
{
    /// <summary>
    /// Creates and starts hardware devices as per the configuration in local settings and pairs them with IO
    /// </summary>
    /// <param name="isEmulated">Flag to indicate whether the modules are running in emulated mode</param>
    /// <param name="tagStore">Tag Store</param>
    /// <param name="settings">Local device settings</param>
    /// <returns>IO server service</returns>
    public static IOServer Run(bool isEmulated, TagStore tagStore, SettingsBase settings)
    {
        // Any exception escaping the steps below is logged and turned into a null return, so
        // callers must check the result before using it.
        try
        {
            var moduleStartTasks = new List<Task>();
            var moduleManager = new ModuleManager { IsEmulated = isEmulated };
            var error = moduleManager.Initialise();

            // A failed initialisation stops everything before any module or pair is created.
            if (error.Failed)
            {
                ErrorLogService.Error(typeof(IORunner), error.FullDescription, nameof(Run));
                return null;
            }

            // Create IO devices
            var ioSettings = settings.IOManagerSettings;
            foreach (var module in ioSettings.Modules)
            {
                // The stored integer type is cast to ModuleType; a null result means no details
                // exist for that type, so the module is logged and skipped.
                var details = ModuleManager.ModuleTypeToDetails((ModuleType)module.Type);
                if (details == null)
                {
                    ErrorLogService.Error(typeof(IORunner), $"Unable to create module details (Type: {module.Type})", nameof(Run));
                    continue;
                }

                // Settings are copied into the details before CreateModule so the module is built
                // with its configured parameters.
                details.CopyFromSettings(module);
                var ioModule = ModuleManager.CreateModule(details);
                if (ioModule == null)
                {
                    ErrorLogService.Error(typeof(IORunner), $"Unable to create module ({details})", nameof(Run));
                    continue;
                }

                // Let the module know that it should be enabled or not
                ioModule.IsEnabled = module.IsEnabled;
                // Disabled modules are not connected but are still configured and added to the
                // manager, so pairs that refer to them are still created.
                if (ioModule.IsEnabled)
                    ioModule.Connect();

                // Digital output inversion is applied only to modules that have digital outputs.
                if (ioModule.DOCount > 0)
                    ioModule.InvertDigitalOutputs = module.DigitalOutState;

                // CreateRange returns null for an unknown range code, and that null is what gets
                // passed to SetAnalogueOutputRange.
                if (ioModule.CanSetAORange)
                    ioModule.SetAnalogueOutputRange(CreateRange(module.AnalogueIoRange));

                // The id is written back only when registration succeeds; pairs are later matched
                // against the UniqueId of registered modules.
                if (moduleManager.AddModule(ioModule).Succeeded)
                    module.ModuleID = ioModule.UniqueId;
            }

            // Wait for each device to fully start
            var isReady = false;
            while (!isReady)
            {
                isReady = true;
                foreach (var t in moduleStartTasks)
                {
                    isReady &= t.IsCompleted;
                }
            }

            // Create IO pair settings;
            var ioPairs = new List<IOPair>(Math.Max(1, ioSettings.Pairs.Count));
            foreach (var pairSettings in ioSettings.Pairs)
            {
                // No module - EXIT
                if ((pairSettings.InterfaceId != IOPair.ModbusId) && (moduleManager.Modules.FirstOrDefault(m => m.UniqueId == pairSettings.InterfaceId) == null))
                    continue;

                TagId tagId;
                Tag tag;

                // Retrieve the tag that this pair is associated with and create if necessary
                try
                {
                    // A malformed tag id throws here and is caught by the outer catch below,
                    // skipping only this pair; a tag missing from the store leaves tag null for
                    // the ??= fallbacks.
                    tagId = TagId.TagIdFromString(pairSettings.TagId);
                    tag = tagStore.GetTag(tagId);

                    // Pairs whose DataType is neither digital nor analogue are skipped without any
                    // log entry.
                    if (pairSettings.DataType == (int)DataType.Digital)
                    {
                        // Create tag (if it doesn't already exist in the tag store
                        tag ??= new Tag(tagId, string.Empty, typeof(bool), false, false, true, TagState.Good, TagAccess.ReadWrite, TagUserLevel.Customer,
                                        TagStatus.DataTag, false, true);

                        // Create pair...
                        try
                        {
                            // The IOPair constructor throws if the tag's data type is unsupported
                            // or its access level conflicts with the direction; catching here
                            // keeps one bad pair from stopping the rest.
                            var pair = new IOPair(tag, pairSettings.InterfaceId, pairSettings.ChannelId, (Direction)pairSettings.Direction,
                                                  pairSettings.ValueScale, pairSettings.DigitalInvert);
                            ioPairs.Add(pair);
                            ErrorLogService.Debug(typeof(IORunner), pair.ToString(), nameof(Run));
                        }
                        catch (Exception e)
                        {
                            ErrorLogService.Error(typeof(IORunner), $"Error adding {nameof(IOPair)}", e, nameof(Run));
                        }
                    }
                    else if (pairSettings.DataType == (int)DataType.Analogue)
                    {
                        // A newly created analogue tag starts at 0 and takes the pair's scaling
                        // minimum and maximum as its own limits.
                        tag ??= new Tag(tagId, string.Empty, typeof(double), 0.0d, pairSettings.ScalingMinimum, pairSettings.ScalingMaximum, TagState.Good,
                                        TagAccess.ReadWrite, TagUserLevel.Customer, TagStatus.DataTag, false, true);

                        try
                        {
                            // This constructor also throws when the units are not among those
                            // listed for the unit type.
                            var pair = new IOPair(tag, pairSettings.InterfaceId, pairSettings.ChannelId, (Direction)pairSettings.Direction, pairSettings.ScalingMinimum,
                                                  pairSettings.ScalingMaximum, (UnitType)pairSettings.UnitType, pairSettings.Units, pairSettings.ValueScale);
                            ioPairs.Add(pair);
                            ErrorLogService.Debug(typeof(IORunner), pair.ToString(), nameof(Run));
                        }
                        catch (Exception e)
                        {
                            ErrorLogService.Error(typeof(IORunner), $"Error adding {nameof(IOPair)}", e, nameof(Run));
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLogService.Error(typeof(IORunner), "Error when getting TagIdFromString", e, nameof(Run));
                }
            }

            // Create the server
            var ioServer = new IOServer(tagStore, moduleManager);
            // Pairs are set before the Modbus link is attached and the server is started.
            ioServer.SetPairs(ioPairs);

            IModbusSynchronisation modbusSynchronisation = null;
            var modbusSettings = ioSettings.Modbus;

            // Type 0 needs no Modbus link, 1 makes a client and 2 a server; any other value also
            // leaves the link null.
            switch (modbusSettings.ModbusType)
            {
                case 0:
                    // Not required
                    break;
                case 1: // Client
                    var client = new ModbusClient();
                    // IPAddress.Parse throws on an invalid address, which the outer catch turns
                    // into a null return for the whole setup.
                    client.Connect(IPAddress.Parse(modbusSettings.ServerAddress), 1500);
                    modbusSynchronisation = client;
                    break;
                case 2: // Server
                    var registerMap = new Dictionary<ushort, RegisterEntry>();
                    // Only pairs on the Modbus interface get registers, with ChannelId as the
                    // address cast to ushort, so channel 70000 becomes 4464. Two pairs with the
                    // same address make Dictionary.Add throw, which aborts the whole setup.
                    foreach (var pair in ioPairs.Where(p => p.InterfaceId == IOPair.ModbusId))
                    {
                        registerMap.Add((ushort)pair.ChannelId, new RegisterEntry((ushort)pair.ChannelId, 0, pair.TagId.ToString()));
                    }
                    modbusSynchronisation = new ModbusServer(registerMap);
                    break;
            }

            // Null is passed when no Modbus link is configured.
            ioServer.SetModbus(modbusSynchronisation);
            ioServer.Start();
            return ioServer;
        }
        catch (Exception e)
        {
            ErrorLogService.Error(typeof(IORunner), "Unable to set up IO Server", e, nameof(Run));
            return null;
        }
    }

    /// <summary>
    /// Creates an <see cref="AnalogueRange"/> as specified in I/O Manager settings
    /// </summary>
    /// <param name="rangeCode">Analogue range code</param>
    /// <returns>Created analogue range</returns>
    public static AnalogueRange CreateRange(int rangeCode)
    {
        // Maps the stored range code to its analogue range: 0 gives 0 to 10 V, 1 gives 4 to 20 mA
        // and 2 gives 0 to 20 mA. Any other code yields null.
        switch (rangeCode)
        {
            case 0: // srLOW10
                return new AnalogueRange(0, 10, "V");
            case 1: // srHIGH20
                return new AnalogueRange(4, 20, "mA");
            case 2: // srLOW20
                return new AnalogueRange(0, 20, "mA");
            default:
                return null;
        }
    }
}
