// VERVANGER (stand-in), not part of Maatje itself.
// Plays NPO Start's TV guide: npo.nl/start/api/domain/guide-channels (the channels in Data/tvzenders.txt)
// and guide-channel?guid=<channel>&date=dd-MM-yyyy (that day's broadcasts from the week schedule in
// Data/tvgids.txt; a broadcast runs until the next one begins). The Sinterklaasjournaal is in it only on
// the days of the season, the arrival only on the day of the arrival.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BeldeRel.Vervanger
{
    public class NpoGids : Dienst
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Dagen = { "zo", "ma", "di", "wo", "do", "vr", "za" };

        public override string[] Hosts { get { return new[] { "npo.nl" }; } }

        static long Unix(DateTime t) { return (long)(t.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

        /// <summary>Whether a schedule line holds on that day: *, days (ma,wo), sint or intocht.</summary>
        static bool Geldt(string dagen, DateTime d)
        {
            if (dagen == "*") return true;
            if (dagen == "sint") return d >= SinterklaasSite.Begin(d.Year) && d <= new DateTime(d.Year, 12, 5);
            if (dagen == "intocht") return d == SinterklaasSite.Intocht(d.Year);
            return Array.IndexOf(dagen.Split(','), Dagen[(int)d.DayOfWeek]) >= 0;
        }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            var uit = new List<object>();
            if (v.Pad == "/start/api/domain/guide-channels")
            {
                foreach (string[] r in Gegevens("tvzenders.txt"))
                    uit.Add(new Dictionary<string, object> { { "guid", r[0] }, { "title", r[1] }, { "externalId", r[2] },
                        { "livestream", new Dictionary<string, object> { { "slug", r[3] }, { "productId", r[2] } } } });
                return Uitkomst.Json(uit);
            }
            if (v.Pad != "/start/api/domain/guide-channel") return null;
            DateTime dag;
            if (!DateTime.TryParseExact(v.Vraag["date"] ?? "", "dd-MM-yyyy", Inv, DateTimeStyles.None, out dag)) return new Uitkomst { Code = 400, Soort = "text/plain", Tekst = "date" };
            string zender = null;
            foreach (string[] r in Gegevens("tvzenders.txt")) if (r[0] == v.Vraag["guid"]) zender = r[1];
            if (zender == null) return Uitkomst.NietGevonden();
            // channel|start|title|days|description
            var rooster = Gegevens("tvgids.txt").FindAll(r => r[0] == zender && Geldt(r[3], dag));
            rooster.Sort((a, b) => string.CompareOrdinal(a[1], b[1]));
            for (int i = 0; i < rooster.Count; i++)
            {
                string[] r = rooster[i];
                DateTime begin = dag + TimeSpan.Parse(r[1], Inv);
                DateTime eind = i + 1 < rooster.Count ? dag + TimeSpan.Parse(rooster[i + 1][1], Inv) : dag.AddDays(1);
                uit.Add(new Dictionary<string, object> {
                    { "guid", v.Vraag["guid"] + "-" + begin.ToString("yyyyMMddHHmm", Inv) }, { "title", r[2] }, { "synopsis", r[4] },
                    { "programStart", Unix(begin) }, { "programEnd", Unix(eind) }, { "isLive", r[2].Contains("Journaal") }, { "isRepeat", false },
                    { "isFiller", false }, { "genres", new object[0] }, { "images", new object[0] } });
            }
            return Uitkomst.Json(uit);
        }
    }
}
