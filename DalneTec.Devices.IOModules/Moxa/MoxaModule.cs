/*
 * Wraps a Moxa communications link as an IIOModule. Connect reads the firmware version and
 * analogue ranges from the link. Every read or write goes through Call, which checks the channel
 * count and the connection before invoking the link, then turns its integer result into a
 * ModuleError by comparing it with the link's own Ok and TimeOut values. Connect must succeed
 * before any channel call, since IsConnected gates them all.
 */
using System;
using System.Linq;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Resources;

namespace DalneTec.Devices.IOModules.Moxa;

/// <summary>
/// A Moxa ioLogik module reached through its own communications link.
/// </summary>
public class MoxaModule : MoxaModuleBase, IIOModule
{
    private readonly ChannelCount _channelCount;

    public MoxaModule(IMoxaCommunications communications, ModuleType type, ChannelCount channelCount)
    {
        // Stored in the field inherited from the base class.
        _communications = communications;
        ModuleType = type;
        _channelCount = channelCount;
    }

    /// <summary>
    /// Built from type and Address, so two modules of one type at one address get the same id and
    /// AddModule refuses the second.
    /// </summary>
    public string UniqueId => $"{ModuleType}_{Address}";

    public ModuleType ModuleType { get; }

    public bool IsReadStatus { get; set; }

    public bool IsWriteStatus { get; set; }

    public int DICount => _channelCount.DigitalInputs;

    public int DOCount => _channelCount.DigitalOutputs;

    public int AICount => _channelCount.AnalogueInputs;

    public int AOCount => _channelCount.AnalogueOutputs;

    public ModuleError Connect()
    {
        var result = _communications.Connect();
        // On failure, IsConnected, the firmware version and the ranges keep their earlier values.
        if (result != _communications.Ok)
        {
            return Failure(result, StringResources.Unable_to_connect_to_module);
        }

        FirmwareVersion = _communications.FirmwareVersion;
        AIRange = AnalogueIO.ToRange(_communications.AIRange);
        AORange = AnalogueIO.ToRange(_communications.AORange);
        IsConnected = true;
        return ModuleError.CreateSuccess(nameof(MoxaModule));
    }

    public ModuleError Disconnect()
    {
        // Cleared before calling the link, so the module counts as disconnected even when
        // disconnecting fails.
        IsConnected = false;
        var result = _communications.Disconnect();
        return result == _communications.Ok
            ? ModuleError.CreateSuccess(nameof(MoxaModule))
            : Failure(result, StringResources.Unable_to_disconnect_from_module);
    }

    public ModuleResponse<bool> CheckConnection()
    {
        if (!IsConnected)
        {
            return new ModuleResponse<bool>(false, nameof(MoxaModule), ModuleError.Error.Failure,
                StringResources.Unable_to_read_connection_status, StringResources.There_is_no_connection);
        }

        // The value is what the link reports, wrapped in a success even when that value is false.
        return new ModuleResponse<bool>(_communications.CheckConnection(), ModuleError.CreateSuccess(nameof(MoxaModule)));
    }

    public ModuleResponse<bool[]> GetDigitalInputs()
    {
        // The buffer is sized from the type's counts. With zero inputs Call refuses, and the empty
        // array comes back together with the error.
        var states = new bool[DICount];
        var error = Call(DICount, StringResources.The_module_has_no_digital_inputs, StringResources.Unable_to_get_digital_inputs,
            () => _communications.GetDigitalInputs(ref states));
        return new ModuleResponse<bool[]>(states, error);
    }

    public ModuleResponse<double[]> GetAnalogueInputs()
    {
        var values = new double[AICount];
        var error = Call(AICount, StringResources.The_module_has_no_analogue_inputs, StringResources.Unable_to_read_the_analogue_inputs,
            () => _communications.GetAnalogueInputs(ref values));
        return new ModuleResponse<double[]>(values, error);
    }

    public ModuleError SetDigitalOutputs(bool[] states, bool validate = false)
    {
        // Each state is XORed with InvertDigitalOutputs, so with inversion on, true is sent as
        // false.
        var outputs = states.Select(s => s != InvertDigitalOutputs).ToArray();
        var error = Call(DOCount, StringResources.The_module_has_no_digital_outputs, StringResources.Unable_to_set_digital_outputs,
            () => _communications.SetDigitalOutputs(outputs));
        // Validation reads the outputs back and compares them with the values sent, which are
        // already inverted. A failed read or a mismatch gives a Warning, which Failed does not
        // count.
        if (error.Succeeded && validate)
        {
            var current = new bool[outputs.Length];
            if (_communications.GetDigitalOutputStates(ref current) != _communications.Ok || !current.SequenceEqual(outputs))
            {
                return new ModuleError(nameof(MoxaModule), ModuleError.Error.Warning, StringResources.Unable_to_set_digital_outputs);
            }
        }
        return error;
    }

    public ModuleError SetAnalogueOutputs(double[] values)
    {
        return Call(AOCount, StringResources.The_module_has_no_analogue_outputs, StringResources.Unable_to_set_analogue_outputs,
            () => _communications.SetAnalogueOutputs(values));
    }

    public ModuleError SetAnalogueOutputRange(AnalogueRange range)
    {
        // A null range, or one for which ToCode gives a negative code, is refused before the
        // module is touched.
        var code = range == null ? -1 : AnalogueIO.ToCode(range);
        if (code < 0)
        {
            return new ModuleError(nameof(MoxaModule), ModuleError.Error.InvalidOperation, StringResources.Invalid_range);
        }

        var error = Call(AOCount, StringResources.The_module_has_no_analogue_outputs, StringResources.Unable_to_set_analogue_output_range,
            () => _communications.SetAnalogueOutputRange(Enumerable.Repeat(code, AOCount).ToArray()));
        if (error.Succeeded)
        {
            // AORange changes only after the module has accepted the new range.
            AORange = range;
        }
        return error;
    }

    private ModuleError Call(int count, string noChannels, string description, Func<int> call)
    {
        // Checks run in this order: a type with no channels of the kind is InvalidOperation, while
        // a missing connection is Failure.
        if (count <= 0)
        {
            return new ModuleError(nameof(MoxaModule), ModuleError.Error.InvalidOperation, noChannels);
        }

        if (!IsConnected)
        {
            return new ModuleError(nameof(MoxaModule), ModuleError.Error.Failure, description, StringResources.There_is_no_connection);
        }

        var result = call();
        return result == _communications.Ok ? ModuleError.CreateSuccess(nameof(MoxaModule)) : Failure(result, description);
    }

    private ModuleError Failure(int result, string description)
    {
        // A timeout code maps to TimeOut; any other code becomes Failure with the raw number in
        // the extended text.
        return result == _communications.TimeOut
            ? new ModuleError(nameof(MoxaModule), ModuleError.Error.TimeOut, description, StringResources.Time_out_error)
            : new ModuleError(nameof(MoxaModule), ModuleError.Error.Failure, description, $"{StringResources.Unrecognised_error_code} ({result})");
    }
}
