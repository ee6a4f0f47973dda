/*
 * Runs the mail functions end to end against local IMAPS and SMTP servers, and skips the tests
 * when those ports do not answer. Each test gets a fresh instance. Its constructor clears the
 * linked accounts, routes background messages into a semaphore and marks two known mails unread
 * again; Dispose unlinks the address and restores the saved settings. The helper Achtergrond runs
 * an answer's action and waits up to 30 seconds for the message it reports, so the tests read the
 * background result as a plain return value. Sent mail is read back from the server's receive
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BeldeRel.Tests
{
    /// <summary>A test that runs only when the mail servers of tests/mail/opzetten.sh are running.</summary>
    public sealed class MailServerFactAttribute : FactAttribute
    {
        /// <summary>
        /// Tries both ports in turn; the first one that refuses a connection sets Skip, which makes
        /// xUnit skip the test instead of failing it.
        /// </summary>
        public MailServerFactAttribute()
        {
            foreach (int poort in new[] { 993, 587 })
                try { using (var c = new TcpClient()) c.Connect("127.0.0.1", poort); }
                catch { Skip = "De mailservers draaien niet (127.0.0.1:993 en :587). Start ze met: sudo tests/mail/opzetten.sh"; return; }
        }
    }

    // E-mail (E01-E11) against real servers on this computer: dovecot (IMAPS 993) and aiosmtpd (SMTP 587, STARTTLS),
    // set up by tests/mail/opzetten.sh. Everything goes through Functies.Begrijp, as the window does it.
    public class MailTests : IDisposable
    {
        private const string Adres = "piet@maatje.test", Wachtwoord = "Geheim-123";
        /// <summary>
        /// An environment variable can point to another mail folder; otherwise the fixed folder
        /// under /tmp is used.
        /// </summary>
        private static readonly string Map = Environment.GetEnvironmentVariable("MAATJE_MAIL") ?? "/tmp/maatje-mail";
        /// <summary>
        /// Field initializers run before the constructor body, so these keep the settings from
        /// before the constructor clears mailaccounts.
        /// </summary>
        private readonly string oudeAccounts = Hulpjes.Instelling("mailaccounts", null);
        private readonly string oudeSmtp = Hulpjes.Instelling("mailsmtp", null);
        /// <summary>
        /// Starts at zero, and each background message releases it once, so each wait takes exactly
        /// one message.
        /// </summary>
        private readonly SemaphoreSlim gemeld = new SemaphoreSlim(0);
        private string melding;

        public MailTests()
        {
            Hulpjes.ZetInstelling("mailaccounts", "");
            Hulpjes.Melder = t => { melding = t; gemeld.Release(); };
            // Ends any conversation still open from another test.
            Begrijp("stop");
            // Make mail read by an earlier test unread again: in a Maildir that is the S after ":2,".
            foreach (string f in Directory.GetFiles(Path.Combine(Map, "post/piet/Maildir/cur")))
                if (File.ReadAllText(f).Contains("Message-ID: <verjaardag-1") || File.ReadAllText(f).Contains("Message-ID: <muenchen-1"))
                {
                    // Maildir flags follow ":2,"; removing S from them makes the mail unread, so
                    // "…:2,S" becomes "…:2,".
                    int komma = f.LastIndexOf(":2,");
                    if (komma > 0 && f.Substring(komma).Contains("S")) File.Move(f, f.Substring(0, komma) + f.Substring(komma).Replace("S", ""));
                }
        }

        public void Dispose()
        {
            Begrijp("stop");
            Functies.Begrijp("ontkoppel " + Adres);
            Hulpjes.Melder = null;
            Hulpjes.ZetInstelling("mailaccounts", oudeAccounts);
            Hulpjes.ZetInstelling("mailsmtp", oudeSmtp);
        }

        private static Antwoord Begrijp(string zin) { return Functies.Begrijp(zin); }

        // Does the answer (after "yes") and returns what Maatje then says from the background.
        private string Achtergrond(string zin)
        {
            Antwoord a = Begrijp(zin);
            Assert.NotNull(a);
            // When the answer has no action, the test fails with the answer text as its message.
            Assert.True(a.Doe != null, a.Tekst);
            a.Doe();
            Assert.True(gemeld.Wait(30000), "geen antwoord op: " + zin);
            return melding;
        }

        private void Koppel()
        {
            Assert.StartsWith("Ik koppel je mail via de mailserver", Begrijp("koppel mijn mail").Tekst);
            // Geheim marks that the next input is the password.
            Assert.True(Begrijp(Adres).Geheim);
            Assert.StartsWith("Gelukt! Je mail " + Adres + " is gekoppeld", Achtergrond(Wachtwoord));
        }

        [MailServerFact]
        public void KoppelenMetFoutenEnLezenZoekenEnBijlageOpslaan()
        {
            // Unknown server: Mail asks for the server itself; "stop" stops.
            Begrijp("koppel mijn mail");
            // For an unknown domain the server is guessed as imap plus the domain; when that
            // fails, Maatje asks for the server.
            Begrijp("jan@nergens.test");
            Assert.StartsWith("Ik kan de mailserver imap.nergens.test niet vinden. Wat is de server voor inkomende mail (IMAP)", Achtergrond("Wat-dan-ook"));
            Assert.Equal("Oké, ik stop ermee.", Begrijp("stop").Tekst);
            // Wrong password: not linked.
            Begrijp("koppel mijn mail");
            Assert.True(Begrijp(Adres).Geheim);
            Assert.StartsWith("Het koppelen is mislukt.", Achtergrond("verkeerd"));
            // A failed link leaves the account list as the constructor left it, empty.
            Assert.Equal("", Hulpjes.Instelling("mailaccounts"));
            Koppel();

            string lijst = Achtergrond("lees mijn mail");
            // The four test mails are listed newest first, with unread ones marked Nieuw.
            Assert.StartsWith("Je mail, de nieuwste eerst (4):", lijst);
            Assert.Contains("1. Van Oma Bep", lijst);
            Assert.Contains("2. Nieuw. Van Jürgen Müller", lijst);
            Assert.Contains(": Grüße aus München\r\n", lijst);
            Assert.Contains("4. Van Belastingdienst", lijst);
            Assert.Contains(": Uw factuur (met bijlage)", lijst);
            Assert.StartsWith("Je nieuwe mail, de nieuwste eerst (2):", Achtergrond("heb ik nieuwe mail"));

            string laatste = Achtergrond("lees de laatste mail");
            Assert.StartsWith("Mail van Oma Bep (oma@voorbeeld.nl)", laatste);
            Assert.EndsWith(" ... Zeg: lees verder, voor de rest.\r\nZeg: beantwoord, om te antwoorden.", laatste);
            // "lees verder" answers at once from the mail already read, without going through the
            // background.
            Assert.EndsWith("Het einde van het verhaal.\r\nDat was de hele mail.", Begrijp("lees verder").Tekst);

            Assert.Contains("kom je zaterdag op mijn verjaardag?", Achtergrond("lees de mail van Jan"));
            Assert.Contains("1. Nieuw. Van Jürgen Müller", Achtergrond("zoek mail over käsekuchen"));
            Assert.Contains("Uw factuur", Achtergrond("zoek mail over factuur"));

            // Number 4 in the list has an attachment: Maatje asks where to save it.
            Achtergrond("lees mijn mail");
            string factuur = Achtergrond("lees nummer 4");
            Assert.Contains("Er zit een bijlage bij: factuur.pdf", factuur);
            // Saving the attachment is a question, so the file is written only by its action.
            Antwoord opslaan = Begrijp("in downloads");
            Assert.True(opslaan.MoetVragen, opslaan.Tekst);
            string uit = opslaan.Doe();
            Assert.StartsWith("Opgeslagen in ", uit);
            // The file name is the text after the last ": " with the closing full stop removed, in
            // the user's Downloads folder.
            string pad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", uit.Substring(uit.LastIndexOf(": ") + 2).TrimEnd('.'));
            try { Assert.StartsWith("%PDF-1.4", File.ReadAllText(pad)); }
            finally { File.Delete(pad); }
        }

        [MailServerFact]
        public void SchrijvenEnBeantwoordenKomtBijDeServer()
        {
            Koppel();
            string ontvangen = Path.Combine(Map, "ontvangen");
            // Empties the receive folder so that Single finds exactly the one mail sent below.
            foreach (string f in Directory.GetFiles(ontvangen)) File.Delete(f);

            Antwoord nieuw = Begrijp("stuur een mail naar jan@voorbeeld.nl met onderwerp Vakantie en de tekst Tot morgen in Zürich");
            Assert.Equal("Ik stuur een mail naar jan@voorbeeld.nl, onderwerp: Vakantie. De tekst: Tot morgen in Zürich", nieuw.Tekst);
            nieuw.Doe();
            Assert.True(gemeld.Wait(30000));
            Assert.Equal("De mail naar jan@voorbeeld.nl is verstuurd.", melding);
            string mail = File.ReadAllText(Directory.GetFiles(ontvangen).Single());
            Assert.Contains("X-Maatje-Aan: jan@voorbeeld.nl", mail);
            Assert.Contains("Subject: Vakantie", mail);
            Assert.Matches(@"From: .*piet@maatje\.test", mail);
            foreach (string f in Directory.GetFiles(ontvangen)) File.Delete(f);

            Achtergrond("lees de mail van Jan");
            // A reply needs the mail read just before; it asks first and sends only in Doe.
            Antwoord antwoord = Begrijp("beantwoord deze mail: Bedankt, ik kom zaterdag");
            Assert.True(antwoord.MoetVragen, antwoord.Tekst);
            antwoord.Doe();
            Assert.True(gemeld.Wait(30000));
            Assert.StartsWith("Het antwoord aan ", melding);
            mail = File.ReadAllText(Directory.GetFiles(ontvangen).Single());
            Assert.Contains("X-Maatje-Aan: jan@voorbeeld.nl", mail);
            Assert.Contains("Subject: Re: Verjaardag zaterdag", mail);
            // The reply carries the original Message-ID in both In-Reply-To and References.
            Assert.Contains("In-Reply-To: <verjaardag-1@voorbeeld.nl>", mail);
            Assert.Contains("References: <verjaardag-1@voorbeeld.nl>", mail);
        }
    }
}
