/*
 * Gathers appointments from up to three calendar sources and links Google Calendar. Agendas
 * decides which sources take part: the own calendar always, Outlook when present, and Google when
 * its token file holds tokens. It also turns a named calendar in a sentence into a source key,
 * picks where new appointments go, and merges every source's appointments by start time. When a
 * source fails, that failure becomes a sentence for the user. GoogleAgenda signs in through the
 * browser with a loopback listener and PKCE, keeps the tokens and the client secret in one
 * encrypted four-line file under a shared lock, renews the access token before each API call, and
 * maps Google events to and from Afspraak.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BeldeRel
{
    // The calendars: Maatje's own, Outlook and Google. Which take part, which one a sentence names,
    // and all appointments together in order.
    internal static class Agendas
    {
        /// <summary>
        /// Shared single instances; Bron and Actief compare against these exact objects, so a
        /// source list built here can be searched with Contains.
        /// </summary>
        public static readonly AgendaBron Eigen = new EigenAgenda();
        public static readonly AgendaBron Outlook = new OutlookAgenda();
        public static readonly AgendaBron Google = new GoogleAgenda();

        // Where new appointments go: the saved choice if that calendar takes part, else Outlook
        // classic if present, else the own calendar.
        public static string StandaardSleutel
        {
            get
            {
                // The saved key is checked each time, not once: a saved "google" that is no longer
                // linked falls through to Outlook, or to "eigen" when Outlook is absent too.
                string s = Hulpjes.Instelling("standaardagenda", "");
                AgendaBron b = Bron(s);
                // "alle" has no source of its own (Bron returns null for it), so it is accepted by
                // name before the membership test.
                if (s == "alle" || (b != null && Actief().Contains(b))) return s;
                return Outlook.Aanwezig ? "outlook" : "eigen";
            }
        }

        /// <summary>
        /// True as soon as Outlook is present or Google is linked, because the own calendar is
        /// always counted.
        /// </summary>
        public static bool MeerDanEen { get { return Actief().Count > 1; } }

        // Which calendar a sentence names: "google", "outlook", "eigen", "alle", or null.
        public static string Genoemd(string ruw)
        {
            // Each match is tried in turn and the first decisive one wins: "mijn google agenda"
            // gives "google", "maatjes kalender" gives "eigen", and "alle agenda's" gives "alle".
            // A bare "mijn agenda" decides nothing, so the next match is tried, and null comes
            // back when none decides.
            foreach (Match m in Regex.Matches(ruw ?? "", @"\b(?:(mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?\b", RegexOptions.IgnoreCase))
            {
                string soort = m.Groups[2].Value.ToLowerInvariant();
                if (soort == "google" || soort == "outlook") return soort;
                if (soort.Length > 0) return "eigen";
                // Only reached when no calendar kind was named, so "alle google agenda's" still
                // gives "google".
                if (Regex.IsMatch(m.Groups[1].Value, @"^(?:alle|al\s+mijn|beide|all)$", RegexOptions.IgnoreCase)) return "alle";
            }
            return null;
        }

        // The own calendar always, Outlook classic if present, Google if linked.
        public static List<AgendaBron> Actief()
        {
            // The order is own, Outlook, Google; Lees reads in this order before sorting.
            List<AgendaBron> uit = new List<AgendaBron> { Eigen };
            if (Outlook.Aanwezig) uit.Add(Outlook);
            if (GoogleAgenda.Gekoppeld) uit.Add(Google);
            return uit;
        }

        public static AgendaBron Bron(string sleutel)
        {
            // An unknown key, null or "alle" gives null, which callers such as Doel and
            // StandaardSleutel treat as "not a single source".
            foreach (AgendaBron b in new AgendaBron[] { Eigen, Outlook, Google })
                if (b.Sleutel == sleutel) return b;
            return null;
        }

        // "alle" is every calendar that takes part, otherwise the one named.
        public static List<AgendaBron> Doel(string wie)
        {
            if (wie == "alle") return Actief();
            // A missing or unknown name falls back to the default calendar, so the list normally
            // holds one source.
            return new List<AgendaBron> { Bron(wie) ?? Bron(StandaardSleutel) };
        }

        // All appointments of the calendars that take part, by start time. A calendar that fails
        // adds a sentence to fouten, and the others carry on.
        public static List<Afspraak> Lees(DateTime van, DateTime tot, List<string> fouten)
        {
            List<Afspraak> alles = new List<Afspraak>();
            foreach (AgendaBron b in Actief())
            {
                // Each source is read on its own, so one failure still leaves the others'
                // appointments in the result.
                try { alles.AddRange(b.Lees(van, tot)); }
                // A source that isn't ready gives its reason as an InvalidOperationException. A
                // WebException derives from it too, but its text is not for the user.
                catch (Exception ex)
                {
                    // The exact type is compared, not "is", so only a plain
                    // InvalidOperationException (such as the not-linked or sign-in-again text from
                    // GoogleAgenda.Toegang) reaches the user. Every subclass, including
                    // WebException, gets the general sentence with the source's name.
                    fouten.Add(ex.GetType() == typeof(InvalidOperationException) ? ex.Message : Engels.T("Ik kon " + b.Naam + " niet lezen.", "I couldn't read " + b.Naam + "."));
                }
            }
            // OrderBy is a stable sort, so appointments with equal start times keep the source
            // order from Actief.
            return alles.OrderBy(a => a.Start).ToList();
        }

        // A small window to fill in Google's client id, then linking starts. Null if the user cancels.
        public static string KoppelVenster(Form eigenaar)
        {
            // The form is disposed on return, which is why the two fields are read before leaving
            // the using block.
            using (Form f = new Form())
            {
                f.Text = Engels.T("Google Agenda koppelen", "Link Google Calendar");
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterParent;
                f.MinimizeBox = false; f.MaximizeBox = false;
                f.ClientSize = new Size(520, 250);
                Label uitleg = new Label
                {
                    Left = 12, Top = 12, Width = 496, Height = 80,
                    Text = Engels.T("Maak in Google Cloud Console (console.cloud.google.com) een OAuth-client van het soort 'Desktop-app', zet de Google Calendar API aan, en plak hier de client-id en het clientgeheim. Daarna log je in bij Google in je browser.",
                                    "In Google Cloud Console (console.cloud.google.com) make an OAuth client of the type 'Desktop app', turn on the Google Calendar API, and paste the client ID and client secret here. Then you sign in to Google in your browser.")
                };
                Label l1 = new Label { Left = 12, Top = 100, Width = 496, Text = Engels.T("Client-id:", "Client ID:") };
                // Both fields start filled from what is saved, so linking again only needs an OK.
                TextBox id = new TextBox { Left = 12, Top = 122, Width = 496, Text = GoogleAgenda.ClientId };
                Label l2 = new Label { Left = 12, Top = 152, Width = 496, Text = Engels.T("Clientgeheim:", "Client secret:") };
                TextBox geheim = new TextBox { Left = 12, Top = 174, Width = 496, Text = GoogleAgenda.ClientGeheim };
                Button ok = new Button { Text = Engels.T("Koppelen", "Link"), Left = 332, Top = 210, Width = 85, DialogResult = DialogResult.OK };
                Button nee = new Button { Text = Engels.T("Annuleren", "Cancel"), Left = 423, Top = 210, Width = 85, DialogResult = DialogResult.Cancel };
                f.Controls.AddRange(new Control[] { uitleg, l1, id, l2, geheim, ok, nee });
                f.AcceptButton = ok; f.CancelButton = nee;
                // Cancel or closing the window gives null; the caller then has nothing to say.
                if ((eigenaar != null ? f.ShowDialog(eigenaar) : f.ShowDialog()) != DialogResult.OK) return null;
                string c = id.Text.Trim();
                // An empty id also gives null, like cancelling, and nothing is saved.
                if (c.Length == 0) return null;
                if (!c.EndsWith(".apps.googleusercontent.com", StringComparison.OrdinalIgnoreCase))
                    return Engels.T("Dat is geen client-id van Google. Die eindigt op .apps.googleusercontent.com. Zeg nog eens koppel google agenda.",
                                    "That isn't a Google client ID. It ends in .apps.googleusercontent.com. Say link google calendar again.");
                // The id is saved before Koppel runs, because Koppel and the token exchange read
                // ClientId from the settings.
                Hulpjes.ZetInstelling("googleclientid", c);
                // The secret is always passed as a non-null string, even when empty. Koppel
                // therefore always replaces the saved secret and clears old tokens when the window
                // is used.
                return GoogleAgenda.Koppel(geheim.Text.Trim());
            }
        }
    }

    // Google Calendar (the account's primary calendar) through Google's Calendar API, after signing in
    // in the browser. The tokens and the client secret are kept encrypted in the data folder, like the mail password.
    internal class GoogleAgenda : AgendaBron
    {
        const string Bestand = "google-agenda.dat";
        const string AuthAdres = "https://accounts.google.com/o/oauth2/v2/auth";
        const string TokenAdres = "https://oauth2.googleapis.com/token";
        const string Afspraken = "https://www.googleapis.com/calendar/v3/calendars/primary/events";
        const string Bereik = "https://www.googleapis.com/auth/calendar.events";
        /// <summary>
        /// Guards every read and write of the token file. Monitor locks are re-entrant, so
        /// BewaarSleutels can read ClientGeheim through LeesBestand while already holding it.
        /// </summary>
        static readonly object Slot = new object();

        /// <summary>Opens Google's sign-in address and says whether that worked; the tests fetch it themselves.</summary>
        internal static Func<string, bool> OpenInBrowser = u => Hulpjes.Start(u);

        public static string ClientId { get { return Hulpjes.Instelling("googleclientid", ""); } }
        /// <summary>
        /// Field 3 of the four-line file; empty when there is no file or the file cannot be
        /// decrypted.
        /// </summary>
        public static string ClientGeheim { get { string[] d = LeesBestand(); return d != null ? d[3] : ""; } }
        /// <summary>
        /// Decrypts the file on every call; only true when the access token or the refresh token is
        /// non-empty.
        /// </summary>
        public static bool Gekoppeld { get { return LeesSleutels() != null; } }

        public override string Sleutel { get { return "google"; } }
        public override string Naam { get { return Engels.T("Google Agenda", "Google Calendar"); } }
        /// <summary>
        /// Google takes part in Actief only when linked, unlike the own calendar.
        /// </summary>
        public override bool Aanwezig { get { return Gekoppeld; } }

        public override bool Klaar(out string fout)
        {
            fout = Gekoppeld ? null : Engels.T("Google Agenda is nog niet gekoppeld. Zeg eerst koppel google agenda.", "Google Calendar isn't linked yet. First say link google calendar.");
            return fout == null;
        }

        // ---------------------------------------------------------------- linking

        // Signing in the way Google wants for desktop programs: the browser opens Google's sign-in page,
        // Google sends the browser back to an address on 127.0.0.1 where Maatje listens, with a code
        // that is exchanged (with PKCE) for tokens. The waiting happens in the background.
        public static string Koppel(string geheim = null)
        {
            if (ClientId.Length == 0)
                return Engels.T("Er is nog geen client-id van Google. Zeg koppel google agenda.", "There's no Google client ID yet. Say link google calendar.");
            // A secret from the window replaces the saved one. The window only comes without a valid
            // client id, so the old keys are of no use any more.
            if (geheim != null) BewaarSleutels("", "", DateTime.UtcNow, geheim);
            // 32 random bytes become 43 Base64Url characters, the shortest verifier PKCE allows.
            string verifier = Willekeurig(32);
            string challenge;
            // The S256 challenge is the Base64Url of the SHA-256 of the verifier's ASCII bytes;
            // only the verifier goes along later in the token exchange.
            using (SHA256 sha = SHA256.Create()) challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            // The random state comes back on the redirect, and WachtOpGoogle accepts the code only
            // when it matches.
            string staat = Willekeurig(16);
            // Binding to port 0 lets the operating system pick a free loopback port. It is
            // released at once so that HttpListener can claim it for the redirect address.
            TcpListener vrij = new TcpListener(IPAddress.Loopback, 0);
            vrij.Start();
            int poort = ((IPEndPoint)vrij.LocalEndpoint).Port;
            vrij.Stop();
            string terug = "http://127.0.0.1:" + poort + "/";
            HttpListener luisteraar = new HttpListener();
            try
            {
                // The prefix must end in "/" and match the redirect_uri sent to Google exactly, or
                // the browser's return request is not picked up.
                luisteraar.Prefixes.Add(terug);
                luisteraar.Start();
            }
            catch
            {
                luisteraar.Close();
                return Engels.T("Het lukte niet om het koppelen met Google te beginnen.", "Couldn't start linking with Google.");
            }
            // access_type=offline together with prompt=consent asks Google to return a refresh
            // token, which Toegang later needs to renew access.
            string url = AuthAdres + "?client_id=" + Uri.EscapeDataString(ClientId) + "&redirect_uri=" + Uri.EscapeDataString(terug)
                + "&response_type=code&scope=" + Uri.EscapeDataString(Bereik) + "&code_challenge=" + challenge
                + "&code_challenge_method=S256&state=" + staat + "&access_type=offline&prompt=consent";
            if (!OpenInBrowser(url))
            {
                luisteraar.Close();
                return Engels.T("Het lukte niet om je browser te openen.", "Couldn't open your browser.");
            }
            Hulpjes.InAchtergrond(delegate
            {
                // Runs in the background; the returned sentence is the outcome of linking. The
                // finally closes the listener whether the wait times out, succeeds or throws.
                try { return WachtOpGoogle(luisteraar, staat, verifier, terug); }
                finally { try { luisteraar.Close(); } catch { } }
            });
            // Returned at once, before the user has signed in; the real result comes from the
            // background work.
            return Engels.T("Ik open Google in je browser. Log daar in en geef Maatje toegang tot je agenda. Ik zeg het als het gelukt is.",
                            "Opening Google in your browser. Sign in there and give Maatje access to your calendar. I'll tell you when it's done.");
        }

        static string WachtOpGoogle(HttpListener luisteraar, string staat, string verifier, string terug)
        {
            var taak = luisteraar.GetContextAsync();
            // The browser gets five minutes to return. After that the listener is closed by
            // Koppel's finally, and a late redirect finds no one listening.
            if (!taak.Wait(TimeSpan.FromMinutes(5)))
                return Engels.T("Google gaf geen antwoord. Zeg nog eens koppel google agenda als je het opnieuw wilt proberen.", "Google didn't answer. Say link google calendar to try again.");
            HttpListenerContext c = taak.Result;
            string code = c.Request.QueryString["code"];
            // Both a code and a matching state are needed. A Google error redirect carries no
            // code, so goed is false and the error text is checked below.
            bool goed = !string.IsNullOrEmpty(code) && c.Request.QueryString["state"] == staat;
            string fout = c.Request.QueryString["error"];
            try
            {
                // The browser gets a short page before the token exchange. Writing errors are
                // swallowed so that a closed tab does not stop the linking.
                byte[] b = Encoding.UTF8.GetBytes("<html><body style=\"font-family:sans-serif;font-size:150%\">"
                    + (goed ? Engels.T("Klaar. Je kunt dit venster sluiten en teruggaan naar Maatje.", "Done. You can close this window and go back to Maatje.")
                            : Engels.T("Het koppelen is niet gelukt. Ga terug naar Maatje.", "Linking didn't work. Go back to Maatje."))
                    + "</body></html>");
                c.Response.ContentType = "text/html; charset=utf-8";
                c.Response.ContentLength64 = b.Length;
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
            catch { }
            if (!goed)
                return fout == "access_denied"
                    ? Engels.T("Je hebt Maatje geen toegang tot je Google Agenda gegeven. Ik koppel niets.", "You didn't give Maatje access to your Google Calendar. I won't link anything.")
                    : Engels.T("Het koppelen met Google is niet gelukt.", "Linking with Google didn't work.");
            try
            {
                // Authorization-code exchange: the verifier proves this program started the
                // sign-in. The client secret is added only when one is saved, and redirect_uri
                // must repeat the one used earlier.
                string antwoord = Stuur("POST", TokenAdres, "code=" + Uri.EscapeDataString(code) + "&client_id=" + Uri.EscapeDataString(ClientId)
                    + (ClientGeheim.Length > 0 ? "&client_secret=" + Uri.EscapeDataString(ClientGeheim) : "")
                    + "&code_verifier=" + verifier + "&grant_type=authorization_code&redirect_uri=" + Uri.EscapeDataString(terug), null);
                object j = Gids.Json(antwoord);
                string toegang = Gids.Tekst(j, "access_token");
                if (toegang.Length == 0) return Engels.T("Het koppelen met Google is niet gelukt.", "Linking with Google didn't work.");
                // A missing refresh_token is saved as empty. Toegang then asks for a new sign-in
                // once the access token expires.
                BewaarSleutels(toegang, Gids.Tekst(j, "refresh_token"), Verloopt(j));
            }
            catch { return Engels.T("Het koppelen met Google is niet gelukt.", "Linking with Google didn't work."); }
            return Engels.T("Gelukt! Google Agenda is gekoppeld. Zeg bijvoorbeeld: zet in mijn google agenda: kapper vrijdag om 3 uur.",
                            "Done! Google Calendar is linked. For example, say: add to my google calendar: hairdresser friday at 3 pm.");
        }

        // The client secret stays, so linking again works without the window.
        public static void Ontkoppel()
        {
            // Writing empty tokens makes LeesSleutels return null, so Gekoppeld becomes false
            // while field 3 keeps the secret. Write errors are ignored.
            lock (Slot) { try { BewaarSleutels("", "", DateTime.UtcNow); } catch { } }
        }

        // ---------------------------------------------------------------- tokens

        static string Pad() { return Path.Combine(Hulpjes.MaatjeMap(), Bestand); }

        // Access token, refresh token, when the first expires, and the client secret; null without tokens.
        static string[] LeesSleutels()
        {
            string[] d = LeesBestand();
            // A file that exists but has both tokens empty (after Ontkoppel, or after the window
            // saved only a secret) counts as not linked.
            return d != null && (d[0].Length > 0 || d[1].Length > 0) ? d : null;
        }

        static string[] LeesBestand()
        {
            lock (Slot)
            {
                try
                {
                    if (!File.Exists(Pad())) return null;
                    // Decrypted with the current Windows user's key; a file from another user or a
                    // damaged file lands in the catch and counts as absent.
                    string s = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(Pad()), null, DataProtectionScope.CurrentUser));
                    string[] d = s.Split('\n');
                    // Exactly four newline-separated fields: access token, refresh token, expiry
                    // ticks and secret. Any other count is treated as no file.
                    return d.Length == 4 ? d : null;
                }
                catch { return null; }
            }
        }

        // Without geheim, the saved client secret stays.
        static void BewaarSleutels(string toegang, string vernieuw, DateTime verloopt, string geheim = null)
        {
            lock (Slot)
            {
                // The expiry is stored as UTC ticks, so Toegang can rebuild it with
                // DateTimeKind.Utc.
                string tekst = toegang + "\n" + vernieuw + "\n" + verloopt.ToUniversalTime().Ticks + "\n" + (geheim ?? ClientGeheim);
                File.WriteAllBytes(Pad(), ProtectedData.Protect(Encoding.UTF8.GetBytes(tekst), null, DataProtectionScope.CurrentUser));
            }
        }

        static DateTime Verloopt(object j)
        {
            int s;
            // Without a readable expires_in, one hour is assumed.
            if (!int.TryParse(Gids.Tekst(j, "expires_in"), out s)) s = 3600;
            // Renewal starts a minute early: expires_in 3600 is stored as 3540 seconds from now,
            // so a token is not used right at its end.
            return DateTime.UtcNow.AddSeconds(s - 60);
        }

        // A valid access token; an expired one is replaced using the refresh token.
        static string Toegang()
        {
            string[] d = LeesSleutels();
            if (d == null) throw new InvalidOperationException(Engels.T("Google Agenda is nog niet gekoppeld. Zeg eerst koppel google agenda.", "Google Calendar isn't linked yet. First say link google calendar."));
            long ticks;
            // The access token is used as long as it is non-empty and its stored expiry is still
            // ahead; otherwise a refresh follows.
            if (d[0].Length > 0 && long.TryParse(d[2], out ticks) && new DateTime(ticks, DateTimeKind.Utc) > DateTime.UtcNow) return d[0];
            // No refresh token means renewing is impossible, and the user must sign in again.
            if (d[1].Length == 0) throw new InvalidOperationException(Opnieuw());
            string antwoord;
            try
            {
                antwoord = Stuur("POST", TokenAdres, "client_id=" + Uri.EscapeDataString(ClientId)
                    + (ClientGeheim.Length > 0 ? "&client_secret=" + Uri.EscapeDataString(ClientGeheim) : "")
                    + "&grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(d[1]), null);
            }
            catch (WebException ex)
            {
                // 400 or 401: Google no longer knows the refresh token (revoked or expired).
                HttpWebResponse r = ex.Response as HttpWebResponse;
                // This becomes a plain InvalidOperationException, so Agendas.Lees shows the
                // sign-in-again sentence. Other web errors are rethrown and get the general
                // sentence.
                if (r != null && ((int)r.StatusCode == 400 || (int)r.StatusCode == 401)) throw new InvalidOperationException(Opnieuw());
                throw;
            }
            object j = Gids.Json(antwoord);
            string nieuw = Gids.Tekst(j, "access_token");
            if (nieuw.Length == 0) throw new InvalidOperationException(Opnieuw());
            string vernieuw = Gids.Tekst(j, "refresh_token");
            // Google may or may not send a new refresh token; the old one is kept when none comes.
            BewaarSleutels(nieuw, vernieuw.Length > 0 ? vernieuw : d[1], Verloopt(j));
            return nieuw;
        }

        static string Opnieuw()
        {
            return Engels.T("Google Agenda wil dat je opnieuw inlogt. Zeg koppel google agenda.", "Google Calendar wants you to sign in again. Say link google calendar.");
        }

        // Sends a request to Google (through Gids.Adres) and returns the answer's text. With sleutel
        // a Bearer token goes along and the body is JSON, otherwise a form.
        static string Stuur(string methode, string url, string inhoud, string sleutel)
        {
            HttpWebRequest verzoek = (HttpWebRequest)WebRequest.Create(Gids.Adres(url));
            verzoek.Method = methode;
            verzoek.UserAgent = "BeldeRel";
            // 15 seconds to get a response and 30 for reading or writing the body.
            verzoek.Timeout = 15000;
            verzoek.ReadWriteTimeout = 30000;
            // Token requests pass null here and so are sent as a form; calendar calls pass the
            // access token and send JSON.
            if (sleutel != null) verzoek.Headers[HttpRequestHeader.Authorization] = "Bearer " + sleutel;
            if (inhoud != null)
            {
                byte[] b = Encoding.UTF8.GetBytes(inhoud);
                verzoek.ContentType = sleutel != null ? "application/json; charset=utf-8" : "application/x-www-form-urlencoded";
                verzoek.ContentLength = b.Length;
                using (Stream s = verzoek.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            // GetResponse throws a WebException on HTTP error codes, which Toegang inspects for
            // 400 and 401.
            using (HttpWebResponse antwoord = (HttpWebResponse)verzoek.GetResponse())
            using (StreamReader r = new StreamReader(antwoord.GetResponseStream(), Encoding.UTF8))
                return r.ReadToEnd();
        }

        static string Willekeurig(int bytes)
        {
            byte[] b = new byte[bytes];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return Base64Url(b);
        }

        static string Base64Url(byte[] b)
        {
            // Base64 made URL-safe, as PKCE and the state need: padding dropped, '+' becomes '-'
            // and '/' becomes '_'. 16 bytes give 22 characters.
            return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        // ---------------------------------------------------------------- appointments

        static string Rfc3339(DateTime t)
        {
            // With a Local DateTime, "K" writes the offset, such as "+01:00". A UTC value would
            // give "Z", which is written out as "+00:00" for one consistent form.
            return t.ToString("yyyy-MM-dd'T'HH:mm:ssK", System.Globalization.CultureInfo.InvariantCulture).Replace("Z", "+00:00");
        }

        // Start and end with a time, or as a date for an all-day appointment.
        static string AlsJson(Afspraak a, bool nieuw)
        {
            var d = new Dictionary<string, object>();
            d["summary"] = a.Onderwerp ?? "";
            d["location"] = a.Plek ?? "";
            if (a.HeleDag)
            {
                d["start"] = new Dictionary<string, object> { { "date", a.Start.ToString("yyyy-MM-dd") } };
                // Google's end date is exclusive, so an all-day item whose end is not after its
                // start ends on the next day. For example, a start and end on the same date become
                // an end of the following date.
                d["end"] = new Dictionary<string, object> { { "date", (a.Eind > a.Start ? a.Eind : a.Start.AddDays(1)).ToString("yyyy-MM-dd") } };
            }
            else
            {
                // Kind is forced to Local so that Rfc3339 writes the machine's offset, even for an
                // Unspecified time.
                d["start"] = new Dictionary<string, object> { { "dateTime", Rfc3339(DateTime.SpecifyKind(a.Start, DateTimeKind.Local)) } };
                d["end"] = new Dictionary<string, object> { { "dateTime", Rfc3339(DateTime.SpecifyKind(a.Eind, DateTimeKind.Local)) } };
            }
            // A new one gets the reminder Maatje promises, as OutlookAgenda sets it: 15 minutes before, or for
            // an all-day item 720 minutes before its midnight start, which is noon the day before.
            if (nieuw) d["reminders"] = new Dictionary<string, object> { { "useDefault", false }, { "overrides", new[] { new Dictionary<string, object> { { "method", "popup" }, { "minutes", a.HeleDag ? 720 : 15 } } } } };
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(d);
        }

        static DateTime Moment(object veld, out bool heleDag)
        {
            string tijd = Gids.Tekst(veld, "dateTime");
            heleDag = tijd.Length == 0;
            // A timed event is converted from Google's offset to local time; an event with only a
            // date is all-day and is read as local midnight.
            if (!heleDag) return DateTimeOffset.Parse(tijd, System.Globalization.CultureInfo.InvariantCulture).LocalDateTime;
            return DateTime.ParseExact(Gids.Tekst(veld, "date"), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }

        public override List<Afspraak> Lees(DateTime van, DateTime tot)
        {
            List<Afspraak> uit = new List<Afspraak>();
            string token = Toegang();
            // Empty means the first page. Each answer's nextPageToken fetches the next page of up
            // to 250 events until none is left.
            string pagina = "";
            do
            {
                // singleEvents=true expands a series into separate occurrences. Each occurrence
                // carries recurringEventId, which sets Herhaalt below.
                string url = Afspraken + "?singleEvents=true&orderBy=startTime&maxResults=250"
                    + "&timeMin=" + Uri.EscapeDataString(Rfc3339(DateTime.SpecifyKind(van, DateTimeKind.Local)))
                    + "&timeMax=" + Uri.EscapeDataString(Rfc3339(DateTime.SpecifyKind(tot, DateTimeKind.Local)))
                    + (pagina.Length > 0 ? "&pageToken=" + Uri.EscapeDataString(pagina) : "");
                // The token is fetched once before the loop and reused for every page of this
                // read.
                object j = Gids.Json(Stuur("GET", url, null, token));
                foreach (object e in Gids.Rij(j, "items"))
                {
                    // Cancelled occurrences of a series can still be listed, so they are skipped.
                    if (Gids.Tekst(e, "status") == "cancelled") continue;
                    bool heleDag, h2;
                    Afspraak a = new Afspraak
                    {
                        Bron = this, Id = Gids.Tekst(e, "id"), Item = Gids.Tekst(e, "id"),
                        Onderwerp = Gids.Tekst(e, "summary"), Plek = Gids.Tekst(e, "location"),
                        Herhaalt = Gids.Tekst(e, "recurringEventId").Length > 0,
                    };
                    a.Start = Moment(Gids.Veld(e, "start"), out heleDag);
                    a.Eind = Moment(Gids.Veld(e, "end"), out h2);
                    // Only the start decides all-day; the end's flag (h2) is not used.
                    a.HeleDag = heleDag;
                    uit.Add(a);
                }
                pagina = Gids.Tekst(j, "nextPageToken");
            } while (pagina.Length > 0);
            return uit;
        }

        public override void Maak(Afspraak a)
        {
            // The new event is sent with Maatje's reminder (nieuw is true). The id from Google's
            // answer ties the Afspraak to this source for a later Weg or Bewaar.
            object j = Gids.Json(Stuur("POST", Afspraken, AlsJson(a, true), Toegang()));
            a.Id = Gids.Tekst(j, "id");
            a.Item = a.Id;
            a.Bron = this;
        }

        public override void Weg(Afspraak a)
        {
            // Deletes by Google's event id; the id is escaped because it goes into the path.
            Stuur("DELETE", Afspraken + "/" + Uri.EscapeDataString(a.Id), null, Toegang());
        }

        public override void Bewaar(Afspraak a)
        {
            // PATCH changes only the fields that are sent. Because nieuw is false, no reminders
            // are sent, and the event's existing reminders stay as they were.
            Stuur("PATCH", Afspraken + "/" + Uri.EscapeDataString(a.Id), AlsJson(a, false), Toegang());
        }
    }
}
