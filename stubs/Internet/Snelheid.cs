// VERVANGER (stand-in) for the speed test server (speed.cloudflare.com), not part of Maatje itself.
// Maatje is pointed at it with MAATJE_SNELHEID_SERVER=http://127.0.0.1:<port>/speed.cloudflare.com/
// /meta says where the server is (airport code from Data/snelheid.txt), /__down?bytes=N sends N bytes,
// /__up accepts what is sent.
using System.Collections.Generic;

namespace BeldeRel.Vervanger
{
    public class Snelheid : Dienst
    {
        public override string[] Hosts { get { return new[] { "speed.cloudflare.com" }; } }

        public override Uitkomst Beantwoord(Verzoek v)
        {
            switch (v.Pad)
            {
                case "/meta":
                    return Uitkomst.Json(new Dictionary<string, object> { { "colo", new Dictionary<string, object> { { "iata", Gegevens("snelheid.txt")[0][0] } } } });
                case "/__down":
                    long n;
                    if (!long.TryParse(v.Vraag["bytes"], out n) || n < 0) return new Uitkomst { Code = 400, Tekst = "bytes?" };
                    var u = new Uitkomst { Soort = "application/octet-stream", Nullen = n };
                    u.Koppen["Server-Timing"] = "cfRequestDuration;dur=0.1";
                    return u;
                case "/__up":
                    return new Uitkomst { Soort = "text/plain", Tekst = "" };
            }
            return null;
        }
    }
}
