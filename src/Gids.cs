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
    /// De tv- en radiogids, en de hulpjes om iets van internet te halen en JSON te lezen
    /// (die gebruiken ook Lucht, Podcasts en Sinterklaas).
    /// </summary>
    internal static partial class Gids
    {
        /// <summary>De laatste fout bij het ophalen, voor de zelftests.</summary>
        public static string laatsteFout = "";

        /// <summary>
        /// Haalt een adres op en geeft de tekst terug (zonder BOM). Gooit een fout als het niet lukt.
        /// Met de omgevingsinstelling MAATJE_INTERNET wordt https://host/pad?q opgehaald als
        /// $MAATJE_INTERNET/host/pad?q, zodat één vervanger op deze computer alle diensten kan spelen.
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
        /// Iets opzoeken op internet: met een venster op de achtergrond (eerst zegt Maatje bezig, de uitkomst
        /// komt als hij er is); zonder venster (zelftests) wordt erop gewacht.
        /// </summary>
        public static Antwoord Opzoeken(string bezig, Func<string> werk)
        {
            if (Hulpjes.UiContext == null) return Antwoord.Info(werk());
            return Antwoord.Actie(bezig, () => { Hulpjes.InAchtergrond(werk); return ""; }, false);
        }

        /// <summary>Het adres om op te halen: met MAATJE_INTERNET wordt https://host/pad?q $MAATJE_INTERNET/host/pad?q.</summary>
        public static string Adres(string url)
        {
            string omleiding = Environment.GetEnvironmentVariable("MAATJE_INTERNET");
            if (string.IsNullOrEmpty(omleiding)) return url;
            Uri u = new Uri(url);
            return omleiding.TrimEnd('/') + "/" + u.Host + u.PathAndQuery;
        }

        /// <summary>Leest JSON: een Dictionary voor een object, object[] voor een rij, anders de waarde zelf.</summary>
        public static object Json(string tekst)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 }.DeserializeObject(tekst);
        }

        /// <summary>Een veld van een JSON-object, of null.</summary>
        public static object Veld(object bron, string sleutel)
        {
            var d = bron as IDictionary<string, object>;
            object w;
            return d != null && sleutel != null && d.TryGetValue(sleutel, out w) ? w : null;
        }

        /// <summary>Een rij uit een JSON-object (sleutel null: de bron zelf). Geen rij: een lege rij.</summary>
        public static object[] Rij(object bron, string sleutel)
        {
            return (sleutel == null ? bron : Veld(bron, sleutel)) as object[] ?? new object[0];
        }

        /// <summary>Een veld als tekst (getallen zonder taalinstelling); nooit null.</summary>
        public static string Tekst(object bron, string sleutel)
        {
            return Convert.ToString(Veld(bron, sleutel), CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>Een tijd: "18:00", in het Engels "6:00 PM".</summary>
        public static string TijdTekst(DateTime t)
        {
            return Engels.Aan ? t.ToString("h:mm tt", Engels.EN) : t.ToString("H:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>Wanneer iets is: "vandaag om 20:30", "morgen om 9:00", "op vrijdag 12 december om 18:00".</summary>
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
