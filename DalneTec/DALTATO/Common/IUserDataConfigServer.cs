/*
 * WCF contract that moves user data configuration as XML strings. Only the setter is one-way;
 * AddUserData and RemoveUserData wait for the service to complete.
 */
using System.ServiceModel;

namespace DalneTec.DALTATO.Common
{
    [ServiceContract]
    public interface IUserDataConfigServer
    {
        [OperationContract(IsOneWay = true)]
        void SetUserDataConfigurationXml(string xml);

        [OperationContract]
        string GetUserDataConfigurationXml();

        [OperationContract]
        void AddUserData(string tagXml);

        [OperationContract]
        void RemoveUserData(string tagid);
    }
}
