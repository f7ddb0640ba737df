/*
 * Duplex WCF contracts for sharing tags. Clients call ITagServer, and ITagServerCallback carries
 * calls from the server back to them. SessionMode.Required needs a binding that supports sessions,
 * so a callback returns to the client that opened that session. One-way operations return nothing,
 * and the caller does not wait for them. The other operations block until the reply comes back.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Interface for a duplex tag contract
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ITagServerCallback))]
    public interface ITagServer
    {
        #region Connection Methods (Server Pull)
        [OperationContract]
        Guid Authenticate(string clientName);

        [OperationContract(IsOneWay = true)]
        void KeepAlive();

        [OperationContract(IsOneWay = true)]
        void Bye();

        [OperationContract]
        Dictionary<string,string> GetClientsList();
        #endregion

        #region Tag Methods (Server Pull)
        /// <summary>
        /// The value parameter is typed object, so its runtime type must be one that the WCF
        /// serializer can handle. ReadTagValue and WriteTagValue pass strings instead.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateTagValue(string tagId, object value);

        [OperationContract]
        string GetAllTags();
        #endregion

        #region Observed Tag Methods (Client Push)
        [OperationContract]
        string RegisterForTag(string tagId);

        [OperationContract(IsOneWay = true)]
        void UnRegisterForTag(string tagId);
        #endregion

        #region PLC Tag Methods
        [OperationContract]
        string ReadTagValue(string tagId);

        [OperationContract(IsOneWay = true)]
        void WriteTagValue(string tagId, string value);
        #endregion
    }

    /// <summary>
    /// An Interface Describing the callback behaviour associated with a ITagServer
    /// </summary>
    public interface ITagServerCallback
    {
        [OperationContract(IsOneWay = true)]
        void KeepAlive();

        [OperationContract(IsOneWay = true)]
        void NotifyTagValue(string tagId, string value);

        [OperationContract(IsOneWay = true)]
        void SetTagValue(string tagId, object value, string dataType);
    }
}
