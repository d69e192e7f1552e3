/*
 * Declares a COM interface that managed code uses to read and write text, number, flag and date
 * values on an unmanaged object, and to call Create_Pdf, which takes a path string by reference
 * and returns an int. There is no managed implementation: casting a COM object to this type gives
 * a runtime wrapper that turns each member into a call on the object's vtable. Strings cross as
 * BSTRs, bools as VARIANT_BOOL and DateTime as OLE DATE. All state lives in the COM object, so
 * values set through one reference are the object's values for every other reference to it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZalsaNix
{
    /// <summary>
    /// Instances cannot be created with new; they come from casting a COM object, and that cast
    /// queries the object for the Guid below, so a changed Guid makes the cast throw
    /// InvalidCastException. TypeIdentifier lets the runtime treat this declaration as the same
    /// type as another declaration with the same Guid in a different assembly.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("F869ABF6-6D7A-47E1-A4C9-9A781D552697")]
    public interface _clsUSt1A_DE
    {
        /// <summary>
        /// With no InterfaceType attribute the interface is dual, so slots 0 to 6 belong to
        /// IUnknown and IDispatch and this first member takes slot 7. The ref BSTR is sent in and
        /// whatever the object writes back replaces the caller's variable, so a variable must be
        /// passed, not a literal. When Fehlerausgabe and Ahwnd are omitted, C# supplies false and 0
        /// at the call site. The meaning of the returned int is not defined here.
        /// </summary>
        [DispId(1610809446), MethodImpl(MethodImplOptions.InternalCall)]
        int Create_Pdf([MarshalAs(UnmanagedType.BStr), In, Out] ref string Pfad_CreatedPDF, [In] bool Fehlerausgabe = false, [In] int Ahwnd = 0);

        /// <summary>
        /// Each accessor takes its own vtable slot, getter before setter, in declaration order. For
        /// example, this getter is slot 8, its setter slot 9, and the next property's getter slot
        /// 10. Adding, removing or reordering any accessor shifts every later slot. The DispId on
        /// the property and on both of its accessors must be the same value.
        /// </summary>
        [DispId(1745027171)]
        string Verzeichnis_Basis_Pdf { [DispId(1745027171), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027171), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// On a get, the returned BSTR is copied into a managed string. The setter is marked In, so
        /// the value only flows to the object. Setting null passes a null BSTR rather than an empty
        /// string.
        /// </summary>
        [DispId(1745027170)]
        string Verzeichnis_Erstelltes_PDf { [DispId(1745027170), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027170), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027169)]
        string Datei_Erstelltes_PDF { [DispId(1745027169), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027169), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027168)]
        string Steuernummer { [DispId(1745027168), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027168), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027167)]
        string Finanzamt_Name { [DispId(1745027167), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027167), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027166)]
        string Finanzamt_Strasse { [DispId(1745027166), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027166), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027165)]
        string Finanzamt_PLZ { [DispId(1745027165), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027165), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027164)]
        string Finanzamt_Ort { [DispId(1745027164), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027164), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027163)]
        string Unternehmer_Name { [DispId(1745027163), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027163), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027161)]
        string Unternehmer_Strasse { [DispId(1745027161), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027161), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027160)]
        string Unternehmer_PLZ { [DispId(1745027160), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027160), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027159)]
        string Unternehmer_Ort { [DispId(1745027159), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027159), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027158)]
        string Unternehmer_Telefon { [DispId(1745027158), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027158), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// The value crosses as a 16-bit integer, so an int needs an explicit cast. An unchecked
        /// cast of 40000 arrives as -25536.
        /// </summary>
        [DispId(1745027157)]
        short AbgabeMonat { [DispId(1745027157), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027157), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027156)]
        short AbgabeQuartal { [DispId(1745027156), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027156), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// Each declared type must match the COM signature exactly. Changing this int to short, or
        /// AbgabeMonat's short to int, would pass a value of the wrong size in that slot.
        /// </summary>
        [DispId(1745027155)]
        int AbgabeJahr { [DispId(1745027155), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027155), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// bool crosses as VARIANT_BOOL, so true is sent as -1 and false as 0. On a get, any
        /// nonzero value from the object reads as true.
        /// </summary>
        [DispId(1745027154)]
        bool Berichtigte_Anmeldung { [DispId(1745027154), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027154), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// doubles cross unchanged as 8-byte IEEE values. Nothing on the managed side rounds or
        /// range-checks them, so any rounding happens only where the object does it.
        /// </summary>
        [DispId(1745027153)]
        double KZ_41 { [DispId(1745027153), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027153), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027152)]
        double KZ_44 { [DispId(1745027152), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027152), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027151)]
        double KZ_49 { [DispId(1745027151), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027151), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027150)]
        double KZ_43 { [DispId(1745027150), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027150), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027149)]
        double KZ_48 { [DispId(1745027149), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027149), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027148)]
        double KZ_81 { [DispId(1745027148), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027148), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027146)]
        double KZ_86 { [DispId(1745027146), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027146), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027145)]
        double KZ_35 { [DispId(1745027145), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027145), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027144)]
        double KZ_77 { [DispId(1745027144), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027144), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027143)]
        double KZ_76 { [DispId(1745027143), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027143), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027142)]
        double KZ_91 { [DispId(1745027142), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027142), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027141)]
        double KZ_89 { [DispId(1745027141), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027141), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027139)]
        double KZ_93 { [DispId(1745027139), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027139), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027138)]
        double KZ_95 { [DispId(1745027138), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027138), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027137)]
        double KZ_94 { [DispId(1745027137), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027137), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027136)]
        double KZ_42 { [DispId(1745027136), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027136), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027134)]
        double KZ_60 { [DispId(1745027134), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027134), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027133)]
        double KZ_21 { [DispId(1745027133), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027133), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027132)]
        double KZ_45 { [DispId(1745027132), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027132), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// Late-bound callers find a member only by its DispId, so the id here must equal the
        /// object's own id for this member. Ids are not required to be consecutive between
        /// neighbouring members.
        /// </summary>
        [DispId(1745027131)]
        double Steuer_81 { [DispId(1745027131), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027131), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027129)]
        double Steuer_86 { [DispId(1745027129), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027129), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027128)]
        double Steuer_36 { [DispId(1745027128), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027128), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027127)]
        double Steuer_80 { [DispId(1745027127), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027127), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027126)]
        double Steuer_89 { [DispId(1745027126), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027126), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027124)]
        double Steuer_93 { [DispId(1745027124), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027124), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027123)]
        double Steuer_98 { [DispId(1745027123), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027123), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027122)]
        double Steuer_96 { [DispId(1745027122), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027122), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027121)]
        double KZ_46 { [DispId(1745027121), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027121), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027119)]
        double KZ_73 { [DispId(1745027119), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027119), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027117)]
        double KZ_84 { [DispId(1745027117), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027117), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027115)]
        double Steuer_47 { [DispId(1745027115), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027115), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027114)]
        double Steuer_74 { [DispId(1745027114), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027114), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027112)]
        double Steuer_85 { [DispId(1745027112), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027112), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027111)]
        double Steuer_65 { [DispId(1745027111), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027111), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027110)]
        double Steuer_66 { [DispId(1745027110), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027110), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027109)]
        double Steuer_61 { [DispId(1745027109), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027109), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027108)]
        double Steuer_62 { [DispId(1745027108), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027108), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027107)]
        double Steuer_67 { [DispId(1745027107), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027107), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027106)]
        double Steuer_63 { [DispId(1745027106), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027106), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027105)]
        double Steuer_64 { [DispId(1745027105), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027105), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027104)]
        double Steuer_59 { [DispId(1745027104), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027104), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027103)]
        double Steuer_69 { [DispId(1745027103), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027103), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027101)]
        double Steuer_39 { [DispId(1745027101), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027101), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027100)]
        double Steuer_83 { [DispId(1745027100), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027100), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// This bool property sits among the doubles. Its two slots still depend only on its
        /// position in the declaration, not on its type or its DispId.
        /// </summary>
        [DispId(1745027099)]
        bool KZ_29 { [DispId(1745027099), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027099), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027098)]
        bool KZ_26 { [DispId(1745027098), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027098), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// The setter is declared alongside the getter, so managed code can write this value as
        /// well as read it. Whatever the object does with the value happens on its own side.
        /// </summary>
        [DispId(1745027097)]
        double GesamtSumme1 { [DispId(1745027097), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027097), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027096)]
        bool Steuerliche_Vertretung_Datenlieferant { [DispId(1745027096), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027096), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// Like the other string properties, both accessors go through BSTR conversion. Each get
        /// returns a fresh managed string, so repeated reads do not give the same instance.
        /// </summary>
        [DispId(1745027095)]
        string Steuerliche_Vertretung_Vor_Zuname { [DispId(1745027095), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027095), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027094)]
        string Steuerliche_Vertretung_Zusatz { [DispId(1745027094), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027094), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027093)]
        string Steuerliche_Vertretung_StrasseNr { [DispId(1745027093), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027093), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027092)]
        string Steuerliche_Vertretung_PLZ { [DispId(1745027092), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027092), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1745027091)]
        string Steuerliche_Vertretung_Ort { [DispId(1745027091), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1745027091), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// DateTime crosses as an OLE DATE: whole days are the integer part and the time of day is
        /// the fraction, so one day later adds 1.0 and noon adds 0.5. DateTimeKind is not carried,
        /// so a value read back has Kind Unspecified. DateTime.MinValue is sent as 0.0 and reads
        /// back as the OLE zero date, not as MinValue.
        /// </summary>
        [DispId(1745027084)]
        DateTime Datum_UST { [DispId(1745027084), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027084), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// A 32-bit signed integer holds no leading zeros, so a number written with them, such as
        /// 0123, reads back as 123.
        /// </summary>
        [DispId(1745027080)]
        int Finanzamtsnummer { [DispId(1745027080), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027080), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// This property has only a setter, so it takes a single vtable slot and managed code
        /// cannot read it back. Reading it is a compile-time error. The string goes in as a BSTR.
        /// </summary>
        [DispId(1745027072)]
        string UnlockKey { [DispId(1745027072), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// This member has a higher DispId than UnlockKey yet is declared after it. That placement
        /// only works because vtable slots follow declaration order while DispIds do not. Moving it
        /// elsewhere would break early-bound calls to it and to every member after it.
        /// </summary>
        [DispId(1745027184)]
        bool KZ_23 { [DispId(1745027184), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027184), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(1745027190)]
        double KZ_87 { [DispId(1745027190), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027190), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// Counting seven inherited slots, one for Create_Pdf, two each for 75 read-write
        /// properties and one for UnlockKey, this getter is slot 157 and its setter slot 158. A new
        /// member must sit at the position it has in the COM object's vtable, not wherever is
        /// convenient here.
        /// </summary>
        [DispId(1745027189)]
        double KZ_90 { [DispId(1745027189), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1745027189), MethodImpl(MethodImplOptions.InternalCall)] set; }
    }
}
