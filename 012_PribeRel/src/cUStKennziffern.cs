/*
 * Supplies two fixed catalogues of cUStKennziffer entries, one from Kennziffern and one from
 * DEKennziffern. Neither method reads state or any data source; each call builds a new list from
 * literal entries, so a caller may sort, filter or change the result without affecting later
 * calls. Each entry carries an integer Nr, a three-digit Kennziffer text and a Beschreibung that
 * is empty for many codes. A lookup has to choose Nr or Kennziffer as its key, because the text
 * keeps its leading zeros while the number does not.
 */
using System.Collections.Generic;

namespace PribeRel {
	/// <summary>
	/// Has no fields, so an instance is only needed to reach the two list methods, and every
	/// instance returns the same content.
	/// </summary>
	public sealed class cUStKennziffern {

		#region Methods

        /// <summary>
        /// Returns 49 entries in ascending order of Nr, from 1 up to 90. In every entry Kennziffer
        /// is Nr written with three digits and leading zeros, so Nr 6 pairs with "006"; a search
        /// for the text "6" finds nothing, while a search for Nr 6 finds that entry.
        /// </summary>
        public List<cUStKennziffer> Kennziffern() {
            // Entries whose Beschreibung is empty are still part of the catalogue, so a caption
            // built from Beschreibung alone would show nothing for them.
            return new List<cUStKennziffer> {
                new cUStKennziffer { Nr = 1, Kennziffer = "001", Beschreibung = "" },
                new cUStKennziffer { Nr = 5, Kennziffer = "005", Beschreibung = "" },
                new cUStKennziffer { Nr = 6, Kennziffer = "006", Beschreibung = "USt 13 %" },
                new cUStKennziffer { Nr = 7, Kennziffer = "007", Beschreibung = "USt 7 % (pausch. LW)" },
                new cUStKennziffer { Nr = 8, Kennziffer = "008", Beschreibung = "008 = 065 - innergem. Erw. 13 %" },
                new cUStKennziffer { Nr = 9, Kennziffer = "009", Beschreibung = "USt 5 % (Umsätze zwischen 1.7.2020 bis 31.12.2021)" },
                new cUStKennziffer { Nr = 10, Kennziffer = "010", Beschreibung = "5 % gem. § 28 Abs. 52 Z 1 (Umsätze zwischen 1.7.2020 bis 31.12.2021)" },
                new cUStKennziffer { Nr = 11, Kennziffer = "011", Beschreibung = "USt Drittland" },
                new cUStKennziffer { Nr = 12, Kennziffer = "012", Beschreibung = "" },
                new cUStKennziffer { Nr = 15, Kennziffer = "015", Beschreibung = "" },
                new cUStKennziffer { Nr = 16, Kennziffer = "016", Beschreibung = "" },
                new cUStKennziffer { Nr = 17, Kennziffer = "017", Beschreibung = "USt EU" },
                new cUStKennziffer { Nr = 18, Kennziffer = "018", Beschreibung = "" },
                new cUStKennziffer { Nr = 19, Kennziffer = "019", Beschreibung = "" },
                new cUStKennziffer { Nr = 20, Kennziffer = "020", Beschreibung = "" },
                new cUStKennziffer { Nr = 21, Kennziffer = "021", Beschreibung = "Reverse Charge Umsätze" },
                new cUStKennziffer { Nr = 22, Kennziffer = "022", Beschreibung = "USt 20 %" },
                new cUStKennziffer { Nr = 23, Kennziffer = "023", Beschreibung = "18% Normalsteuersatz" },
                new cUStKennziffer { Nr = 25, Kennziffer = "025", Beschreibung = "USt 12 %" },
                new cUStKennziffer { Nr = 26, Kennziffer = "026", Beschreibung = "14 % Restauration, Wein" },
                new cUStKennziffer { Nr = 29, Kennziffer = "029", Beschreibung = "USt 10 %" },
                new cUStKennziffer { Nr = 30, Kennziffer = "030", Beschreibung = "8 % ermäßigter Steuersatz" },
                new cUStKennziffer { Nr = 32, Kennziffer = "032", Beschreibung = " = 089 Steuerschuld gem. § 19 Abs. 1d (Schrott) - ab 2009" },
                new cUStKennziffer { Nr = 35, Kennziffer = "035", Beschreibung = "USt 16 %" },
                new cUStKennziffer { Nr = 36, Kennziffer = "036", Beschreibung = "14 % Zollausschlussgebiete" },
                new cUStKennziffer { Nr = 37, Kennziffer = "037", Beschreibung = "USt 19 % (ab 1.7.2007)" },
                new cUStKennziffer { Nr = 44, Kennziffer = "044", Beschreibung = "044 = 087 - Steuerschuld gem. § 19 Abs. 1b" },
                new cUStKennziffer { Nr = 48, Kennziffer = "048", Beschreibung = "048 = 082 - Steuerschuld gem. § 19 Abs. 1a (Bauleistungen)" },
                new cUStKennziffer { Nr = 50, Kennziffer = "050", Beschreibung = "4% Zusatzsteuer f. Landwirte" },
                new cUStKennziffer { Nr = 52, Kennziffer = "052", Beschreibung = "USt 10% (pauschal. LW)" },
                new cUStKennziffer { Nr = 53, Kennziffer = "053", Beschreibung = "2% Zusatzsteuer f. Landwirte" },
                new cUStKennziffer { Nr = 56, Kennziffer = "056", Beschreibung = "" },
                new cUStKennziffer { Nr = 57, Kennziffer = "057", Beschreibung = "057 = 066 - Reverse Charge" },
                new cUStKennziffer { Nr = 60, Kennziffer = "060", Beschreibung = "abziehbare VSt" },
                new cUStKennziffer { Nr = 61, Kennziffer = "061", Beschreibung = "" },
                new cUStKennziffer { Nr = 62, Kennziffer = "062", Beschreibung = "" },
                new cUStKennziffer { Nr = 63, Kennziffer = "063", Beschreibung = "" },
                new cUStKennziffer { Nr = 64, Kennziffer = "064", Beschreibung = "" },
                new cUStKennziffer { Nr = 67, Kennziffer = "067", Beschreibung = "" },
                new cUStKennziffer { Nr = 71, Kennziffer = "071", Beschreibung = "innergem. Erw. steuerfrei" },
                new cUStKennziffer { Nr = 72, Kennziffer = "072", Beschreibung = "072 = 065 - innergem. Erw. 20%" },
                new cUStKennziffer { Nr = 73, Kennziffer = "073", Beschreibung = "073 = 065 - innergem. Erw. 10%" },
                new cUStKennziffer { Nr = 75, Kennziffer = "075", Beschreibung = "075 = 065 - innergem. Erw. 16%" },
                new cUStKennziffer { Nr = 76, Kennziffer = "076", Beschreibung = "" },
                new cUStKennziffer { Nr = 77, Kennziffer = "077", Beschreibung = "" },
                new cUStKennziffer { Nr = 83, Kennziffer = "083", Beschreibung = "" },
                new cUStKennziffer { Nr = 88, Kennziffer = "088", Beschreibung = "088 = 065 - innergem. Erw. 19% (ab 1.7.2007)" },
                new cUStKennziffer { Nr = 89, Kennziffer = "089", Beschreibung = "" },
                new cUStKennziffer { Nr = 90, Kennziffer = "090", Beschreibung = "090 - USt Berichtigungen" }
            };
        }

        /// <summary>
        /// Returns the second catalogue, whose entries are not sorted by Nr: 68 follows 42, 81
        /// follows 51 and 21 follows 60, so callers that need order must sort the result. The same
        /// code can carry different text in the two catalogues; searching for Kennziffer "035"
        /// gives "USt 16 %" from Kennziffern but "USt sonst. Prozentsätze" from here, so the
        /// catalogue must be chosen before a code is looked up.
        /// </summary>
        public List<cUStKennziffer> DEKennziffern() {
            // Built from literals like the other list, with its own Beschreibung texts that do not
            // depend on those in Kennziffern.
            return new List<cUStKennziffer> {
                new cUStKennziffer { Nr = 35, Kennziffer = "035", Beschreibung = "USt sonst. Prozentsätze" },
                new cUStKennziffer { Nr = 36, Kennziffer = "036", Beschreibung = "" },
                new cUStKennziffer { Nr = 39, Kennziffer = "039", Beschreibung = "" },
                new cUStKennziffer { Nr = 41, Kennziffer = "041", Beschreibung = "USt EU" },
                new cUStKennziffer { Nr = 42, Kennziffer = "042", Beschreibung = "" },
                new cUStKennziffer { Nr = 68, Kennziffer = "068", Beschreibung = "" },
                new cUStKennziffer { Nr = 43, Kennziffer = "043", Beschreibung = "" },
                new cUStKennziffer { Nr = 44, Kennziffer = "044", Beschreibung = "" },
                new cUStKennziffer { Nr = 45, Kennziffer = "045", Beschreibung = "" },
                new cUStKennziffer { Nr = 48, Kennziffer = "048", Beschreibung = "" },
                new cUStKennziffer { Nr = 49, Kennziffer = "049", Beschreibung = "" },
                new cUStKennziffer { Nr = 51, Kennziffer = "051", Beschreibung = "USt 16% (bis 2006)" },
                new cUStKennziffer { Nr = 81, Kennziffer = "081", Beschreibung = "USt 19%" },
                new cUStKennziffer { Nr = 46, Kennziffer = "046", Beschreibung = "46 = 67 Sonstige Leistungen gem. § 13" },
                new cUStKennziffer { Nr = 52, Kennziffer = "052", Beschreibung = "52 = 67 Leistungen gem. § 13 Abs. 1 Satz 1 Nr. 1 und 5 UStG" },
                new cUStKennziffer { Nr = 53, Kennziffer = "053", Beschreibung = "USt Lieferungen"},
                new cUStKennziffer { Nr = 54, Kennziffer = "054", Beschreibung = "USt Reverse Charge 16% (bis 2004)"},
                new cUStKennziffer { Nr = 55, Kennziffer = "055", Beschreibung = "USt Reverse Charge 7% (bis 2004)"},
                new cUStKennziffer { Nr = 57, Kennziffer = "057", Beschreibung = "USt Reverse Charge sonst. Prozentsätze (bis 2004)"},
                new cUStKennziffer { Nr = 49, Kennziffer = "058", Beschreibung = ""},
                new cUStKennziffer { Nr = 59, Kennziffer = "059", Beschreibung = ""},
                new cUStKennziffer { Nr = 60, Kennziffer = "060", Beschreibung = ""},
                new cUStKennziffer { Nr = 21, Kennziffer = "021", Beschreibung = ""},
                new cUStKennziffer { Nr = 62, Kennziffer = "062", Beschreibung = "Einfuhr USt"},
                new cUStKennziffer { Nr = 63, Kennziffer = "063", Beschreibung = ""},
                new cUStKennziffer { Nr = 64, Kennziffer = "064", Beschreibung = ""},
                new cUStKennziffer { Nr = 65, Kennziffer = "065", Beschreibung = ""},
                new cUStKennziffer { Nr = 66, Kennziffer = "066", Beschreibung = "abziehbare VSt" },
                new cUStKennziffer { Nr = 69, Kennziffer = "069", Beschreibung = ""},
                new cUStKennziffer { Nr = 70, Kennziffer = "070", Beschreibung = ""},
                new cUStKennziffer { Nr = 73, Kennziffer = "073", Beschreibung = "73 = 67 Vorsteuerbeträge aus Leistungen im Sinne des § 13b UStG"},
                new cUStKennziffer { Nr = 78, Kennziffer = "078", Beschreibung = "78 = 67 Vorsteuerbeträge aus Leistungen im Sinne des § 13b UStG"},
                new cUStKennziffer { Nr = 74, Kennziffer = "074", Beschreibung = ""},
                new cUStKennziffer { Nr = 76, Kennziffer = "076", Beschreibung = ""},
                new cUStKennziffer { Nr = 77, Kennziffer = "077", Beschreibung = ""},
                new cUStKennziffer { Nr = 80, Kennziffer = "080", Beschreibung = ""},
                new cUStKennziffer { Nr = 83, Kennziffer = "083", Beschreibung = ""},
                new cUStKennziffer { Nr = 83, Kennziffer = "083", Beschreibung = ""},
                new cUStKennziffer { Nr = 84, Kennziffer = "084", Beschreibung = "Bauleistungen gem. § 13b Abs. 1 Satz 1 Nr. 4 UStG"},
                new cUStKennziffer { Nr = 85, Kennziffer = "085", Beschreibung = ""},
                new cUStKennziffer { Nr = 86, Kennziffer = "086", Beschreibung = "USt 7%" },
                new cUStKennziffer { Nr = 87, Kennziffer = "087", Beschreibung = "USt 0%" },
                new cUStKennziffer { Nr = 90, Kennziffer = "090", Beschreibung = "Innergemeinschaftlicher Erwerb 0 %"},
                new cUStKennziffer { Nr = 91, Kennziffer = "091", Beschreibung = ""},
                new cUStKennziffer { Nr = 92, Kennziffer = "092", Beschreibung = ""},
                new cUStKennziffer { Nr = 93, Kennziffer = "093", Beschreibung = "93 = 61 innergemeinschaftlicher Erwerb 7%"},
                new cUStKennziffer { Nr = 94, Kennziffer = "094", Beschreibung = ""},
                new cUStKennziffer { Nr = 95, Kennziffer = "095", Beschreibung = "95 = 61 innergemeinschaftlicher Erwerb sonstige Prozentsätze"},
                new cUStKennziffer { Nr = 96, Kennziffer = "096", Beschreibung = ""},
                new cUStKennziffer { Nr = 97, Kennziffer = "097", Beschreibung = "97 = 61 innergemeinschaftlicher Erwerb 16% (bis 2006)"},
                new cUStKennziffer { Nr = 89, Kennziffer = "089", Beschreibung = "89 = 61 innergemeinschaftlicher Erwerb 19%"},
                new cUStKennziffer { Nr = 98, Kennziffer = "098", Beschreibung = ""},
            };
        }
        #endregion

    }

    /// <summary>
    /// Plain data item with three settable properties and no checks of its own; both catalogue
    /// methods set all three in each entry they create.
    /// </summary>
    public sealed class cUStKennziffer {

        #region Properties
        /// <summary>
        /// Code as a three-character text with leading zeros, such as "005"; compare it as a
        /// string, not as a number.
        /// </summary>
        public string Kennziffer { get; set; }
        /// <summary>
        /// Free text next to the code; it may be empty, and the same code can carry different text
        /// in the two catalogues.
        /// </summary>
        public string Beschreibung { get; set; }
        /// <summary>
        /// Integer form of the code; in Kennziffern the entry with text "005" has Nr 5.
        /// </summary>
        public int Nr { get; set; }

        #endregion
    }
}
