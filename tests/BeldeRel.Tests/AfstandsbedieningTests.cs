/*
 * Tests remote help in trial mode. Each test instance saves the makkelijk and taal settings, sets
 * them to off and nl, and installs a fixed trial list of three entries; Dispose undoes all of it.
 * The Doe helper runs a sentence through Functies.Begrijp and checks whether
 * Afstandsbediening.Gedaan got set, so each case checks both the answer text and whether an action
 * was chosen. The last test replaces the trial list with the file afstandsbediening.txt in
 * Maatje's folder, then puts back whatever file was there before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // Helping and being helped remotely: always in test mode, so nothing really starts.
    public class AfstandsbedieningTests : IDisposable
    {
        /// <summary>
        /// Read in field initializers, before the constructor overwrites them, so that Dispose can
        /// put the user's own values back.
        /// </summary>
        private readonly string makkelijk = Hulpjes.Instelling("makkelijk", null), taal = Hulpjes.Instelling("taal", null);

        public AfstandsbedieningTests()
        {
            Hulpjes.ZetInstelling("makkelijk", "uit");
            Hulpjes.ZetInstelling("taal", "nl");
            Afstandsbediening.ZetProefLijst(new List<Afstandsbediening.Item> {
                new Afstandsbediening.Item { Naam = "Marie", IkHelp = true, HelptMij = true },
                new Afstandsbediening.Item { Naam = "Jaap", IkHelp = false, HelptMij = true },
                new Afstandsbediening.Item { Naam = "Beneden", Computer = true, IkHelp = true } });
            Afstandsbediening.Proef = true;
        }

        public void Dispose()
        {
            Afstandsbediening.Proef = false;
            Afstandsbediening.ZetProefLijst(null);
            Hulpjes.ZetInstelling("makkelijk", makkelijk);
            Hulpjes.ZetInstelling("taal", taal);
        }

        /// <summary>
        /// Gedaan is checked right after Begrijp and before a.Doe runs, so it shows whether
        /// understanding alone picked an action. Only in that case is Doe's own text returned
        /// instead of the answer's Tekst.
        /// </summary>
        private static string Doe(string zin, bool gedaan)
        {
            Afstandsbediening.Gedaan = false;
            Antwoord a = Functies.Begrijp(zin);
            Assert.Equal(gedaan, Afstandsbediening.Gedaan);
            return gedaan ? a.Doe() : a.Tekst;
        }

        [Fact]
        public void HelpenGeholpenWordenEnNaarEenEigenComputerZeggenInDeProefWatZeStarten()
        {
            Assert.Equal("Ik zou nu Snelle hulp starten, om Marie te helpen.", Doe("help Marie", true));
            Assert.Equal("Ik zou nu Snelle hulp starten, zodat Jaap je kan helpen.", Doe("laat Jaap meekijken", true));
            Assert.Equal("Ik zou nu Extern bureaublad starten voor de computer Beneden.", Doe("ga naar de computer Beneden", true));
            // Beneden has IkHelp set but is a computer, and appears only under the computers, not
            // under those you may help.
            Assert.Equal("Jij mag helpen: Marie.\r\nJou mogen helpen: Marie en Jaap.\r\nJe eigen computers: Beneden.", Doe("wie kan ik helpen", false));
        }

        [Fact]
        public void ZonderToestemmingOfOnbekendWeigertMaatjeGewoon()
        {
            Assert.Equal("Jaap staat niet in je lijst als iemand die jij mag helpen. Dat doe ik dus niet.", Doe("help Jaap", false));
            Assert.Equal("Beneden staat niet in je lijst als iemand die jou mag helpen. Dat doe ik dus niet.", Doe("laat Beneden meekijken", false));
            Assert.Equal("Marie staat niet in je lijst als een eigen computer waar je heen mag. Dat doe ik dus niet.", Doe("ga naar de computer Marie", false));
            Assert.StartsWith("Ik ken Piet niet.", Doe("laat Piet meekijken", false));
            // A bare "help" with something not in the list stays Maatje's help.
            Assert.StartsWith("Geluid en media. Dit kun je zeggen of typen:", Doe("help geluid", false));
            Assert.StartsWith("Ik kan ", Doe("help Piet", false));
        }

        [Fact]
        public void DeLijstKomtUitHetBestandInDeMapVanMaatje()
        {
            // With the trial list cleared, the list comes from the file. Proef stays on, so
            // starting is still only reported.
            Afstandsbediening.ZetProefLijst(null);
            string pad = Path.Combine(Hulpjes.MaatjeMap(), "afstandsbediening.txt");
            string oud = File.Exists(pad) ? File.ReadAllText(pad) : null;
            try
            {
                Assert.True(Hulpjes.SchrijfLijst("afstandsbediening.txt", new List<string[]> {
                    new[] { "Oma", "ja", "nee", "nee" }, new[] { "Kees", "nee", "ja", "nee" }, new[] { "Zolder", "ja", "nee", "ja" } }));
                // Zolder, like Beneden, is listed only as a computer even though its second column
                // says ja.
                Assert.Equal("Jij mag helpen: Oma.\r\nJou mogen helpen: Kees.\r\nJe eigen computers: Zolder.", Doe("wie kan ik helpen", false));
                // The lowercase "oma" still finds Oma, so names match regardless of case.
                Assert.Equal("Ik zou nu Snelle hulp starten, om Oma te helpen.", Doe("help oma", true));
                File.Delete(pad);
                Assert.Equal("Er staat nog niemand in je lijst voor hulp op afstand.", Doe("wie mag mij helpen", false));
            }
            finally
            {
                if (oud != null) File.WriteAllText(pad, oud); else File.Delete(pad);
            }
        }
    }
}
