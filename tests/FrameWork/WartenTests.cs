using System.Collections.Generic;
using Dorririo.VelreNor.FrameWork.Warten;
using Xunit;

namespace Tests.FrameWork
{
    [Collection("FrameWork")]
    public class WartenTests
    {
        // A job as the library's callers write them: Start does the work and reports progress to the wait form.
        private class Job : IWarten
        {
            public List<string> Aufrufe = new List<string>();

            public object Start(clsWarten clWarten)
            {
                Aufrufe.Add("Start");
                for (int i = 1; i <= 10; i++)
                {
                    clWarten.InfoText = "Schritt " + i;
                    clWarten.Fortschritt = i;
                }
                return 42;
            }

            public void Abbruch(clsWarten clWarten) { Aufrufe.Add("Abbruch"); }
            public void Ende(clsWarten clWarten) { Aufrufe.Add("Ende"); }
        }

        [Fact]
        public void Wartefenster_mit_Fortschritt()
        {
            UiThread.Run(() =>
            {
                var job = new Job();
                var warten = new clsWarten { Titel = "Bitte warten", bMitFortschritt = true, MinFortschritt = 0, MaxFortschritt = 10 };

                object ergebnis = warten.Anzeigen(job);

                Assert.Equal(42, ergebnis);
                Assert.Equal(new[] { "Start", "Ende" }, job.Aufrufe);
                Assert.Equal(10, warten.Fortschritt);
                Assert.Equal("Schritt 10", warten.InfoText);
                Assert.False(warten.bAbgebrochen);
            });
        }
    }
}
