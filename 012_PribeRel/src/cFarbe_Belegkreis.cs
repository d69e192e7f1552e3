/*
 * Keeps a color per Belegkreis for each Systembenutzer and Mandant in the Farbe_Belegkreis table,
 * and builds the list a caller edits. ErmittleFarbenZuBelegkreis and its SQL Server variant first
 * read the stored colors. They then add each Belegkreis found in Buchungen and Stapel_Buchungen
 * that has no stored color, with black as its color. SaveToDB writes one entry back as an
 * update-or-insert keyed on Belegkreis, Systembenutzer and Mandant, and DeleteFromDB removes it by
 * the same key. The base-class load and view members throw NotSupportedException, so those list
 * methods are the only read path.
 */
using QuavoLix;
using RalvaFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using QuavoLix.Core;
using System.Threading.Tasks;

namespace PribeRel
{
    /// <summary>
    /// Each instance stands for one table row. The list methods create new instances that share
    /// this instance's connection string and provider.
    /// </summary>
    public class cFarbe_Belegkreis : cDatabaseObject
    {
        /// <summary>
        /// It has a single member, so ValidateObject has no failure result to return.
        /// </summary>
        public enum enValidation
        {
            OK
        }

        // GUID des Datenbankobjekts
        const string objectGUID = @"{6B7947AA-DBF3-4DDA-8FB5-7D1A9E5B5D7A}";

        /// <summary>
        /// Part of the row key together with Belegkreis and Mandant. SaveToDB and DeleteFromDB
        /// match on all three.
        /// </summary>
        public int Systembenutzer { get; set; }
        public string Belegkreis { get; set; }
        /// <summary>
        /// Stored as the 32-bit ARGB value from ToArgb and rebuilt with Color.FromArgb on read. For
        /// example, Color.Red is written as -65536.
        /// </summary>
        public System.Drawing.Color Farbe_Belegkreis { get; set; }
        public int? Mandant { get; set; }


        /// <summary>
        /// Only stores connection data and the table name. No connection is opened until a database
        /// method runs.
        /// </summary>
        public cFarbe_Belegkreis(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Farbe_Belegkreis";
            this.ObjectGUID = cFarbe_Belegkreis.objectGUID;
            DisplayMember = "";
            ValueMember = "";
        }



        /// <summary>
        /// Performs no checks and returns enValidation.OK, boxed as object, for every instance.
        /// </summary>
        public override object ValidateObject()
        {
            object functionReturnValue = null;

            functionReturnValue = cFarbe_Belegkreis.enValidation.OK;

            return functionReturnValue;
        }

        /// <summary>
        /// Rows are read through ErmittleFarbenZuBelegkreis or ErmittleFarbenZuBelegkreisSQLServer
        /// instead.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            throw new NotSupportedException();
        }

        public override DataTable TableView(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotSupportedException();
        }

        public override Task<DataTable> TableViewAsync(string where, string orderby, List<cParameter> parameter = null)
        {
            throw new NotSupportedException();
        }

        public override DataTable RowView()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When conn is null, a connection is opened here and disposed after the delete; a
        /// passed-in connection is left open for the caller. The command is built on conn alone,
        /// without the transaction argument. Returns true once the statement has run, whether or
        /// not a row matched.
        /// </summary>
        public override bool DeleteFromDB(cConnection conn, DbTransaction transaction = null)
        {
            bool bConnIsNew = false;

            if (conn == null)
            {
                bConnIsNew = true;
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
            }


            // Parameters are added in the same order as their placeholders appear in the SQL text.
            using (cCommand cmd = new cCommand("DELETE FROM " + this.Tabellenname + " WHERE Belegkreis=@Belegkreis AND Systembenutzer=@Systembenutzer AND Mandant=@Mandant", conn))
            {
                cmd.Parameters.Add(new cParameter("@Belegkreis", this.Belegkreis));
                cmd.Parameters.Add(new cParameter("@Systembenutzer", this.Systembenutzer));
                cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                cmd.ExecuteNonQuery();
            }

            if (bConnIsNew)
            {
                conn.Dispose();
            }


            return true;
        }

        /// <summary>
        /// Reads the stored colors for the given user and Mandant from this instance's database. It
        /// then reads every Belegkreis used in Buchungen and Stapel_Buchungen of the database at
        /// programmdatenbankConnectionstring; that query has no Mandant or user filter. Example:
        /// stored rows A1 red and B2 blue, plus bookings using B2 and C3, give A1 red, B2 blue, C3
        /// black.
        /// </summary>
        public List<cFarbe_Belegkreis> ErmittleFarbenZuBelegkreis(int systembenutzer, int mandant, string programmdatenbankConnectionstring)
        {
            List<cFarbe_Belegkreis> functionReturnValue = new List<cFarbe_Belegkreis>();

            using (cConnection mainconn = new cConnection(this.Provider, this.ConnectionString))
            {
                mainconn.Open();

                using (cCommand cmd = new cCommand("SELECT DISTINCT(Belegkreis), Farbe_Belegkreis FROM " + this.Tabellenname + " WHERE Systembenutzer=@Systembenutzer AND Mandant=@Mandant ORDER BY Belegkreis", mainconn))
                {
                    cmd.Parameters.Add(new cParameter("@Systembenutzer", systembenutzer));
                    cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                    DbDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        // Rows with an empty Belegkreis are skipped so they do not appear as a
                        // nameless entry.
                        if (!string.IsNullOrEmpty(cHelper.VarToString(r["Belegkreis"])))
                        {
                            functionReturnValue.Add(new cFarbe_Belegkreis(this.ConnectionString, this.Provider) { Systembenutzer = systembenutzer, Belegkreis = cHelper.VarToString(r["Belegkreis"]), Farbe_Belegkreis = Color.FromArgb(cHelper.VarToInt(r["Farbe_Belegkreis"])) });
                        }
                    }

                    r.Close();
                }

                // This second connection is opened while mainconn is still open, because it is
                // nested inside mainconn's using block.
                using (cConnection programmeconn = new cConnection(this.Provider, programmdatenbankConnectionstring))
                {
                    programmeconn.Open();

                    // UNION ALL can return the same Belegkreis from both tables. The Find below
                    // still yields one entry per value, because the entry added for the first
                    // occurrence is found on the second.
                    using (cCommand cmd = new cCommand("SELECT DISTINCT Belegkreis FROM Buchungen UNION ALL SELECT DISTINCT Belegkreis FROM Stapel_Buchungen", programmeconn))
                    {
                        DbDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            cFarbe_Belegkreis farbe = functionReturnValue.Find(x => x.Belegkreis.Equals(cHelper.VarToString(reader["Belegkreis"])));
                            if (farbe == null)
                            {
                                farbe = new cFarbe_Belegkreis(this.ConnectionString, this.Provider) { Belegkreis = cHelper.VarToString(reader["Belegkreis"]), Systembenutzer = systembenutzer, Farbe_Belegkreis = Color.Black };
                                functionReturnValue.Add(farbe);
                            }
                        }

                        reader.Close();
                    }
                }
            }

            // Entries from the bookings are appended after the stored ones, so the whole list is
            // sorted again by Belegkreis.
            functionReturnValue = functionReturnValue.OrderBy(x => x.Belegkreis).ToList();

            return functionReturnValue;
        }

        /// <summary>
        /// Performs the same merge as ErmittleFarbenZuBelegkreis, but reads the bookings over the
        /// same connection. The bookings are limited to the given Mandant and Wirtschaftsjahr, so
        /// only a Belegkreis used in that year is added with the black color.
        /// </summary>
        public List<cFarbe_Belegkreis> ErmittleFarbenZuBelegkreisSQLServer(int systembenutzer, int mandant, int wirtschaftsjahr)
        {
            List<cFarbe_Belegkreis> functionReturnValue = new List<cFarbe_Belegkreis>();

            using (cConnection mainconn = new cConnection(this.Provider, this.ConnectionString))
            {
                mainconn.Open();

                using (cCommand cmd = new cCommand("SELECT DISTINCT(Belegkreis), Farbe_Belegkreis FROM " + this.Tabellenname + " WHERE Systembenutzer=@Systembenutzer AND Mandant=@Mandant ORDER BY Belegkreis", mainconn))
                {
                    cmd.Parameters.Add(new cParameter("@Systembenutzer", systembenutzer));
                    cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                    DbDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        if (!string.IsNullOrEmpty(cHelper.VarToString(r["Belegkreis"])))
                        {
                            functionReturnValue.Add(new cFarbe_Belegkreis(this.ConnectionString, this.Provider) { Systembenutzer = systembenutzer, Belegkreis = cHelper.VarToString(r["Belegkreis"]), Farbe_Belegkreis = Color.FromArgb(cHelper.VarToInt(r["Farbe_Belegkreis"])) });
                        }
                    }

                    r.Close();
                }


                using (cCommand cmd = new cCommand("SELECT DISTINCT Belegkreis FROM Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr UNION ALL SELECT DISTINCT Belegkreis FROM Stapel_Buchungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr", mainconn))
                {
                    cmd.Parameters.Add(new cParameter("@Mandant", mandant));
                    cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahr));
                    DbDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        cFarbe_Belegkreis farbe = functionReturnValue.Find(x => x.Belegkreis.Equals(cHelper.VarToString(reader["Belegkreis"])));
                        if (farbe == null)
                        {
                            farbe = new cFarbe_Belegkreis(this.ConnectionString, this.Provider) { Belegkreis = cHelper.VarToString(reader["Belegkreis"]), Systembenutzer = systembenutzer, Farbe_Belegkreis = Color.Black };
                            functionReturnValue.Add(farbe);
                        }
                    }

                    reader.Close();
                }
            }

            functionReturnValue = functionReturnValue.OrderBy(x => x.Belegkreis).ToList();

            return functionReturnValue;
        }

        /// <summary>
        /// Works as an update-or-insert: the UPDATE's affected-row count decides whether an INSERT
        /// follows, so no separate existence check runs. Connection handling matches DeleteFromDB,
        /// and the method returns true after the statements run.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            bool bConnIsNew = false;

            if (conn == null)
            {
                conn = new cConnection(this.Provider, this.ConnectionString);
                conn.Open();
                bConnIsNew = true;
            }
            

            int aff = 0;

            using (cCommand cmd = new cCommand("UPDATE " + this.Tabellenname + " SET Farbe_Belegkreis=@Farbe WHERE Belegkreis=@Belegkreis AND Systembenutzer=@Systembenutzer AND Mandant=@Mandant", conn))
            {
                cmd.Parameters.Add(new cParameter("@Farbe", this.Farbe_Belegkreis.ToArgb()));
                cmd.Parameters.Add(new cParameter("@Belegkreis", this.Belegkreis));
                cmd.Parameters.Add(new cParameter("@Systembenutzer", this.Systembenutzer));
                cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                aff = cmd.ExecuteNonQuery();
            }

            // Zero affected rows means no row exists for this key yet. If several rows share the
            // key, the UPDATE recolors all of them and no insert happens.
            if (aff == 0)
            {
                using (cCommand cmd = new cCommand("INSERT INTO " + this.Tabellenname + " (Systembenutzer, Belegkreis, Farbe_Belegkreis, Mandant) VALUES (@Systembenutzer, @Belegkreis, @Farbe_Belegkreis, @Mandant)", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Systembenutzer", this.Systembenutzer));
                    cmd.Parameters.Add(new cParameter("@Belegkreis", this.Belegkreis));
                    cmd.Parameters.Add(new cParameter("@Farbe_Belegkreis", this.Farbe_Belegkreis.ToArgb()));
                    cmd.Parameters.Add(new cParameter("@Mandant", this.Mandant));
                    cmd.ExecuteNonQuery();
                }
            }


            if (bConnIsNew)
            {
                conn.Dispose();
            }

            return true;
        }

        /// <summary>
        /// No schema changes are applied for any version, and it always reports success.
        /// </summary>
        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }
        /// <summary>
        /// Chooses Access or SQL Server column types depending on Provider. The table gets no
        /// primary key or unique constraint, so keeping one row per key relies on SaveToDB updating
        /// before it inserts. Belegkreis is limited to 5 characters.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string sql = string.Empty;

            if (this.Provider == cConnection.enProvider.Access)
            {
                sql = @"CREATE TABLE [Farbe_Belegkreis] " +
                      @"([Systembenutzer] Long, " +
                      @"[Belegkreis] VarChar(5), " +
                      @"[Farbe_Belegkreis] VarChar(10), " +
                      @"[Mandant] int NOT NULL)";
            }
            else
            {
                sql = @"CREATE TABLE [Farbe_Belegkreis] " +
                      @"([Systembenutzer] int, " +
                      @"[Belegkreis] nvarchar(5), " +
                      @"[Farbe_Belegkreis] nvarchar(10), " +
                      @"[Mandant] int NOT NULL)";
            }

            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

    }
}
