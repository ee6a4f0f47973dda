/*
 * Answers spoken questions about pollen and air quality in Dutch or English, and can switch a
 * morning pollen alert on or off. Herken decides whether a question belongs here, and Doe either
 * stores the alert setting or picks a place and hands Tekst to Hulpjes.InAchtergrond. Tekst finds
 * coordinates (the stored home town, or a geocoding lookup), fetches two days of hourly Open-Meteo
 * data, keeps the hours of the asked day and builds a sentence from the peak values. Controleer
 * uses Tekst on its own thread at most once a day, and the settings pollenmelding and pollengemeld
 * link it to Doe.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace BeldeRel
{
    /// Pollen en luchtkwaliteit. "Hoeveel pollen", "hoe is de lucht", hooikoortsmelding.
    static class Lucht
    {
        const string Groep = "Internet en verbindingen";
        /// <summary>
        /// Numbers and timestamps are parsed and printed with a dot decimal point, whatever the
        /// user's culture is.
        /// </summary>
        static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        // Soort, Nederlands, Engels, en de waarde waarbij matig/hoog/heel hoog begint
        static readonly string[,] Soorten =
        {
            {"alder_pollen","els","alder","10","50","200"},
            {"birch_pollen","berk","birch","10","50","200"},
            {"grass_pollen","gras","grass","10","30","100"},
            {"mugwort_pollen","bijvoet","mugwort","5","15","50"},
            {"ragweed_pollen","ambrosia","ragweed","5","15","50"},
            {"olive_pollen","olijf","olive","10","50","200"}
        };

        public static void Registreer()
        {
            // The two lambdas connect recognition (Herken) to handling (Doe).
            Functies.Speciaal("I29", Groep, "Pollen en luchtkwaliteit",
                "is er veel pollen vandaag, hooikoorts, hoe is de lucht vandaag, pollen morgen, pollenmelding aan",
                3, v => Herken(v), v => Doe(v));
        }
        static bool Herken(Vraag v)
        {
            // The Dutch pattern is checked against v.T and the English one against v.Engels.
            // pollen\w* also matches compounds such as "pollenmelding".
            return Regex.IsMatch(v.T, @"\bpollen\w*\b|\bhooikoorts\b|\bstuifmeel\b|\bluchtkwaliteit\b|\bluchtvervuiling\b|\bsmog\b|\bfijnstof\b|\bhoe\s+(?:schoon\s+)?is\s+de\s+lucht\b|\bhoe\s+is\s+de\s+lucht\b")
                || Regex.IsMatch(v.Engels, @"\bpollen\b|\bhay fever\b|\bair quality\b|\bair pollution\b");
        }

        static Antwoord Doe(Vraag v)
        {
            string w = v.T;

            // Hooikoortsmelding
            if (Regex.IsMatch(w, @"\bmelding\b|\bmeldingen\b|\bwaarschuw"))
            {
                // If the question is about alerts but says neither on nor off, it falls through to
                // a normal report.
                if (v.Aan || v.Uit)
                {
                    // If both Aan and Uit are set, off wins.
                    bool aan = v.Aan && !v.Uit;
                    Hulpjes.ZetInstelling("pollenmelding", aan ? "aan" : "uit");
                    return Antwoord.Info(aan
                        ? Engels.T("Klaar. Is er veel pollen, dan zeg ik het 's ochtends vanzelf.", "Done. If there's a lot of pollen, I'll tell you in the morning.")
                        : Engels.T("Klaar. Ik zeg 's ochtends niets meer over pollen.", "Done. No more morning pollen alerts."));
                }
            }

            bool morgen = Regex.IsMatch(w, @"\bmorgen\b") || v.Engels.Contains("tomorrow");
            bool lucht = Regex.IsMatch(w, @"\blucht|smog|fijnstof") || v.Engels.Contains("air");
            bool pollen = Regex.IsMatch(w, @"pollen|hooikoorts|stuifmeel") || v.Engels.Contains("pollen") || v.Engels.Contains("hay fever");

            // "in Utrecht", "voor York"
            Match pl = Regex.Match(v.Ruw ?? "", @"\b(?:in|voor|te|bij)\s+([A-Za-zÀ-ÿ][\w'À-ÿ\-]*(?:\s+[A-Za-zÀ-ÿ][\w'À-ÿ\-]*){0,2})\s*[?.!]?\s*$");
            // Endings like "in de buurt", "voor mijn" or "voor morgen" are phrases, not places.
            // They fall back to the home town.
            string plaats = pl.Success && !Regex.IsMatch(pl.Groups[1].Value, @"^(?:de|het|mijn|de lucht|de buurt|morgen|vandaag|tomorrow|today)$", RegexOptions.IgnoreCase) ? pl.Groups[1].Value : null;
            // With no place named, a report needs stored home coordinates. Only the latitude
            // setting is checked here.
            if (plaats == null && Hulpjes.Instelling("woonplaatslat", "").Length == 0)
            {
            return Antwoord.Info(Engels.T("Voor welke plaats? Zeg eerst je woonplaats, bijvoorbeeld: mijn woonplaats is Groningen. Of vraag: pollen in Utrecht.", "For which place? First say your home town, for example: my home town is York."));
            }

            // The reply comes at once. The report itself is built by Tekst inside the callback
            // given to Hulpjes.InAchtergrond.
            return Antwoord.Nu(() => {
                // If only pollen words are used, only pollen is reported, and the same holds for
                // air words. If both kinds or neither kind appear, both parts are reported.
                Hulpjes.InAchtergrond(() => Tekst(plaats, morgen, pollen || !lucht, lucht || !pollen));
                return Engels.T("Ik kijk hoe de lucht is.", "Checking the air.");
            });
        }

        /// Breedtegraad, lengtegraad en naam van de plaats (leeg = de eigen woonplaats)
        static bool Plek(string plaats, out double lat, out double lon, out string naam)
        {
            // The out parameters must be assigned before any return path.
            lat = lon = 0; naam = "";
            if (plaats == null)
            {
                naam = Hulpjes.Instelling("woonplaats", "");
                // The result is false when either stored coordinate is missing or can't be parsed.
                return double.TryParse(Hulpjes.Instelling("woonplaatslat", ""), System.Globalization.NumberStyles.Float, Inv, out lat)
                    && double.TryParse(Hulpjes.Instelling("woonplaatslon", ""), System.Globalization.NumberStyles.Float, Inv, out lon);
            }
            // Only the first geocoding match is used (count=1), and the result language follows
            // Engels.T. Network or JSON errors are not caught here, so they reach the catch in
            // Tekst.
            object[] r = Gids.Rij(Gids.Json(Gids.Haal("https://geocoding-api.open-meteo.com/v1/search?count=1&format=json&language=" + Engels.T("nl", "en") + "&name=" + Uri.EscapeDataString(Kennis.SchonePlaats(plaats)))), "results");
            if (r.Length == 0) return false;
            naam = Gids.Tekst(r[0], "name");
            return double.TryParse(Gids.Tekst(r[0], "latitude"), System.Globalization.NumberStyles.Float, Inv, out lat)
                && double.TryParse(Gids.Tekst(r[0], "longitude"), System.Globalization.NumberStyles.Float, Inv, out lon);
        }

        /// Wat zegt de app over pollen en luchtkwaliteit.
        public static string Tekst(string plaats, bool morgen, bool pollen, bool lucht)
        {
            double lat, lon; string naam;
            try
            {
                // Lookup failures and exceptions get separate messages, so "not found" and "no
                // internet" stay distinct.
                if (!Plek(plaats, out lat, out lon, out naam))
                {
                    return Engels.T("Ik kan " + plaats + " niet vinden.", "I can't find " + plaats + ".");
                }
            }
            catch { return Engels.T("Het lukte niet om de plaats op te zoeken. Is er internet?", "I couldn't look up the place. Is there internet?"); }

            object gegevens;
            try
            {
                var s = new StringBuilder();
                // Builds the pollen variable list from column 0 of Soorten. The trailing comma
                // lets the air-quality fields follow directly, for example
                // "alder_pollen,...,olive_pollen,european_aqi,...".
                for (int i = 0; i < Soorten.GetLength(0); i++) s.Append(Soorten[i, 0]).Append(',');
                // forecast_days=2 covers today and tomorrow. With timezone=auto the times are in
                // the location's local time, and they are compared with this machine's date below.
                gegevens = Gids.Json(Gids.Haal("https://air-quality-api.open-meteo.com/v1/air-quality?latitude=" + lat.ToString(Inv) + "&longitude=" + lon.ToString(Inv)
                    + "&hourly=" + s + "european_aqi,pm2_5,pm10,ozone,nitrogen_dioxide&forecast_days=2&timezone=auto"));
            }
            catch { return Engels.T("Het lukte niet om de pollen en de luchtkwaliteit op te halen. Is er internet?", "I couldn't get the pollen and air quality. Is there internet?"); }

            object uur = Gids.Veld(gegevens, "hourly");
            object[] tijden = Gids.Rij(uur, "time");
            DateTime dag = DateTime.Today.AddDays(morgen ? 1 : 0);

            // De uren van die dag; alleen vandaag vooruitkijken
            var uren = new List<int>();
            for (int i = 0; i < tijden.Length; i++)
            {
                DateTime t;
                if (!DateTime.TryParse(Convert.ToString(tijden[i], Inv), Inv, System.Globalization.DateTimeStyles.None, out t) || t.Date != dag) continue;
                // For today, hours before the current hour are skipped and the current hour is
                // kept. At 14:35, the hours 14 to 23 are kept.
                if (!morgen && t.Hour < DateTime.Now.Hour) continue;
                uren.Add(i);
            }
            // This also happens when the times don't parse or the response has no hourly data.
            if (uren.Count == 0) return Engels.T("Ik heb nog geen gegevens voor die dag.", "There's no data for that day yet.");

            var uit = new StringBuilder();
            string waar = naam.Length > 0 ? Engels.T(" in " + naam, " in " + naam) : "";
            string welkeDag = morgen ? Engels.T("morgen", "tomorrow") : Engels.T("vandaag", "today");

            if (pollen)
            {
                var veel = new List<string>();
                var weinig = new List<string>();
                for (int i = 0; i < Soorten.GetLength(0); i++)
                {
                    object[] w = Gids.Rij(uur, Soorten[i, 0]);
                    // m starts at -1, so any parsed reading, even 0, replaces it. If a species has
                    // no readings at all, m stays -1 and the species is left out. Because the test
                    // is strictly greater, a tie keeps the earliest peak hour.
                    double m = -1; int wanneer = 0;
                    foreach (int k in uren)
                    {
                        double x;
                        if (k < w.Length && w[k] != null && double.TryParse(Convert.ToString(w[k], Inv), System.Globalization.NumberStyles.Float, Inv, out x) && x > m) { m = x; wanneer = k; }
                    }
                    if (m < 0) continue;
                    // Column 3 to 5 hold the thresholds. Grass at 40 against 10/30/100 gives
                    // "high", and grass at 8 gives null, which counts as low.
                    string ernst = Niveau(m, Soorten[i, 3], Soorten[i, 4], Soorten[i, 5]);
                    string soort = Engels.T(Soorten[i, 1], Soorten[i, 2]);
                    if (ernst == null) { weinig.Add(soort); continue; }
                    DateTime t; DateTime.TryParse(Convert.ToString(tijden[wanneer], Inv), Inv, System.Globalization.DateTimeStyles.None, out t);
                    // "%H" gives the hour without a leading zero (for example "9"). The English
                    // form "h tt" gives "9 AM".
                    veel.Add(soort + ": " + ernst + Engels.T(", het meest rond " + t.ToString("%H", Inv) + " uur", ", highest around " + t.ToString("h tt", Engels.EN)));
                }
                // Species with low levels are named only when at least one other species is
                // moderate or higher.
                if (veel.Count == 0) uit.Append(Engels.T("Er is " + welkeDag + waar + " weinig pollen in de lucht. Goed nieuws bij hooikoorts!", "There's little pollen " + welkeDag + waar + ". Good news for hay fever!"));
                else
                {
                    uit.Append(Engels.T("Pollen " + welkeDag + waar + ": ", "Pollen " + welkeDag + waar + ": ")).Append(string.Join("; ", veel.ToArray())).Append(".");
                    if (weinig.Count > 0) uit.Append(Engels.T(" Weinig: " + string.Join(", ", weinig.ToArray()) + ".", " Low: " + string.Join(", ", weinig.ToArray()) + "."));
                }
            }

            if (lucht)
            {
                object[] aqi = Gids.Rij(uur, "european_aqi");
                double worst = -1;
                foreach (int k in uren)
                {
                    double x;
                    // Keeps the highest European AQI over the kept hours, so the day is judged by
                    // its worst hour.
                    if (k < aqi.Length && aqi[k] != null && double.TryParse(Convert.ToString(aqi[k], Inv), System.Globalization.NumberStyles.Float, Inv, out x) && x > worst) worst = x;
                }
                if (worst >= 0)
                {
                    // Bands are 20 wide. A worst value of 45 falls below 60 but not below 40, so
                    // it gives "moderate".
                    string waarde = worst < 20 ? Engels.T("goed", "good") : worst < 40 ? Engels.T("redelijk", "fair") : worst < 60 ? Engels.T("matig", "moderate") : worst < 80 ? Engels.T("slecht", "poor") : worst < 100 ? Engels.T("heel slecht", "very poor") : Engels.T("extreem slecht", "extremely poor");
                    if (uit.Length > 0) uit.Append(" ");
                    uit.Append(Engels.T("De luchtkwaliteit is " + welkeDag + waar + " " + waarde + ".", "Air quality " + welkeDag + waar + " is " + waarde + "."));
                    // From 60 ("poor") upward, the answer adds advice for people with breathing
                    // problems.
                    if (worst >= 60) uit.Append(Engels.T(" Heb je last van je longen? Blijf dan liever binnen en span je buiten niet te veel in.", " If you have breathing problems, stay inside and avoid exertion outside."));
                }
            }
            return uit.ToString();
        }

        static string Niveau(double x, string matig, string hoog, string heelHoog)
        {
            // The thresholds are stored as text in Soorten and are parsed on every call.
            double a = double.Parse(matig, Inv), b = double.Parse(hoog, Inv), c = double.Parse(heelHoog, Inv);
            // Checked from the highest threshold down, so the strongest level that applies wins.
            if (x >= c) return Engels.T("heel hoog", "very high");
            if (x >= b) return Engels.T("hoog", "high");
            if (x >= a) return Engels.T("matig", "moderate");
            return null;
        }

        /// Staat de pollenmelding aan, dan zegt de app 's ochtends of er veel pollen is
        static volatile bool bezig;
        /// <summary>
        /// bezig is volatile because the worker thread clears it while later calls read it, and it
        /// stops a second check from starting while one is still running.
        /// </summary>
        public static void Controleer()
        {
            if (Hulpjes.Instelling("pollenmelding", "uit") != "aan" || bezig) return;
            DateTime nu = DateTime.Now;
            string vandaag = nu.ToString("yyyy-MM-dd", Inv);
            // Runs only from 07:00 to 11:59, and only if today hasn't been recorded yet.
            if (nu.Hour < 7 || nu.Hour >= 12 || Hulpjes.Instelling("pollengemeld", "") == vandaag) return;
            // The date is saved before the fetch, so a failed check is not retried that day.
            Hulpjes.ZetInstelling("pollengemeld", vandaag);
            bezig = true;
            new Thread(() => {
                try
                {
                    // Asks about the home town, for today, pollen only.
                    string t = Tekst(null, false, true, false);
                    // Only "high" or "very high" triggers an alert, and "moderate" does not. "heel
                    // hoog" needs its own check, because ": heel hoog" does not contain ": hoog".
                    if (t.Contains(Engels.T(": hoog", ": high")) || t.Contains(Engels.T("heel hoog", "very high"))) Hulpjes.MeldVanuitAchtergrond(Engels.T("Let op, veel pollen vandaag. ", "Note: lots of pollen today. ") + t);
                }
                catch { }
                finally { bezig = false; }
            }) { IsBackground = true }.Start();
        }
    }
}
