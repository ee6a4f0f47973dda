using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        static bool WachtOpKeuze(Vraag v)
        {
            // Uses v.T, not v.Ruw; "nummer 2" and "2" both count, but only while a list is shown.
            return keuzeMappen != null && Regex.IsMatch(v.T, "^(?:nummer\\s+)?\\d+$");
        }

        /// <summary>
        /// Mappen voor weken: week 3, 5 en 7, de even of oneven weken, of elke week van het jaar.
        /// Null als het niet over weken gaat; leeg als niet duidelijk is welke weken.
        /// </summary>
        static List<string> Weekmappen(string tekst)
        {
            string zin = Hulpjes.Normaliseer(tekst);
            // The "we(?:e)?k" pattern also allows "wek" and "weeken" as typing errors.
            if (!Regex.IsMatch(zin, "\\bwe(?:e)?k(?:en)?\\b")) return null;

            // Losse weken: "week 3, 5 en 7"
            Match los = Regex.Match(zin, "^(?:voor\\s+)?(?:de\\s+)?we(?:e)?ken?\\s+(\\d+(?:\\s+(?:en\\s+)?(?:week\\s+)?\\d+)+)$");
            if (los.Success)
            {
                var losseWeken = new List<string>();
                foreach (Match nummer in Regex.Matches(los.Groups[1].Value, "\\d+")) losseWeken.Add("Week " + nummer.Value);
                return losseWeken;
            }

            bool even = Regex.IsMatch(zin, "\\beven\\b");
            bool oneven = Regex.IsMatch(zin, "\\boneven\\b");
            bool omDeWeek = Regex.IsMatch(zin, "\\bom\\s+de\\s+(?:andere\\s+|even\\s+|oneven\\s+)?week\\b|\\bom\\s+de\\s+twee\\s+weken\\b");
            bool elke = Regex.IsMatch(zin, "\\b(?:elke|iedere|alle)\\s+(?:even\\s+|oneven\\s+)?we(?:e)?k(?:en)?\\b|\\bweken\\s+van\\s+het\\s+jaar\\b|\\bhet\\s+hele\\s+jaar\\b");
            // Text about weeks with no pattern gives null, so the caller treats it as ordinary
            // names.
            if (!even && !oneven && !omDeWeek && !elke) return null;

            int van = 1, tot = 52, stap = 1;
            if (even) { van = 2; stap = 2; }
            else if (oneven || omDeWeek) { van = 1; stap = 2; }

            Match vanaf = Regex.Match(zin, "\\bvan(?:af)?\\s+(?:week\\s+)?(\\d+)\\b");
            // Math.Max keeps the even start of 2; "even vanaf 1" still begins at 2.
            if (vanaf.Success) van = Math.Max(van, int.Parse(vanaf.Groups[1].Value));
            Match totMet = Regex.Match(zin, "\\b(?:tot\\s+en\\s+met|tot|t\\s*/\\s*m)\\s+(?:week\\s+)?(\\d+)\\b");
            // The end is capped at 53, the highest ISO week number.
            if (totMet.Success) tot = Math.Min(53, int.Parse(totMet.Groups[1].Value));

            // Even weken beginnen bij een even week, oneven weken bij een oneven week
            if (even && van % 2 == 1) van++;
            if (oneven && !even && van % 2 == 0) van++;

            var weken = new List<string>();
            // The loop can add 201 names, so MappenMaken rejects the list as over 200.
            for (int week = van; week <= tot && weken.Count <= 200; week += stap) weken.Add("Week " + week);
            return weken;
        }
    }
}
