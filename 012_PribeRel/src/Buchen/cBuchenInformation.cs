/*
 * Holds one booking line's data as plain properties: its id, debit and credit accounts and
 * amounts, current and new balances as text, and tax-line settings.
 */
using System;

namespace PribeRel.Buchen
{
	public sealed class cBuchenInformation
	{
		public Guid BuchungGuid {get;set;}
		public string Sollkonto {get;set;}
		public string Habenkonto {get;set;}
		public double Sollbetrag {get;set;}
		public double Habenbetrag {get;set;}
		public string SollSaldoAktuell {get;set;}
		public string HabenSaldoAktuell {get;set;}
		public string SollSaldoNeu {get;set;}
		public string HabenSaldoNeu {get;set;}
		public bool Steuerzeile {get;set;}
		public string Steuersatz {get;set;}
	}
}
