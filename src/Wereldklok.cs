/*
 * Answers three kinds of time questions (the time elsewhere, how far this computer's clock is off,
 * and when clocks change) and starts a Windows clock sync. Registreer hooks each question type to
 * a recognizer and an answer method. Place names come from an embedded list that Laad reads once
 * into shared static tables, and Zoek and Zone turn a spoken name into a system time zone. The
 * clock check sends one SNTP packet and computes the offset from four timestamps. Clock changes
 * are found by scanning a time zone's UTC offset day by day, then narrowing each change down to
 * the minute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// World clock (H23), atomic clock (H24) and summer time (H25), and syncing the clock for Beheer (A05).
    /// The time zones come from Windows (TimeZoneInfo); the country list is in Teksten/landen.txt.
    /// </summary>
    internal static class Wereldklok
    {
        /// <summary>
        /// Group name under which all three functions are registered.
        /// </summary>
        private const string Groep = "Handig";

        /// <summary>
        /// Dutch culture for 24-hour times and Dutch day and month names, used whenever English
        /// output is off.
        /// </summary>
        private static readonly CultureInfo NL = new CultureInfo("nl-NL");

        // MAATJE_TIJDSERVER (host or host:port) picks another time server.
        private const string Tijdserver = "pool.ntp.org";

        /// <summary>
        /// Each recognizer runs as a predicate on the question. H23 matches only when WereldTreffer
        /// finds a place or the word for world clock, so its answer method can rely on a non-null
        /// result.
        /// </summary>
        public static void Registreer()
        {
            // Speciaal, so a bare "hoe laat is het" stays with H01 and "staat mijn klok goed" doesn't go to H02.
            Functies.Speciaal("H23", Groep, "Hoe laat is het ergens anders", "hoe laat is het in New York, hoe laat is het in Japan, tijdsverschil met Bali, wereldklok", 3,
                v => WereldTreffer(v) != null, WereldklokAntwoord);
            // H24 always answers by live-querying the time server, so recognizing the question
            // already commits to a network round trip.
            Functies.Speciaal("H24", Groep, "Staat mijn klok goed", "staat mijn klok goed, hoe laat is het precies, atoomklok", 3,
                IsAtoomklokVraag, v => Antwoord.Info(KlokVergelijken()));
            // The current moment and the local zone are passed in here rather than read inside
            // Zomertijd, so the self-test can drive the same code with a fixed zone and time.
            Functies.Speciaal("H25", Groep, "Zomertijd en wintertijd", "wanneer begint de zomertijd, wanneer gaat de klok terug, is het nu zomertijd, zomertijd 2027", 3,
                IsZomertijdVraag, v => Antwoord.Info(Zomertijd(v, TimeZoneInfo.Local, DateTime.UtcNow)));
        }

        // ---------------------------------------------------------------- the country list

        /// <summary>A country, or a city or region with its own time zone.</summary>
        private class Plaats
        {
            /// <summary>
            /// Naam is the Dutch display name and Engels the English one; cities reuse their Dutch
            /// name for both. Werelddeel stays null for cities. WindowsId and TzId are two
            /// alternative ids for the same zone, tried in that order by Zone.
            /// </summary>
            public string Naam, Werelddeel, Engels, WindowsId, TzId;
        }

        /// <summary>
        /// Filled once by Laad and never changed afterwards. Every lookup calls Laad first instead
        /// of relying on startup order.
        /// </summary>
        private static List<Plaats> landen, steden;
        // Every normalized name (country, English name, city) with its place and the name as it is written.
        private static Dictionary<string, KeyValuePair<Plaats, string>> namen;

        /// <summary>Reads Teksten/landen.txt (embedded in the program), once.</summary>
        private static void Laad()
        {
            // namen is assigned last in Laad, so a non-null namen also means landen and steden are
            // ready.
            if (namen != null) return;
            var l = new List<Plaats>(); var s = new List<Plaats>();
            var n = new Dictionary<string, KeyValuePair<Plaats, string>>();
            // Holds the most recent "[section]" header line. Every line outside "[landen]" is
            // parsed as a city, including lines before any header.
            string deel = "";
            using (Stream bron = Assembly.GetExecutingAssembly().GetManifestResourceStream("landen.txt"))
            using (StreamReader r = new StreamReader(bron, Encoding.UTF8))
            {
                string regel;
                while ((regel = r.ReadLine()) != null)
                {
                    regel = regel.Trim();
                    // Blank lines and lines starting with '#' are skipped before the split, so
                    // they need no '|' fields.
                    if (regel.Length == 0 || regel.StartsWith("#")) continue;
                    if (regel.StartsWith("[")) { deel = regel; continue; }
                    string[] f = regel.Split('|');
                    Plaats p;
                    List<string> andere = new List<string>();
                    // A country line needs six '|' fields: name, continent, Windows id, second
                    // zone id, English name, comma-separated aliases. Fewer fields throw
                    // IndexOutOfRangeException and stop the load.
                    if (deel == "[landen]")
                    {
                        p = new Plaats { Naam = f[0], Werelddeel = f[1], WindowsId = f[2], TzId = f[3], Engels = f[4] };
                        andere.Add(f[4]);
                        andere.AddRange(f[5].Split(','));
                        l.Add(p);
                    }
                    else
                    {
                        // A city line needs four fields: name, Windows id, second zone id,
                        // aliases. It has no continent or separate English name.
                        p = new Plaats { Naam = f[0], WindowsId = f[1], TzId = f[2], Engels = f[0] };
                        andere.AddRange(f[3].Split(','));
                        s.Add(p);
                    }
                    // A city doesn't replace a country of the same name: the first one stays.
                    VoegNaamToe(n, p, p.Naam);
                    // Aliases are trimmed and empty ones skipped, so "a, ,b" adds two names. Each
                    // alias keeps its own spelling as the display name that answers use.
                    foreach (string a in andere) if (a.Trim().Length > 0) VoegNaamToe(n, p, a.Trim());
                }
            }
            // The three tables are published together only after the whole resource has been read.
            // A failure midway leaves namen null, so the next call tries again.
            landen = l; steden = s; namen = n;
        }

        /// <summary>
        /// The key is the normalized text, but the stored value keeps the name as written for
        /// display. An empty key is ignored, and an existing key is never overwritten, so earlier
        /// lines win.
        /// </summary>
        private static void VoegNaamToe(Dictionary<string, KeyValuePair<Plaats, string>> n, Plaats p, string naam)
        {
            string k = Hulpjes.Normaliseer(naam);
            if (k.Length > 0 && !n.ContainsKey(k)) n[k] = new KeyValuePair<Plaats, string>(p, naam);
        }

        /// <summary>
        /// Returns a fresh dictionary keyed by the display name in the current language. Two
        /// countries with the same display name collapse to one entry, and the later one wins.
        /// </summary>
        public static Dictionary<string, string> LandenMetWerelddeel()
        {
            Laad();
            var d = new Dictionary<string, string>();
            foreach (Plaats p in landen) d[Engels.Aan ? p.Engels : p.Naam] = p.Werelddeel;
            return d;
        }

        /// <summary>
        /// Only an exact match on the normalized text counts, after removing one leading "de",
        /// "het" or "the". For example, "het Verenigd Koninkrijk" is looked up as the normalized
        /// "verenigd koninkrijk".
        /// </summary>
        private static bool Zoek(string tekst, out Plaats plaats, out string naam)
        {
            Laad();
            string t = Regex.Replace(Hulpjes.Normaliseer(tekst), @"^(?:de|het|the)\s+", "");
            KeyValuePair<Plaats, string> kv;
            if (namen.TryGetValue(t, out kv)) { plaats = kv.Key; naam = kv.Value; return true; }
            plaats = null; naam = null;
            return false;
        }

        /// <summary>
        /// Every lookup failure is swallowed, whatever the exception type. The second id is tried
        /// only when the first one fails, and null means neither exists on this machine.
        /// </summary>
        private static TimeZoneInfo Zone(Plaats p)
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(p.WindowsId); } catch { }
            try { return TimeZoneInfo.FindSystemTimeZoneById(p.TzId); } catch { }
            return null;
        }

        // ---------------------------------------------------------------- H23 world clock

        /// <summary>The place from "hoe laat is het in New York" or "tijdsverschil met Bali"; "" for the world clock itself; null if the question isn't for H23.</summary>
        private static string WereldTreffer(Vraag v)
        {
            // The English form is checked first, and only when it exists; if nothing matches
            // there, the Dutch patterns still get a chance.
            if (v.Engels.Length > 0)
            {
                // Two alternatives are used, so exactly one of groups 1 and 2 succeeds; the
                // ternary returns whichever did. The patterns expect the normalized English text,
                // such as "what s the time" without an apostrophe.
                Match e = Regex.Match(v.Engels, @"^(?:what time is it|what s the time|the time|time) in (.+)$|^time difference (?:with|to) (.+)$");
                if (e.Success) return e.Groups[1].Success ? e.Groups[1].Value : e.Groups[2].Value;
                if (Regex.IsMatch(v.Engels, @"\bworld clock\b")) return "";
            }
            // The lazy group and the optional trailing " nu" keep "hoe laat is het in Japan nu"
            // from returning "Japan nu". Both "in" and "op" are accepted, as in "op Bali".
            Match m = Regex.Match(v.T, @"^(?:hoe laat is het|hoe laat|wat is de tijd|welke tijd is het)(?: nu)? (?:in|op) (.+?)(?: nu)?$|^(?:het )?(?:tijdsverschil|tijdverschil|tijd verschil) (?:met|naar) (.+)$");
            if (m.Success) return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
            // An empty string (rather than null) tells the caller to show the general world clock
            // instead of one place.
            if (Regex.IsMatch(v.T, @"\bwereldklok\b")) return "";
            return null;
        }

        private static Antwoord WereldklokAntwoord(Vraag v)
        {
            // Not null here, because H23 only dispatches after the same call returned non-null.
            string wat = WereldTreffer(v);
            // One UTC instant is taken up front, so every time in the answer comes from the same
            // moment.
            DateTime nu = DateTime.UtcNow;
            if (wat.Length == 0)
            {
                StringBuilder sb = new StringBuilder(Engels.T("De wereldklok. Hier is het nu ", "The world clock. Here it's now ") + Tijd(TimeZoneInfo.ConvertTimeFromUtc(nu, TimeZoneInfo.Local)) + ".");
                // Each pair is the Dutch lookup name and the English display name. Lookup always
                // uses the Dutch name, and display follows the language setting.
                foreach (string[] stad in new[] { new[] { "Londen", "London" }, new[] { "New York", "New York" }, new[] { "Los Angeles", "Los Angeles" }, new[] { "Tokio", "Tokyo" }, new[] { "Sydney", "Sydney" } })
                {
                    Plaats p; string naam;
                    TimeZoneInfo z = Zoek(stad[0], out p, out naam) ? Zone(p) : null;
                    // A city missing from the list, or a zone missing on this machine, is silently
                    // left out of the overview.
                    if (z == null) continue;
                    DateTime daar = TimeZoneInfo.ConvertTimeFromUtc(nu, z);
                    sb.Append("\r\n").Append(Engels.T(stad[0], stad[1])).Append(": ").Append(Tijd(daar)).Append(Dag(daar, TimeZoneInfo.ConvertTimeFromUtc(nu, TimeZoneInfo.Local)));
                }
                return Antwoord.Info(sb.ToString());
            }
            Plaats plaats; string plaatsNaam;
            // An unknown name and a known place without a local zone get different messages, so
            // the user can tell a bad name from a missing system zone.
            if (!Zoek(wat, out plaats, out plaatsNaam))
                return Antwoord.Info(Engels.T("Die plaats ken ik niet. Zeg een land of een grote stad, bijvoorbeeld: hoe laat is het in Japan.",
                    "I don't know that place. Say a country or a big city, for example: what time is it in Japan."));
            TimeZoneInfo zone = Zone(plaats);
            if (zone == null)
                return Antwoord.Info(Engels.T("Ik kan de tijdzone van " + plaatsNaam + " niet vinden op deze computer.", "I can't find the time zone of " + plaatsNaam + " on this computer."));
            return Antwoord.Info(TijdDaar(plaatsNaam, zone, TimeZoneInfo.Local, nu));
        }

        private static string Tijd(DateTime t)
        {
            // English output uses the 12-hour clock with AM/PM, and Dutch output the 24-hour
            // clock.
            return Engels.Aan ? t.ToString("h:mm tt", Engels.EN) : t.ToString("HH:mm", NL);
        }

        /// <summary>
        /// Compares calendar dates only, not hours. For example, 01:00 on Tuesday in Tokyo against
        /// 18:00 on Monday here gives d = 1 and " (morgen)". A difference of two days still says
        /// tomorrow or yesterday.
        /// </summary>
        private static string Dag(DateTime daar, DateTime hier)
        {
            int d = (daar.Date - hier.Date).Days;
            return d > 0 ? Engels.T(" (morgen)", " (tomorrow)") : d < 0 ? Engels.T(" (gisteren)", " (yesterday)") : "";
        }

        /// <summary>Such as "In New York is het nu 04:36. Dat is 6 uur vroeger dan hier."</summary>
        internal static string TijdDaar(string naam, TimeZoneInfo daar, TimeZoneInfo hier, DateTime utc)
        {
            DateTime tDaar = TimeZoneInfo.ConvertTimeFromUtc(utc, daar), tHier = TimeZoneInfo.ConvertTimeFromUtc(utc, hier);
            // Offsets are taken for the same UTC instant, so each side's summer time at that
            // moment is included. For example, New York at -4 and here at +2 gives -6, so "6 uur
            // vroeger". India at +5.5 gives 3.5.
            double uren = (daar.GetUtcOffset(utc) - hier.GetUtcOffset(utc)).TotalHours;
            // "0.##" prints whole hours without decimals and half or quarter hours as 3.5 or 5.75,
            // with a comma in Dutch.
            string n = Math.Abs(uren).ToString("0.##", Engels.Aan ? Engels.EN : NL);
            string verschil = uren == 0
                ? Engels.T("Dat is net zo laat als hier.", "That's the same time as here.")
                : uren > 0 ? Engels.T("Dat is " + n + " uur later dan hier.", "That's " + n + (Math.Abs(uren) == 1 ? " hour" : " hours") + " ahead of here.")
                           : Engels.T("Dat is " + n + " uur vroeger dan hier.", "That's " + n + (Math.Abs(uren) == 1 ? " hour" : " hours") + " behind here.");
            return Engels.T("In " + naam + " is het nu " + Tijd(tDaar) + Dag(tDaar, tHier) + ". ", "In " + naam + " it's now " + Tijd(tDaar) + Dag(tDaar, tHier) + ". ") + verschil;
        }

        // ---------------------------------------------------------------- H24 atomic clock

        private static bool IsAtoomklokVraag(Vraag v)
        {
            // Syncing the clock belongs to Beheer (A05).
            if (Regex.IsMatch(v.T, @"\b(?:gelijk ?zetten|goed ?zetten|zet|synchron\w*|instellen)\b")) return false;
            // The sync exclusion above wins over every phrase, so "zet de klok precies goed" never
            // reaches H24.
            if (v.Engels.Length > 0 && Regex.IsMatch(v.Engels, @"\b(?:is my clock right|exact time|atomic clock|what time is it exactly)\b")) return true;
            return Regex.IsMatch(v.T, @"\b(?:staat|loopt|is) (?:mijn|de) (?:klok|tijd) (?:wel )?(?:goed|gelijk|juist|precies|voor|achter)\b|\bhoe laat is het precies\b|\b(?:precieze|exacte|juiste) tijd\b|^(?:de )?atoomklok$|\bvolgens de atoomklok\b");
        }

        /// <summary>
        /// Reads the override, or falls back to the default host, on port 123, the standard NTP
        /// port.
        /// </summary>
        private static void Server(out string host, out int poort)
        {
            string s = Environment.GetEnvironmentVariable("MAATJE_TIJDSERVER");
            if (string.IsNullOrEmpty(s)) s = Tijdserver;
            host = s; poort = 123;
            int i = s.LastIndexOf(':');
            int p;
            // The port is split off only when there is exactly one colon and the part after it
            // parses as an integer. An IPv6 address, with several colons, stays a whole host name
            // on port 123.
            if (i > 0 && s.IndexOf(':') == i && int.TryParse(s.Substring(i + 1), out p)) { host = s.Substring(0, i); poort = p; }
        }

        /// <summary>Asks a time server for the time (SNTP, UDP) and returns how far this computer's clock is off (positive: the clock is slow).</summary>
        internal static TimeSpan VraagVerschil()
        {
            // One request and one reply, each limited to three seconds. A timeout, a name that
            // won't resolve or a network failure throws, and the caller catches it.
            string host; int poort;
            Server(out host, out poort);
            using (UdpClient udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 3000;
                udp.Client.SendTimeout = 3000;
                udp.Connect(host, poort);
                // An SNTP request is 48 bytes; everything but the first byte and the transmit
                // timestamp stays zero.
                byte[] vraag = new byte[48];
                vraag[0] = 0x1B; // no leap second warning, version 3, mode 3 (client)
                DateTime t1 = DateTime.UtcNow;
                // Our send time goes in the transmit timestamp at offset 40. Servers echo it back
                // as the originate time, although only the reply's offsets 32 and 40 are read
                // here.
                SchrijfNtpTijd(vraag, 40, t1);
                udp.Send(vraag, vraag.Length);
                System.Net.IPEndPoint van = null;
                // Receive accepts the first datagram that arrives on the connected socket; the
                // sender's endpoint is not checked afterwards.
                byte[] antwoord = udp.Receive(ref van);
                // t4 is taken right after receiving, so the processing before LeesPakket doesn't
                // count as network delay.
                DateTime t4 = DateTime.UtcNow;
                return LeesPakket(antwoord, t1, t4);
            }
        }

        /// <summary>
        /// Start of the first NTP era. Unsigned seconds from here wrap after 2^32 seconds, at
        /// Tijdperk1.
        /// </summary>
        private static readonly DateTime Tijdperk0 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // After 7 February 2036 the NTP seconds counter starts again at 0.
        private static readonly DateTime Tijdperk1 = new DateTime(2036, 2, 7, 6, 28, 16, DateTimeKind.Utc);

        internal static DateTime LeesNtpTijd(byte[] b, int i)
        {
            // Big-endian 32-bit seconds, then a 32-bit fraction of a second in units of 1/2^32
            // second.
            uint sec = (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
            uint deel = (uint)(b[i + 4] << 24 | b[i + 5] << 16 | b[i + 6] << 8 | b[i + 7]);
            // A set top bit means a value of at least 2^31 seconds, so it is read from 1900 in the
            // first era. A clear top bit is read as the second era. For example, seconds 0 with
            // the top bit clear give Tijdperk1 itself, not 1900.
            DateTime basis = (sec & 0x80000000) != 0 ? Tijdperk0 : Tijdperk1;
            // The fraction becomes ticks by scaling it by ticks per second over 2^32. For example,
            // 0x80000000 gives half a second, 5,000,000 ticks.
            return basis.AddTicks((long)sec * TimeSpan.TicksPerSecond + (long)(deel * (double)TimeSpan.TicksPerSecond / 4294967296.0));
        }

        internal static void SchrijfNtpTijd(byte[] b, int i, DateTime utc)
        {
            // Mirror image of LeesNtpTijd's era choice: times from Tijdperk1 on are counted from
            // there, and earlier times from 1900.
            DateTime basis = utc >= Tijdperk1 ? Tijdperk1 : Tijdperk0;
            long ticks = (utc - basis).Ticks;
            uint sec = (uint)(ticks / TimeSpan.TicksPerSecond);
            // The remaining sub-second ticks are scaled up to a 2^32 fraction. For example,
            // 5,000,000 ticks give 2^31, which is 0x80000000.
            uint deel = (uint)((ticks % TimeSpan.TicksPerSecond) * 4294967296.0 / TimeSpan.TicksPerSecond);
            // Writes both words big-endian, most significant byte first; the byte cast keeps only
            // the low 8 bits of each shift.
            for (int k = 0; k < 4; k++) { b[i + k] = (byte)(sec >> (24 - 8 * k)); b[i + 4 + k] = (byte)(deel >> (24 - 8 * k)); }
        }

        /// <summary>
        /// Reads the time server's answer: received (T2) and sent (T3), with our own times of sending (T1)
        /// and receiving (T4). The offset is ((T2 - T1) + (T3 - T4)) / 2.
        /// </summary>
        internal static TimeSpan LeesPakket(byte[] pakket, DateTime t1, DateTime t4)
        {
            // Fewer than 48 bytes can't hold both timestamps at offsets 32 and 40.
            if (pakket == null || pakket.Length < 48) throw new InvalidDataException("Te kort antwoord van de tijdserver.");
            // Mode 4 is a server's answer; stratum 0 is a refusal ("kiss of death").
            if ((pakket[0] & 7) != 4 || pakket[1] == 0) throw new InvalidDataException("Geen bruikbaar antwoord van de tijdserver.");
            DateTime t2 = LeesNtpTijd(pakket, 32), t3 = LeesNtpTijd(pakket, 40);
            // Averaging cancels the symmetric part of the network delay. In the self-test, T1 = 0,
            // T2 = T3 = 10.6 and T4 = 0.2 give (10.6 + 10.4) / 2 = 10.5 seconds. Integer division
            // of ticks truncates toward zero.
            return TimeSpan.FromTicks(((t2 - t1).Ticks + (t3 - t4).Ticks) / 2);
        }

        /// <summary>
        /// The sign is dropped here; callers say fast or slow themselves. Seconds are rounded, then
        /// shown at most two units deep. For example, 3725 s gives 1 hour and 125 % 60... more
        /// precisely 125 s / 60 = 2 minutes, so "1 uur en 2 minuten", with the seconds dropped.
        /// </summary>
        private static string Duur(TimeSpan t)
        {
            long s = (long)Math.Round(Math.Abs(t.TotalSeconds));
            Func<long, string, string, string> n = (x, een, meer) => x + " " + (x == 1 ? een : meer);
            string uur = Engels.T("uur", "hour"), uren = Engels.T("uur", "hours"), min = Engels.T("minuut", "minute"), mins = Engels.T("minuten", "minutes"),
                sec = Engels.T("seconde", "second"), secs = Engels.T("seconden", "seconds"), en = Engels.T(" en ", " and ");
            // A remainder of zero minutes is omitted, so 7200 s gives just "2 uur".
            if (s >= 3600) return n(s / 3600, uur, uren) + (s % 3600 / 60 > 0 ? en + n(s % 3600 / 60, min, mins) : "");
            if (s >= 60) return n(s / 60, min, mins) + (s % 60 > 0 ? en + n(s % 60, sec, secs) : "");
            return n(s, sec, secs);
        }

        private static string KlokVergelijken()
        {
            TimeSpan verschil;
            // Any exception, whether a timeout, DNS failure or bad packet, gets the same internet
            // message.
            try { verschil = VraagVerschil(); }
            catch
            {
                return Engels.T("Het lukte niet om de tijd op internet op te vragen. Heb je internet?", "Couldn't get the time from the internet. Do you have internet?");
            }
            // The offset is added to the local clock, so the reported exact time is this
            // computer's time corrected by the server.
            DateTime precies = DateTime.Now + verschil;
            string tijd = Engels.T("Het is nu precies " + precies.ToString("HH:mm:ss", NL) + ".", "It's now exactly " + precies.ToString("h:mm:ss tt", Engels.EN) + ".");
            // Anything under one second counts as right, so small network jitter doesn't make the
            // clock look wrong.
            if (Math.Abs(verschil.TotalSeconds) < 1)
                return tijd + Engels.T(" Je klok staat goed: hij scheelt minder dan een seconde met de atoomklok.", " Your clock is right: it's less than a second off the atomic clock.");
            // A positive offset: the real time is later, so this clock is slow.
            return tijd + (verschil.Ticks > 0
                ? Engels.T(" Je klok loopt " + Duur(verschil) + " achter.", " Your clock is " + Duur(verschil) + " slow.")
                : Engels.T(" Je klok loopt " + Duur(verschil) + " voor.", " Your clock is " + Duur(verschil) + " fast."))
                + Engels.T(" Zeg klok gelijkzetten, dan zet ik hem goed.", " Say sync the clock, and I'll set it right.");
        }

        // ---------------------------------------------------------------- H25 summer time

        private static bool IsZomertijdVraag(Vraag v)
        {
            // Automatic summer time belongs to Beheer (A05), setting the time zone to H02.
            if (Regex.IsMatch(v.T, @"\b(?:automatisch|instellen|gelijk|tijdzone)\b")) return false;
            // Like the other recognizers, the exclusion on the Dutch text runs before the English
            // check, so it also blocks English matches.
            if (v.Engels.Length > 0 && Regex.IsMatch(v.Engels, @"\b(?:summer time|winter time|daylight saving|clocks? go (?:back|forward))\b")) return true;
            // The second alternative allows any words between "klok" and the direction, as in
            // "wanneer gaat de klok weer een uur terug".
            return Regex.IsMatch(v.T, @"\b(?:zomertijd|wintertijd)\b|^wanneer (?:gaat|gaan|moet|moeten) de klok(?:ken)? (?:\w+ )*(?:vooruit|terug|achteruit)\b");
        }

        /// <summary>A clock change: the moment (UTC) and the offset before and after it.</summary>
        internal class Overgang
        {
            /// <summary>
            /// The first whole UTC minute at which the new offset applies.
            /// </summary>
            public DateTime Utc;
            public TimeSpan Voor, Na;
            /// <summary>
            /// True when the offset grows (clocks go forward), which also covers
            /// southern-hemisphere zones whose summer falls around the new year.
            /// </summary>
            public bool Zomer { get { return Na > Voor; } }
            /// <summary>The time on the clock just before the change (such as 02:00 when the clock jumps to 03:00).</summary>
            public DateTime OpDeKlok { get { return Utc + Voor; } }
        }

        /// <summary>
        /// The changes in a year, by the time zone's rules (GetUtcOffset applies the adjustment rules, on
        /// Windows and on Mono). First per day, then down to the minute.
        /// </summary>
        internal static List<Overgang> Overgangen(TimeZoneInfo zone, int jaar)
        {
            // An empty list also comes back for a zone that supports summer time but has no change
            // in the given year.
            var l = new List<Overgang>();
            if (!zone.SupportsDaylightSavingTime) return l;
            // The scan runs one day past each end of the year in UTC. A change near New Year can
            // then still be found when its local clock time falls in the year.
            DateTime van = new DateTime(jaar, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(-1), tot = new DateTime(jaar + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(1);
            for (DateTime d = van; d < tot; d = d.AddDays(1))
            {
                // Consecutive UTC midnights are compared; this assumes at most one change per day.
                TimeSpan a = zone.GetUtcOffset(d), b = zone.GetUtcOffset(d.AddDays(1));
                if (a == b) continue;
                // Bisection keeps two rules: lo always has the old offset and hi always the new
                // one. Both start on whole minutes.
                DateTime lo = d, hi = d.AddDays(1);
                while ((hi - lo).TotalMinutes > 1)
                {
                    DateTime mid = lo.AddTicks((hi - lo).Ticks / 2);
                    // Rounding mid down to a whole minute keeps both bounds on minute boundaries,
                    // so the loop ends with hi exactly one minute after lo.
                    mid = new DateTime(mid.Ticks - mid.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
                    // Makes sure lo moves forward when rounding would bring mid back to lo, so the
                    // loop always makes progress.
                    if (mid <= lo) mid = lo.AddMinutes(1);
                    if (zone.GetUtcOffset(mid) == a) lo = mid; else hi = mid;
                }
                // hi is the first minute with the new offset. For example, Dutch summer time
                // switches from +1 to +2 at 01:00 UTC, so OpDeKlok is 02:00.
                var o = new Overgang { Utc = hi, Voor = a, Na = b };
                // Filtering on local clock time, not UTC, drops the extra changes that the padded
                // scan finds in the neighboring years.
                if (o.OpDeKlok.Year == jaar) l.Add(o);
            }
            return l;
        }

        /// <summary>
        /// Checks this year and next, in order, and returns the earliest change of the wanted kind
        /// strictly after utc, or null when neither year has one.
        /// </summary>
        private static Overgang Volgende(TimeZoneInfo zone, DateTime utc, bool zomer)
        {
            for (int j = utc.Year; j <= utc.Year + 1; j++)
                foreach (Overgang o in Overgangen(zone, j))
                    if (o.Zomer == zomer && o.Utc > utc) return o;
            return null;
        }

        /// <summary>
        /// Shows the clock time just before the jump, such as 02:00 on the spring-forward day.
        /// </summary>
        private static string Moment(Overgang o)
        {
            return Engels.Aan ? o.OpDeKlok.ToString("dddd, MMMM d, yyyy", Engels.EN) + " at " + o.OpDeKlok.ToString("h:mm tt", Engels.EN)
                : o.OpDeKlok.ToString("dddd d MMMM yyyy", NL) + " om " + o.OpDeKlok.ToString("HH:mm", NL);
        }

        /// <summary>
        /// Named as "een uur" for the usual 60-minute step; other steps are given in minutes, such
        /// as 30 for a half-hour change.
        /// </summary>
        private static string Stap(Overgang o)
        {
            double m = Math.Abs((o.Na - o.Voor).TotalMinutes);
            return m == 60 ? Engels.T("een uur", "one hour") : m + Engels.T(" minuten", " minutes");
        }

        private static string Begin(Overgang o)
        {
            return Engels.T("De zomertijd begint op " + Moment(o) + ". Dan gaat de klok " + Stap(o) + " vooruit.",
                "Summer time starts on " + Moment(o) + ". Then the clock goes forward " + Stap(o) + ".");
        }

        private static string Einde(Overgang o)
        {
            return Engels.T("De wintertijd begint op " + Moment(o) + ". Dan gaat de klok " + Stap(o) + " terug.",
                "Winter time starts on " + Moment(o) + ". Then the clock goes back " + Stap(o) + ".");
        }

        internal static string Zomertijd(Vraag v, TimeZoneInfo zone, DateTime utc)
        {
            // A zone can support summer time but have no coming start within two years; it then
            // gets the same "no summer time" answer.
            if (!zone.SupportsDaylightSavingTime || Volgende(zone, utc, true) == null)
                return Engels.T("In jouw tijdzone is er geen zomertijd. De klok blijft het hele jaar hetzelfde.",
                    "Your time zone has no summer time. The clock stays the same all year.");
            // Dutch and English text are searched together, so a year or keyword in either form
            // counts.
            string t = v.T + " " + v.Engels;
            // Any four-digit number from 1900 to 2999 is taken as the asked year; the first one in
            // the text wins.
            Match jaar = Regex.Match(t, @"\b(19\d\d|2\d\d\d)\b");
            if (jaar.Success)
            {
                int j = int.Parse(jaar.Value);
                List<Overgang> l = Overgangen(zone, j);
                // The first forward and first backward change of the year are used, whatever their
                // order. In Sydney the winter change comes first.
                Overgang b = l.Find(o => o.Zomer), e = l.Find(o => !o.Zomer);
                if (b == null || e == null)
                    return Engels.T("In " + j + " was er in jouw tijdzone geen zomertijd.", "In " + j + " there was no summer time in your time zone.");
                return Begin(b) + " " + Einde(e);
            }
            // Order matters: a year beats "is het nu", which beats end-of-summer phrases, and
            // anything else gets the next start of summer time.
            if (Regex.IsMatch(t, @"\bis het (?:nu |al |nog )*(?:zomertijd|wintertijd)\b|\bis it (?:now |still )*(?:summer time|winter time|daylight saving)"))
                return zone.IsDaylightSavingTime(utc)
                    ? Engels.T("Ja, het is nu zomertijd. ", "Yes, it's summer time now. ") + Einde(Volgende(zone, utc, false))
                    : Engels.T("Nee, het is nu wintertijd. ", "No, it's winter time now. ") + Begin(Volgende(zone, utc, true));
            // Words such as "terug" or "winter time" ask for the next end of summer time.
            if (Regex.IsMatch(t, @"\b(?:wintertijd|terug|achteruit|winter time|go back)\b|\bzomertijd (?:voorbij|afgelopen)\b|\b(?:einde|eind) van de zomertijd\b"))
                return Einde(Volgende(zone, utc, false));
            return Begin(Volgende(zone, utc, true));
        }

        // ---------------------------------------------------------------- syncing the clock (Beheer A05)

        /// <summary>Syncs the clock with internet time (w32tm), as administrator, like Beheer's jobs.</summary>
        public static Antwoord KlokGelijkZetten()
        {
            // Nothing runs until the user confirms. The elevated command then runs in the
            // background, and the string returned at the end is the immediate reply.
            return Antwoord.EerstVragen("Ik zet de klok gelijk met de tijd op internet.", () =>
            {
                Hulpjes.InAchtergrond(() =>
                {
                    // The time service must run; "net start" complains when it already runs, so only w32tm counts.
                    BeheerUitkomst u = Hulpjes.AlsBeheerder("sc config w32time start= auto & net start w32time & w32tm /resync /force");
                    // Refused elevation, failure to launch and an unsuccessful w32tm run each get
                    // their own message, checked in that order.
                    if (u.Geweigerd) return "Je hebt geen toestemming gegeven, dus ik heb niets veranderd.";
                    if (u.Mislukt) return "Het lukte niet om dit te starten.";
                    return u.Gelukt
                        ? string.Format("De klok staat weer precies goed. Het is nu {0}.", Engels.Aan ? DateTime.Now.ToString("h:mm tt", Engels.EN) : DateTime.Now.ToString("HH:mm", NL))
                        : "Het lukte niet om de klok gelijk te zetten. Heb je internet?";
                });
                return "Ik ben de klok aan het gelijkzetten." + " Windows vraagt zo om toestemming. Kies dan Ja.";
            });
        }

        // ---------------------------------------------------------------- self-test

        public static int Test(string uitvoer)
        {
            // Every check writes its result into sb, and fouten counts mismatches. The first
            // exception counts as one more failure and skips all remaining checks.
            StringBuilder sb = new StringBuilder();
            int fouten = 0;
            try
            {
                // Time zones of a few places, in the winter and the summer of 2026.
                DateTime winter = new DateTime(2026, 1, 15, 12, 0, 0, DateTimeKind.Utc), zomer = new DateTime(2026, 7, 15, 12, 0, 0, DateTimeKind.Utc);
                // Each row is a place name and its expected UTC offsets in hours, in winter and in
                // summer. Sydney's are reversed because it lies in the southern hemisphere.
                foreach (var r in new[] { new object[] { "New York", -5.0, -4.0 }, new object[] { "Japan", 9.0, 9.0 }, new object[] { "Bali", 8.0, 8.0 },
                    new object[] { "Nederland", 1.0, 2.0 }, new object[] { "Sydney", 11.0, 10.0 }, new object[] { "Londen", 0.0, 1.0 } })
                {
                    Plaats p; string naam;
                    TimeZoneInfo z = Zoek((string)r[0], out p, out naam) ? Zone(p) : null;
                    // TotalHours is printed in the current culture, as are the expected values in
                    // the row. Both sides format the same way, so the comparison holds in any
                    // locale.
                    string is_ = z == null ? "(niet gevonden)" : z.GetUtcOffset(winter).TotalHours + " / " + z.GetUtcOffset(zomer).TotalHours;
                    Mail.Controleer(sb, ref fouten, "tijdzone " + r[0] + " (winter / zomer)", is_, r[1] + " / " + r[2]);
                }

                // Summer time in known years (the Netherlands and, in the southern hemisphere, Sydney).
                Plaats nl, syd; string x;
                // The lookup results are not checked; a missing name would throw at Zone and end
                // the test through the catch.
                Zoek("Nederland", out nl, out x); Zoek("Sydney", out syd, out x);
                Controleer(sb, ref fouten, "zomertijd Nederland 2026", Overgangen(Zone(nl), 2026), "2026-03-29 02:00 zomer, 2026-10-25 03:00 winter");
                Controleer(sb, ref fouten, "zomertijd Nederland 2027", Overgangen(Zone(nl), 2027), "2027-03-28 02:00 zomer, 2027-10-31 03:00 winter");
                Controleer(sb, ref fouten, "zomertijd Sydney 2026", Overgangen(Zone(syd), 2026), "2026-04-05 03:00 winter, 2026-10-04 02:00 zomer");

                // Reading a time server's answer: the server is 10.5 seconds fast and the packet takes 0.2 seconds.
                DateTime t1 = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
                byte[] pakket = new byte[48];
                // 0x1C sets mode 4 (server answer), and stratum 2 is non-zero, so LeesPakket
                // accepts the packet.
                pakket[0] = 0x1C; pakket[1] = 2;
                SchrijfNtpTijd(pakket, 32, t1.AddSeconds(10.6));
                SchrijfNtpTijd(pakket, 40, t1.AddSeconds(10.6));
                Mail.Controleer(sb, ref fouten, "tijdserver-antwoord lezen", LeesPakket(pakket, t1, t1.AddSeconds(0.2)).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture), "10.500");
                // A date past the NTP wrap must write with the top bit clear and read back from
                // Tijdperk1, round-tripping to the same second.
                Mail.Controleer(sb, ref fouten, "NTP-tijd na 2036", LeesNtpTijd(Schrijf(new DateTime(2040, 1, 1, 0, 0, 0, DateTimeKind.Utc)), 0).ToString("yyyy-MM-dd HH:mm:ss"), "2040-01-01 00:00:00");

                // The country list: every continent spelled right.
                var goed = new List<string> { "Europa", "Afrika", "Azië", "Noord-Amerika", "Zuid-Amerika", "Oceanië" };
                Laad();
                // Any continent spelled differently from these six Dutch names counts as wrong.
                int verkeerd = landen.FindAll(p => !goed.Contains(p.Werelddeel)).Count;
                Mail.Controleer(sb, ref fouten, "landen met een onbekend werelddeel (van " + landen.Count + ")", verkeerd.ToString(), "0");
                // Countries and cities are counted together; each place needs at least one of its
                // two zone ids on this machine.
                int zonderZone = landen.FindAll(p => Zone(p) == null).Count + steden.FindAll(p => Zone(p) == null).Count;
                Mail.Controleer(sb, ref fouten, "plaatsen zonder tijdzone op deze computer", zonderZone.ToString(), "0");
            }
            catch (Exception e) { fouten++; sb.Append("FOUT  ").Append(e).Append("\r\n"); }
            return Hulpjes.TestEinde(sb, fouten, uitvoer);
        }

        /// <summary>
        /// Packs one timestamp into an 8-byte buffer at offset 0 for the round-trip check.
        /// </summary>
        private static byte[] Schrijf(DateTime utc)
        {
            byte[] b = new byte[8];
            SchrijfNtpTijd(b, 0, utc);
            return b;
        }

        /// <summary>
        /// Formats each change as its local clock time plus "zomer" or "winter", comma-separated in
        /// list order, to compare with the expected string.
        /// </summary>
        private static void Controleer(StringBuilder sb, ref int fouten, string wat, List<Overgang> l, string moet)
        {
            var delen = new List<string>();
            foreach (Overgang o in l) delen.Add(o.OpDeKlok.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + (o.Zomer ? " zomer" : " winter"));
            Mail.Controleer(sb, ref fouten, wat, string.Join(", ", delen.ToArray()), moet);
        }

    }
}
