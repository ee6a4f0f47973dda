/*
 * Asks Maatje's football questions against the local replacement of the sports service that
 * TestHulp.Internet starts, so the answers contain known teams and matches. Standings, results,
 * next match and fixtures are checked by their opening words or by patterns with digits, and a
 * misspelt club must still be found. Without internet the football answer is a fixed sentence, and
 * a podcast search about football must not be taken for a football question.
 */
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // Football (I28) with the TheSportsDB stand-in: the five questions, a typo, podcasts and no internet.
    public class VoetbalTests
    {
        [Fact]
        public void DeVijfVragenOverDeEredivisie()
        {
            TestHulp.Internet();
            Assert.StartsWith("De stand in de eredivisie:\r\n1. ", TestHulp.Zeg("stand eredivisie"));
            Assert.Matches(@"^PSV staat \d+e in de eredivisie, met \d+ punten uit \d+ wedstrijden\.", TestHulp.Zeg("stand psv"));
            Assert.Matches(@"^De laatste wedstrijd van Ajax: .+ \d+-\d+, ", TestHulp.Zeg("uitslag Ajax"));
            Assert.StartsWith("Feyenoord speelt ", TestHulp.Zeg("wanneer speelt Feyenoord"));
            Assert.Contains("PSV Eindhoven - FC Utrecht", TestHulp.Zeg("welke wedstrijden zijn er vandaag"));
            Assert.Contains("Ajax - Feyenoord", TestHulp.Zeg("voetbal dit weekend"));
            // A small typo in the club.
            Assert.StartsWith("De laatste wedstrijd van Feyenoord: ", TestHulp.Zeg("uitslag Fayenoord"));
        }

        [Fact]
        public void ZonderInternetEenGewoonAntwoordEnPodcastsBlijvenVanPodcasts()
        {
            TestHulp.GeenInternet();
            Assert.Equal("Het lukte niet om het voetbal op te halen. Is er internet?", TestHulp.Zeg("uitslag Ajax"));
            // Zeg returns null when no function understands the sentence, so ?? "" keeps
            // DoesNotContain from getting null.
            Assert.DoesNotContain("voetbal op te halen", TestHulp.Zeg("zoek podcasts over voetbal") ?? "");
        }

        [Fact]
        public void ZelftestIsAllesGoed()
        {
            string uit = Path.GetTempFileName();
            try
            {
                Assert.Equal(0, Voetbal.Test(uit));
                Assert.Contains("Alles goed.", File.ReadAllText(uit));
            }
            finally { File.Delete(uit); }
        }
    }
}
