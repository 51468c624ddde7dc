namespace wsMeldavel.WSTEP {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
    public partial class RequestSecurityTokenResponseCollectionType {
        
        private RequestSecurityTokenResponseType[] requestSecurityTokenResponseField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RequestSecurityTokenResponse", Order=0)]
        public RequestSecurityTokenResponseType[] RequestSecurityTokenResponse {
            get {
                return this.requestSecurityTokenResponseField;
            }
            set {
                this.requestSecurityTokenResponseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WSSecurityRequestorClient : System.ServiceModel.ClientBase<IwsMeldavelWSTEP>, IwsMeldavelWSTEP {
        
        public WSSecurityRequestorClient() {
        }
        
        public WSSecurityRequestorClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WSSecurityRequestorClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WSSecurityRequestorClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WSSecurityRequestorClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public SecurityTokenResponse2 wstep(RequestSecurityToken request) {
            return base.Channel.wstep(request);
        }
        
        public SecurityTokenResponse2 ket(RequestSecurityToken request) {
            return base.Channel.ket(request);
        }
        
        public void SecurityTokenResponse(SecurityTokenResponse request) {
            base.Channel.SecurityTokenResponse(request);
        }
        
        public void SecurityTokenResponse2(SecurityTokenResponse2 request) {
            base.Channel.SecurityTokenResponse2(request);
        }
        
        public SecurityTokenResponse Challenge(SecurityTokenResponse request) {
            return base.Channel.Challenge(request);
        }
        
        public SecurityTokenResponse2 Challenge2(SecurityTokenResponse request) {
            return base.Channel.Challenge2(request);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SecurityTokenRequestServiceClient : System.ServiceModel.ClientBase<SecurityTokenRequestService>, SecurityTokenRequestService {
        
        public SecurityTokenRequestServiceClient() {
        }
        
        public SecurityTokenRequestServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SecurityTokenRequestServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SecurityTokenRequestServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SecurityTokenRequestServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void RequestSecurityToken(RequestSecurityToken request) {
            base.Channel.RequestSecurityToken(request);
        }
        
        public System.Threading.Tasks.Task RequestSecurityTokenAsync(RequestSecurityToken request) {
            return base.Channel.RequestSecurityTokenAsync(request);
        }
        
        public void RequestSecurityTokenCollection(RequestSecurityTokenCollection request) {
            base.Channel.RequestSecurityTokenCollection(request);
        }
        
        public System.Threading.Tasks.Task RequestSecurityTokenCollectionAsync(RequestSecurityTokenCollection request) {
            return base.Channel.RequestSecurityTokenCollectionAsync(request);
        }
    }
}
