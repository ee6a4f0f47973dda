/*
 * Handles requests to play internet radio and temporary streams, to look things up in the radio
 * guide, and to skip within a stream. Registreer hooks each command into Functies with a
 * recognizer and a handler. The handlers resolve a station through Vind, which reads the lazily
 * loaded station list, and playback goes through Start, which swaps the single shared RadioSpeler,
 * moves the station to the top of the list and saves the list. The list, the player, the current
 * station and the skip offset are static state guarded by one lock object. The volume lives
 * outside the player, so each new player starts at the last chosen level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace BeldeRel
{
    /// <summary>A radio station, or a temporary broadcast (a podcast episode) that is not saved.</summary>
    class Zender
    {
        public string Naam = "";
        public string Url = "";
        /// <summary>
        /// Other names the station is called by. They are stored joined with ';' in the list file
        /// and split again on load.
        /// </summary>
        public string[] Woorden = new string[0];
        /// <summary>
        /// A temporary station is left out when the list is saved, is not moved to the top of the
        /// list, and is the only kind Spoel will skip in.
        /// </summary>
        public bool Tijdelijk;
    }

    /// <summary>
    /// Radio (G14-G18, G24-G26): a station on, off, louder or quieter, the news, listening back via the
    /// radio guide, what's on now, and skipping. The stations are in zenders.txt in MaatjeMap(), the last
    /// played on top; a temporary station (a podcast) never goes in.
    /// </summary>
    internal static class Radio
    {
        const string Groep = "Geluid en media";
        const string Bestand = "zenders.txt";

        /// <summary>The NOS's latest news bulletin (new every hour).</summary>
        const string NieuwsUrl = "https://download.omroep.nl/nos/radionieuws/nosnieuws_bulalg.mp3";

        // The stations the list starts with: name, mp3 address, and the words it is called by.
        static readonly string[,] Standaard =
        {
            { "NPO Radio 1", "https://icecast.omroep.nl/radio1-bb-mp3", "radio 1;radio een;npo 1" },
            { "NPO Radio 2", "https://icecast.omroep.nl/radio2-bb-mp3", "radio 2;radio twee;npo 2" },
            { "NPO 3FM", "https://icecast.omroep.nl/3fm-bb-mp3", "3fm;3 fm;drie fm;radio 3;radio 3fm" },
            { "NPO Klassiek", "https://icecast.omroep.nl/radio4-bb-mp3", "klassiek;radio 4;radio vier;klassieke muziek" },
            { "NPO Radio 5", "https://icecast.omroep.nl/radio5-bb-mp3", "radio 5;radio vijf" },
            { "NPO Soul & Jazz", "https://icecast.omroep.nl/radio6-bb-mp3", "soul jazz;soul en jazz;radio 6" },
            { "FunX", "https://icecast.omroep.nl/funx-bb-mp3", "funx;fun x" },
            { "Radio 538", "https://playerservices.streamtheworld.com/api/livestream-redirect/RADIO538.mp3", "538;radio 538" },
            { "Sky Radio", "https://playerservices.streamtheworld.com/api/livestream-redirect/SKYRADIO.mp3", "sky radio;skyradio;sky" },
            { "Qmusic", "https://stream.qmusic.nl/qmusic/mp3", "qmusic;q music" },
            { "Radio 10", "https://playerservices.streamtheworld.com/api/livestream-redirect/RADIO10.mp3", "radio 10;radio tien" },
            { "100% NL", "https://stream.100p.nl/100pctnl.mp3", "100 nl;100 procent nl;honderd procent nl" },
            { "Radio Veronica", "https://playerservices.streamtheworld.com/api/livestream-redirect/VERONICA.mp3", "veronica;radio veronica" },
            { "BNR Nieuwsradio", "https://playerservices.streamtheworld.com/api/livestream-redirect/BNR_NIEUWSRADIO.mp3", "bnr;nieuwsradio;bnr nieuwsradio" },
            { "Sublime", "https://playerservices.streamtheworld.com/api/livestream-redirect/SUBLIME.mp3", "sublime;sublime fm" },
            { "Arrow Classic Rock", "https://stream.player.arrow.nl/arrow", "arrow;arrow classic rock;classic rock" },
            { "KINK", "https://playerservices.streamtheworld.com/api/livestream-redirect/KINK.mp3", "kink" },
            { "Joe", "https://stream.joe.nl/joe/mp3", "joe" },
        };

        // Words around a station name that don't tell which station: "speel ... af", "ik wil ... horen".
        static readonly string[] Vulwoorden =
        {
            "speel", "draai", "zet", "af", "aan", "luister", "luisteren", "naar", "ik", "wil", "horen", "de", "het", "graag",
            "even", "maar", "kun", "kan", "je", "mag", "doe", "me", "mij", "voor", "alsjeblieft", "zender", "radiozender", "maatje",
            "play", "listen", "to", "the", "turn", "on", "put", "i", "want", "station", "please"
        };

        /// <summary>
        /// Guards zenders, speler, Huidig and beginSeconden wherever they are swapped together.
        /// </summary>
        static readonly object slot = new object();
        /// <summary>
        /// Null until Zenders() first loads it; after that Start reorders this same list instance
        /// in place.
        /// </summary>
        static List<Zender> zenders;
        /// <summary>
        /// The one player in use; null while nothing plays and after a failed start.
        /// </summary>
        static RadioSpeler speler;
        /// <summary>
        /// A percentage from 0 to 100, changed in steps of 20. It is kept here so each new player
        /// made by Start gets the level chosen for the previous one.
        /// </summary>
        static int volume = 100;
        /// <summary>
        /// Only counted by Seconden when the player was started at a byte offset.
        /// </summary>
        static double beginSeconden;             // where the current stream began (after skipping)

        /// <summary>
        /// The station playing now, set together with speler and cleared by Uit and by a failed
        /// start.
        /// </summary>
        internal static Zender Huidig { get; private set; }

        /// <summary>
        /// Each command pairs a recognizer lambda, which decides whether a sentence is meant for it
        /// by looking at the Dutch text v.T and the English text v.Engels, with a handler.
        /// </summary>
        public static void Registreer()
        {
            // The recognizer matches only when ZenderUitZin finds a station, so the handler's
            // second call finds one too. The answer text is built first, and Start is handed over
            // as the action.
            Functies.Speciaal("G14", Groep, "Radio luisteren", "speel radio 2 af, ik wil sky radio horen, speel 3fm af, radio", 10,
                v => ZenderUitZin(v) != null, v => { Zender z = ZenderUitZin(v); return Antwoord.Actie(SpeeltTekst(z), () => { Start(z); return ""; }, false); });
            // Needs the word radio or zender together with v.Uit and no mention of a podcast, or
            // else one of the English off phrases.
            Functies.Speciaal("G15", Groep, "Radio uit", "radio uit", 9,
                v => Regex.IsMatch(v.T, @"\b(?:radio|zender)\b") && v.Uit && !v.Bevat("podcast") || Regex.IsMatch(v.Engels, @"\b(?:radio off|stop (?:the )?radio|turn off (?:the )?radio)\b"),
                v => Uit());
            Functies.Voeg("G16", Groep, "Welke zenders ken je", "welke zenders",
                Functies.W("welke zenders", "welke radiozenders", "zenders", "radiozenders", "welke radio"),
                v => Antwoord.Info(ZendersTekst()));
            Functies.Voeg("G17", Groep, "Radio harder of zachter", "radio harder, radio zachter",
                Functies.W("radio+harder", "radio+zachter", "radio+luider", "radio+stiller", "radio+volume"),
                Volume);
            // The news is played as a temporary station, so it is not saved into the list and can
            // be skipped in like a podcast.
            Functies.Speciaal("G18", Groep, "Het laatste nieuws op de radio", "radionieuws, speel het laatste nieuws, luister naar het nieuws", 9,
                v => Regex.IsMatch(v.T, @"\bradionieuws\b|\bnieuwsbulletin\b|\bradio\b.*\bnieuws\b|\b(?:speel|luister|hoor)\b.*\bnieuws\b|\bnieuws\b.*\b(?:horen|luisteren|afspelen|af)\b")
                    && !v.Bevat("podcast", "terug") || Regex.IsMatch(v.Engels, @"\bradio news\b|\bnews bulletin\b|\b(?:play|listen to) the (?:latest )?news\b"),
                v => { Zender z = new Zender { Naam = Engels.T("het laatste nieuws van de NOS", "the latest NOS news (in Dutch)"), Url = NieuwsUrl, Tijdelijk = true };
                       return Antwoord.Actie(SpeeltTekst(z), () => { Start(z); return ""; }, false); });
            // Only detects the wish to listen back; the time and the programme are parsed later by
            // TerugLuisteren.
            Functies.Speciaal("G24", Groep, "Een programma terugluisteren",
                "luister Spraakmakers van vanochtend terug, luister radio 2 van gisteren om 10 uur terug", 9,
                v => Regex.IsMatch(v.T, @"\bterugluister\w*|\bterug te luisteren\b|\bluister\b.*\bterug\b|\b(?:nog eens|opnieuw)\b.*\b(?:vanochtend|vanmorgen|vanmiddag|vanavond|gisteren)\b")
                    || Regex.IsMatch(v.Engels, @"\blisten again\b|\bcatch up\b|\breplay\b|\bfrom (?:this morning|yesterday)\b.*\bagain\b"),
                TerugLuisteren);
            Functies.Speciaal("G25", Groep, "Wat hoor ik nu op de radio", "welk liedje is dit, wie zingt dit, wat hoor ik nu op radio 2", 9,
                v => Regex.IsMatch(v.T, @"\bwat hoor ik\b|\bwelk (?:liedje|nummer) is (?:dit|dat)\b|\bwie zingt\b|\bwat (?:speelt|draait) er\b")
                    || Regex.IsMatch(v.Engels, @"\bwhat song\b|\bwho sings\b|\bwhat s playing\b"),
                WatIsErNu);
            // Also takes the question of how far playback is, which Spoel answers without
            // skipping.
            Functies.Speciaal("G26", Groep, "Vooruit of terug spoelen", "spoel 10 minuten vooruit, ga 5 minuten terug, ga naar minuut 30, hoe ver ben ik", 9,
                v => Regex.IsMatch(v.T, @"\bhoe ver ben ik\b|\bnaar minuut \d+|\b\d+ (?:minuut|minuten|seconde|seconden) (?:vooruit|verder|terug|achteruit|overslaan)\b|\bspoel\w*\b.*\b(?:vooruit|terug|door|verder|achteruit)\b")
                    || Regex.IsMatch(v.Engels, @"\bhow far am i\b|\bgo to minute\b|\bskip \d+ (?:minutes?|seconds?)\b|\b(?:go back|rewind|forward) \d+\b"),
                Spoel);
        }

        // ---------------------------------------------------------------- the station list

        /// <summary>The last played on top. Without a list file: the default list, which is then saved.</summary>
        internal static List<Zender> Zenders()
        {
            lock (slot)
            {
                // Loaded once and cached, so every later caller works on this same list.
                if (zenders != null) return zenders;
                var lijst = new List<Zender>();
                // Rows with fewer than three fields or an empty address are skipped.
                foreach (string[] rij in Hulpjes.LeesLijst(Bestand))
                    if (rij.Length >= 3 && rij[1].Length > 0)
                        lijst.Add(new Zender { Naam = rij[0], Url = rij[1], Woorden = rij[2].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries) });
                // With nothing usable on disk, the list is filled from Standaard and written out,
                // so the next load reads the file.
                if (lijst.Count == 0)
                {
                    for (int i = 0; i < Standaard.GetLength(0); i++)
                        lijst.Add(new Zender { Naam = Standaard[i, 0], Url = Standaard[i, 1], Woorden = Standaard[i, 2].Split(';') });
                    Bewaar(lijst);
                }
                zenders = lijst;
                return lijst;
            }
        }

        // A temporary station is never saved.
        static bool Bewaar(List<Zender> lijst)
        {
            // Each row is the name, the address and the words joined with ';'. The returned flag
            // is whatever Hulpjes.SchrijfLijst reports.
            var rijen = new List<string[]>();
            foreach (Zender z in lijst)
                if (!z.Tijdelijk) rijen.Add(new string[] { z.Naam, z.Url, string.Join(";", z.Woorden) });
            return Hulpjes.SchrijfLijst(Bestand, rijen);
        }

        /// <summary>
        /// precies: the whole text is the station (typos allowed, but not in numbers: radio 1 is not radio 2).
        /// Otherwise: the longest station word that is in the text as a whole word.
        /// </summary>
        internal static Zender Vind(string tekst, bool precies)
        {
            string t = Hulpjes.Normaliseer(tekst);
            // Empty input matches no station.
            if (t.Length == 0) return null;
            Zender beste = null;
            int lengte = 0;
            foreach (Zender z in Zenders())
            {
                // The station name itself is tried as one more word.
                var woorden = new List<string>(z.Woorden);
                woorden.Add(Hulpjes.Normaliseer(z.Naam));
                foreach (string w0 in woorden)
                {
                    string w = Hulpjes.Normaliseer(w0);
                    if (w.Length == 0) continue;
                    // Precise mode accepts the same text, the same text without spaces, or, for
                    // texts of five characters or more, one typo against a word that has no
                    // digits. So sky radip matches sky radio, but radio 1 never turns into radio
                    // 2. Otherwise the word must stand in the text as a whole word, between spaces
                    // or at the ends.
                    bool past = precies
                        ? t == w || t.Replace(" ", "") == w.Replace(" ", "") || (t.Length >= 5 && !Regex.IsMatch(w, @"\d") && Hulpjes.Afstand(t, w, 1) <= 1)
                        : (" " + t + " ").Contains(" " + w + " ");
                    // The longest matching word wins, and a tie keeps the earlier station. In wat
                    // hoor ik nu op radio 10, the word radio 10 matches, while radio 1 does not,
                    // because a 0 follows it instead of a space.
                    if (past && w.Length > lengte) { beste = z; lengte = w.Length; }
                }
            }
            return beste;
        }

        // G14: once the words around it are gone, is only a station (or just "radio") left?
        static Zender ZenderUitZin(Vraag v)
        {
            // Podcast requests are left to the podcast commands.
            if (v.Bevat("podcast")) return null;
            var rest = new List<string>();
            // speel radio 2 af keeps radio 2; ik wil sky radio horen keeps sky radio.
            foreach (string w in v.T.Split(' ')) if (Array.IndexOf(Vulwoorden, w) < 0) rest.Add(w);
            string r = string.Join(" ", rest.ToArray());
            if (r.Length == 0) return null;
            // A bare radio plays the top of the list, which Start keeps as the last played
            // station.
            if (r == "radio") return Zenders()[0];
            return Vind(r, true);
        }

        /// <summary>A self-test id such as radio2: a word or the name, without spaces.</summary>
        static Zender VanId(string id)
        {
            // Both sides lose their spaces, so radio2 matches the word radio 2.
            string i = Hulpjes.Normaliseer(id).Replace(" ", "");
            foreach (Zender z in Zenders())
            {
                if (Hulpjes.Normaliseer(z.Naam).Replace(" ", "") == i) return z;
                foreach (string w in z.Woorden) if (Hulpjes.Normaliseer(w).Replace(" ", "") == i) return z;
            }
            return null;
        }

        static string ZendersTekst()
        {
            var namen = new List<string>();
            foreach (Zender z in Zenders()) namen.Add(z.Naam);
            return Engels.T("Deze zenders ken ik: " + string.Join(", ", namen.ToArray()) + ". Zeg bijvoorbeeld: speel radio 2.",
                            "These are the stations I know: " + string.Join(", ", namen.ToArray()) + ". Say, for example: play radio 2.");
        }

        // ---------------------------------------------------------------- playing

        /// <summary>Call on the window's thread (Podcasts and Sinterklaas do so with Hulpjes.UiContext).</summary>
        public static string Speel(Zender z)
        {
            // Starts playback and returns the confirmation at once; a failure is reported later by
            // the watcher in Start.
            Start(z);
            return SpeeltTekst(z);
        }

        static string SpeeltTekst(Zender z)
        {
            return Engels.T("Je luistert naar " + z.Naam + ". Harder of zachter: zeg radio harder of radio zachter. Stoppen: radio uit.",
                            "You're listening to " + z.Naam + ". Louder or quieter: say radio louder or radio quieter. Stop: radio off.");
        }

        static void Start(Zender z) { Start(z, 0, 0); }

        // vanaf (in bytes) and seconden are set only when skipping.
        static void Start(Zender z, long vanaf, double seconden)
        {
            // The new player is built before taking the lock, so the lock is held only for the
            // swap.
            RadioSpeler oud, nieuw = new RadioSpeler(false);
            lock (slot)
            {
                oud = speler;
                speler = nieuw;
                Huidig = z;
                beginSeconden = seconden;
                // Reordering and saving happen under the same lock as the swap, so two starts
                // cannot interleave their reorder and save.
                if (!z.Tijdelijk)
                {
                    // The last played station on top, so "radio" plays it again.
                    List<Zender> lijst = Zenders();
                    // Removal is by reference. For a station not yet in the list, Remove does
                    // nothing and the station is simply added on top.
                    lijst.Remove(z);
                    lijst.Insert(0, z);
                    Bewaar(lijst);
                }
            }
            // The old player is stopped outside the lock.
            if (oud != null) oud.Stop();
            // The offset and the volume are set before the stream is started.
            nieuw.Vanaf = vanaf;
            nieuw.Volume = volume;
            nieuw.Start(Gids.Adres(z.Url));
            // If it fails (the station doesn't answer, or Windows can't decode the mp3), say so.
            Hulpjes.InAchtergrond(() =>
            {
                // Waits up to 200 × 100 ms = 20 seconds while the player is still busy and not yet
                // sounding.
                for (int i = 0; i < 200 && nieuw.Bezig && !nieuw.Klinkt; i++) Thread.Sleep(100);
                // Without an error there is nothing to report.
                if (nieuw.Fout.Length == 0) return null;
                // A failed start leaves the radio off, so "radio uit", "radio harder" and "hoe ver ben ik" say so.
                lock (slot) { if (speler != nieuw) return null; speler = null; Huidig = null; }
                return Engels.T("Het lukte niet om " + z.Naam + " te laten horen: " + nieuw.Fout, "I couldn't play " + z.Naam + ": " + nieuw.Fout);
            });
        }

        // Also stops a podcast: both play here.
        static Antwoord Uit()
        {
            // This check reads speler without the lock. The action below takes the player under
            // the lock, so a player started in between is stopped as well.
            if (speler == null) return Antwoord.Info(Engels.T("De radio staat al uit.", "The radio is already off."));
            return Antwoord.Actie(Engels.T("De radio is uit.", "The radio is off."), () =>
            {
                RadioSpeler oud;
                lock (slot) { oud = speler; speler = null; Huidig = null; }
                if (oud != null) oud.Stop();
                return "";
            }, false);
        }

        static Antwoord Volume(Vraag v)
        {
            // Anything not recognised as quieter counts as louder.
            bool zachter = v.Bevat("zachter", "stiller", "zacht") || v.Engels.Contains("quieter") || v.Engels.Contains("softer");
            RadioSpeler s = speler;
            if (s == null) return Antwoord.Info(Engels.T("De radio staat niet aan. Zeg bijvoorbeeld: speel radio 2.", "The radio isn't on. Say, for example: play radio 2."));
            // Louder at 100 is refused, and the answer points to the general volume command
            // instead.
            if (!zachter && volume >= 100)
                return Antwoord.Info(Engels.T("De radio staat al op zijn hardst. Zeg geluid harder om alles harder te zetten.", "The radio is already at its loudest. Say volume up to make everything louder."));
            // Steps of 20, clamped to 0..100: quieter from 80 gives 60, and quieter from 0 stays
            // at 0.
            int nieuw = Math.Max(0, Math.Min(100, volume + (zachter ? -20 : 20)));
            return Antwoord.Actie(Engels.T("De radio staat nu op " + nieuw + " procent.", "The radio is now at " + nieuw + " percent."), () =>
            {
                // Both the remembered level and the current player change, so the next station
                // keeps this level.
                volume = nieuw;
                s.Volume = nieuw;
                return "";
            }, false);
        }

        // ---------------------------------------------------------------- what's on now (G25)

        static Antwoord WatIsErNu(Vraag v)
        {
            // A station named in the question wins over the one that is playing.
            Zender z = Vind(v.T, false) ?? Vind(v.Engels, false);
            Zender h = Huidig;
            // A temporary stream has no guide entry, so only its name is given.
            if (z == null && h != null && h.Tijdelijk)
                return Antwoord.Info(Engels.T("Je luistert naar " + h.Naam + ".", "You're listening to " + h.Naam + "."));
            if (z == null) z = h;
            if (z == null) return Antwoord.Info(Engels.T("De radio staat niet aan. Vraag bijvoorbeeld: wat hoor ik nu op radio 2.", "The radio isn't on. Ask, for example: what's playing on radio 2."));
            bool liedje = Regex.IsMatch(v.T, @"\bliedje|\bnummer\b|\bzingt\b") || Regex.IsMatch(v.Engels, @"\bsong\b|\bsings\b");
            // A fresh local for the lambda, since z is reassigned above.
            Zender zender = z;
            return Gids.Opzoeken(Engels.T("Ik kijk in de radiogids wat er nu op " + z.Naam + " is.", "Checking the radio guide for " + z.Naam + "."), () => NuOp(zender, liedje));
        }

        static string NuOp(Zender z, bool liedje)
        {
            Uitzending nu = null;
            try
            {
                bool meer;
                DateTime t = DateTime.Now;
                // Searches the guide for the station's name and takes the first broadcast running
                // at this moment that Hoort assigns to this station. Any exception becomes the
                // internet message.
                nu = Gids.Zoek(z.Naam, 1, true, out meer).Find(u => u.Begin <= t && u.Eind > t && Hoort(u, z));
            }
            catch { return Engels.T("Het lukte niet om in de radiogids te kijken. Is er internet?", "I couldn't look in the radio guide. Is there internet?"); }
            // A question about the song gets an extra note, because the guide lists programmes,
            // not songs.
            string extra = liedje ? Engels.T(" Welk liedje het is, staat niet in de gids.", " The guide doesn't say which song it is.") : "";
            if (nu == null) return Engels.T("Wat er nu op " + z.Naam + " is, staat niet in de radiogids.", "The radio guide doesn't say what's on " + z.Naam + " now.") + extra;
            string met = nu.Presentator.Length > 0 ? Engels.T(", met " + nu.Presentator, ", with " + nu.Presentator) : "";
            return Engels.T("Op " + z.Naam + " is nu " + nu.Titel + met + ", tot " + Gids.TijdTekst(nu.Eind) + ".",
                            "On " + z.Naam + " now: " + nu.Titel + met + ", until " + Gids.TijdTekst(nu.Eind) + ".") + extra;
        }

        // Is a broadcast from the guide on this station?
        static bool Hoort(Uitzending u, Zender z)
        {
            string naam = Hulpjes.Normaliseer(u.Zender);
            if (naam == Hulpjes.Normaliseer(z.Naam)) return true;
            // A guide name that ends in one of the station's words also counts, for example a
            // longer name whose last words are radio 2.
            foreach (string w in z.Woorden) if (naam == Hulpjes.Normaliseer(w) || naam.EndsWith(" " + Hulpjes.Normaliseer(w))) return true;
            return false;
        }

        // ---------------------------------------------------------------- listening back (G24)

        static Antwoord TerugLuisteren(Vraag v)
        {
            // Time words are read from the English text when there is one; the station is read
            // from the Dutch text.
            string t = v.Engels.Length > 0 ? v.Engels : v.T;
            Zender z = Vind(v.T, false);
            bool gisteren = Regex.IsMatch(t, @"\bgisteren\b|\byesterday\b");
            int uur = -1, van = 0, tot = 24;
            Match m = Regex.Match(t, @"\b(?:om|at) (\d{1,2})\b");
            // The % 24 turns om 24 into hour 0.
            if (m.Success) uur = int.Parse(m.Groups[1].Value) % 24;
            // Parts of the day: morning is 6-12, afternoon 12-18 and evening 18-24. Without one,
            // the window is the whole day.
            if (Regex.IsMatch(t, @"\b(?:vanochtend|vanmorgen|ochtend|morgens|this morning)\b")) { van = 6; tot = 12; }
            else if (Regex.IsMatch(t, @"\b(?:vanmiddag|middag|this afternoon)\b")) { van = 12; tot = 18; }
            else if (Regex.IsMatch(t, @"\b(?:vanavond|avond|tonight|this evening)\b")) { van = 18; tot = 24; }
            // What is left after the time words is the programme's name.
            string wat = Regex.Replace(Regex.Replace(v.Ruw, @"[^\w\s]", " "), @"\b(?:ik|wil|naar|luister|luisteren|terugluisteren|terug|speel|af|nog|eens|opnieuw|het|de|programma|uitzending|van|vanochtend|vanmorgen|vanmiddag|vanavond|gisteren|vandaag|om|uur|from|this|morning|afternoon|evening|tonight|yesterday|today|again|at|listen|to|play|the|\d+)\b", " ", RegexOptions.IgnoreCase);
            // For the example sentence registered for G24, only the programme name is left.
            wat = Regex.Replace(wat, @"\s+", " ").Trim();
            if (z == null && wat.Length == 0)
                return Antwoord.Info(Engels.T("Wat wil je terugluisteren? Zeg bijvoorbeeld: luister Spraakmakers van vanochtend terug.",
                                              "What do you want to listen to again? Say, for example: play Spraakmakers from this morning again."));
            // A known station is searched by its name; otherwise the leftover words are taken as
            // the programme title.
            string zoek = z != null ? z.Naam : wat;
            return Gids.Opzoeken(Engels.T("Ik zoek " + zoek + " in de radiogids.", "Looking for " + zoek + " in the radio guide."), () => ZoekTerug(zoek, z, gisteren, uur, van, tot));
        }

        static string ZoekTerug(string zoek, Zender z, bool gisteren, int uur, int van, int tot)
        {
            DateTime nu = DateTime.Now;
            List<Uitzending> gevonden;
            try
            {
                bool meer;
                // Any exception while searching ends in the internet message.
                gevonden = Gids.Zoek(zoek, -1, true, out meer);
            }
            catch { return Engels.T("Het lukte niet om in de radiogids te kijken. Is er internet?", "I couldn't look in the radio guide. Is there internet?"); }
            // An hour later than the current hour must mean yesterday: at 09:00, om 10 looks at
            // 10:00 yesterday.
            DateTime dag = gisteren || (uur >= 0 && uur > nu.Hour) ? nu.Date.AddDays(-1) : nu.Date;
            // Keeps only broadcasts that have already started, from the start of yesterday on, and
            // on the requested station if one was named.
            List<Uitzending> lijst = gevonden.FindAll(u => u.Begin < nu && u.Begin >= nu.Date.AddDays(-1) && (z == null || Hoort(u, z)));
            lijst.Sort((a, b) => a.Begin.CompareTo(b.Begin));
            // The list is sorted by start time, so the picks are chronological. With an hour, the
            // pick is the broadcast running at that moment. With a part of the day or with
            // yesterday, it is the earliest broadcast starting in that window on that day.
            // Otherwise it is the most recent broadcast that has started.
            int i;
            if (uur >= 0) { DateTime moment = dag.AddHours(uur); i = lijst.FindIndex(u => u.Begin <= moment && u.Eind > moment); }
            else if (van > 0 || gisteren) i = lijst.FindIndex(u => u.Begin.Date == dag && u.Begin.Hour >= van && u.Begin.Hour < tot);
            else i = lijst.Count - 1;
            // Also reached when the search found nothing at all.
            if (i < 0) return Engels.T("Ik vond " + zoek + " niet in de radiogids van vandaag en gisteren.", "I couldn't find " + zoek + " in the radio guide for today and yesterday.");
            return SpeelUitzending(lijst[i]);
        }

        // The radio guide gives no audio address per broadcast, so this opens the page where it is listened back.
        static string SpeelUitzending(Uitzending u)
        {
            string wat = u.Titel + " (" + u.Zender + ", " + Gids.WanneerTekstVoor(u.Begin) + ")";
            // Without a page address, only the guide details are told.
            if (u.Pagina.Length > 0)
            {
                Hulpjes.Open(u.Pagina);
                return Engels.T("Ik open de pagina waar je " + wat + " terugluistert.", "I'm opening the page where you can listen to " + wat + " again.");
            }
            return Engels.T(wat + " staat in de radiogids, maar ik weet niet waar je het terugluistert.", wat + " is in the radio guide, but I don't know where to listen to it again.");
        }

        // ---------------------------------------------------------------- skipping (G26)

        // Seconds into the current stream: where it began plus the frames decoded.
        static double Seconden(RadioSpeler s)
        {
            // The skip offset only counts for a player started at a byte offset; a fresh start
            // counts from 0.
            double begin = s.Vanaf > 0 ? beginSeconden : 0;
            // Until a sample rate is known, only the offset is returned, which also avoids
            // dividing by zero. Afterwards, at 44100 Hz for example, 1000 frames add 1000 × 1152 /
            // 44100 ≈ 26.1 seconds.
            if (s.SampleRate == 0) return begin;
            // An mp3 frame is 1152 samples (MPEG-1, 32000 Hz and up), otherwise 576.
            return begin + s.Frames * (s.SampleRate >= 32000 ? 1152.0 : 576.0) / s.SampleRate;
        }

        static Antwoord Spoel(Vraag v)
        {
            string t = v.Engels.Length > 0 ? v.Engels : v.T;
            Zender z = Huidig;
            RadioSpeler s = speler;
            // Without both a station and a player, there is nothing to report or to skip.
            if (z == null || s == null) return Antwoord.Info(Engels.T("Er speelt nu niets.", "Nothing is playing right now."));
            double nu = Seconden(s);
            int minuut = (int)(nu / 60);
            // How far is answered for live stations too; the skipping below works only for
            // temporary streams.
            if (Regex.IsMatch(t, @"\bhoe ver\b|\bhow far\b"))
                return Antwoord.Info(Engels.T("Je bent bij minuut " + minuut + " van " + z.Naam + ".", "You're at minute " + minuut + " of " + z.Naam + "."));
            if (!z.Tijdelijk)
                return Antwoord.Info(Engels.T(z.Naam + " is live: daarin kun je niet spoelen.", z.Naam + " is live: you can't skip in it."));
            // Kbps stays 0 until the player knows the bitrate, which the byte offset needs.
            if (s.Kbps == 0)
                return Antwoord.Info(Engels.T("Wacht even tot het speelt, dan kan ik spoelen.", "Wait until it plays, then I can skip."));
            double doel;
            Match m = Regex.Match(t, @"\b(?:minuut|minute) (\d+)");
            // ga naar minuut 30 targets 1800 seconds.
            if (m.Success) doel = int.Parse(m.Groups[1].Value) * 60;
            else
            {
                Match n = Regex.Match(t, @"(\d+) (minuut|minuten|minute|minutes|seconde|seconden|second|seconds)\b");
                // 10 minuten gives 600 seconds, since a unit starting with m counts as minutes.
                // With no number, the step is one minute.
                double stap = n.Success ? int.Parse(n.Groups[1].Value) * (n.Groups[2].Value.StartsWith("m") ? 60 : 1) : 60;
                bool terug = Regex.IsMatch(t, @"\bterug\b|\bachteruit\b|\bback\b|\brewind\b");
                doel = nu + (terug ? -stap : stap);
            }
            // Going back past the start lands at 0.
            doel = Math.Max(0, doel);
            // kbps × 1000 / 8 = kbps × 125 bytes per second, so 600 seconds at 128 kbps is
            // 9,600,000 bytes.
            long bytes = (long)(doel * s.Kbps * 125);
            return Antwoord.Nu(() =>
            {
                // Starts a fresh player at that byte offset, with doel as the new base for
                // Seconden.
                Start(z, bytes, doel);
                return Engels.T("Ik ga naar minuut " + (int)(doel / 60) + " van " + z.Naam + ".", "Going to minute " + (int)(doel / 60) + " of " + z.Naam + ".");
            });
        }

        // ---------------------------------------------------------------- self-tests

        public static int Test(string uitvoer)
        {
            StringBuilder sb = new StringBuilder();
            int fouten = 0;
            // Each sentence is paired with the station name ZenderUitZin should find, or an empty
            // string when it should find none. The pairs include a typo, an off command, a guide
            // question and a podcast request.
            string[,] zinnen =
            {
                { "speel radio 2 af", "NPO Radio 2" }, { "ik wil sky radio horen", "Sky Radio" }, { "speel 3fm af", "NPO 3FM" },
                { "zet radio 10 aan", "Radio 10" }, { "luister naar radio 1", "NPO Radio 1" }, { "speel 100% NL", "100% NL" },
                { "ik wil sky radip horen", "Sky Radio" }, { "radio uit", "" }, { "radio-avond", "" }, { "wat is er op radio 2", "" },
                { "speel de podcast De Dag af", "" }, { "radio 3 aan", "NPO 3FM" }
            };
            for (int i = 0; i < zinnen.GetLength(0); i++)
            {
                Zender z = ZenderUitZin(new Vraag(zinnen[i, 0]));
                Mail.Controleer(sb, ref fouten, "zender uit \"" + zinnen[i, 0] + "\"", z == null ? "" : z.Naam, zinnen[i, 1]);
            }
            // Non-precise search inside a longer sentence.
            Zender g = Vind("wat hoor ik nu op radio 10", false);
            Mail.Controleer(sb, ref fouten, "zender in een zin", g == null ? "" : g.Naam, "Radio 10");
            g = VanId("radio2");
            Mail.Controleer(sb, ref fouten, "zender bij id radio2", g == null ? "" : g.Naam, "NPO Radio 2");

            // The list file: all stations come back, a temporary one doesn't.
            List<Zender> lijst = Zenders();
            // A copy with a temporary station in front is saved and read back. The file must hold
            // as many rows as the list and no temporary row.
            var met = new List<Zender>(lijst);
            met.Insert(0, new Zender { Naam = "Proefaflevering", Url = "https://example.org/a.mp3", Tijdelijk = true });
            Mail.Controleer(sb, ref fouten, "lijst bewaren", Bewaar(met) ? "ja" : "nee", "ja");
            List<string[]> terug = Hulpjes.LeesLijst(Bestand);
            Mail.Controleer(sb, ref fouten, "zenders in het lijstbestand", terug.Count.ToString(), lijst.Count.ToString());
            Mail.Controleer(sb, ref fouten, "tijdelijke zender niet bewaard", terug.Exists(r => r[0] == "Proefaflevering") ? "wel" : "niet", "niet");
            int zonderMp3 = 0;
            // Every station needs an http address and at least one word.
            foreach (Zender z in lijst) if (!z.Url.StartsWith("http") || z.Woorden.Length == 0) zonderMp3++;
            Mail.Controleer(sb, ref fouten, "zenders zonder adres of woorden", zonderMp3.ToString(), "0");
            sb.Append(lijst.Count).Append(" zenders, bovenaan: ").Append(lijst[0].Naam).Append("\r\n");

            // The podcasts' own self-test (G27); each FOUT in it counts as a failure
            string podcasts = Podcasts.Test();
            // Failures in the podcast test are counted from the FOUT markers in its text.
            fouten += Regex.Matches(podcasts, "FOUT").Count;
            sb.Append(podcasts.TrimEnd()).Append("\r\n");

            return Hulpjes.TestEinde(sb, fouten, uitvoer);
        }


        /// <summary>Decodes each station's mp3 without sound and reports frames, sample rate, channels and peak, or the error.</summary>
        public static int TestOmzetten(string uitvoer, string[] ids) { return TestSpelers(uitvoer, ids, true); }

        public static int TestSpeel(string uitvoer, string[] ids) { return TestSpelers(uitvoer, ids, false); }

        static int TestSpelers(string uitvoer, string[] ids, bool zonderGeluid)
        {
            StringBuilder sb = new StringBuilder();
            int fouten = 0;
            foreach (string id in ids)
            {
                Zender z = VanId(id);
                if (z == null) { fouten++; sb.Append("FOUT  ").Append(id).Append(": die zender ken ik niet\r\n"); continue; }
                // zonderGeluid chooses decoding without sound.
                RadioSpeler s = new RadioSpeler(zonderGeluid);
                // Then waits in 100 ms steps while the player is busy: at least 5 seconds once
                // frames arrive, and at most 20 seconds in all.
                s.Start(Gids.Adres(z.Url));
                // Let it run a few seconds (longer while it is still connecting).
                for (int i = 0; i < 200 && s.Bezig && (s.Frames == 0 || i < 50); i++) Thread.Sleep(100);
                // Any decoded frame counts as working.
                bool goed = s.Frames > 0;
                if (!goed) fouten++;
                sb.Append(goed ? "GOED  " : "FOUT  ").Append(id).Append(" (").Append(z.Naam).Append("): ");
                if (goed) sb.Append("frames=").Append(s.Frames).Append(", samplerate=").Append(s.SampleRate).Append(", kanalen=").Append(s.Kanalen)
                            .Append(", piek=").Append(s.Piek).Append(zonderGeluid ? "" : s.Klinkt ? ", klinkt" : ", klinkt niet");
                else sb.Append(s.Fout.Length > 0 ? s.Fout : "geen mp3-beeldjes");
                sb.Append("\r\n");
                // Each test player is stopped before the next id.
                s.Stop();
            }
            return Hulpjes.TestEinde(sb, fouten, uitvoer);
        }
    }
}
