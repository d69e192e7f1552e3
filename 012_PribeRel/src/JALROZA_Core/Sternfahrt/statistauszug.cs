namespace JALROZA_Core.Sternfahrt {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.statistik.at", IsNullable=false)]
    public partial class saldenliste {
        
        private Identifikationsmerkmale identifikationsmerkmaleField;
        
        private GuV guVField;
        
        private Bilanzmerkmale bilanzmerkmaleField;
        
        private Zusatzmerkmale zusatzmerkmaleField;
        
        private Arbeitsstaettenmerkmale arbeitsstaettenmerkmaleField;
        
        /// <remarks/>
        public Identifikationsmerkmale Identifikationsmerkmale {
            get {
                return this.identifikationsmerkmaleField;
            }
            set {
                this.identifikationsmerkmaleField = value;
            }
        }
        
        /// <remarks/>
        public GuV GuV {
            get {
                return this.guVField;
            }
            set {
                this.guVField = value;
            }
        }
        
        /// <remarks/>
        public Bilanzmerkmale Bilanzmerkmale {
            get {
                return this.bilanzmerkmaleField;
            }
            set {
                this.bilanzmerkmaleField = value;
            }
        }
        
        /// <remarks/>
        public Zusatzmerkmale Zusatzmerkmale {
            get {
                return this.zusatzmerkmaleField;
            }
            set {
                this.zusatzmerkmaleField = value;
            }
        }
        
        /// <remarks/>
        public Arbeitsstaettenmerkmale Arbeitsstaettenmerkmale {
            get {
                return this.arbeitsstaettenmerkmaleField;
            }
            set {
                this.arbeitsstaettenmerkmaleField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.statistik.at", IsNullable=false)]
    public partial class Identifikationsmerkmale {
        
        private string jAHRField;
        
        private string fBNRField;
        
        private string uIDField;
        
        private string f1Field;
        
        private string aDRESSEField;
        
        private string pLZField;

        private string oRTField;

        private string wEBSABEField;
        
        private string wEBTELField;
        
        private string wEBMAILField;
        
        private string dRITTMField;
        
        private string uEBUIDField;
        
        private string rIDField;
        
        private string uEBPERSField;
        
        private string uEBTELField;
        
        private string uEBMAILField;
        
        private string bZRBEGField;
        
        private string bZRENDEField;
        
        private string hTBJLSEField;

        /// <remarks/>
        public string JAHR {
            get {
                return this.jAHRField;
            }
            set {
                this.jAHRField = value;
            }
        }
        
        /// <remarks/>
        public string FBNR {
            get {
                return this.fBNRField;
            }
            set {
                this.fBNRField = value;
            }
        }
        
        /// <remarks/>
        public string UID {
            get {
                return this.uIDField;
            }
            set {
                this.uIDField = value;
            }
        }
        
        /// <remarks/>
        public string F1 {
            get {
                return this.f1Field;
            }
            set {
                this.f1Field = value;
            }
        }
        
        /// <remarks/>
        public string ADRESSE {
            get {
                return this.aDRESSEField;
            }
            set {
                this.aDRESSEField = value;
            }
        }
        
        /// <remarks/>
        public string PLZ {
            get {
                return this.pLZField;
            }
            set {
                this.pLZField = value;
            }
        }
        
        /// <remarks/>
        public string ORT {
            get {
                return this.oRTField;
            }
            set {
                this.oRTField = value;
            }
        }
        
        /// <remarks/>
        public string WEBSABE {
            get {
                return this.wEBSABEField;
            }
            set {
                this.wEBSABEField = value;
            }
        }
        
        /// <remarks/>
        public string WEBTEL {
            get {
                return this.wEBTELField;
            }
            set {
                this.wEBTELField = value;
            }
        }
        
        /// <remarks/>
        public string WEBMAIL {
            get {
                return this.wEBMAILField;
            }
            set {
                this.wEBMAILField = value;
            }
        }
        
        /// <remarks/>
        public string DRITTM {
            get {
                return this.dRITTMField;
            }
            set {
                this.dRITTMField = value;
            }
        }
        
        /// <remarks/>
        public string UEBUID {
            get {
                return this.uEBUIDField;
            }
            set {
                this.uEBUIDField = value;
            }
        }
        
        /// <remarks/>
        public string RID {
            get {
                return this.rIDField;
            }
            set {
                this.rIDField = value;
            }
        }
        
        /// <remarks/>
        public string UEBPERS {
            get {
                return this.uEBPERSField;
            }
            set {
                this.uEBPERSField = value;
            }
        }
        
        /// <remarks/>
        public string UEBTEL {
            get {
                return this.uEBTELField;
            }
            set {
                this.uEBTELField = value;
            }
        }
        
        /// <remarks/>
        public string UEBMAIL {
            get {
                return this.uEBMAILField;
            }
            set {
                this.uEBMAILField = value;
            }
        }
        
        /// <remarks/>
        public string BZRBEG {
            get {
                return this.bZRBEGField;
            }
            set {
                this.bZRBEGField = value;
            }
        }
        
        /// <remarks/>
        public string BZRENDE {
            get {
                return this.bZRENDEField;
            }
            set {
                this.bZRENDEField = value;
            }
        }
        
        /// <remarks/>
        public string HTBJLSE {
            get {
                return this.hTBJLSEField;
            }
            set {
                this.hTBJLSEField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.statistik.at", IsNullable=false)]
    public partial class GuV {
        
        private GuVUMSATZ uMSATZField;
        
        private GuVLBESTAND lBESTANDField;
        
        private GuVEEIGEN eEIGENField;
        
        private GuVESONSTGV4 eSONSTGV4Field;
        
        private GuVAMGV5a aMGV5aField;
        
        private GuVABEZLGV5b aBEZLGV5bField;
        
        private GuVPPERSA pPERSAField;
        
        private GuVAABSCHRGES aABSCHRGESField;
        
        private GuVASONSTBET aSONSTBETField;
        
        private decimal sBETREField;
        
        private GuVEBETEIL eBETEILField;
        
        private GuVEZINS1 eZINS1Field;
        
        private GuVEZINS2 eZINS2Field;
        
        private GuVEZUSCHR eZUSCHRField;
        
        private GuVAFINANZ aFINANZField;
        
        private GuVAZINS aZINSField;
        
        private decimal sFINEField;
        
        private decimal sERVORSTField;
        
        private decimal sESTField;
        
        private decimal sENSTField;
        
        private decimal sONSTSTField;
        
        private decimal sJAHRField;
        
        private decimal sAKAPRField;
        
        private decimal sAGEWRField;
        
        private decimal sZGEWRField;
        
        private decimal gEWVERRField;
        
        private decimal sVORJField;
        
        private decimal sGEWINNField;

        /// <remarks/>
        public GuVUMSATZ UMSATZ {
            get {
                return this.uMSATZField;
            }
            set {
                this.uMSATZField = value;
            }
        }
        
        /// <remarks/>
        public GuVLBESTAND LBESTAND {
            get {
                return this.lBESTANDField;
            }
            set {
                this.lBESTANDField = value;
            }
        }
        
        /// <remarks/>
        public GuVEEIGEN EEIGEN {
            get {
                return this.eEIGENField;
            }
            set {
                this.eEIGENField = value;
            }
        }
        
        /// <remarks/>
        public GuVESONSTGV4 ESONSTGV4 {
            get {
                return this.eSONSTGV4Field;
            }
            set {
                this.eSONSTGV4Field = value;
            }
        }
        
        /// <remarks/>
        public GuVAMGV5a AMGV5a {
            get {
                return this.aMGV5aField;
            }
            set {
                this.aMGV5aField = value;
            }
        }
        
        /// <remarks/>
        public GuVABEZLGV5b ABEZLGV5b {
            get {
                return this.aBEZLGV5bField;
            }
            set {
                this.aBEZLGV5bField = value;
            }
        }
        
        /// <remarks/>
        public GuVPPERSA PPERSA {
            get {
                return this.pPERSAField;
            }
            set {
                this.pPERSAField = value;
            }
        }
        
        /// <remarks/>
        public GuVAABSCHRGES AABSCHRGES {
            get {
                return this.aABSCHRGESField;
            }
            set {
                this.aABSCHRGESField = value;
            }
        }
        
        /// <remarks/>
        public GuVASONSTBET ASONSTBET {
            get {
                return this.aSONSTBETField;
            }
            set {
                this.aSONSTBETField = value;
            }
        }
        
        /// <remarks/>
        public decimal SBETRE {
            get {
                return this.sBETREField;
            }
            set {
                this.sBETREField = value;
            }
        }
        
        /// <remarks/>
        public GuVEBETEIL EBETEIL {
            get {
                return this.eBETEILField;
            }
            set {
                this.eBETEILField = value;
            }
        }
        
        /// <remarks/>
        public GuVEZINS1 EZINS1 {
            get {
                return this.eZINS1Field;
            }
            set {
                this.eZINS1Field = value;
            }
        }
        
        /// <remarks/>
        public GuVEZINS2 EZINS2 {
            get {
                return this.eZINS2Field;
            }
            set {
                this.eZINS2Field = value;
            }
        }
        
        /// <remarks/>
        public GuVEZUSCHR EZUSCHR {
            get {
                return this.eZUSCHRField;
            }
            set {
                this.eZUSCHRField = value;
            }
        }
        
        /// <remarks/>
        public GuVAFINANZ AFINANZ {
            get {
                return this.aFINANZField;
            }
            set {
                this.aFINANZField = value;
            }
        }
        
        /// <remarks/>
        public GuVAZINS AZINS {
            get {
                return this.aZINSField;
            }
            set {
                this.aZINSField = value;
            }
        }
        
        /// <remarks/>
        public decimal SFINE {
            get {
                return this.sFINEField;
            }
            set {
                this.sFINEField = value;
            }
        }
        
        /// <remarks/>
        public decimal SERVORST {
            get {
                return this.sERVORSTField;
            }
            set {
                this.sERVORSTField = value;
            }
        }
        
        /// <remarks/>
        public decimal SEST {
            get {
                return this.sESTField;
            }
            set {
                this.sESTField = value;
            }
        }
        
        /// <remarks/>
        public decimal SENST {
            get {
                return this.sENSTField;
            }
            set {
                this.sENSTField = value;
            }
        }
        
        /// <remarks/>
        public decimal SONSTST {
            get {
                return this.sONSTSTField;
            }
            set {
                this.sONSTSTField = value;
            }
        }
        
        /// <remarks/>
        public decimal SJAHR {
            get {
                return this.sJAHRField;
            }
            set {
                this.sJAHRField = value;
            }
        }
        
        /// <remarks/>
        public decimal SAKAPR {
            get {
                return this.sAKAPRField;
            }
            set {
                this.sAKAPRField = value;
            }
        }
        
        /// <remarks/>
        public decimal SAGEWR {
            get {
                return this.sAGEWRField;
            }
            set {
                this.sAGEWRField = value;
            }
        }
        
        /// <remarks/>
        public decimal SZGEWR {
            get {
                return this.sZGEWRField;
            }
            set {
                this.sZGEWRField = value;
            }
        }
        
        /// <remarks/>
        public decimal GEWVERR {
            get {
                return this.gEWVERRField;
            }
            set {
                this.gEWVERRField = value;
            }
        }
        
        /// <remarks/>
        public decimal SVORJ {
            get {
                return this.sVORJField;
            }
            set {
                this.sVORJField = value;
            }
        }
        
        /// <remarks/>
        public decimal SGEWINN {
            get {
                return this.sGEWINNField;
            }
            set {
                this.sGEWINNField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZ {
        
        private GuVUMSATZELAND eLANDField;
        
        private GuVUMSATZEBERG eBERGField;
        
        private GuVUMSATZEPROD ePRODField;
        
        private GuVUMSATZEENERGIE eENERGIEField;
        
        private GuVUMSATZEWASSER eWASSERField;
        
        private GuVUMSATZEHBAU eHBAUField;
        
        private GuVUMSATZETBAU eTBAUField;
        
        private GuVUMSATZEBAUNE eBAUNEField;
        
        private GuVUMSATZEUNTER eUNTERField;
        
        private GuVUMSATZEGH eGHField;
        
        private GuVUMSATZEEH eEHField;
        
        private GuVUMSATZEPROV ePROVField;
        
        private GuVUMSATZEREP eREPField;
        
        private GuVUMSATZEVERKEHR eVERKEHRField;
        
        private GuVUMSATZEBEHERB eBEHERBField;
        
        private GuVUMSATZEGASTRO eGASTROField;
        
        private GuVUMSATZEIKT eIKTField;
        
        private GuVUMSATZEFINANZ eFINANZField;
        
        private GuVUMSATZEVERMIET eVERMIETField;
        
        private GuVUMSATZEGRUND eGRUNDField;
        
        private GuVUMSATZEFREIB eFREIBField;
        
        private GuVUMSATZESOWIDL eSOWIDLField;
        
        private GuVUMSATZEERZIEH eERZIEHField;
        
        private GuVUMSATZEGESUND eGESUNDField;
        
        private GuVUMSATZEKUNST eKUNSTField;
        
        private GuVUMSATZEPERSDL ePERSDLField;
        
        private GuVUMSATZEINTERN eINTERNField;
        
        private GuVUMSATZESONSTGV1 eSONSTGV1Field;
        
        private decimal betragField;
        
        /// <remarks/>
        public GuVUMSATZELAND ELAND {
            get {
                return this.eLANDField;
            }
            set {
                this.eLANDField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEBERG EBERG {
            get {
                return this.eBERGField;
            }
            set {
                this.eBERGField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEPROD EPROD {
            get {
                return this.ePRODField;
            }
            set {
                this.ePRODField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEENERGIE EENERGIE {
            get {
                return this.eENERGIEField;
            }
            set {
                this.eENERGIEField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEWASSER EWASSER {
            get {
                return this.eWASSERField;
            }
            set {
                this.eWASSERField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEHBAU EHBAU {
            get {
                return this.eHBAUField;
            }
            set {
                this.eHBAUField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZETBAU ETBAU {
            get {
                return this.eTBAUField;
            }
            set {
                this.eTBAUField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEBAUNE EBAUNE {
            get {
                return this.eBAUNEField;
            }
            set {
                this.eBAUNEField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEUNTER EUNTER {
            get {
                return this.eUNTERField;
            }
            set {
                this.eUNTERField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEGH EGH {
            get {
                return this.eGHField;
            }
            set {
                this.eGHField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEEH EEH {
            get {
                return this.eEHField;
            }
            set {
                this.eEHField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEPROV EPROV {
            get {
                return this.ePROVField;
            }
            set {
                this.ePROVField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEREP EREP {
            get {
                return this.eREPField;
            }
            set {
                this.eREPField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEVERKEHR EVERKEHR {
            get {
                return this.eVERKEHRField;
            }
            set {
                this.eVERKEHRField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEBEHERB EBEHERB {
            get {
                return this.eBEHERBField;
            }
            set {
                this.eBEHERBField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEGASTRO EGASTRO {
            get {
                return this.eGASTROField;
            }
            set {
                this.eGASTROField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEIKT EIKT {
            get {
                return this.eIKTField;
            }
            set {
                this.eIKTField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEFINANZ EFINANZ {
            get {
                return this.eFINANZField;
            }
            set {
                this.eFINANZField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEVERMIET EVERMIET {
            get {
                return this.eVERMIETField;
            }
            set {
                this.eVERMIETField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEGRUND EGRUND {
            get {
                return this.eGRUNDField;
            }
            set {
                this.eGRUNDField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEFREIB EFREIB {
            get {
                return this.eFREIBField;
            }
            set {
                this.eFREIBField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZESOWIDL ESOWIDL {
            get {
                return this.eSOWIDLField;
            }
            set {
                this.eSOWIDLField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEERZIEH EERZIEH {
            get {
                return this.eERZIEHField;
            }
            set {
                this.eERZIEHField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEGESUND EGESUND {
            get {
                return this.eGESUNDField;
            }
            set {
                this.eGESUNDField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEKUNST EKUNST {
            get {
                return this.eKUNSTField;
            }
            set {
                this.eKUNSTField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEPERSDL EPERSDL {
            get {
                return this.ePERSDLField;
            }
            set {
                this.ePERSDLField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEINTERN EINTERN {
            get {
                return this.eINTERNField;
            }
            set {
                this.eINTERNField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZESONSTGV1 ESONSTGV1 {
            get {
                return this.eSONSTGV1Field;
            }
            set {
                this.eSONSTGV1Field = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZELAND {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="https://www.statistik.at", IsNullable=false)]
    public partial class Einzelkonto {
        
        private string kontenbezeichnungField;
        
        private decimal kontobetragField;

        /// <remarks/>
        public string Kontenbezeichnung {
            get {
                return this.kontenbezeichnungField;
            }
            set {
                this.kontenbezeichnungField = value;
            }
        }
        
        /// <remarks/>
        public decimal Kontobetrag {
            get {
                return this.kontobetragField;
            }
            set {
                this.kontobetragField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEBERG {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEPROD {
        
        private Einzelkonto[] einzelkontoField;
        
        private GuVUMSATZEPRODELOHN eLOHNField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
        public GuVUMSATZEPRODELOHN ELOHN {
            get {
                return this.eLOHNField;
            }
            set {
                this.eLOHNField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEPRODELOHN {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEENERGIE {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEWASSER {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEHBAU {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZETBAU {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEBAUNE {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEUNTER {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEGH {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEEH {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEPROV {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEREP {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEVERKEHR {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://www.statistik.at")]
    public partial class GuVUMSATZEBEHERB {
        
        private Einzelkonto[] einzelkontoField;
        
        private decimal betragField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Einzelkonto")]
        public Einzelkonto[] Einzelkonto {
            get {
                return this.einzelkontoField;
            }
            set {
                this.einzelkontoField = value;
            }
        }
        
        /// <remarks/>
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
}
