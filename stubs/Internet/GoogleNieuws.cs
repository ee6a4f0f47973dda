// VERVANGER (stand-in), not part of Maatje itself.
// Plays Google News RSS: news.google.com/rss/search?q=words+when:Nd gives the headlines in Data/nieuws.txt
// that contain all the words and are no older than N days; the times count back from now.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel.Vervanger
{
    public class GoogleNieuws : Dienst
    {
        public override string[] Hosts { get { return new[] { "news.google.com" }; } }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            if (v.Pad != "/rss/search") return null;
            string q = (v.Vraag["q"] ?? "").ToLowerInvariant();
            int dagen = 30;
            Match m = Regex.Match(q, @"\bwhen:(\d+)d\b");
            if (m.Success) dagen = int.Parse(m.Groups[1].Value);
            var woorden = new List<string>();
            foreach (string w in Regex.Replace(q, @"\bwhen:\S+", "").Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries)) woorden.Add(w);
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rss version=\"2.0\"><channel><title>Google Nieuws</title>");
            foreach (string[] r in Gegevens("nieuws.txt"))
            {
                // hours ago|headline|source
                DateTime t = DateTime.Now.AddHours(-double.Parse(r[0], CultureInfo.InvariantCulture));
                if (t < DateTime.Now.AddDays(-dagen)) continue;
                bool alles = woorden.Count > 0;
                foreach (string w in woorden) if (!r[1].ToLowerInvariant().Contains(w)) alles = false;
                if (!alles) continue;
                // Items get only title, pubDate and source. Google News items also carry link,
                // guid and description.
                sb.Append("<item><title>").Append(SecurityElement.Escape(r[1] + " - " + r[2])).Append("</title>")
                  .Append("<pubDate>").Append(t.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture)).Append(" GMT</pubDate>")
                  .Append("<source url=\"https://").Append(r[2].ToLowerInvariant().Replace(" ", "")).Append("\">").Append(SecurityElement.Escape(r[2])).Append("</source></item>");
            }
            sb.Append("</channel></rss>");
            return Uitkomst.Xml(sb.ToString());
        }
    }
}
