// VERVANGER (stand-in), geen deel van Maatje zelf.
// Speelt Wikipedia (nl.wikipedia.org en en.wikipedia.org) voor Kennis: de samenvatting
// /api/rest_v1/page/summary/<titel> en de platte tekst van een artikel via
// /w/api.php?action=query&prop=extracts&titles=<titel> (formatversion=2). De artikelen staan in Data/Wikipedia.txt;
// een titel wordt opgezocht op de titel of een andere naam, zonder op hoofdletters te letten.
using System;
using System.Collections.Generic;

namespace BeldeRel.Vervanger
{
    public class Wikipedia : Dienst
    {
        public override string[] Hosts { get { return new[] { "nl.wikipedia.org", "en.wikipedia.org" }; } }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            string taal = v.Host.Substring(0, 2);
            if (v.Pad.StartsWith("/api/rest_v1/page/summary/"))
            {
                string[] a = Zoek(taal, v.Pad.Substring("/api/rest_v1/page/summary/".Length));
                if (a == null) return Uitkomst.NietGevonden();
                return Uitkomst.Json(new Dictionary<string, object> {
                    { "type", a[1] }, { "title", a[2] }, { "displaytitle", a[2] }, { "lang", taal },
                    { "description", a[4] }, { "extract", a[5] },
                    { "content_urls", new Dictionary<string, object> { { "desktop", new Dictionary<string, object> { { "page", "https://" + v.Host + "/wiki/" + a[2].Replace(' ', '_') } } } } } });
            }
            if (v.Pad == "/w/api.php" && v.Vraag["action"] == "query" && v.Vraag["prop"] == "extracts")
            {
                string gevraagd = v.Vraag["titles"] ?? "";
                string[] a = Zoek(taal, gevraagd);
                object pagina = a == null
                    ? new Dictionary<string, object> { { "ns", 0 }, { "title", gevraagd }, { "missing", true } }
                    : new Dictionary<string, object> { { "pageid", Math.Abs(a[2].GetHashCode() % 100000) }, { "ns", 0 }, { "title", a[2] },
                        { "extract", a[5] + (a[6].Length > 0 ? "\n\n\n" + a[6].Replace("\\n", "\n") : "") } };
                return Uitkomst.Json(new Dictionary<string, object> { { "batchcomplete", true },
                    { "query", new Dictionary<string, object> { { "pages", new object[] { pagina } } } } });
            }
            return null;
        }

        /// <summary>De regel van een artikel: taal|soort|titel|andere namen|omschrijving|inleiding|vervolg.</summary>
        private static string[] Zoek(string taal, string titel)
        {
            string t = titel.Replace('_', ' ').Trim();
            foreach (string[] a in Gegevens("Wikipedia.txt"))
            {
                if (a.Length < 7 || a[0] != taal) continue;
                if (string.Equals(a[2], t, StringComparison.OrdinalIgnoreCase)) return a;
                foreach (string ander in a[3].Split(';'))
                    if (ander.Length > 0 && string.Equals(ander, t, StringComparison.OrdinalIgnoreCase)) return a;
            }
            return null;
        }
    }
}
