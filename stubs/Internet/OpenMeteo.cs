// VERVANGER (stand-in), not part of Maatje itself.
// Plays open-meteo: geocoding-api.open-meteo.com/v1/search (finding a place by name in Data/plaatsen.txt)
// and air-quality-api.open-meteo.com/v1/air-quality (hourly pollen and air quality for the asked place,
// from today 0:00, worked out from the seasonal values in Data/luchtkwaliteit.txt).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BeldeRel.Vervanger
{
    public class OpenMeteo : Dienst
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public override string[] Hosts { get { return new[] { "geocoding-api.open-meteo.com", "air-quality-api.open-meteo.com" }; } }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            if (v.Host == "geocoding-api.open-meteo.com" && v.Pad == "/v1/search") return Zoek(v);
            if (v.Host == "air-quality-api.open-meteo.com" && v.Pad == "/v1/air-quality") return Lucht(v);
            return null;
        }

        static string Schoon(string s) { return (s ?? "").Trim().ToLowerInvariant(); }

        // Places whose name equals the searched name or starts with it; the largest first
        static Uitkomst Zoek(Verzoek v)
        {
            string naam = Schoon(v.Vraag["name"]);
            int aantal; if (!int.TryParse(v.Vraag["count"], out aantal) || aantal < 1) aantal = 10;
            var gevonden = new List<string[]>();
            foreach (string[] r in Gegevens("plaatsen.txt"))
                if (naam.Length >= 2 && Schoon(r[0]).StartsWith(naam)) gevonden.Add(r);
            gevonden.Sort((a, b) =>
            {
                int x = (Schoon(b[0]) == naam).CompareTo(Schoon(a[0]) == naam);
                return x != 0 ? x : long.Parse(b[4]).CompareTo(long.Parse(a[4]));
            });
            var uit = new List<object>();
            for (int i = 0; i < gevonden.Count && i < aantal; i++)
            {
                string[] r = gevonden[i];
                uit.Add(new Dictionary<string, object> {
                    { "id", 1000 + i }, { "name", r[0] }, { "latitude", double.Parse(r[1], Inv) }, { "longitude", double.Parse(r[2], Inv) },
                    { "country_code", r[3] }, { "population", long.Parse(r[4]) }, { "timezone", "Europe/Amsterdam" } });
            }
            var d = new Dictionary<string, object> { { "generationtime_ms", 0.5 } };
            // Like open-meteo: no "results" without matches
            if (uit.Count > 0) d["results"] = uit;
            return Uitkomst.Json(d);
        }

        // Per hour: the month's value, times a day curve (pollen highest in the afternoon), and a little
        // difference per place; kinds not in the data file get null, like open-meteo.
        static Uitkomst Lucht(Verzoek v)
        {
            double lat = double.Parse(v.Vraag["latitude"], Inv), lon = double.Parse(v.Vraag["longitude"], Inv);
            int dagen; if (!int.TryParse(v.Vraag["forecast_days"], out dagen) || dagen < 1) dagen = 5;
            var waarden = new Dictionary<string, string[]>();
            foreach (string[] r in Gegevens("luchtkwaliteit.txt")) waarden[r[0]] = r;
            var uur = new Dictionary<string, object>();
            var tijden = new List<object>();
            DateTime begin = DateTime.Today;
            for (int i = 0; i < dagen * 24; i++) tijden.Add(begin.AddHours(i).ToString("yyyy-MM-dd'T'HH:mm", Inv));
            uur["time"] = tijden;
            // A fixed number per place between 0.8 and 1.2
            double plek = 0.8 + 0.4 * (Math.Abs(Math.Sin(lat * 12.9898 + lon * 78.233)) % 1.0);
            foreach (string soort in (v.Vraag["hourly"] ?? "").Split(','))
            {
                if (soort.Length == 0) continue;
                var rij = new List<object>();
                string[] r;
                for (int i = 0; i < dagen * 24; i++)
                {
                    if (!waarden.TryGetValue(soort, out r)) { rij.Add(null); continue; }
                    DateTime t = begin.AddHours(i);
                    double maand = double.Parse(r[t.Month], Inv);
                    bool pollen = soort.EndsWith("_pollen");
                    // Pollen: highest around 14:00; air: worst in the rush hours (8:00 and 18:00)
                    double kromme = pollen ? 0.3 + 0.7 * Math.Max(0, Math.Cos((t.Hour - 14) / 24.0 * 2 * Math.PI))
                        : 0.7 + 0.3 * Math.Max(Math.Cos((t.Hour - 8) / 6.0 * Math.PI), Math.Cos((t.Hour - 18) / 6.0 * Math.PI));
                    rij.Add(Math.Round(maand * kromme * plek, 1));
                }
                uur[soort] = rij;
            }
            return Uitkomst.Json(new Dictionary<string, object> {
                { "latitude", lat }, { "longitude", lon }, { "timezone", "Europe/Amsterdam" }, { "hourly", uur } });
        }
    }
}
