namespace wsMeldavel.WSTEP {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512", ConfigurationName="SecurityTokenRequestService")]
    public interface SecurityTokenRequestService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestServic" +
            "e/RequestSecurityToken")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void RequestSecurityToken(RequestSecurityToken request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestServic" +
            "e/RequestSecurityToken")]
        System.Threading.Tasks.Task RequestSecurityTokenAsync(RequestSecurityToken request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestServic" +
            "e/RequestSecurityTokenCollection")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void RequestSecurityTokenCollection(RequestSecurityTokenCollection request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestServic" +
            "e/RequestSecurityTokenCollection")]
        System.Threading.Tasks.Task RequestSecurityTokenCollectionAsync(RequestSecurityTokenCollection request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512", ConfigurationName="SecurityTokenService")]
    public interface SecurityTokenService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityTokenRequest", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityTokenResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SecurityTokenResponse RequestSecurityToken(RequestSecurityToken request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityTokenRequest", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityTokenResponse")]
        System.Threading.Tasks.Task<SecurityTokenResponse> RequestSecurityTokenAsync(RequestSecurityToken request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityToken2Request", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityToken2Response")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SecurityTokenResponse2 RequestSecurityToken2(RequestSecurityToken request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityToken2Request", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenService/RequestSe" +
            "curityToken2Response")]
        System.Threading.Tasks.Task<SecurityTokenResponse2> RequestSecurityToken2Async(RequestSecurityToken request);
    }
}
