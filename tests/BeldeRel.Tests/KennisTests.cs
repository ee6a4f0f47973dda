using System;
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // Knowledge: questions answered from Wikipedia, the home town, the weather forecast and the news (I26, I27, I10, I11).
    public class KennisTests
    {
        [Fact]
        public void KennisvraagLeestDeSamenvattingEnVertelMeerLeestVerder()
        {
            TestHulp.Internet();
            TestHulp.Met(new[] { "taal" }, new[] { "nl" }, () =>
            {
                Assert.StartsWith("Een vulkaan is een plek in de aardkorst", TestHulp.Zeg("wat is een vulkaan"));
                // Reads on with the next section of the same article, leaving out the list
                // section.
                string meer = TestHulp.Zeg("vertel meer");
                Assert.StartsWith("Ontstaan. Diep onder de grond", meer);
                Assert.DoesNotContain("Lijst van vulkanen", meer);
                Assert.StartsWith("Rembrandt van Rijn was een Nederlandse schilder", TestHulp.Zeg("wie was Rembrandt"));
                Assert.StartsWith("Leven. Rembrandt werd geboren in Leiden", TestHulp.Zeg("vertel meer"));
                // After the last section nothing is left, and the answer names the article title.
                Assert.Equal("Meer staat er niet in het artikel over Rembrandt van Rijn.", TestHulp.Zeg("vertel meer"));
                Assert.StartsWith("Londen is de hoofdstad", TestHulp.Zeg("vertel over Londen"));
            });
        }

        [Fact]
        public void InHetEngelsKomtHetArtikelUitDeEngelseWikipedia()
        {
            TestHulp.Internet();
            TestHulp.Met(new[] { "taal" }, new[] { "en" }, () =>
            {
                Assert.StartsWith("A volcano is a place in the crust of the earth", TestHulp.Zeg("what is a volcano"));
            });
        }

        [Fact]
        public void AlleenEenDuidelijkeKennisvraagEnGeenArtikelGeeftUitleg()
        {
            // Only a clear question is taken as a knowledge question; both of these give null and
            // are left to other functions.
            Assert.Null(Kennis.AlsKennisvraag(new Vraag("ga eens lekker zitten") { Origineel = "ga eens lekker zitten" }));
            Assert.Null(Kennis.AlsKennisvraag(new Vraag("wat is mijn ip adres") { Origineel = "wat is mijn ip adres" }));
            TestHulp.Internet();
            TestHulp.Met(new[] { "taal" }, new[] { "nl" }, () =>
            {
                Assert.Equal("Ik kan op Wikipedia niets vinden over flibbergast.", TestHulp.Zeg("wat is een flibbergast"));
                // A name with several meanings gives the disambiguation text.
                Assert.StartsWith("Mercurius kan verschillende dingen betekenen.", TestHulp.Zeg("wat is mercurius"));
                // After a question without an article there is nothing to read on with.
                Assert.StartsWith("Waarover?", TestHulp.Zeg("vertel meer"));
                TestHulp.GeenInternet();
                // Without internet, the question gets Maatje's own failure text.
                Assert.Equal("Het lukte niet om Wikipedia te lezen. Is er internet?", TestHulp.Zeg("wat is een vulkaan"));
            });
        }

        [Fact]
        public void WoonplaatsOpzoekenBewarenEnNoemen()
        {
            // The null values start the block with no home town set.
            TestHulp.Met(new[] { "taal", "woonplaats", "woonplaatslat", "woonplaatslon" }, new[] { "nl", null, null, null }, () =>
            {
                Assert.Equal("Ik weet je woonplaats nog niet. Zeg bijvoorbeeld: mijn woonplaats is Groningen.", TestHulp.Zeg("wat is mijn woonplaats"));
                // Without internet everything stays as it was.
                TestHulp.GeenInternet();
                // The trailing question mark is dropped from the place name, and nothing is saved
                // when the lookup fails.
                Assert.Equal("Het lukte niet om Utrecht op te zoeken. Is er internet?", TestHulp.Zeg("mijn woonplaats is Utrecht?"));
                Assert.Null(Hulpjes.Instelling("woonplaats", null));

                TestHulp.Internet();
                Assert.Equal("Klaar. Je woonplaats is nu Utrecht.", TestHulp.Zeg("mijn woonplaats is Utrecht"));
                // Coordinates are stored as text with a dot as the decimal separator; Utrecht lies
                // near 52 north and 5 east.
                Assert.StartsWith("52.", Hulpjes.Instelling("woonplaatslat"));
                Assert.StartsWith("5.", Hulpjes.Instelling("woonplaatslon"));
                Assert.Equal("Je woonplaats is Utrecht.", TestHulp.Zeg("wat is mijn woonplaats"));
                // A misheard place name is corrected.
                Assert.Equal("Utrecht", Kennis.SchonePlaats("in Utreht?"));
            });
        }

        [Fact]
        public void WeerberichtEnNieuwsOpenenDeBrowser()
        {
            // Opening the browser needs no internet here, so these commands are tested with it
            // off.
            TestHulp.GeenInternet();
            TestHulp.Met(new[] { "taal", "woonplaats" }, new[] { "nl", null }, () =>
            {
                Assert.Equal("Ik open Buienradar in je browser.", Functies.Begrijp("weer in Londen").Doe());
                Assert.Equal("Ik open het nieuws van de NOS in je browser.", Functies.Begrijp("nieuws").Doe());
            });
            // The radio news is for the radio, in English too.
            TestHulp.Met(new[] { "taal" }, new[] { "en" }, () => Assert.StartsWith("You're listening to the latest NOS news", Functies.Begrijp("radio news").Tekst));
        }

        [Fact]
        public void ZelftestIsGoed()
        {
            string uit = Path.GetTempFileName();
            try
            {
                // Exit code 0 and "Alles goed." mark that every check in the self-test passed.
                Assert.Equal(0, Kennis.Test(uit));
                Assert.Contains("Alles goed.", File.ReadAllText(uit));
            }
            finally { File.Delete(uit); }
        }
    }
}
