/*
 * Answers spoken or typed questions about the TV and radio guide, opens a live TV channel in the
 * browser, and keeps programme reminders in a text file. Registreer hooks four recognise/answer
 * pairs into Functies. Each answer that fetches the guide runs in the background through
 * Achtergrond. Tv and RadioGids fetch and parse the guide into Uitzending lists and pass them
 * through Komend, which drops finished items and duplicates and sorts by start time. As they
 * parse, the read methods fill the shared beschrijving and bekendeTitels, and Lijst remembers the
 * last numbered list for "meer over nummer N". The reminder methods read, change and rewrite the
 * whole file under herinneringSlot, and Controleer is what fires and removes the reminders that
 * are due.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // The TV and radio guide themselves (G19-G22) and the reminders.
    // The TV guide comes from NPO Start (npo.nl/start/api/domain/guide-channels and guide-channel), the radio
    // guide from the NPO radio stations' broadcast lists (www.nporadio1.nl/api/broadcasts and so on).
    internal static partial class Gids
    {
        private const string Groep = "Geluid en media";
        /// <summary>
        /// Base of the TV guide API: TvZenders appends "guide-channels" and Tv appends
        /// "guide-channel?guid=...&amp;date=dd-MM-yyyy".
        /// </summary>
        private const string NpoApi = "https://npo.nl/start/api/domain/";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Name, address of the broadcast list, and what people call the station (a regex on the normalised sentence)
        private static readonly string[,] RadioZenders =
        {
            { "NPO Radio 1", "https://www.nporadio1.nl/api/broadcasts", @"\bradio\s?(?:1|een)\b" },
            { "NPO Radio 2", "https://www.nporadio2.nl/api/broadcasts", @"\bradio\s?(?:2|twee)\b" },
            { "NPO 3FM", "https://www.npo3fm.nl/api/broadcasts", @"\b3\s?fm\b|\bradio\s?(?:3|drie)\b" },
            { "NPO Klassiek", "https://www.npoklassiek.nl/api/broadcasts", @"\bklassiek\b|\bradio\s?(?:4|vier)\b" },
            { "NPO Radio 5", "https://www.nporadio5.nl/api/broadcasts", @"\bradio\s?(?:5|vijf)\b" }
        };

        /// <summary>
        /// Guards beschrijving and bekendeTitels. They are filled by LeesTv, which can run on a
        /// background thread, and read by HerkenTv and MeerOver.
        /// </summary>
        private static readonly object slot = new object();
        // The description per broadcast (Id), for "meer over nummer 2"
        private static readonly Dictionary<string, string> beschrijving = new Dictionary<string, string>();
        // The titles the guide knows (normalised), so that "wanneer is boer zoekt vrouw" is recognised
        private static readonly HashSet<string> bekendeTitels = new HashSet<string>();
        // The numbered list shown last
        private static List<Uitzending> laatsteLijst;

        // The reminders: moment (yyyy-MM-dd HH:mm), text, kind ("tv" or empty), channel, start of the programme
        private static string herinneringBestand = "gidsherinneringen.txt";
        /// <summary>
        /// Makes each read-modify-write of the reminder file one step, so that Bewaar,
        /// VerwijderHerinnering, Controleer and the delete in DoeHerinnering cannot overwrite each
        /// other's changes.
        /// </summary>
        private static readonly object herinneringSlot = new object();

        /// <summary>
        /// Registers G19 to G22, each with a code, group, title, example phrases, the value 4, a
        /// recogniser and a handler. HerkenTv rejects radio and reminder phrasing, which leaves
        /// those to G20 and G22.
        /// </summary>
        public static void Registreer()
        {
            Functies.Speciaal("G19", Groep, "Tv-gids",
                "wat is er nu op tv, wat is er vanavond op NPO 1, wanneer is het journaal op tv, op welke zender is Boer zoekt vrouw, meer over nummer 2",
                4, HerkenTv, DoeTv);
            Functies.Speciaal("G20", Groep, "Radiogids",
                "radiogids, wat is er nu op radio 2, wat is er vanavond op radio 1, wie presenteert er nu op 3FM",
                4, HerkenRadio, DoeRadio);
            Functies.Speciaal("G21", Groep, "Tv kijken op internet",
                "kijk NPO 1, kijk NPO 3 live",
                4, HerkenKijk, DoeKijk);
            Functies.Speciaal("G22", Groep, "Tv-herinneringen",
                "herinner mij aan Boer zoekt vrouw, mijn tv-herinneringen, verwijder tv-herinneringen",
                4, HerkenHerinnering, DoeHerinnering);
        }

        // ---------------------------------------------------------------- recognising

        private static readonly Regex Wanneer = new Regex(
            @"^(?:en\s+)?(?:wanneer\s+(?:is|komt|begint|zie\s+ik)|hoe\s+laat\s+(?:is|komt|begint)|op\s+welke\s+zender\s+(?:is|komt|zit)|welke\s+zender\s+(?:heeft|is|zendt)|waar\s+kan\s+ik)\s+(?:er\s+)?(.+?)(?:\s+(?:op\s+(?:de\s+)?(?:tv|televisie)|op\s+npo\s?\d|te\s+zien|uitgezonden|op|kijken|zien))*$");

        private static bool HerkenTv(Vraag v)
        {
            string t = v.T;
            // Any mention of radio, 3FM or "herinner" is left to the radio guide or the reminder
            // functions, even when the sentence also says "tv".
            if (Regex.IsMatch(t, @"\bradio|\b3\s?fm\b|\bherinner")) return false;
            // "meer over nummer 2" only counts as a TV question once a numbered list has been
            // shown. Without one, the phrase stays free for other functions.
            if (laatsteLijst != null && Regex.IsMatch(t, @"^(?:vertel\s+)?meer\s+over\s+(?:nummer\s+)?\d+$")) return true;
            if (Regex.IsMatch(t, @"\btv\s?gids\b|\btelevisiegids\b|\bop\s+(?:de\s+)?(?:tv|televisie)\b|\bwat\s+is\s+er\s+(?:nu\s+|vanavond\s+|vandaag\s+|morgen\s+|straks\s+)*op\s+npo\s?[123]\b|\bwelke\s+zender\b")) return true;
            if (Regex.IsMatch(v.Engels, @"\btv guide\b|\bon (?:tv|television)\b|\bwhich channel\b|\bwhat'?s on npo\b")) return true;
            // "Wanneer is het journaal": only when it is about something in the TV guide, since other functions
            // (holidays, appointments) answer "wanneer is ..." too.
            Match m = Wanneer.Match(t);
            if (!m.Success) return false;
            // Wanneer captures the programme lazily and strips trailing phrases such as "op tv" or
            // "te zien". For example, "wanneer is het journaal op tv" gives "het journaal", and
            // ZonderLidwoord turns that into "journaal".
            string wat = ZonderLidwoord(m.Groups[1].Value);
            if (Regex.IsMatch(wat, @"\bjournaal\b")) return true;
            // In a fresh window no guide was read yet: read the week that WanneerTekst searches, which fills the titles
            bool leeg;
            // When no guide has been read yet, recognising fetches eight days of the TV guide
            // here. This does network work inside the recogniser and can throw if that fails. It
            // fills bekendeTitels as a side effect of LeesTv.
            lock (slot) leeg = bekendeTitels.Count == 0;
            if (leeg) Tv(8);
            // Only an exact match with a whole normalised title counts here. The looser PastBij
            // search is used later, when the answer is built.
            lock (slot) return bekendeTitels.Contains(wat);
        }

        /// <summary>
        /// Podcasts and reminders are excluded first. After that, a radio guide word, "wat is er
        /// ... op radio/3fm/klassiek" or "wie presenteert ... radio" in Dutch, or the English
        /// equivalents, are enough.
        /// </summary>
        private static bool HerkenRadio(Vraag v)
        {
            string t = v.T;
            if (Regex.IsMatch(t, @"\bherinner|\bpodcast")) return false;
            return Regex.IsMatch(t, @"\bradiogids\b|\bradio\s?programma|\bwat\s+is\s+er\s+(?:nu\s+|vanavond\s+|vandaag\s+|morgen\s+|straks\s+)*op\s+(?:de\s+)?(?:radio|npo\s+radio|npo\s+3\s?fm|3\s?fm|npo\s+klassiek)\b|\bwie\s+(?:presenteert|presenteren|praat|is\s+er)\b.*\b(?:radio|3\s?fm|klassiek)\b")
                || Regex.IsMatch(v.Engels, @"\bradio (?:guide|schedule)\b|\bwhat'?s on (?:the )?radio\b|\bwho'?s presenting\b");
        }

        /// <summary>
        /// Anchored at both ends, so only short commands such as "kijk npo 1 live" or "zet tv aan"
        /// match, not longer sentences that happen to contain "kijk".
        /// </summary>
        private static bool HerkenKijk(Vraag v)
        {
            return Regex.IsMatch(v.T, @"^(?:ik\s+wil\s+)?(?:kijk|bekijk|kijken|zet|open|start)\s+(?:naar\s+)?(?:npo\s?[123]|tv|televisie)(?:\s+(?:live|aan|op|kijken|op\s+internet))*$")
                || Regex.IsMatch(v.Engels, @"^(?:watch|open|put on)\s+(?:npo\s?[123]|tv|television)\b");
        }

        /// <summary>
        /// Needs "tv-herinnering(en)" or "herinnering voor de tv". A plain "herinner mij aan X"
        /// does not match here.
        /// </summary>
        private static bool HerkenHerinnering(Vraag v)
        {
            return Regex.IsMatch(v.T, @"\btv\s?herinnering(?:en)?\b|\bherinnering(?:en)?\s+(?:voor|van)\s+(?:de\s+)?tv\b")
                || Regex.IsMatch(v.Engels, @"\btv reminders?\b");
        }

        /// <summary>
        /// Normalises and then removes one leading article. "De intocht" becomes "intocht", but an
        /// article in the middle of a title stays.
        /// </summary>
        private static string ZonderLidwoord(string s)
        {
            return Regex.Replace(Hulpjes.Normaliseer(s), @"^(?:het|de|een|the)\s+", "");
        }

        private static string TvZenderUit(string t)
        {
            // Only NPO 1 to 3 are recognised. "npo2" and "npo 2" both give "NPO 2", which is the
            // same form that ZenderNaam produces from guide titles.
            Match m = Regex.Match(t, @"\bnpo\s?([123])\b");
            return m.Success ? "NPO " + m.Groups[1].Value : null;
        }

        private static int RadioVolgorde(string zender)
        {
            // The index in RadioZenders is the sort key for the display order. A station that is
            // not in the table gets the row count (5), so it sorts after all known stations.
            for (int i = 0; i < RadioZenders.GetLength(0); i++) if (RadioZenders[i, 0] == zender) return i;
            return RadioZenders.GetLength(0);
        }

        private static string RadioZenderUit(string t)
        {
            // The first row whose pattern matches wins, so a sentence that names two stations
            // gives the one listed first.
            for (int i = 0; i < RadioZenders.GetLength(0); i++)
                if (Regex.IsMatch(t, RadioZenders[i, 2])) return RadioZenders[i, 0];
            return null;
        }

        // ---------------------------------------------------------------- G19 TV guide

        private static Antwoord DoeTv(Vraag v)
        {
            // The checks go in a fixed order: "meer over nummer" first, then a "wanneer/welke
            // zender" question, and only then a channel and time of day. So "wanneer is X op npo
            // 1" searches for X rather than listing NPO 1.
            string t = v.T;
            Match nr = Regex.Match(t, @"^(?:vertel\s+)?meer\s+over\s+(?:nummer\s+)?(\d+)$");
            // Answered at once from laatsteLijst, with no fetch. The digits are parsed with
            // int.Parse, so a very long number throws instead of reaching the range check in
            // MeerOver.
            if (nr.Success && laatsteLijst != null) return Antwoord.Info(MeerOver(int.Parse(nr.Groups[1].Value)));

            Match m = Wanneer.Match(t);
            if (m.Success)
            {
                string wat = m.Groups[1].Value;
                return Achtergrond(() => WanneerTekst(wat));
            }
            string zender = TvZenderUit(t);
            // "morgenavond" is tested before "morgen" because \bmorgen\b does not match inside
            // "morgenavond". Any sentence without a time word gets "nu".
            string wanneer = Regex.IsMatch(t, @"\bvanavond\b") || v.Engels.Contains("tonight") ? "vanavond"
                : Regex.IsMatch(t, @"\bmorgenavond\b") ? "morgenavond"
                : Regex.IsMatch(t, @"\bmorgen\b") || v.Engels.Contains("tomorrow") ? "morgen"
                : Regex.IsMatch(t, @"\bvandaag\b") || v.Engels.Contains("today") ? "vandaag" : "nu";
            return Achtergrond(() => GidsTekst(false, zender, wanneer));
        }

        private static Antwoord Achtergrond(Func<string> werk)
        {
            // The answer returned at once is the "checking the guide" sentence. The fetch and the
            // text run inside the lambda given to Hulpjes.InAchtergrond.
            return Antwoord.Nu(() =>
            {
                Hulpjes.InAchtergrond(() =>
                {
                    try { return werk(); }
                    catch (Exception ex)
                    {
                        // Any exception from fetching or parsing is kept in laatsteFout with a
                        // "Gids:" prefix, and the user gets a sentence asking about internet
                        // instead.
                        laatsteFout = "Gids: " + ex.Message;
                        return Engels.T("Het lukte niet om de gids op te halen. Is er internet?", "I couldn't get the guide. Is there internet?");
                    }
                });
                return Engels.T("Ik kijk in de gids.", "I'm checking the guide.");
            });
        }

        /// <summary>
        /// wanneer: "nu" (and what comes next), "vandaag", "vanavond" (from 18:00), "morgen" or "morgenavond";
        /// zender: one channel, or null for all.
        /// </summary>
        private static string GidsTekst(bool radio, string zender, string wanneer)
        {
            DateTime nu = DateTime.Now, vandaag = DateTime.Today;
            // Only "morgen" and "morgenavond" need two days of the TV guide. Radio always uses
            // RadioGids(false), which covers today and tomorrow, whatever the time word says.
            List<Uitzending> alles = radio ? RadioGids(false) : Tv(wanneer.StartsWith("morgen") ? 2 : 1);
            // The channel filter uses exact names, so zender must be in the same form as the
            // Zender values, for example "NPO 1" or "NPO 3FM".
            if (zender != null) alles = alles.FindAll(u => u.Zender == zender);
            string waar = zender ?? (radio ? Engels.T("de radio", "the radio") : Engels.T("tv", "TV"));
            var lijst = new List<Uitzending>();
            string kop;
            if (wanneer == "nu")
            {
                // Per channel what's on now, and for one channel also what comes next
                var zenders = new List<string>();
                // Collects the distinct channels in the order they first appear, before sorting.
                foreach (Uitzending u in alles) if (!zenders.Contains(u.Zender)) zenders.Add(u.Zender);
                // In channel order: NPO 1, 2, 3, and on the radio Radio 1, 2, 3FM, Klassiek, 5
                zenders.Sort((a, b) => radio ? RadioVolgorde(a).CompareTo(RadioVolgorde(b)) : string.CompareOrdinal(a, b));
                foreach (string z in zenders)
                {
                    List<Uitzending> van = alles.FindAll(u => u.Zender == z);
                    // "On now" means Begin <= nu < Eind. A channel with nothing running at this
                    // moment is left out.
                    int i = van.FindIndex(u => u.Begin <= nu && u.Eind > nu);
                    if (i < 0) continue;
                    lijst.Add(van[i]);
                    // With one channel asked for, up to three following broadcasts are added. If
                    // "now" is index 4, indices 5 to 7 follow, as far as the list goes.
                    if (zender != null) for (int k = i + 1; k < van.Count && k <= i + 3; k++) lijst.Add(van[k]);
                }
                kop = Engels.T("Nu op " + waar + ":", "Now on " + waar + ":");
            }
            else
            {
                // The window starts at van: 18:00 for the evening, midnight tomorrow for tomorrow,
                // and midnight today for "vandaag".
                DateTime van = wanneer == "vanavond" ? vandaag.AddHours(18) : wanneer == "morgen" ? vandaag.AddDays(1)
                    : wanneer == "morgenavond" ? vandaag.AddDays(1).AddHours(18) : vandaag;
                // The window ends at midnight after the day asked for. Tomorrow's questions end at
                // the start of the day after.
                DateTime tot = wanneer.StartsWith("morgen") ? vandaag.AddDays(2) : vandaag.AddDays(1);
                // The test is Eind > van, not Begin >= van. So a film from 17:00 to 19:00 counts
                // as tonight, and anything already finished is dropped.
                lijst = alles.FindAll(u => u.Eind > van && u.Eind > nu && u.Begin < tot);
                string dag = wanneer == "vanavond" ? Engels.T("vanavond", "tonight") : wanneer == "morgen" ? Engels.T("morgen", "tomorrow")
                    : wanneer == "morgenavond" ? Engels.T("morgenavond", "tomorrow evening") : Engels.T("vandaag", "today");
                kop = Engels.Aan ? "On " + waar + " " + dag + ":" : "Op " + waar + " " + dag + ":";
            }
            // Reached when the fetch gave nothing, when the channel filter removed everything, or
            // when nothing is running now.
            if (lijst.Count == 0)
                return Engels.T("Ik vind niets in de gids voor " + waar + ".", "I can't find anything in the guide for " + waar + ".");
            // Lijst numbers the items and remembers them, which is what makes the "meer over
            // nummer 1" hint at the end work.
            return kop + Lijst(lijst, zender == null) + (radio
                ? Engels.T("\r\nMeer weten? Zeg bijvoorbeeld: meer over nummer 1.", "\r\nMore? Say, for example: more about number 1.")
                : Engels.T("\r\nMeer weten? Zeg bijvoorbeeld: meer over nummer 1. Kijken? Zeg bijvoorbeeld: kijk NPO 1.", "\r\nMore? Say, for example: more about number 1. Watch? Say, for example: watch NPO 1."));
        }

        /// <summary>"1. NPO 1, 18:00 tot 18:15: Journaal, met X."; remembered for "meer over nummer".</summary>
        private static string Lijst(List<Uitzending> lijst, bool metZender)
        {
            // This overwrites the shared list that the "meer over" numbers refer to. Any list
            // shown later replaces it.
            laatsteLijst = lijst;
            var sb = new StringBuilder();
            for (int i = 0; i < lijst.Count; i++)
            {
                Uitzending u = lijst[i];
                sb.Append("\r\n").Append(i + 1).Append(". ");
                if (metZender) sb.Append(u.Zender).Append(", ");
                // The date prefix is relative to the current day: "morgen" for tomorrow, the
                // weekday name in Dutch or English for other days, and nothing for today.
                if (u.Begin.Date == DateTime.Today.AddDays(1)) sb.Append(Engels.T("morgen ", "tomorrow "));
                else if (u.Begin.Date != DateTime.Today) sb.Append(u.Begin.ToString("dddd ", Engels.Aan ? Engels.EN : new CultureInfo("nl-NL")));
                sb.Append(TijdTekst(u.Begin)).Append(Engels.T(" tot ", " to ")).Append(TijdTekst(u.Eind)).Append(": ").Append(u.Titel);
                if (u.Presentator.Length > 0) sb.Append(Engels.T(", met ", ", with ")).Append(u.Presentator);
                sb.Append(".");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Numbers are 1-based, as shown in Lijst. Anything outside 1 to Count gives the "not in
        /// the list" sentence.
        /// </summary>
        private static string MeerOver(int nummer)
        {
            List<Uitzending> lijst = laatsteLijst;
            if (nummer < 1 || nummer > lijst.Count) return Engels.T("Dat nummer staat niet in de lijst.", "That number isn't on the list.");
            Uitzending u = lijst[nummer - 1];
            string uitleg;
            // The description is only there if LeesTv stored a synopsis under this Id. Radio items
            // never get one, so for radio this stays null.
            lock (slot) beschrijving.TryGetValue(u.Id, out uitleg);
            var sb = new StringBuilder();
            sb.Append(u.Titel).Append(Engels.T(", op " + u.Zender + " ", ", on " + u.Zender + " ")).Append(WanneerTekstVoor(u.Begin))
              .Append(Engels.T(" tot " + TijdTekst(u.Eind) + ".", " until " + TijdTekst(u.Eind) + "."));
            if (u.Presentator.Length > 0) sb.Append(Engels.T(" Presentatie: " + u.Presentator + ".", " Presented by " + u.Presentator + "."));
            if (!string.IsNullOrEmpty(uitleg)) sb.Append(" ").Append(uitleg.Trim());
            // The "kijk" hint is only offered for TV broadcasts.
            if (!u.Radio) sb.Append(Engels.T(" Kijken? Zeg: kijk " + u.Zender + ".", " Watch? Say: watch " + u.Zender + "."));
            return sb.ToString();
        }

        /// <summary>
        /// This is the text for "wanneer is X". The first hit decides the opening sentence, and
        /// more than one hit adds the numbered list.
        /// </summary>
        private static string WanneerTekst(string wat)
        {
            bool meer;
            // Searches eight days of the TV guide loosely. meer comes back true when more than ten
            // broadcasts fitted.
            List<Uitzending> lijst = Zoek(wat, 8, false, out meer);
            string naam = ZonderLidwoord(wat);
            if (lijst.Count == 0)
                return Engels.T("Ik kan " + wat + " niet vinden in de tv-gids van de komende week.", "I can't find " + wat + " in this week's TV guide.");
            Uitzending eerste = lijst[0];
            // The first hit can already be running, because Komend keeps broadcasts that are on
            // now. In that case the sentence gives its end time.
            string zin = eerste.Begin <= DateTime.Now
                ? Engels.T(eerste.Titel + " is nu op " + eerste.Zender + ", tot " + TijdTekst(eerste.Eind) + ".", eerste.Titel + " is on " + eerste.Zender + " now, until " + TijdTekst(eerste.Eind) + ".")
                : Engels.T(eerste.Titel + " is " + WanneerTekstVoor(eerste.Begin) + " op " + eerste.Zender + ".", eerste.Titel + " is on " + eerste.Zender + " " + WanneerTekstVoor(eerste.Begin) + ".");
            // With several hits Lijst stores them. With exactly one, laatsteLijst is set directly,
            // so "meer over nummer 1" still refers to it.
            if (lijst.Count > 1)
            {
                zin += Engels.T(" Alle keren:", " All times:") + Lijst(lijst, true);
                if (meer) zin += Engels.T("\r\nEn daarna nog vaker.", "\r\nAnd more after that.");
            }
            else laatsteLijst = lijst;
            return zin + Engels.T("\r\nEen herinnering? Zeg: herinner mij aan " + naam + ".", "\r\nA reminder? Say: remind me about " + naam + ".");
        }

        // ---------------------------------------------------------------- G20 radio guide

        private static Antwoord DoeRadio(Vraag v)
        {
            string t = v.T;
            // A station is picked from its pattern in RadioZenders. Without one, zender stays null
            // and every station is listed.
            string zender = RadioZenderUit(t);
            // Radio only knows "vanavond", "vandaag" and "nu". "Morgen" is not recognised and
            // falls through to "nu".
            string wanneer = Regex.IsMatch(t, @"\bvanavond\b") || v.Engels.Contains("tonight") ? "vanavond"
                : Regex.IsMatch(t, @"\bvandaag\b") ? "vandaag" : "nu";
            return Achtergrond(() => GidsTekst(true, zender, wanneer));
        }

        // ---------------------------------------------------------------- G21 watching live

        private static Antwoord DoeKijk(Vraag v)
        {
            // Without NPO 1, 2 or 3 in the sentence, the user is asked which channel to watch, and
            // nothing is opened.
            string zender = TvZenderUit(v.T);
            if (zender == null)
                return Antwoord.Info(Engels.T("Welke zender wil je kijken? Zeg bijvoorbeeld: kijk NPO 1.", "Which channel? Say, for example: watch NPO 1."));
            // The channel query value is the channel name without its space, for example "NPO1".
            string kanaal = zender.Replace(" ", "");
            return Antwoord.Nu(() => BrowserFuncties.OpenInFirefox("https://npo.nl/start/live?channel=" + kanaal, Engels.T(zender + " live", zender + " live")));
        }

        // ---------------------------------------------------------------- G22 TV reminders

        private static Antwoord DoeHerinnering(Vraag v)
        {
            // Only rows of kind "tv" are shown or deleted here. Other reminders in the same file
            // are left alone.
            var tv = new List<string>();
            foreach (string[] r in Herinneringen()) if (r[2] == "tv") tv.Add(Regel(r));
            // A delete word in the Dutch sentence or its English form switches from listing to
            // deleting.
            if (Regex.IsMatch(v.T, @"\b(?:verwijder|verwijderen|wis|wissen|weg|haal)\b") || Regex.IsMatch(v.Engels, @"\b(?:delete|remove|clear)\b"))
            {
                if (tv.Count == 0) return Antwoord.Info(Engels.T("Je hebt geen tv-herinneringen.", "You have no TV reminders."));
                return Antwoord.EerstVragen(Engels.T(tv.Count == 1 ? "Ik verwijder je tv-herinnering: " + tv[0] + "." : "Ik verwijder je " + tv.Count + " tv-herinneringen.",
                    tv.Count == 1 ? "I'll delete your TV reminder: " + tv[0] + "." : "I'll delete your " + tv.Count + " TV reminders."), () =>
                {
                    // The file is read again under the lock when the action runs. The list shown
                    // to the user was read earlier, without the lock.
                    lock (herinneringSlot)
                    {
                        List<string[]> l = Herinneringen();
                        l.RemoveAll(r => r[2] == "tv");
                        return Hulpjes.SchrijfLijst(herinneringBestand, l) ? Engels.T("De tv-herinneringen zijn weg.", "The TV reminders are gone.") : Engels.T("Het lukte niet.", "That didn't work.");
                    }
                });
            }
            if (tv.Count == 0)
                return Antwoord.Info(Engels.T("Je hebt geen tv-herinneringen. Maak er een, bijvoorbeeld: herinner mij aan Boer zoekt vrouw.",
                    "You have no TV reminders. Make one, for example: remind me about Boer zoekt vrouw."));
            // One reminder is written on a single line. Several are written as a bulleted list,
            // joined with "\r\n- ".
            return Antwoord.Info(Engels.T(tv.Count == 1 ? "Je hebt 1 tv-herinnering: " : "Je hebt " + tv.Count + " tv-herinneringen:\r\n- ",
                tv.Count == 1 ? "You have 1 TV reminder: " : "You have " + tv.Count + " TV reminders:\r\n- ") + string.Join("\r\n- ", tv.ToArray()) + "."
                + Engels.T("\r\nVerwijderen? Zeg: verwijder tv-herinneringen.", "\r\nDelete them? Say: delete TV reminders."));
        }

        // ---------------------------------------------------------------- fetching and reading the guide

        private static DateTime Unix(object o)
        {
            // Converts epoch seconds to local time. For example, 0 becomes 1970-01-01 00:00 UTC,
            // shown in the machine's time zone.
            long s = Convert.ToInt64(o, Inv);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(s).ToLocalTime();
        }

        /// <summary>
        /// Inserts a space after "NPO" before a digit: "NPO1" becomes "NPO 1", and "NPO2 Extra"
        /// becomes "NPO 2 Extra". Names that already have a space stay the same. A null title
        /// becomes an empty string.
        /// </summary>
        private static string ZenderNaam(string titel)
        {
            return Regex.Replace(titel ?? "", @"^NPO\s?(\d)", "NPO $1");
        }

        /// <summary>
        /// Parses one channel's day from the top-level array. Each item needs a title (or
        /// mainTitle), programStart and programEnd, and is otherwise skipped.
        /// </summary>
        internal static List<Uitzending> LeesTv(string json, string zender, string zenderId)
        {
            var lijst = new List<Uitzending>();
            foreach (object p in Rij(Json(json), null))
            {
                string titel = Tekst(p, "title");
                if (titel.Length == 0) titel = Tekst(p, "mainTitle");
                // An item with an empty title is skipped, and so is one with a missing start or
                // end. The self-test's fifth item, which has an empty title and no end, is skipped
                // this way.
                if (titel.Length == 0 || Veld(p, "programStart") == null || Veld(p, "programEnd") == null) continue;
                var u = new Uitzending { Begin = Unix(Veld(p, "programStart")), Eind = Unix(Veld(p, "programEnd")), Zender = zender, ZenderId = zenderId,
                    Titel = titel.Trim(), Id = Tekst(p, "guid"), Pagina = "https://npo.nl/start/live?channel=" + zender.Replace(" ", "") };
                string uitleg = Tekst(p, "synopsis");
                lock (slot)
                {
                    // Descriptions are kept per guid so that MeerOver can look them up later. A
                    // title is added to the known titles whatever the guid, since HerkenTv matches
                    // on the title.
                    if (u.Id.Length > 0 && uitleg.Length > 0) beschrijving[u.Id] = uitleg;
                    bekendeTitels.Add(ZonderLidwoord(u.Titel));
                }
                lijst.Add(u);
            }
            // The API may give a day's items out of order, as the self-test data does, so the list
            // is sorted by start.
            lijst.Sort((a, b) => a.Begin.CompareTo(b.Begin));
            return lijst;
        }

        /// <summary>
        /// Items come from the "data" array and need a start and stop time that parse as dates,
        /// plus a title.
        /// </summary>
        internal static List<Uitzending> LeesRadio(string json, string zender, string adres)
        {
            var lijst = new List<Uitzending>();
            foreach (object p in Rij(Json(json), "data"))
            {
                DateTime b, e;
                // The times are parsed with the invariant culture and without a time-zone
                // adjustment, so they are taken as the local clock time in the text.
                if (!DateTime.TryParse(Tekst(p, "startdatetime"), Inv, DateTimeStyles.None, out b)
                    || !DateTime.TryParse(Tekst(p, "stopdatetime"), Inv, DateTimeStyles.None, out e) || Tekst(p, "title").Length == 0) continue;
                // The Id is made from station plus start minute, for example "NPO 3FM 2024-01-01
                // 14:00". Pagina is the station site's scheme and host.
                var u = new Uitzending { Begin = b, Eind = e, Radio = true, Zender = zender, ZenderId = adres, Titel = Tekst(p, "title").Trim(),
                    Presentator = Tekst(p, "presenters").Trim(), Id = zender + " " + b.ToString("yyyy-MM-dd HH:mm", Inv),
                    Pagina = new Uri(adres).GetLeftPart(UriPartial.Authority) };
                lijst.Add(u);
            }
            lijst.Sort((a, b) => a.Begin.CompareTo(b.Begin));
            return lijst;
        }

        /// <summary>
        /// Each channel becomes a pair of guid and display name. Entries without a guid are
        /// skipped.
        /// </summary>
        private static List<string[]> TvZenders()
        {
            var l = new List<string[]>();
            foreach (object z in Rij(Json(Haal(NpoApi + "guide-channels")), null))
                if (Tekst(z, "guid").Length > 0) l.Add(new[] { Tekst(z, "guid"), ZenderNaam(Tekst(z, "title")) });
            return l;
        }

        /// <summary>
        /// The broadcasts of dagen days (today included) that are not over yet, including those on now; by start
        /// time. Throws when the guide can't be fetched.
        /// </summary>
        private static List<Uitzending> Tv(int dagen)
        {
            // Fetches one page per channel per day. Before 06:00 it also fetches yesterday's page,
            // because a late programme can still be running then. Tv(8) at 10:00 fetches days 0 to
            // 7. Tv(0) still fetches today. An empty page after today stops that channel's loop. A
            // failing fetch throws out of the whole call.
            var alles = new List<Uitzending>();
            DateTime nu = DateTime.Now;
            foreach (string[] z in TvZenders())
            {
                string guid = z[0], naam = z[1];
                // After midnight something from the day before may still be on
                for (int d = nu.Hour < 6 ? -1 : 0; d < Math.Max(1, dagen); d++)
                {
                    // The guid is escaped because it goes into the query string. The date uses
                    // dd-MM-yyyy.
                    string url = NpoApi + "guide-channel?guid=" + Uri.EscapeDataString(guid) + "&date=" + DateTime.Today.AddDays(d).ToString("dd-MM-yyyy", Inv);
                    List<Uitzending> dag = LeesTv(Haal(url), naam, guid);
                    // Further ahead than the guide goes: stop
                    if (dag.Count == 0 && d > 0) break;
                    alles.AddRange(dag);
                }
            }
            // Komend merges the channels into one list by start time and removes overlaps. Those
            // can happen because yesterday's page and today's page may share a broadcast.
            return Komend(alles, nu);
        }

        /// <summary>Including what is on now; without doubles, by start time.</summary>
        internal static List<Uitzending> Komend(List<Uitzending> alles, DateTime nu)
        {
            // A broadcast counts as a duplicate when channel, start ticks and title are all the
            // same. The first copy is kept.
            var uit = new List<Uitzending>();
            var gezien = new HashSet<string>();
            foreach (Uitzending u in alles)
                if (u.Eind > nu && gezien.Add(u.Zender + "|" + u.Begin.Ticks + "|" + u.Titel)) uit.Add(u);
            // Stable sort: at the same start time the channels keep their order
            var volgorde = new List<KeyValuePair<int, Uitzending>>();
            // Every item is paired with its position so that the sort below is stable. List.Sort
            // on its own is not stable.
            for (int i = 0; i < uit.Count; i++) volgorde.Add(new KeyValuePair<int, Uitzending>(i, uit[i]));
            // Equal start times keep their input order. Tv gives the channels in the order
            // TvZenders returned them, so at 20:00 the channels keep that order.
            volgorde.Sort((a, b) => a.Value.Begin != b.Value.Begin ? a.Value.Begin.CompareTo(b.Value.Begin) : a.Key.CompareTo(b.Key));
            return volgorde.ConvertAll(k => k.Value);
        }

        /// <summary>Today and tomorrow, not over yet; with ookVoorbij also what has been, yesterday too.</summary>
        private static List<Uitzending> RadioGids(bool ookVoorbij)
        {
            // Each station's fetch is caught on its own, so one station that is down does not lose
            // the others.
            var alles = new List<Uitzending>();
            // Holds the last exception seen. It is rethrown only when nothing was collected from
            // any station.
            Exception fout = null;
            for (int i = 0; i < RadioZenders.GetLength(0); i++)
            {
                string naam = RadioZenders[i, 0], adres = RadioZenders[i, 1];
                // The list gives today and tomorrow; yesterday (for listening back) only when asked for by date
                foreach (string url in ookVoorbij ? new[] { adres, adres + "?date=" + DateTime.Today.AddDays(-1).ToString("dd-MM-yyyy", Inv) } : new[] { adres })
                    try { alles.AddRange(LeesRadio(Haal(url), naam, adres)); }
                    catch (Exception ex) { fout = ex; }
            }
            // Only when no station could be fetched is there no internet
            if (alles.Count == 0 && fout != null) throw fout;
            // With ookVoorbij, DateTime.MinValue as the cut-off keeps everything, including
            // yesterday. Otherwise only broadcasts that have not ended are kept.
            return Komend(alles, ookVoorbij ? DateTime.MinValue : DateTime.Now);
        }

        // ---------------------------------------------------------------- searching

        internal static bool IsPrecies(string titel, string gezocht)
        {
            // Whole titles are compared after normalising. "het sinterklaasjournaal" matches "Het
            // Sinterklaasjournaal" but not "Sinterklaasjournaal: Extra", which is what the
            // self-test expects.
            return Hulpjes.Normaliseer(titel) == Hulpjes.Normaliseer(gezocht);
        }

        /// <summary>
        /// Each word asked for (without articles and "tv") begins a word of the title: "intocht sinterklaas" fits
        /// "De intocht van Sinterklaas", "journaal" fits "Journaal" but not "Jeugdjournaal".
        /// </summary>
        internal static bool PastBij(string titel, string wat)
        {
            // The leading space makes " " + word match only at the start of a normalised word of
            // the title.
            string t = " " + Hulpjes.Normaliseer(titel);
            int woorden = 0;
            foreach (string w in Hulpjes.Normaliseer(wat).Split(' '))
            {
                // Filler words are skipped and not counted. "het van op" therefore has no real
                // words and matches nothing.
                if (w.Length == 0 || Regex.IsMatch(w, @"^(?:het|de|een|van|op|tv|the|of|on)$")) continue;
                woorden++;
                if (!t.Contains(" " + w)) return false;
            }
            // At least one real word has to match, so an empty search never fits every title.
            return woorden > 0;
        }

        /// <summary>In the TV guide of dagen days (today included), by start time; throws when the guide can't be fetched.</summary>
        public static List<Uitzending> ZoekPrecies(string titel, int dagen)
        {
            // Exact-title search over the TV guide only. Any fetch failure from Tv goes to the
            // caller.
            return Tv(dagen).FindAll(u => IsPrecies(u.Titel, titel));
        }

        /// <summary>
        /// Loosely (see PastBij) by title or channel in the coming days, by start time, including what is on now.
        /// radio: the radio guide instead of the TV guide (it goes no further than tomorrow); there dagen below 0
        /// also gives what is over (to listen back), and then everything found.
        /// meer: true when more than ten were found; then only the first ten come back.
        /// Throws when the guide can't be fetched.
        /// </summary>
        public static List<Uitzending> Zoek(string wat, int dagen, bool radio, out bool meer)
        {
            // A channel name can also be the hit, so "npo 1" finds everything on NPO 1 as well as
            // titles that begin with those words.
            List<Uitzending> lijst = (radio ? RadioGids(dagen < 0) : Tv(dagen)).FindAll(u => PastBij(u.Titel, wat) || PastBij(u.Zender, wat));
            // The cap of ten only applies to forward searches. With radio and dagen below 0
            // (listening back), every hit is returned and meer stays false.
            meer = lijst.Count > 10 && dagen >= 0;
            if (meer) lijst.RemoveRange(10, lijst.Count - 10);
            return lijst;
        }

        // ---------------------------------------------------------------- reminders

        private static List<string[]> Herinneringen()
        {
            // Rows with fewer than five fields are dropped, so r[0] to r[4] can be indexed without
            // checks.
            List<string[]> l = Hulpjes.LeesLijst(herinneringBestand).FindAll(r => r.Length >= 5);
            // An ordinal sort on "yyyy-MM-dd HH:mm" text gives time order, because the fields are
            // fixed width and go from largest to smallest.
            l.Sort((a, b) => string.CompareOrdinal(a[0], b[0]));
            return l;
        }

        private static DateTime Moment(string s)
        {
            DateTime d;
            // Text that does not parse gives DateTime.MinValue. In Controleer such a row counts as
            // due straight away.
            return DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm", Inv, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
        }

        private static string Regel(string[] r)
        {
            // TV rows show the programme's start from r[4] and its channel. Other rows show their
            // own reminder time from r[0].
            if (r[2] == "tv")
                return Engels.T(r[1] + " op " + r[3] + ", " + WanneerTekstVoor(Moment(r[4])) + " (tv)", r[1] + " on " + r[3] + ", " + WanneerTekstVoor(Moment(r[4])) + " (TV)");
            return WanneerTekstVoor(Moment(r[0])) + ": " + r[1];
        }

        public static bool BewaarHerinnering(DateTime moment, string tekst)
        {
            // A plain reminder leaves kind, channel and programme start empty, so Regel and
            // Controleer treat it as a non-TV row.
            return Bewaar(new[] { moment.ToString("yyyy-MM-dd HH:mm", Inv), tekst ?? "", "", "", "" });
        }

        private static bool Bewaar(string[] rij)
        {
            // The whole file is read, the row is appended and the file is rewritten. The sorting
            // happens again on the next read.
            lock (herinneringSlot)
            {
                List<string[]> l = Herinneringen();
                l.Add(rij);
                return Hulpjes.SchrijfLijst(herinneringBestand, l);
            }
        }

        /// <summary>
        /// When the programme is in the coming week's TV guide: a reminder five minutes before the first broadcast
        /// still to begin, and the confirmation back. Otherwise (or without a guide) null.
        /// </summary>
        public static string MaakHerinneringVoorProgramma(string naam)
        {
            // A name shorter than three characters after removing an article gives null, so very
            // short fragments are never looked up.
            string gezocht = ZonderLidwoord(naam);
            if (gezocht.Length < 3) return null;
            List<Uitzending> lijst;
            // Any guide failure is stored in laatsteFout and null is returned. Null is the same as
            // "not in the guide".
            try { lijst = Tv(8); }
            catch (Exception ex) { laatsteFout = "Gids: " + ex.Message; return null; }
            // Only broadcasts that have not started qualify, and the search term must be whole
            // words inside the title. "journaal" matches "Het journaal" but not "Jeugdjournaal".
            // Because the list is sorted by start, the earliest one wins.
            Uitzending u = lijst.Find(x => x.Begin > DateTime.Now && (" " + ZonderLidwoord(x.Titel) + " ").Contains(" " + gezocht + " "));
            if (u == null) return null;
            // The reminder fires five minutes before the start: a programme at 20:00 gives the
            // moment 19:55. Its start and channel are kept in the row for the spoken sentence.
            if (!Bewaar(new[] { u.Begin.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm", Inv), u.Titel, "tv", u.Zender, u.Begin.ToString("yyyy-MM-dd HH:mm", Inv) }))
                return Engels.T("Het lukte niet om de herinnering te bewaren.", "I couldn't save the reminder.");
            return Engels.T("Klaar! " + u.Titel + " is " + WanneerTekstVoor(u.Begin) + " op " + u.Zender + ". Ik herinner je er vijf minuten van tevoren aan. Dat werkt als Maatje aan staat.",
                "Done! " + u.Titel + " is on " + u.Zender + " " + WanneerTekstVoor(u.Begin) + ". I'll remind you five minutes before. This works while Maatje is running.");
        }

        /// <summary>As readable lines without a full stop, earliest first.</summary>
        public static List<string> KomendeHerinneringen()
        {
            // Uses the same order and the same line text as Regel, so VerwijderHerinnering
            // searches the text the user saw.
            var uit = new List<string>();
            foreach (string[] r in Herinneringen()) uit.Add(Regel(r));
            return uit;
        }

        /// <summary>The first whose line contains zoek; returns that line, or null.</summary>
        public static string VerwijderHerinnering(string zoek)
        {
            // The search is done on normalised text, against the normalised display line of each
            // reminder.
            string z = Hulpjes.Normaliseer(zoek);
            lock (herinneringSlot)
            {
                List<string[]> l = Herinneringen();
                // Only the first matching line is removed, in moment order. An empty search string
                // returns null before anything is removed.
                int i = l.FindIndex(r => Hulpjes.Normaliseer(Regel(r)).Contains(z));
                // Returns null both when nothing matches and when the search string is empty.
                if (i < 0 || z.Length == 0) return null;
                string regel = Regel(l[i]);
                l.RemoveAt(i);
                return Hulpjes.SchrijfLijst(herinneringBestand, l) ? regel : null;
            }
        }

        /// <summary>
        /// The reminders that are due, as a sentence to say, or null; they leave the list.
        /// Called by the main window's minute timer.
        /// </summary>
        public static string Controleer()
        {
            // One timestamp is used for both selecting and removing, so a row that becomes due
            // between those two steps is not dropped without being said.
            DateTime nu = DateTime.Now;
            var zinnen = new List<string>();
            lock (herinneringSlot)
            {
                List<string[]> l = Herinneringen();
                // Every row whose moment has passed is due, however long ago. A reminder missed
                // while the program was off is still said on the next check.
                List<string[]> nuAan = l.FindAll(r => Moment(r[0]) <= nu);
                if (nuAan.Count == 0) return null;
                foreach (string[] r in nuAan)
                {
                    if (r[2] == "tv")
                    {
                        DateTime begin = Moment(r[4]);
                        // The text depends on whether the start has passed. Fired at 19:55 for
                        // 20:00 it says "begint om 20:00". Fired late, after 20:00, it says "is
                        // begonnen".
                        zinnen.Add((begin > nu
                            ? Engels.T("Om " + TijdTekst(begin) + " uur begint " + r[1] + " op " + r[3] + ".", r[1] + " starts at " + TijdTekst(begin) + " on " + r[3] + ".")
                            : Engels.T(r[1] + " is om " + TijdTekst(begin) + " uur begonnen op " + r[3] + ".", r[1] + " started at " + TijdTekst(begin) + " on " + r[3] + "."))
                            + Engels.T(" Kijken? Zeg: kijk " + r[3] + ".", " Watch? Say: watch " + r[3] + "."));
                    }
                    else zinnen.Add(Engels.T("Herinnering: " + r[1] + ".", "Reminder: " + r[1] + "."));
                }
                // Due reminders are said once and then removed. The write result is not checked.
                l.RemoveAll(r => Moment(r[0]) <= nu);
                Hulpjes.SchrijfLijst(herinneringBestand, l);
            }
            return string.Join(" ", zinnen.ToArray());
        }

        // ---------------------------------------------------------------- self-test

        public static int Test(string uitvoer)
        {
            // Collects the result of each check in sb and counts failures in fouten. Everything is
            // passed to Hulpjes.TestEinde at the end.
            var sb = new StringBuilder();
            int fouten = 0;
            DateTime vandaag = DateTime.Today;
            // Turns a local time into epoch seconds, the reverse of Unix, so the test JSON
            // round-trips to the same clock times.
            Func<DateTime, long> unix = d => (long)(d.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

            // A day of NPO 3 as guide-channel gives it, out of order
            string json = "[{\"guid\":\"b\",\"title\":\"Het Sinterklaasjournaal\",\"synopsis\":\"Sint\",\"programStart\":" + unix(vandaag.AddHours(17.75)) + ",\"programEnd\":" + unix(vandaag.AddHours(18)) + "},"
                + "{\"guid\":\"a\",\"title\":\"De intocht van Sinterklaas\",\"programStart\":" + unix(vandaag.AddHours(12)) + ",\"programEnd\":" + unix(vandaag.AddHours(14)) + "},"
                + "{\"guid\":\"c\",\"mainTitle\":\"Jeugdjournaal\",\"programStart\":" + unix(vandaag.AddHours(18)) + ",\"programEnd\":" + unix(vandaag.AddHours(18.25)) + "},"
                + "{\"guid\":\"d\",\"title\":\"Sinterklaasjournaal: Extra\",\"programStart\":" + unix(vandaag.AddHours(18.25)) + ",\"programEnd\":" + unix(vandaag.AddHours(19)) + "},"
                + "{\"guid\":\"e\",\"title\":\"\",\"programStart\":" + unix(vandaag.AddHours(19)) + "}]";
            // Five items are given. The one with an empty title and no end is skipped, which
            // leaves 4, with the 12:00 item first after sorting and "Jeugdjournaal" read from
            // mainTitle.
            List<Uitzending> dag = LeesTv(json, "NPO 3", "x");
            Mail.Controleer(sb, ref fouten, "tv-gids lezen: aantal", dag.Count.ToString(), "4");
            Mail.Controleer(sb, ref fouten, "tv-gids lezen: op begintijd", dag.Count > 0 ? dag[0].Titel + " " + dag[0].Begin.ToString("HH:mm") : "", "De intocht van Sinterklaas 12:00");
            Mail.Controleer(sb, ref fouten, "tv-gids lezen: mainTitle", dag.Count > 2 ? dag[2].Titel : "", "Jeugdjournaal");
            Mail.Controleer(sb, ref fouten, "zendernaam", ZenderNaam("NPO1") + "|" + ZenderNaam("NPO2 Extra"), "NPO 1|NPO 2 Extra");

            List<Uitzending> radio = LeesRadio("{\"data\":[{\"startdatetime\":\"" + vandaag.AddHours(14).ToString("yyyy-MM-dd'T'HH:mm:ss") + "\",\"stopdatetime\":\""
                + vandaag.AddHours(19).ToString("yyyy-MM-dd'T'HH:mm:ss") + "\",\"title\":\"Eva\",\"presenters\":\"Eva Koreman\"}]}", "NPO 3FM", "https://www.npo3fm.nl/api/broadcasts");
            Mail.Controleer(sb, ref fouten, "radiogids lezen", radio.Count == 1 ? radio[0].Titel + ", " + radio[0].Presentator + ", " + radio[0].Eind.ToString("HH:mm") + ", " + radio[0].Radio : "", "Eva, Eva Koreman, 19:00, True");

            // What is on now stays in, what is over doesn't
            List<Uitzending> komend = Komend(dag, vandaag.AddHours(17.9));
            // At 17:54 the Sinterklaasjournaal (17:45 to 18:00) is still running and comes first.
            // The 12:00 to 14:00 item is over, so 3 remain.
            Mail.Controleer(sb, ref fouten, "lopende uitzending telt mee", komend.Count > 0 ? komend[0].Titel : "", "Het Sinterklaasjournaal");
            Mail.Controleer(sb, ref fouten, "voorbije valt af", komend.Count.ToString(), "3");

            Mail.Controleer(sb, ref fouten, "precies zoeken", dag.FindAll(u => IsPrecies(u.Titel, "het sinterklaasjournaal")).Count.ToString(), "1");
            Mail.Controleer(sb, ref fouten, "los zoeken: intocht sinterklaas", dag.FindAll(u => PastBij(u.Titel, "intocht sinterklaas")).Count.ToString(), "1");
            // "het journaal" drops "het" and then needs a word starting with "journaal".
            // "Jeugdjournaal" has no such word, so the count is 0.
            Mail.Controleer(sb, ref fouten, "los zoeken: journaal niet in Jeugdjournaal", dag.FindAll(u => PastBij(u.Titel, "het journaal")).Count.ToString(), "0");
            Mail.Controleer(sb, ref fouten, "los zoeken: sinterklaasjournaal", dag.FindAll(u => PastBij(u.Titel, "sinterklaasjournaal")).Count.ToString(), "2");
            Mail.Controleer(sb, ref fouten, "zin: wanneer is het journaal op tv", Wanneer.Match("wanneer is het journaal op tv").Groups[1].Value, "het journaal");
            Mail.Controleer(sb, ref fouten, "zin: op welke zender is boer zoekt vrouw", Wanneer.Match("op welke zender is boer zoekt vrouw").Groups[1].Value, "boer zoekt vrouw");

            // The reminders, in a file of their own so the user's stay
            string echt = herinneringBestand;
            // The reminder checks write to a separate file name, so the user's own reminders are
            // never read, changed or deleted. The finally block removes the test file and restores
            // the real name even if a check throws.
            herinneringBestand = "gidsherinneringen-zelftest.txt";
            try
            {
                File.Delete(Path.Combine(Hulpjes.MaatjeMap(), herinneringBestand));
                BewaarHerinnering(DateTime.Now.AddDays(1), "de tandarts");
                Bewaar(new[] { DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm", Inv), "Journaal", "tv", "NPO 1", DateTime.Now.AddMinutes(4).ToString("yyyy-MM-dd HH:mm", Inv) });
                Mail.Controleer(sb, ref fouten, "herinneringen: aantal", KomendeHerinneringen().Count.ToString(), "2");
                Mail.Controleer(sb, ref fouten, "herinneringen: eerste regel", KomendeHerinneringen()[0], Engels.T("Journaal op NPO 1, ", "Journaal on NPO 1, ") + WanneerTekstVoor(Moment(DateTime.Now.AddMinutes(4).ToString("yyyy-MM-dd HH:mm", Inv))) + Engels.T(" (tv)", " (TV)"));
                string zeg = Controleer();
                Mail.Controleer(sb, ref fouten, "herinnering aan de beurt", zeg != null && zeg.Contains("Journaal") ? "ja" : "nee: " + zeg, "ja");
                Mail.Controleer(sb, ref fouten, "gezegde herinnering weg", KomendeHerinneringen().Count.ToString(), "1");
                Mail.Controleer(sb, ref fouten, "niets meer aan de beurt", Controleer() ?? "null", "null");
                Mail.Controleer(sb, ref fouten, "verwijderen", VerwijderHerinnering("tandarts") != null && KomendeHerinneringen().Count == 0 ? "weg" : "niet weg", "weg");
                Mail.Controleer(sb, ref fouten, "verwijderen van wat er niet is", VerwijderHerinnering("tandarts") ?? "null", "null");
            }
            finally
            {
                // The cleanup ignores a failing delete, so that restoring herinneringBestand on
                // the next line always happens.
                try { File.Delete(Path.Combine(Hulpjes.MaatjeMap(), herinneringBestand)); } catch { }
                herinneringBestand = echt;
            }

            // For information: the real guide (not a failure, since there isn't always internet)
            try { int tv = Tv(1).Count, op = RadioGids(false).Count; sb.Append("Gids nu: ").Append(tv).Append(" tv-uitzendingen, ").Append(op).Append(" op de radio.\r\n"); }
            catch (Exception ex) { sb.Append("Gids nu: niet te halen (").Append(ex.Message).Append(").\r\n"); }

            // The Sinterklaasjournaal's own self-test (G23); each FOUT in it counts as a failure
            string sint = Sinterklaas.Test();
            // The G23 self-test reports failures as the text FOUT. Each occurrence adds one to the
            // failure count.
            fouten += Regex.Matches(sint, "FOUT").Count;
            sb.Append(sint);

            return Hulpjes.TestEinde(sb, fouten, uitvoer);
        }
    }
}
