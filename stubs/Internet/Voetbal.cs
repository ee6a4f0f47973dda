// VERVANGER (stand-in), not part of Maatje itself.
// Plays TheSportsDB (www.thesportsdb.com, /api/v1/json/3/...) for the Eredivisie: the table
// (lookuptable.php), the last and the next matches (eventspastleague.php, eventsnextleague.php)
// and a day's matches (eventsday.php). Everything comes from Data/voetbal.txt, a small season with
// dates relative to today; the table is worked out from the matches played.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BeldeRel.Vervanger
{
    public class VoetbalDienst : Dienst
    {
        public override string[] Hosts { get { return new[] { "www.thesportsdb.com" }; } }

        private class Wedstrijd { public DateTime Tijd; public string Thuis, Uit; public int ThuisGoals, UitGoals; }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            const string Basis = "/api/v1/json/3/";
            // Only the path with the public test key 3 is answered. The real TheSportsDB also
            // takes other API keys in that place; here they fall through to a 404.
            if (!v.Pad.StartsWith(Basis)) return null;
            string wat = v.Pad.Substring(Basis.Length);
            bool eredivisie = v.Vraag["l"] == "4337" || v.Vraag["id"] == "4337" || (v.Vraag["l"] ?? "").Replace('_', ' ') == "Dutch Eredivisie";
            // Every league but the Eredivisie gets null here, where the real service has data for
            // many other leagues.
            if (!eredivisie) return Uitkomst.Json(new Dictionary<string, object> { { wat == "lookuptable.php" ? "table" : "events", null } });
            List<Wedstrijd> alle = Seizoen();
            DateTime nu = DateTime.Now;
            switch (wat)
            {
                case "lookuptable.php": return Uitkomst.Json(new Dictionary<string, object> { { "table", Stand(alle.FindAll(w => w.Tijd < nu)) } });
                case "eventspastleague.php":
                    {
                        List<Wedstrijd> l = alle.FindAll(w => w.Tijd < nu);
                        l.Reverse();                                 // newest first, the last 15
                        return Gebeurtenissen(l.GetRange(0, Math.Min(15, l.Count)), nu);
                    }
                case "eventsnextleague.php":
                    {
                        List<Wedstrijd> l = alle.FindAll(w => w.Tijd >= nu);
                        return Gebeurtenissen(l.GetRange(0, Math.Min(15, l.Count)), nu);
                    }
                case "eventsday.php":
                    {
                        DateTime dag;
                        if (!DateTime.TryParseExact(v.Vraag["d"] ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dag)) return Uitkomst.Json(new Dictionary<string, object> { { "events", null } });
                        return Gebeurtenissen(alle.FindAll(w => w.Tijd.Date == dag), nu);
                    }
            }
            return null;
        }

        // The season from the data file, in order of time.
        private static List<Wedstrijd> Seizoen()
        {
            DateTime vandaag = DateTime.Today;
            int totVrijdag = ((int)DayOfWeek.Friday - (int)vandaag.DayOfWeek + 7) % 7;
            if (vandaag.DayOfWeek == DayOfWeek.Saturday) totVrijdag = -1;
            if (vandaag.DayOfWeek == DayOfWeek.Sunday) totVrijdag = -2;
            var l = new List<Wedstrijd>();
            foreach (string[] r in Gegevens("voetbal.txt"))
            {
                int dag = r[0] == "vr" ? totVrijdag : r[0] == "za" ? totVrijdag + 1 : r[0] == "zo" ? totVrijdag + 2 : int.Parse(r[0]);
                l.Add(new Wedstrijd { Tijd = vandaag.AddDays(dag) + TimeSpan.Parse(r[1], CultureInfo.InvariantCulture), Thuis = r[2], Uit = r[3], ThuisGoals = int.Parse(r[4]), UitGoals = int.Parse(r[5]) });
            }
            l.Sort((a, b) => a.Tijd.CompareTo(b.Tijd));
            return l;
        }

        // Like TheSportsDB: date and time in UTC, the score only once the match has been played.
        private static Uitkomst Gebeurtenissen(List<Wedstrijd> lijst, DateTime nu)
        {
            var rij = new List<object>();
            foreach (Wedstrijd w in lijst)
            {
                DateTime utc = w.Tijd.ToUniversalTime();
                // A match counts as played, with its final score and "Match Finished", from its
                // kick-off time on. The real service reports a match as finished only after it has
                // been played.
                bool gespeeld = w.Tijd < nu;
                rij.Add(new Dictionary<string, object>
                {
                    { "strEvent", w.Thuis + " vs " + w.Uit }, { "idLeague", "4337" }, { "strLeague", "Dutch Eredivisie" },
                    { "strHomeTeam", w.Thuis }, { "strAwayTeam", w.Uit },
                    { "intHomeScore", gespeeld ? w.ThuisGoals.ToString(CultureInfo.InvariantCulture) : null },
                    { "intAwayScore", gespeeld ? w.UitGoals.ToString(CultureInfo.InvariantCulture) : null },
                    { "dateEvent", utc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                    { "strTime", utc.ToString("HH:mm:ss", CultureInfo.InvariantCulture) },
                    { "strTimestamp", utc.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) },
                    { "strStatus", gespeeld ? "Match Finished" : "Not Started" }
                });
            }
            return Uitkomst.Json(new Dictionary<string, object> { { "events", rij.Count == 0 ? null : rij } });
        }

        // The table: 3 points for a win, 1 for a draw; then goal difference, then goals for.
        private static List<object> Stand(List<Wedstrijd> gespeeld)
        {
            var ploegen = new Dictionary<string, int[]>();       // played, won, drawn, lost, for, against
            foreach (Wedstrijd w in Seizoen())
                foreach (string p in new[] { w.Thuis, w.Uit }) if (!ploegen.ContainsKey(p)) ploegen[p] = new int[6];
            foreach (Wedstrijd w in gespeeld)
            {
                Tel(ploegen[w.Thuis], w.ThuisGoals, w.UitGoals);
                Tel(ploegen[w.Uit], w.UitGoals, w.ThuisGoals);
            }
            var namen = new List<string>(ploegen.Keys);
            Func<string, int> punten = p => ploegen[p][1] * 3 + ploegen[p][2];
            namen.Sort((a, b) =>
            {
                int s = punten(b).CompareTo(punten(a));
                if (s == 0) s = (ploegen[b][4] - ploegen[b][5]).CompareTo(ploegen[a][4] - ploegen[a][5]);
                if (s == 0) s = ploegen[b][4].CompareTo(ploegen[a][4]);
                return s != 0 ? s : string.CompareOrdinal(a, b);
            });
            var tabel = new List<object>();
            for (int i = 0; i < namen.Count; i++)
            {
                int[] t = ploegen[namen[i]];
                tabel.Add(new Dictionary<string, object>
                {
                    { "intRank", (i + 1).ToString(CultureInfo.InvariantCulture) }, { "strTeam", namen[i] }, { "strLeague", "Dutch Eredivisie" },
                    { "intPlayed", t[0].ToString(CultureInfo.InvariantCulture) }, { "intWin", t[1].ToString(CultureInfo.InvariantCulture) },
                    { "intDraw", t[2].ToString(CultureInfo.InvariantCulture) }, { "intLoss", t[3].ToString(CultureInfo.InvariantCulture) },
                    { "intGoalsFor", t[4].ToString(CultureInfo.InvariantCulture) }, { "intGoalsAgainst", t[5].ToString(CultureInfo.InvariantCulture) },
                    { "intGoalDifference", (t[4] - t[5]).ToString(CultureInfo.InvariantCulture) }, { "intPoints", punten(namen[i]).ToString(CultureInfo.InvariantCulture) }
                });
            }
            return tabel;
        }

        private static void Tel(int[] t, int voor, int tegen)
        {
            t[0]++;
            t[voor > tegen ? 1 : voor == tegen ? 2 : 3]++;
            t[4] += voor;
            t[5] += tegen;
        }
    }
}
