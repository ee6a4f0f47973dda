/*
 * Answers football questions about the Dutch Eredivisie by fetching JSON from TheSportsDB and
 * turning it into one spoken or written reply. Herken decides whether a question belongs here. Doe
 * finds the club, falling back to a spelling-tolerant match, and picks the kind of question
 * through SoortVraag. It then hands Tekst to Gids.Opzoeken, which fetches the matching endpoint
 * and formats the reply. Wedstrijden turns every match list into local-time Wedstrijd objects
 * sorted from earliest to latest, and the formatters depend on that order. Test checks
 * recognition, date arithmetic and parsing against fixed sentences and sample answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// Football (I28): the Eredivisie table, a club's last result and next match, and the matches of today
    /// and this weekend. The data comes from TheSportsDB (free key 3).
    /// </summary>
    internal static class Voetbal
    {
        const string Groep = "Internet en verbindingen";
        const string Api = "https://www.thesportsdb.com/api/v1/json/3/";
        /// <summary>
        /// Used both in the id-based endpoints and, alongside CompetitieNaam, to keep the day
        /// lookups to this league.
        /// </summary>
        const string Competitie = "4337";                 // the Eredivisie at TheSportsDB
        const string CompetitieNaam = "Dutch_Eredivisie";

        // Clubs: how Maatje names them, and the words that identify them (also in TheSportsDB's names).
        static readonly string[,] Clubs =
        {
            { "Ajax", "ajax" }, { "PSV", "psv" }, { "Feyenoord", "feyenoord" }, { "AZ", "az;alkmaar" },
            { "FC Twente", "twente" }, { "FC Utrecht", "utrecht" }, { "Sparta", "sparta" }, { "Go Ahead Eagles", "go ahead;eagles" },
            { "Heerenveen", "heerenveen" }, { "NEC", "nec;nijmegen" }, { "FC Groningen", "groningen" }, { "Fortuna Sittard", "fortuna;sittard" },
            { "Heracles", "heracles;almelo" }, { "PEC Zwolle", "zwolle;pec" }, { "NAC", "nac;breda" }, { "Willem II", "willem ii;willem 2;tilburg" },
            { "RKC", "rkc;waalwijk" }, { "Almere City", "almere" }, { "Excelsior", "excelsior" }, { "Telstar", "telstar" },
            { "FC Volendam", "volendam" }, { "Vitesse", "vitesse" }
        };

        // Words of the question itself: never taken for a misspelled club.
        static readonly string[] Vraagwoorden = { "stand", "staat", "uitslag", "uitslagen", "wanneer", "speelt", "spelen", "gespeeld", "wedstrijd",
            "wedstrijden", "vandaag", "weekend", "voetbal", "eredivisie", "volgende", "laatste", "tegen", "welke", "gewonnen", "verloren", "score" };

        /// <summary>
        /// Chosen by SoortVraag; each value maps to one TheSportsDB endpoint in Tekst.
        /// </summary>
        enum Soort { Stand, Uitslag, Volgende, Vandaag, Weekend }

        class Wedstrijd
        {
            public string Thuis = "", Uit = "";
            /// <summary>
            /// -1 means no score: a match that hasn't been played, or whose score field isn't a
            /// number.
            /// </summary>
            public int ThuisGoals = -1, UitGoals = -1;
            public DateTime Tijd;
            public bool Gespeeld { get { return ThuisGoals >= 0 && UitGoals >= 0; } }
        }

        public static void Registreer()
        {
            Functies.Speciaal("I28", Groep, "Voetbal: stand, uitslagen en wedstrijden",
                "stand eredivisie, uitslag Ajax, wanneer speelt Feyenoord, welke wedstrijden zijn er vandaag, voetbal dit weekend",
                4, Herken, Doe);
        }

        static bool Herken(Vraag v)
        {
            // Ruled out first, so "zoek podcasts over voetbal" is not claimed even though it
            // contains "voetbal".
            if (Regex.IsMatch(v.T + " " + v.Engels, @"\bpodcasts?\b")) return false;
            if (Regex.IsMatch(v.T, @"\bvoetbal\w*|\beredivisie\b") || Regex.IsMatch(v.Engels, @"\bfootball\b|\bsoccer\b|\beredivisie\b|\bstandings\b")) return true;
            // "wedstrijden" alone is too general; it only counts together with a day word.
            if (Regex.IsMatch(v.T, @"\bwedstrijden\b") && Regex.IsMatch(v.T, @"\bvandaag\b|\bweekend\b")) return true;
            // A club name alone is not enough; it also needs a football word, so "hoe staat het
            // weer in utrecht" isn't taken (Club already drops "in utrecht").
            return Club(v.T) != null && Regex.IsMatch(v.T + " " + v.Engels, @"\b(?:uitslag\w*|stand|staat|speelt|spelen|gespeeld|wedstrijd\w*|gewonnen|verloren|score|result|play|match|table)\b");
        }

        /// <summary>The club named (also with a small typo), or null.</summary>
        static string Club(string tekst)
        {
            // A word after "in", "naar" and the like is a town, not a club: "hoe staat het weer in utrecht".
            string t = " " + Regex.Replace(Hulpjes.Normaliseer(tekst), @"\b(?:in|naar|bij|rond|uit|to|near|around)\s+\S+", "") + " ";
            // Exact pass over all clubs first, so an exact word always beats a near miss for
            // another club; with several exact hits the earliest club in Clubs wins.
            for (int i = 0; i < Clubs.GetLength(0); i++)
                foreach (string w in Clubs[i, 1].Split(';'))
                    if (t.Contains(" " + w + " ")) return Clubs[i, 0];
            foreach (string woord in t.Trim().Split(' '))
            {
                // Short words and question words are skipped so that "stand" or "speelt" never
                // passes for a misspelled club.
                if (woord.Length < 4 || Array.IndexOf(Vraagwoorden, woord) >= 0) continue;
                // Only single-word keys of four letters or more are matched loosely: up to one
                // edit for words of at most six letters, two for longer ones. "fayenord" is two
                // edits from "feyenoord", so it gives Feyenoord; "psv" or "go ahead" must be typed
                // exactly.
                for (int i = 0; i < Clubs.GetLength(0); i++)
                    foreach (string w in Clubs[i, 1].Split(';'))
                        if (w.Length >= 4 && !w.Contains(" ") && Hulpjes.Afstand(woord, w, woord.Length <= 6 ? 1 : 2) <= (woord.Length <= 6 ? 1 : 2)) return Clubs[i, 0];
            }
            return null;
        }

        static Soort SoortVraag(Vraag v, string club)
        {
            string t = v.T + " " + v.Engels;
            // The checks run in order and the first hit wins: "welke wedstrijden zijn er vandaag"
            // is Vandaag, "hoe staat psv ervoor" is Stand, "wanneer speelt Feyenoord" is Volgende.
            if (Regex.IsMatch(t, @"\bweekend\b")) return Soort.Weekend;
            if (Regex.IsMatch(t, @"\bvandaag\b|\btoday\b")) return Soort.Vandaag;
            if (Regex.IsMatch(t, @"\bstand\b|\branglijst\b|\bklassement\b|\bstaat\b|\btable\b|\bstandings\b")) return Soort.Stand;
            if (Regex.IsMatch(t, @"\bwanneer\b|\bvolgende\b|\btegen wie\b|\bwhen\b|\bnext\b")) return Soort.Volgende;
            // A named club with no other cue means its last result; no cue at all means the table.
            if (club != null || Regex.IsMatch(t, @"\buitslag\w*|\bresults?\b")) return Soort.Uitslag;
            return Soort.Stand;
        }

        static Antwoord Doe(Vraag v)
        {
            // The Dutch text is tried first, then the English translation.
            string club = Club(v.T) ?? Club(v.Engels);
            // A club Maatje doesn't know ("voetbal uitslag Barcelona") gets the answer for a club outside the table.
            Match onbekend = Regex.Match(v.Ruw, @"\b(?i:uitslag\w*|stand|speelt|van|results?|standings|of)\s+(\p{Lu}\w+)\W*$");
            // The pattern asks for a capitalised word at the end of the raw text, right after a
            // keyword, so "voetbal uitslag Barcelona" is answered here without a request. A
            // capitalised question word such as "Eredivisie" is let through.
            if (club == null && onbekend.Success && Array.IndexOf(Vraagwoorden, onbekend.Groups[1].Value.ToLowerInvariant()) < 0)
                return Antwoord.Info(Engels.T(onbekend.Groups[1].Value + " staat niet in de stand van de eredivisie.", onbekend.Groups[1].Value + " isn't in the Eredivisie table."));
            Soort soort = SoortVraag(v, club);
            // VolgendeTekst needs a club, so a "when" question without one is answered with a
            // request for it.
            if (soort == Soort.Volgende && club == null)
                return Antwoord.Info(Engels.T("Van welke club? Zeg bijvoorbeeld: wanneer speelt Feyenoord.", "Which club? Say, for example: when does Feyenoord play."));
            // The lookup text is built lazily; Tekst is only called through Gids.Opzoeken.
            return Gids.Opzoeken(Engels.T("Ik zoek het voetbal op.", "Looking up the football."), () => Tekst(soort, club));
        }

        static string Tekst(Soort soort, string club)
        {
            // Any failure while fetching or reading, of any kind, becomes the same "is there
            // internet" reply.
            try
            {
                switch (soort)
                {
                    // The table endpoint needs the season; past and next events are fetched for
                    // the whole league and filtered by club afterwards.
                    case Soort.Stand: return StandTekst(Gids.Json(Gids.Haal(Api + "lookuptable.php?l=" + Competitie + "&s=" + Seizoen(DateTime.Today))), club);
                    case Soort.Uitslag: return UitslagTekst(Wedstrijden(Gids.Json(Gids.Haal(Api + "eventspastleague.php?id=" + Competitie))), club);
                    case Soort.Volgende: return VolgendeTekst(Wedstrijden(Gids.Json(Gids.Haal(Api + "eventsnextleague.php?id=" + Competitie))), club);
                    case Soort.Vandaag: return DagenTekst(new DateTime[] { DateTime.Today }, club);
                    default: return DagenTekst(Weekend(DateTime.Today), club);
                }
            }
            catch { return Engels.T("Het lukte niet om het voetbal op te halen. Is er internet?", "I couldn't get the football results. Is there internet?"); }
        }

        /// <summary>The Eredivisie season, such as 2025-2026: a new season starts in July.</summary>
        static string Seizoen(DateTime d)
        {
            // July starts a new season: 1 March 2026 gives 2025-2026 and 1 July 2026 gives
            // 2026-2027.
            int begin = d.Month >= 7 ? d.Year : d.Year - 1;
            return begin + "-" + (begin + 1);
        }

        /// <summary>Friday to Sunday of this weekend (or of the coming one, from Monday to Thursday).</summary>
        static DateTime[] Weekend(DateTime vandaag)
        {
            // Days to the next Friday: Wednesday gives (5 - 3 + 7) % 7 = 2 and Friday gives 0.
            // Saturday and Sunday would land on next week's Friday, so they are set back by hand
            // to this week's.
            int totVrijdag = ((int)DayOfWeek.Friday - (int)vandaag.DayOfWeek + 7) % 7;
            if (vandaag.DayOfWeek == DayOfWeek.Saturday) totVrijdag = -1;
            if (vandaag.DayOfWeek == DayOfWeek.Sunday) totVrijdag = -2;
            DateTime vrijdag = vandaag.AddDays(totVrijdag);
            // Wednesday 7 January 2026 and Sunday 11 January 2026 both give Friday 9, Saturday 10
            // and Sunday 11 January.
            return new DateTime[] { vrijdag, vrijdag.AddDays(1), vrijdag.AddDays(2) };
        }

        // ---------------------------------------------------------------- reading TheSportsDB's answers

        static List<Wedstrijd> Wedstrijden(object json)
        {
            var lijst = new List<Wedstrijd>();
            foreach (object e in Gids.Rij(json, "events"))
            {
                var w = new Wedstrijd { Thuis = Gids.Tekst(e, "strHomeTeam"), Uit = Gids.Tekst(e, "strAwayTeam") };
                int g;
                // A score that isn't a number leaves -1, so the match counts as not played.
                if (int.TryParse(Gids.Tekst(e, "intHomeScore"), out g)) w.ThuisGoals = g;
                if (int.TryParse(Gids.Tekst(e, "intAwayScore"), out g)) w.UitGoals = g;
                // TheSportsDB's times are in UTC.
                DateTime d;
                string tijd = Gids.Tekst(e, "strTime");
                // Only hours and minutes are used ("19:00:00" becomes "19:00"), and a missing or
                // short time becomes midnight. An event whose date doesn't parse is left out
                // altogether.
                if (!DateTime.TryParseExact(Gids.Tekst(e, "dateEvent") + " " + (tijd.Length >= 5 ? tijd.Substring(0, 5) : "00:00"), "yyyy-MM-dd HH:mm",
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out d)) continue;
                // Parsed as UTC and then moved to this computer's time zone, so day comparisons
                // and spoken times are local.
                w.Tijd = d.ToLocalTime();
                lijst.Add(w);
            }
            // UitslagTekst takes the last item as the latest result and VolgendeTekst the first as
            // the next match, so they rely on this sort.
            lijst.Sort((a, b) => a.Tijd.CompareTo(b.Tijd));
            return lijst;
        }

        // Does a TheSportsDB team name ("PSV Eindhoven") belong to the club ("PSV")?
        static bool Van(string ploeg, string club)
        {
            // Runs the API's team name through the same club matching; a null club accepts every
            // team, which is how the formatters show all matches.
            return club == null || Club(ploeg) == club;
        }

        static string WedstrijdTekst(Wedstrijd w)
        {
            // A played match shows its score; an unplayed one shows when it will be played.
            return w.Gespeeld ? w.Thuis + " - " + w.Uit + " " + w.ThuisGoals + "-" + w.UitGoals
                              : w.Thuis + " - " + w.Uit + ", " + Gids.WanneerTekstVoor(w.Tijd);
        }

        static string StandTekst(object json, string club)
        {
            object[] tabel = Gids.Rij(json, "table");
            // An empty or missing table gives a "not found" reply instead of an error.
            if (tabel.Length == 0) return Engels.T("Ik vond geen stand van de eredivisie.", "I couldn't find the Eredivisie table.");
            var sb = new StringBuilder();
            if (club != null)
            {
                // The first row whose team name resolves to the club; a club outside this season's
                // table gets its own reply.
                object rij = Array.Find(tabel, r => Van(Gids.Tekst(r, "strTeam"), club));
                if (rij == null) return Engels.T(club + " staat niet in de stand van de eredivisie.", club + " isn't in the Eredivisie table.");
                string plek = Gids.Tekst(rij, "intRank"), punten = Gids.Tekst(rij, "intPoints"), gespeeld = Gids.Tekst(rij, "intPlayed");
                sb.Append(Engels.T(club + " staat " + plek + "e in de eredivisie, met " + punten + " punten uit " + gespeeld + " wedstrijden.",
                                   club + " is number " + plek + " in the Eredivisie, with " + punten + " points from " + gespeeld + " matches."));
                // The comparison uses the rank text, and tabel[0] is taken as the leader, so the
                // table is expected in rank order.
                if (plek != "1")
                    sb.Append(Engels.T(" Bovenaan staat " + Gids.Tekst(tabel[0], "strTeam") + " met " + Gids.Tekst(tabel[0], "intPoints") + " punten.",
                                       " At the top: " + Gids.Tekst(tabel[0], "strTeam") + " with " + Gids.Tekst(tabel[0], "intPoints") + " points."));
                return sb.ToString();
            }
            sb.Append(Engels.T("De stand in de eredivisie:", "The Eredivisie table:"));
            // Without a club only the top five are read out, followed by a hint to ask about a
            // single club.
            for (int i = 0; i < tabel.Length && i < 5; i++)
                sb.Append("\r\n").Append(Gids.Tekst(tabel[i], "intRank")).Append(". ").Append(Gids.Tekst(tabel[i], "strTeam"))
                  .Append(Engels.T(", " + Gids.Tekst(tabel[i], "intPoints") + " punten (" + Gids.Tekst(tabel[i], "intPlayed") + " gespeeld)",
                                   ", " + Gids.Tekst(tabel[i], "intPoints") + " points (" + Gids.Tekst(tabel[i], "intPlayed") + " played)"));
            sb.Append("\r\n").Append(Engels.T("Waar staat je club? Vraag bijvoorbeeld: stand Ajax.", "Where is your club? Ask, for example: Ajax standings."));
            return sb.ToString();
        }

        static string UitslagTekst(List<Wedstrijd> lijst, string club)
        {
            // With a null club every played match is kept, because Van accepts everything.
            List<Wedstrijd> gespeeld = lijst.FindAll(w => w.Gespeeld && (Van(w.Thuis, club) || Van(w.Uit, club)));
            if (gespeeld.Count == 0)
                return club == null ? Engels.T("Ik vond geen uitslagen van de eredivisie.", "I couldn't find any Eredivisie results.")
                                    : Engels.T("Ik vond geen recente uitslag van " + club + ".", "I couldn't find a recent result for " + club + ".");
            if (club != null)
            {
                // The list is sorted by time, so the last played match is the club's most recent
                // one.
                Wedstrijd w = gespeeld[gespeeld.Count - 1];
                return Engels.T("De laatste wedstrijd van " + club + ": " + WedstrijdTekst(w) + ", " + DagTekst(w.Tijd) + ".",
                                club + "'s last match: " + WedstrijdTekst(w) + ", " + DagTekst(w.Tijd) + ".");
            }
            var sb = new StringBuilder(Engels.T("De laatste uitslagen in de eredivisie:", "The latest Eredivisie results:"));
            // At most the nine latest, in order: with 12 results, indexes 3 to 11.
            for (int i = Math.Max(0, gespeeld.Count - 9); i < gespeeld.Count; i++) sb.Append("\r\n- ").Append(WedstrijdTekst(gespeeld[i])).Append(" (").Append(DagTekst(gespeeld[i].Tijd)).Append(")");
            return sb.ToString();
        }

        static string VolgendeTekst(List<Wedstrijd> lijst, string club)
        {
            // Only reached with a club (Doe makes sure of that). A match that started less than
            // two hours ago still counts as next, so a game in progress is found. The first hit is
            // the earliest one.
            Wedstrijd w = lijst.Find(x => !x.Gespeeld && x.Tijd > DateTime.Now.AddHours(-2) && (Van(x.Thuis, club) || Van(x.Uit, club)));
            if (w == null) return Engels.T("Ik vond geen volgende wedstrijd van " + club + ".", "I couldn't find " + club + "'s next match.");
            bool thuis = Van(w.Thuis, club);
            string tegen = thuis ? w.Uit : w.Thuis;
            // The English sentence puts the time last, after the opponent.
            return Engels.T(club + " speelt " + Gids.WanneerTekstVoor(w.Tijd) + (thuis ? " thuis" : " uit") + " tegen " + tegen + ".",
                            club + " plays " + (thuis ? "at home" : "away") + " against " + tegen + " " + Gids.WanneerTekstVoor(w.Tijd) + ".");
        }

        // The matches of a few days: one request per day.
        static string DagenTekst(DateTime[] dagen, string club)
        {
            var alle = new List<Wedstrijd>();
            // One request per day: a weekend costs three.
            foreach (DateTime d in dagen)
                alle.AddRange(Wedstrijden(Gids.Json(Gids.Haal(Api + "eventsday.php?d=" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&l=" + CompetitieNaam))));
            alle = alle.FindAll(w => Van(w.Thuis, club) || Van(w.Uit, club));
            // A single day can only come from a "today" question, which sets the wording.
            bool vandaag = dagen.Length == 1;
            if (alle.Count == 0)
                return vandaag ? Engels.T("Vandaag is er geen eredivisie" + (club == null ? "." : " met " + club + "."), "There's no Eredivisie match today" + (club == null ? "." : " with " + club + "."))
                               : Engels.T("Dit weekend is er geen eredivisie" + (club == null ? "." : " met " + club + "."), "There's no Eredivisie match this weekend" + (club == null ? "." : " with " + club + "."));
            var sb = new StringBuilder(vandaag ? Engels.T("Vandaag in de eredivisie:", "Today in the Eredivisie:") : Engels.T("Dit weekend in de eredivisie:", "This weekend in the Eredivisie:"));
            // On a weekend list, played matches also get their day, since they may have been on
            // Friday or Saturday.
            foreach (Wedstrijd w in alle) sb.Append("\r\n- ").Append(WedstrijdTekst(w)).Append(w.Gespeeld && !vandaag ? " (" + DagTekst(w.Tijd) + ")" : "");
            return sb.ToString();
        }

        // "zaterdag 12 oktober" / "Saturday, October 12"; today and yesterday by name.
        static string DagTekst(DateTime t)
        {
            // Counted in calendar days, so a match late last night is "gisteren"; tomorrow and
            // other days are given as a date.
            int dagen = (t.Date - DateTime.Today).Days;
            if (dagen == 0) return Engels.T("vandaag", "today");
            if (dagen == -1) return Engels.T("gisteren", "yesterday");
            return Engels.Aan ? t.ToString("dddd, MMMM d", Engels.EN) : t.ToString("dddd d MMMM", new CultureInfo("nl-NL"));
        }

        // ---------------------------------------------------------------- self-test

        public static int Test(string uitvoer)
        {
            StringBuilder sb = new StringBuilder();
            int fouten = 0;
            // Each row holds the sentence, whether it should be recognised, the expected club and
            // the expected kind of question.
            string[,] zinnen =
            {
                { "stand eredivisie", "ja", "", "Stand" }, { "uitslag Ajax", "ja", "Ajax", "Uitslag" }, { "wanneer speelt Feyenoord", "ja", "Feyenoord", "Volgende" },
                { "welke wedstrijden zijn er vandaag", "ja", "", "Vandaag" }, { "voetbal dit weekend", "ja", "", "Weekend" },
                { "hoe staat psv ervoor", "ja", "PSV", "Stand" }, { "uitslag fayenord", "ja", "Feyenoord", "Uitslag" }, { "wanneer speelt go ahead eagles", "ja", "Go Ahead Eagles", "Volgende" },
                { "zoek podcasts over voetbal", "nee", "", "" }, { "speel radio 2 af", "nee", "", "" }
            };
            for (int i = 0; i < zinnen.GetLength(0); i++)
            {
                Vraag v = new Vraag(zinnen[i, 0]);
                bool h = Herken(v);
                Mail.Controleer(sb, ref fouten, "herkend \"" + zinnen[i, 0] + "\"", h ? "ja" : "nee", zinnen[i, 1]);
                // Club and kind are only checked for recognised sentences, since unrecognised ones
                // never get that far.
                if (!h) continue;
                string club = Club(v.T);
                Mail.Controleer(sb, ref fouten, "club in \"" + zinnen[i, 0] + "\"", club ?? "", zinnen[i, 2]);
                Mail.Controleer(sb, ref fouten, "soort vraag \"" + zinnen[i, 0] + "\"", SoortVraag(v, club).ToString(), zinnen[i, 3]);
            }
            Mail.Controleer(sb, ref fouten, "PSV Eindhoven hoort bij PSV", Van("PSV Eindhoven", "PSV") ? "ja" : "nee", "ja");
            Mail.Controleer(sb, ref fouten, "seizoen op 1 maart 2026", Seizoen(new DateTime(2026, 3, 1)), "2025-2026");
            // A midweek day and a Sunday must both land on the same Friday.
            Mail.Controleer(sb, ref fouten, "weekend vanaf woensdag 7 januari 2026", Weekend(new DateTime(2026, 1, 7))[0].ToString("yyyy-MM-dd"), "2026-01-09");
            Mail.Controleer(sb, ref fouten, "weekend op zondag 11 januari 2026", Weekend(new DateTime(2026, 1, 11))[0].ToString("yyyy-MM-dd"), "2026-01-09");

            // An answer as TheSportsDB gives it (times in UTC).
            List<Wedstrijd> w = Wedstrijden(Gids.Json("{\"events\":[{\"strHomeTeam\":\"Ajax\",\"strAwayTeam\":\"PSV Eindhoven\",\"intHomeScore\":\"2\",\"intAwayScore\":\"1\",\"dateEvent\":\"2026-01-10\",\"strTime\":\"19:00:00\"},"
                + "{\"strHomeTeam\":\"Feyenoord\",\"strAwayTeam\":\"AZ Alkmaar\",\"intHomeScore\":null,\"intAwayScore\":null,\"dateEvent\":\"2026-01-09\",\"strTime\":\"18:45:00\"}]}"));
            Mail.Controleer(sb, ref fouten, "wedstrijden gelezen", w.Count.ToString(), "2");
            if (w.Count == 2)
            {
                Mail.Controleer(sb, ref fouten, "vroegste eerst", w[0].Thuis, "Feyenoord");
                Mail.Controleer(sb, ref fouten, "nog niet gespeeld", w[0].Gespeeld ? "ja" : "nee", "nee");
                Mail.Controleer(sb, ref fouten, "uitslag", w[1].Thuis + " - " + w[1].Uit + " " + w[1].ThuisGoals + "-" + w[1].UitGoals, "Ajax - PSV Eindhoven 2-1");
                // Converted back to UTC, so the check holds in any time zone of the test computer.
                Mail.Controleer(sb, ref fouten, "tijd uit UTC", w[1].Tijd.ToUniversalTime().ToString("yyyy-MM-dd HH:mm"), "2026-01-10 19:00");
            }
            // Feyenoord is second here, so the reply should give its place and also name the
            // leader.
            string stand = StandTekst(Gids.Json("{\"table\":[{\"intRank\":\"1\",\"strTeam\":\"PSV Eindhoven\",\"intPoints\":\"40\",\"intPlayed\":\"16\"},{\"intRank\":\"2\",\"strTeam\":\"Feyenoord\",\"intPoints\":\"35\",\"intPlayed\":\"16\"}]}"), "Feyenoord");
            Mail.Controleer(sb, ref fouten, "stand van een club", stand.StartsWith(Engels.T("Feyenoord staat 2e", "Feyenoord is number 2")) ? "ja" : "nee", "ja");

            // The number of failed checks is the result; Hulpjes.TestEinde also receives the
            // report and the output path.
            return Hulpjes.TestEinde(sb, fouten, uitvoer);
        }

    }
}
