/*
 * Copies each row of one settings table, read through an existing connection and transaction, into
 * the Settings table of an Access client database. Each row's number, string or bool column is
 * turned into a single Wert plus a FeldTyp code, and the source table name becomes the Abschnitt
 * of every copied row. All source rows are read into memory first. They are then inserted one at a
 * time over a second connection that is not enlisted in the source transaction.
 */
using QuavoLix;
using System;
using System.Data;
using System.Data.Common;
using RalvaFen;

namespace PribeRel.Datenbankmanagement
{
    static class cAccountingLogicEinstellungenKonvertieren
    {
        /// <summary>
        /// The source table must have the columns Setting, SettingNumber, SettingString,
        /// SettingBool, Systembenutzer and Mandant. The target database must already contain a
        /// Settings table. The inserts run outside trans, so rolling back trans does not undo them.
        /// </summary>
        public static void Konvertiere(string tabelle, string mandantendatenbank, cConnection connEinstellungen, DbTransaction trans)
        {
            // NEUE datenbank holen
            using(cConnection connNeueDatenbank = new cConnection(cConnection.enProvider.Access, mandantendatenbank))
            {
                connNeueDatenbank.Open();
                // Loading the rows into a DataTable lets the reader be closed before any insert
                // starts, so reading and writing never overlap.
                DataTable settings = new DataTable();
                using (cCommand command = new cCommand("SELECT * FROM " + tabelle, connEinstellungen, trans))
                {
                    DbDataReader reader = command.ExecuteReader();
                    settings.Load(reader);
                    reader.Close();
                }

                foreach (DataRow row in settings.Rows)
                {
                    int feldtyp = 0;
                    // Texte und Zahlenfelder konvertieren
                    using (cCommand command = new cCommand("INSERT INTO Settings (Abschnitt, Schluessel, Wert, Benutzer, Mandant, Version, FeldTyp, Gueltigkeit) VALUES (@Abschnitt, @Schluessel, @Wert, @Benutzer, @Mandant, @Version, @FeldTyp, @Gueltigkeit)", connNeueDatenbank))
                    {
                        command.Parameters.Add(new cParameter("@Abschnitt", tabelle));
                        command.Parameters.Add(new cParameter("@Schluessel", cHelper.VarToString(row["Setting"])));
                        // The first non-null column wins: number, then string, then bool. A row
                        // with SettingNumber 5 and SettingString "x" is stored as Wert 5 with
                        // FeldTyp 2, and the string is dropped.
                        if (row["SettingNumber"] != DBNull.Value)
                        {
                            command.Parameters.Add(new cParameter("@Wert", cHelper.VarToInt(row["SettingNumber"])));
                            feldtyp = 2;
                        }
                        else if (row["SettingString"] != DBNull.Value)
                        {
                            command.Parameters.Add(new cParameter("@Wert", cHelper.VarToString(row["SettingString"])));
                            feldtyp = 4;
                        }
                        else
                        {
                            // This branch is reached only when both SettingNumber and
                            // SettingString are DBNull. The bool is stored as the word "Wahr" or
                            // "Falsch" with FeldTyp 1.
                            if (cHelper.VarToBool(row["SettingBool"]))
                            {
                                command.Parameters.Add(new cParameter("@Wert", "Wahr"));
                            }
                            else
                            {
                                command.Parameters.Add(new cParameter("@Wert", "Falsch"));
                            }
                            feldtyp = 1; // Bool
                        }

                        command.Parameters.Add(new cParameter("@Benutzer", cHelper.VarToInt(row["Systembenutzer"])));
                        command.Parameters.Add(new cParameter("@Mandant", cHelper.VarToInt(row["Mandant"])));
                        // Every converted row gets Version 1 and Gueltigkeit 1, whatever the
                        // source held.
                        command.Parameters.Add(new cParameter("@Version", 1));
                        command.Parameters.Add(new cParameter("@FeldTyp", feldtyp));
                        command.Parameters.Add(new cParameter("@Gueltigkeit", 1));

                        command.ExecuteNonQuery();
                    }
                }
            }

        }
    }
}
