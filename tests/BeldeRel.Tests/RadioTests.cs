using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // Radio: choosing and playing a station, what's on, listening back, off; podcasts via Radio.Speel.
    // Under Mono the player itself fails (no msacm32/winmm): then the radio is off again, and what Maatje says counts.
    public class RadioTests
    {
        // Puts the station list file back as it was.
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
            TestHulp.Internet();   // the player then goes to the stand-in, never outside
            MetZenderlijst(() =>
            {
                Assert.StartsWith("Je luistert naar NPO Radio 2.", TestHulp.Zeg("speel radio 2 af"));
                // The player fails (the stand-in plays no stations): Maatje says so, and the radio is off again.
                Assert.StartsWith("Het lukte niet om NPO Radio 2 te laten horen: ", Achtergrond.Melding("speel radio 2 af", t => t.StartsWith("Het lukte niet")));
                Assert.Null(Radio.Huidig);
                Assert.Equal("De radio staat al uit.", TestHulp.Zeg("radio uit"));
                Assert.Equal("De radio staat niet aan. Zeg bijvoorbeeld: speel radio 2.", TestHulp.Zeg("radio harder"));
                Assert.Equal("Er speelt nu niets.", TestHulp.Zeg("hoe ver ben ik"));
                // The last played station is on top in the list file; "radio" plays it again.
                Assert.Equal("NPO Radio 2", Hulpjes.LeesLijst("zenders.txt")[0][0]);
                Assert.StartsWith("Je luistert naar NPO Radio 2.", TestHulp.Zeg("radio"));

                // What's on the station now comes from the stand-in's radio guide.
                Assert.StartsWith("Op NPO Radio 2 is nu ", TestHulp.Zeg("wat hoor ik nu op radio 2"));
                // Listening back also finds what is already over today, and last night among a whole day of broadcasts.
                Assert.Equal("Ik open de pagina waar je Nachtwacht (NPO Radio 2, vandaag om 0:00) terugluistert.", TestHulp.Zeg("luister Nachtwacht terug"));
                Assert.Equal("Ik open de pagina waar je Argos (NPO Radio 1, gisteren om 21:00) terugluistert.", TestHulp.Zeg("luister radio 1 van gisteren om 21 uur terug"));
                // Listening back to a programme with "nieuws" in its name is no news bulletin.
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

            // The self-test includes the podcasts'; without internet that is a failure.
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
                // Under Mono the player gives no frames: then the result is 1 and the error is listed.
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
