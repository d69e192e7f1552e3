using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using RALBETOAccountingExport.Schema;

namespace RALBETOAccountingExport.Export
{
    /// <summary>
    /// Common part of the writers for other bookkeeping programs. Post appends one
    /// semicolon-separated row per posting line to ExportPath (a new file starts with the format's
    /// header). Lines marked WriteMeldetraFile also write their personal account, once per run,
    /// into "&lt;name&gt;_Personenkonten.csv" beside it; UsedPersonalAccounts carries the accounts
    /// already written.
    /// </summary>
    public abstract class cExport
    {
        protected static readonly CultureInfo Kultur = CultureInfo.GetCultureInfo("de-AT");
        private static readonly Encoding Kodierung = Encoding.GetEncoding(1252);

        private const string PersonenkontoKopf = "Kontonummer;Sammelkonto;Matchcode;Firmenname;Strasse;PLZ;Ort;Land;Telefon;Fax;EMail;UID;IBAN;BIC;Kontoart;TageNetto;Skonto1;Tage1;Skonto2;Tage2";

        public string ExportPath { get; set; }

        /// <summary>Header line(s) of a new file</summary>
        protected abstract string Kopfzeile(cPostingHeader kopf);

        /// <summary>Values of the row for one posting line</summary>
        protected abstract object[] Zeile(cPostingHeader kopf, cPostingLine zeile);

        public void Post(cPostingRecord record)
        {
            StringBuilder buchungen = new StringBuilder();
            StringBuilder personenkonten = new StringBuilder();
            if (!File.Exists(ExportPath))
                buchungen.AppendLine(Kopfzeile(record.PostingHeader));

            string benutzt = null;
            for (int i = 0; i < record.NoOfPostingLines; i++)
            {
                cPostingLine zeile = record.GetPostingLine(i);
                buchungen.AppendLine(Verbinden(Zeile(record.PostingHeader, zeile)));

                if (benutzt == null)
                    benutzt = zeile.UsedPersonalAccounts ?? string.Empty;
                if (zeile.WriteMeldetraFile && !string.IsNullOrEmpty(zeile.AccountNumber) && !benutzt.Split(',').Contains(zeile.AccountNumber))
                {
                    personenkonten.AppendLine(Verbinden(Personenkonto(zeile)));
                    benutzt = benutzt.Length == 0 ? zeile.AccountNumber : benutzt + "," + zeile.AccountNumber;
                }
                zeile.UsedPersonalAccounts = benutzt;
            }

            File.AppendAllText(ExportPath, buchungen.ToString(), Kodierung);
            if (personenkonten.Length > 0)
            {
                string datei = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ExportPath)), Path.GetFileNameWithoutExtension(ExportPath) + "_Personenkonten.csv");
                if (!File.Exists(datei))
                    personenkonten.Insert(0, PersonenkontoKopf + Environment.NewLine);
                File.AppendAllText(datei, personenkonten.ToString(), Kodierung);
            }
        }

        private static object[] Personenkonto(cPostingLine z)
        {
            return new object[] { z.AccountNumber, z.MeldetraSummaryAccount, z.Matchcode, z.CompanyName, z.Adress, z.PostalCode, z.City, z.Country, z.PhoneNumber, z.Fax, z.EMail,
                z.PersonalAccount_VIT, z.IBAN, z.NationalBIC, z.AccountType, z.NetPaymentPeriod, z.DiscountInPercent1, z.DiscountPaymentPeriod1, z.DiscountInPercent2, z.DiscountPaymentPeriod2 };
        }

        private static string Verbinden(object[] werte)
        {
            return string.Join(";", werte.Select(Text));
        }

        protected static string Text(object wert)
        {
            if (wert is decimal)
                return ((decimal)wert).ToString("0.00", Kultur);
            if (wert is DateTime)
                return ((DateTime)wert).ToString("dd.MM.yyyy", Kultur);
            if (wert is bool)
                return (bool)wert ? "1" : "0";
            return Convert.ToString(wert, Kultur);
        }
    }
}
