/*
 * Checks reading the Bible aloud: single verses, whole chapters, continuing, choosing a
 * translation and the plain-language mode, plus the built-in self-test. Each test fixes taal,
 * bijbelvertaling and bijbelgewonetaal through TestHulp.Met only while its action runs; with
 * bijbelvertaling null, Maatje reads from the Statenvertaling. Texts are fetched after
 * TestHulp.Internet, and one test switches the network off to get the failure messages.
 */
using System;
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // Bible: reading aloud, choosing the translation and plain language (H19-H21).
    public class BijbelTests
    {
        [Fact]
        public void LeestVersVolgendVersPsalmEnVolgendHoofdstuk()
        {
            TestHulp.Internet();
            TestHulp.Met(new[] { "taal", "bijbelvertaling", "bijbelgewonetaal" }, new[] { "nl", "statenvertaling", null }, () =>
            {
                Assert.Equal("Johannes 3:16. Want alzo lief heeft God de wereld gehad, dat Hij Zijn eniggeboren Zoon gegeven heeft, opdat een iegelijk die in Hem gelooft, niet verderve, maar het eeuwige leven hebbe.",
                    TestHulp.Zeg("lees johannes 3 vers 16"));
                // "volgend vers" continues from the last verse read, so 3:16 leads to 3:17.
                Assert.StartsWith("Johannes 3:17. Want God heeft Zijn Zoon niet gezonden", TestHulp.Zeg("volgend vers"));
                string psalm = TestHulp.Zeg("lees psalm 23");
                Assert.StartsWith("Psalm 23. 1 Een psalm van David. De HEERE is mijn Herder", psalm);
                // A whole chapter ends with a hint, and "volgend hoofdstuk" moves from Psalm 23 to
                // 24.
                Assert.EndsWith("Dat was het hele hoofdstuk. Zeg: volgend hoofdstuk.", psalm);
                Assert.StartsWith("Psalm 24. 1 Een psalm van David. De aarde is des HEEREN", TestHulp.Zeg("volgend hoofdstuk"));
                // A chapter beyond the book's last gives this message rather than a fetch.
                Assert.Equal("Psalm heeft geen hoofdstuk 151.", TestHulp.Zeg("lees psalm 151"));
            });
        }

        [Fact]
        public void LeesVerderGaatNaarWatHetLaatstIsVoorgelezen()
        {
            TestHulp.Internet();
            TestHulp.Met(new[] { "taal", "bijbelvertaling", "bijbelgewonetaal" }, new[] { "nl", "statenvertaling", null }, () =>
            {
                TestHulp.Zeg("lees johannes 3 vers 1");
                Assert.StartsWith("Een vulkaan", TestHulp.Zeg("wat is een vulkaan"));
                // "lees verder" continues the most recent reading: after the vulkaan answer it
                // continues that text, after a new verse read it goes on from verse 2.
                Assert.StartsWith("Ontstaan.", TestHulp.Zeg("lees verder"));
                TestHulp.Zeg("lees johannes 3 vers 1");
                Assert.StartsWith("Johannes 3, vanaf vers 2. 2 Deze kwam des nachts tot Jezus", TestHulp.Zeg("lees verder"));
            });
        }

        [Fact]
        public void VertalingKiezenEnNoemen()
        {
            TestHulp.Internet();
            TestHulp.Met(new[] { "taal", "bijbelvertaling", "bijbelgewonetaal" }, new[] { "nl", null, null }, () =>
            {
                Assert.StartsWith("Ik lees voor uit de Statenvertaling.", TestHulp.Zeg("welke bijbelvertaling"));
                Assert.Equal("Klaar. Ik lees de bijbel nu voor uit de King James.", TestHulp.Zeg("gebruik de king james"));
                // Choosing King James stores "kjv", and the next reading is in English.
                Assert.Equal("kjv", Hulpjes.Instelling("bijbelvertaling"));
                Assert.StartsWith("Psalm 23. 1 The LORD is my shepherd", TestHulp.Zeg("lees psalm 23"));
            });
        }

        [Fact]
        public void GewoneTaalVraagtEenTaalmodelEnZonderInternetEenMelding()
        {
            TestHulp.GeenInternet();
            TestHulp.Met(new[] { "taal", "bijbelvertaling", "bijbelgewonetaal" }, new[] { "nl", "statenvertaling", null }, () =>
            {
                // Without a language model plain language is refused and the setting stays unset,
                // while turning it off stores "uit".
                Assert.Contains("daarvoor is eerst een taalmodel nodig (zeg: taalmodel downloaden)", TestHulp.Zeg("lees de bijbel vanaf nu in gewone taal"));
                Assert.Null(Hulpjes.Instelling("bijbelgewonetaal", null));
                Assert.Equal("Klaar. Ik lees de bijbel weer voor zoals hij er staat.", TestHulp.Zeg("lees de bijbel weer in het origineel"));
                Assert.Equal("uit", Hulpjes.Instelling("bijbelgewonetaal"));
                Assert.Equal("Het lukte niet om de bijbeltekst op te halen. Is er internet?", TestHulp.Zeg("lees genesis 1"));
            });
        }

        [Fact]
        public void ZelftestIsGoed()
        {
            string uit = Path.GetTempFileName();
            try
            {
                // The self-test writes its report to the given file and returns 0 when everything
                // passes.
                Assert.Equal(0, Bijbel.Test(uit));
                Assert.Contains("Alles goed.", File.ReadAllText(uit));
            }
            finally { File.Delete(uit); }
        }
    }
}
