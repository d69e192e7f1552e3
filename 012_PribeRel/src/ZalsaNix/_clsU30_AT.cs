/*
 * Declares a COM interface through which .NET code loads values into a COM object and then asks it
 * to write a PDF through Create_Pdf. The interface holds no state: each accessor and the method
 * forward to the COM object behind the runtime callable wrapper, so assigned values live in that
 * object between calls. Create_Pdf takes only a path and two optional arguments, so any other data
 * it is to use can reach it only through earlier property assignments on the same instance.
 * Strings cross as BSTR, DateTime as COM DATE, bool as VARIANT_BOOL, and double, int and short as
 * their fixed-size numeric equivalents.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZalsaNix
{
	/// <summary>
	/// ComImport with no InterfaceType attribute makes this a dual interface, so its vtable slots
	/// follow IDispatch in declaration order, while late-bound calls go by DispId. Moving,
	/// inserting or deleting a member shifts every later slot, and early-bound calls then land on
	/// the wrong COM method. TypeIdentifier makes the CLR match this type to other declarations by
	/// the Guid, so the Guid string must stay unchanged for the casts to succeed.
	/// </summary>
	[TypeIdentifier]
	[Guid("1B968226-6486-43B3-A650-4397537F2010")]
	[ComImport]
	public interface _clsU30_AT
	{
		/// <summary>
		/// The path goes in and comes back by reference as a BSTR, so the COM side may replace the
		/// string the caller passed, and the caller must read the variable again after the call.
		/// The two trailing arguments are optional on the C# side: leaving both out sends false and
		/// 0. The int result is handed back unchanged, and this interface gives it no meaning.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809678)]
		int Create_Pdf([In][Out][MarshalAs(UnmanagedType.BStr)] ref string Pfad_CreatedPDF, [In] bool Fehlerausgabe = false, [In] int Ahwnd = 0);

		/// <summary>
		/// This property is write-only: it has a setter and no getter, so C# code that reads it
		/// does not compile, and the value stays inside the COM object. The DispId on the property
		/// and on its accessor must agree, because late-bound callers look up the setter by that
		/// id.
		/// </summary>
		[DispId(1745027404)]
		string Verzeichnis_Basis_Pdf
		{
			// [param: MarshalAs(BStr)] makes the marshaler allocate a BSTR for the call, so a null
			// string arrives on the COM side as a null BSTR, not as an empty one.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027404)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This property is write-only like the one above. The DispIds in this block fall by one
		/// per property in declaration order, but the type library fixes these numbers, so they
		/// must not be renumbered to tidy them.
		/// </summary>
		[DispId(1745027403)]
		string Verzeichnis_Erstelltes_PDf
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027403)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// A readable and writable DateTime. By default it crosses as a COM DATE, a double that
		/// counts days with the fraction as time of day, so 1.5 is noon one day after the DATE
		/// epoch, and precision finer than a few milliseconds can be lost.
		/// </summary>
		[DispId(1745027402)]
		DateTime Datum_VON
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027402)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027402)]
			set;
		}

		/// <summary>
		/// This DateTime pairs with Datum_VON. Both are readable and writable, and the interface
		/// does not check their relative order, so any check that one comes before the other
		/// belongs to the caller or to the COM object.
		/// </summary>
		[DispId(1745027401)]
		DateTime Datum_BIS
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027401)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027401)]
			set;
		}

		/// <summary>
		/// One of the few string properties with a getter. Its [return: MarshalAs(BStr)] makes the
		/// marshaler copy the returned BSTR into a managed string and free the native copy, so
		/// callers never handle the BSTR themselves.
		/// </summary>
		[DispId(1745027400)]
		string Steuernummer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027400)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027400)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The bool has no MarshalAs, so the default for a COM interface applies: VARIANT_BOOL,
		/// where true crosses as -1 and false as 0. The property can be both read and written.
		/// </summary>
		[DispId(1745027397)]
		bool Rechnung_Uebermitteln
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027397)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027397)]
			set;
		}

		/// <summary>
		/// This is the first of three numbered string setters (DispIds falling by one) that are
		/// written one by one; none can be read back through this interface.
		/// </summary>
		[DispId(1745027396)]
		string FinanzamtZeile1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027396)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027395)]
		string FinanzamtZeile2
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027395)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027394)]
		string FinanzamtZeile3
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027394)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This group of write-only string setters runs down to UnternehmerAdresse_Zeile3. Each one
		/// takes a separate BSTR, so the interface does no splitting or joining of values across
		/// them.
		/// </summary>
		[DispId(1745027393)]
		string Unternehmer_Strasse
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027393)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027392)]
		string Unternehmer_PLZ
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027392)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The value is taken as a string, not a number, so leading zeros and formatting characters
		/// reach the COM object exactly as the caller wrote them.
		/// </summary>
		[DispId(1745027391)]
		string Unternehmer_Telefonnummer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027391)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027390)]
		string Unternehmer_Ort
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027390)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027389)]
		string Unternehmer_Land
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027389)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This is still a write-only BSTR setter: reading it back from C# is a compile error, so
		/// callers that need the value again must keep their own copy.
		/// </summary>
		[DispId(1745027388)]
		string Unternehmer_Bezeichnung
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027388)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// These three numbered setters follow the same pattern as the FinanzamtZeile group: one
		/// BSTR per property, with DispIds falling by one.
		/// </summary>
		[DispId(1745027387)]
		string UnternehmerAdresse_Zeile1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027387)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027386)]
		string UnternehmerAdresse_Zeile2
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027386)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027385)]
		string UnternehmerAdresse_Zeile3
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027385)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Hausnummer, Stiege and Tuernummer are separate write-only strings. Their values are
		/// passed unparsed, so something like "12a" is accepted at this boundary.
		/// </summary>
		[DispId(1745027384)]
		string Hausnummer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027384)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027383)]
		string Stiege
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027383)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027382)]
		string Tuernummer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027382)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// These are four numbered write-only string setters whose DispIds fall by one from this
		/// one. The interface does not require all four to be set.
		/// </summary>
		[DispId(1745027379)]
		string Steuerliche_Vertretung_Zeile1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027379)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027378)]
		string Steuerliche_Vertretung_Zeile2
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027378)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027377)]
		string Steuerliche_Vertretung_Zeile3
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027377)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027376)]
		string Steuerliche_Vertretung_Zeile4
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027376)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This is a write-only string, unlike the ref path that Create_Pdf takes and can change.
		/// Any link between the two lies inside the COM object, not in this interface.
		/// </summary>
		[DispId(1745027375)]
		string Datei_Erstelltes_PDF
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027375)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The bool is readable and writable and crosses as VARIANT_BOOL. Reading it returns the
		/// COM object's current value, which need not be the last value written from .NET.
		/// </summary>
		[DispId(1745027316)]
		bool Steuernummer_NichtVorhanden
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027316)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027316)]
			set;
		}

		/// <summary>
		/// A readable and writable VARIANT_BOOL flag. A value read back after Create_Pdf reflects
		/// whatever the COM object holds at that point.
		/// </summary>
		[DispId(1745027315)]
		bool UVA_Berichtigt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027315)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027315)]
			set;
		}

		/// <summary>
		/// This DateTime is write-only, unlike Datum_VON and Datum_BIS. It is sent as a COM DATE
		/// and cannot be read back for checking.
		/// </summary>
		[DispId(1745027313)]
		DateTime U31_Datum_VON
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027313)]
			set;
		}

		/// <summary>
		/// This is the write-only partner of U31_Datum_VON. As with the readable pair, the
		/// interface does not enforce any order between the two dates.
		/// </summary>
		[DispId(1745027312)]
		DateTime U31_Datum_BIS
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027312)]
			set;
		}

		/// <summary>
		/// U30_verwenden and U31_verwenden are separate write-only VARIANT_BOOL setters. Nothing
		/// here stops both from being true or both false, so any combination rule is left to the
		/// COM object.
		/// </summary>
		[DispId(1745027311)]
		bool U30_verwenden
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027311)]
			set;
		}

		[DispId(1745027310)]
		bool U31_verwenden
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027310)]
			set;
		}

		/// <summary>
		/// These two flags can be read and written. Each is an independent VARIANT_BOOL, so setting
		/// one has no effect on the other at this level.
		/// </summary>
		[DispId(1745027309)]
		bool RUECKZAHLUNG_Antrag_stellen
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027309)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027309)]
			set;
		}

		[DispId(1745027308)]
		bool UEBERTRAGUNG_Antrag_stellen
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027308)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027308)]
			set;
		}

		/// <summary>
		/// U31_AA_1 to U31_AA_7 are seven numbered string properties with both getter and setter.
		/// Each returned BSTR is copied into a fresh managed string and freed by the marshaler.
		/// </summary>
		[DispId(1745027307)]
		string U31_AA_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027307)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027307)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027306)]
		string U31_AA_2
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027306)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027306)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027305)]
		string U31_AA_3
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027305)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027305)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027304)]
		string U31_AA_4
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027304)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027304)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027303)]
		string U31_AA_5
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027303)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027303)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027302)]
		string U31_AA_6
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027302)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027302)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027301)]
		string U31_AA_7
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027301)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027301)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The seven U31_AA_ZR_n strings are readable and writable like the U31_AA_n series. Their
		/// DispIds continue the same descending run from 1745027300 to 1745027294.
		/// </summary>
		[DispId(1745027300)]
		string U31_AA_ZR_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027300)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027300)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027299)]
		string U31_AA_ZR_2
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027299)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027299)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027298)]
		string U31_AA_ZR_3
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027298)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027298)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027297)]
		string U31_AA_ZR_4
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027297)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027297)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027296)]
		string U31_AA_ZR_5
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027296)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027296)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027295)]
		string U31_AA_ZR_6
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027295)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027295)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027294)]
		string U31_AA_ZR_7
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027294)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027294)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This is the first of seven double properties that can be read and written. As binary
		/// floating point, a value such as 0.1 has no exact form, so round amounts before comparing
		/// values read back.
		/// </summary>
		[DispId(1745027293)]
		double U31_AA_Betrag_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027293)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027293)]
			set;
		}

		[DispId(1745027292)]
		double U31_AA_Betrag_2
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027292)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027292)]
			set;
		}

		[DispId(1745027291)]
		double U31_AA_Betrag_3
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027291)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027291)]
			set;
		}

		/// <summary>
		/// Betrag_4 to Betrag_7 continue the same double pattern. Each number crosses unchanged as
		/// an 8-byte IEEE value, with no currency or decimal conversion.
		/// </summary>
		[DispId(1745027290)]
		double U31_AA_Betrag_4
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027290)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027290)]
			set;
		}

		[DispId(1745027289)]
		double U31_AA_Betrag_5
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027289)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027289)]
			set;
		}

		[DispId(1745027288)]
		double U31_AA_Betrag_6
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027288)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027288)]
			set;
		}

		/// <summary>
		/// This is the last of the seven numbered doubles. Its DispId, 1745027287, closes the
		/// descending run that began at U31_AA_Betrag_1.
		/// </summary>
		[DispId(1745027287)]
		double U31_AA_Betrag_7
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027287)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027287)]
			set;
		}

		/// <summary>
		/// The month and quarter properties here are strings with getters and setters, so the
		/// interface accepts any text and does not check a range.
		/// </summary>
		[DispId(1745027190)]
		string AS30Kalendermonat
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027190)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027190)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027189)]
		string AS30Kalendervierteljahr
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027189)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027189)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This is a readable and writable double. In contrast, AS32Betrag_1 below is write-only,
		/// so only this amount can be read back through the interface.
		/// </summary>
		[DispId(1745027187)]
		double AS31Betrag
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027187)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027187)]
			set;
		}

		/// <summary>
		/// Three readable and writable BSTR strings. A null assignment arrives as a null BSTR, and
		/// the value read back may be an empty string or null, depending on the COM object.
		/// </summary>
		[DispId(1745027186)]
		string AS31Steuernummer
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027186)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027186)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027185)]
		string AS31BezeichnungFAMT
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027185)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027185)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027184)]
		string AS31Kalendermonat
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027184)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027184)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027183)]
		string AS31Kalendervierteljahr
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027183)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027183)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// A write-only double. Values such as NaN or infinity are passed as they are, because the
		/// interface does no validation.
		/// </summary>
		[DispId(1745027182)]
		double AS32Betrag_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027182)]
			set;
		}

		/// <summary>
		/// A write-only VARIANT_BOOL, so the caller cannot read back the state it set.
		/// </summary>
		[DispId(1745027180)]
		bool AS32Unbar_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027180)]
			set;
		}

		/// <summary>
		/// The AS32..._1 strings here are write-only BSTRs. Their text, including spaces and letter
		/// case, is passed exactly as given, with no format checking at this layer.
		/// </summary>
		[DispId(1745027178)]
		string AS32BIC_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027178)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027176)]
		string AS32IBAN_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027176)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027174)]
		string AS32Kontowortlaut_1
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027174)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The KZ..._txt series starts here. Each is a write-only string, so numeric values must be
		/// formatted by the caller, and the choice of decimal separator and culture decides what
		/// the COM object receives.
		/// </summary>
		[DispId(1745027147)]
		string KZ000_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027147)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027146)]
		string KZ001_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027146)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027145)]
		string KZ021_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027145)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027144)]
		string KZ011_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027144)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027143)]
		string KZ012_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027143)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027142)]
		string KZ015_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027142)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027141)]
		string KZ017_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027141)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027140)]
		string KZ018_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027140)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027139)]
		string KZ019_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027139)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027138)]
		string KZ016_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027138)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027137)]
		string KZ020_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027137)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The ..BMG_txt setters have matching ..UST_txt setters further down with different
		/// DispIds. Setting one does not set the other through this interface.
		/// </summary>
		[DispId(1745027136)]
		string KZ022BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027136)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027135)]
		string KZ029BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027135)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027134)]
		string KZ025BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027134)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027132)]
		string KZ037BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027132)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027131)]
		string KZ052BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027131)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027130)]
		string KZ038BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027130)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027129)]
		string KZ056_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027129)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027128)]
		string KZ057_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027128)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027127)]
		string KZ048_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027127)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027126)]
		string KZ044_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027126)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027125)]
		string KZ032_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027125)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027124)]
		string KZ070_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027124)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027123)]
		string KZ071_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027123)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027122)]
		string KZ072BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027122)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027121)]
		string KZ073BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027121)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027119)]
		string KZ088BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027119)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// More write-only KZ text setters. Their DispIds keep falling by one per property, so
		/// inserting a new member between them would also shift later vtable slots.
		/// </summary>
		[DispId(1745027118)]
		string KZ076_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027118)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027117)]
		string KZ077_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027117)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027116)]
		string KZ060_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027116)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027115)]
		string KZ061_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027115)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027114)]
		string KZ065_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027114)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027113)]
		string KZ066_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027113)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027112)]
		string KZ082_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027112)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027111)]
		string KZ087_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027111)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027110)]
		string KZ089_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027110)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027109)]
		string KZ083_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027109)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027108)]
		string KZ064_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027108)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027107)]
		string KZ062_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027107)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027106)]
		string KZ063_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027106)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027105)]
		string KZ067_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027105)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This is the last plain KZ text setter before the UST series. Its DispId, 1745027102,
		/// sits three below the setter before it.
		/// </summary>
		[DispId(1745027102)]
		string KZ090_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027102)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The ..UST_txt series starts here, the write-only string partners of the ..BMG_txt
		/// setters. Each takes its own BSTR, so keeping pairs consistent is up to the caller.
		/// </summary>
		[DispId(1745027101)]
		string KZ022UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027101)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027100)]
		string KZ029UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027100)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027099)]
		string KZ025UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027099)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027097)]
		string KZ037UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027097)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027096)]
		string KZ052UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027096)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027095)]
		string KZ038UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027095)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027094)]
		string KZ072UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027094)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027093)]
		string KZ073UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027093)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027091)]
		string KZ088UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027091)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Unlike the nearby totals, this string has a getter, so code can read back whatever text
		/// the COM object holds for it after other assignments or after Create_Pdf.
		/// </summary>
		[DispId(1745027090)]
		string Gesamtbetrag_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027090)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027090)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The identifier contains a non-ASCII letter. Early binding calls through the vtable slot
		/// and late binding calls by DispId, so the spelling does not affect which COM member runs,
		/// but renaming it here still breaks C# callers.
		/// </summary>
		[DispId(1745027089)]
		string Übertrag_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027089)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027088)]
		string Gesamtbetrag_INNERG_ERWERBE_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027088)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027087)]
		string Gesamtbetrag_abziehbarer_VST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027087)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027086)]
		string Summe_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027086)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This string can be read and written with BSTR marshaling on both sides, so the caller
		/// can read back the current text before setting a new one.
		/// </summary>
		[DispId(1745027085)]
		string ZifferABS6_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027085)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027085)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// This is another write-only KZ text setter, placed after the total and sum strings in
		/// declaration order.
		/// </summary>
		[DispId(1745027084)]
		string KZ095_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027084)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// A write-only VARIANT_BOOL. Its effect is not visible through this interface.
		/// </summary>
		[DispId(1745027083)]
		bool Programm_FiBu
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027083)]
			set;
		}

		/// <summary>
		/// A 32-bit int that can be read and written. The interface gives its values no meaning, so
		/// code that reads it must follow the conventions of the COM object.
		/// </summary>
		[DispId(1745027082)]
		int Formular_gueltig
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027082)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027082)]
			set;
		}

		/// <summary>
		/// A readable and writable VARIANT_BOOL. Because it can be read back, callers can save and
		/// restore it around a Create_Pdf call.
		/// </summary>
		[DispId(1745027081)]
		bool Formulare_nicht_anzeigen
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027081)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027081)]
			set;
		}

		/// <summary>
		/// A write-only BSTR setter like the others, so the value cannot be read back through this
		/// interface.
		/// </summary>
		[DispId(1745027072)]
		string UnlockKey
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027072)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The DispIds jump up from here (1745027442 and above) while declaration order goes on.
		/// This shows that vtable slots come from position in the declaration and late-bound calls
		/// from the DispId, and that both must be kept as they are.
		/// </summary>
		[DispId(1745027442)]
		string KZ006BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027442)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027441)]
		string KZ007BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027441)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027440)]
		string KZ008BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027440)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027439)]
		string KZ006UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027439)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027438)]
		string KZ007UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027438)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027437)]
		string KZ008UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027437)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// KZ009 and KZ010 follow the same BMG/UST pairing, with DispIds 1745027454 down to
		/// 1745027451, higher again than the block before.
		/// </summary>
		[DispId(1745027454)]
		string KZ009BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027454)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027453)]
		string KZ010BMG_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027453)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027452)]
		string KZ009UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027452)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027451)]
		string KZ010UST_txt
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027451)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// A write-only 16-bit signed short, with a range of -32768 to 32767. Passing a larger int
		/// needs a cast, and an unchecked cast wraps, so (short)40000 becomes -25536.
		/// </summary>
		[DispId(1745027461)]
		short FinanzamtAuswahl
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027461)]
			set;
		}

		/// <summary>
		/// AS32Monat and AS32Quartal are write-only strings. Like the AS30/AS31 month and quarter
		/// strings, they take any text without checking a range.
		/// </summary>
		[DispId(1745027460)]
		string AS32Monat
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027460)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027459)]
		string AS32Quartal
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027459)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// AS32BetragAusUVA and AS32BetragAusGS are separate write-only VARIANT_BOOL setters. The
		/// interface allows both to be true at once, so any exclusivity must be enforced by the
		/// caller.
		/// </summary>
		[DispId(1745027458)]
		bool AS32BetragAusUVA
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027458)]
			set;
		}

		[DispId(1745027457)]
		bool AS32BetragAusGS
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027457)]
			set;
		}
	}
}
