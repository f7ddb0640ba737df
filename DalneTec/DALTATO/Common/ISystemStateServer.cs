using System.ServiceModel;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Interface for a duplex contract for System State Messages
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ISystemStateServerCallback))]
    public interface ISystemStateServer
    {
        /// <summary>
        /// This call is one-way, so the client gets no confirmation and sees no fault if the server
        /// fails.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Initialized(string clientName);

        [OperationContract(IsOneWay = true)]
        void KeepAlive();

        /// <summary>
        /// Unlike Initialized, this call is two-way, so the caller blocks until the bool reply or a
        /// fault arrives.
        /// </summary>
        [OperationContract]
        bool Uninitialized(string clientName);

    }

    /// <summary>
    /// An Interface Describing the callback behaviour associated with a ISystemStateServer
    /// </summary>
    [ServiceContract]
    public interface ISystemStateServerCallback
    {
        [OperationContract(IsOneWay = true)]
        void Uninitialize();

        [OperationContract(IsOneWay = true)]
        void KeepAlive();

        [OperationContract(IsOneWay = true)]
        void ReloadEventLoggingConfiguration(string eventLoggingConfig);

    }
}
