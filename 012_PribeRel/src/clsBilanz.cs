using System;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleUVBUVBIUVBI5LBJUNFERT3 {
    private Einzelkonto[] einzelkontoField;
    
    private decimal betragField;
    
    [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
    public Einzelkonto[] Einzelkonto {
        get {
            return this.einzelkontoField;
        }
        set {
            this.einzelkontoField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleUVBUVBIUVBI5LBJFERTIG2 {
    private Einzelkonto[] einzelkontoField;
    
    private decimal betragField;
    
    [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
    public Einzelkonto[] Einzelkonto {
        get {
            return this.einzelkontoField;
        }
        set {
            this.einzelkontoField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleUVBUVBII {
    
    private decimal uVBII1Field;
    
    private decimal uVBII2Field;
    
    private decimal uVBII3Field;
    
    private decimal uVBII4Field;
    
    private decimal betragField;
    
    public decimal UVBII1 {
        get {
            return this.uVBII1Field;
        }
        set {
            this.uVBII1Field = value;
        }
    }
    
    public decimal UVBII2 {
        get {
            return this.uVBII2Field;
        }
        set {
            this.uVBII2Field = value;
        }
    }
    
    public decimal UVBII3 {
        get {
            return this.uVBII3Field;
        }
        set {
            this.uVBII3Field = value;
        }
    }
    
    public decimal UVBII4 {
        get {
            return this.uVBII4Field;
        }
        set {
            this.uVBII4Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleUVBUVBIII {
    
    private decimal uVBIII1Field;
    
    private decimal uVBIII2Field;
    
    private decimal betragField;
    
    public decimal UVBIII1 {
        get {
            return this.uVBIII1Field;
        }
        set {
            this.uVBIII1Field = value;
        }
    }
    
    public decimal UVBIII2 {
        get {
            return this.uVBIII2Field;
        }
        set {
            this.uVBIII2Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleEKPA {
    
    private decimal eKPAIField;
    
    private BilanzmerkmaleEKPAEKPAII eKPAIIField;
    
    private BilanzmerkmaleEKPAEKPAIII eKPAIIIField;
    
    private decimal eKPAIVField;
    
    private decimal eKPAVField;
    
    private decimal betragField;
    
    public decimal EKPAI {
        get {
            return this.eKPAIField;
        }
        set {
            this.eKPAIField = value;
        }
    }
    
    public BilanzmerkmaleEKPAEKPAII EKPAII {
        get {
            return this.eKPAIIField;
        }
        set {
            this.eKPAIIField = value;
        }
    }
    
    public BilanzmerkmaleEKPAEKPAIII EKPAIII {
        get {
            return this.eKPAIIIField;
        }
        set {
            this.eKPAIIIField = value;
        }
    }
    
    public decimal EKPAIV {
        get {
            return this.eKPAIVField;
        }
        set {
            this.eKPAIVField = value;
        }
    }
    
    public decimal EKPAV {
        get {
            return this.eKPAVField;
        }
        set {
            this.eKPAVField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleEKPAEKPAII {
    
    private decimal eKPAII1Field;
    
    private decimal eKPAII2Field;
    
    private decimal betragField;
    
    public decimal EKPAII1 {
        get {
            return this.eKPAII1Field;
        }
        set {
            this.eKPAII1Field = value;
        }
    }
    
    public decimal EKPAII2 {
        get {
            return this.eKPAII2Field;
        }
        set {
            this.eKPAII2Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleEKPAEKPAIII {
    
    private decimal eKPAIII1Field;
    
    private decimal eKPAIII2Field;
    
    private decimal eKPAIII3Field;
    
    private decimal betragField;
    
    public decimal EKPAIII1 {
        get {
            return this.eKPAIII1Field;
        }
        set {
            this.eKPAIII1Field = value;
        }
    }
    
    public decimal EKPAIII2 {
        get {
            return this.eKPAIII2Field;
        }
        set {
            this.eKPAIII2Field = value;
        }
    }
    
    public decimal EKPAIII3 {
        get {
            return this.eKPAIII3Field;
        }
        set {
            this.eKPAIII3Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleEKPB {
    
    private decimal eKPB1Field;
    
    private decimal eKPB2Field;
    
    private decimal eKPB3Field;
    
    private decimal eKPB4Field;
    
    private decimal betragField;
    
    public decimal EKPB1 {
        get {
            return this.eKPB1Field;
        }
        set {
            this.eKPB1Field = value;
        }
    }
    
    public decimal EKPB2 {
        get {
            return this.eKPB2Field;
        }
        set {
            this.eKPB2Field = value;
        }
    }
    
    public decimal EKPB3 {
        get {
            return this.eKPB3Field;
        }
        set {
            this.eKPB3Field = value;
        }
    }
    
    public decimal EKPB4 {
        get {
            return this.eKPB4Field;
        }
        set {
            this.eKPB4Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class BilanzmerkmaleEKPC {
    
    private decimal eKPC1Field;
    
    private decimal eKPC2Field;
    
    private decimal eKPC3Field;
    
    private decimal eKPC4Field;
    
    private decimal eKPC5Field;
    
    private decimal eKPC6Field;
    
    private decimal eKPC7Field;
    
    private decimal eKPC8Field;
    
    private decimal betragField;
    
    public decimal EKPC1 {
        get {
            return this.eKPC1Field;
        }
        set {
            this.eKPC1Field = value;
        }
    }
    
    public decimal EKPC2 {
        get {
            return this.eKPC2Field;
        }
        set {
            this.eKPC2Field = value;
        }
    }
    
    public decimal EKPC3 {
        get {
            return this.eKPC3Field;
        }
        set {
            this.eKPC3Field = value;
        }
    }
    
    public decimal EKPC4 {
        get {
            return this.eKPC4Field;
        }
        set {
            this.eKPC4Field = value;
        }
    }
    
    public decimal EKPC5 {
        get {
            return this.eKPC5Field;
        }
        set {
            this.eKPC5Field = value;
        }
    }
    
    public decimal EKPC6 {
        get {
            return this.eKPC6Field;
        }
        set {
            this.eKPC6Field = value;
        }
    }
    
    public decimal EKPC7 {
        get {
            return this.eKPC7Field;
        }
        set {
            this.eKPC7Field = value;
        }
    }
    
    public decimal EKPC8 {
        get {
            return this.eKPC8Field;
        }
        set {
            this.eKPC8Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal betrag {
        get {
            return this.betragField;
        }
        set {
            this.betragField = value;
        }
    }
}
