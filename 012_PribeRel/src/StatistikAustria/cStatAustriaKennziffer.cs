namespace PribeRel.StatistikAustria
{
    using QuavoLix;
    using QuavoLix.Core;

    using RalvaFen;

    using static PribeRel.SMST_Win1AFiBu;

    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// A report code from the embedded XML structure, with its group and whether ledger accounts
    /// are mapped to it.
    /// </summary>
    public sealed class cStatAustriaKennziffer
    {
        /// <summary>
        /// role:			Gets or sets the value of the Kennziffer.
        /// value:		The Kennziffer.
        /// </summary>
        /// <value>
        /// The Kennziffer.
        /// </value>
        public string Kennziffer { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Beschreibung.
        /// value:		The Beschreibung.
        /// </summary>
        /// <value>
        /// The Beschreibung.
        /// </value>
        public string Beschreibung { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the BeschreibungOriginal.
        /// value:		The BeschreibungOriginal.
        /// </summary>
        /// <value>
        /// The BeschreibungOriginal.
        /// </value>
        public string BeschreibungOriginal { get; set; }

        /// <summary>
        /// role:			Gets or sets the value of the Gruppe.
        /// value:		The Gruppe.
        /// </summary>
        /// <value>
        /// The Gruppe.
        /// </value>
        public string Gruppe { get; set; }

        /// <summary>
        /// role:			Gets or sets a value indicating whether the konten vorhanden identifizeirt.
        /// value:		The konten vorhanden.
        /// </summary>
        /// <value>
        /// The konten vorhanden.
        /// </value>
        public bool KontenVorhanden { get; set; }

        /// <summary>
        /// role:			Gets or sets a value indicating whether the summe identifizeirt.
        /// value:		The summe.
        /// </summary>
        /// <value>
        /// The summe.
        /// </value>
        public bool IsSumme { get; set; }


        /// <summary>
        /// Manuelle Erfassung (für UI)
        /// </summary>
        public double ManuelleEingabe { get; set; }

        /// <summary>
        /// role:		 Liest die Kennziffern aus der XML - Datei und liefert sie als Liste vom Typ cStatAustriaKennziffer zurück.
        /// returns:	The result of the operation.
        /// 
        /// param:	connectionstring
        /// 
        /// param:	provider
        /// </summary>
        public List<cStatAustriaKennziffer> ErmittleKennziffernAusXML(string connectionstring, cConnection.enProvider provider, int mandantnr)
        {
            // One connection is opened for the whole read and shared by every kontenvorhanden
            // query, rather than one connection per code.
            using (cConnection conn = new cConnection(provider, connectionstring))
            {
                conn.Open();

                List<cStatAustriaKennziffer> res = new List<cStatAustriaKennziffer>();

                // The resource name must match the embedded file's namespace path; a wrong name
                // makes stream null and Load throws.
                using (Stream stream = typeof(cStatAustriaKennziffer).Assembly.GetManifestResourceStream("PribeRel.StatistikAustria.SaldenlisteAufbau.xml"))
                {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(stream);

                    // Without an Aufbau root the result is an empty list. Once the root exists,
                    // though, each of the five sections must be present, or the foreach throws a
                    // NullReferenceException.
                    XmlNode aufbau = xml.SelectSingleNode("Aufbau");
                    if (aufbau != null)
                    {
                        XmlNode guv_ertraege = aufbau.SelectSingleNode("GuV/Ertraege");
                        foreach (XmlNode node in guv_ertraege.ChildNodes)
                        {
                            // Element name is the code, text the label. Any attribute at all marks
                            // a node as a sum. Nodes are added in document order.
                            res.Add(new cStatAustriaKennziffer() { Kennziffer = node.Name, Beschreibung = node.InnerText, BeschreibungOriginal = node.InnerText, Gruppe = "Erträge", KontenVorhanden = kontenvorhanden(node.Name, mandantnr, conn), IsSumme = node.Attributes.Count > 0 ? true : false });
                        }

                        XmlNode guv_aufwaende = aufbau.SelectSingleNode("GuV/Aufwaende");
                        foreach (XmlNode node in guv_aufwaende.ChildNodes)
                        {
                            res.Add(new cStatAustriaKennziffer() { Kennziffer = node.Name, Beschreibung = node.InnerText, BeschreibungOriginal = node.InnerText, Gruppe = "Aufwände", KontenVorhanden = kontenvorhanden(node.Name, mandantnr, conn), IsSumme = node.Attributes.Count > 0 ? true : false });
                        }

                        XmlNode guv_summen = aufbau.SelectSingleNode("GuV/Summen");
                        foreach (XmlNode node in guv_summen.ChildNodes)
                        {
                            // Sum codes never have accounts of their own, so there is no database
                            // query for them.
                            res.Add(new cStatAustriaKennziffer() { Kennziffer = node.Name, Beschreibung = node.InnerText, BeschreibungOriginal = node.InnerText, Gruppe = "Summen", KontenVorhanden = false, IsSumme = node.Attributes.Count > 0 ? true : false });
                        }



                        XmlNode bilanz_aktiva = aufbau.SelectSingleNode("Bilanz/Aktiva");
                        foreach (XmlNode node in bilanz_aktiva.ChildNodes)
                        {
                            res.Add(new cStatAustriaKennziffer() { Kennziffer = node.Name, Beschreibung = node.InnerText, BeschreibungOriginal = node.InnerText, Gruppe = "Aktiva", KontenVorhanden = kontenvorhanden(node.Name, mandantnr, conn), IsSumme = node.Attributes.Count > 0 ? true : false });
                        }

                        XmlNode bilanz_passiva = aufbau.SelectSingleNode("Bilanz/Passiva");
                        foreach (XmlNode node in bilanz_passiva.ChildNodes)
                        {
                            res.Add(new cStatAustriaKennziffer() { Kennziffer = node.Name, Beschreibung = node.InnerText, BeschreibungOriginal = node.InnerText, Gruppe = "Passiva", KontenVorhanden = kontenvorhanden(node.Name, mandantnr, conn), IsSumme = node.Attributes.Count > 0 ? true : false });
                        }
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// role:		Prüft, ob für die übergebene Kennzahl Konten vorhanden sind.
        /// returns:	
        /// 
        /// param:	kz
        /// </summary>
        private bool kontenvorhanden(string kz, int mandantnr, cConnection conn)
        {
            // Access counts mappings across all clients, since that table has no Mandant column;
            // only MSSQL filters by client.
            string sql = "SELECT COUNT(Nr) AS myCounter FROM StatAustriaKontenzuweisung WHERE Gliederung=@Gliederung";
            if (conn.Provider == cConnection.enProvider.SQLServer)
            {
                sql = $"{sql} AND Mandant=@Mandant";
            }

            using (cCommand comm = new cCommand(sql, conn))
            {
                comm.Parameters.Add(new cParameter("@Gliederung", kz));
                if (conn.Provider == cConnection.enProvider.SQLServer)
                {
                    comm.Parameters.Add(new cParameter("@Mandant", mandantnr));
                }
                object count = comm.ExecuteScalar();
                // VarToInt turns the scalar into an int; a count of 0 means no account is mapped.
                if (cHelper.VarToInt(count) > 0)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
