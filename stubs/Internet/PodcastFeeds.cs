// VERVANGER (stand-in), not part of Maatje itself.
// Plays podcast RSS feeds at podcast.npo.nl/feed/<name>.xml: the episodes in Data/afleveringen.txt,
// with dates counting back from today. The enclosure addresses are https://podcast.npo.nl/audio/... (with MAATJE_INTERNET
// those come here too), which gives an empty sound file: the stand-in can only send back text.
using System;
using System.Globalization;
using System.Security;
using System.Text;

namespace BeldeRel.Vervanger
{
    public class PodcastFeeds : Dienst
    {
        public override string[] Hosts { get { return new[] { "podcast.npo.nl" }; } }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            if (v.Pad.StartsWith("/audio/")) return new Uitkomst { Soort = "audio/mpeg", Tekst = "" };
            if (!v.Pad.StartsWith("/feed/") || !v.Pad.EndsWith(".xml")) return null;
            string feed = "https://podcast.npo.nl" + v.Pad, naam = null, slug = v.Pad.Substring(6, v.Pad.Length - 10);
            foreach (string[] r in Gegevens("podcasts.txt")) if (r[4] == feed) naam = r[1];
            if (naam == null) return null;
            // The real address, as a real feed gives it; with MAATJE_INTERNET Maatje itself sends it to the stand-in.
            string audio = "https://podcast.npo.nl/audio/";
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<rss version=\"2.0\" xmlns:itunes=\"http://www.itunes.com/dtds/podcast-1.0.dtd\"><channel>");
            sb.Append("<title>").Append(SecurityElement.Escape(naam)).Append("</title>");
            foreach (string[] r in Gegevens("afleveringen.txt"))
            {
                // slug|number|title|days ago|duration (s)|description
                if (r[0] != slug) continue;
                DateTime datum = DateTime.Today.AddDays(-int.Parse(r[3])).AddHours(6).ToUniversalTime();
                sb.Append("<item><title>").Append(SecurityElement.Escape(r[2])).Append("</title>")
                  .Append("<description>").Append(SecurityElement.Escape("<p>" + r[5] + "</p>")).Append("</description>")
                  .Append("<pubDate>").Append(datum.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture)).Append(" GMT</pubDate>")
                  .Append("<enclosure url=\"").Append(audio).Append(slug).Append('-').Append(r[1]).Append(".mp3\" type=\"audio/mpeg\" length=\"0\"/>")
                  .Append("<itunes:duration>").Append(r[4]).Append("</itunes:duration></item>");
            }
            sb.Append("</channel></rss>");
            return Uitkomst.Xml(sb.ToString());
        }
    }
}
