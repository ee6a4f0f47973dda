// VERVANGER (stand-in), not part of Maatje itself.
// Plays Google's sign-in for programs on the PC (OAuth 2.0 with PKCE) and Google Calendar (Calendar API v3,
// only the main calendar "primary"). A plain imitation of a sign-in service: nothing real from Google.
// - accounts.google.com/o/oauth2/v2/auth: "signs in at once" and sends the browser (with a meta refresh,
//   or a test that reads the page itself) on to redirect_uri?code=...&state=...
// - oauth2.googleapis.com/token: exchanges a code (with the right code_verifier) or a refresh token
//   for an access token.
// - www.googleapis.com/calendar/v3/calendars/primary/events: listing (timeMin/timeMax), creating, updating
//   (PATCH) and deleting events (with everything that was sent, such as reminders), in memory,
//   only with a valid Bearer token.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace BeldeRel.Vervanger
{
    /// <summary>
    /// Nothing is asked of the user before the code is issued.
    /// </summary>
    public class Google : Dienst
    {
        public override string[] Hosts { get { return new[] { "accounts.google.com", "oauth2.googleapis.com", "www.googleapis.com" }; } }

        private static readonly object slot = new object();
        // code -> challenge, client_id, redirect_uri
        private static readonly Dictionary<string, string[]> codes = new Dictionary<string, string[]>();
        private static readonly HashSet<string> toegang = new HashSet<string>();
        private static readonly HashSet<string> vernieuw = new HashSet<string>();
        // The events of the one calendar, by id, with everything that was sent (the tests look into it).
        public static readonly Dictionary<string, Dictionary<string, object>> afspraken = new Dictionary<string, Dictionary<string, object>>();

        private const string Pad = "/calendar/v3/calendars/primary/events";

        public override Uitkomst Beantwoord(Verzoek v)
        {
            lock (slot)
            {
                if (v.Host == "accounts.google.com" && v.Pad == "/o/oauth2/v2/auth") return Inloggen(v);
                if (v.Host == "oauth2.googleapis.com" && v.Pad == "/token" && v.Methode == "POST") return Sleutel(v);
                if (v.Host == "www.googleapis.com" && v.Pad.StartsWith(Pad)) return Agenda(v);
                return null;
            }
        }

        private static string Nieuw() { return Guid.NewGuid().ToString("N"); }

        private static Uitkomst Fout(int code, string fout)
        {
            // Errors here are a bare string under error. Google's token endpoint answers that way,
            // but the Calendar API puts an object with code and message under error.
            Uitkomst u = Uitkomst.Json(new Dictionary<string, object> { { "error", fout } });
            u.Code = code;
            return u;
        }

        private static Uitkomst Inloggen(Verzoek v)
        {
            string terug = v.Vraag["redirect_uri"] ?? "";
            if (!(v.Vraag["client_id"] ?? "").EndsWith(".apps.googleusercontent.com") || !terug.StartsWith("http://127.0.0.1:")
                || v.Vraag["response_type"] != "code" || v.Vraag["code_challenge_method"] != "S256" || string.IsNullOrEmpty(v.Vraag["code_challenge"]))
                return Fout(400, "invalid_request");
            string code = Nieuw();
            codes[code] = new[] { v.Vraag["code_challenge"], v.Vraag["client_id"], terug };
            string naar = terug + (terug.Contains("?") ? "&" : "?") + "code=" + code + "&state=" + HttpUtility.UrlEncode(v.Vraag["state"] ?? "")
                + "&scope=" + HttpUtility.UrlEncode(v.Vraag["scope"] ?? "");
            return new Uitkomst
            {
                Soort = "text/html; charset=utf-8",
                Tekst = "<html><head><meta http-equiv=\"refresh\" content=\"0;url=" + HttpUtility.HtmlAttributeEncode(naar) + "\"></head><body>Ingelogd.</body></html>"
            };
        }

        private static Uitkomst Sleutel(Verzoek v)
        {
            var f = HttpUtility.ParseQueryString(v.Inhoud);
            if (f["grant_type"] == "authorization_code")
            {
                string[] c;
                if (f["code"] == null || !codes.TryGetValue(f["code"], out c)) return Fout(400, "invalid_grant");
                codes.Remove(f["code"]);
                string berekend;
                using (SHA256 sha = SHA256.Create())
                    berekend = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(f["code_verifier"] ?? ""))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                // client_secret is never checked, while Google's token endpoint asks desktop
                // clients for it.
                if (berekend != c[0] || f["client_id"] != c[1] || f["redirect_uri"] != c[2]) return Fout(400, "invalid_grant");
                string t = Nieuw(), r = Nieuw();
                toegang.Add(t); vernieuw.Add(r);
                // The token is never removed from toegang, so it keeps working past the 3599
                // seconds it claims, unlike Google's access tokens, which expire.
                return Uitkomst.Json(new Dictionary<string, object> { { "access_token", t }, { "refresh_token", r }, { "expires_in", 3599 }, { "token_type", "Bearer" } });
            }
            if (f["grant_type"] == "refresh_token")
            {
                if (f["refresh_token"] == null || !vernieuw.Contains(f["refresh_token"])) return Fout(400, "invalid_grant");
                string t = Nieuw();
                toegang.Add(t);
                return Uitkomst.Json(new Dictionary<string, object> { { "access_token", t }, { "expires_in", 3599 }, { "token_type", "Bearer" } });
            }
            return Fout(400, "unsupported_grant_type");
        }

        private static DateTimeOffset Moment(object veld)
        {
            var d = (Dictionary<string, object>)veld;
            object w;
            if (d.TryGetValue("dateTime", out w)) return DateTimeOffset.Parse((string)w, System.Globalization.CultureInfo.InvariantCulture);
            return new DateTimeOffset(DateTime.ParseExact((string)d["date"], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
        }

        private static Uitkomst Agenda(Verzoek v)
        {
            string kop = v.Koppen["Authorization"] ?? "";
            if (!kop.StartsWith("Bearer ") || !toegang.Contains(kop.Substring(7))) return Fout(401, "unauthorized");
            string id = v.Pad.Length > Pad.Length + 1 ? v.Pad.Substring(Pad.Length + 1) : "";
            var json = new JavaScriptSerializer();
            if (id.Length == 0 && v.Methode == "GET")
            {
                // Parameters such as q, maxResults and pageToken are ignored, and all matches come
                // back in one page sorted by start. Google pages its results.
                DateTimeOffset van = DateTimeOffset.Parse(v.Vraag["timeMin"] ?? "0001-01-01T00:00:00Z", System.Globalization.CultureInfo.InvariantCulture);
                DateTimeOffset tot = DateTimeOffset.Parse(v.Vraag["timeMax"] ?? "9999-01-01T00:00:00Z", System.Globalization.CultureInfo.InvariantCulture);
                var l = new List<Dictionary<string, object>>();
                foreach (var a in afspraken.Values)
                    if (Moment(a["start"]) < tot && Moment(a["end"]) > van) l.Add(a);
                l.Sort((x, y) => Moment(x["start"]).CompareTo(Moment(y["start"])));
                return Uitkomst.Json(new Dictionary<string, object> { { "kind", "calendar#events" }, { "items", l } });
            }
            if (id.Length == 0 && v.Methode == "POST")
            {
                var a = json.Deserialize<Dictionary<string, object>>(v.Inhoud);
                if (!a.ContainsKey("start") || !a.ContainsKey("end")) return Fout(400, "required");
                a["id"] = Nieuw();
                a["status"] = "confirmed";
                afspraken[(string)a["id"]] = a;
                return Uitkomst.Json(a);
            }
            Dictionary<string, object> bestaand;
            if (!afspraken.TryGetValue(id, out bestaand)) return Fout(404, "notFound");
            if (v.Methode == "DELETE") { afspraken.Remove(id); return new Uitkomst { Code = 204, Soort = "text/plain", Tekst = "" }; }
            if (v.Methode == "PATCH")
            {
                foreach (var kv in json.Deserialize<Dictionary<string, object>>(v.Inhoud)) if (kv.Key != "id") bestaand[kv.Key] = kv.Value;
                return Uitkomst.Json(bestaand);
            }
            if (v.Methode == "GET") return Uitkomst.Json(bestaand);
            // PUT gives 405 here, whereas Google's API replaces a whole event with PUT.
            return Fout(405, "method");
        }
    }
}
