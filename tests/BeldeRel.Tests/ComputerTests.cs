/*
 * Checks the Computer questions and actions by matching this machine's own values with regular
 * expressions, and in English through Engels.Vertaal. The constructor sets makkelijk to "uit" and
 * taal to "nl" so replies are plain Dutch; Dispose writes back the values read into the field at
 * construction. Shutting down, locking and signing out are only checked through the Antwoord's
 * text and MoetVragen or AltijdVragen flags. The file tests also use the downloads folder and the
 * desktop, creating them when absent and removing only what they created.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace BeldeRel.Tests
{
    // The Computer group (C01-C19, C21-C26): the sentences from the translation tables, with this computer's values.
    // Shutting down, locking and sleep are never carried out here: only the question is checked.
    public class ComputerTests : IDisposable
    {
        /// <summary>
        /// Both are read before the constructor changes them, so Dispose can put them back.
        /// </summary>
        private readonly string makkelijk = Hulpjes.Instelling("makkelijk", null), taal = Hulpjes.Instelling("taal", null);

        public ComputerTests()
        {
            Hulpjes.ZetInstelling("makkelijk", "uit");
            Hulpjes.ZetInstelling("taal", "nl");
        }

        public void Dispose()
        {
            Hulpjes.ZetInstelling("makkelijk", makkelijk);
            Hulpjes.ZetInstelling("taal", taal);
        }

        [Fact]
        public void VragenOverDeComputerGevenDeTabelzinnenMetDeWaardenVanDezeComputer()
        {
            // Mono knows no battery status: then there is no battery.
            Assert.Equal("Deze computer heeft geen batterij. Hij werkt gewoon op stroom uit het stopcontact.", TestHulp.Zeg("batterij"));
            // Free space differs per machine, so either verdict is accepted; the low verdict adds
            // a clean-up tip.
            Assert.Matches(@"^Op schijf \S+ is nog \d+ gigabyte vrij, van de \d+ gigabyte\. Dat is (?:genoeg\.|weinig\. Typ schijf opruimen of prullenbak leegmaken, dan komt er ruimte bij\.)$",
                TestHulp.Zeg("hoeveel ruimte heb ik nog"));
            // The pattern requires the reply to end with a space after "gigabyte.".
            Assert.Matches(@"^Je computer heet " + Regex.Escape(Environment.MachineName) + @"\. Het werkgeheugen is \d+ gigabyte\. $", TestHulp.Zeg("wat voor computer heb ik"));
            // Uptime is one or two parts, such as "2 dagen en 3 uur" or "5 minuten".
            Assert.Matches(@"^De computer staat al \d+ (?:dagen?|uur|minuut|minuten)(?: en \d+ (?:uur|minuut|minuten))? aan\.", TestHulp.Zeg("hoe lang staat de computer aan"));
            string druk = TestHulp.Zeg("de computer is traag");
            Assert.Matches(@"^Het werkgeheugen is voor \d+ procent in gebruik\. Dat is (?:prima|best druk|erg vol)\..* Het programma dat het meeste gebruikt is: .+, met \d+ megabyte\.$", druk);
            // The neighbours keep their sentences: Systeem (C28), Zoeken (C20) and Beheer.
            Assert.DoesNotMatch("^Je computer heet", TestHulp.Zeg("hoe heet mijn computer") ?? "");
            Assert.True(string.IsNullOrEmpty(TestHulp.Zeg("zoek de nieuwste download")));
            Assert.StartsWith("Ik maak de wachtrij van de printer leeg", TestHulp.Zeg("printer zit vast"));
            Assert.StartsWith("Ik zet de sluimerstand uit", TestHulp.Zeg("sluimerstand uit"));
        }

        [Fact]
        public void InHetEngelsDezelfdeFunctiesEnZinnenDieVertalen()
        {
            // Engels.Vertaal turns Dutch replies into English, so the expected texts are the
            // English versions.
            Hulpjes.ZetInstelling("taal", "en");
            Assert.Equal("This computer has no battery. It runs on mains power.", Engels.Vertaal(TestHulp.Zeg("battery")));
            Assert.Matches(@"^Drive \S+ has \d+ GB free out of \d+ GB\. That's (?:enough|low)", Engels.Vertaal(TestHulp.Zeg("how much disk space do i have")));
            Assert.Equal("I'll shut down the computer. Save your work first! It shuts down in 5 seconds.", Engels.Vertaal(TestHulp.Zeg("shut down")));
            // "which printers do i have" is understood through the first Dutch example of C26.
            Assert.Equal("I don't see any printers. I'm opening Printers and scanners, where you can add one.", Engels.Vertaal(TestHulp.Zeg("which printers do i have")));
        }

        [Fact]
        public void ElkVoorbeeldVertaaltDeEngelseVoorbeeldenInDezelfdeVolgorde()
        {
            // For each code the English examples must have as many comma-separated entries as the
            // Dutch Voorbeeld; C codes belong to group Computer, H codes to Handig.
            foreach (string code in new[] { "C01", "C02", "C03", "C04", "C05", "C06", "C07", "C08", "C09", "C10", "C11", "C12", "C13", "C14", "C15", "C16",
                "C17", "C18", "C19", "C21", "C22", "C23", "C24", "C25", "C26", "H23", "H24", "H25" })
            {
                Functie f = Functies.Lijst.Find(x => x.Code == code);
                Assert.True(f != null, code);
                Assert.True(Engels.Voorbeeld(code).Split(new[] { ", " }, StringSplitOptions.None).Length == f.Voorbeeld.Split(new[] { ", " }, StringSplitOptions.None).Length, code);
                Assert.Equal(code.StartsWith("C") ? "Computer" : "Handig", f.Groep);
            }
        }

        [Fact]
        public void SlaapstandVergrendelenEnUitzettenVragenEerst()
        {
            Antwoord a = Functies.Begrijp("slaapstand 30 minuten");
            Assert.Equal("Ik zorg dat de computer na 30 minuten in slaapstand gaat.", a.Tekst);
            Assert.True(a.MoetVragen);
            // Hours are turned into minutes, so 2 uur becomes 120; "nooit" means never, and a bare
            // "slaapstand" asks for the number.
            Assert.Equal("Ik zorg dat de computer na 120 minuten in slaapstand gaat.", TestHulp.Zeg("slaapstand na 2 uur"));
            Assert.Equal("Ik zorg dat de computer nooit vanzelf in slaapstand gaat.", TestHulp.Zeg("slaapstand nooit"));
            Assert.StartsWith("Na hoeveel minuten moet de computer in slaapstand gaan?", TestHulp.Zeg("slaapstand"));
            // Without Windows Maatje can't put the computer to sleep, so it doesn't ask either.
            Assert.Equal("Deze computer kan niet zo in slaapstand. Druk op de aan/uit-knop, of zeg computer vergrendelen.", TestHulp.Zeg("slaapstand nu"));

            a = Functies.Begrijp("vergrendelen");
            Assert.Equal("Ik vergrendel de computer. Daarna moet je opnieuw inloggen.", a.Tekst);
            Assert.True(a.MoetVragen);
            // The word vergrendelscherm must not start locking; a null reply counts as empty.
            Assert.DoesNotContain("vergrendel de computer", TestHulp.Zeg("vergrendelscherm") ?? "");
            // Shutdown, restart and sign-out always ask, not only by the MoetVragen flag.
            foreach (string[] z in new[] {
                new[] { "computer uit", "Ik zet de computer helemaal uit. Sla eerst je werk op! Over 5 seconden gaat de computer uit." },
                new[] { "opnieuw opstarten", "Ik start de computer opnieuw op. Sla eerst je werk op! Over 5 seconden gaat de computer uit en weer aan." },
                new[] { "afmelden", "Ik meld je af. Sla eerst je werk op! Alle programma's gaan dicht." } })
            {
                a = Functies.Begrijp(z[0]);
                Assert.Equal(z[1], a.Tekst);
                Assert.True(a.AltijdVragen, z[0]);
            }
        }

        [Fact]
        public void PrullenbakBekijkenEnLeegmaken()
        {
            // Mono doesn't say how much is in it: then without a count.
            Assert.Equal("Dit is de prullenbak. Typ prullenbak leegmaken om alles echt weg te gooien.", TestHulp.Zeg("prullenbak"));
            Antwoord a = Functies.Begrijp("maak de prullenbak leeg");
            Assert.Equal("Ik maak de prullenbak leeg. Daarna zijn die bestanden echt weg.", a.Tekst);
            Assert.True(a.MoetVragen);
            // Running the emptying here reports that it did not work.
            Assert.Equal("Het lukte niet om de prullenbak leeg te maken.", a.Doe());
        }

        [Fact]
        public void LaatsteDownloadEnPrinten()
        {
            // Remembers whether the downloads folder existed, so finally deletes it only if this
            // test made it.
            string map = ProgrammasEnMappen.DownloadsMap();
            bool nieuweMap = !Directory.Exists(map);
            Directory.CreateDirectory(map);
            string naam = "maatje-proef-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string download = Path.Combine(map, naam + ".pdf");
            // First set to a path that is never created, so the finally check still has a path if
            // the test stops before the desktop copy.
            string tweede = Path.Combine(Path.GetTempPath(), naam + "-map");
            string bureaublad = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            bool nieuwBureaublad = false;
            try
            {
                File.WriteAllText(download, "x");
                // Dated 30 seconds ahead so this file is the newest download; the expected time is
                // read back from the file.
                File.SetLastWriteTime(download, DateTime.Now.AddSeconds(30));
                Assert.Equal("Je laatste download is " + naam + ".pdf, van vandaag om " + File.GetLastWriteTime(download).ToString("HH:mm") + ". Ik open de verkenner bij dit bestand.",
                    TestHulp.Zeg("laatste download"));

                // Printing: found, but Mono knows no print command for this kind of file.
                Assert.Equal("Dit soort bestand kan ik niet zelf printen. Open het bestand, en druk dan op Ctrl en P.", TestHulp.Zeg("print " + naam + ".pdf"));
                Assert.Equal("Ik kan het bestand bestaat-niet-" + naam + ".docx niet vinden. Zeg de hele plek, bijvoorbeeld: print documenten\\brief.docx.",
                    TestHulp.Zeg("print bestaat-niet-" + naam + ".docx"));
                // Two files with the same name: say the whole path.
                nieuwBureaublad = !Directory.Exists(bureaublad);
                Directory.CreateDirectory(bureaublad);
                tweede = Path.Combine(bureaublad, naam + ".pdf");
                File.WriteAllText(tweede, "y");
                // The same name in downloads and on the desktop makes Maatje list both instead of
                // printing.
                Assert.StartsWith("Ik vond meer bestanden die zo heten: ", TestHulp.Zeg("print " + naam + ".pdf"));
            }
            finally
            {
                File.Delete(download);
                if (File.Exists(tweede)) File.Delete(tweede);
                if (nieuweMap) Directory.Delete(map);
                if (nieuwBureaublad) Directory.Delete(bureaublad);
            }
        }

        [Fact]
        public void ZonderPrintersOpentMaatjePrintersEnScanners()
        {
            Antwoord a = Functies.Begrijp("welke printers heb ik");
            Assert.Equal("Ik zie geen printers. Ik open Printers en scanners, daar kun je er een toevoegen.", a.Tekst);
            // The reply comes with an action that opens the printer settings; it is not run here.
            Assert.NotNull(a.Doe);
            // Without a list a bare number is no choice of printer.
            Assert.DoesNotContain("standaardprinter", TestHulp.Zeg("2") ?? "");
        }
    }
}
