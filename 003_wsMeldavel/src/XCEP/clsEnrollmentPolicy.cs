namespace wsMeldavel.XCEP {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class CAURI {
        
        private uint clientAuthenticationField;
        
        private string uriField;
        
        private uint? priorityField;
        
        private bool? renewalOnlyField;
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public uint clientAuthentication {
            get {
                return this.clientAuthenticationField;
            }
            set {
                this.clientAuthenticationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI", Order=1)]
        public string uri {
            get {
                return this.uriField;
            }
            set {
                this.uriField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public uint? priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public bool? renewalOnly {
            get {
                return this.renewalOnlyField;
            }
            set {
                this.renewalOnlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=4)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class CA {
        
        private CAURI[] urisField;
        
        private byte[] certificateField;
        
        private bool enrollPermissionField;
        
        private int cAReferenceIDField;
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("cAURI", IsNullable=false)]
        public CAURI[] uris {
            get {
                return this.urisField;
            }
            set {
                this.urisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] certificate {
            get {
                return this.certificateField;
            }
            set {
                this.certificateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool enrollPermission {
            get {
                return this.enrollPermissionField;
            }
            set {
                this.enrollPermissionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int cAReferenceID {
            get {
                return this.cAReferenceIDField;
            }
            set {
                this.cAReferenceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=4)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class Extension {
        
        private int oIDReferenceField;
        
        private bool? criticalField;
        
        private byte[] valueField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int oIDReference {
            get {
                return this.oIDReferenceField;
            }
            set {
                this.oIDReferenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public bool? critical {
            get {
                return this.criticalField;
            }
            set {
                this.criticalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=2)]
        public byte[] value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class KeyArchivalAttributes {
        
        private int symmetricAlgorithmOIDReferenceField;
        
        private uint symmetricAlgorithmKeyLengthField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int symmetricAlgorithmOIDReference {
            get {
                return this.symmetricAlgorithmOIDReferenceField;
            }
            set {
                this.symmetricAlgorithmOIDReferenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public uint symmetricAlgorithmKeyLength {
            get {
                return this.symmetricAlgorithmKeyLengthField;
            }
            set {
                this.symmetricAlgorithmKeyLengthField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class RARequirements {
        
        private uint rASignaturesField;
        
        private int[] rAEKUsField;
        
        private int[] rAPoliciesField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public uint rASignatures {
            get {
                return this.rASignaturesField;
            }
            set {
                this.rASignaturesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("oIDReference", IsNullable=false)]
        public int[] rAEKUs {
            get {
                return this.rAEKUsField;
            }
            set {
                this.rAEKUsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=2)]
        [System.Xml.Serialization.XmlArrayItemAttribute("oIDReference", IsNullable=false)]
        public int[] rAPolicies {
            get {
                return this.rAPoliciesField;
            }
            set {
                this.rAPoliciesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class Revision {
        
        private uint majorRevisionField;
        
        private uint? minorRevisionField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public uint majorRevision {
            get {
                return this.majorRevisionField;
            }
            set {
                this.majorRevisionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public uint? minorRevision {
            get {
                return this.minorRevisionField;
            }
            set {
                this.minorRevisionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class PrivateKeyAttributes {
        
        private uint minimalKeyLengthField;
        
        private uint? keySpecField;
        
        private uint? keyUsagePropertyField;
        
        private string permissionsField;
        
        private int? algorithmOIDReferenceField;
        
        private string[] cryptoProvidersField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public uint minimalKeyLength {
            get {
                return this.minimalKeyLengthField;
            }
            set {
                this.minimalKeyLengthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public uint? keySpec {
            get {
                return this.keySpecField;
            }
            set {
                this.keySpecField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public uint? keyUsageProperty {
            get {
                return this.keyUsagePropertyField;
            }
            set {
                this.keyUsagePropertyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string permissions {
            get {
                return this.permissionsField;
            }
            set {
                this.permissionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public int? algorithmOIDReference {
            get {
                return this.algorithmOIDReferenceField;
            }
            set {
                this.algorithmOIDReferenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
        [System.Xml.Serialization.XmlArrayItemAttribute("provider", IsNullable=false)]
        public string[] cryptoProviders {
            get {
                return this.cryptoProvidersField;
            }
            set {
                this.cryptoProvidersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class EnrollmentPermission {
        
        private bool enrollField;
        
        private bool? autoEnrollField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool enroll {
            get {
                return this.enrollField;
            }
            set {
                this.enrollField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public bool? autoEnroll {
            get {
                return this.autoEnrollField;
            }
            set {
                this.autoEnrollField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class CertificateValidity {
        
        private ulong validityPeriodSecondsField;
        
        private ulong renewalPeriodSecondsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ulong validityPeriodSeconds {
            get {
                return this.validityPeriodSecondsField;
            }
            set {
                this.validityPeriodSecondsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public ulong renewalPeriodSeconds {
            get {
                return this.renewalPeriodSecondsField;
            }
            set {
                this.renewalPeriodSecondsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class Attributes {
        
        private string commonNameField;
        
        private uint policySchemaField;
        
        private CertificateValidity certificateValidityField;
        
        private EnrollmentPermission permissionField;
        
        private PrivateKeyAttributes privateKeyAttributesField;
        
        private Revision revisionField;
        
        private string[] supersededPoliciesField;
        
        private uint? privateKeyFlagsField;
        
        private uint? subjectNameFlagsField;
        
        private uint? enrollmentFlagsField;
        
        private uint? generalFlagsField;
        
        private int? hashAlgorithmOIDReferenceField;
        
        private RARequirements rARequirementsField;
        
        private KeyArchivalAttributes keyArchivalAttributesField;
        
        private Extension[] extensionsField;
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string commonName {
            get {
                return this.commonNameField;
            }
            set {
                this.commonNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public uint policySchema {
            get {
                return this.policySchemaField;
            }
            set {
                this.policySchemaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public CertificateValidity certificateValidity {
            get {
                return this.certificateValidityField;
            }
            set {
                this.certificateValidityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public EnrollmentPermission permission {
            get {
                return this.permissionField;
            }
            set {
                this.permissionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public PrivateKeyAttributes privateKeyAttributes {
            get {
                return this.privateKeyAttributesField;
            }
            set {
                this.privateKeyAttributesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public Revision revision {
            get {
                return this.revisionField;
            }
            set {
                this.revisionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=6)]
        [System.Xml.Serialization.XmlArrayItemAttribute("commonName", IsNullable=false)]
        public string[] supersededPolicies {
            get {
                return this.supersededPoliciesField;
            }
            set {
                this.supersededPoliciesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public uint? privateKeyFlags {
            get {
                return this.privateKeyFlagsField;
            }
            set {
                this.privateKeyFlagsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public uint? subjectNameFlags {
            get {
                return this.subjectNameFlagsField;
            }
            set {
                this.subjectNameFlagsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public uint? enrollmentFlags {
            get {
                return this.enrollmentFlagsField;
            }
            set {
                this.enrollmentFlagsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public uint? generalFlags {
            get {
                return this.generalFlagsField;
            }
            set {
                this.generalFlagsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public int? hashAlgorithmOIDReference {
            get {
                return this.hashAlgorithmOIDReferenceField;
            }
            set {
                this.hashAlgorithmOIDReferenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public RARequirements rARequirements {
            get {
                return this.rARequirementsField;
            }
            set {
                this.rARequirementsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public KeyArchivalAttributes keyArchivalAttributes {
            get {
                return this.keyArchivalAttributesField;
            }
            set {
                this.keyArchivalAttributesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=14)]
        [System.Xml.Serialization.XmlArrayItemAttribute("extension", IsNullable=false)]
        public Extension[] extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=15)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class CertificateEnrollmentPolicy {
        
        private int policyOIDReferenceField;
        
        private int[] cAsField;
        
        private Attributes attributesField;
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int policyOIDReference {
            get {
                return this.policyOIDReferenceField;
            }
            set {
                this.policyOIDReferenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("cAReference", IsNullable=false)]
        public int[] cAs {
            get {
                return this.cAsField;
            }
            set {
                this.cAsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public Attributes attributes {
            get {
                return this.attributesField;
            }
            set {
                this.attributesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=3)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class Response {
        
        private string policyIDField;
        
        private string policyFriendlyNameField;
        
        private uint? nextUpdateHoursField;
        
        private bool? policiesNotChangedField;
        
        private CertificateEnrollmentPolicy[] policiesField;
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string policyID {
            get {
                return this.policyIDField;
            }
            set {
                this.policyIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string policyFriendlyName {
            get {
                return this.policyFriendlyNameField;
            }
            set {
                this.policyFriendlyNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public uint? nextUpdateHours {
            get {
                return this.nextUpdateHoursField;
            }
            set {
                this.nextUpdateHoursField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public bool? policiesNotChanged {
            get {
                return this.policiesNotChangedField;
            }
            set {
                this.policiesNotChangedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute("policy", IsNullable=false)]
        public CertificateEnrollmentPolicy[] policies {
            get {
                return this.policiesField;
            }
            set {
                this.policiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=5)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/windows/pki/2009/01/enrollmentpolicy")]
    public class RequestFilter {
        
        private string[] policyOIDsField;
        
        private int? clientVersionField;
        
        private int? serverVersionField;
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("oid", IsNullable=false)]
        public string[] policyOIDs {
            get {
                return this.policyOIDsField;
            }
            set {
                this.policyOIDsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public int? clientVersion {
            get {
                return this.clientVersionField;
            }
            set {
                this.clientVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public int? serverVersion {
            get {
                return this.serverVersionField;
            }
            set {
                this.serverVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=3)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
}
