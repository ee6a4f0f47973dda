using System;
using System.Net;
using Xunit;

namespace BeldeRel.Tests
{
    // Pollen (I29), podcasts (G27) and the Sinterklaasjournaal (G23) with the internet stand-in, and without internet.
    public class InternetDienstenTests
    {
        [Fact]
        public void PollenEnLuchtVoorWoonplaatsEnGenoemdePlaats()
        {
            TestHulp.Internet();
            string[] namen = { "woonplaats", "woonplaatslat", "woonplaatslon" };
            string[] oud = new string[3];
            // "\0" as the default tells an unset setting apart from one set to empty text, so
            // finally can put back null for a setting that was unset.
            for (int i = 0; i < 3; i++) oud[i] = Hulpjes.Instelling(namen[i], "\0");
            try
            {
                Hulpjes.ZetInstelling("woonplaats", "Utrecht");
                Hulpjes.ZetInstelling("woonplaatslat", "52.09083");
                Hulpjes.ZetInstelling("woonplaatslon", "5.12222");
                string pollen = Achtergrond.Melding("is er veel pollen vandaag");
                Assert.Matches(@"^(?:Er is vandaag in Utrecht weinig pollen|Pollen vandaag in Utrecht: )", pollen);
                // A place named in the question is used instead of the home town.
                Assert.StartsWith("De luchtkwaliteit is vandaag in Groningen ", Achtergrond.Melding("hoe is de lucht in Groningen"));
                Assert.Equal("Ik kan Atlantis niet vinden.", Achtergrond.Melding("pollen in Atlantis"));
            }
            finally { for (int i = 0; i < 3; i++) Hulpjes.ZetInstelling(namen[i], oud[i] == "\0" ? null : oud[i]); }
        }

        [Fact]
        public void PodcastZoekenEnDeNieuwsteAfleveringSpelen()
        {
            TestHulp.Internet();
            string lijst = Achtergrond.Melding("zoek podcasts over voetbal");
            Assert.StartsWith("Podcasts over voetbal:\r\n1. NOS Voetbalpodcast, van NOS.\r\n2. De Kleedkamer, van BNNVARA.", lijst);
            // "speel nummer 1" picks from the last answer, so the list is stored as that answer.
            Hulpjes.LaatsteAntwoord = lijst;
            // Radio.Speel gets the episode, the newest, with duration and title; which one shows when the player
            // (under Mono, with the stand-in's empty sound file) says which one it couldn't play
            try
            {
                string speel = null, mislukt = null;
                // The callback keeps the play message and the failure message, and returns true
                // once both have come.
                Achtergrond.Melding("speel nummer 1", t => { if (t.StartsWith("Ik speel")) speel = t; if (t.StartsWith("Het lukte niet")) mislukt = t; return speel != null && mislukt != null; });
                Assert.StartsWith("Ik speel NOS Voetbalpodcast, de aflevering van " + DateTime.Today.ToString("d MMMM yyyy", new System.Globalization.CultureInfo("nl-NL"))
                    + ", 62 minuten: Oranje naar het WK.", speel);
                Assert.StartsWith("Het lukte niet om NOS Voetbalpodcast: Oranje naar het WK te laten horen: ", mislukt);
                // "vorige aflevering" goes one episode back from the one just played, to the
                // 46-minute one.
                Assert.Contains(", 46 minuten: De strijd om de titel.", Functies.Begrijp("vorige aflevering").Doe());
            }
            // Radio off (if it is still on): so the player doesn't report an error later in another test either.
            finally { Functies.Begrijp("radio uit").Doe?.Invoke(); }
        }

        [Fact]
        public void SinterklaasNieuwsEnUitzendingenUitDeGids()
        {
            TestHulp.Internet();
            string nieuws = Achtergrond.Melding("wat gebeurde er in het sinterklaasjournaal");
            Assert.DoesNotContain("internet", nieuws);
            DateTime vandaag = DateTime.Today;
            // If it is in season today or yesterday, the news text after the first line names the
            // Sinterklaasjournaal; otherwise the answer starts with "Op ".
            if (Sinterklaas.InSeizoen(vandaag) || Sinterklaas.InSeizoen(vandaag.AddDays(-1)))
                Assert.Contains("Sinterklaasjournaal", nieuws.Substring(nieuws.IndexOf("\r\n") + 2));
            else Assert.StartsWith("Op ", nieuws);

            // The broadcasts of the coming 15 days: only if the season falls in them, and then on NPO 3
            bool seizoen = false;
            // The season counts if any day from today through the next 14 days is in it.
            for (int d = 0; d < 15; d++) seizoen |= Sinterklaas.InSeizoen(vandaag.AddDays(d));
            var journaals = Gids.ZoekPrecies("Het Sinterklaasjournaal", 15);
            Assert.Equal(seizoen, journaals.Count > 0);
            // Every broadcast found is on NPO 3 at 17:45.
            foreach (Uitzending u in journaals) Assert.Equal("NPO 3 17:45", u.Zender + " " + u.Begin.ToString("HH:mm"));
            if (seizoen)
                Assert.Contains("op NPO 3", Achtergrond.Melding("wanneer begint het sinterklaasjournaal") ?? "");
        }

        [Fact]
        public void ZonderInternetDeEigenAntwoorden()
        {
            TestHulp.GeenInternet();
            try
            {
                Assert.Equal("Het lukte niet om de plaats op te zoeken. Is er internet?", Achtergrond.Melding("is er veel pollen in Utrecht"));
                Assert.Equal("Het lukte niet om de podcast op te halen. Is er internet?", Achtergrond.Melding("zoek podcasts over voetbal"));
                Assert.Equal("Het lukte niet om het nieuws over het Sinterklaasjournaal op te halen. Is er internet?", Achtergrond.Melding("wat gebeurde er in het sinterklaasjournaal"));
                Assert.Equal("Het lukte niet om de gids op te halen. Is er internet?", Achtergrond.Melding("wat is er nu op tv"));
                // Without the guide, the reminder asks for the time instead of failing.
                Assert.StartsWith("Wanneer moet ik je herinneren aan het journaal?", Achtergrond.Melding("herinner mij aan het journaal"));
                // ZoekPrecies lets the WebException through; the answers above catch it and give
                // their own text.
                Assert.Throws<WebException>(() => Gids.ZoekPrecies("Het Sinterklaasjournaal", 15));
            }
            finally { TestHulp.Internet(); }
        }
    }
}
