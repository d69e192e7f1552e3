// Stand-in for Microsoft SQL Server: one client connection speaking TDS 7.4 (prelogin without
// encryption, login7 for any user, SQL batches, sp_executesql RPCs, transaction manager requests),
// each statement executed on the SQLite file of the current database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal sealed class TdsSitzung
    {
        readonly TcpClient client;
        readonly TdsVerbindung verbindung;
        int paketGroesse = 4096;
        string datenbank, loginDatenbank;
        SqliteConnection sqlite;
        bool fmtOnly, browse, transaktion;
        readonly HashSet<string> identitaetEinfuegen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        long transaktionsNr;
        static long naechsteTransaktion;

        const RegexOptions Ri = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Regex Set = new Regex(@"^\s*SET\s+(\w+)\s*(.*)$", Ri);
        static readonly Regex Use = new Regex(@"^\s*USE\s+\[?([^\]\s;]+)\]?\s*$", Ri);
        static readonly Regex CreateDatabase = new Regex(@"^\s*CREATE\s+DATABASE\s+\[?([^\]\s;]+)\]?", Ri);
        static readonly Regex DropDatabase = new Regex(@"^\s*DROP\s+DATABASE\s+\[?([^\]\s;]+)\]?\s*$", Ri);
        static readonly Regex Backup = new Regex(@"^\s*BACKUP\s+DATABASE\s+(\S+)\s+TO\s+DISK\s*=\s*([^\s,]+)", Ri);
        static readonly Regex RestoreFileList = new Regex(@"^\s*RESTORE\s+FILELISTONLY\s+FROM\s+DISK\s*=\s*([^\s,]+)", Ri);
        static readonly Regex Restore = new Regex(@"^\s*RESTORE\s+DATABASE\s+(\S+)\s+FROM\s+DISK\s*=\s*([^\s,]+)", Ri);
        static readonly Regex SetOptionen = new Regex(@"\s+(?=SET\s+(FMTONLY|NO_BROWSETABLE)\b)", Ri);
        static readonly Regex Insert = new Regex(@"^\s*INSERT\s+INTO\s+(\[[^\]]+\]|[^\s(]+)\s*\(([^)]*)\)", Ri);
        static readonly Regex AlterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+(\S+)\s+ALTER\s+COLUMN\s+(\[[^\]]+\]|\w+)\s+(.*)$", Ri);
        static readonly Regex AlterTable = new Regex(@"^\s*ALTER\s+TABLE\b", Ri);
        static readonly Regex Dml = new Regex(@"^\s*(INSERT|UPDATE|DELETE|REPLACE)\b", Ri);
        static readonly Regex Abfrage = new Regex(@"^\s*(SELECT|WITH|PRAGMA|VALUES)\b", Ri);

        /// <summary>SQLite messages as SQL Server numbers and texts, which callers may look for.</summary>
        static readonly KeyValuePair<Regex, KeyValuePair<int, string>>[] Fehlertexte =
        {
            F(@"no such table: (?:main\.)?(\S+)", 208, "Invalid object name '$1'."),
            F(@"no such column: (\S+)", 207, "Invalid column name '$1'."),
            F(@"(?:table|view|index) (\S+) already exists", 2714, "There is already an object named '$1' in the database."),
            F(@"UNIQUE constraint failed: (.*)", 2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key ($1)."),
            F(@"NOT NULL constraint failed: (\S+)", 515, "Cannot insert the value NULL into column '$1'; column does not allow nulls."),
            F(@"(near .*: syntax error)", 102, "Incorrect syntax: $1."),
            F(@"^(Incorrect syntax near the keyword .*)", 156, "$1"),
            F(@"^(Incorrect syntax near .*)", 102, "$1"),
            F(@"^(Cannot insert explicit value for identity column.*)", 544, "$1"),
            F(@"^(Database '.*' already exists.*)", 1801, "$1"),
            F(@"^(Database '.*' does not exist.*)", 911, "$1"),
            F(@"database (?:table )?is locked", 1222, "Lock request time out period exceeded (another connection holds a write transaction on this database)."),
            F(@"CHECK constraint failed: length\(", 8152, "String or binary data would be truncated."),
            F(@"CHECK constraint failed: typeof\((.*)\) <> 'text'", 245, "Conversion failed when converting a character string to the data type of column $1."),
        };

        static KeyValuePair<Regex, KeyValuePair<int, string>> F(string muster, int nr, string text)
        {
            return new KeyValuePair<Regex, KeyValuePair<int, string>>(new Regex(muster, RegexOptions.Singleline), new KeyValuePair<int, string>(nr, text));
        }

        public TdsSitzung(TcpClient client)
        {
            this.client = client;
            verbindung = new TdsVerbindung(client.GetStream());
        }

        public void Ausfuehren()
        {
            try
            {
                byte typ, status;
                byte[] daten;
                while ((daten = verbindung.Lesen(out typ, out status)) != null)
                {
                    if ((status & 0x08) != 0) Zuruecksetzen();
                    TdsAntwort a = new TdsAntwort();
                    switch (typ)
                    {
                        case 0x12: PreLogin(daten, a); break;
                        case 0x10: Login(daten, a); break;
                        case 0x01: Batch(Encoding.Unicode.GetString(daten, KopfUeberspringen(daten), daten.Length - KopfUeberspringen(daten)), null, a, false); break;
                        case 0x03: Rpc(daten, a); break;
                        case 0x0E: Transaktion(daten, a); break;
                        case 0x06: a.DoneToken(TdsAntwort.Done, TdsAntwort.DoneAttn, 0, 0); break;
                        default: a.Fehler(50000, "TDS packet type " + typ + " is not supported by the stand-in."); a.DoneToken(TdsAntwort.Done, TdsAntwort.DoneError, 0, 0); break;
                    }
                    verbindung.Schreiben(a.Pakete(paketGroesse));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                Zuruecksetzen();
                if (sqlite != null) sqlite.Dispose();
                client.Close();
            }
        }

        static int KopfUeberspringen(byte[] d)
        {
            // ALL_HEADERS: a DWORD total length in front of the request (TDS 7.2 and later)
            int laenge = d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;
            return laenge >= 4 && laenge <= d.Length ? laenge : 0;
        }

        void Zuruecksetzen()
        {
            if (transaktion) { try { Sql("ROLLBACK"); } catch (SqliteException) { } transaktion = false; }
            fmtOnly = browse = false;
            identitaetEinfuegen.Clear();
            if (loginDatenbank != null && !string.Equals(datenbank, loginDatenbank, StringComparison.OrdinalIgnoreCase)) Oeffnen(loginDatenbank);
        }

        void PreLogin(byte[] d, TdsAntwort a)
        {
            // MARS as the client asks for it (option 4)
            byte mars = 0;
            for (int i = 0; i + 4 < d.Length && d[i] != 0xFF; i += 5)
                if (d[i] == 4 && d[i + 4] > 0) mars = d[(d[i + 1] << 8) | d[i + 2]];
            // VERSION 11.0, ENCRYPTION = 2 (not supported), INSTOPT = 0, MARS
            byte[][] werte = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { mars } };
            byte[] token = { 0, 1, 2, 4 };
            int offset = werte.Length * 5 + 1;
            for (int i = 0; i < werte.Length; i++)
            {
                a.W.Write(token[i]);
                a.W.Write((byte)(offset >> 8)); a.W.Write((byte)offset);
                a.W.Write((byte)0); a.W.Write((byte)werte[i].Length);
                offset += werte[i].Length;
            }
            a.W.Write((byte)0xFF);
            foreach (byte[] w in werte) a.W.Write(w);
        }

        void Login(byte[] d, TdsAntwort a)
        {
            int wunsch = BitConverter.ToInt32(d, 8);
            int ib = BitConverter.ToUInt16(d, 68), cch = BitConverter.ToUInt16(d, 70);
            string name = cch > 0 ? Encoding.Unicode.GetString(d, ib, cch * 2) : "master";
            if (Program.DateiZu(name) == null && !name.Equals("master", StringComparison.OrdinalIgnoreCase))
            {
                a.Fehler(4060, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
                a.DoneToken(TdsAntwort.Done, TdsAntwort.DoneError, 0, 0);
                return;
            }
            Oeffnen(name);
            loginDatenbank = datenbank;
            a.EnvChange(1, datenbank, "master");
            a.EnvChangeBytes(7, TdsAntwort.Collation, new byte[0]);
            a.LoginAck();
            if (wunsch >= 512 && wunsch <= 32767) paketGroesse = wunsch;
            a.EnvChange(4, paketGroesse.ToString(), paketGroesse.ToString());
            a.DoneToken(TdsAntwort.Done, 0, 0, 0);
        }

        void Oeffnen(string name)
        {
            string datei = Program.DateiZu(name) ?? Program.DateiAnlegen(name);
            if (sqlite != null) sqlite.Dispose();
            sqlite = new SqliteConnection("Data Source=" + datei + ";Version=3;Default Timeout=10;Journal Mode=WAL");
            sqlite.Open();
            Sql("PRAGMA journal_mode=WAL");
            datenbank = Path.GetFileNameWithoutExtension(datei);
            transaktion = false;
        }

        void Sql(string text)
        {
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = text;
                cmd.ExecuteNonQuery();
            }
        }

        void Rpc(byte[] d, TdsAntwort a)
        {
            int p = KopfUeberspringen(d);
            int nameLaenge = BitConverter.ToUInt16(d, p); p += 2;
            string proc;
            if (nameLaenge == 0xFFFF) { proc = BitConverter.ToUInt16(d, p) == 10 ? "sp_executesql" : "procid " + BitConverter.ToUInt16(d, p); p += 2; }
            else { proc = Encoding.Unicode.GetString(d, p, nameLaenge * 2); p += nameLaenge * 2; }
            p += 2;   // option flags
            List<KeyValuePair<string, object>> parameter = new List<KeyValuePair<string, object>>();
            try
            {
                while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF)
                {
                    int n = d[p++];
                    string name = Encoding.Unicode.GetString(d, p, n * 2); p += n * 2;
                    bool standardwert = (d[p++] & 0x02) != 0;   // status: "use the default" (a parameter whose Value is null)
                    parameter.Add(new KeyValuePair<string, object>(name, TdsWerte.Lesen(d, ref p)));
                    if (standardwert && parameter.Count > 2)
                    {
                        a.Fehler(8178, "The parameterized query '(" + parameter[1].Value + ")" + parameter[0].Value + "' expects the parameter '" + name + "', which was not supplied.");
                        a.DoneToken(TdsAntwort.DoneProc, TdsAntwort.DoneError, 0, 0);
                        return;
                    }
                }
            }
            catch (NotSupportedException ex)
            {
                a.Fehler(50000, ex.Message);
                a.DoneToken(TdsAntwort.DoneProc, TdsAntwort.DoneError, 0, 0);
                return;
            }
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameter.Count == 0)
            {
                a.Fehler(2812, "Could not find stored procedure '" + proc + "'.");
                a.DoneToken(TdsAntwort.DoneProc, TdsAntwort.DoneError, 0, 0);
                return;
            }
            // sp_executesql: statement, parameter declarations, then the values by name
            Batch(Convert.ToString(parameter[0].Value), parameter.GetRange(Math.Min(2, parameter.Count), Math.Max(0, parameter.Count - 2)), a, true);
        }

        void Batch(string text, List<KeyValuePair<string, object>> parameter, TdsAntwort a, bool rpc)
        {
            byte done = rpc ? TdsAntwort.DoneInProc : TdsAntwort.Done;
            try
            {
                // SqlClient appends its SET options to the statement without a semicolon
                text = SetOptionen.Replace(text, ";");
                foreach (string anweisung in SqlUmschreiber.TopLevelTeilen(text, ';'))
                    Anweisung(anweisung.Trim(), parameter, a, done);
            }
            catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException || ex is FormatException || ex is IOException || ex is NotSupportedException)
            {
                Fehler(a, ex, text);
            }
            if (rpc)
            {
                a.ReturnStatus(a.HatFehler ? -6 : 0);
                a.DoneToken(TdsAntwort.DoneProc, (ushort)(a.HatFehler ? TdsAntwort.DoneError : 0), 0, 0);
            }
            else a.DoneToken(TdsAntwort.Done, (ushort)(a.HatFehler ? TdsAntwort.DoneError : 0), 0, 0);
        }

        void Fehler(TdsAntwort a, Exception ex, string text)
        {
            string meldung = Regex.Replace(ex.Message, @"^SQLite error\s*", "").Trim();
            int nummer = 50000;
            foreach (var f in Fehlertexte)
            {
                if (!f.Key.IsMatch(meldung)) continue;
                nummer = f.Value.Key;
                meldung = f.Key.Match(meldung).Result(f.Value.Value);
                break;
            }
            Console.Error.WriteLine("[" + datenbank + "] error " + nummer + ": " + meldung + "\n    in: " + text);
            a.Fehler(nummer, meldung);
        }

        void Anweisung(string sql, List<KeyValuePair<string, object>> parameter, TdsAntwort a, byte done)
        {
            Match m;
            if ((m = Set.Match(sql)).Success)
            {
                string option = m.Groups[1].Value.ToUpperInvariant();
                bool an = m.Groups[2].Value.Trim().ToUpperInvariant().StartsWith("ON");
                if (option == "FMTONLY") fmtOnly = an;
                if (option == "NO_BROWSETABLE") browse = an;
                if (option == "IDENTITY_INSERT")
                {
                    string tabelle = m.Groups[2].Value.Trim().Split(' ')[0].Trim('[', ']');
                    if (Regex.IsMatch(m.Groups[2].Value, @"\bON\s*$", RegexOptions.IgnoreCase)) identitaetEinfuegen.Add(tabelle); else identitaetEinfuegen.Remove(tabelle);
                }
            }
            else if ((m = Use.Match(sql)).Success)
            {
                if (Program.DateiZu(m.Groups[1].Value) == null) throw new InvalidOperationException("Database '" + m.Groups[1].Value + "' does not exist. Make sure that the name is entered correctly.");
                string alt = datenbank;
                Oeffnen(m.Groups[1].Value);
                a.EnvChange(1, datenbank, alt);
            }
            else if ((m = CreateDatabase.Match(sql)).Success)
            {
                if (Program.DateiZu(m.Groups[1].Value) != null) throw new InvalidOperationException("Database '" + m.Groups[1].Value + "' already exists. Choose a different database name.");
                Program.DateiAnlegen(m.Groups[1].Value);
            }
            else if ((m = DropDatabase.Match(sql)).Success)
            {
                string datei = Program.DateiZu(m.Groups[1].Value);
                if (datei == null) throw new InvalidOperationException("Cannot drop the database '" + m.Groups[1].Value + "', because it does not exist.");
                SqliteConnection.ClearAllPools();
                File.Delete(datei);
            }
            else if ((m = Backup.Match(sql)).Success)
            {
                // a backup is a copy of the database's SQLite file, with what its WAL file holds
                string datei = Program.DateiZu(Wert(m.Groups[1].Value, parameter));
                if (datei == null) throw new InvalidOperationException("Database '" + Wert(m.Groups[1].Value, parameter) + "' does not exist. Make sure that the name is entered correctly.");
                string ziel = Wert(m.Groups[2].Value, parameter);
                File.Delete(ziel);
                using (SqliteConnection quelle = new SqliteConnection("Data Source=" + datei + ";Version=3;Default Timeout=10;Journal Mode=WAL"))
                using (SqliteCommand cmd = quelle.CreateCommand())
                {
                    quelle.Open();
                    cmd.CommandText = "VACUUM INTO @ziel";
                    cmd.Parameters.Add(new SqliteParameter("@ziel", ziel));
                    cmd.ExecuteNonQuery();
                }
            }
            else if ((m = RestoreFileList.Match(sql)).Success)
            {
                // the backup holds one data file (MOVE clauses of a RESTORE are not needed here)
                List<KeyValuePair<string, object>> datei = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("@datei", Wert(m.Groups[1].Value, parameter)) };
                SqliteAusfuehren("SELECT 'Daten' AS LogicalName, @datei AS PhysicalName, 'D' AS Type", datei, a, done);
                return;
            }
            else if ((m = Restore.Match(sql)).Success)
            {
                string datei = Program.DateiAnlegen(Wert(m.Groups[1].Value, parameter));
                SqliteConnection.ClearAllPools();
                File.Delete(datei + "-wal");
                File.Delete(datei + "-shm");
                File.Copy(Wert(m.Groups[2].Value, parameter), datei, true);
            }
            else if (!SqlUmschreiber.IstIgnoriert(sql))
            {
                string fehler = SqlUmschreiber.DerivedTableOhneName(sql);
                if (fehler != null) throw new InvalidOperationException(fehler);
                foreach (string teil in SqlUmschreiber.TopLevelTeilen(SqlUmschreiber.Umschreiben(sql), ';'))
                {
                    // SQLite re-checks every view when a column is dropped and fails on views over
                    // nested joins; SQL Server does not: the views are set aside meanwhile
                    List<string> ansichten = DropColumn.IsMatch(teil) ? AnsichtenAbnehmen() : null;
                    try { SqliteAusfuehren(teil.Trim(), parameter, a, done); }
                    finally { if (ansichten != null) foreach (string ansicht in ansichten) Sql(ansicht); }
                }
                return;
            }
            a.DoneToken(done, TdsAntwort.DoneMore, 0, 0);
        }

        static readonly Regex DropColumn = new Regex(@"^\s*ALTER\s+TABLE\s+\S+\s+DROP\s+COLUMN\b", Ri);

        List<string> AnsichtenAbnehmen()
        {
            List<KeyValuePair<string, string>> ansichten = new List<KeyValuePair<string, string>>();
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type = 'view'";
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read()) ansichten.Add(new KeyValuePair<string, string>(r.GetString(0), r.GetString(1)));
            }
            foreach (KeyValuePair<string, string> ansicht in ansichten) Sql("DROP VIEW [" + ansicht.Key + "]");
            return ansichten.ConvertAll(x => x.Value);
        }

        /// <summary>A name or file in BACKUP/RESTORE: a parameter's value, a quoted text or a [name].</summary>
        static string Wert(string text, List<KeyValuePair<string, object>> parameter)
        {
            if (text.StartsWith("@") && parameter != null)
                foreach (KeyValuePair<string, object> p in parameter)
                    if (string.Equals(p.Key, text, StringComparison.OrdinalIgnoreCase)) return Convert.ToString(p.Value);
            return Regex.Replace(text, @"^N?'(.*)'$|^\[(.*)\]$", "$1$2").Replace("''", "'");
        }

        void SqliteAusfuehren(string sql, List<KeyValuePair<string, object>> parameter, TdsAntwort a, byte done)
        {
            bool dml = Dml.IsMatch(sql), abfrage = Abfrage.IsMatch(sql);
            if (fmtOnly && !abfrage) { a.DoneToken(done, TdsAntwort.DoneMore, 0, 0); return; }
            Match aendern = AlterColumn.Match(sql);
            if (aendern.Success) { SpalteAendern(aendern.Groups[1].Value.Trim('[', ']'), aendern.Groups[2].Value.Trim('[', ']'), aendern.Groups[3].Value); a.DoneToken(done, TdsAntwort.DoneMore, 0, 0); return; }
            if (AlterTable.IsMatch(sql)) { OhneSichten(sql); a.DoneToken(done, TdsAntwort.DoneMore, 0, 0); return; }
            Match einfuegen = Insert.Match(sql);
            if (einfuegen.Success)
            {
                string tabelle = einfuegen.Groups[1].Value.Trim('[', ']'), spalte = Identitaetsspalte(tabelle);
                foreach (string s in einfuegen.Groups[2].Value.Split(','))
                    if (spalte != null && s.Trim().Trim('[', ']').Equals(spalte, StringComparison.OrdinalIgnoreCase) && !identitaetEinfuegen.Contains(tabelle))
                        throw new InvalidOperationException("Cannot insert explicit value for identity column in table '" + tabelle + "' when IDENTITY_INSERT is set to OFF.");
            }
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = sql;
                if (parameter != null)
                {
                    foreach (KeyValuePair<string, object> p in parameter)
                    {
                        // bound under the spelling the statement uses: T-SQL names ignore case, SQLite's don't
                        // (every spelling the statement uses is brought to one before binding)
                        Regex name = new Regex(Regex.Escape(p.Key) + @"\b", RegexOptions.IgnoreCase);
                        if (name.IsMatch(cmd.CommandText) && !cmd.Parameters.Contains(p.Key)) { cmd.CommandText = name.Replace(cmd.CommandText, p.Key); cmd.Parameters.Add(new SqliteParameter(p.Key, SqliteWert(p.Value))); }
                    }
                }
                CommandBehavior verhalten = fmtOnly ? CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo : browse ? CommandBehavior.KeyInfo : CommandBehavior.Default;
                using (SqliteDataReader r = cmd.ExecuteReader(verhalten))
                {
                    if (r.FieldCount > 0)
                    {
                        long zeilen = TdsErgebnis.Schreiben(r, a, fmtOnly, browse || fmtOnly);
                        a.DoneToken(done, (ushort)(TdsAntwort.DoneMore | (fmtOnly ? 0 : TdsAntwort.DoneCount)), 0xC1, zeilen);
                    }
                    else
                    {
                        int anzahl = r.RecordsAffected;
                        a.DoneToken(done, (ushort)(TdsAntwort.DoneMore | (dml ? TdsAntwort.DoneCount : 0)), (ushort)(dml ? 0xC3 : 0), dml ? anzahl : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Runs an ALTER TABLE. SQLite checks every view again and trips over nested joins that it
        /// reads fine otherwise; then the views are put aside and created again afterwards (SQL Server
        /// too leaves a view that a change breaks in place).
        /// </summary>
        void OhneSichten(string sql)
        {
            try { Sql(sql); return; }
            catch (SqliteException ex) when (ex.Message.Contains("error in view")) { }
            List<string[]> sichten = new List<string[]>();
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type = 'view'";
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read()) sichten.Add(new[] { r.GetString(0), r.GetString(1) });
            }
            foreach (string[] v in sichten) Sql("DROP VIEW [" + v[0] + "]");
            try { Sql(sql); }
            finally { foreach (string[] v in sichten) Sql(v[1]); }
        }

        /// <summary>
        /// ALTER TABLE t ALTER COLUMN c type: SQLite has no such statement, so the column's definition
        /// is changed in the stored CREATE TABLE text (the rows keep their values, as declared types
        /// don't change how SQLite stores them).
        /// </summary>
        void SpalteAendern(string tabelle, string name, string definition)
        {
            string sql;
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE";
                cmd.Parameters.Add(new SqliteParameter("@t", tabelle));
                sql = cmd.ExecuteScalar() as string;
            }
            if (sql == null) throw new InvalidOperationException("no such table: " + tabelle);
            int auf = sql.IndexOf('('), zu = sql.LastIndexOf(')');
            List<string> teile = SqlUmschreiber.TopLevelTeilen(sql.Substring(auf + 1, zu - auf - 1), ',');
            string n = Regex.Escape(name);
            int i = teile.FindIndex(t => Regex.IsMatch(t, @"^\s*(\[" + n + @"\]|""" + n + @"""|" + n + @")\s", RegexOptions.IgnoreCase));
            if (i < 0) throw new InvalidOperationException("no such column: " + name);
            Match standard = Regex.Match(teile[i], @"\bDEFAULT\s+(\([^)]*\)+|'[^']*'|\S+)", RegexOptions.IgnoreCase);
            teile[i] = "[" + name + "] " + definition + (standard.Success ? " " + standard.Value : "");
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = "PRAGMA schema_version";
                long version = Convert.ToInt64(cmd.ExecuteScalar());
                Sql("PRAGMA writable_schema = ON");
                cmd.CommandText = "UPDATE sqlite_master SET sql = @s WHERE type = 'table' AND name = @t COLLATE NOCASE";
                cmd.Parameters.Add(new SqliteParameter("@s", sql.Substring(0, auf + 1) + string.Join(", ", teile) + sql.Substring(zu)));
                cmd.Parameters.Add(new SqliteParameter("@t", tabelle));
                cmd.ExecuteNonQuery();
                Sql("PRAGMA schema_version = " + (version + 1));
                Sql("PRAGMA writable_schema = OFF");
            }
        }

        /// <summary>The identity column of a table (an INTEGER PRIMARY KEY AUTOINCREMENT), or null.</summary>
        string Identitaetsspalte(string tabelle)
        {
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE";
                cmd.Parameters.Add(new SqliteParameter("@t", tabelle));
                Match m = Regex.Match(Convert.ToString(cmd.ExecuteScalar()), @"(\[[^\]]+\]|\w+)\s+INTEGER\s+PRIMARY\s+KEY\s+AUTOINCREMENT", RegexOptions.IgnoreCase);
                return m.Success ? m.Groups[1].Value.Trim('[', ']') : null;
            }
        }

        /// <summary>Values as SQLite stores them: dates as sortable text, Guids as text, decimals as REAL.</summary>
        static object SqliteWert(object wert)
        {
            if (wert == null) return DBNull.Value;
            if (wert is DateTime)
            {
                // midnight as the bare date, so text comparison orders it like SQL Server (see the date literal rule)
                DateTime dt = (DateTime)wert;
                return dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : dt.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (wert is Guid) return wert.ToString();
            if (wert is decimal) return (double)(decimal)wert;
            if (wert is bool) return (bool)wert ? 1L : 0L;
            if (wert is TimeSpan) return wert.ToString();
            return wert;
        }

        void Transaktion(byte[] d, TdsAntwort a)
        {
            int p = KopfUeberspringen(d);
            int art = BitConverter.ToUInt16(d, p); p += 2;
            if (art == 5) p++;   // isolation level
            string name = p < d.Length && d[p] > 0 ? Encoding.Unicode.GetString(d, p + 1, d[p]) : "";
            try
            {
                byte[] nr = BitConverter.GetBytes(transaktionsNr);
                switch (art)
                {
                    case 5:
                        Sql("BEGIN");
                        transaktion = true;
                        transaktionsNr = System.Threading.Interlocked.Increment(ref naechsteTransaktion);
                        a.EnvChangeBytes(8, BitConverter.GetBytes(transaktionsNr), new byte[0]);
                        break;
                    case 7:
                        Sql("COMMIT");
                        transaktion = false;
                        a.EnvChangeBytes(9, new byte[0], nr);
                        break;
                    case 8:
                        if (name.Length > 0) { Sql("ROLLBACK TO SAVEPOINT \"" + name + "\""); break; }
                        Sql("ROLLBACK");
                        transaktion = false;
                        a.EnvChangeBytes(10, new byte[0], nr);
                        break;
                    case 9:
                        Sql("SAVEPOINT \"" + name + "\"");
                        break;
                    default:
                        throw new NotSupportedException("Transaction manager request " + art + " is not supported by the stand-in.");
                }
            }
            catch (Exception ex) when (ex is SqliteException || ex is NotSupportedException)
            {
                Fehler(a, ex, "transaction request " + art);
            }
            a.DoneToken(TdsAntwort.Done, (ushort)(a.HatFehler ? TdsAntwort.DoneError : 0), 0, 0);
        }
    }
}
