using System;
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // The TV and radio guide (G19-G22) with the internet stand-in, the reminders and the self-test.
    public class GidsTests
    {
        [Fact]
        public void TvGidsNuVanavondWanneerEnMeerOver()
        {
            TestHulp.Internet();
            string nu = Achtergrond.Melding("wat is er nu op tv");
            // The pattern pins the layout: a heading line, then numbered lines joined by CRLF,
            // each with channel, start and end time and title, for NPO 1 to NPO 3 in that order.
            Assert.Matches(@"^Nu op tv:\r\n1\. NPO 1, \d+:\d\d tot \d+:\d\d: [^\r]+\.\r\n2\. NPO 2, .+\r\n3\. NPO 3, ", nu);
            // "meer over nummer 1" refers to the list just given, so it has to follow the "nu op
            // tv" answer; the reply ends with how to start watching that channel.
            Assert.EndsWith("Kijken? Zeg: kijk NPO 1.", TestHulp.Zeg("meer over nummer 1"));

            string avond = Achtergrond.Melding("wat is er vanavond op npo 1");
            Assert.StartsWith("Op NPO 1 vanavond:\r\n1. ", avond);
            // The evening film ends at 0:00, so the list runs past midnight; only NPO 1 appears
            // because a channel was named.
            Assert.Contains(" tot 0:00: Avondfilm.", avond);
            Assert.DoesNotContain("NPO 2", avond);

            string journaal = Achtergrond.Melding("wanneer is het journaal");
            // Either the programme is on now, with its end time, or the next broadcast is given as
            // today or tomorrow, depending on when the test runs.
            Assert.Matches(@"^Journaal is (?:nu op NPO 1, tot \d+:\d\d|(?:vandaag|morgen) om \d+:\d\d op NPO 1)\. Alle keren:", journaal);
            // Later than tomorrow, the day is named, not "morgen".
            string overmorgen = DateTime.Today.AddDays(2).ToString("dddd", new System.Globalization.CultureInfo("nl-NL"));
            // The day name is made with the nl-NL culture, as the answer writes it; two days after
            // a Thursday this is "zaterdag".
            Assert.Contains("NPO 1, " + overmorgen + " ", journaal);
            Assert.Matches(@"^Boer zoekt vrouw is (?:nu op NPO 1|.+ om 20:30 op NPO 1)", Achtergrond.Melding("op welke zender is boer zoekt vrouw"));
            // "Wanneer is ..." about something not in the guide is left to the other functions
            Assert.Contains("Paasdag", TestHulp.Zeg("wanneer is pasen"));

            // As the first sentence in a new window (a process of its own) the guide takes it too; the answer comes in the background.
            string eerste = Path.GetTempFileName();
            try
            {
                // Exit code 0 means the run itself succeeded; the file gets the sentence, an arrow
                // and an empty answer, because the guide gives no answer in the foreground.
                Assert.Equal(0, TestHulp.Draai(null, "--test-begrijp", eerste, "wanneer is Heel Holland bakt"));
                Assert.Equal("wanneer is Heel Holland bakt => \r\n", File.ReadAllText(eerste));
            }
            finally { File.Delete(eerste); }
        }

        [Fact]
        public void RadioGidsMetPresentator()
        {
            TestHulp.Internet();
            Assert.Matches(@"^Nu op NPO 3FM:\r\n1\. \d+:\d\d tot \d+:\d\d: [^\r]+, met [^\r]+\.\r\n2\. ", Achtergrond.Melding("wie presenteert er nu op 3fm"));
        }

        [Fact]
        public void HerinneringAanEenProgrammaBekijkenEnVerwijderen()
        {
            TestHulp.Internet();
            try
            {
                Assert.Matches(@"^Klaar! Journaal is (?:vandaag|morgen) om \d+:\d\d op NPO 1\. Ik herinner je er vijf minuten van tevoren aan\.", Achtergrond.Melding("herinner mij aan het journaal"));
                Assert.Matches(@"^Je hebt 1 tv-herinnering: Journaal op NPO 1, (?:vandaag|morgen) om \d+:\d\d \(tv\)\.", TestHulp.Zeg("mijn tv-herinneringen"));
                Assert.Contains("Journaal op NPO 1", TestHulp.Zeg("mijn herinneringen"));
                // Begrijp returns the question in Tekst before anything is removed; only Doe
                // removes the reminder and returns the result.
                Antwoord weg = Functies.Begrijp("verwijder tv-herinneringen");
                Assert.StartsWith("Ik verwijder je tv-herinnering: Journaal op NPO 1", weg.Tekst);
                Assert.Equal("De tv-herinneringen zijn weg.", weg.Doe());
                Assert.StartsWith("Je hebt geen tv-herinneringen.", TestHulp.Zeg("mijn tv-herinneringen"));
            }
            finally { while (Gids.VerwijderHerinnering("journaal op npo 1") != null) { } }
        }

        [Fact]
        public void ZelftestSchrijftAllesGoed()
        {
            TestHulp.Internet();
            string uit = Path.GetTempFileName();
            try
            {
                Assert.Equal(0, Gids.Test(uit));
                string tekst = File.ReadAllText(uit);
                Assert.Contains("Gids nu: ", tekst);
                Assert.Contains("\r\nLaatste aflevering: het-sinterklaasjournaal-", tekst);
                Assert.EndsWith("Alles goed.\r\n", tekst);
                // 0xEF is the first byte of a UTF-8 byte order mark, so the file is written as
                // UTF-8 with BOM.
                Assert.Equal(0xEF, File.ReadAllBytes(uit)[0]);
                // Without internet the Sinterklaasjournaal's self-test is a failure.
                TestHulp.GeenInternet();
                // Exit code 1 marks a failing check; the same file is overwritten and now holds
                // the FOUT line.
                Assert.Equal(1, Gids.Test(uit));
                Assert.Contains("Laatste aflevering: FOUT ", File.ReadAllText(uit));
            }
            finally { TestHulp.Internet(); File.Delete(uit); }
        }
    }
}
