/*
 * Tests the world clock, the exact internet time, summer time dates and clock syncing, each with
 * the settings fixed to Dutch and makkelijk off. The field initialisers keep the old settings
 * before the constructor changes them, and Dispose writes them back and clears MAATJE_TIJDSERVER.
 * xUnit makes a new instance per test, so every test starts from the same state. The time server
 * test runs a small UDP server on loopback in a background thread, and the summer time checks pass
 * a fixed zone and moment to Wereldklok.Zomertijd, so the dates don't depend on today.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BeldeRel.Tests
{
    // World clock (H23), atomic clock (H24), summer time (H25) and syncing the clock (A05).
    public class WereldklokTests : IDisposable
    {
        /// <summary>
        /// These run before the constructor, so they hold the user's values, possibly null, which
        /// Dispose writes back.
        /// </summary>
        private readonly string makkelijk = Hulpjes.Instelling("makkelijk", null), taal = Hulpjes.Instelling("taal", null);

        public WereldklokTests()
        {
            Hulpjes.ZetInstelling("makkelijk", "uit");
            Hulpjes.ZetInstelling("taal", "nl");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MAATJE_TIJDSERVER", null);
            Hulpjes.ZetInstelling("makkelijk", makkelijk);
            Hulpjes.ZetInstelling("taal", taal);
        }

        private static TimeZoneInfo Zone(string windows, string tz)
        {
            // The Windows zone id is tried first; where that id is unknown, the IANA id is used.
            try { return TimeZoneInfo.FindSystemTimeZoneById(windows); } catch { return TimeZoneInfo.FindSystemTimeZoneById(tz); }
        }

        [Fact]
        public void HoeLaatIsHetErgensAnders()
        {
            TimeZoneInfo ny = Zone("Eastern Standard Time", "America/New_York");
            // The expected difference is New York's UTC offset minus the local one; with local
            // UTC+1 and New York UTC-5 that is -6, which the answer must phrase as 6 uur vroeger.
            double uren = (ny.GetUtcOffset(DateTime.UtcNow) - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalHours;
            Assert.Matches(@"^In New York is het nu \d\d:\d\d(?: \((?:morgen|gisteren)\))?\. Dat is " + Math.Abs(uren) + " uur " + (uren < 0 ? "vroeger" : "later") + @" dan hier\.$",
                TestHulp.Zeg("hoe laat is het in New York"));
            Assert.StartsWith("In Bali is het nu ", TestHulp.Zeg("tijdsverschil met Bali"));
            Assert.StartsWith("In Japan is het nu ", TestHulp.Zeg("hoe laat is het nu in japan"));
            Assert.Matches(@"^De wereldklok\. Hier is het nu \d\d:\d\d\.\r\nLonden: ", TestHulp.Zeg("wereldklok"));
            Assert.StartsWith("Die plaats ken ik niet.", TestHulp.Zeg("hoe laat is het in Xyzland"));
            // English: the English name of the country, also when it isn't the example.
            Hulpjes.ZetInstelling("taal", "en");
            // Dispose puts the taal setting back after this switch to English.
            Assert.Matches(@"^In Germany it's now \d{1,2}:\d\d [AP]M", TestHulp.Zeg("what time is it in Germany"));
        }

        [Fact]
        public void StaatMijnKlokGoedVraagtDeTijdserver()
        {
            // Port 0 lets the system pick a free loopback port, which is read back below for
            // MAATJE_TIJDSERVER.
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // A small time server that runs 90 seconds fast.
                var t = new Thread(() =>
                {
                    try
                    {
                        IPEndPoint van = null;
                        while (true)
                        {
                            // Each request gets a 48-byte reply; Receive fills in the sender's
                            // address to reply to.
                            server.Receive(ref van);
                            byte[] p = new byte[48];
                            p[0] = 0x1C; p[1] = 2;
                            DateTime nu = DateTime.UtcNow.AddSeconds(90);
                            // The same moment, 90 seconds ahead, goes into the receive and
                            // transmit timestamp fields at offsets 32 and 40 of the NTP reply.
                            Wereldklok.SchrijfNtpTijd(p, 32, nu);
                            Wereldklok.SchrijfNtpTijd(p, 40, nu);
                            server.Send(p, p.Length, van);
                        }
                    }
                    catch { }
                }) { IsBackground = true };
                // The thread is a background one; disposing the UdpClient at the end of the using
                // makes Receive throw, and the empty catch then ends the loop.
                t.Start();
                Environment.SetEnvironmentVariable("MAATJE_TIJDSERVER", "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port);
                // A server 90 seconds ahead makes the local clock 1 minute and 30 seconds behind;
                // the pattern leaves the digits of the exact time open.
                Assert.Matches(@"^Het is nu precies \d\d:\d\d:\d\d\. Je klok loopt 1 minuut en 30 seconden achter\. Zeg klok gelijkzetten, dan zet ik hem goed\.$",
                    TestHulp.Zeg("staat mijn klok goed"));
            }
            // No time server: then the error sentence.
            Environment.SetEnvironmentVariable("MAATJE_TIJDSERVER", "127.0.0.1:" + Vervanger.Server.VrijePoort());
            // A port from VrijePoort has nothing listening, so the query gets no reply.
            Assert.Equal("Het lukte niet om de tijd op internet op te vragen. Heb je internet?", TestHulp.Zeg("hoe laat is het precies"));
        }

        [Fact]
        public void ZomertijdVolgensDeRegelsVanDeTijdzone()
        {
            string z = TestHulp.Zeg("wanneer begint de zomertijd");
            // The answer for the machine's own zone depends on that zone, so both forms are
            // accepted.
            Assert.True(z.StartsWith("De zomertijd begint op ") || z.StartsWith("In jouw tijdzone is er geen zomertijd."), z);

            TimeZoneInfo nl = Zone("W. Europe Standard Time", "Europe/Amsterdam");
            // Fixed UTC moments keep the answers independent of today: from 14 December 2026 the
            // next start is the last Sunday of March 2027, the 28th.
            DateTime december = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc), juli = new DateTime(2026, 7, 1, 12, 0, 0, DateTimeKind.Utc);
            Assert.Equal("De zomertijd begint op zondag 28 maart 2027 om 02:00. Dan gaat de klok een uur vooruit.", Wereldklok.Zomertijd(new Vraag("wanneer begint de zomertijd"), nl, december));
            Assert.Equal("De wintertijd begint op zondag 31 oktober 2027 om 03:00. Dan gaat de klok een uur terug.", Wereldklok.Zomertijd(new Vraag("wanneer gaat de klok terug"), nl, december));
            // In July the zone is on summer time, so the answer confirms it and gives the end date
            // in the same year.
            Assert.Equal("Ja, het is nu zomertijd. De wintertijd begint op zondag 25 oktober 2026 om 03:00. Dan gaat de klok een uur terug.", Wereldklok.Zomertijd(new Vraag("is het nu zomertijd"), nl, juli));
            Assert.StartsWith("Nee, het is nu wintertijd. De zomertijd begint op zondag 28 maart 2027", Wereldklok.Zomertijd(new Vraag("is het nu zomertijd"), nl, december));
            Assert.Equal("De zomertijd begint op zondag 26 maart 2028 om 02:00. Dan gaat de klok een uur vooruit. De wintertijd begint op zondag 29 oktober 2028 om 03:00. Dan gaat de klok een uur terug.",
                Wereldklok.Zomertijd(new Vraag("zomertijd 2028"), nl, december));
            // UTC has no adjustment rules, which gives the sentence for a zone without summer
            // time.
            Assert.Equal("In jouw tijdzone is er geen zomertijd. De klok blijft het hele jaar hetzelfde.", Wereldklok.Zomertijd(new Vraag("wanneer begint de zomertijd"), TimeZoneInfo.Utc, december));
        }

        [Fact]
        public void KlokGelijkzettenVraagtEerstEnStartAlsBeheerder()
        {
            Antwoord a = Functies.Begrijp("klok gelijkzetten");
            Assert.Equal("Ik zet de klok gelijk met de tijd op internet.", a.Tekst);
            // The answer carries MoetVragen, and calling Doe directly returns the waiting sentence
            // at once.
            Assert.True(a.MoetVragen);
            // Without Windows the start fails; that outcome comes later from the background.
            Assert.Equal("Ik ben de klok aan het gelijkzetten. Windows vraagt zo om toestemming. Kies dan Ja.", a.Doe());
        }

        [Fact]
        public void ZelftestIsGoed()
        {
            string uit = Path.GetTempFileName();
            try
            {
                Assert.Equal(0, Wereldklok.Test(uit));
                // The report must end with Alles goed. followed by CRLF.
                Assert.EndsWith("Alles goed.\r\n", File.ReadAllText(uit));
            }
            finally { File.Delete(uit); }
        }
    }
}
