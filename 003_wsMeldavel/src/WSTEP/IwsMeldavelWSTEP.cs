namespace wsMeldavel.WSTEP {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512", ConfigurationName="wsMeldavel.WSTEP.IwsMeldavelWSTEP")]
    public interface IwsMeldavelWSTEP {
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/SecurityTo" +
            "kenResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SecurityTokenResponse(SecurityTokenResponse request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/SecurityTo" +
            "kenResponse2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SecurityTokenResponse2(SecurityTokenResponse2 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/ChallengeRequ" +
            "est", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/ChallengeRespo" +
            "nse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SecurityTokenResponse Challenge(SecurityTokenResponse request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/Challenge2Req" +
            "uest", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/Challenge2Res" +
            "ponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SecurityTokenResponse2 Challenge2(SecurityTokenResponse request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/windows/pki/2009/01/enrollment/RST/wstep", ReplyAction="http://schemas.microsoft.com/windows/pki/2009/01/enrollment/RSTRC/wstep")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SecurityTokenResponse2 wstep(RequestSecurityToken request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/KET", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/RSTR/KETFinal")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SecurityTokenResponse2 ket(RequestSecurityToken request);
    }
}
