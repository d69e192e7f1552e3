/*
 * Maps one row of the Buchungstext_Konto table, which holds a Buchungstext with a Soll and a Haben
 * account number. It creates that table with Access or SQL Server types according to the provider
 * given to the constructor.
 */
using QuavoLix.Core;
using RalvaFen;
using System;
using System.Data.Common;

namespace PribeRel
{
    public class cBuchungstext_Konto : cDatabaseObject
    {
        private const string objectGUID = "{6A0E21E4-C7D3-429C-B049-CFCB85579639}";

        [IsFeldAttribute(true)]
        [IsPrimaryKey(true)]
        [IsAutoWertFeld(true)]
        public Int32 Nr { get; set; }

        /// <summary>
        /// Neither schema ties SollkontoNr or HabenkontoNr to another table by a foreign key, so
        /// any int is stored.
        /// </summary>
        [IsFeldAttribute(true)]
        public Int32 SollkontoNr { get; set; }

        [IsFeldAttribute(true)]
        public Int32 HabenkontoNr { get; set; }

        /// <summary>
        /// Both schemas limit Buchungstext to 255 characters.
        /// </summary>
        [IsFeldAttribute(true)]
        public string Buchungstext { get; set; }

        /// <summary>
        /// Only the SQL Server schema has a Mandant column, declared NOT NULL.
        /// </summary>
        [IsFeldAttribute(true, QuavoLix.Core.IsFeldAttribute.enDatabaseType.SQLServer)]
        public Int32? Mandant { get; set; }



        #region Constructors
        public cBuchungstext_Konto(string connectionstring, cConnection.enProvider provider)
        {
            ConnectionString = connectionstring;
            Provider = provider;

            Tabellenname = "Buchungstext_Konto";

            ObjectGUID = objectGUID;

            DisplayMember = "";
            ValueMember = "";

        }
        public enum enValidation
        {
            OK,
        }


		#endregion

		#region Methods
		public override object ValidateObject()
		{
			throw new NotImplementedException();
		}

		public override void DatenbanktabelleErstellen(cConnection conn)
		{
			string strSQL = string.Empty;

			if (Provider == cConnection.enProvider.Access)
			{
				strSQL = "CREATE TABLE [Buchungstext_Konto] ([Nr] Long NOT NULL IDENTITY(1,1) PRIMARY KEY, [SollKontoNr] Long, [HabenKontoNr] Long, [Buchungstext] VarChar(255))";
			}
			else
			{
				strSQL = "CREATE TABLE [Buchungstext_Konto] ([Nr] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [SollKontoNr] int, [HabenKontoNr] int, [Buchungstext] nvarchar(255), [Mandant] int NOT NULL)";
			}

			// The using block disposes the command once the CREATE TABLE has run. No rows are
			// inserted, so the new table starts empty.
			using (cCommand cmd = new cCommand(strSQL, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		public override bool UpdateDatabaseObject(cConnection conn, DbTransaction trans, int version)
		{
            throw new NotImplementedException();
        }
		#endregion
	}
}
