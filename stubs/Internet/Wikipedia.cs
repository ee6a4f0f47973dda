// VERVANGER (stand-in), not part of Maatje itself.
// Plays Wikipedia (nl.wikipedia.org and en.wikipedia.org) for Kennis: the summary
// /api/rest_v1/page/summary/<title> and the plain text of an article via
// /w/api.php?action=query&prop=extracts&titles=<title> (formatversion=2). The articles are in Data/Wikipedia.txt;
// a title is looked up by the title or another name, ignoring case.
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
                // Pages always come as an array, the formatversion=2 form, even when no
                // formatversion is asked. Without it, the real API gives an object keyed by page
                // id.
                object pagina = a == null
                    ? new Dictionary<string, object> { { "ns", 0 }, { "title", gevraagd }, { "missing", true } }
                    : new Dictionary<string, object> { { "pageid", Math.Abs(a[2].GetHashCode() % 100000) }, { "ns", 0 }, { "title", a[2] },
                        { "extract", a[5] + (a[6].Length > 0 ? "\n\n\n" + a[6].Replace("\\n", "\n") : "") } };
                return Uitkomst.Json(new Dictionary<string, object> { { "batchcomplete", true },
                    { "query", new Dictionary<string, object> { { "pages", new object[] { pagina } } } } });
            }
            return null;
        }

        /// <summary>An article's line: language|type|title|other names|description|introduction|rest.</summary>
        private static string[] Zoek(string taal, string titel)
        {
            string t = titel.Replace('_', ' ').Trim();
            foreach (string[] a in Gegevens("Wikipedia.txt"))
            {
                if (a.Length < 7 || a[0] != taal) continue;
                // Titles match with case ignored throughout, where Wikipedia itself ignores only
                // the case of the first letter.
                if (string.Equals(a[2], t, StringComparison.OrdinalIgnoreCase)) return a;
                foreach (string ander in a[3].Split(';'))
                    if (ander.Length > 0 && string.Equals(ander, t, StringComparison.OrdinalIgnoreCase)) return a;
            }
            return null;
        }
    }
}
