/*
 * Turns module details into module objects, keeps the list of added modules, and lists network
 * adaptors and the Beckhoff couplers that answer a search. On a real manager Initialise should run
 * first, because GetBeckhoffModules needs the adaptor it picks and SetNetworkAdaptor indexes the
 * list it stores. CreateModule for Beckhoff types and GetBeckhoffIOModules both go through
 * GetBeckhoffLink, which keeps one link per address and emulation flag in a static dictionary, so
 * every manager in the process shares those links. Results come back as ModuleError or
 * ModuleResponse values, and GetNetworkAdaptors and GetBeckhoffModules turn exceptions into
 * failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using DalneTec.Devices.IOModules.Beckhoff;
using DalneTec.Devices.IOModules.EmulationData;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Moxa;
using DalneTec.Devices.IOModules.Resources;

namespace DalneTec.Devices.IOModules;

/// <summary>
/// Creates modules from their details, holds the modules in use and finds modules on the network.
/// Beckhoff terminals at one address share the communications link of their coupler.
/// </summary>
public class ModuleManager
{
    /// <summary>
    /// Static and guarded by a lock on itself. The key joins address and emulation flag, so a real
    /// link and an emulated link to one address stay separate. Links are added here and never
    /// removed.
    /// </summary>
    private static readonly Dictionary<string, IBeckhoffCommunications> _beckhoffLinks = new();

    /// <summary>
    /// Starts empty, so SetNetworkAdaptor refuses every index until Initialise has filled it.
    /// </summary>
    private List<NetworkAdaptorDetails> _networkAdaptors = new();

    /// <summary>
    /// Null until Initialise finds an adaptor, and GetBeckhoffModules refuses to search while it is
    /// null.
    /// </summary>
    private NetworkAdaptorDetails _networkAdaptor;

    public bool IsEmulated { get; set; }

    public bool IsInitialised { get; private set; }

    /// <summary>
    /// Every module added, enabled or not.
    /// </summary>
    public List<IIOModule> AllModules { get; } = new();

    /// <summary>
    /// The enabled modules.
    /// </summary>
    public IEnumerable<IIOModule> Modules => AllModules.Where(m => m.IsEnabled);

    /// <summary>
    /// Lists the network adaptors to search modules on; an emulated manager needs none.
    /// </summary>
    public ModuleError Initialise()
    {
        // An emulated manager skips the adaptor search and leaves the adaptor null, so it cannot
        // search for couplers.
        if (IsEmulated)
        {
            IsInitialised = true;
            return ModuleError.CreateSuccess(nameof(ModuleManager));
        }

        var response = GetNetworkAdaptors();
        // Failed also covers the case where no IPv4 adaptor is up, so initialising on a machine
        // without one fails.
        if (response.Failed)
        {
            return new ModuleError(nameof(ModuleManager), response.ErrorCode, StringResources.Unable_to_initialise_ethernet, response.Description);
        }

        _networkAdaptors = response.Value;
        // The first adaptor found becomes the active one. SetNetworkAdaptor can later choose
        // another by its index in this list.
        _networkAdaptor = _networkAdaptors.FirstOrDefault();
        IsInitialised = true;
        return ModuleError.CreateSuccess(nameof(ModuleManager));
    }

    public ModuleError AddModule(IIOModule module)
    {
        // Modules are matched by UniqueId rather than by reference, so a second object for the
        // same type and address is refused.
        if (AllModules.Any(m => m.UniqueId == module.UniqueId))
        {
            return new ModuleError(nameof(ModuleManager), ModuleError.Error.InvalidOperation, StringResources.Unable_to_add_module,
                StringResources.The_module_is_already_present);
        }

        AllModules.Add(module);
        return ModuleError.CreateSuccess(nameof(ModuleManager));
    }

    public ModuleError RemoveModule(IIOModule module)
    {
        // List.Remove uses the module's Equals rather than UniqueId, so an object equal to none in
        // the list is reported as not present.
        return AllModules.Remove(module)
            ? ModuleError.CreateSuccess(nameof(ModuleManager))
            : new ModuleError(nameof(ModuleManager), ModuleError.Error.InvalidOperation, StringResources.Unable_to_remove_module,
                StringResources.The_module_is_not_present);
    }

    public IIOModule GetModule(string uniqueId) => AllModules.FirstOrDefault(m => m.UniqueId == uniqueId);

    public ModuleResponse<List<NetworkAdaptorDetails>> GetNetworkAdaptors()
    {
        try
        {
            // Only interfaces that are up, and only their IPv4 unicast addresses, are taken. An
            // interface with two such addresses gives two entries with the same name.
            var adaptors = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => new NetworkAdaptorDetails { Name = n.Name, IpAddress = a.Address }))
                .ToList();
            // An empty result counts as a failure, but the empty list is still returned as the
            // value.
            return adaptors.Count == 0
                ? new ModuleResponse<List<NetworkAdaptorDetails>>(adaptors, nameof(ModuleManager), ModuleError.Error.Failure,
                    StringResources.No_network_adaptors_were_detected)
                : ModuleResponse<List<NetworkAdaptorDetails>>.CreateSuccess(adaptors, nameof(ModuleManager));
        }
        catch (Exception e)
        {
            return new ModuleResponse<List<NetworkAdaptorDetails>>(new List<NetworkAdaptorDetails>(), nameof(ModuleManager),
                ModuleError.Error.Failure, StringResources.Unable_to_list_network_adaptors, e.Message);
        }
    }

    public ModuleError SetNetworkAdaptor(int index)
    {
        // Valid indices run from 0 to the adaptor count minus one; anything else leaves the active
        // adaptor unchanged.
        if (index < 0 || index >= _networkAdaptors.Count)
        {
            return new ModuleError(nameof(ModuleManager), ModuleError.Error.InvalidOperation, StringResources.Unable_to_set_active_network_adaptor);
        }

        _networkAdaptor = _networkAdaptors[index];
        return ModuleError.CreateSuccess(nameof(ModuleManager));
    }

    /// <summary>
    /// Moxa modules are not found by search; they are added by their address.
    /// </summary>
    public ModuleResponse<List<MoxaModuleDetails>> GetMoxaModules()
    {
        // Always returns InvalidOperation with an empty list, so Moxa modules have to be created
        // from their details.
        return new ModuleResponse<List<MoxaModuleDetails>>(new List<MoxaModuleDetails>(), nameof(ModuleManager),
            ModuleError.Error.InvalidOperation, StringResources.Unable_to_list_modules);
    }

    /// <summary>
    /// Broadcasts a search on the selected network adaptor and lists the couplers that answer.
    /// </summary>
    public ModuleResponse<List<BeckhoffModuleDetails>> GetBeckhoffModules()
    {
        // Searching needs the adaptor chosen by Initialise, and an emulated manager never
        // broadcasts.
        if (_networkAdaptor == null || IsEmulated)
        {
            return new ModuleResponse<List<BeckhoffModuleDetails>>(new List<BeckhoffModuleDetails>(), nameof(ModuleManager),
                ModuleError.Error.InvalidOperation, StringResources.Unable_to_list_modules);
        }

        try
        {
            // The finder is bound to the active adaptor's address and started with int.MaxValue.
            // The loop then polls every 100 ms until the finder stops by itself, blocking the
            // calling thread the whole time.
            using var finder = new ModuleFinder(_networkAdaptor.IpAddress);
            finder.Start(int.MaxValue);
            while (finder.IsRunning)
            {
                Thread.Sleep(100);
            }

            // Every device that answers is taken to be a CX9001 and named after that type.
            var modules = finder.Devices.Select(d => new BeckhoffModuleDetails
            {
                Type = ModuleType.CX9001,
                Name = ModuleType.CX9001.ToString(),
                IpAddress = d.IpAddress
            }).ToList();
            return modules.Count == 0
                ? new ModuleResponse<List<BeckhoffModuleDetails>>(modules, nameof(ModuleManager), ModuleError.Error.Failure,
                    StringResources.No_modules_were_detected)
                : ModuleResponse<List<BeckhoffModuleDetails>>.CreateSuccess(modules, nameof(ModuleManager));
        }
        catch (Exception e)
        {
            return new ModuleResponse<List<BeckhoffModuleDetails>>(new List<BeckhoffModuleDetails>(), nameof(ModuleManager),
                ModuleError.Error.Failure, StringResources.Unable_to_list_modules, e.Message);
        }
    }

    /// <summary>
    /// Logs in to the coupler at the address and lists its terminals.
    /// </summary>
    public ModuleResponse<List<BeckhoffModuleDetails>> GetBeckhoffIOModules(IPAddress address, bool isEmulated = false)
    {
        // Emulation is used if either the argument or the manager asks for it, so an emulated
        // manager never reaches real hardware here.
        var link = GetBeckhoffLink(address, isEmulated || IsEmulated);
        // A link already connected for another module is reused. LogIn runs only once a connection
        // exists, and both a failed connect and a null LogIn result give the failure carrying the
        // link's last error.
        var modules = link.IsConnected || link.Connect() ? link.LogIn(0x1000, 1) : null;
        return modules == null
            ? new ModuleResponse<List<BeckhoffModuleDetails>>(new List<BeckhoffModuleDetails>(), nameof(ModuleManager),
                ModuleError.Error.Failure, StringResources.Unable_to_list_modules, link.LastError)
            : ModuleResponse<List<BeckhoffModuleDetails>>.CreateSuccess(modules, nameof(ModuleManager));
    }

    public static IModuleDetails ModuleTypeToDetails(ModuleType type)
    {
        // The three E types map to Moxa details, and CX9001 plus the four EL types map to Beckhoff
        // details, each named after its type and without an address; any other value gives null.
        switch (type)
        {
            case ModuleType.E1214:
            case ModuleType.E1240:
            case ModuleType.E1241:
                return new MoxaModuleDetails { Type = type, Name = type.ToString() };
            case ModuleType.CX9001:
            case ModuleType.EL1004:
            case ModuleType.EL2624:
            case ModuleType.EL3112:
            case ModuleType.EL4014:
                return new BeckhoffModuleDetails { Type = type, Name = type.ToString() };
            default:
                return null;
        }
    }

    /// <summary>
    /// Creates the module the details describe, emulated or real; null for an unknown type.
    /// </summary>
    public static IIOModule CreateModule(IModuleDetails details)
    {
        // Counts are read before the switch. CX9001 takes none, and its count would be all zeros
        // anyway.
        var count = details.GetChannelCount();
        IIOModule module;
        switch (details.Type)
        {
            case ModuleType.E1214:
            case ModuleType.E1240:
            case ModuleType.E1241:
                // For details that are not MoxaModuleDetails this is null, so the range code falls
                // back to 0 and the password to null.
                var moxa = details as MoxaModuleDetails;
                // An emulated Moxa always gets 8 analogue and 6 digital input generators whatever
                // its type, centred on the range that the stored code, or 0, maps to.
                IMoxaCommunications communications = details.IsEmulated
                    ? new MoxaEmulatedCommunications(CreateAnalogueGenerator(8, AnalogueIO.ToRange(moxa?.AnalogueIoRange ?? 0)),
                        new DigitalInputsGenerator { Count = 6 }, moxa?.AnalogueIoRange ?? 0)
                    : new MoxaEthernetCommunications();
                // A null address becomes IPAddress.Any instead of throwing.
                communications.IpAddress = details.IpAddress ?? IPAddress.Any;
                module = new MoxaModule(communications, details.Type, count) { LoginPassword = moxa?.LoginPassword };
                break;
            case ModuleType.CX9001:
                // The coupler and its terminals receive the same shared link whenever address and
                // emulation flag match.
                module = new CX9001(GetBeckhoffLink(details.IpAddress ?? IPAddress.Any, details.IsEmulated));
                break;
            case ModuleType.EL1004:
            case ModuleType.EL2624:
            case ModuleType.EL3112:
            case ModuleType.EL4014:
                var beckhoff = details as BeckhoffModuleDetails;
                // Pin layout comes from Beckhoff details; any other details give start pin 0 and
                // null pin arrays.
                module = new BeckhoffModule(GetBeckhoffLink(details.IpAddress ?? IPAddress.Any, details.IsEmulated), details.Type, count,
                    beckhoff?.StartPinIndex ?? 0, beckhoff?.IsPinAvailable, beckhoff?.PinIndices);
                break;
            default:
                return null;
        }

        // A null name falls back to the type name.
        module.Name = details.Name ?? details.Type.ToString();
        return module;
    }

    private static IBeckhoffCommunications GetBeckhoffLink(IPAddress address, bool isEmulated)
    {
        // The lock makes the look-up and the add a single step, so two threads asking for one key
        // get the same link.
        lock (_beckhoffLinks)
        {
            // The key is the address text, an underscore, and True or False.
            var key = $"{address}_{isEmulated}";
            if (!_beckhoffLinks.TryGetValue(key, out var link))
            {
                // Emulated raw inputs spread over 1 to 32767, the 0 to 20 mA span.
                link = isEmulated
                    ? new BeckhoffEmulatedCommunications(CreateAnalogueGenerator(8, new AnalogueRange(1, short.MaxValue, string.Empty)),
                        new DigitalInputsGenerator { Count = 8 })
                    : new BeckhoffEthernetCommunications();
                // The address is set only when the link is created; later calls with the same key
                // get the link as it stands.
                link.IpAddress = address;
                _beckhoffLinks.Add(key, link);
            }
            return link;
        }
    }

    private static AnalogueInputsGenerator CreateAnalogueGenerator(int count, AnalogueRange range)
    {
        var generator = new AnalogueInputsGenerator();
        // Each of the count channels starts at the range midpoint, and the second array holds half
        // the range. For 1 to 32767 these are 16384 and 16383; for 4 to 20 they are 12 and 8.
        generator.Initialise(Enumerable.Repeat((range.Minimum + range.Maximum) / 2, count).ToArray(),
            Enumerable.Repeat(range.Range / 2, count).ToArray());
        return generator;
    }
}
