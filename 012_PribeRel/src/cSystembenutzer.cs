using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using QuavoLix;
using QuavoLix.Core;
using RalvaFen;

namespace PribeRel
{
    /// <summary>
    /// A system user, one row of table Systembenutzer. The accounting rights are kept in
    /// Systembenutzer_FiBu under the same Nr, the companies the user may open in
    /// Systembenutzer_Mandanten.
    /// </summary>
    public class cSystembenutzer : cDatabaseObject
    {
        private const string objectGUID = "{6B0F3C2E-5D41-4A8E-9F27-2C1D7E4B8A90}";

        public cSystembenutzer(string connectionstring, cConnection.enProvider provider)
        {
            this.ConnectionString = connectionstring;
            this.Provider = provider;
            this.Tabellenname = "Systembenutzer";
            this.ObjectGUID = objectGUID;
            this.DisplayMember = "Bezeichnung";
            this.ValueMember = "Nr";
            this.Systembenutzer_Fibu = new cSystembenutzer_FiBu(connectionstring, provider);
            this.Systembenutzer_Mandanten = new List<cSystembenutzer_Mandanten>();
        }

        [IsFeld(true), IsPrimaryKey(true)]
        public int Nr { get; set; }

        [IsFeld(true)]
        public string Bezeichnung { get; set; }

        [IsFeld(true)]
        public bool Systemadministrator { get; set; }

        public cSystembenutzer_FiBu Systembenutzer_Fibu { get; set; }

        public List<cSystembenutzer_Mandanten> Systembenutzer_Mandanten { get; set; }

        public string SAConnectionString { get; set; }

        public string MasterConnectionString { get; set; }

        /// <summary>
        /// Loads the user together with its rights and company list.
        /// </summary>
        public override bool LoadFromDB(cConnection conn, ListDictionary where)
        {
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                base.LoadFromDB(conn, where);

                this.Systembenutzer_Fibu = new cSystembenutzer_FiBu(this.ConnectionString, this.Provider);
                ListDictionary whereFibu = new ListDictionary();
                whereFibu.Add("Nr", this.Nr);
                this.Systembenutzer_Fibu.LoadFromDB(conn, whereFibu);

                this.Systembenutzer_Mandanten = new List<cSystembenutzer_Mandanten>();
                using (cCommand cmd = new cCommand("SELECT Mandant, Bearbeiten FROM Systembenutzer_Mandanten WHERE Systembenutzer=@Systembenutzer", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Systembenutzer", this.Nr));
                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            cSystembenutzer_Mandanten m = new cSystembenutzer_Mandanten();
                            m.Mandant = cHelper.VarToInt(dr["Mandant"]);
                            m.Bearbeiten = cHelper.VarToBool(dr["Bearbeiten"]);
                            this.Systembenutzer_Mandanten.Add(m);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the user, then its rights row under the same Nr and its company list.
        /// </summary>
        public override bool SaveToDB(cConnection conn, DbTransaction transaction = null, object gridview = null)
        {
            using (conn = new cConnection(this.Provider, this.ConnectionString))
            {
                conn.Open();
                base.SaveToDB(conn, null, gridview);

                using (transaction = conn.BeginTransaction())
                {
                    try
                    {
                        if (!this.Systembenutzer_Fibu.Geladen)
                        {
                            this.Systembenutzer_Fibu.SaveToDB(conn, transaction);
                            if (this.Systembenutzer_Fibu.Nr != this.Nr)
                            {
                                using (cCommand cmd = new cCommand("UPDATE Systembenutzer_FiBu SET Nr=@Nr WHERE Nr=@NrAlt", conn, transaction))
                                {
                                    cmd.Parameters.Add(new cParameter("@Nr", this.Nr));
                                    cmd.Parameters.Add(new cParameter("@NrAlt", this.Systembenutzer_Fibu.Nr));
                                    cmd.ExecuteNonQuery();
                                }
                                this.Systembenutzer_Fibu.Nr = this.Nr;
                            }
                        }
                        else
                        {
                            this.Systembenutzer_Fibu.SaveToDB(conn, transaction);
                        }

                        using (cCommand cmd = new cCommand("DELETE FROM Systembenutzer_Mandanten WHERE Systembenutzer=@Systembenutzer", conn, transaction))
                        {
                            cmd.Parameters.Add(new cParameter("@Systembenutzer", this.Nr));
                            cmd.ExecuteNonQuery();
                        }
                        foreach (cSystembenutzer_Mandanten m in this.Systembenutzer_Mandanten)
                        {
                            using (cCommand cmd = new cCommand("INSERT INTO Systembenutzer_Mandanten (Systembenutzer, Mandant, Bearbeiten) VALUES (@Systembenutzer, @Mandant, @Bearbeiten)", conn, transaction))
                            {
                                cmd.Parameters.Add(new cParameter("@Systembenutzer", this.Nr));
                                cmd.Parameters.Add(new cParameter("@Mandant", m.Mandant));
                                cmd.Parameters.Add(new cParameter("@Bearbeiten", m.Bearbeiten));
                                cmd.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            return true;
        }

        public override object ValidateObject()
        {
            return string.IsNullOrEmpty(this.Bezeichnung) ? (object)false : true;
        }

        public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
        {
            return true;
        }

        /// <summary>
        /// Creates Systembenutzer and Systembenutzer_Mandanten; Systembenutzer_FiBu is created by
        /// its own class.
        /// </summary>
        public override void DatenbanktabelleErstellen(cConnection conn)
        {
            string sql;
            if (this.Provider == cConnection.enProvider.Access)
                sql = "CREATE TABLE [Systembenutzer] ([Nr] Short PRIMARY KEY, [Bezeichnung] VarChar(50), [Systemadministrator] Bit NOT NULL)";
            else
                sql = "CREATE TABLE [Systembenutzer] ([Nr] smallint PRIMARY KEY, [Bezeichnung] nvarchar(50), [Systemadministrator] Bit NOT NULL)";
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }

            if (this.Provider == cConnection.enProvider.Access)
                sql = "CREATE TABLE [Systembenutzer_Mandanten] ([Systembenutzer] Short NOT NULL, [Mandant] Long NOT NULL, [Bearbeiten] Bit NOT NULL)";
            else
                sql = "CREATE TABLE [Systembenutzer_Mandanten] ([Systembenutzer] smallint NOT NULL, [Mandant] int NOT NULL, [Bearbeiten] Bit NOT NULL)";
            using (cCommand cmd = new cCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
