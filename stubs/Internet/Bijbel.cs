// VERVANGER (stand-in), not part of Maatje itself.
// Plays getBible version 2 (api.getbible.net) for Bijbel: /v2/<translation>/<book number>/<chapter>.json gives the
// chapter with verses[].verse/.text, like the real service. The verses are in Data/Bijbel.txt (a few chapters
// from the Statenvertaling and the King James, both free of copyright); a chapter without verses gives 404.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldeRel.Vervanger
{
    public class Bijbel : Dienst
    {
        public override string[] Hosts { get { return new[] { "api.getbible.net" }; } }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            Match m = Regex.Match(v.Pad, @"^/v2/([a-z0-9]+)/(\d+)/(\d+)\.json$");
            if (!m.Success) return null;
            string code = m.Groups[1].Value, boek = m.Groups[2].Value, hoofdstuk = m.Groups[3].Value;
            string[] vertaling = null;
            string boeknaam = null;
            var verzen = new List<object>();
            foreach (string[] r in Gegevens("Bijbel.txt"))
            {
                // V|code|name|language code|language  and  T|code|book number|book name|chapter|verse|text
                if (r[0] == "V" && r[1] == code) vertaling = r;
                if (r[0] == "T" && r[1] == code && r[2] == boek && r[4] == hoofdstuk)
                {
                    boeknaam = r[3];
                    verzen.Add(new Dictionary<string, object> { { "chapter", int.Parse(hoofdstuk) }, { "verse", int.Parse(r[5]) },
                        { "name", r[3] + " " + hoofdstuk + ":" + r[5] }, { "text", r[6] } });
                }
            }
            if (vertaling == null || verzen.Count == 0) return Uitkomst.NietGevonden();
            return Uitkomst.Json(new Dictionary<string, object> {
                { "translation", vertaling[2] }, { "abbreviation", code }, { "lang", vertaling[3] }, { "language", vertaling[4] },
                { "direction", "LTR" }, { "encoding", "UTF-8" }, { "book_nr", int.Parse(boek) }, { "book_name", boeknaam },
                { "chapter", int.Parse(hoofdstuk) }, { "name", boeknaam + " " + hoofdstuk }, { "verses", verzen } });
        }
    }
}
