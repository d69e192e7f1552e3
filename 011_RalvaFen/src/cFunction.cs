/*
 * Returns the highest value of one column in a table, or DBNull when the table has no rows.
 */
namespace RalvaFen
{
    public sealed class cFunction
    {
        public static object ErmittleMaxNrZuTabelle(cConnection conn, string tabelle, string feld, System.Data.Common.DbTransaction transaction)
        {
            using (cCommand cmd = new cCommand("SELECT MAX(" + feld + ") FROM " + tabelle, conn, transaction))
            {
                return cmd.ExecuteScalar();
            }
        }
    }
}
