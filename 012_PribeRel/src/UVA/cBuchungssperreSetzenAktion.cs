/*
 * Writes and reads the lock settings row in the Einstellungen table. Each method opens its own
 * connection and branches on the provider. For Access the statement works on the table with no
 * filter. For SQL Server it is limited to one Mandant and one Wirtschaftsjahr.
 * BuchungssperreSetzen switches the lock on with a date and a strict flag. BuchungssperreVorhanden
 * reports whether the lock is on and passes the date and flag back through ref parameters.
 */
using QuavoLix;
using System;
using RalvaFen;

namespace PribeRel.UVA
{
	public class cBuchungssperreSetzenAktion
	{
		public void BuchungssperreSetzen(DateTime bis, bool streng, string connectionstring, RalvaFen.cConnection.enProvider provider, int mandant)
		{
			using (cConnection c = new RalvaFen.cConnection(provider, connectionstring))
			{
				c.Open();
				int? wjnr = null;
				// Only the SQL Server statement filters by fiscal year, and that number is derived
				// from the bis date. If no year is found, the method throws before the table is
				// touched.
				if (provider == RalvaFen.cConnection.enProvider.SQLServer)
				{
					wjnr = cDateFunctions.WirtschaftsjahrNrZuDatumSQLServer(bis, mandant, c);
					if (!wjnr.HasValue) { throw new Exception("Es konnte kein Wirtschaftsjahr zum Datum '" + bis.ToShortDateString() + "' ermittelt werden"); }
				}

				string sql = string.Empty;

				if (provider == RalvaFen.cConnection.enProvider.Access)
				{
					sql = "UPDATE Einstellungen SET Buchungssperre=@Buchungssperre, " +
												"USt_VA_erfolgte_bis=@BuchungssperreDatum, " +
												"BuchungssperreStreng=@BuchungssperreStreng";
				}
				else
				{
					sql = "UPDATE Einstellungen SET Buchungssperre=@Buchungssperre, " +
												"USt_VA_erfolgte_bis=@BuchungssperreDatum, " +
												"BuchungssperreStreng=@BuchungssperreStreng WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
				}
				using (cCommand cmd = new cCommand(sql, c))
				{
					// The lock flag is always written as true; this method has no path that clears
					// it.
					cmd.Parameters.Add(new cParameter("@Buchungssperre", true));
					cmd.Parameters.Add(new cParameter("@BuchungssperreDatum", bis));
					cmd.Parameters.Add(new cParameter("@BuchungssperreStreng", streng));
					if (provider == cConnection.enProvider.SQLServer)
					{
						cmd.Parameters.Add(new cParameter("@Mandant", mandant));
						cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wjnr));
					}

					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Reads only the first row returned. streng and bis are assigned only when the lock is on,
		/// so otherwise the caller keeps whatever values it passed in.
		/// </summary>
		public bool BuchungssperreVorhanden(string connectionstring, RalvaFen.cConnection.enProvider provider, int mandantnr, int systembenutzer, int? wirtschaftsjahrNr, ref bool streng, ref DateTime? bis)
		{
			using (cConnection c = new RalvaFen.cConnection(provider, connectionstring))
			{
				c.Open();

				string sql = string.Empty;

				if (provider == RalvaFen.cConnection.enProvider.Access)
				{
					sql = "SELECT Buchungssperre, USt_VA_erfolgte_bis, BuchungssperreStreng FROM Einstellungen";
				}
				else
				{
					sql = "SELECT Buchungssperre, USt_VA_erfolgte_bis, BuchungssperreStreng FROM Einstellungen WHERE Mandant=@Mandant AND Wirtschaftsjahr=@Wirtschaftsjahr";
				}

				bool buchungssperre = false;
				using (cCommand cmd = new cCommand(sql, c))
				{
					if (provider == cConnection.enProvider.SQLServer)
					{
						cmd.Parameters.Add(new cParameter("@Mandant", mandantnr));
						cmd.Parameters.Add(new cParameter("@Wirtschaftsjahr", wirtschaftsjahrNr));
					}

					var r = cmd.ExecuteReader();
					if (r.HasRows)
					{
						r.Read();

						buchungssperre = cHelper.VarToBool(r["Buchungssperre"]);
						if (buchungssperre)
						{
							bis = cHelper.VarToDateNull(r["USt_VA_erfolgte_bis"]);
							streng = cHelper.VarToBool(r["BuchungssperreStreng"]);
						}
					}
					r.Close();
				}
				return buchungssperre;
			}
		}
	}
}
