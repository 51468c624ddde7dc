namespace wsMeldavel.XCEP {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", ConfigurationName="wsMeldavel.XCEP.IwsMeldavelXCEP")]
    public interface IwsMeldavelXCEP {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy/IPolicy/GetPolicies", ReplyAction="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy/IPolicy/GetPoliciesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        GetPoliciesResponse GetPolicies(GetPoliciesRequest request);
    }
}
