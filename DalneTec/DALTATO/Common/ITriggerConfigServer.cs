using System.ServiceModel;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Interface for a contract for Trigger Configuration Changes
    /// </summary>
    [ServiceContract]
    public interface ITriggerConfigServer
    {
        /// <summary>
        /// This call is one-way, so any failure applying the XML is not reported back to the
        /// caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetTriggerConfigurationXml(string xml);

        [OperationContract]
        string GetTriggerConfigurationXml();

        [OperationContract(IsOneWay = true)]
        void UpdateTriggerSourceUserDataTag(string xml);
    }
}
