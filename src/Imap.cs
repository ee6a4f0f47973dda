/*
 * Reads and updates mail over IMAP on a TLS socket, and takes the fetched raw messages apart as
 * MIME. Imap.Verbind connects and checks the greeting. After that each command passes through
 * Opdracht, or through OpdrachtMetStukken when a search carries UTF-8 literals; both tag the
 * command, send it and gather the server's untagged lines until the tagged completion. Responses
 * are read byte by byte from one shared buffer, so line text and {n} literal bytes come off the
 * stream in order. Koppen and Bericht hand their literals to Mime.Velden and Mime.Lees, which
 * recurse through multipart and embedded messages into header fields, text, HTML and attachments.
 * The UID commands expect Login and Selecteer to have run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // Een kleine IMAP-cliënt over TLS, met wachtwoord.
    internal class Imap : IDisposable
    {
        /// <summary>
        /// Set by Verbind and closed by Dispose; the TLS stream held in stroom sits on top of its
        /// network stream.
        /// </summary>
        private TcpClient tcp;
        private Stream stroom;
        /// <summary>
        /// Command tag counter; each command pre-increments it and formats it as M plus at least
        /// three digits, so the third command is tagged M003 and the thousandth M1000.
        /// </summary>
        private int volgnummer;
        /// <summary>
        /// Read buffer shared by every read: buffer holds the last chunk from the stream, bufferVan
        /// is the next unread index and bufferTot the end of valid data; both start at zero, so the
        /// first LeesByte fills it.
        /// </summary>
        private readonly byte[] buffer = new byte[65536];
        private int bufferVan, bufferTot;

        public void Verbind(string host, int poort)
        {
            if (string.IsNullOrEmpty(host)) throw new InvalidOperationException("Geen mailserver ingesteld.");
            // ORs TLS 1.2 into a process-wide setting, leaving any protocols already enabled in
            // place.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            tcp = new TcpClient();
            // With these timeouts a stalled read or write fails with an exception after 60 seconds
            // instead of blocking.
            tcp.ReceiveTimeout = 60000; tcp.SendTimeout = 60000;
            tcp.Connect(host, poort);
            // Passing false means disposing the SslStream also disposes the network stream; with
            // no validation callback, a server certificate that fails the default checks for host
            // makes AuthenticateAsClient throw.
            var ssl = new SslStream(tcp.GetStream(), false);
            ssl.AuthenticateAsClient(host);
            stroom = ssl;
            // The first line must be the untagged greeting; a BYE or anything else throws, and the
            // open socket is left for Dispose.
            string begin = LeesRegel();
            if (!begin.StartsWith("* OK") && !begin.StartsWith("* PREAUTH"))
                throw new IOException("De mailserver begroet niet goed: " + begin);
        }

        public void Dispose()
        {
            // LOGOUT goes first while the stream still works; each step is wrapped on its own so a
            // dead connection, or a Verbind that failed halfway, still lets the later steps run,
            // and null fields are skipped.
            try { if (stroom != null) Opdracht("LOGOUT"); } catch { }
            try { if (stroom != null) stroom.Dispose(); } catch { }
            try { if (tcp != null) tcp.Close(); } catch { }
        }

        private int LeesByte()
        {
            // Refills only when every buffered byte is used; a Read of zero bytes means the server
            // closed the connection.
            if (bufferVan >= bufferTot)
            {
                bufferTot = stroom.Read(buffer, 0, buffer.Length);
                bufferVan = 0;
                if (bufferTot <= 0) throw new IOException("De verbinding met de mailserver is weggevallen.");
            }
            return buffer[bufferVan++];
        }

        // Een regel tot LF; CR wordt overgeslagen.
        private string LeesRegel()
        {
            // Bytes are gathered first and decoded as UTF-8 in one go, so a multi-byte character
            // that spans two buffer refills still decodes; a CR anywhere in the line is dropped,
            // not only one before LF.
            var m = new MemoryStream();
            while (true)
            {
                int b = LeesByte();
                if (b == '\n') break;
                if (b == '\r') continue;
                m.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(m.ToArray());
        }
        // Precies n bytes, zoals een letterlijk {n} blok.
        private byte[] LeesBytes(int n)
        {
            // Goes through LeesByte so literal bytes already pulled into the buffer together with
            // the preceding line are consumed in order; n of zero gives an empty array.
            var d = new byte[n];
            for (int i = 0; i < n; i++) d[i] = (byte)LeesByte();
            return d;
        }

        private void Schrijf(string s)
        {
            var d = Encoding.UTF8.GetBytes(s);
            stroom.Write(d, 0, d.Length);
            stroom.Flush();
        }

        // Eén antwoordregel van de server, met de letterlijke blokken die erin zaten.
        public class Regel
        {
            /// <summary>
            /// Tekst holds the whole logical line, with each literal's place marked by a NUL
            /// character after its {n}; Letterlijk holds the literal bytes in the same order.
            /// </summary>
            public string Tekst = "";
            public List<byte[]> Letterlijk = new List<byte[]>();
        }

        /// <summary>
        /// A line ending in {n} announces n raw bytes followed by more of the same response, so the
        /// loop reads the bytes, marks them and keeps reading lines. Example: the line '* 5 FETCH
        /// (UID 12 BODY[] {342}', then 342 bytes, then ')' yield Tekst '* 5 FETCH (UID 12 BODY[]
        /// {342}' plus a NUL plus ')', with one 342-byte literal.
        /// </summary>
        private Regel LeesAntwoordregel()
        {
            var r = new Regel();
            string regel = LeesRegel();
            while (true)
            {
                var m = Regex.Match(regel, @"\{(\d+)\}$");
                r.Tekst += regel;
                if (!m.Success) break;
                r.Letterlijk.Add(LeesBytes(int.Parse(m.Groups[1].Value)));
                r.Tekst += "\0";
                regel = LeesRegel();
            }
            return r;
        }

        // Stuurt een opdracht en geeft alle antwoordregels terug, tot aan de eigen afsluitregel toe.
        private List<Regel> Opdracht(string opdracht, params byte[][] letterlijk)
        {
            // Tags are unique per connection; the loop below ends the command only on a line that
            // begins with this tag and a space, so untagged lines and continuations never end it.
            string label = "M" + (++volgnummer).ToString("000");
            Schrijf(label + " " + opdracht + "\r\n");
            var uit = new List<Regel>();
            int teller = 0;
            while (true)
            {
                var r = LeesAntwoordregel();
                if (r.Tekst.StartsWith("+"))
                {
                    // De server wil de volgende data hebben (in deze vorm komen alleen de letterlijk-opdrachten voor).
                    if (teller < letterlijk.Length) { stroom.Write(letterlijk[teller], 0, letterlijk[teller].Length); teller++; }
                    Schrijf("\r\n");
                    continue;
                }
                // The tagged line ends the command: OK returns the untagged lines collected so
                // far, while NO or BAD becomes an IOException carrying Foutmelding's text.
                if (r.Tekst.StartsWith(label + " "))
                {
                    string rest = r.Tekst.Substring(label.Length + 1);
                    if (rest.StartsWith("OK")) return uit;
                    throw new IOException(Foutmelding(rest));
                }
                // Every untagged line is kept, including unrelated ones such as EXISTS; callers
                // pick theirs by prefix.
                if (r.Tekst.StartsWith("* ")) uit.Add(r);
            }
        }

        // Een server-antwoord in mensentaal; bij aanmeldfouten geen nare code maar wat je ervan doet.
        private static string Foutmelding(string rest)
        {
            // Keywords are matched in lowercase, so any failure text mentioning authentication,
            // login, credentials or password, for instance '[AUTHENTICATIONFAILED] Invalid
            // credentials', gets the password hint; other texts follow a fixed prefix.
            string klein = rest.ToLowerInvariant();
            if (klein.Contains("authenticat") || klein.Contains("login") || klein.Contains("credentials") || klein.Contains("password"))
                return Engels.T("De mailserver wijst het wachtwoord af. Controleer je mailadres en wachtwoord (zeg: koppel mijn mail). Bij Gmail en iCloud heb je een app-wachtwoord nodig.",
                                "The mail server rejects the password. Check your address and password (say: link my mail). Gmail and iCloud need an app password.");
            return Engels.T("De mailserver zegt: ", "The mail server says: ") + rest;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again: the input a"b\c becomes "a\"b\\c".
        /// </summary>
        private static string Quote(string s) { return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }

        // Een zoekterm veilig meegeven: pure ASCII gaat met aanhalingstekens, anders als letterlijk.
        public static string Tekst(string s)
        {
            // Non-ASCII or line-break text becomes a marker: the UTF-8 byte count in braces, then
            // the text between two NUL characters, which Zoek later turns into a real literal. For
            // 'café' the count is 5, not 4.
            foreach (char c in s)
                if (c > 127 || c == '\r' || c == '\n')
                    return "{" + Encoding.UTF8.GetByteCount(s) + "}\0" + s + "\0";
            return Quote(s);
        }

        public void Login(string gebruiker, string wachtwoord)
        {
            // Name and password always go as quoted strings via Quote, never as literals.
            Opdracht("LOGIN " + Quote(gebruiker) + " " + Quote(wachtwoord));
        }

        public void Selecteer(string map)
        {
            // SELECT makes this mailbox the one later UID commands act on; a NO reply throws.
            Opdracht("SELECT " + Quote(map));
        }

        // Zoekt; de uitkomst zijn UIDs. Tekst met accenten gaat mee als letterlijk in UTF-8 (CHARSET UTF-8).
        public List<int> Zoek(string criteria)
        {
            // Each marker from Tekst is replaced by its bare {n}, and its text is queued as UTF-8
            // bytes in order. Example: 'FROM ' plus the marker for 'café' becomes 'FROM {5}' with
            // one 5-byte piece, sent with CHARSET UTF-8; ASCII-only criteria go through Opdracht
            // unchanged.
            var lits = new List<byte[]>();
            string vast = Regex.Replace(criteria, @"\{(\d+)\}\0([^\0]*)\0", m => { lits.Add(Encoding.UTF8.GetBytes(m.Groups[2].Value)); return "{" + m.Groups[1].Value + "}"; });
            var uitkomst = new List<int>();
            var regels = lits.Count == 0
                ? Opdracht("UID SEARCH " + vast)
                : OpdrachtMetStukken("UID SEARCH CHARSET UTF-8 " + vast, lits);
            foreach (var r in regels)
            {
                if (!r.Tekst.StartsWith("* SEARCH")) continue;
                // Substring(8) skips the '* SEARCH' prefix: '* SEARCH 4 9 17' gives UIDs 4, 9 and
                // 17, and a bare '* SEARCH' gives none.
                foreach (Match g in Regex.Matches(r.Tekst.Substring(8), @"\d+"))
                    uitkomst.Add(int.Parse(g.Value));
            }
            return uitkomst;
        }

        // Als Opdracht, maar met de uit Zoek herschreven opdracht en de stukken bij de letterlijk-ophaal.
        private List<Regel> OpdrachtMetStukken(string opdracht, List<byte[]> stukken)
        {
            string label = "M" + (++volgnummer).ToString("000");
            // The lookbehind splits right after each {n} and keeps it in the preceding piece: 'UID
            // SEARCH CHARSET UTF-8 FROM {5} SUBJECT {3}' gives 'UID SEARCH CHARSET UTF-8 FROM
            // {5}', ' SUBJECT {3}' and a final empty piece.
            var delen = Regex.Split(opdracht, @"(?<=\{\d+\})");
            var uit = new List<Regel>();
            int teller = 0;
            // Only the text up to the first literal marker is sent now; the rest waits for the
            // server's continuation.
            Schrijf(label + " " + delen[0] + "\r\n");
            while (true)
            {
                var r = LeesAntwoordregel();
                if (r.Tekst.StartsWith("+"))
                {
                    // Each '+' continuation gets the next literal's bytes, then the next piece
                    // plus CRLF; after the last literal the piece is empty, so the CRLF closes the
                    // command line. In the example the first '+' sends five bytes and ' SUBJECT
                    // {3}', the second three bytes and a bare CRLF.
                    if (teller < stukken.Count) stroom.Write(stukken[teller], 0, stukken[teller].Length);
                    teller++;
                    string stuk = teller < delen.Length ? delen[teller] : "";
                    Schrijf(stuk + "\r\n");
                    continue;
                }
                if (r.Tekst.StartsWith(label + " "))
                {
                    string rest = r.Tekst.Substring(label.Length + 1);
                    if (rest.StartsWith("OK")) return uit;
                    throw new IOException(Foutmelding(rest));
                }
                if (r.Tekst.StartsWith("* ")) uit.Add(r);
            }
        }

        /// <summary>
        /// Datum stays DateTime.MinValue when neither the server date nor the Date header parses;
        /// Velden is empty when no header literal came back.
        /// </summary>
        public class Kop
        {
            public int Uid;
            public bool Gelezen;
            public DateTime Datum;
            public List<KeyValuePair<string, string>> Velden;
        }

        // Koppen van een reeks UIDs ineens (datums uit de server, dus ook zonder eigenlijke datums in de koppen).
        public List<Kop> Koppen(List<int> uids)
        {
            var uit = new List<Kop>();
            if (uids.Count == 0) return uit;
            var lijst = new List<string>();
            foreach (int uid in uids) lijst.Add(uid.ToString());
            // One FETCH covers all UIDs as a comma list such as '4,9,17'; BODY.PEEK leaves the
            // \Seen flag unchanged, and the six named header fields come back as a literal.
            var regels = Opdracht("UID FETCH " + string.Join(",", lijst.ToArray()) + " (UID FLAGS INTERNALDATE BODY.PEEK[HEADER.FIELDS (FROM TO SUBJECT DATE MESSAGE-ID CONTENT-TYPE)])");
            foreach (var r in regels)
            {
                // Results come in server order, not in the order of uids; lines without a UID are
                // skipped.
                if (!r.Tekst.Contains(" FETCH ")) continue;
                var k = new Kop();
                var mu = Regex.Match(r.Tekst, @"\bUID (\d+)");
                if (!mu.Success) continue;
                k.Uid = int.Parse(mu.Groups[1].Value);
                // Counts as read when \Seen appears inside the FLAGS list.
                k.Gelezen = Regex.IsMatch(r.Tekst, @"FLAGS \([^)]*\\Seen");
                var md = Regex.Match(r.Tekst, @"INTERNALDATE ""([^""]+)""");
                DateTime d;
                // INTERNALDATE has a space-padded day, which Trim removes, so the one- and
                // two-digit day formats cover both cases; the zone offset in the string fixes the
                // instant, which is then shown in local time.
                if (md.Success && DateTime.TryParseExact(md.Groups[1].Value.Trim(), new[] { "d-MMM-yyyy HH:mm:ss zzz", "dd-MMM-yyyy HH:mm:ss zzz" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d))
                    k.Datum = d.ToLocalTime();
                k.Velden = r.Letterlijk.Count > 0 ? Mime.Velden(Encoding.UTF8.GetString(r.Letterlijk[0])) : new List<KeyValuePair<string, string>>();
                // When INTERNALDATE is missing or unparsable, the Date header is used, minus a
                // trailing comment in parentheses such as '(UTC)', parsed with the invariant
                // culture.
                if (k.Datum == DateTime.MinValue && DateTime.TryParse(Regex.Replace(Mime.KopVeld(k.Velden, "Date"), @"\s*\([^)]*\)\s*$", ""),
                        CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out d))
                    k.Datum = d.ToLocalTime();
                uit.Add(k);
            }
            return uit;
        }

        // Het ruwe bericht, compleet met bijlagen.
        public byte[] Bericht(int uid)
        {
            // BODY.PEEK[] fetches the entire raw message without setting \Seen; the first literal
            // of the first FETCH line is the message, and a reply with none throws.
            var regels = Opdracht("UID FETCH " + uid + " (BODY.PEEK[])");
            foreach (var r in regels)
                if (r.Tekst.Contains(" FETCH ") && r.Letterlijk.Count > 0) return r.Letterlijk[0];
            throw new IOException(Engels.T("De mailserver gaf het bericht niet.", "The mail server did not return the message."));
        }

        public void MarkeerGelezen(int uid)
        {
            // +FLAGS adds \Seen and keeps the message's other flags.
            Opdracht("UID STORE " + uid + " +FLAGS (\\Seen)");
        }
    }

    // Een berichtje uit elkaar trekken (MIME): tekst, html en bijlagen, én met Base64/Quoted-Printable decoderen.
    internal static class Mime
    {
        /// <summary>
        /// Result of Lees: Velden holds only the outermost header, Tekst the first text/plain part
        /// that is not blank, Html the first text/html part, and Bijlagen every part kept as an
        /// attachment.
        /// </summary>
        public class Deel
        {
            public string Tekst;
            public string Html;
            public List<KeyValuePair<string, string>> Velden = new List<KeyValuePair<string, string>>();
            public List<MailBijlage> Bijlagen = new List<MailBijlage>();
        }

        public static Deel Lees(byte[] ruw)
        {
            var d = new Deel();
            LeesIn(ruw, d, true);
            // An HTML-only message still gets plain text, derived from the HTML.
            if (d.Tekst == null && d.Html != null) d.Tekst = HtmlNaarTekst(d.Html);
            return d;
        }

        /// <summary>
        /// Called once for the whole message and again for each multipart piece or embedded
        /// message, all filling the same Deel.
        /// </summary>
        private static void LeesIn(byte[] ruw, Deel d, bool bovenste)
        {
            // Kop en lijf van elkaar; de kop is altijd ASCII (ook met =?utf-8?b?...?= erin), dat mag zo.
            int eind = ZoekLegeRegel(ruw);
            // Without a blank line the whole input counts as header and the body is empty.
            string kop = Encoding.UTF8.GetString(ruw, 0, eind < 0 ? ruw.Length : eind);
            byte[] lijf = eind < 0 ? new byte[0] : Sub(ruw, eind, ruw.Length - eind);
            var velden = Velden(kop);
            if (bovenste) d.Velden = velden;
            string ct = KopVeld(velden, "Content-Type");
            string type = Regex.Match(ct, @"^\s*([^;\s]+)").Groups[1].Value.ToLowerInvariant();
            string codering = KopVeld(velden, "Content-Transfer-Encoding").Trim().ToLowerInvariant();
            string dispositie = KopVeld(velden, "Content-Disposition");
            string bestand = Parameter(dispositie, "filename");
            if (bestand.Length == 0) bestand = Parameter(ct, "name");
            bool bijlage = dispositie.TrimStart().StartsWith("attachment", StringComparison.OrdinalIgnoreCase)
                           || (bestand.Length > 0 && !type.StartsWith("text/"));

            if (type.StartsWith("multipart/"))
            {
                string grens = Parameter(ct, "boundary");
                // A multipart without a boundary parameter is dropped entirely.
                if (grens.Length == 0) return;
                foreach (var stuk in Splits(lijf, grens)) LeesIn(stuk, d, false);
                return;
            }
            // An embedded message with attachment disposition skips this and is kept whole as an
            // attachment.
            if (type == "message/rfc822" && !bijlage)
            { LeesIn(Decodeer(lijf, codering), d, false); return; }   // bericht in bericht

            byte[] inhoud = Decodeer(lijf, codering);
            if (bijlage)
            {
                // Unnamed attachments get a generic word, a running number and an Extensie suffix:
                // with two attachments already collected, an unnamed image/png gets number 3 and
                // '.png'.
                var b = new MailBijlage
                {
                    Naam = bestand.Length > 0 ? bestand : Engels.T("bijlage", "attachment") + (d.Bijlagen.Count + 1) + Extensie(type),
                    Grootte = inhoud.Length,
                    Inhoud = inhoud
                };
                d.Bijlagen.Add(b);
                return;
            }
            // A missing Content-Type counts as plain text; a later text/plain part replaces an
            // earlier one only if that one was blank.
            if (type == "text/plain" || type.Length == 0)
            {
                string t = NaarTekst(inhoud, Parameter(ct, "charset"));
                if (d.Tekst == null || d.Tekst.Trim().Length == 0) d.Tekst = t;
            }
            else if (type == "text/html")
            {
                if (d.Html == null) d.Html = NaarTekst(inhoud, Parameter(ct, "charset"));
            }
            else if (bestand.Length > 0 || type.StartsWith("image/") || type.StartsWith("application/"))
            {
                // Parts that are not attachments land here: a text type other than plain or HTML
                // is kept only when it has a file name, image and application parts are kept
                // anyway, and anything else, such as text/calendar without a name, is dropped.
                var b = new MailBijlage
                {
                    Naam = bestand.Length > 0 ? bestand : Engels.T("bijlage", "attachment") + (d.Bijlagen.Count + 1) + Extensie(type),
                    Grootte = inhoud.Length,
                    Inhoud = inhoud
                };
                d.Bijlagen.Add(b);
            }
        }

        private static string Extensie(string type)
        {
            // Only four types get a real extension; everything else gets .bin.
            switch (type)
            {
                case "image/jpeg": return ".jpg";
                case "image/png": return ".png";
                case "image/gif": return ".gif";
                case "application/pdf": return ".pdf";
                default: return ".bin";
            }
        }

        private static byte[] Sub(byte[] b, int van, int lengte)
        {
            // A negative length gives an empty array instead of an exception.
            var d = new byte[Math.Max(0, lengte)];
            Array.Copy(b, van, d, 0, d.Length);
            return d;
        }

        // Het lege regeltje tussen kop en lijf (CRLF CRLF, of LF LF bij foutieve berichtjes).
        private static int ZoekLegeRegel(byte[] b)
        {
            // Returns the index right after the blank line, where the body starts, or -1. For 'A:
            // x' CRLF CRLF 'body', the LF at index 5 is followed by CR LF, so 8 is returned.
            for (int i = 0; i + 1 < b.Length; i++)
            {
                if (b[i] == '\n' && b[i + 1] == '\n') return i + 2;
                if (b[i] == '\n' && i + 2 < b.Length && b[i + 1] == '\r' && b[i + 2] == '\n') return i + 3;
            }
            return -1;
        }

        // De onderdelen tussen de '--grens'; tussenliggende regels en het '--grens--'-einde laten we weg.
        private static List<byte[]> Splits(byte[] lijf, string grens)
        {
            var uit = new List<byte[]>();
            byte[] zoek = Encoding.ASCII.GetBytes("--" + grens);
            var posities = new List<int>();
            // A delimiter counts only at the start of a line; after a hit, i jumps past it so its
            // own bytes are not scanned again.
            for (int i = 0; i + zoek.Length <= lijf.Length; i++)
            {
                if (i > 0 && lijf[i - 1] != '\n') continue;
                if (!Gelijk(lijf, i, zoek)) continue;
                posities.Add(i);
                i += zoek.Length;
            }
            // The condition comes down to k < posities.Count; a last delimiter without the closing
            // '--' makes its part run to the end of the body.
            for (int k = 0; k + 1 < posities.Count || (k < posities.Count && k + 1 == posities.Count); k++)
            {
                int eind = posities[k] + zoek.Length;
                // '--' erachter betekent einde van de lijst.
                if (eind + 1 < lijf.Length && lijf[eind] == '-' && lijf[eind + 1] == '-') break;
                while (eind < lijf.Length && lijf[eind] != '\n') eind++;
                // Skips the rest of the delimiter line, including its LF, so a part starts at its
                // own first header line; the line break before the next delimiter stays in the
                // part.
                eind++;
                int volgend = (k + 1 < posities.Count) ? posities[k + 1] : lijf.Length;
                // Empty stretches, such as two delimiters on adjacent lines, produce no part.
                if (volgend > eind) uit.Add(Sub(lijf, eind, volgend - eind));
            }
            return uit;
        }

        private static bool Gelijk(byte[] b, int van, byte[] zoek)
        {
            // The caller's loop bound keeps van plus the pattern length within b.
            for (int i = 0; i < zoek.Length; i++) if (b[van + i] != zoek[i]) return false;
            return true;
        }

        private static byte[] Decodeer(byte[] lijf, string codering)
        {
            if (codering == "base64")
            {
                string s = Encoding.ASCII.GetString(lijf);
                // Line breaks and other non-alphabet characters are stripped, then the length is
                // cut to a multiple of four, so a 10-character remainder decodes its first 8; a
                // malformed string yields an empty array.
                s = Regex.Replace(s, @"[^A-Za-z0-9+/=]", "");
                try { return Convert.FromBase64String(s.Substring(0, s.Length - s.Length % 4)); }
                catch { return new byte[0]; }
            }
            if (codering == "quoted-printable")
            {
                string s = Encoding.ASCII.GetString(lijf);
                s = Regex.Replace(s, @"=\r?\n", "");     // zachte regeleindes
                var m = new MemoryStream();
                for (int i = 0; i < s.Length; i++)
                {
                    // Only '=' with two hex digits decodes; a lone or malformed '=' is copied as
                    // is.
                    if (s[i] == '=' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                    { m.WriteByte(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
                    else m.WriteByte((byte)s[i]);
                }
                return m.ToArray();
            }
            // Any other encoding, such as 7bit, 8bit or none, leaves the bytes unchanged.
            return lijf;
        }

        private static string NaarTekst(byte[] b, string charset)
        {
            Encoding e = Encoding.UTF8;
            // Quotes and spaces around the charset are trimmed; an unknown name keeps UTF-8.
            try { if (!string.IsNullOrEmpty(charset)) e = Encoding.GetEncoding(charset.Trim('"', ' ')); } catch { }
            string s = e.GetString(b);
            // Normalising to LF first keeps existing CRLF from doubling: 'a' CRLF 'b' LF 'c' ends
            // up with CRLF at both breaks.
            return s.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        // Kopregels: 'Naam: waarde', met doorlopende regels (beginnen met spatie/tab) samengevoegd.
        public static List<KeyValuePair<string, string>> Velden(string kop)
        {
            var uit = new List<KeyValuePair<string, string>>();
            // Folded lines are joined with one space before splitting, so a Subject continued on
            // an indented line becomes one field.
            string[] delen = Regex.Replace(kop.Replace("\r\n", "\n"), @"\n[ \t]+", " ").Split('\n');
            foreach (string regel in delen)
            {
                int dp = regel.IndexOf(':');
                // Lines without a colon, or starting with one, are skipped; repeated field names
                // are all kept in order.
                if (dp <= 0) continue;
                uit.Add(new KeyValuePair<string, string>(regel.Substring(0, dp).Trim(), DecodeerWoorden(regel.Substring(dp + 1).Trim())));
            }
            return uit;
        }

        public static string KopVeld(List<KeyValuePair<string, string>> velden, string naam)
        {
            // The first match wins, compared case-insensitively; a missing field gives an empty
            // string, never null.
            foreach (var v in velden)
                if (string.Equals(v.Key, naam, StringComparison.OrdinalIgnoreCase)) return v.Value;
            return "";
        }

        // Een parameter in een kopwaarde, bv boundary="xyz" of filename="..." (eventueel doorlopend).
        private static string Parameter(string veld, string naam)
        {
            // First the extended form name*=charset'language'value, percent-decoded by
            // Uri.UnescapeDataString; then the plain quoted or bare form. Both need the name right
            // after the start or a semicolon, so asking for name does not match filename.
            var m = Regex.Match(veld, @"(?:^|;)\s*" + naam + @"\*=(?:[^']*)'[^']*'([^;]+)", RegexOptions.IgnoreCase);  // filename*=utf-8''...
            if (m.Success) { try { return Uri.UnescapeDataString(m.Groups[1].Value.Trim()); } catch { } }
            m = Regex.Match(veld, @"(?:^|;)\s*" + naam + @"\s*=\s*(?:""([^""]*)""|([^;\s]+))", RegexOptions.IgnoreCase);
            if (!m.Success) return "";
            // Group 1 is the quoted value and group 2 the bare one; either may itself contain an
            // encoded word.
            return DecodeerWoorden(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
        }

        // Met =?utf-8?b?....?= en =?utf-8?q?....?= gecodeerde woorden in kopregels weer gewone tekst maken.
        public static string DecodeerWoorden(string s)
        {
            if (s.IndexOf("=?") < 0) return s;
            // Each encoded word is decoded in its own charset: B is Base64, Q is quoted-printable
            // with underscores standing for spaces, so '=?utf-8?q?a_b?=' becomes 'a b'. A word
            // that fails to decode stays as it was.
            string uit = Regex.Replace(s, @"=\?([^?]+)\?([bBqQ])\?([^?]*)\?=", m =>
            {
                try
                {
                    Encoding e = Encoding.GetEncoding(m.Groups[1].Value);
                    byte[] b;
                    if (m.Groups[2].Value.ToUpperInvariant() == "B")
                        b = Convert.FromBase64String(m.Groups[3].Value);
                    else
                        b = Decodeer(Encoding.ASCII.GetBytes(m.Groups[3].Value.Replace('_', ' ')), "quoted-printable");
                    return e.GetString(b);
                }
                catch { return m.Value; }
            });
            return Regex.Replace(uit, @"(?<=\?=)\s+(?==\?)", "");   // lege-ruimte tussen twee codeerwoorden weg
        }

        public static string NaamUitAdres(string van)
        {
            // Takes the display name before the angle brackets, without quotes; with no brackets
            // or an empty name, the address is used instead.
            var m = Regex.Match(van, @"^\s*""?([^""<]*?)""?\s*<([^>]+)>");
            if (m.Success && m.Groups[1].Value.Trim().Length > 0) return m.Groups[1].Value.Trim();
            return AdresUit(van);
        }

        public static string AdresUit(string van)
        {
            // Tries the text in angle brackets first, then the first token containing @, and
            // otherwise returns the trimmed input.
            var m = Regex.Match(van, @"<([^>]+)>");
            if (m.Success) return m.Groups[1].Value.Trim();
            m = Regex.Match(van, @"[^\s""<>,;]+@[^\s""<>,;]+");
            return m.Success ? m.Value : van.Trim();
        }

        // HTML wordt platte tekst: scripts en tags weg, regeleinden bij blokken, entiteiten gedecodeerd.
        public static string HtmlNaarTekst(string html)
        {
            if (string.IsNullOrEmpty(html)) return "";
            // Script, style and head blocks go together with their contents, so code and titles
            // don't end up in the text.
            string s = Regex.Replace(html.Replace("\r\n", "\n"), @"<(script|style|head)[^>]*>.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            s = Regex.Replace(s, @"<!--.*?-->", " ", RegexOptions.Singleline);
            // Breaks and block ends become line breaks before the generic removal below turns
            // every other tag into a space.
            s = Regex.Replace(s, @"<\s*(br|/p|/div|/li|/tr|/h[1-6]|/table|/blockquote)[^>]*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]+>", " ");
            // Entities are decoded only after tags are gone, so an encoded '&lt;b&gt;' survives as
            // text instead of being stripped as a tag.
            s = System.Net.WebUtility.HtmlDecode(s);
            // Includes the no-break space that &nbsp; decodes to; after that, spaces around line
            // breaks go and runs of blank lines shrink to one.
            s = Regex.Replace(s, @"[ \t\u00a0]+", " ");
            s = Regex.Replace(s, @" *\n *", "\n");
            s = Regex.Replace(s, @"\n{3,}", "\n\n");
            return s.Trim().Replace("\n", "\r\n");
        }
    }
}
