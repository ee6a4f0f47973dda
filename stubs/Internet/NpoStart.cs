// VERVANGER (stand-in), not part of Maatje itself.
// Plays NPO Start's series API (npo.nl/start/api/domain/...): search-collection-items (searches
// Data/npo-series.txt), series-seasons (one season per year) and programs-by-season (one episode per day
// of the season, up to and including today; newest first). Only the Sinterklaasjournaal has seasons.
using System;
using System.Collections.Generic;

namespace BeldeRel.Vervanger
{
    public class NpoStart : Dienst
    {
        const string Pad = "/start/api/domain/";

        public override string[] Hosts { get { return new[] { "npo.nl" }; } }

        static long Unix(DateTime t) { return (long)(t.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            var uit = new List<object>();
            if (v.Pad == Pad + "search-collection-items")
            {
                string zoek = (v.Vraag["searchQuery"] ?? "").ToLowerInvariant();
                foreach (string[] r in Gegevens("npo-series.txt"))
                    if (zoek.Length > 0 && r[1].ToLowerInvariant().Replace(" ", "").Contains(zoek.Replace(" ", "")))
                        uit.Add(new Dictionary<string, object> { { "guid", r[0] + "-guid" }, { "title", r[1] }, { "slug", r[0] }, { "type", "SERIES" } });
                return Uitkomst.Json(new Dictionary<string, object> { { "items", uit }, { "total", uit.Count } });
            }
            if (v.Pad == Pad + "series-seasons")
            {
                foreach (string[] r in Gegevens("npo-series.txt"))
                {
                    if (r[0] != v.Vraag["slug"] || r[2] != "sinterklaas") continue;
                    int laatste = SinterklaasSite.SeizoenJaar();
                    if (DateTime.Today < SinterklaasSite.Begin(laatste)) laatste--;
                    for (int j = int.Parse(r[3]); j <= laatste; j++)
                        uit.Add(new Dictionary<string, object> { { "guid", r[0] + "-" + j }, { "seasonKey", (j - int.Parse(r[3]) + 1).ToString() }, { "title", "Seizoen " + j } });
                }
                return Uitkomst.Json(uit);
            }
            if (v.Pad == Pad + "programs-by-season")
            {
                string guid = v.Vraag["guid"] ?? "";
                int streep = guid.LastIndexOf('-'), jaar;
                if (streep < 0 || !int.TryParse(guid.Substring(streep + 1), out jaar)) return Uitkomst.Json(uit);
                string slug = guid.Substring(0, streep);
                TimeSpan tijd = TimeSpan.Parse(SinterklaasSite.Tijd);
                int nr = 1;
                for (DateTime d = SinterklaasSite.Begin(jaar); d <= new DateTime(jaar, 12, 5) && d <= DateTime.Today; d = d.AddDays(1), nr++)
                {
                    long t = Unix(d + tijd);
                    uit.Insert(0, new Dictionary<string, object> {
                        { "guid", slug + "-" + d.ToString("yyyyMMdd") }, { "title", "Aflevering " + nr }, { "slug", slug + "-" + d.ToString("yyyyMMdd") },
                        { "firstBroadcastDate", t }, { "restrictions", new object[] {
                            new Dictionary<string, object> { { "subscriptionType", "premium" }, { "available", new Dictionary<string, object> { { "from", t } } } },
                            // Free only from the next morning
                            new Dictionary<string, object> { { "subscriptionType", "free" }, { "available", new Dictionary<string, object> { { "from", Unix(d.AddDays(1).AddHours(6)) } } } } } } });
                }
                return Uitkomst.Json(uit);
            }
            return null;
        }
    }
}
