using System;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.statistik.at", IsNullable=false)]
public partial class Arbeitsstaettenmerkmale {
    
    private string aRBField;
    
    private int aRBANZField;
    
    private bool aRBANZFieldSpecified;
    
    private ArbeitsstaettenmerkmaleArbeitsstaette[] arbeitsstaetteField;
    
    public string ARB {
        get {
            return this.aRBField;
        }
        set {
            this.aRBField = value;
        }
    }
    
    public int ARBANZ {
        get {
            return this.aRBANZField;
        }
        set {
            this.aRBANZField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ARBANZSpecified {
        get {
            return this.aRBANZFieldSpecified;
        }
        set {
            this.aRBANZFieldSpecified = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute("Arbeitsstaette")]
    public ArbeitsstaettenmerkmaleArbeitsstaette[] Arbeitsstaette {
        get {
            return this.arbeitsstaetteField;
        }
        set {
            this.arbeitsstaetteField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
public partial class ArbeitsstaettenmerkmaleArbeitsstaette {
    
    private string aSADRField;
    
    private string aSPLZField;
    
    private string aSORTField;
    
    private string aSTAETField;
    
    private int aSBESCHField;
    
    private decimal aSLOHNField;
    
    private decimal aSINVField;
    
    private decimal aSUMSField;
    
    private bool aSUMSFieldSpecified;
    
    public string ASADR {
        get {
            return this.aSADRField;
        }
        set {
            this.aSADRField = value;
        }
    }

    public string ASPLZ {
        get {
            return this.aSPLZField;
        }
        set {
            this.aSPLZField = value;
        }
    }
    
    public string ASORT {
        get {
            return this.aSORTField;
        }
        set {
            this.aSORTField = value;
        }
    }
    
    public string ASTAET {
        get {
            return this.aSTAETField;
        }
        set {
            this.aSTAETField = value;
        }
    }
    
    public int ASBESCH {
        get {
            return this.aSBESCHField;
        }
        set {
            this.aSBESCHField = value;
        }
    }
    
    public decimal ASLOHN {
        get {
            return this.aSLOHNField;
        }
        set {
            this.aSLOHNField = value;
        }
    }
    
    public decimal ASINV {
        get {
            return this.aSINVField;
        }
        set {
            this.aSINVField = value;
        }
    }
    
    public decimal ASUMS {
        get {
            return this.aSUMSField;
        }
        set {
            this.aSUMSField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ASUMSSpecified {
        get {
            return this.aSUMSFieldSpecified;
        }
        set {
            this.aSUMSFieldSpecified = value;
        }
    }
}
