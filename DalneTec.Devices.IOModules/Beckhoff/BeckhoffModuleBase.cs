/*
 * Shared base for Beckhoff modules that all drive their I/O through one IBeckhoffCommunications
 * link. Connect connects the link and logs in with a fixed partner and device id, unless the link
 * is already connected, and then takes the firmware version from it. Disconnect writes zeroed
 * outputs before closing the link. CheckConnection checks this module's own flag before asking the
 * link. Results are returned as ModuleError or ModuleResponse values rather than thrown. The pin
 * layout is copied at construction and handed out only as copies, and both analogue ranges default
 * to 0 to 20 mA.
 */
using System;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Resources;

namespace DalneTec.Devices.IOModules.Beckhoff;

public abstract class BeckhoffModuleBase
{
    public string Name { get; set; }

    public string Address => _communications.IpAddress.ToString();

    public bool InvertDigitalOutputs { get; set; }

    public bool IsEnabled { get; set; } = true;

    public bool CanSetAIRange => true;

    public AnalogueRange AIRange { get; protected set; } = new(0.0, 20.0, StringResources.mA);

    public bool CanSetAORange => true;

    public AnalogueRange AORange { get; protected set; } = new(0.0, 20.0, StringResources.mA);

    public Version FirmwareVersion { get; protected set; }

    public bool IsConnected { get; protected set; }

    public int StartPin => _startPin;

    /// <summary>
    /// Returns a copy so callers cannot change the module's layout; it is null when the constructor
    /// was given null.
    /// </summary>
    public bool[] IsPinAvailable => _isPinAvailable?.Clone() as bool[];

    public int[] PinIndices => _pinIndices?.Clone() as int[];

    protected readonly IBeckhoffCommunications _communications;

    protected readonly int _startPin;

    protected readonly bool[] _isPinAvailable;

    protected readonly int[] _pinIndices;

    /// <summary>
    /// The arrays are copied so later changes to the caller's arrays do not affect this module.
    /// </summary>
    protected BeckhoffModuleBase(IBeckhoffCommunications communications, int startPin, bool[] isPinAvailable, int[] pinIndices)
    {
        _communications = communications;
        _startPin = startPin;

        if (isPinAvailable != null)
        {
            _isPinAvailable = new bool[isPinAvailable.Length];
            Array.Copy(isPinAvailable, _isPinAvailable, isPinAvailable.Length);
        }

        if (pinIndices != null)
        {
            _pinIndices = new int[pinIndices.Length];
            Array.Copy(pinIndices, _pinIndices, pinIndices.Length);
        }
    }

    public ModuleError Connect()
    {
        try
        {
            // An already connected link is treated as ready: no second connect or log-in is sent,
            // and only this module's flag and firmware version are updated.
            if (_communications.IsConnected)
            {
                IsConnected = true;
                FirmwareVersion = _communications.FirmwareVersion;
                return ModuleError.CreateSuccess(nameof(BeckhoffModuleBase));
            }

            bool success = _communications.Connect();

            if (!success)
            {
                return new ModuleError(nameof(BeckhoffModuleBase), ModuleError.Error.Failure,
                    StringResources.Unable_to_connect_to_module, _communications.LastError);
            }

            // Only a null result is checked here, since LogIn returns null on failure; the
            // returned module list itself is not used.
            var info = _communications.LogIn(0x1000, 1);
            if (info == null)
            {
                return new ModuleError(nameof(BeckhoffModuleBase), ModuleError.Error.Failure,
                    StringResources.Unable_to_connect_to_module, _communications.LastError);
            }

            FirmwareVersion = _communications.FirmwareVersion;
            IsConnected = true;

            return ModuleError.CreateSuccess(nameof(BeckhoffModuleBase));
        }
        catch (Exception ex)
        {
            return new ModuleError(nameof(BeckhoffModuleBase), ModuleError.Error.Failure,
                StringResources.Unable_to_connect_to_module, ex.Message);
        }
    }

    public ModuleError Disconnect()
    {
        try
        {
            if (!_communications.IsConnected)
            {
                IsConnected = false;
                return ModuleError.CreateSuccess(nameof(BeckhoffModuleBase));
            }

            // Outputs are driven to zero before closing and the exchange result is ignored; the
            // Ethernet link sends this only while logged in.
            _communications.InputOutput(new short[16], new short[16], out _, out _);

            bool result = _communications.Disconnect();

            if (!result)
            {
                return new ModuleError(nameof(BeckhoffModuleBase), ModuleError.Error.Failure,
                    StringResources.Unable_to_disconnect_from_module, _communications.LastError);
            }

            IsConnected = false;

            return ModuleError.CreateSuccess(nameof(BeckhoffModuleBase));
        }
        catch (Exception ex)
        {
            return new ModuleError(nameof(BeckhoffModuleBase), ModuleError.Error.Failure, StringResources.Unable_to_disconnect_from_module, ex.Message);
        }
    }

    public ModuleResponse<bool> CheckConnection()
    {
        try
        {
            // Tests this module's own flag first, so a module that never connected reports failure
            // without touching the link.
            if (!IsConnected)
            {
                return new ModuleResponse<bool>(false, nameof(BeckhoffModuleBase), ModuleError.Error.Failure,
                    StringResources.Unable_to_read_connection_status, StringResources.There_is_no_connection);
            }

            bool result = _communications.CheckConnection();
            // A false answer from the link is still wrapped with a success error; the response
            // value carries the connection state.
            return new ModuleResponse<bool>(result, ModuleError.CreateSuccess(nameof(BeckhoffModuleBase)));
        }
        catch (Exception ex)
        {
            return new ModuleResponse<bool>(false, nameof(BeckhoffModuleBase), ModuleError.Error.Failure,
                StringResources.Unable_to_read_connection_status, ex.Message);
        }
    }

    public ModuleError SetAnalogueOutputRange(AnalogueRange range)
    {
        // The comparison is exact and case-sensitive, so for example "MA" is rejected; the range
        // bounds are not checked.
        if (range.Units != "mA")
        {
            return new ModuleError(nameof(BeckhoffModuleBase), ModuleError.Error.InvalidOperation, StringResources.Unable_to_set_the_analogue_output);
        }

        // The same range is applied to inputs and outputs alike.
        AIRange = range;
        AORange = range;

        return ModuleError.CreateSuccess(nameof(BeckhoffModuleBase), true);
    }
}
