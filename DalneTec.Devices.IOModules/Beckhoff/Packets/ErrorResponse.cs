/*
 * Reads an error reply's code and turns it into a localized message for display.
 */
using DalneTec.Devices.IOModules.Beckhoff.Utilities;
using DalneTec.Devices.IOModules.Resources;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Reply of message type 11000 carrying the module's error code.
/// </summary>
public class ErrorResponse
{
    public int ErrorCode { get; set; }

    /// <summary>
    /// The code sits at offset 12, straight after the 12 byte header.
    /// </summary>
    public static ErrorResponse FromBytes(byte[] buffer) => new() { ErrorCode = ByteConversion.ToInt32(buffer, 12) };

    /// <summary>
    /// Codes 1 to 8 have their own messages; any other code, such as 42, gives the unrecognised
    /// text followed by "(42)".
    /// </summary>
    public override string ToString()
    {
        return ErrorCode switch
        {
            1 => StringResources.Unknown_message_type,
            2 => StringResources.Incorrect_message_length,
            3 => StringResources.The_log_in_is_not_configured,
            4 => StringResources.Incorrect_login_information,
            5 => StringResources.Already_logged_in,
            6 => StringResources.There_is_already_master_log_in,
            7 => StringResources.There_are_no_free_slots,
            8 => StringResources.The_output_states_array_is_too_large,
            _ => $"{StringResources.Unrecognised_error_code} ({ErrorCode})"
        };
    }
}
