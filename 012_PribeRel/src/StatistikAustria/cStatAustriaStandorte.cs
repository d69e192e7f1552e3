/*
 * Two plain data holders: cStatAustriaStandortdaten carries company-level fields such as UID,
 * address, contact data and arbanz, plus a list of cStatAustriaStandorteImport entries, each
 * holding one location's kzs, address, postcode, place and aestaet values.
 */
namespace PribeRel.StatistikAustria
{
    using System.Collections.Generic;

    /// <summary>
    /// JSON-Import -> entspricht JSON 1:1.
    /// </summary>
    public sealed class cStatAustriaStandorteImport
    {
        public string kzs { get; set; }

        public string asadr { get; set; }

        public string asplz { get; set; }

        public string asort { get; set; }

        public string aestaet { get; set; }
    }

    public sealed class cStatAustriaStandortdaten
    {
        public string uid { get; set; }

        public string fbnr { get; set; }

        public string kzz { get; set; }

        public string adresse { get; set; }

        public string plz { get; set; }

        public string ort { get; set; }

        public string websabe { get; set; }

        public string webtel { get; set; }

        public string webmail { get; set; }

        public string rid { get; set; }

        public string htbjlse { get; set; }


        public string bzrbeg { get; set; }

        public string bzrende { get; set; }

        public int arbanz { get; set; }

        /// <summary>
        /// Stays null unless assigned; callers iterating it must check for null or an empty list.
        /// </summary>
        public IList<cStatAustriaStandorteImport> standorte { get; set; }
    }
}
