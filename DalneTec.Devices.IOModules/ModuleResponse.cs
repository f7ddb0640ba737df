/*
 * Pairs a value of type T with module error details; IsReadStatus is true only for a successful
 * response that is not a write status.
 */
namespace DalneTec.Devices.IOModules;

public class ModuleResponse<T> : ModuleError
{
	public T Value { get; }
	public bool IsReadStatus { get; set; }
	public bool IsWriteStatus { get; set; }

	public ModuleResponse( T value, string module, Error errorCode,
		string description, string extended = null, bool isWriteStatus = false )
		: base( module, errorCode, description, extended, isWriteStatus )
	{
		Value = value;
		IsWriteStatus = isWriteStatus;
		// Example: Success with isWriteStatus false gives true; any error code, or a write status,
		// gives false.
		IsReadStatus = errorCode == Error.Success && !IsWriteStatus;
	}

	/// <summary>
	/// isWriteStatus is not forwarded, so responses built this way are never write statuses.
	/// </summary>
	public ModuleResponse( T value, ModuleError error ) : 
		this( value, error.Module, error.ErrorCode, error.Description, 
				error.Extended )
	{
	}

	public static ModuleResponse<T> CreateSuccess( T value, string module )
	{
		return new ModuleResponse<T>( value, module, Error.Success,
			string.Empty, string.Empty );
	}
}
