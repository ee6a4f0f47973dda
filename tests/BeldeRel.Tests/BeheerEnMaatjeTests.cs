/*
 * Runs admin jobs, browser detection, start-with-Windows, user-made commands, recurring reminders,
 * help texts, language settings and the clipboard through Functies.Begrijp, as the window does. Ja
 * runs a sentence that must first ask for confirmation, then performs it as if the user said yes.
 * Several tests replace static hooks (Melder, OpenTekst, the private browser list) or write under
 * HKEY_CURRENT_USER, and put them back in finally blocks. After TestHulp.NeemStartsOp names a
 * program, starting it succeeds and TestHulp.Starts returns what was started.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BeldeRel.Tests
{
    // Jobs of Beheer, Browsers and Maatje itself, through Functies.Begrijp as the window does it.
    public class BeheerEnMaatjeTests
    {
        private static string Ja(string zin)
        {
            Antwoord a = Functies.Begrijp(zin);
            // The failure message includes Maatje's text, to show what it said instead of asking.
            Assert.True(a.MoetVragen, "Maatje moet eerst vragen: " + a.Tekst);
            return a.Doe();
        }

        [Fact]
        public void BeheerKlusDraaitAlsBeheerderEnZegtDeUitkomst()
        {
            string gemeld = null;
            var klaar = new AutoResetEvent(false);
            // The job's outcome arrives later through Melder; an AutoResetEvent resets after each
            // wait, so the second WaitOne waits for a new report.
            Hulpjes.Melder = t => { gemeld = t; klaar.Set(); };
            try
            {
                // Without cmd.exe (as here) the start fails.
                Assert.EndsWith("Windows vraagt zo om toestemming. Kies dan Ja.", Ja("naam van de computer veranderen in Keuken"));
                Assert.True(klaar.WaitOne(10000));
                Assert.Equal("Het lukte niet om dit te starten.", gemeld);

                // From here starting cmd.exe succeeds, and the recorded command line must contain
                // Rename-Computer.
                TestHulp.NeemStartsOp("cmd.exe");
                Ja("naam van de computer veranderen in Keuken");
                Assert.True(klaar.WaitOne(10000));
                Assert.Contains("Keuken", gemeld);
                Assert.Contains("Rename-Computer", TestHulp.Starts());
            }
            finally { Hulpjes.Melder = null; }
        }

        [Fact]
        public void SysteemherstelStartNaJa()
        {
            TestHulp.NeemStartsOp("rstrui.exe");
            Assert.StartsWith("Systeemherstel is geopend.", Ja("systeemherstel"));
            // Starts records the program, a space, its arguments (none here) and a newline.
            Assert.Equal("rstrui.exe \n", TestHulp.Starts());
        }

        [Fact]
        public void BrowserVindenEnEenWebsiteOpenen()
        {
            TestHulp.NeemStartsOp("firefox");
            // Registers a firefox path under App Paths in the current user's hive so the browser
            // search finds it.
            string exe = Path.Combine(Path.GetDirectoryName(TestHulp.Waar("firefox")), "firefox");
            const string sleutel = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe";
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(sleutel)) k.SetValue("", exe);
            // The browser list is made once per run: make it search again.
            var lijst = typeof(BrowserFuncties).GetField("browsers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            lijst.SetValue(null, null);
            try
            {
                Assert.Contains("Firefox", Functies.Begrijp("welke browsers heb ik").Doe());
                Functies.Begrijp("open nos.nl in firefox").Doe();
                Assert.Contains("https://nos.nl", TestHulp.Starts());
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(sleutel, false); lijst.SetValue(null, null); }
        }

        [Fact]
        public void MaatjeStartMetWindowsAanEnUit()
        {
            // Start without an earlier entry, and afterwards put back an entry that was there.
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            object oud;
            // Any existing Maatje Run value is kept, then cleared, so "aan" starts from off.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(run)) oud = k.GetValue("Maatje");
            Hulpjes.ZetStartMetWindows(false);
            try
            {
                Assert.Equal("Klaar! Maatje start voortaan vanzelf met Windows.", Ja("start met windows aan"));
                Assert.True(Hulpjes.StartMetWindows());
                Ja("start met windows uit");
                Assert.False(Hulpjes.StartMetWindows());
            }
            finally { if (oud != null) using (RegistryKey k = Registry.CurrentUser.CreateSubKey(run)) k.SetValue("Maatje", oud); }
        }

        [Fact]
        public void EigenOpdrachtMakenUitvoerenEnVerwijderen()
        {
            // A command is a name, a colon and comma-separated steps; saying the name runs each
            // step and returns one "- " line per step.
            Assert.StartsWith("Klaar! Zeg of typ kwaktest", Ja("maak opdracht kwaktest: muis naar het midden, gooi een dobbelsteen"));
            string uit = Functies.Begrijp("kwaktest").Doe();
            Assert.Contains("- De muis staat nu in het midden van je scherm.", uit);
            Assert.Contains("- Ik gooi de dobbelsteen.", uit);
            Assert.Contains("kwaktest: muis naar het midden, gooi een dobbelsteen", TestHulp.Zeg("mijn opdrachten"));
            Assert.Equal("De opdracht kwaktest is weg.", Ja("verwijder opdracht kwaktest"));
        }

        [Fact]
        public void VasteHerinneringMakenTonenEnVerwijderen()
        {
            Assert.StartsWith("Klaar! Ik herinner je elke maandag om 19 uur aan: de vuilnisbak.", Ja("herinner mij elke maandag om 19 uur aan de vuilnisbak"));
            Assert.Contains("elke maandag om 19 uur: de vuilnisbak", TestHulp.Zeg("mijn herinneringen"));
            Assert.Equal("De herinnering is weg.", Ja("verwijder herinnering vuilnisbak"));
            Assert.StartsWith("Je hebt geen herinneringen.", TestHulp.Zeg("mijn herinneringen"));
            // A polite English request keeps its minutes.
            TestHulp.Met(new[] { "taal" }, new[] { "en" }, () => Assert.StartsWith("Klaar! Ik herinner je elke dag om 8:30 aan", Ja("please remind me every day at 8:30 to take my pills")));
            // A reminder is deleted by a word from its text.
            Assert.Equal("De herinnering is weg.", Ja("verwijder herinnering pills"));
        }

        [Fact]
        public void HandleidingWijzigingenEnDeBackuplijst()
        {
            string geopend = null;
            // OpenTekst is replaced to record which text is opened instead of showing it.
            Hulpjes.OpenTekst = welk => geopend = welk;
            try
            {
                Assert.Equal("De handleiding is weer dicht. Je vindt hem ook in het menu Help.", Functies.Begrijp("handleiding").Doe());
                Assert.Equal("handleiding", geopend);
                Functies.Begrijp("wat is er nieuw").Doe();
                Assert.Equal("wijzigingen", geopend);
            }
            finally { Hulpjes.OpenTekst = null; }
            Assert.StartsWith("In de back-up zitten deze mappen: Documenten, Bureaublad, Afbeeldingen.", TestHulp.Zeg("welke mappen zitten in de backup"));
        }

        [Fact]
        public void TaalEnMakkelijkeTaalWisselen()
        {
            try
            {
                // Switching stores taal "en" and makkelijk "aan"; finally restores auto and uit
                // whatever the asserts did.
                Assert.StartsWith("Maatje now speaks English.", Functies.Begrijp("taal engels").Doe());
                Assert.Equal("en", Hulpjes.Instelling("taal"));
                Assert.StartsWith("Makkelijke taal staat aan.", Functies.Begrijp("makkelijke taal aan").Doe());
                Assert.Equal("aan", Hulpjes.Instelling("makkelijk"));
            }
            finally
            {
                Hulpjes.ZetInstelling("taal", "auto");
                Hulpjes.ZetInstelling("makkelijk", "uit");
            }
        }

        [Fact]
        public void HetLaatsteAntwoordKopierenEnBatterijwaarschuwing()
        {
            // An empty last answer means there is nothing to copy.
            Hulpjes.LaatsteAntwoord = "";
            Assert.Equal("Er is nog geen antwoord om te kopiëren.", Functies.Begrijp("kopieer het antwoord").Doe());
            Hulpjes.LaatsteAntwoord = "Het is 10 uur.";
            Functies.Begrijp("kopieer het antwoord").Doe();
            // The copied answer is read back from the Windows Forms clipboard.
            Assert.Equal("Het is 10 uur.", System.Windows.Forms.Clipboard.GetText());

            Assert.Equal("De batterijwaarschuwing staat uit.", Functies.Begrijp("batterijwaarschuwing uit").Doe());
            Assert.Equal("uit", Hulpjes.Instelling("batterijwaarschuwing"));
            // Turned on again so the setting does not stay off after this test.
            Functies.Begrijp("batterijwaarschuwing aan").Doe();
        }
    }
}
