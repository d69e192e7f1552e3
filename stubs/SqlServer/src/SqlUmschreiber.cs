// Stand-in for Microsoft SQL Server: rewrites the T-SQL that SQLite lacks into SQLite's dialect.
// Table-driven: to support another form, add one Regel (pattern -> replacement) below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    internal static class SqlUmschreiber
    {
        sealed class Regel
        {
            public Regex Wenn;           // the rule applies only to statements matching this (null: all)
            public Regex Muster;
            public string Ersatz;
            public MatchEvaluator Auswerter;
            public Regel(string wenn, string muster, string ersatz, MatchEvaluator auswerter = null)
            {
                const RegexOptions o = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
                Wenn = wenn == null ? null : new Regex(wenn, o);
                Muster = new Regex(muster, o);
                Ersatz = ersatz;
                Auswerter = auswerter;
            }
        }

        const string Tabellendefinition = @"^\s*(CREATE|ALTER)\s+TABLE\b";

        /// <summary>Statements with no meaning here (logins, users, file sizes, constraints added later): answered as done.</summary>
        public static readonly Regex[] Ignoriert = new[]
        {
            @"^\s*ALTER\s+DATABASE\b", @"^\s*(CREATE|ALTER|DROP)\s+(LOGIN|USER)\b", @"^\s*ALTER\s+ROLE\b", @"^\s*GRANT\b",
            @"^\s*EXEC(UTE)?\s+sp_addrolemember\b", @"^\s*DBCC\b", @"^\s*CHECKPOINT\b",
            @"^\s*ALTER\s+TABLE\s+\S+\s+(WITH\s+(NO)?CHECK\s+)?(ADD|DROP)\s+CONSTRAINT\b", @"^\s*ALTER\s+TABLE\s+\S+\s+(NO)?CHECK\s+CONSTRAINT\b",
        }.Select(m => new Regex(m, RegexOptions.IgnoreCase | RegexOptions.Singleline)).ToArray();

        static readonly Regel[] Regeln =
        {
            // schema prefixes: SQLite has one schema per file
            new Regel(null, @"(\[dbo\]|\bdbo)\.", ""),
            new Regel(null, @"\bmaster\.sys\.", "sys."),
            // catalog look-ups the code uses, as sub-selects over sqlite_master
            new Regel(null, @"\bsys\.databases\b", null, m => "(" + Datenbankliste() + ")"),
            new Regel(null, @"\bsys\.server_principals\b", "(SELECT 'sa' AS name, 'S' AS type, 1 AS principal_id)"),
            new Regel(null, @"\bsys\.tables\b", "(SELECT name COLLATE NOCASE AS name, rootpage AS object_id, 'U' AS type FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')"),
            new Regel(null, @"\bsys\.objects\b", "(SELECT name COLLATE NOCASE AS name, rootpage AS object_id, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'X' END AS type FROM sqlite_master WHERE name NOT LIKE 'sqlite%')"),
            new Regel(null, @"\bsysobjects\b", "(SELECT name COLLATE NOCASE AS name, rootpage AS id, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'X' END AS xtype FROM sqlite_master WHERE name NOT LIKE 'sqlite%')"),
            new Regel(null, @"\bsys\.columns\b", "(SELECT m.rootpage AS object_id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')"),
            new Regel(null, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%')"),
            new Regel(null, @"\bINFORMATION_SCHEMA\.COLUMNS\b", "(SELECT 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.type AS DATA_TYPE, p.cid + 1 AS ORDINAL_POSITION, CASE p.\"notnull\" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%')"),
            new Regel(null, @"\bOBJECT_ID\s*\(\s*N?'(?:\[?dbo\]?\.)?\[?([^'\]]+)\]?'\s*(,\s*N?'\w+'\s*)?\)", "(SELECT rootpage FROM sqlite_master WHERE name = '$1' COLLATE NOCASE)"),
            // (SELECT ...) UNION ALL (SELECT ...): SQLite takes the members of a compound select without parentheses
            new Regel(@"^\s*\(\s*SELECT\b|\b(UNION(\s+ALL)?|EXCEPT|INTERSECT)\s*\(\s*SELECT\b", @"^.*$", null, m => OhneKlammern(m.Value)),
            // SELECT TOP n ... -> SELECT ... LIMIT n (outermost select)
            new Regel(null, @"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+|@\w+)\s*\)?\s+(.*)$", "SELECT $1$3 LIMIT $2"),
            // an identity column becomes SQLite's own auto-numbered key
            new Regel(null, @"\b(int|integer|bigint|smallint)\s+(NOT\s+NULL\s+)?IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT"),
            new Regel(null, @"@@IDENTITY\b|\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()"),
            new Regel(null, @"\bISNULL\s*\(", "IFNULL("),
            new Regel(null, @"\bGETDATE\s*\(\s*\)", "datetime('now', 'localtime')"),
            new Regel(null, @"\bLEN\s*\(", "LENGTH("),
            new Regel(null, @"\b(YEAR|MONTH|DAY)\s*\(\s*([^()]+?)\s*\)", null, m => "CAST(strftime('%" + (m.Groups[1].Value.ToUpper() == "YEAR" ? "Y" : m.Groups[1].Value.ToUpper() == "MONTH" ? "m" : "d") + "', " + m.Groups[2].Value + ") AS INTEGER)"),
            new Regel(null, @"\bCONVERT\s*\(\s*(\w+(?:\s*\(\s*\d+\s*\))?)\s*,\s*([^(),]+?)\s*\)", "CAST($2 AS $1)"),
            new Regel(null, @"(?<![\w'])N'", "'"),
            // date literals stored the way parameters are: 'yyyy-MM-dd' at midnight, else 'yyyy-MM-dd HH:mm:ss'
            new Regel(null, @"'(\d{4}-\d{2}-\d{2})[T ]00:00:00(\.0+)?'", "'$1'"),
            new Regel(null, @"'(\d{4}-\d{2}-\d{2})T(\d{2}:\d{2}:\d{2}(\.\d+)?)'", "'$1 $2'"),
            new Regel(null, @"\b(NON)?CLUSTERED\b", ""),
            new Regel(null, @"\bWITH\s*\(\s*NOLOCK\s*\)", ""),
            new Regel(null, @"^\s*BEGIN\s+TRAN(SACTION)?\b", "BEGIN"),
            new Regel(null, @"^\s*(COMMIT|ROLLBACK)\s+TRAN(SACTION)?\b", "$1"),
            // SQL Server types in table definitions; text columns compare as on SQL Server (SqlServerSortierung)
            new Regel(Tabellendefinition, @"\bn?varchar\s*\(\s*max\s*\)", "ntext"),
            new Regel(Tabellendefinition, @"\bvarbinary\s*\(\s*max\s*\)", "image"),
            // SQL Server refuses a text longer than the column ("String or binary data would be truncated")
            new Regel(Tabellendefinition, @"(\[[^\]]+\]|(?<![\w\]])\w+)\s+(n?varchar|n?char|varbinary|binary)\s*\(\s*(\d+)\s*\)", "$1 $2($3) CHECK (length($1) <= $3)"),
            new Regel(Tabellendefinition, @"(?<=[\]\w""]\s+)(n?varchar|n?char|n?text)\b(\s*\(\s*\d+\s*\))?", "$1$2 COLLATE SQLSERVER"),
            // index names belong to their table on SQL Server, to the whole database on SQLite
            new Regel(null, @"^\s*CREATE\s+(UNIQUE\s+)?INDEX\s+\[?(\w+)\]?\s+ON\s+\[?(\w+)\]?", "CREATE $1INDEX [$3_$2] ON [$3]"),
            new Regel(null, @"^\s*DROP\s+INDEX\s+\[?(\w+)\]?\s+ON\s+\[?(\w+)\]?\s*$", "DROP INDEX [$2_$1]"),
            new Regel(null, @"^\s*DROP\s+INDEX\s+\[?(\w+)\]?\.\[?(\w+)\]?\s*$", "DROP INDEX [$1_$2]"),
            // SQL Server takes a table constraint without the comma in front of it
            new Regel(Tabellendefinition, @"(?<![,(\s])\s+(CONSTRAINT\s+\S+\s+(PRIMARY\s+KEY|UNIQUE|FOREIGN\s+KEY)\s*\()", ", $1"),
            // SQL Server refuses text in a number column ('X' into an int); SQLite would store it
            new Regel(Tabellendefinition, @"(\[[^\]]+\]|(?<![\w\]])\w+)\s+(tinyint|smallint|int|bigint|bit|float|real|money|smallmoney|decimal|numeric)\b(\s*\(\s*\d+\s*(,\s*\d+\s*)?\))?",
                "$1 $2$3 CHECK (typeof($1) <> 'text')"),
            new Regel(null, @"\bCAST\s*\(\s*'([^']*)'\s+AS\s+varbinary(\s*\(\s*(\d+|max)\s*\))?\s*\)", "CAST('$1' AS BLOB)"),
            // a table constraint written after the last column without a comma (SQL Server takes it)
            new Regel(Tabellendefinition, @"(?<=[\w\)\]])\s+(CONSTRAINT\s+\[?\w+\]?\s+(PRIMARY\s+KEY|UNIQUE|FOREIGN\s+KEY)\s*\()", ", $1"),
            // index names belong to their table on SQL Server, to the whole database in SQLite
            new Regel(null, @"^\s*CREATE\s+(UNIQUE\s+)?INDEX\s+\[?(\w+)\]?\s+ON\s+\[?(\w+)\]?", "CREATE $1INDEX [$3_$2] ON [$3]"),
            // ALTER TABLE t ADD a ..., b ... -> one ALTER TABLE per column
            new Regel(null, @"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+(?!CONSTRAINT\b)(?:COLUMN\s+)?(.*)$", null,
                m => string.Join("; ", TopLevelTeilen(m.Groups[2].Value, ',').Select(s => "ALTER TABLE " + m.Groups[1].Value + " ADD " + s.Trim()))),
            new Regel(null, @"^\s*ALTER\s+TABLE\s+(\S+)\s+DROP\s+COLUMN\s+(.*)$", null,
                m => string.Join("; ", TopLevelTeilen(m.Groups[2].Value, ',').Select(s => "ALTER TABLE " + m.Groups[1].Value + " DROP COLUMN " + s.Trim()))),
        };

        /// <summary>Set by Program: the names of the databases in the data folder.</summary>
        public static Func<IEnumerable<string>> Datenbanken = () => new string[0];

        static string Datenbankliste()
        {
            List<string> teile = new List<string>();
            int id = 1;
            foreach (string name in Datenbanken())
                teile.Add("SELECT '" + name.Replace("'", "''") + "' COLLATE NOCASE AS name, " + id++ + " AS database_id");
            return teile.Count == 0 ? "SELECT NULL AS name, NULL AS database_id WHERE 0" : string.Join(" UNION ALL ", teile);
        }

        public static bool IstIgnoriert(string sql)
        {
            return Ignoriert.Any(r => r.IsMatch(sql));
        }

        public static string Umschreiben(string sql)
        {
            foreach (Regel r in Regeln)
            {
                if (r.Wenn != null && !r.Wenn.IsMatch(sql)) continue;
                sql = r.Auswerter != null ? r.Muster.Replace(sql, r.Auswerter) : r.Muster.Replace(sql, r.Ersatz);
            }
            return sql;
        }

        /// <summary>
        /// SQL Server wants a name for every derived table ("FROM (SELECT ...) AS x"); SQLite doesn't.
        /// Returns SQL Server's complaint for a derived table without one, else null.
        /// </summary>
        public static string DerivedTableOhneName(string sql)
        {
            foreach (Match m in Regex.Matches(sql, @"\b(FROM|JOIN)\s*\(\s*SELECT\b", RegexOptions.IgnoreCase))
            {
                int tiefe = 0, i = sql.IndexOf('(', m.Index);
                for (; i < sql.Length; i++)
                {
                    if (sql[i] == '(') tiefe++;
                    if (sql[i] == ')' && --tiefe == 0) break;
                }
                Match danach = Regex.Match(sql.Substring(Math.Min(i + 1, sql.Length)), @"^\s*(\w+|\S|$)");
                string wort = danach.Groups[1].Value;
                if (wort.Length == 0 || wort == ")" || wort == ";") return "Incorrect syntax near ')'.";
                if (Regex.IsMatch(wort, @"^(WHERE|ORDER|GROUP|HAVING|UNION|EXCEPT|INTERSECT|INNER|LEFT|RIGHT|FULL|CROSS|JOIN|ON)$", RegexOptions.IgnoreCase))
                    return "Incorrect syntax near the keyword '" + wort.ToUpperInvariant() + "'.";
            }
            return null;
        }

        /// <summary>Drops the parentheses around each select of the statement's outermost level.</summary>
        static string OhneKlammern(string sql)
        {
            StringBuilder sb = new StringBuilder();
            int tiefe = 0;
            Stack<bool> entfernt = new Stack<bool>();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '(')
                {
                    bool weg = tiefe == 0 && Regex.IsMatch(sql.Substring(i + 1), @"^\s*SELECT\b", RegexOptions.IgnoreCase);
                    entfernt.Push(weg);
                    tiefe++;
                    if (weg) continue;
                }
                else if (c == ')' && entfernt.Count > 0)
                {
                    tiefe--;
                    if (entfernt.Pop()) continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Splits at a separator outside of quotes, brackets, parentheses and comments.</summary>
        public static List<string> TopLevelTeilen(string sql, char trenner)
        {
            List<string> teile = new List<string>();
            StringBuilder sb = new StringBuilder();
            int tiefe = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char ende = c == '[' ? ']' : c;
                    int j = i + 1;
                    while (j < sql.Length)
                    {
                        if (sql[j] == ende)
                        {
                            if (j + 1 < sql.Length && sql[j + 1] == ende) { j += 2; continue; }
                            break;
                        }
                        j++;
                    }
                    j = Math.Min(j, sql.Length - 1);
                    sb.Append(sql, i, j - i + 1);
                    i = j;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    sb.Append('\n');
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? sql.Length : e + 1;
                    sb.Append(' ');
                    continue;
                }
                if (c == '(') tiefe++;
                if (c == ')') tiefe--;
                if (c == trenner && tiefe == 0) { teile.Add(sb.ToString()); sb.Clear(); continue; }
                sb.Append(c);
            }
            teile.Add(sb.ToString());
            return teile.Where(t => t.Trim().Length > 0).ToList();
        }
    }
}
