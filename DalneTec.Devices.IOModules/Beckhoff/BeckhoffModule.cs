/*
 * Reads and writes one terminal's channels through the coupler's shared communications link. Every
 * call goes through Exchange, which sends one full set of analogue and digital outputs and gets
 * back all inputs; reads resend the current outputs unchanged, and writes change only this
 * module's pins before sending. Pin maps a channel number to its position in those coupler-wide
 * arrays.
 */
using System;
using DalneTec.Devices.IOModules.Information;
using DalneTec.Devices.IOModules.Resources;

namespace DalneTec.Devices.IOModules.Beckhoff;

/// <summary>
/// A Beckhoff terminal behind a coupler. Its channels are pins of the coupler's single exchange,
/// so every read or write sends the coupler's current outputs and reads all of its inputs.
/// </summary>
public class BeckhoffModule : BeckhoffModuleBase, IIOModule
{
    /// <summary>
    /// Holds the four channel counts that size the arrays each Get call returns and limit how many
    /// values each Set call applies.
    /// </summary>
    private readonly ChannelCount _channelCount;

    public BeckhoffModule(IBeckhoffCommunications communications, ModuleType type, ChannelCount channelCount,
        int startPin, bool[] isPinAvailable, int[] pinIndices)
        : base(communications, startPin, isPinAvailable, pinIndices)
    {
        ModuleType = type;
        _channelCount = channelCount;
    }

    /// <summary>
    /// Address and StartPin keep two terminals of the same type on one coupler apart.
    /// </summary>
    public string UniqueId => $"{ModuleType}_{Address}_{StartPin}";

    public ModuleType ModuleType { get; }

    public bool IsReadStatus { get; set; }

    public bool IsWriteStatus { get; set; }

    public int DICount => _channelCount.DigitalInputs;

    public int DOCount => _channelCount.DigitalOutputs;

    public int AICount => _channelCount.AnalogueInputs;

    public int AOCount => _channelCount.AnalogueOutputs;

    /// <summary>
    /// Failure still returns a DICount-long array, all false, together with the error, because the
    /// loop only runs when the exchange succeeded.
    /// </summary>
    public ModuleResponse<bool[]> GetDigitalInputs()
    {
        var error = Exchange(_communications.AOCurrent, _communications.DOCurrent, out _, out var inputs);
        var values = new bool[DICount];
        for (var i = 0; error.Succeeded && i < values.Length; ++i)
        {
            values[i] = inputs[Pin(i)] != 0;
        }
        return new ModuleResponse<bool[]>(values, error);
    }

    /// <summary>
    /// For example raw 16384 gives 20 × 16384 / 32767 ≈ 10.0003 mA; the values are not clamped.
    /// </summary>
    public ModuleResponse<double[]> GetAnalogueInputs()
    {
        var error = Exchange(_communications.AOCurrent, _communications.DOCurrent, out var inputs, out _);
        var values = new double[AICount];
        for (var i = 0; error.Succeeded && i < values.Length; ++i)
        {
            // Raw 0 to short.MaxValue spans 0 to 20 mA.
            values[i] = 20.0 * inputs[Pin(i)] / short.MaxValue;
        }
        return new ModuleResponse<double[]>(values, error);
    }

    /// <summary>
    /// Extra states past DOCount are ignored, and pins not covered keep their current values. The
    /// != works as an exclusive or: with InvertDigitalOutputs set, true writes 0. Validation runs
    /// only after a successful exchange and compares DOCurrent with what was sent.
    /// </summary>
    public ModuleError SetDigitalOutputs(bool[] states, bool validate = false)
    {
        var outputs = _communications.DOCurrent;
        for (var i = 0; i < states.Length && i < DOCount; ++i)
        {
            outputs[Pin(i)] = (short)(states[i] != InvertDigitalOutputs ? 1 : 0);
        }

        var error = Exchange(_communications.AOCurrent, outputs, out _, out _);
        if (error.Succeeded && validate && !_communications.DOCurrent.AsSpan().SequenceEqual(outputs))
        {
            return new ModuleError(nameof(BeckhoffModule), ModuleError.Error.Warning, StringResources.Unable_to_set_digital_outputs);
        }
        return error;
    }

    /// <summary>
    /// Values are in mA and the digital outputs are resent unchanged. For example 10 mA gives
    /// 16383.5, which Math.Round takes to the even 16384; 25 mA clamps to 32767 and negatives clamp
    /// to 0.
    /// </summary>
    public ModuleError SetAnalogueOutputs(double[] values)
    {
        var outputs = _communications.AOCurrent;
        for (var i = 0; i < values.Length && i < AOCount; ++i)
        {
            outputs[Pin(i)] = (short)Math.Clamp(Math.Round(short.MaxValue * values[i] / 20.0), 0, short.MaxValue);
        }
        return Exchange(outputs, _communications.DOCurrent, out _, out _);
    }

    /// <summary>
    /// The place of channel i in the coupler's arrays.
    /// </summary>
    private int Pin(int i) => _pinIndices?[i] ?? i;

    /// <summary>
    /// The out arrays are set to null first, so on any failure callers get null inputs and must
    /// test the error before indexing. When not connected, nothing is sent.
    /// </summary>
    private ModuleError Exchange(short[] analogueOutputs, short[] digitalOutputs, out short[] analogueInputs, out short[] digitalInputs)
    {
        analogueInputs = null;
        digitalInputs = null;
        if (!IsConnected)
        {
            return new ModuleError(nameof(BeckhoffModule), ModuleError.Error.Failure, StringResources.There_is_no_connection);
        }

        // A null analogue input array counts as failure even if InputOutput reported success.
        if (!_communications.InputOutput(analogueOutputs, digitalOutputs, out analogueInputs, out digitalInputs) || analogueInputs == null)
        {
            return new ModuleError(nameof(BeckhoffModule), ModuleError.Error.Failure, StringResources.Unable_to_read_connection_status,
                _communications.LastError ?? StringResources.There_is_no_connection);
        }

        return ModuleError.CreateSuccess(nameof(BeckhoffModule));
    }
}
