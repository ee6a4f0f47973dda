// VERVANGER (stand-in), not part of Maatje itself.
// Plays api.sinterklaasjournaal.nl/api/v1/text: the site's text pages (Data/sinterklaas.txt), with the
// season's dates filled in: the arrival on the first Saturday from 12 November (in the place from the
// data file), the journaal from the Monday five days before.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BeldeRel.Vervanger
{
    public class SinterklaasSite : Dienst
    {
        static readonly CultureInfo NL = new CultureInfo("nl-NL");
        /// <summary>When the Sinterklaasjournaal starts (also in the stand-in's TV guide).</summary>
        public const string Tijd = "17:45";

        public override string[] Hosts { get { return new[] { "api.sinterklaasjournaal.nl" }; } }

        /// <summary>The year of the current or coming season: after 5 December the next year.</summary>
        public static int SeizoenJaar()
        {
            DateTime nu = DateTime.Today;
            return nu > new DateTime(nu.Year, 12, 5) ? nu.Year + 1 : nu.Year;
        }

        public static DateTime Intocht(int jaar)
        {
            DateTime d = new DateTime(jaar, 11, 12);
            while (d.DayOfWeek != DayOfWeek.Saturday) d = d.AddDays(1);
            return d;
        }

        public static DateTime Begin(int jaar) { return Intocht(jaar).AddDays(-5); }

        /// <summary>That year's place of arrival from the data file (line "plaats|year|name").</summary>
        public static string Plaats(int jaar)
        {
            string p = "Harderwijk";
            foreach (string[] r in Gegevens("sinterklaas.txt"))
                if (r[0] == "plaats" && (r[1] == jaar.ToString() || r[1] == "*")) p = r[2];
            return p;
        }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            if (v.Pad != "/api/v1/text") return null;
            int jaar = SeizoenJaar();
            var data = new List<object>();
            int id = 1;
            foreach (string[] r in Gegevens("sinterklaas.txt"))
            {
                if (r[0] != "pagina") continue;
                string body = r[3].Replace("{begin}", Begin(jaar).ToString("dddd d MMMM", NL)).Replace("{tijd}", Tijd)
                    .Replace("{intocht}", Intocht(jaar).ToString("dddd d MMMM", NL)).Replace("{plaats}", Plaats(jaar));
                data.Add(new Dictionary<string, object> { { "id", id++ }, { "attributes", new Dictionary<string, object> {
                    { "path", r[1] }, { "title", r[2] }, { "body", body } } } });
            }
            return Uitkomst.Json(new Dictionary<string, object> { { "data", data }, { "meta", new Dictionary<string, object>() } });
        }
    }
}
