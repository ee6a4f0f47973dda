// VERVANGER (stand-in), not part of Maatje itself.
// Plays the iTunes podcast search: itunes.apple.com/search (looks for the words of term in the name, maker and
// topics in Data/podcasts.txt) and itunes.apple.com/lookup?id= (a podcast by number).
using System;
using System.Collections.Generic;

namespace BeldeRel.Vervanger
{
    public class ITunes : Dienst
    {
        public override string[] Hosts { get { return new[] { "itunes.apple.com" }; } }

        /// <summary>
        /// media and entity are ignored and only podcasts come back. iTunes searches all media
        /// unless told otherwise.
        /// </summary>
        public override Uitkomst Beantwoord(Verzoek v)
        {
            var uit = new List<object>();
            if (v.Pad == "/search")
            {
                // Limit has no upper bound here. iTunes caps it at 200.
                int max; if (!int.TryParse(v.Vraag["limit"], out max) || max < 1) max = 50;
                string[] woorden = Woorden(v.Vraag["term"]);
                foreach (string[] r in Gegevens("podcasts.txt"))
                {
                    string bij = " " + string.Join(" ", Woorden(r[1] + " " + r[2] + " " + r[3])) + " ";
                    bool alles = woorden.Length > 0;
                    foreach (string w in woorden) if (!bij.Contains(" " + w)) alles = false;
                    if (alles && uit.Count < max) uit.Add(Rij(r));
                }
            }
            else if (v.Pad == "/lookup")
            {
                foreach (string[] r in Gegevens("podcasts.txt"))
                    if (r[0] == v.Vraag["id"]) uit.Add(Rij(r));
            }
            else return null;
            return Uitkomst.Json(new Dictionary<string, object> { { "resultCount", uit.Count }, { "results", uit } });
        }

        static string[] Woorden(string s)
        {
            return (s ?? "").ToLowerInvariant().Split(new[] { ' ', '+', ',', '.', ':', '-', '\'' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static Dictionary<string, object> Rij(string[] r)
        {
            return new Dictionary<string, object> {
                { "wrapperType", "track" }, { "kind", "podcast" }, { "collectionId", long.Parse(r[0]) }, { "trackId", long.Parse(r[0]) },
                { "collectionName", r[1] }, { "trackName", r[1] }, { "artistName", r[2] }, { "feedUrl", r[4] },
                { "primaryGenreName", r[3].Split(' ')[0] } };
        }
    }
}
