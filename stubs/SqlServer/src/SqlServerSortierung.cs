// Stand-in for Microsoft SQL Server: the collation of text columns (Latin1_General_CI_AS): case
// does not count, accents do, trailing blanks are ignored, Ä sorts next to A.
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServer
{
    [SqliteFunction(Name = "SQLSERVER", FuncType = FunctionType.Collation)]
    internal sealed class SqlServerSortierung : SqliteFunction
    {
        static readonly CompareInfo vergleich = CultureInfo.InvariantCulture.CompareInfo;

        public override int Compare(string param1, string param2)
        {
            return vergleich.Compare(param1.TrimEnd(' '), param2.TrimEnd(' '), CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth);
        }
    }
}
