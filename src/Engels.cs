/*
 * Picks Dutch or English for interface text from the "taal" setting, and rewrites English user
 * input into the Dutch command phrasing. NaarNederlands tries four stages in order and returns the
 * first hit: a recurring-reminder pattern, the Zinnen phrase table, VanVoorbeeld, and finally
 * word-by-word replacement from Woorden. IsJa and IsNee recognise English yes/no answers after
 * normalising them. Rewrite rules are added to regels through the V overloads in call order, so
 * regels must exist before V is called.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldeRel {
    internal static partial class Engels {
        /// <summary>Engels of Nederlands volgens de instelling "taal" (auto/nl/en);
        /// "auto" pakt de Windows-taal van het moment.</summary>
        public static bool Aan {
            // The setting is read on every access, so a change takes effect at once. Any value
            // other than "en" or "nl", including the default "auto", falls back to the current UI
            // language.
            get {
                string t = Hulpjes.Instelling("taal", "auto");
                if (t == "en") return true;
                if (t == "nl") return false;
                return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en";
            }
        }

        public static string T(string nl, string en) { return Aan ? en : nl; }

        /// <summary>
        /// Zet Engelse invoer om naar de Nederlandse opdracht: eerst herhalende herinneringen,
        /// dan de vaste zinnen, dan de voorbeelden en tot slot losse woorden.
        /// Zonder match komt de invoer met alleen de losse woorden vertaald terug.
        /// </summary>
        public static string NaarNederlands(string invoer) {
            if (string.IsNullOrEmpty(invoer)) return invoer;
            string e = invoer.Trim();

            Match mElke = Regex.Match(e, @"^remind me every (day|weekday|weekend|monday|tuesday|wednesday|thursday|friday|saturday|sunday) at (\d{1,2})(?::(\d{2}))?\s*(am|pm|a\.m\.|p\.m\.)?\s+(?:to|about|that|of)\s+(.+?)\.?$", RegexOptions.IgnoreCase);
            if (mElke.Success) {
                // Converts to a 24-hour clock. Example: "remind me every monday at 7:30 pm to
                // call" gives uur 19 and "herinner me elke maandag om 19:30 aan call". "12 am"
                // becomes 0 and "12 pm" stays 12.
                int uur = int.Parse(mElke.Groups[2].Value);
                string ampm = mElke.Groups[4].Value.ToLowerInvariant().Replace(".", "");
                if (ampm == "pm" && uur < 12) uur += 12;
                if (ampm == "am" && uur == 12) uur = 0;
                string dag = mElke.Groups[1].Value.ToLowerInvariant();
                string[,] dagNl = { { "day", "dag" }, { "weekday", "werkdag" }, { "weekend", "weekend" }, { "monday", "maandag" },
                    { "tuesday", "dinsdag" }, { "wednesday", "woensdag" }, { "thursday", "donderdag" }, { "friday", "vrijdag" },
                    { "saturday", "zaterdag" }, { "sunday", "zondag" } };
                // The day is lowercased first because the pattern ignores case while this lookup
                // is exact.
                for (int ii = 0; ii < dagNl.GetLength(0); ii++) if (dagNl[ii, 0] == dag) dag = dagNl[ii, 1];
                // Without minutes the hour is followed by " uur", as in "om 7 uur".
                return "herinner me " + (dag == "weekend" ? "elk weekend" : "elke " + dag) + " om " + uur + (mElke.Groups[3].Success ? ":" + mElke.Groups[3].Value : " uur") + " aan " + mElke.Groups[5].Value;
            }

            for (int i = 0; i < Zinnen.GetLength(0); i++) {
                // Each Zinnen pattern is wrapped to allow polite prefixes, a trailing "please" and
                // final punctuation. The first matching row wins, so row order decides ties.
                Match m = Regex.Match(e,
                    @"^\s*(?:please\s+|can you\s+|could you\s+|i want to\s+|i'?d like to\s+)?(?:" + Zinnen[i, 0] + @")\s*(?:please)?\s*[.!?]?\s*$",
                    RegexOptions.IgnoreCase);
                if (m.Success) {
                    string uit = Zinnen[i, 1];
                    // Substitutes from the highest group down so "$1" cannot eat the start of
                    // "$10". Groups that did not take part become empty.
                    for (int j = m.Groups.Count - 1; j >= 1; j--)
                        uit = uit.Replace("$" + j, m.Groups[j].Success ? m.Groups[j].Value : "");
                    // Agenda-opdrachten gaan zonder de mapnamen-omzetting door.
                    bool agenda = uit.StartsWith("zet in mijn agenda") || uit.StartsWith("verwijder de afspraak") || uit.StartsWith("verplaats de afspraak");
                    if (agenda) return Regex.Replace(uit, @"\s+", " ").Trim();
                    uit = Regex.Replace(uit, @"(?<=\S) and (?=\S)", " en ");
                    string[,] mapnamenEn = {
                        { "documents", "documenten" }, { "music", "muziek" }, { "pictures", "afbeeldingen" }, { "photos", "afbeeldingen" }, { "desktop", "bureaublad" }, { "videos", "video's" },
                        { "the usb stick", "de usb-stick" }, { "usb stick", "usb-stick" } };
                    // The lookarounds stop replacements inside paths or longer tokens, so
                    // "C:\music" is left alone. "the usb stick" precedes "usb stick" so the
                    // article is translated with it.
                    for (int k = 0; k < mapnamenEn.GetLength(0); k++)
                        uit = Regex.Replace(uit, @"(?<![\w.\\/:-])" + Regex.Escape(mapnamenEn[k, 0]) + @"(?![\w.\\/:-])", mapnamenEn[k, 1], RegexOptions.IgnoreCase);
                    return Regex.Replace(uit, @"\s+", " ").Trim();
                }
            }

            // A null result means no example matched.
            string v = VanVoorbeeld(e);
            if (v != null) return v;

            // losse woorden vertalen
            for (int i = 0; i < Woorden.GetLength(0); i++)
                e = Regex.Replace(e, @"(?<![\w.\\/:-])" + Regex.Escape(Woorden[i, 0]) + @"(?![\w.\\/:-])", Woorden[i, 1], RegexOptions.IgnoreCase);
            // When nothing else matched, the input comes back trimmed, with only the known words
            // replaced.
            return e;
        }

        public static bool IsJa(string t) {
            t = Hulpjes.Normaliseer(t);
            return t == "yes" || t == "y" || t == "yeah" || t == "sure" || t == "ok" || t == "okay" || t == "do it" || t == "yes please";
        }
        public static bool IsNee(string t) {
            t = Hulpjes.Normaliseer(t);
            return t == "no" || t == "n" || t == "cancel" || t == "stop" || t == "don t" || t == "no thanks" || t == "never mind";
        }

        private static List<Regel> regels;

        private static List<Stuk> stukken;

        private static Dictionary<string, int> opdrachtRij;

        /// <summary>
        /// Wraps the template in a delegate that calls Match.Result, so "$n" references in the
        /// replacement still expand.
        /// </summary>
        private static void V(string patroon, string nieuw) { V(patroon, delegate(Match m) { return m.Result(nieuw); }); }
        /// <summary>
        /// Singleline lets "." also match line breaks in the text being rewritten.
        /// </summary>
        private static void V(string patroon, MatchEvaluator nieuw) { Regel r = new Regel(); r.Patroon = new Regex(patroon, RegexOptions.Singleline); r.Nieuw = nieuw; regels.Add(r); }
    }
}
