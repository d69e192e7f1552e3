/*
 * Lists image identifiers, starting with KeinBild. No member has an explicit value, so each takes
 * its position from 0 upward, and KeinBild is also the default value. Inserting, removing or
 * reordering a member shifts the number of every later member. Any stored or cast numbers then
 * point at a different entry. New members therefore belong at the end.
 */
namespace Dorririo.VelreNor.FrameWork
{
	public enum ENUM_Bilder
	{
		KeinBild,
		Abbrechen,
		Access,
		AccessKennwort,
		Aktualisieren,
		Allgemein,
		Auswahl,
		Auswahl_alle,
		Auswahl_aufheben,
		Benutzer,
		
		cbFalse,
		cbTrue,
		ComboBox,
		ComboDropDown,
		
		Datenansicht,
		Datenbank_einfügen,
		Datenbank_löschen,
		Design,
		Drucken,
		Drucken_Einstellungen,

		Einfügen,
		Einstellungen,
		EMail,
		Entsperren,
		ExitWindow,
		Expand_Minus,
		Expand_Plus,
		Export,

		Filter,
		FilterEntfernen,

		Gruppenzuordnung,

		Hilfe,

		Import,
		Internet,
		
		Kalender,
		Kennwort,
		Kopieren,
		Kopieren_Mandant,

		LohnLight,
		Löschen,
		Lupe,

		Mandant,
		MoveFirst,
		MoveFrage,
		MoveLast,
		MoveNext,
		MovePrevious,
		MsgBox_Fehler,
		MsgBox_Frage,
		MsgBox_Hinweis,
		MsgBox_Info,

		Neu,
		
		Öffnen,

		Pfeil_rechts,
		Protokoll,

		Rückgängig,

		Schließen,
		Schlüssel,
		SendToFront,
		SendToBack,

		Speichern,
		Sperren,
		SQLServer,
		Suchen,
		
		Weiter,
		Wizzard,
		Wizzard_disabled,
		Zeile_entfernen,
		Zurück,

		#region ImageCollectionBilder (doppelt)

		ComboPopup,
		Fehler,
		Für_Alle,
		Info,
		Info_Deac,
		OK,
		Pfeil_rauf,
		Pfeil_runter,
		Schritt_Pause,
		Schritt_Play,
		Schritt_Stop,
		SmallLine,
		Summe,

		#endregion

		Speichern_Neu,
		Wechsel,
		Zeile_Neu,
		SortAZ,
		SortZA,
		MoveFirstVertical,
		MoveLastVertical,
		MoveNextVertical,
		MovePreviousVertical,

		Grid_Gruppierung,
		Grid_Spaltenauswahl,
		Grid_Filter,
		Grid_Formatierung,

		Schriftart,

		Standardeinstellungen,
		PasswortAuge
	}
}
