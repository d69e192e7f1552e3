/*
 * Represents one document record in the Dokumente table and keeps it in step with either a file in
 * Dokumentenverzeichnis or a binary blob in the database, as chosen by BlobStorage. Saving a
 * record that was not loaded first copies the source file under a new GUID name, or reads it into
 * DokumentBLOB with a SHA-1 hash, and then lets the base class write the fields. Loading fills
 * Objektbezeichnung and then either the blob or a FileInfo for the stored file. In file mode,
 * deleting removes the file and the row; in blob mode it only sets Geloescht and writes a
 * cDokumentenZugriffHistorie entry. When Objekttyp is 0, save and delete also set
 * Dokument_Vorhanden on the linked booking row.
 */
using Newtonsoft.Json.Linq;
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace PribeRel.Dokumentenverwaltung
{
    public class cDokument : cDatabaseObject
    {
        private const string objectGUID = "{1C205FDC-6BD1-4229-B09B-09CAD415C20A}";
        public enum enValidation { OK, KeineBezeichnung };
        /// <summary>
        /// Objekttyp stores the numeric value of this enum, so the member order is part of the
        /// stored data. Buchungen is 0, the value that links a document to a booking.
        /// </summary>
        public enum enObjekttyp { Buchungen, Debitoren, Kreditoren, Sachkonten, Anlagegueter, Wareneingangbuch, Lieferanten }

        [IsFeldAttribute(true), IsPrimaryKeyAttribute(true), IsAutoWertFeldAttribute(true), DisplayInDropdown(Columnname = "Nr", ColumnCaption = "Nr", Visible = false, PrimaryKeyField = true, VisibleIndex = -1)]
        public int Nr { get; set; }
        [IsFeldAttribute(true)]
        public string Titel { get; set; }
        [IsFeldAttribute(true)]
        public DateTime? Belegdatum { get; set; }
        [IsFeldAttribute(true)]
        public int BuchungsNr { get; set; }
        [IsFeldAttribute(true)]
        public int SplitNr { get; set; }
        [IsFeldAttribute(true)]
        public string Dateiname { get; set; }
        [IsFeldAttribute(true)]
        public string Anmerkung { get; set; }
        [IsFeldAttribute(true)]
        public bool Stapel { get; set; }
        /// <summary>
        /// Mandant, Geloescht, DokumentBLOB and DokumentHash carry the SQLServer database type.
        /// This matches the Access table in DatenbanktabelleErstellen, which has no Mandant column.
        /// </summary>
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public int Mandant { get; set; }
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public bool Geloescht { get; set; }
        [IsFeldAttribute(true), QuavoLix.Core.DataTypeAttribute(DataType = cParameter.enDataType.DateTime)]
        public DateTime Geaendert_am { get; set; }
        [IsFeldAttribute(true)]
        public string Geaendert_von { get; set; }
        [IsFeldAttribute(true)]
        public int Objekttyp { get; set; }
        [IsFeldAttribute(true)]
        public string QuelleID { get; set; }

        /// <summary>
        /// Not a database field. For a record that was not loaded it is the source file to copy or
        /// read; after LoadFromDB in file mode it points at the stored copy.
        /// </summary>
        public FileInfo Dokument { get; set; }
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer), DataTypeAttribute(DataType = cParameter.enDataType.Binary)]
        public Byte[] DokumentBLOB { get; set; }
        [IsFeldAttribute(true, IsFeldAttribute.enDatabaseType.SQLServer)]
        public string DokumentHash { get; set; }

        /// <summary>
        /// SchreibschutzSetzen, Objektbezeichnung, BlobStorage and Dokumentenverzeichnis are not
        /// persisted. BlobStorage and Dokumentenverzeichnis must be set before saving, loading or
        /// deleting, because every branch depends on them.
        /// </summary>
        public bool SchreibschutzSetzen { get; set; }
        public string Objektbezeichnung { get; set; }

        public bool BlobStorage { get; set; }
        public string Dokumentenverzeichnis { get; set; }

        public cDokument(string connectionstring, cConnection.enProvider provider)
        {
            Tabellenname = "Dokumente";
            ObjectGUID = objectGUID;
            ConnectionString = connectionstring;
            Provider = provider;

            NeuSpeichernText = "Soll das neue Dokument gespeichert werden";
            AenderungenSpeichernText = "Sollen die Änderungen des aktuellen Dokuments gespeichert werden?";
            NeuFormText = "Dokument neu";
            BearbeitenFormText = "Dokument bearbeiten";
            LoeschenFrageText = "Dokument löschen?";
            LoeschenFrageTextMehrfach = "Markierte Dokumente löschen?";

            DisplayMember = "Bezeichnung";
            ValueMember = "Nr";
        }

        /// <summary>
        /// Accepts every object; KeineBezeichnung is never returned here.
        /// </summary>
        public override object ValidateObject()
        {
            return enValidation.OK;
        }

        /// <summary>
        /// Each block runs only when version equals its exact number for the matching provider. A
        /// call for any other version changes nothing and still returns true. All statements run
        /// inside trans.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            if (Provider == cConnection.enProvider.SQLServer && version == 28)
            {
                // The default of 0 makes every existing row count as not deleted.
                string sql = "ALTER TABLE [" + Tabellenname + "] ADD Geloescht Bit NOT NULL DEFAULT 0";
                using (cCommand command = new cCommand(sql, conn, trans))
                {
                    command.ExecuteNonQuery();
                }
            }
            // Adds Objekttyp and QuelleID, drops the older descriptive columns, and then sets
            // Objekttyp to 0 on all rows. After this step every existing document counts as
            // Buchungen.
            if ((Provider == cConnection.enProvider.Access && version == 2034) || (Provider == cConnection.enProvider.SQLServer && version == 31))
            {
                string sql = string.Empty;
                if (Provider == cConnection.enProvider.Access)
                {
                    sql = "ALTER TABLE [" + Tabellenname + "] ADD COLUMN [Objekttyp] Long, [QuelleID] VarChar(50)";
                }
                else if (Provider == cConnection.enProvider.SQLServer)
                {
                    sql = "ALTER TABLE [" + Tabellenname + "] ADD [Objekttyp] int, [QuelleID] nvarchar(50)";
                }
                using (cCommand command = new cCommand(sql, conn, trans))
                {
                    command.ExecuteNonQuery();
                }

                // Überflüssige Felder entfernen
                sql = "ALTER TABLE [" + Tabellenname + "] DROP COLUMN [Suchwoerter], [Belegkreis], [Belegnummer], [Buchungstext], [Sollkonto], [Habenkonto]";
                using (cCommand command = new cCommand(sql, conn, trans))
                {
                    command.ExecuteNonQuery();
                }


                // Vorbelegung Objektyp
                sql = "UPDATE Dokumente SET Objekttyp=@Objekttyp";
                using (cCommand command = new cCommand(sql, conn, trans))
                {
                    command.Parameters.Add(new cParameter("@Objekttyp", 0));
                    command.ExecuteNonQuery();
                }
            }
            if (Provider == cConnection.enProvider.SQLServer && version == 46)
            {
                string sql = "ALTER TABLE [" + Tabellenname + "] ADD [DokumentHash] nvarchar(max)";
                using (cCommand command = new cCommand(sql, conn, trans))
                {
                    command.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the initial layout, including the columns that the version 2034/31 step later
        /// drops. The created table lacks Geloescht, Objekttyp, QuelleID and DokumentHash, which
        /// only UpdateDatabaseObject adds.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string sql = string.Empty;
            if (Provider == cConnection.enProvider.SQLServer)
            {
                sql = "CREATE TABLE [Dokumente] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Belegdatum] DateTime, [BuchungsNr] int, [SplitNr] int, [Titel] nvarchar(255), [Dateiname] nvarchar(50), [Anmerkung] nvarchar(250), [Suchwoerter] nvarchar(100), [geaendert_am] DateTime, [geaendert_von] nvarchar(50),  [Stapel] Bit NOT NULL, [Belegkreis] nvarchar(5), [Belegnummer] nvarchar(20), [Buchungstext] nvarchar(255), [Sollkonto] nvarchar(255), [Habenkonto] nvarchar(255), [Mandant] int NOT NULL)";
            }
            else
            {
                sql = "CREATE TABLE [Dokumente] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [Belegdatum] DateTime, [BuchungsNr] Long, [SplitNr] Long, [Titel] VarChar(255), [Dateiname] VarChar(50), [Anmerkung] VarChar(250), [Suchwoerter] VarChar(100), [geaendert_am] DateTime, [geaendert_von] VarChar(50),  [Stapel] Bit NOT NULL, [Belegkreis] VarChar(5), [Belegnummer] VarChar(20), [Buchungstext] VarChar(255), [Sollkonto] VarChar(255), [Habenkonto] VarChar(255))";
            }
            using (cCommand command = new cCommand(sql, conn))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Preconditions: for a record that is not loaded, Dokument must point to an existing file.
        /// In file mode, Dokumentenverzeichnis must also exist.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            if (!BlobStorage)
            {
                if (!Geladen)
                {
                    // Der Dateiname wird mit einer ID ergänzt
                    Guid id = Guid.NewGuid();
                    // The stored name is the GUID text plus the original extension. For example,
                    // report.pdf becomes a name such as 3f2a…-….pdf, so two uploads of the same
                    // file never collide. The source file is left in place.
                    string dateinameneu = id.ToString().Replace("{", "").Replace("}", "") + Dokument.Extension;
                    string dateiquelle = Path.Combine(Dokumentenverzeichnis, dateinameneu);
                    Dokument.CopyTo(dateiquelle);
                    if (SchreibschutzSetzen)
                    {
                        schreibschutzAufDateiSetzen(dateiquelle, true);
                    }
                    // Dateiname is set before the base save so that the GUID name is the one
                    // written to the row.
                    Dateiname = dateinameneu;
                }
                else
                {
                    // Beim Speichern muss die Datei aktualisiert werden
                    FileInfo dateiziel = new FileInfo(Path.Combine(Dokumentenverzeichnis, Dateiname));
                    schreibschutzAufDateiSetzen(dateiziel.FullName, SchreibschutzSetzen);
                }
            }
            else
            {
                if (!Geladen)
                {
                    // In blob mode the whole file is held in memory, and its hash is computed from
                    // those bytes.
                    DokumentBLOB = getDokumentBlob(Dokument.FullName);
                    DokumentHash = GetHashSHA1(DokumentBLOB);
                }
            }

            // Captures whether the record was loaded before the base save runs. The history entry
            // below is written only for a record that was not loaded and that has a non-zero Nr
            // after the save.
            bool neueingabe = Geladen;

            base.SaveToDB(conn, transaction, gridview);

            if (BlobStorage && !neueingabe && this.Nr != 0)
            {
                cDokumentenZugriffHistorie zhistorie = new cDokumentenZugriffHistorie(ConnectionString, Provider)
                {
                    ZugriffAm = DateTime.Now,
                    ZugriffVon = Geaendert_von,
                    ZugriffTyp = cDokumentenZugriffHistorie.Zugrifftyp_hinzugefuegt,
                    DokumentNr = this.Nr,
                    Mandant = Mandant
                };
                zhistorie.SaveToDB();
            }

            // A document of type Buchungen marks its booking as having a document; this opens a
            // separate connection (see dokumentenstatusBuchungSetzen).
            if(Objekttyp == 0)
            {
                dokumentenstatusBuchungSetzen(true);
            }
            return true;
        }

        /// <summary>
        /// Reads the entire file into a byte array. FileMode.Open throws if the file does not
        /// exist.
        /// </summary>
        private Byte[] getDokumentBlob(string file)
        {
            Byte[] blob = null;
            using (MemoryStream ms = new MemoryStream())
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(ms);
                }
                blob = ms.ToArray();
            }
            return blob;
        }
        
        /// <summary>
        /// Only the ReadOnly bit is changed and all other attributes are kept. For example, Archive
        /// becomes Archive|ReadOnly, and clearing turns it back into Archive.
        /// </summary>
        private void schreibschutzAufDateiSetzen(string datei, bool schreibschutz)
        {
            FileInfo file = new FileInfo(datei);
            FileAttributes attributes;
            if (schreibschutz)
                attributes = file.Attributes | FileAttributes.ReadOnly;
            else
                attributes = file.Attributes & ~FileAttributes.ReadOnly;
            File.SetAttributes(file.FullName, attributes);
        }

        /// <summary>
        /// When conn is null, the method opens its own connection from Provider and
        /// ConnectionString and disposes it at the end. A passed-in connection is left open for the
        /// caller.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            bool localconnection = false;
            if (conn == null)
            {
                conn = new cConnection(Provider, ConnectionString);
                conn.Open();
                localconnection = true;
            }

            base.LoadFromDB(conn, where);

            // An Objekttyp value outside the enum matches no case and leaves Objektbezeichnung
            // unchanged.
            switch ((enObjekttyp)Objekttyp)
            {
                case enObjekttyp.Buchungen:
                    Objektbezeichnung = "Buchung";
                    break;
                case enObjekttyp.Debitoren:
                    Objektbezeichnung = "Debitor";
                    break;
                case enObjekttyp.Kreditoren:
                    Objektbezeichnung = "Kreditor";
                    break;
                case enObjekttyp.Sachkonten:
                    Objektbezeichnung = "Sachkonto";
                    break;
                case enObjekttyp.Anlagegueter:
                    Objektbezeichnung = "Anlagegut";
                    break;
                case enObjekttyp.Wareneingangbuch:
                    Objektbezeichnung = "Wareneingangsbuch";
                    break;
                case enObjekttyp.Lieferanten:
                    Objektbezeichnung = "Lieferant";
                    break;
            }

            if (BlobStorage)
            {
                // The blob is fetched in a second query by Nr. If no row matches, DokumentBLOB
                // keeps its previous value; a NULL column gives null through the as cast.
                string sql = "SELECT DokumentBlob FROM " + Tabellenname + " WHERE Nr=@Nr";
                using (cCommand command = new cCommand(sql, conn))
                {
                    command.Parameters.Add(new cParameter("@Nr", Nr));
                    DbDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        DokumentBLOB = reader["DokumentBlob"] as byte[];
                    }
                    reader.Close();
                }
            }
            else
            {
                // Dokumentpfad wird in der Anwendung gesetzt
                if (!string.IsNullOrEmpty(Dateiname))
                {
                    Dokument = new FileInfo(Path.Combine(Dokumentenverzeichnis, Dateiname));
                }
            }

            if (localconnection)
            {
                conn.Dispose();
            }
            return true;
        }

        /// <summary>
        /// In file mode, Dokument must be set (for example by LoadFromDB). The file is deleted
        /// before the row, so a failing row delete leaves the row pointing at a missing file.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            if (!BlobStorage)
            {
                // Wenn die Datei schreibgeschützt ist, so muss der Schreibschutz vor dem Löschen aufgehoben werden.
                if (Dokument.IsReadOnly)
                {
                    schreibschutzAufDateiSetzen(Dokument.FullName, false);
                }

                Dokument.Delete();
                if (Objekttyp == 0)
                {
                    dokumentenstatusBuchungSetzen(false);
                }

                return base.DeleteFromDB(conn, transaction);
            }
            else
            {
                // Blob mode only marks the row as deleted; the blob stays in the database.
                Geloescht = true;
                // Because SaveToDB sets Dokument_Vorhanden to true for Objekttyp 0, the reset to
                // false further down must come after this call.
                SaveToDB(null);
                cDokumentenZugriffHistorie zhistorie = new cDokumentenZugriffHistorie(ConnectionString, Provider)
                {
                    DokumentNr = this.Nr,
                    ZugriffAm = DateTime.Now,
                    ZugriffVon = Geaendert_von,
                    ZugriffTyp = cDokumentenZugriffHistorie.Zugrifftyp_geloescht,
                    Mandant = Mandant
                };
                zhistorie.SaveToDB();

                if (Objekttyp == 0)
                {
                    dokumentenstatusBuchungSetzen(false);
                }

                return true;
            }
        }

        /// <summary>
        /// Chooses Buchungen or Stapel_Buchungen from Stapel and matches the row by Belegdatum and
        /// BuchungsNr. It uses its own connection, so it is not part of any transaction passed to
        /// SaveToDB or DeleteFromDB.
        /// </summary>
        private void dokumentenstatusBuchungSetzen(bool dokumentvorhanden)
        {
            using (cConnection conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                using (cCommand command = new cCommand("UPDATE " + (!this.Stapel ? "Buchungen" : "Stapel_Buchungen") + " SET Dokument_Vorhanden=@Vorhanden WHERE Belegdatum=@Belegdatum AND Nr=@Nr", conn))
                {
                    command.Parameters.Add(new cParameter("@Vorhanden", dokumentvorhanden));
                    command.Parameters.Add(new cParameter("@Belegdatum", this.Belegdatum));
                    command.Parameters.Add(new cParameter("@Nr", this.BuchungsNr));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Produces uppercase hex with two characters per byte. The 20-byte SHA-1 digest therefore
        /// becomes a 40-character string; for example, byte 0x0A is written as "0A".
        /// </summary>
        public static string GetHashSHA1(byte[] data)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                return string.Concat(sha1.ComputeHash(data).Select(x => x.ToString("X2")));
            }
        }
    }
}
