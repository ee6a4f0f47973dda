using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace BeldeRel
{
    /// <summary>
    /// The TV and radio guide, and the helpers to fetch from the internet and read JSON
    /// (also used by Lucht, Podcasts and Sinterklaas).
    /// </summary>
    internal static partial class Gids
    {
        public static string laatsteFout = "";

        /// <summary>
        /// The text without BOM; throws when it fails. With MAATJE_INTERNET set, https://host/path?q is
        /// fetched as $MAATJE_INTERNET/host/path?q, so one stand-in on this computer can play every service.
        /// </summary>
        public static string Haal(string url)
        {
            var verzoek = (HttpWebRequest)WebRequest.Create(Adres(url));
            verzoek.UserAgent = "BeldeRel";
            verzoek.Timeout = 15000;
            verzoek.ReadWriteTimeout = 30000;
            verzoek.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (var antwoord = (HttpWebResponse)verzoek.GetResponse())
            using (var stroom = antwoord.GetResponseStream())
            using (var geheugen = new MemoryStream())
            {
                stroom.CopyTo(geheugen);
                Encoding codering = Encoding.UTF8;
                try { if (!string.IsNullOrEmpty(antwoord.CharacterSet)) codering = Encoding.GetEncoding(antwoord.CharacterSet.Trim('"')); } catch { }
                return codering.GetString(geheugen.ToArray()).TrimStart('\uFEFF');
            }
        }

        /// <summary>
        /// With a window in the background (Maatje first says bezig, the result follows when ready);
        /// without a window (self-tests) it waits for the result.
        /// </summary>
        public static Antwoord Opzoeken(string bezig, Func<string> werk)
        {
            if (Hulpjes.UiContext == null) return Antwoord.Info(werk());
            return Antwoord.Actie(bezig, () => { Hulpjes.InAchtergrond(werk); return ""; }, false);
        }

        public static string Adres(string url)
        {
            string omleiding = Environment.GetEnvironmentVariable("MAATJE_INTERNET");
            if (string.IsNullOrEmpty(omleiding)) return url;
            Uri u = new Uri(url);
            return omleiding.TrimEnd('/') + "/" + u.Host + u.PathAndQuery;
        }

        /// <summary>A Dictionary for an object, object[] for an array, otherwise the value itself.</summary>
        public static object Json(string tekst)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 }.DeserializeObject(tekst);
        }

        public static object Veld(object bron, string sleutel)
        {
            var d = bron as IDictionary<string, object>;
            object w;
            return d != null && sleutel != null && d.TryGetValue(sleutel, out w) ? w : null;
        }

        public static object[] Rij(object bron, string sleutel)
        {
            return (sleutel == null ? bron : Veld(bron, sleutel)) as object[] ?? new object[0];
        }

        public static string Tekst(object bron, string sleutel)
        {
            return Convert.ToString(Veld(bron, sleutel), CultureInfo.InvariantCulture) ?? "";
        }

        public static string TijdTekst(DateTime t)
        {
            return Engels.Aan ? t.ToString("h:mm tt", Engels.EN) : t.ToString("H:mm", CultureInfo.InvariantCulture);
        }

        public static string WanneerTekstVoor(DateTime t)
        {
            int dagen = (t.Date - DateTime.Today).Days;
            if (Engels.Aan)
            {
                string dag = dagen == 0 ? "today" : dagen == 1 ? "tomorrow" : dagen == -1 ? "yesterday" : "on " + t.ToString("dddd, MMMM d", Engels.EN);
                return dag + " at " + TijdTekst(t);
            }
            string d = dagen == 0 ? "vandaag" : dagen == 1 ? "morgen" : dagen == -1 ? "gisteren" : "op " + t.ToString("dddd d MMMM", new CultureInfo("nl-NL"));
            return d + " om " + TijdTekst(t);
        }

        /// <summary>What to say when Haal failed: nietGevonden for a 404, geenInternet for anything else.</summary>
        public static string Mislukt(Exception ex, string nietGevonden, string geenInternet)
        {
            var r = (ex as WebException)?.Response as HttpWebResponse;
            return r != null && r.StatusCode == HttpStatusCode.NotFound ? nietGevonden : geenInternet;
        }
    }
}
