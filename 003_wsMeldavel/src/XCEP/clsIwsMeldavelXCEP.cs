namespace wsMeldavel.XCEP {
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPolicies", WrapperNamespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", IsWrapped=true)]
    public class GetPoliciesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Client client;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public RequestFilter requestFilter;
        
        public GetPoliciesRequest() {
        }
        
        public GetPoliciesRequest(Client client, RequestFilter requestFilter) {
            this.client = client;
            this.requestFilter = requestFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPoliciesResponse", WrapperNamespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", IsWrapped=true)]
    public class GetPoliciesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Response response;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", Order=1)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("cA", IsNullable=false)]
        public CA[] cAs;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy", Order=2)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("oID", IsNullable=false)]
        public OID[] oIDs;
        
        public GetPoliciesResponse() {
        }
        
        public GetPoliciesResponse(Response response, CA[] cAs, OID[] oIDs) {
            this.response = response;
            this.cAs = cAs;
            this.oIDs = oIDs;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PolicyClient : System.ServiceModel.ClientBase<IwsMeldavelXCEP>, IwsMeldavelXCEP {
        
        public PolicyClient() {
        }
        
        public PolicyClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PolicyClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PolicyClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PolicyClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPoliciesResponse wsMeldavel.XCEP.IwsMeldavelXCEP.GetPolicies(GetPoliciesRequest request) {
            return base.Channel.GetPolicies(request);
        }
        
        public Response GetPolicies(Client client, RequestFilter requestFilter, out CA[] cAs, out OID[] oIDs) {
            GetPoliciesRequest inValue = new GetPoliciesRequest();
            inValue.client = client;
            inValue.requestFilter = requestFilter;
            GetPoliciesResponse retVal = ((IwsMeldavelXCEP)(this)).GetPolicies(inValue);
            cAs = retVal.cAs;
            oIDs = retVal.oIDs;
            return retVal.response;
        }
    }
}
