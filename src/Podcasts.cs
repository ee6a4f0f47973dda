/*
 * Handles spoken podcast requests: finding shows through the iTunes search service, playing an
 * episode, and stepping through a show's episodes. Herken decides whether a sentence belongs here,
 * and Doe picks the action. Network work goes through Achtergrond, and Open parses the RSS feed
 * into an episode list sorted newest first. Speel hands one episode to Radio. Shared static fields
 * link separate sentences: a numbered list from Zoek or MijnPodcasts, or the episode list from
 * Lijst, is what a later "speel nummer 3" refers to. Every podcast that is opened moves to the top
 * of podcasts.txt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace BeldeRel
{
    // PODCASTS. Via iTunes kun je zelf podcasts zoeken ("zoek podcasts over
    // voetbal"), de laatste aflevering afspelen, en kijken welke afleveringen
    // er zijn. En vorige of volgende aflevering - want een podcast luister je
    // per aflevering, in volgorde.
    internal static class Podcasts
    {
        private const string Groep = "Geluid en media";
        private const string Bestand = "podcasts.txt"; // naam|rss, je recente
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly CultureInfo NL = new CultureInfo("nl-NL");

        /// <summary>
        /// Feed is the RSS address and serves as the show's identity in podcasts.txt. Maker is only
        /// filled from search results.
        /// </summary>
        private class Podcast { public string Naam = "", Maker = "", Feed = ""; }
        private class Aflevering
        {
            /// <summary>
            /// Stays DateTime.MinValue when pubDate is missing or unreadable. Speel and Lijst then
            /// leave the date out, and sorting puts such episodes last.
            /// </summary>
            public DateTime Datum;
            public int Duur; // seconden
            public string Titel = "", Url = "", Uitleg = "";
        }

        private static Podcast huidige;             // de podcast die nu afspeelt
        /// <summary>
        /// Index 0 is the newest episode, so "older" means a higher index in plek.
        /// </summary>
        private static List<Aflevering> afleveringen; // nieuwste eerst
        /// <summary>
        /// Index into afleveringen of the episode that is playing. It is -1 until Open runs, which
        /// is why Uitleg clamps it to 0.
        /// </summary>
        private static int plek = -1;                 // navigeren door afleveringen
        /// <summary>
        /// Filled by both Zoek and MijnPodcasts, so "nummer N" refers to whichever of the two lists
        /// was shown last.
        /// </summary>
        private static List<Podcast> gevonden;        // "welke podcasts"
        /// <summary>
        /// Set by Lijst and cleared by Zoek and MijnPodcasts. Doe uses it to decide whether a bare
        /// "nummer N" means an episode or a podcast.
        /// </summary>
        private static bool lijstIsAfleveringen;      // genummerde keus = een aflevering

        public static void Registreer()
        {
            Functies.Speciaal("G27", Groep, "Podcasts",
                "speel de podcast De Dag, nieuwste aflevering van Met het Oog op Morgen, " +
                "zoek podcasts over voetbal, welke afleveringen, vorige aflevering, mijn podcasts",
                2, Herken, Doe);
        }

        /// <summary>
        /// The checks are ordered from broad to narrow, and the first one that matches wins.
        /// </summary>
        private static bool Herken(Vraag v)
        {
            string s = v.T;
            if (Regex.IsMatch(s, @"\bsinterklaas")) return false; // dat is een verhaal
            // The English form of the question is checked as well, so "podcast" is recognised in
            // either language.
            if (Regex.IsMatch(s, @"\bpodcasts?\b") || Regex.IsMatch(v.Engels, @"\bpodcasts?\b")) return true;
            // "de volgende/vorige aflevering", en genummerde keus - maar alleen
            // als er een podcast loopt of net gezocht is, anders praat diegene
            // over iets anders
            if (huidige != null && Regex.IsMatch(s,
                @"^(?:de\s+)?(?:volgende|vorige|oudere|nieuwere|nieuwste|laatste|eerste)\s+aflevering$|" +
                @"^(?:speel\s+)?aflevering\s+\d+$|" +
                @"^welke\s+afleveringen(?:\s+zijn\s+er)?$|" +
                @"^waar\s+gaat\s+(?:deze|de)\s+aflevering\s+over$")) return true;
            // A bare "nummer N" is only accepted when the last answer mentioned podcasts, so
            // numbered choices from other features' lists are not taken over.
            if (gevonden != null && Regex.IsMatch(s, @"^(?:speel\s+)?(?:nummer|podcast)\s+\d+$")
                && (Hulpjes.LaatsteAntwoord ?? "").Contains("podcast")) return true;
            // "de nieuwste aflevering van" - óók zonder woord "podcast"
            if (Regex.IsMatch(s, @"\b(?:nieuwste|laatste)\s+aflevering\s+van\b")) return true;
            // Follow-up phrases with no podcast playing and no search done are left for other
            // features.
            return false;
        }

        /// <summary>
        /// The order of the checks matters. Listing and removing come first, then numbered choices,
        /// then navigation inside the current show, then topic search. Anything left over is
        /// treated as a podcast name.
        /// </summary>
        private static Antwoord Doe(Vraag v)
        {
            string s = v.T;
            // The name is cut from the unnormalised text so its capitals survive in answers. The
            // original wording is used unless it is empty or English mode is on.
            string ruw = string.IsNullOrEmpty(v.Origineel) || Engels.Aan ? v.Ruw : v.Origineel;
            if (ruw == null) ruw = "";

            if (Regex.IsMatch(s,
                @"^(?:mijn|welke)\s+podcasts$|^podcasts$|\bwelke\s+podcasts\s+(?:luister|heb)\s+ik\b"))
                return Antwoord.Info(MijnPodcasts());

            // verwijderen: "verwijder de podcast npo klassiek" / "wis podcast X"
            Match w = Regex.Match(s, @"^(?:verwijder|wis)\s+(?:de\s+)?podcast\s+(.+)$");
            if (w.Success) return Antwoord.Info(Verwijder(w.Groups[1].Value));

            // genummerde keus: uit de zoeklijst OF, als het om een aflevering gaat, uit de lijst met afleveringen
            Match keus = Regex.Match(s, @"^(?:speel\s+)?(?:nummer|podcast|aflevering)\s+(\d+)$");
            if (keus.Success)
            {
                int nr = int.Parse(keus.Groups[1].Value);
                // "aflevering N" always means an episode. "nummer N" only means one when the
                // episode list was the last list shown.
                if (s.Contains("aflevering") || (lijstIsAfleveringen && afleveringen != null))
                {
                    if (afleveringen == null || nr < 1 || nr > afleveringen.Count)
                        return Antwoord.Info(Engels.T("Die aflevering heb ik niet. Zeg: welke afleveringen.", "I don't have that episode. Say: which episodes."));
                    // plek is 0-based, so "aflevering 3" plays afleveringen[2].
                    plek = nr - 1; return Antwoord.Nu(Speel);
                }
                if (gevonden == null || nr < 1 || nr > gevonden.Count)
                    return Antwoord.Info(Engels.T("Dat nummer staat niet in de lijst.", "That number isn't on the list."));
                Podcast p = gevonden[nr - 1];
                // The chosen show is opened on its newest episode. Downloading the feed happens in
                // the background.
                return Achtergrond(delegate { return Open(p, 0); });
            }

            // navigeren in de podcast die al speelt
            if (huidige != null && afleveringen != null)
            {
                if (Regex.IsMatch(s, @"\b(?:vorige|oudere)\s+aflevering\b"))
                {
                    // Older means a higher index. With 5 episodes and plek 4, "vorige aflevering"
                    // is refused.
                    if (plek + 1 >= afleveringen.Count)
                        return Antwoord.Info(Engels.T("Er is geen oudere aflevering.", "There's no older episode."));
                    plek++; return Antwoord.Nu(Speel);
                }
                if (Regex.IsMatch(s, @"\b(?:volgende|nieuwere)\s+aflevering\b"))
                {
                    if (plek <= 0) return Antwoord.Info(Engels.T("Dit is de nieuwste aflevering. Zeg vorige aflevering voor een oudere.", "This is the newest episode. Say previous episode for an older one."));
                    plek--; return Antwoord.Nu(Speel);
                }
                if (Regex.IsMatch(s, @"^(?:de\s+)?eerste\s+aflevering$"))
                { plek = afleveringen.Count - 1; return Antwoord.Nu(Speel); }
                if (Regex.IsMatch(s, @"^welke\s+afleveringen")) return Antwoord.Info(Lijst());
                if (Regex.IsMatch(s, @"waar\s+gaat\s+(?:deze|de)\s+aflevering\s+over")) return Antwoord.Info(Uitleg());
            }

            // zoeken
            Match z = Regex.Match(s, @"\b(?:zoek|vind|welke|ken\s+je)\s+(?:een\s+|goede\s+|leuke\s+)?podcasts?\s+(?:zijn\s+er\s+)?(?:over|van|met)\s+(.+)$");
            if (!z.Success) z = Regex.Match(s, @"\bpodcasts?\s+over\s+(.+)$");
            if (z.Success)
            {
                string onderwerp = z.Groups[1].Value.Trim();
                return Achtergrond(delegate { return Zoek(onderwerp); });
            }

            // of: naam - en als hij onbekend is, gewoon zoeken
            string naam = NaamUit(ruw);
            // A leftover name shorter than 2 characters is treated as no name at all, and a hint
            // is returned instead.
            if (naam == null || naam.Length < 2)
                return Antwoord.Info(Engels.T("Welke podcast wil je horen? Zeg bijvoorbeeld: speel de podcast De Dag. Of: zoek podcasts over voetbal. Of: mijn podcasts.",
                    "Which podcast? Say, for example: play the podcast The Daily. Or: find podcasts about football."));
            string gezocht = naam;
            return Achtergrond(delegate { return ZoekEnSpeel(gezocht); });
        }

        /// <summary>
        /// Returns an answer right away that says the lookup has started, while werk runs through
        /// Hulpjes.InAchtergrond. Any exception from werk is turned into a "no internet?" message
        /// instead of being thrown.
        /// </summary>
        private static Antwoord Achtergrond(Func<string> werk)
        {
            return Antwoord.Nu(delegate
            {
                Hulpjes.InAchtergrond(delegate
                {
                    try { return werk(); }
                    catch { return Engels.T("Het lukte niet om de podcast op te halen. Is er internet?",
                        "I couldn't get the podcast. Is there internet?"); }
                });
                return Engels.T("Ik zoek de podcast op.", "Looking up the podcast.");
            });
        }

        // de naam uit de vraag halen - ook "de nieuwste aflevering van X"
        private static string NaamUit(string ruw)
        {
            // Strips trailing punctuation, then polite openers, play verbs, articles, "nieuwste
            // aflevering van" and "podcast" from the front. Example: "zet podcast Met het Oog op
            // Morgen aan" loses "zet podcast " and then the trailing " aan", leaving "Met het Oog
            // op Morgen".
            string s = Regex.Replace(ruw.Trim(), @"[.!?]+$", "");
            s = Regex.Replace(s,
                @"^(?:kun\s+je\s+|wil\s+je\s+|ik\s+wil\s+(?:graag\s+)?)?(?:de\s+)?(?:speel|luister(?:\s+naar)?|zet|start|open|play|listen\s+to|put\s+on)?" +
                @"\s*(?:de\s+|the\s+|een\s+|a\s+)?(?:(?:nieuwste|laatste|newest|latest)\s+aflevering\s+(?:van\s+)?|(?:newest|latest)\s+episode\s+(?:of\s+)?)?" +
                @"(?:de\s+|the\s+)?(?:podcast\s+)?",
                "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\s+(?:podcast|af|aan|op|eens|even)$", "", RegexOptions.IgnoreCase).Trim();
            return s.Length == 0 ? null : s;
        }

        // ---------------------------------------------------------------
        // Zoeken via iTunes
        // ---------------------------------------------------------------
        private static List<Podcast> ZoekLijst(string term, int max)
        {
            // Uses the NL store in Dutch mode and the GB store in English mode. The term is
            // URL-escaped, so spaces and accents pass through the query intact.
            object data = Gids.Json(Gids.Haal("https://itunes.apple.com/search?media=podcast&entity=podcast&country=" +
                Engels.T("NL", "GB") + "&limit=" + max + "&term=" + Uri.EscapeDataString(term)));
            List<Podcast> lijst = new List<Podcast>();
            foreach (object r in Gids.Rij(data, "results"))
            {
                Podcast p = new Podcast();
                p.Naam = Gids.Tekst(r, "collectionName");
                p.Maker = Gids.Tekst(r, "artistName");
                p.Feed = Gids.Tekst(r, "feedUrl");
                // Hits without a feed address or a name are dropped, because Open needs the feed.
                if (p.Feed.Length > 0 && p.Naam.Length > 0) lijst.Add(p);
            }
            return lijst;
        }

        /// <summary>
        /// Shows saved in podcasts.txt win over a web search, so a familiar show opens without a
        /// search call.
        /// </summary>
        private static string ZoekEnSpeel(string naam)
        {
            // eerst je eigen lijst
            foreach (string[] r in Hulpjes.LeesLijstMetStreep(Bestand))
                if (r.Length >= 2 && Lijkt(r[0], naam))
                    return Open(new Podcast { Naam = r[0], Feed = r[1] }, 0);

            List<Podcast> gevonden2 = ZoekLijst(naam, 10);
            if (gevonden2.Count == 0)
                return Engels.T("Ik kan geen podcast vinden die " + naam + " heet. Zeg bijvoorbeeld: zoek podcasts over " + naam + ".",
                    "I can't find a podcast called " + naam + ".");
            // A result whose title matches the spoken name is preferred. Otherwise the top search
            // hit is played. The search list is not stored in gevonden.
            Podcast p = gevonden2.Find(delegate (Podcast x) { return Lijkt(x.Naam, naam); }) ?? gevonden2[0];
            return Open(p, 0);
        }

        /// <summary>
        /// Both strings are normalised first. It accepts an exact match, a title that starts with
        /// the name followed by a space, or the name as a run of whole words inside the title.
        /// Names of 6 or more characters also accept a Hulpjes.Afstand result within a fifth of
        /// their length. Example: a 12-character name allows 2.
        /// </summary>
        private static bool Lijkt(string titel, string naam)
        {
            string t = Hulpjes.Normaliseer(titel), n = Hulpjes.Normaliseer(naam);
            return t == n || t.StartsWith(n + " ") || (" " + t + " ").Contains(" " + n + " ") ||
                (n.Length >= 6 && Hulpjes.Afstand(t, n, n.Length / 5) <= n.Length / 5);
        }

        private static string Zoek(string onderwerp)
        {
            // Only 6 results are fetched, which keeps the spoken list short.
            List<Podcast> lijst = ZoekLijst(onderwerp, 6);
            if (lijst.Count == 0)
                return Engels.T("Ik vind geen podcasts over " + onderwerp + ".", "I can't find podcasts about " + onderwerp + ".");
            // The list is stored so that the "speel nummer 1" hint at the end can be followed.
            gevonden = lijst;
            lijstIsAfleveringen = false;
            StringBuilder sb = new StringBuilder(Engels.T("Podcasts over " + onderwerp + ":", "Podcasts about " + onderwerp + ":"));
            for (int i = 0; i < lijst.Count; i++)
                sb.Append("\r\n").Append(i + 1).Append(". ").Append(lijst[i].Naam)
                  .Append(lijst[i].Maker.Length > 0 ? Engels.T(", van ", ", by ") + lijst[i].Maker : "").Append(".");
            sb.Append("\r\n").Append(Engels.T("Luisteren? Zeg bijvoorbeeld: speel nummer 1.", "Listen? Say, for example: play number 1."));
            return sb.ToString();
        }

        // de aflevering openen - de nieuwste, of een bepaalde (nummer in plek)
        private static string Open(Podcast p, int nummer)
        {
            // With no resolver, no external resources are fetched while the feed is parsed.
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(Gids.Haal(p.Feed));
            List<Aflevering> lijst = new List<Aflevering>();
            foreach (XmlNode item in doc.SelectNodes("//item"))
            {
                XmlNode enc = item.SelectSingleNode("enclosure");
                // Items without an enclosure URL have nothing to play and are skipped.
                if (enc == null || enc.Attributes["url"] == null) continue;
                Aflevering a = new Aflevering { Url = enc.Attributes["url"].Value };
                XmlNode n = item.SelectSingleNode("title");
                if (n != null) a.Titel = n.InnerText.Trim();
                n = item.SelectSingleNode("description");
                if (n != null) a.Uitleg = Schoon(n.InnerText);
                n = item.SelectSingleNode("pubDate");
                DateTime d;
                // A trailing zone word, meaning GMT, UT, UTC or any 3 or 4 capital letters, is
                // replaced by " +0000" before parsing with the invariant culture.
                if (n != null && DateTime.TryParse(Regex.Replace(n.InnerText, @"\s+(?:GMT|UT|UTC|[A-Z]{3,4})$", " +0000"), Inv,
                    DateTimeStyles.None, out d)) a.Datum = d;
                foreach (XmlNode c in item.ChildNodes)
                    if (c.LocalName == "duration") { a.Duur = Duur(c.InnerText); break; }
                lijst.Add(a);
            }
            if (lijst.Count == 0)
                return Engels.T("De podcast " + p.Naam + " heeft geen afleveringen die ik kan afspelen.",
                    "The podcast " + p.Naam + " has no episodes I can play.");
            // Sorted by date descending so that index 0 is the newest, which is what plek and
            // navigation rely on.
            lijst.Sort(delegate (Aflevering x, Aflevering y) { return y.Datum.CompareTo(x.Datum); });

            huidige = p; afleveringen = lijst;
            // Every caller here passes 0, which opens the newest episode. A larger number is
            // clamped to the oldest.
            plek = Math.Min(nummer, lijst.Count - 1);
            // Opening a show also records it in the recent list.
            Onthoud(p);
            return Speel();
        }

        // de duur: "73358" (seconden) of "1:13:58"
        private static int Duur(string s)
        {
            // A plain number is taken as seconds. Otherwise the colon parts are combined:
            // "1:13:58" gives 1, then 73, then 73*60+58 = 4438. An unreadable part counts as 0.
            int g; if (int.TryParse(s.Trim(), out g)) return g;
            string[] d = s.Trim().Split(':');
            int t = 0;
            foreach (string x in d) { int v; int.TryParse(x, out v); t = t * 60 + v; }
            return t;
        }

        // de uitleg, zonder dat regels of HTML erin blijven staan
        private static string Schoon(string s)
        {
            s = Regex.Replace(s ?? "", @"<[^>]+>", " ");
            s = System.Net.WebUtility.HtmlDecode(s);
            s = Regex.Replace(s, @"\s+", " ").Trim();
            // Long descriptions are cut at the last sentence end ". " at or before character 700.
            // If that falls within the first 150 characters, the text is cut hard at 700 and gets
            // "...".
            if (s.Length > 700)
            {
                int punt = s.LastIndexOf(". ", 700, StringComparison.Ordinal);
                s = punt > 150 ? s.Substring(0, punt + 1) : s.Substring(0, 700) + "...";
            }
            return s;
        }

        // de aflevering op de plek doorgeven aan Radio, die hem afspeelt
        private static string Speel()
        {
            // Requires Open to have run, so that afleveringen and huidige are set and plek is
            // within range.
            Aflevering a = afleveringen[plek];
            Zender z = new Zender();
            z.Naam = huidige.Naam + ": " + a.Titel;
            z.Url = a.Url;
            z.Woorden = new string[0];
            // Marked temporary so the episode does not end up in the station list.
            z.Tijdelijk = true; // niet in je zenderlijst komen
            string uit = null;
            // When a UI context exists, Radio.Speel runs on it with Send, which waits for the call
            // to finish. This matters because Speel can be reached from background work.
            if (Hulpjes.UiContext != null)
                Hulpjes.UiContext.Send(delegate { uit = Radio.Speel(z); }, null);
            else uit = Radio.Speel(z);
            string d = a.Datum == DateTime.MinValue ? "" : Engels.T(" van " + a.Datum.ToLocalTime().ToString("d MMMM yyyy", NL),
                                        " from " + a.Datum.ToLocalTime().ToString("MMMM d, yyyy", Engels.EN));
            // Seconds are shown as whole minutes with a floor of 1. 4438 s gives 73 minutes, and
            // 30 s gives 1 minute.
            string tijd = a.Duur > 0 ? Engels.T(", " + Math.Max(1, a.Duur / 60) + " minuten", ", " + Math.Max(1, a.Duur / 60) + " minutes") : "";
            return Engels.T("Ik speel " + huidige.Naam + ", de aflevering" + d + tijd + ": " + a.Titel + ". ",
                            "Playing " + huidige.Naam + ", the episode" + d + tijd + ": " + a.Titel + ". ") +
                   Engels.T("Stoppen: radio uit. Een oudere: vorige aflevering. Waar gaat het over: waar gaat deze aflevering over.",
                            "Stop: radio off. Older one: previous episode.");
        }

        private static string Lijst()
        {
            // From here on, a bare "nummer N" picks an episode instead of a podcast from the
            // search list.
            lijstIsAfleveringen = true;
            StringBuilder sb = new StringBuilder(Engels.T("Afleveringen van " + huidige.Naam + ":", "Episodes of " + huidige.Naam + ":"));
            // At most the 10 newest episodes are listed, but "aflevering N" also accepts higher
            // numbers up to the full count.
            for (int i = 0; i < afleveringen.Count && i < 10; i++)
            {
                Aflevering a = afleveringen[i];
                sb.Append("\r\n").Append(i + 1).Append(". ").Append(a.Titel);
                if (a.Datum != DateTime.MinValue) sb.Append(" (").Append(a.Datum.ToLocalTime().ToString(Engels.Aan ? "MMMM d" : "d MMMM", Engels.Aan ? Engels.EN : NL)).Append(")");
                sb.Append(".");
            }
            sb.Append("\r\n").Append(Engels.T("Zeg bijvoorbeeld: speel aflevering 3.", "Say, for example: play episode 3."));
            return sb.ToString();
        }

        private static string Uitleg()
        {
            Aflevering a = afleveringen[Math.Max(0, plek)];
            return a.Titel + ". " + (a.Uitleg.Length > 0 ? a.Uitleg : Engels.T("Er staat geen beschrijving bij.", "There's no description."));
        }

        private static void Onthoud(Podcast p)
        {
            var lijst = Hulpjes.LeesLijstMetStreep(Bestand);
            // Any earlier line with the same feed is dropped before the show is put on top. This
            // keeps one entry per feed, ordered most recent first, capped at 30. A failed write is
            // ignored.
            lijst.RemoveAll(delegate (string[] r) { return r.Length >= 2 && r[1].Trim() == p.Feed; });
            lijst.Insert(0, new string[] { p.Naam, p.Feed });
            if (lijst.Count > 30) lijst.RemoveRange(30, lijst.Count - 30);
            var regels = new List<string>();
            foreach (string[] r in lijst) regels.Add(string.Join("|", r));
            try { File.WriteAllLines(Path.Combine(Hulpjes.MaatjeMap(), Bestand), regels.ToArray(), new UTF8Encoding(false)); } catch { }
        }

        private static string MijnPodcasts()
        {
            var lijst = Hulpjes.LeesLijstMetStreep(Bestand);
            if (lijst.Count == 0)
                return Engels.T("Je hebt nog geen podcasts geluisterd. Zeg bijvoorbeeld: speel de podcast De Dag.",
                    "You haven't listened to any podcasts yet.");
            // The saved shows become the numbered list, so "speel nummer N" opens them. Numbers
            // come from gevonden.Count, so skipped short lines leave no gaps.
            gevonden = new List<Podcast>();
            lijstIsAfleveringen = false;
            StringBuilder sb = new StringBuilder(Engels.T("Je podcasts:", "Your podcasts:"));
            foreach (string[] r in lijst)
            {
                if (r.Length < 2) continue;
                Podcast p = new Podcast { Naam = r[0].Trim(), Feed = r[1].Trim() };
                gevonden.Add(p);
                sb.Append("\r\n").Append(gevonden.Count).Append(". ").Append(p.Naam).Append(".");
            }
            sb.Append("\r\n").Append(Engels.T("Luisteren? Zeg bijvoorbeeld: speel nummer 1. Weghalen: verwijder podcast en de naam.",
                "Listen? Say: play number 1."));
            return sb.ToString();
        }

        private static string Verwijder(string naam)
        {
            var lijst = Hulpjes.LeesLijstMetStreep(Bestand);
            // Matches by name with Lijkt, and only the first matching line is removed. The file is
            // then rewritten in the same format Onthoud uses.
            int i = lijst.FindIndex(delegate (string[] r) { return r.Length >= 2 && Lijkt(r[0], naam); });
            if (i < 0) return Engels.T("Die podcast staat niet in je lijst.", "That podcast isn't in your list.");
            string weg = lijst[i][0];
            lijst.RemoveAt(i);
            var regels = new List<string>();
            foreach (string[] r in lijst) regels.Add(string.Join("|", r));
            try { File.WriteAllLines(Path.Combine(Hulpjes.MaatjeMap(), Bestand), regels.ToArray(), new UTF8Encoding(false)); } catch { }
            return Engels.T("Ik heb " + weg + " uit je podcasts gehaald.", "I removed " + weg + " from your podcasts.");
        }

        /// <summary>
        /// Runs a live topic search and a name lookup. An exception is reported as text after
        /// "FOUT" instead of being thrown.
        /// </summary>
        public static string Test()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append(Zoek("voetbal")).Append("\r\n");
                var x = ZoekLijst("De Dag NPO Radio 1", 3);
                sb.Append("Gevonden: ").Append(x.Count > 0 ? x[0].Naam + " | " + x[0].Feed : "niets").Append("\r\n");
            }
            catch (Exception e) { sb.Append("FOUT ").Append(e.Message); }
            return sb.ToString();
        }
    }
}
