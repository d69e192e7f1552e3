namespace WelnoVex.uploadService
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://finanzonline.bmf.gv.at/fon/ws/fileupload")]
    public enum fileuploadRequestArt
    {
        U30,
        JAHR_ERKL,
        L1,
        KOM,
        SB,
        [System.Xml.Serialization.XmlEnumAttribute("108")]
        Item108,
        [System.Xml.Serialization.XmlEnumAttribute("108AB")]
        Item108AB,
        U13,
        JAB,
        IVF,
        RZ,
        DUE,
        UEB,
        FVAN,
        ZEAN,
        SBS,
        KOMU,
        EUST,
        TVW,
        SBZ,
        BIL,
        VAT,
        VATAB,
        BET,
        LFH,
        FPH,
        NOVA,
        STAB,
        KA1,
        KDUEB,
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="https://finanzonline.bmf.gv.at/fon/ws/fileupload")]
    public enum fileuploadRequestUebermittlung
    {
        T,
        P,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void uploadCompletedEventHandler(object sender, uploadCompletedEventArgs e);
}
