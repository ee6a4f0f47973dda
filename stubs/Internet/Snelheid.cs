// VERVANGER (stand-in) voor de snelheidstestserver (speed.cloudflare.com), geen deel van Maatje zelf.
// Maatje wordt erheen gewezen met MAATJE_SNELHEID_SERVER=http://127.0.0.1:<poort>/speed.cloudflare.com/
// /meta zegt waar de server staat (vliegveldcode uit Data/snelheid.txt), /__down?bytes=N stuurt N bytes,
// /__up neemt wat er gestuurd wordt aan.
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
