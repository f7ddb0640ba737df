namespace DalneTec.Online.Processors;

/// <summary>
/// The online service found no free port to listen on.
/// </summary>
public class GrpcServiceCustomException(string message) : Exception(message)
{
}
