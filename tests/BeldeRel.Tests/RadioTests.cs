using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // Radio luisteren: een zender kiezen en spelen, wat er op is, terugluisteren, uit; podcasts via Radio.Speel.
    // Onder Mono mislukt de speler zelf (geen msacm32/winmm): dan staat de radio weer uit, en telt wat Maatje zegt.
    public class RadioTests
    {
        // Het lijstbestand van de zenders terugzetten zoals het was.
        private static void MetZenderlijst(System.Action test)
        {
            string pad = Path.Combine(Hulpjes.MaatjeMap(), "zenders.txt");
            byte[] oud = File.Exists(pad) ? File.ReadAllBytes(pad) : null;
            try { test(); }
            finally
            {
                Functies.Begrijp("radio uit")?.Doe?.Invoke();
                if (oud != null) File.WriteAllBytes(pad, oud); else File.Delete(pad);
            }
        }

        [Fact]
        public void SpeelRadio2KiestDeZenderEnDeRadioIsTeBedienen()
        {
            TestHulp.Internet();   // de speler gaat dan naar de vervanger, nooit naar buiten
            MetZenderlijst(() =>
            {
                Assert.StartsWith("Je luistert naar NPO Radio 2.", TestHulp.Zeg("speel radio 2 af"));
                // De speler mislukt (de vervanger speelt geen zenders): Maatje zegt dat, en de radio staat weer uit.
                Assert.StartsWith("Het lukte niet om NPO Radio 2 te laten horen: ", Achtergrond.Melding("speel radio 2 af", t => t.StartsWith("Het lukte niet")));
                Assert.Null(Radio.Huidig);
                Assert.Equal("De radio staat al uit.", TestHulp.Zeg("radio uit"));
                Assert.Equal("De radio staat niet aan. Zeg bijvoorbeeld: speel radio 2.", TestHulp.Zeg("radio harder"));
                Assert.Equal("Er speelt nu niets.", TestHulp.Zeg("hoe ver ben ik"));
                // De laatst gespeelde zender staat bovenaan in het lijstbestand; "radio" speelt hem weer.
                Assert.Equal("NPO Radio 2", Hulpjes.LeesLijst("zenders.txt")[0][0]);
                Assert.StartsWith("Je luistert naar NPO Radio 2.", TestHulp.Zeg("radio"));

                // Wat er nu op de zender is, komt uit de radiogids van de vervanger.
                Assert.StartsWith("Op NPO Radio 2 is nu ", TestHulp.Zeg("wat hoor ik nu op radio 2"));
                // Terugluisteren vindt ook wat vandaag al voorbij is, en gisteravond tussen een hele dag uitzendingen.
                Assert.Equal("Ik open de pagina waar je Nachtwacht (NPO Radio 2, vandaag om 0:00) terugluistert.", TestHulp.Zeg("luister Nachtwacht terug"));
                Assert.Equal("Ik open de pagina waar je Argos (NPO Radio 1, gisteren om 21:00) terugluistert.", TestHulp.Zeg("luister radio 1 van gisteren om 21 uur terug"));
                // Een programma met "nieuws" in de naam terugluisteren is geen nieuwsbulletin.
                Assert.Contains("Nieuws en Co", TestHulp.Zeg("luister Nieuws en Co van vanochtend terug"));
            });
        }

        [Fact]
        public void PodcastSpeeltViaRadioMaarKomtNietInDeZenderlijst()
        {
            TestHulp.Internet();
            MetZenderlijst(() =>
            {
                List<string[]> voor = Hulpjes.LeesLijst("zenders.txt");
                var z = new Zender { Naam = "Proefpodcast: aflevering 1", Url = "https://podcast.example/aflevering1.mp3", Woorden = new string[0], Tijdelijk = true };
                Assert.StartsWith("Je luistert naar Proefpodcast: aflevering 1.", Radio.Speel(z));
                List<string[]> na = Hulpjes.LeesLijst("zenders.txt");
                Assert.DoesNotContain(na, r => r[0].StartsWith("Proefpodcast"));
                if (voor.Count > 0) Assert.Equal(voor, na);
            });
        }

        [Fact]
        public void WelkeZendersEnDeZelftest()
        {
            string zenders = TestHulp.Zeg("welke zenders");
            Assert.StartsWith("Deze zenders ken ik: ", zenders);
            Assert.Contains("NPO Radio 2", zenders);
            Assert.Contains("100% NL", zenders);

            // De zelftest neemt die van de podcasts mee; zonder internet is dat een fout.
            TestHulp.Internet();
            string uit = Path.GetTempFileName();
            try
            {
                Assert.Equal(0, Radio.Test(uit));
                Assert.Contains("Gevonden: De Dag | ", File.ReadAllText(uit));
                Assert.Contains("Alles goed.", File.ReadAllText(uit));
                TestHulp.GeenInternet();
                Assert.Equal(1, Radio.Test(uit));
                Assert.Contains("\r\nFOUT ", File.ReadAllText(uit));
            }
            finally { TestHulp.Internet(); File.Delete(uit); }
        }

        [Fact]
        public void OmzettenMeldtPerZenderDeFoutVanDeSpeler()
        {
            TestHulp.Internet();
            string uit = Path.GetTempFileName();
            try
            {
                // Onder Mono geeft de speler geen beeldjes: dan is de uitkomst 1 en staat de fout erbij.
                int code = Radio.TestOmzetten(uit, new[] { "radio2", "bestaatniet" });
                string tekst = File.ReadAllText(uit);
                Assert.Equal(1, code);
                Assert.Contains("radio2 (NPO Radio 2): ", tekst);
                Assert.Contains("FOUT  bestaatniet: die zender ken ik niet", tekst);
            }
            finally { File.Delete(uit); }
        }
    }
}
