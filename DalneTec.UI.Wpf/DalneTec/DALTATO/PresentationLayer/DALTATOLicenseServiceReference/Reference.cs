#pragma warning disable 1591

namespace DalneTec.DALTATO.PresentationLayer.DALTATOLicenseServiceReference {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationKeyType", Namespace="http://schemas.datacontract.org/2004/07/DALTATOLicenseService")]
    public enum ActivationKeyType : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DALTATO_SOFTWARE = 2,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MULTI_IMAGING_MODULE = 5,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DALTATO_SOFTWARE_ADVANCED = 6,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DALTATO_PORTABLE_PACKAGE = 7,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DALTATO_PORTABLE_PACKAGE_ADVANCED = 8,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DALTATO_SOFTWARE_ADD_ON = 9,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DALTATO_PORTABLE_PACKAGE_ADD_ON = 10,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DALTATO_FAN_CONTROL_MODULE = 11,
    }
}

namespace DalneTec.DALTATO.PresentationLayer.DALTATOLicenseServiceReference {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DALTATOLicenseServiceReference.ILicenseService")]
    public interface ILicenseService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseService/PingService", ReplyAction="http://tempuri.org/ILicenseService/PingServiceResponse")]
        bool PingService();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseService/GetLicenseKey", ReplyAction="http://tempuri.org/ILicenseService/GetLicenseKeyResponse")]
        string GetLicenseKey(DalneTec.DALTATO.PresentationLayer.DALTATOLicenseServiceReference.ActivationKeyType key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseService/GetActivationKeys", ReplyAction="http://tempuri.org/ILicenseService/GetActivationKeysResponse")]
        string[] GetActivationKeys(int numKeys);
    }
}

#pragma warning restore 1591
