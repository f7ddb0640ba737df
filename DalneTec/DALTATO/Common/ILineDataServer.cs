using System.ServiceModel;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Interface for a duplex contract for line data sharing
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ILineDataServerCallback))]
    public interface ILineDataServer
    {
        [OperationContract]
        bool Hello();

        /// <summary>
        /// This call is one-way, so it returns without waiting and server-side failures are not
        /// reported to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Bye();

        [OperationContract]
        byte[] GetLpuReplyArray();
    }

    /// <summary>
    /// An Interface Describing the callback behaviour associated with a ILineDataServer
    /// </summary>
    [ServiceContract]
    public interface ILineDataServerCallback
    {
        /// <summary>
        /// It carries no arguments, so it only signals, and it returns before the client finishes
        /// handling it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LineDataAvailable();
    }
}
