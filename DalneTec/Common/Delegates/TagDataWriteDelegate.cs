/*
 * Callback type taking one WriteType value and returning nothing.
 */
namespace DalneTec.Common.Delegates;

public delegate void TagDataWriteDelegate<WriteType>(WriteType value);
