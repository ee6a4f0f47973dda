/*
 * Offers one configured mail account as a MailBron, reading through the Imap client and sending
 * through SmtpClient. Each read operation opens its own connection with Verbind, which logs in and
 * selects INBOX, and the using block disposes it, which logs out. Lijst and Zoek turn search
 * results into MailBericht headers via Haal and Van. A message's Id is its IMAP UID as text, which
 * Laad parses back to fetch, parse and mark that message. Beantwoord and Stuur both end in Smtp,
 * with Beantwoord passing the original Message-ID for the threading headers.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;

namespace BeldeRel
{
    // Mail via IMAP (om te lezen) en SMTP (om te sturen) met een normaal mailadres, met wachtwoord.
    internal class ImapMail : MailBron
    {
        /// <summary>
        /// Supplies address, server names, login name and password; Wachtwoord() is called at each
        /// use.
        /// </summary>
        private readonly MailAccount acc;

        public ImapMail(MailAccount a) { acc = a; }

        /// Het mailaccount achter deze koppeling.
        public MailAccount Account { get { return acc; } }
        public override string Naam { get { return acc.Adres; } }
        public override List<string> Accounts() { return new List<string> { acc.Adres + Engels.T(" - gekoppeld via de mailserver", " - linked through the mail server") }; }

        public override bool Klaar(out string fout)
        {
            fout = null;
            // Only address and password are checked here; an empty IMAP server name is caught
            // later by Imap.Verbind.
            if (acc.Adres.Length == 0 || acc.Wachtwoord() == null)
            { fout = Engels.T("Je mail is nog niet gekoppeld. Zeg: koppel mijn mail.", "Your mail isn't linked yet. Say: link my mail."); return false; }
            return true;
        }

        private Imap Verbind()
        {
            string f; if (!Klaar(out f)) throw new InvalidOperationException(f);
            var i = new Imap();
            // TLS starts right after connecting, matching the fixed port 993; the login name falls
            // back to the address when Gebruiker is empty.
            i.Verbind(acc.Imap, 993);
            i.Login(acc.Gebruiker.Length > 0 ? acc.Gebruiker : acc.Adres, acc.Wachtwoord());
            i.Selecteer("INBOX");
            return i;
        }

        private MailBericht Van(Imap.Kop k)
        {
            // The Id is the UID, which IMAP defines only within its mailbox, here INBOX.
            var b = new MailBericht { Bron = this, Id = k.Uid.ToString(), Gelezen = k.Gelezen, Datum = k.Datum };
            string van = Mime.KopVeld(k.Velden, "From");
            b.Van = Mime.NaamUitAdres(van); b.VanAdres = Mime.AdresUit(van);
            b.Aan = Mime.KopVeld(k.Velden, "To");
            b.Onderwerp = Mime.KopVeld(k.Velden, "Subject");
            b.MessageId = Mime.KopVeld(k.Velden, "Message-ID");
            string ct = Mime.KopVeld(k.Velden, "Content-Type").ToLowerInvariant();
            // A guess from the top-level Content-Type only; Laad later sets it from the
            // attachments actually found.
            b.HeeftBijlage = ct.Contains("multipart/mixed") || ct.Contains("application/");
            return b;
        }

        public override List<MailBericht> Lijst(int aantal, bool alleenNieuw)
        {
            using (var i = Verbind())
            {
                // UNSEEN limits the search to unread messages, ALL takes the whole mailbox.
                var uids = i.Zoek(alleenNieuw ? "UNSEEN" : "ALL");
                return Haal(i, uids, aantal);
            }
        }

        // De koppen van de nieuwste treffers in één keer over dezelfde verbinding ophalen.
        private List<MailBericht> Haal(Imap i, List<int> uids, int aantal)
        {
            var uit = new List<MailBericht>();
            if (uids.Count == 0) return uit;
            // Descending UIDs put the most recently added messages first, since IMAP gives new
            // messages higher UIDs: with uids 3, 10, 7 and aantal 2, UIDs 10 and 7 are fetched.
            // The caller's list is sorted and trimmed in place.
            uids.Sort(); uids.Reverse();
            if (uids.Count > aantal) uids.RemoveRange(aantal, uids.Count - aantal);
            foreach (var k in i.Koppen(uids)) uit.Add(Van(k));
            // Koppen returns server order, so the result is sorted again by date, newest first;
            // undated messages, at MinValue, go last.
            uit.Sort((a, b) => b.Datum.CompareTo(a.Datum));
            return uit;
        }

        public override List<MailBericht> Zoek(string van, string tekst, bool metBijlage, DateTime? sinds, int aantal)
        {
            using (var i = Verbind())
            {
                var delen = new List<string>();
                // Space-joined criteria must all match; the text is sought in subject or body, and
                // non-ASCII values travel as Imap.Tekst markers that switch the search to UTF-8.
                if (van != null) delen.Add("FROM " + Imap.Tekst(van));
                if (tekst != null) delen.Add("OR SUBJECT " + Imap.Tekst(tekst) + " BODY " + Imap.Tekst(tekst));
                // HEADER searches for this text within the Content-Type field, so it finds
                // messages whose top-level type is multipart/mixed.
                if (metBijlage) delen.Add("HEADER Content-Type multipart/mixed");
                // SINCE takes a date only; the invariant culture gives the English month
                // abbreviation IMAP expects.
                if (sinds != null) delen.Add("SINCE " + sinds.Value.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture));
                if (delen.Count == 0) delen.Add("ALL");
                return Haal(i, i.Zoek(string.Join(" ", delen.ToArray())), aantal);
            }
        }

        public override void Laad(MailBericht b)
        {
            using (var i = Verbind())
            {
                // Bericht uses BODY.PEEK, so the message stays unread until the explicit
                // MarkeerGelezen below; a failure there is ignored so the loaded content still
                // counts.
                var d = Mime.Lees(i.Bericht(int.Parse(b.Id)));
                b.Tekst = d.Tekst ?? "";
                b.Bijlagen = d.Bijlagen;
                // Links each attachment back to this source.
                foreach (var bj in b.Bijlagen) bj.Bron = this;
                b.HeeftBijlage = b.Bijlagen.Count > 0;
                if (b.MessageId.Length == 0) b.MessageId = Mime.KopVeld(d.Velden, "Message-ID");
                try { i.MarkeerGelezen(int.Parse(b.Id)); b.Gelezen = true; } catch { }
            }
        }

        public override void Bewaar(MailBijlage bijlage, string pad)
        {
            // Writes the bytes already held since Laad, without contacting the server; null
            // content gives an empty file.
            System.IO.File.WriteAllBytes(pad, bijlage.Inhoud ?? new byte[0]);
        }

        // Antwoord maken en met SMTP versturen (In-Reply-To/References zetten, het oorspronkelijke berichtje erin geciteerd).
        public override void Beantwoord(MailBericht b, string tekst, bool allen)
        {
            // Replies go to the sender's address, or to the From display text when no address was
            // found; with allen, each To address except the account's own and the sender's is
            // appended.
            string aan = b.VanAdres.Length > 0 ? b.VanAdres : b.Van;
            if (allen)
                foreach (string deel in (b.Aan ?? "").Split(new[] { ',', ';' }))
                {
                    string a = Mime.AdresUit(deel);
                    if (!string.IsNullOrEmpty(a) && a.Contains("@") && !a.Equals(acc.Adres, StringComparison.OrdinalIgnoreCase) && !a.Equals(aan, StringComparison.OrdinalIgnoreCase)) aan += "," + a;
                }
            // 'Re: ' is added unless the subject already starts with Re: in any letter case and
            // spacing.
            string onderwerp = System.Text.RegularExpressions.Regex.IsMatch(b.Onderwerp, @"^\s*re\s*:", System.Text.RegularExpressions.RegexOptions.IgnoreCase) ? b.Onderwerp : "Re: " + b.Onderwerp;
            // Body layout: the new text, a blank line, an attribution line with the original date
            // in the current culture and the sender's name, then every original line prefixed with
            // '> '.
            var lijf = new System.Text.StringBuilder(tekst).Append("\r\n\r\n");
            lijf.Append(Engels.T("Op ", "On ")).Append(b.Datum.ToString("d MMMM yyyy HH:mm", System.Globalization.CultureInfo.CurrentCulture)).Append(" ").Append(b.Van).Append(Engels.T(" schreef:", " wrote:")).Append("\r\n");
            foreach (string reg in (b.Tekst ?? "").Replace("\r\n", "\n").Split('\n')) lijf.Append("> ").Append(reg).Append("\r\n");
            Smtp(aan, onderwerp, lijf.ToString(), b.MessageId);
        }

        public override void Stuur(string aan, string onderwerp, string tekst)
        {
            Smtp(aan, onderwerp, tekst, null);
        }

        private void Smtp(string aan, string onderwerp, string tekst, string antwoordOp)
        {
            using (var smtp = new SmtpClient(acc.Smtp, 587))
            using (var m = new MailMessage())
            {
                // Port 587 with EnableSsl: SmtpClient upgrades the plain connection with STARTTLS
                // before logging in.
                smtp.EnableSsl = true;
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.Credentials = new System.Net.NetworkCredential(acc.Gebruiker.Length > 0 ? acc.Gebruiker : acc.Adres, acc.Wachtwoord());
                smtp.Timeout = 30000;
                m.From = new MailAddress(acc.Adres);
                // Recipients may be separated by commas or semicolons; blank entries are skipped,
                // and an unparsable address makes MailAddress throw before anything is sent.
                foreach (string a in aan.Split(new[] { ',', ';' }))
                { if (a.Trim().Length > 0) m.To.Add(new MailAddress(a.Trim())); }
                m.Subject = onderwerp;
                m.SubjectEncoding = Encoding.UTF8;
                m.Body = tekst;
                m.BodyEncoding = Encoding.UTF8;
                // Both threading headers carry just the original Message-ID.
                if (!string.IsNullOrEmpty(antwoordOp)) { m.Headers.Add("In-Reply-To", antwoordOp); m.Headers.Add("References", antwoordOp); }
                smtp.Send(m);
            }
        }
    }
}
