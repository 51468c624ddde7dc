namespace wsMeldavel.WSTEP {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
    public partial class RequestSecurityTokenType {
        
        private System.Xml.XmlElement[] anyField;
        
        private string contextField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string Context {
            get {
                return this.contextField;
            }
            set {
                this.contextField = value;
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
    public partial class RequestSecurityTokenResponseType {
        
        private System.Xml.XmlElement[] anyField;
        
        private string contextField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string Context {
            get {
                return this.contextField;
            }
            set {
                this.contextField = value;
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
    public partial class RequestSecurityTokenCollectionType {
        
        private RequestSecurityTokenType[] requestSecurityTokenField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RequestSecurityToken", Order=0)]
        public RequestSecurityTokenType[] RequestSecurityToken {
            get {
                return this.requestSecurityTokenField;
            }
            set {
                this.requestSecurityTokenField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RequestSecurityToken {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RequestSecurityToken", Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("RequestSecurityToken", Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
        public RequestSecurityTokenType RequestSecurityToken1;
        
        public RequestSecurityToken() {
        }
        
        public RequestSecurityToken(RequestSecurityTokenType RequestSecurityToken1) {
            this.RequestSecurityToken1 = RequestSecurityToken1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RequestSecurityTokenCollection {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RequestSecurityTokenCollection", Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("RequestSecurityTokenCollection", Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
        public RequestSecurityTokenCollectionType RequestSecurityTokenCollection1;
        
        public RequestSecurityTokenCollection() {
        }
        
        public RequestSecurityTokenCollection(RequestSecurityTokenCollectionType RequestSecurityTokenCollection1) {
            this.RequestSecurityTokenCollection1 = RequestSecurityTokenCollection1;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class SecurityTokenResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
        public RequestSecurityTokenResponseType RequestSecurityTokenResponse;
        
        public SecurityTokenResponse() {
        }
        
        public SecurityTokenResponse(RequestSecurityTokenResponseType RequestSecurityTokenResponse) {
            this.RequestSecurityTokenResponse = RequestSecurityTokenResponse;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class SecurityTokenResponse2 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512")]
        public RequestSecurityTokenResponseCollectionType RequestSecurityTokenResponseCollection;
        
        public SecurityTokenResponse2() {
        }
        
        public SecurityTokenResponse2(RequestSecurityTokenResponseCollectionType RequestSecurityTokenResponseCollection) {
            this.RequestSecurityTokenResponseCollection = RequestSecurityTokenResponseCollection;
        }
    }
}
