/*
 * Carries the outcome of one module call as an error code together with the module name and text,
 * and sorts it into success, warning or failure. A warning counts as neither succeeded nor failed,
 * so a caller that tests only Failed lets warnings through.
 */
namespace DalneTec.Devices.IOModules;

/// <summary>
/// The result of a module call: which module answered, the error code and its description.
/// </summary>
public class ModuleError
{
	public enum Error
	{
		Success,
		/// <summary>
		/// NoError has the same value as Success, so both pass Succeeded.
		/// </summary>
		NoError = Success,
		Failure,
		Warning,
		InvalidOperation,
		TimeOut
	}

	public string Module { get; }
	public Error ErrorCode { get; }
	public string Description { get; }
	public string Extended { get; }
	public bool IsWriteStatus { get; set; }

	public bool Succeeded => ErrorCode == Error.Success;
	/// <summary>
	/// True for Failure, InvalidOperation and TimeOut.
	/// </summary>
	public bool Failed => ErrorCode != Error.Success && ErrorCode != Error.Warning;
	public bool Warning => ErrorCode == Error.Warning;

	/// <summary>
	/// With a null or empty Extended the text is the module, a colon and the description; otherwise
	/// the extended text follows in brackets.
	/// </summary>
	public string FullDescription => string.IsNullOrEmpty( Extended )
		? $"{Module}: {Description}"
		: $"{Module}: {Description} ({Extended})";

	public ModuleError( string module, Error errorCode, string description, string extended = null,
		bool isWriteStatus = false )
	{
		Module = module;
		ErrorCode = errorCode;
		Description = description;
		Extended = extended;
		IsWriteStatus = isWriteStatus;
	}

	public static ModuleError CreateSuccess( string module, bool isWriteStatus = false )
	{
		return new ModuleError( module, Error.Success, string.Empty, string.Empty, isWriteStatus );
	}

	public override string ToString() => FullDescription;
}
