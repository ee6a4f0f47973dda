/*
 * Runs the registry, undo, log and sound-device helpers for real. Registry writes are grouped by
 * Hulpjes.Beurt, so that MaakOngedaan can undo the latest turn; the test key tree is removed in
 * finally. The log test first fills the file past its size limit, then writes two entries.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace BeldeRel.Tests
{
    // The Windows helpers that really run here: the registry (Mono keeps it in a file),
    // undoing changes to it, the log and the list of sound devices to choose from.
    public class HulpjesWindowsTests
    {
        [Fact]
        public void OngedaanMakenZetEenOudeWaardeEnTekstTerugEnVergeetEenVorigeBeurt()
        {
            const string sleutel = @"Software\BeldeRel\Proef";
            try
            {
                // Each registry change is recorded under the turn set in Beurt.
                Hulpjes.Beurt = "proef eerste beurt";
                Assert.True(Hulpjes.ZetTekst(sleutel, "Naam", "oud"));
                Assert.True(Hulpjes.ZetDword(sleutel, "Getal", 5));

                Hulpjes.Beurt = "proef tweede beurt";
                Assert.True(Hulpjes.ZetTekst(sleutel, "Naam", "nieuw"));
                Assert.True(Hulpjes.ZetDword(sleutel, "Getal", 7));
                // Writing the same value twice in one turn still succeeds, and undo goes back to
                // the value from before the turn, 5.
                Assert.True(Hulpjes.ZetDword(sleutel, "Getal", 7));
                Assert.Equal(7, Hulpjes.LeesDword(sleutel, "Getal", 0));

                // Undo covers only the latest turn: Getal goes from 7 back to 5, and Naam from
                // "nieuw" back to "oud".
                Assert.True(Hulpjes.MaakOngedaan());
                Assert.Equal(5, Hulpjes.LeesDword(sleutel, "Getal", 0));
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(sleutel))
                    Assert.Equal("oud", k.GetValue("Naam"));
                // The steps of the first turn are forgotten: there is nothing left to put back.
                Assert.Null(Hulpjes.LaatsteVerandering());
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(@"Software\BeldeRel", false); }
        }

        [Fact]
        public void SpraakLogSchrijftEenRegelEnBegintOpnieuwAlsHetTeGrootIs()
        {
            string pad = Path.Combine(Hulpjes.MaatjeMap(), "spraaklog.txt");
            string oud = Path.Combine(Hulpjes.MaatjeMap(), "spraaklog.oud.txt");
            try
            {
                // A 300 KB log is over the size limit, so the next write moves it to
                // spraaklog.oud.txt and starts a new file.
                File.WriteAllText(pad, new string('x', 300 * 1024));
                SpraakLog.Schrijf("Proef", "regel 1\r\nregel 2");
                // A null text still writes a line.
                SpraakLog.Schrijf("Proef", null);
                string[] regels = File.ReadAllLines(pad);
                Assert.Equal(2, regels.Length);
                // Each line starts with date, time and the source in brackets; the CRLF in the
                // text becomes two spaces, so the entry stays on one line.
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[Proef\] regel 1  regel 2$", regels[0]);
                Assert.True(File.Exists(oud));
            }
            finally { File.Delete(pad); File.Delete(oud); }
        }

        [Fact]
        public void GeenNummerUitGeluidsapparatenZonderLijst()
        {
            // Without a list of sound devices shown, neither a bare number nor "nummer 2" is taken
            // as a choice.
            Assert.False(Geluidsapparaten.WachtOpNummer(new Vraag("2")));
            Assert.False(Geluidsapparaten.WachtOpNummer(new Vraag("nummer 2")));
        }
    }
}
