using System.Xml.Serialization;

namespace UnitySlippyMap.WMS {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.38968")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum MetadataURLType {
        
        /// <remarks/>
        TC211,
        
        /// <remarks/>
        FGDC,
    }
}
