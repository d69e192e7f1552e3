using System;
using System.Collections;
using System.Linq;
using RalvaFen;
using WinFibuCOM;
using Xunit;

namespace Tests.WinFibuCOM
{
    /// <summary>cWinFibuCOM called as its host calls it, in SQL Server mode on the stand-in.</summary>
    public class WinFibuCOMTests
    {
        [Fact]
        public void Companies_listed_with_tax_office()
        {
            ArrayList mandanten = Firma.Schnittstelle().MandantenErmitteln();

            cMandantCOM mandant = Assert.IsType<cMandantCOM>(Assert.Single(mandanten));
            Assert.Equal(Firma.MandantNr, mandant.MandantNr);
            Assert.Equal("MUSTER", mandant.Matchcode);
            Assert.Equal("Muster GmbH", mandant.Firmenname);
            Assert.Equal("1030", mandant.PLZ);
            Assert.Equal("Marxergasse 4", mandant.FAStrasse);
            Assert.Equal("1030", mandant.FAPLZ);
        }
    }
}
