// VERVANGER (stand-in), not part of Maatje itself.
// Plays the NPO radio stations' broadcast lists: www.nporadio1.nl/api/broadcasts and those of Radio 2, 3FM,
// Klassiek and Radio 5 ({"data":[{startdatetime, stopdatetime, title, presenters, broadcaster}]}), for today
// and tomorrow, or with ?date=dd-MM-yyyy for that day, from the day schedule in Data/radiogids.txt (a programme
// runs until the next one begins).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BeldeRel.Vervanger
{
    public class NpoRadioGids : Dienst
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public override string[] Hosts { get { return new[] { "www.nporadio1.nl", "www.nporadio2.nl", "www.npo3fm.nl", "www.npoklassiek.nl", "www.nporadio5.nl" }; } }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            if (v.Pad != "/api/broadcasts") return null;
            // host|start|title|presenters|broadcaster
            var rooster = Gegevens("radiogids.txt").FindAll(r => r[0] == v.Host);
            rooster.Sort((a, b) => string.CompareOrdinal(a[1], b[1]));
            DateTime gevraagd;
            bool metDatum = DateTime.TryParseExact(v.Vraag["date"] ?? "", "dd-MM-yyyy", Inv, DateTimeStyles.None, out gevraagd);
            var uit = new List<object>();
            for (int dag = 0; dag < (metDatum ? 1 : 2); dag++)
                for (int i = 0; i < rooster.Count; i++)
                {
                    DateTime d = (metDatum ? gevraagd : DateTime.Today).AddDays(dag);
                    DateTime begin = d + TimeSpan.Parse(rooster[i][1], Inv);
                    DateTime eind = i + 1 < rooster.Count ? d + TimeSpan.Parse(rooster[i + 1][1], Inv) : d.AddDays(1);
                    uit.Add(new Dictionary<string, object> {
                        { "startdatetime", begin.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv) }, { "stopdatetime", eind.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv) },
                        { "title", rooster[i][2] }, { "presenters", rooster[i][3] }, { "broadcaster", rooster[i][4] } });
                }
            return Uitkomst.Json(new Dictionary<string, object> { { "data", uit } });
        }
    }
}
