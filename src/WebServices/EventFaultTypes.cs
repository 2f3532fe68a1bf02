namespace WebServices {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Xml.Schema;
    using System.Runtime.Serialization;
    using System.Xml;

    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.CodeDom.Compiler;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable = false)]
    [System.Xml.Serialization.XmlSchemaProviderAttribute("ExportSchema")]
    public partial class PullMessagesFaultResponse : object, System.Xml.Serialization.IXmlSerializable {

        private System.Xml.XmlNode[] nodesField;

        public System.Xml.XmlNode[] Nodes {
            get {
                return this.nodesField;
            }
            set {
                this.nodesField = value;
            }
        }

        public void ReadXml(System.Xml.XmlReader reader) {
            this.nodesField = System.Runtime.Serialization.XmlSerializableServices.ReadNodes(reader);
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
            System.Runtime.Serialization.XmlSerializableServices.WriteNodes(writer, this.Nodes);
        }

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        public static System.Xml.XmlQualifiedName ExportSchema(System.Xml.Schema.XmlSchemaSet schemas) {
            System.Runtime.Serialization.XmlSerializableServices.AddDefaultSchema(schemas, PullMessagesFaultResponse.typeName);
            return PullMessagesFaultResponse.typeName;
        }
        static XmlQualifiedName typeName = new System.Xml.XmlQualifiedName("PullMessagesFaultResponse", "http://www.onvif.org/ver10/events/wsdl");
    }




    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlSchemaProviderAttribute("ExportSchema")]
    [System.Xml.Serialization.XmlRootAttribute("ResourceUnknownFault", Namespace = "http://docs.oasis-open.org/wsrf/r-2", IsNullable = false)]
    public partial class ResourceUnknownFaultType : object, System.Xml.Serialization.IXmlSerializable {

        private System.Xml.XmlNode[] nodesField;

        public System.Xml.XmlNode[] Nodes {
            get {
                return this.nodesField;
            }
            set {
                this.nodesField = value;
            }
        }

        public void ReadXml(System.Xml.XmlReader reader) {
            this.nodesField = System.Runtime.Serialization.XmlSerializableServices.ReadNodes(reader);
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
            System.Runtime.Serialization.XmlSerializableServices.WriteNodes(writer, this.Nodes);
        }

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        public static System.Xml.XmlQualifiedName ExportSchema(System.Xml.Schema.XmlSchemaSet schemas) {
            System.Runtime.Serialization.XmlSerializableServices.AddDefaultSchema(schemas, ResourceUnknownFaultType.typeName);
            return ResourceUnknownFaultType.typeName;
        }
        static XmlQualifiedName typeName = new System.Xml.XmlQualifiedName("ResourceUnknownFaultType", "http://docs.oasis-open.org/wsrf/r-2");
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlSchemaProviderAttribute("ExportSchema")]
    [System.Xml.Serialization.XmlRootAttribute("BaseFault", Namespace = "http://docs.oasis-open.org/wsrf/bf-2", IsNullable = false)]
    public partial class BaseFaultType : object, System.Xml.Serialization.IXmlSerializable {

        private System.Xml.XmlNode[] nodesField;

        public System.Xml.XmlNode[] Nodes {
            get {
                return this.nodesField;
            }
            set {
                this.nodesField = value;
            }
        }

        public void ReadXml(System.Xml.XmlReader reader) {
            this.nodesField = System.Runtime.Serialization.XmlSerializableServices.ReadNodes(reader);
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
            System.Runtime.Serialization.XmlSerializableServices.WriteNodes(writer, this.Nodes);
        }

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        public static System.Xml.XmlQualifiedName ExportSchema(System.Xml.Schema.XmlSchemaSet schemas) {
            System.Runtime.Serialization.XmlSerializableServices.AddDefaultSchema(schemas, BaseFaultType.typeName);
            return BaseFaultType.typeName;
        }
        static XmlQualifiedName typeName = new System.Xml.XmlQualifiedName("BaseFaultType", "http://docs.oasis-open.org/wsrf/bf-2");
    }
}
