/*
 * Runs the mail side of the assistant. Registered predicates (E01 to E11) pick a request, and
 * their handlers list, read, search, write, answer and open mail, save attachments, link IMAP
 * accounts and keep a name-to-address list. Every mail operation goes through a MailBron from
 * Bron(), chosen from whatever sources are currently usable. Multi-turn dialogs keep their
 * progress in static fields, and while any of them is set, E10 sends the next input to Vervolg.
 * Network work runs through Hulpjes.InAchtergrond while the handler returns a short progress text
 * at once. Account settings live in Hulpjes settings, and passwords live in per-address files
 * protected with DPAPI for the current Windows user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using Microsoft.Win32;

namespace BeldeRel
{
    // Mail lezen, zoeken, schrijven en beantwoorden (regels E01 t/m E11).
    //
    // De bronnen:
    //   1. Outlook classic, rechtstreeks, met alle accounts die daarin staan.
    //   2. IMAP met een (app-)wachtwoord (zie Imap.cs), voor elk account dat de gebruiker koppelt.
    // Zijn er meer bronnen, dan kijken we in alle tegelijk.
    // Zonder bron zetten we een mail klaar in het standaard mailprogramma (mailto).
    internal static class Mail
    {
        /// <summary>
        /// Group label passed to Functies.Speciaal for the mail requests; E10 is registered with an
        /// empty group instead.
        /// </summary>
        private const string Groep = "E-mail";
        /// <summary>
        /// File name inside Hulpjes.MaatjeMap() holding one "name|address" line per remembered
        /// person; BewaarAdressen rewrites the whole file each time.
        /// </summary>
        private const string AdresBestand = "mailadressen.txt";

        // De laatst voorgelezen lijst met mail, zodat "lees nummer 3" en "beantwoord" weten
        // om welke mail het gaat.
        private static List<MailBericht> lijst;
        /// <summary>
        /// Set together with lijst by LijstTekst; LeesSoort accepts a numbered read only within 30
        /// minutes of this time.
        /// </summary>
        private static DateTime lijstTijd;
        /// <summary>
        /// The mail LeesTekst last loaded successfully; replying, attachment handling, "lees
        /// verder" and OpenMail all act on it.
        /// </summary>
        private static MailBericht huidig;
        /// <summary>
        /// Set by LeesTekst and again by Stuk when it cuts off another part; compared with the
        /// Wikipedia and Bible times to decide who answers "lees verder".
        /// </summary>
        public static DateTime LeesTijd;          // voor "lees verder" na een lange mail

        /// <summary>
        /// "Lees verder" for another part that reads aloud (Wikipedia, the Bible): only if that part read last,
        /// within half an hour and after the mail and the others. tijd is when that part last read aloud.
        /// </summary>
        internal static bool LeesVerderVoor(DateTime tijd, Vraag v)
        {
            int nietEerder = 0;
            // Counts how many of the three last-read times are at or after tijd. When the caller
            // passes its own time, a count of exactly 1 means that part read most recently.
            // Example: tijd is the Wikipedia time at 10:05, LeesTijd is 10:00 and the Bible time
            // is older, so the count is 1. If mail had been read at 10:06, the count would be 2
            // and the answer false. Two parts with the very same time both count 2, so neither
            // wins.
            foreach (DateTime d in new[] { LeesTijd, Kennis.WikiTijd, Bijbel.LaatstTijd }) if (d >= tijd) nietEerder++;
            // Besides being the latest reader, the part must have read within the last 30 minutes,
            // and the whole input must be one of the continuation phrases in Dutch or English.
            return nietEerder == 1 && (DateTime.Now - tijd).TotalMinutes < 30
                && (Regex.IsMatch(v.T, @"^(?:lees verder|ga verder|verder lezen|verder|en verder|lees de rest|de rest)$") || Regex.IsMatch(v.Engels, @"^(?:read on|continue)$"));
        }
        /// <summary>
        /// Text still unread after a long mail was cut. It is null when nothing is left, and the
        /// "verder" kind in LeesSoort requires it to be non-null.
        /// </summary>
        private static string leesRest;
        /// <summary>
        /// Set beside lijst in LijstTekst and beside huidig in LeesTekst. Numbered reads, replies
        /// and attachment saves therefore use the source that produced the mail rather than a fresh
        /// Bron().
        /// </summary>
        private static MailBron bron;             // welke bron de huidige lijst gaf

        // Een nieuwe mail, stap voor stap.
        private static int nieuwStap;              // 1 adres, 2 onderwerp, 3 tekst
        /// <summary>
        /// Parts gathered by VolgendeStap. nieuwAan first holds whatever was said (a name, a spoken
        /// or literal address) and is replaced by the resolved address once ZoekAdres finds one.
        /// </summary>
        private static string nieuwAan, nieuwOnderwerp, nieuwTekst;
        /// <summary>
        /// True after Beantwoord asked for the reply text; Vervolg clears it before handing the
        /// input to AntwoordKlaar.
        /// </summary>
        private static bool antwoordWacht;
        /// <summary>
        /// Attachments waiting for a save location. A non-null value also counts as an open dialog
        /// in InGesprek. LeesTekst and Bijlage set it, and BijlagePlek clears it on refusal or once
        /// a single folder is known.
        /// </summary>
        private static List<MailBijlage> bijlageWacht;   // wachten we op de plek voor een bijlage?

        // Mail koppelen: adres, wachtwoord, server.
        private static int koppelStap;
        /// <summary>
        /// Values carried between linking steps. Proef copies them into locals before the
        /// background login, so later dialog input cannot change the attempt in flight.
        /// </summary>
        private static string koppelAdres, koppelWachtwoord, koppelImap;

        // De aanbieders die we kennen: domeinen, IMAP-server, SMTP-server, uitleg.
        private static readonly string[,] Aanbieders = new string[,]
        {
            {"gmail.com|googlemail.com",
             "imap.gmail.com", "smtp.gmail.com",
             "Bij Gmail heb je een app-wachtwoord nodig (niet je gewone wachtwoord). Zet eerst tweestapsverificatie aan, en maak dan een app-wachtwoord op myaccount.google.com/apppasswords."},
            {"ziggo.nl", "imap.ziggo.nl", "smtp.ziggo.nl", ""},
            {"kpnmail.nl|kpnplanet.nl|planet.nl|hetnet.nl|telfort.nl|xs4all.nl", "imap.kpnmail.nl", "smtp.kpnmail.nl", ""},
            {"icloud.com|me.com|mac.com",
             "imap.mail.me.com", "smtp.mail.me.com",
             "Bij iCloud heb je een app-specifiek wachtwoord nodig, te maken op appleid.apple.com."},
            {"yahoo.com|yahoo.nl",
             "imap.mail.yahoo.com", "smtp.mail.yahoo.com",
             "Bij Yahoo heb je een app-wachtwoord nodig (Accountbeveiliging, App-wachtwoorden)."},
            {"zeelandnet.nl", "imap.zeelandnet.nl", "smtp.zeelandnet.nl", ""},
            {"caiway.nl", "imap.caiway.nl", "smtp.caiway.nl", ""},
            {"online.nl", "imap.online.nl", "smtp.online.nl", ""},
            {"solcon.nl", "imap.solcon.nl", "smtp.solcon.nl", ""},
            {"home.nl", "mail.home.nl", "mail.home.nl", ""},
            {"quicknet.nl", "imap.quicknet.nl", "smtp.quicknet.nl", ""},
            {"tele2.nl", "imap.tele2.nl", "smtp.tele2.nl", ""},
            {"upcmail.nl|chello.nl", "imap.ziggo.nl", "smtp.ziggo.nl", ""},
            {"telenet.be", "imap.telenet.be", "smtp.telenet.be", ""},
            {"skynet.be|proximus.be", "imap.proximus.be", "relay.proximus.be", ""},
            {"gmx.com|gmx.net|gmx.de", "imap.gmx.net", "mail.gmx.net", ""},
            {"web.de", "imap.web.de", "smtp.web.de", ""},
            {"protonmail.com|proton.me", "", "", "Bij Proton Mail kan dit alleen met de Proton Mail Bridge op je computer."}
        };

        // ---- het standaard e-mailprogramma ----

        // Welk mailprogramma het is, en wat we ermee kunnen.
        public class Programma
        {
            /// <summary>
            /// A name beginning with "geen" or "no " means nothing was found. GeenBronKort,
            /// ProgrammaNaamTekst, AccountsTekst and Koppel test exactly these prefixes, so
            /// changing that wording in Standaard changes their behaviour.
            /// </summary>
            public string Naam = "";
            public bool Classic;       // Outlook classic: rechtstreeks werken
            public bool Nieuw;         // nieuwe Outlook of Windows Mail: mailto
            public bool Browser;       // webmail in de browser
        }

        // ---- accounts ----

        // Alle gekoppelde mailadressen, met hun eigen server en gebruiker.
        public static List<MailAccount> Accounts()
        {
            // Accounts are rebuilt from settings on every call; nothing is cached, so changes made
            // by BewaarAccount or VergeetAccount show up at once.
            List<MailAccount> accounts = new List<MailAccount>();
            // The "mailaccounts" setting holds the addresses joined with '|'. Each address has its
            // own "mailimap:", "mailsmtp:" and "mailgebruiker:" keys.
            string lijst = Hulpjes.Instelling("mailaccounts");
            // One-time migration from the old single-address settings. It runs only when the list
            // is empty and the old "mailadres" still has a value. Clearing "mailadres" at the end
            // keeps it from running again.
            if (lijst.Length == 0 && Hulpjes.Instelling("mailadres").Trim().Length > 0)
            {
                // gebruikers met het oude, enkele mailadres
                string adres1 = Hulpjes.Instelling("mailadres").Trim().ToLowerInvariant();
                // The list becomes just the old address, and the old global server and user
                // settings are copied under that address's own keys.
                Hulpjes.ZetInstelling("mailaccounts", adres1);
                Hulpjes.ZetInstelling("mailimap:" + adres1, Hulpjes.Instelling("mailimap"));
                Hulpjes.ZetInstelling("mailsmtp:" + adres1, Hulpjes.Instelling("mailsmtp"));
                Hulpjes.ZetInstelling("mailgebruiker:" + adres1, Hulpjes.Instelling("mailgebruiker"));
                try
                {
                    // The old password file is moved to the per-address name only when that name
                    // does not exist yet. Any IO error is swallowed so the rest of the migration
                    // still completes.
                    string oudpad = Path.Combine(Hulpjes.MaatjeMap(), "mail.dat");
                    string nieuwpad = WachtwoordPad(adres1);
                    if (File.Exists(oudpad) && !File.Exists(nieuwpad))
                        File.Move(oudpad, nieuwpad);
                }
                catch { }
                Hulpjes.ZetInstelling("mailadres", "");
                lijst = adres1;
            }
            // An empty setting splits into one empty entry, which is skipped, so no stored list
            // gives an empty result.
            foreach (string deel in lijst.Split('|'))
            {
                // Lowercasing here matches the keys written by BewaarAccount, which receives
                // addresses lowercased by KoppelStap. Entries without '@' are dropped.
                string adres = deel.Trim().ToLowerInvariant();
                if (adres.Length == 0 || !adres.Contains("@")) continue;
                MailAccount acc = new MailAccount();
                acc.Adres = adres;
                acc.Imap = Hulpjes.Instelling("mailimap:" + adres);
                acc.Smtp = Hulpjes.Instelling("mailsmtp:" + adres);
                acc.Gebruiker = Hulpjes.Instelling("mailgebruiker:" + adres);
                // The password is not loaded here; Bron asks each MailAccount for it separately
                // and skips accounts that have none.
                accounts.Add(acc);
            }
            return accounts;
        }

        /// <summary>
        /// Stores or updates one account together with its encrypted password.
        /// </summary>
        private static void BewaarAccount(MailAccount acc, string wachtwoord)
        {
            List<string> adressen = new List<string>();
            // Any existing entry with the same address is removed and the account appended, so
            // re-linking moves it to the end without making a duplicate. The first account, which
            // Adres() returns, stays first unless it is the one re-linked.
            foreach (MailAccount a in Accounts()) if (a.Adres != acc.Adres) adressen.Add(a.Adres);
            adressen.Add(acc.Adres);
            Hulpjes.ZetInstelling("mailaccounts", string.Join("|", adressen.ToArray()));
            Hulpjes.ZetInstelling("mailimap:" + acc.Adres, acc.Imap);
            Hulpjes.ZetInstelling("mailsmtp:" + acc.Adres, acc.Smtp);
            Hulpjes.ZetInstelling("mailgebruiker:" + acc.Adres, acc.Gebruiker);
            // The password is encrypted with DPAPI for the current user, so only the same Windows
            // account can decrypt it. Any exception here propagates to Proef, whose general catch
            // reports it.
            File.WriteAllBytes(WachtwoordPad(acc.Adres),
                System.Security.Cryptography.ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(wachtwoord), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Removes an address from the list, blanks its three settings and deletes its password
        /// file. An address that was never linked leaves the list as it was; a failed delete is
        /// ignored.
        /// </summary>
        private static void VergeetAccount(string adres)
        {
            List<string> adressen = new List<string>();
            foreach (MailAccount a in Accounts()) if (a.Adres != adres) adressen.Add(a.Adres);
            Hulpjes.ZetInstelling("mailaccounts", string.Join("|", adressen.ToArray()));
            Hulpjes.ZetInstelling("mailimap:" + adres, "");
            Hulpjes.ZetInstelling("mailsmtp:" + adres, "");
            Hulpjes.ZetInstelling("mailgebruiker:" + adres, "");
            try { File.Delete(WachtwoordPad(adres)); } catch { }
        }

        private static string WachtwoordPad(string adres)
        {
            string schoon = Regex.Replace(adres, "[^a-z0-9.@_-]", "_").Replace("@", "_at_");
            return Path.Combine(Hulpjes.MaatjeMap(), "mail-" + schoon + ".dat");
        }

        /// <summary>
        /// Returns the decrypted password, or null when there is no file, decryption fails (another
        /// user or a damaged file) or the stored text is empty.
        /// </summary>
        public static string WachtwoordVan(string adres)
        {
            try
            {
                string pad = WachtwoordPad(adres);
                if (!File.Exists(pad)) return null;
                string w = Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(
                    File.ReadAllBytes(pad), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
                return w.Length > 0 ? w : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// The first linked address, or "" when none is linked.
        /// </summary>
        public static string Adres()
        {
            List<MailAccount> accs = Accounts();
            return accs.Count > 0 ? accs[0].Adres : "";
        }

        // Welk e-mailprogramma is standaard op deze computer?
        public static Programma Standaard()
        {
            // Reads the mailto handler's ProgId from the per-user UserChoice key. When that is
            // absent or empty, it falls back to the default value under Software\Clients\Mail.
            // Registry errors leave the id empty.
            Programma p = new Programma();
            string id = "";
            try
            {
                // Windows 8 en later: de ProgId van de gekozen mail-app
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\mailto\UserChoice"))
                    if (k != null) id = k.GetValue("ProgId") as string ?? "";
            }
            catch { }
            if (id.Length == 0)
            {
                try
                {
                    // Windows 7: de standaard mail-app
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Clients\Mail"))
                        if (k != null) id = k.GetValue("") as string ?? "";
                }
                catch { }
            }
            // Checks run in order on the lowercased id, and the first hit wins. The Outlook
            // classic tests come before the looser "olk" test, and any unrecognised non-empty id
            // is shown as-is. Only when no id was found at all does the code look for an installed
            // Outlook, classic first, then the new one.
            string kort = id.ToLowerInvariant();
            if (kort.Contains("outlook.url.mailto") || kort == "microsoft outlook" || kort.StartsWith("outlook."))
            { p.Naam = "Outlook classic"; p.Classic = true; }
            else if (kort.Contains("olk") || kort.Contains("outlookforwindows"))
            { p.Naam = Engels.T("de nieuwe Outlook", "the new Outlook"); p.Nieuw = true; }
            else if (kort.Contains("windowscommunicationsapps") || kort.Contains("microsoft.windowscommunicationsapps"))
            { p.Naam = Engels.T("Windows Mail", "Windows Mail"); p.Nieuw = true; }
            else if (kort.Contains("thunderbird"))
            { p.Naam = "Thunderbird"; }
            else if (kort.Contains("emclient") || kort.Contains("em client"))
            { p.Naam = "eM Client"; }
            else if (kort.Contains("mailbird"))
            { p.Naam = "Mailbird"; }
            else if (kort.Contains("chrome") || kort.Contains("edge") || kort.Contains("firefox") || kort.Contains("brave") || kort.Contains("opera"))
            { p.Naam = Engels.T("webmail in je browser", "webmail in your browser"); p.Browser = true; }
            else if (kort.Length > 0)
            { p.Naam = id; }
            else if (OutlookFuncties.ClassicPad() != null)
            { p.Naam = "Outlook classic"; p.Classic = true; }
            else if (OutlookFuncties.NieuweIsEr())
            { p.Naam = Engels.T("de nieuwe Outlook", "the new Outlook"); p.Nieuw = true; }
            else
            { p.Naam = Engels.T("geen mailprogramma", "no mail program"); }
            return p;
        }

        // ---- de bron: wie mag ik vragen ----

        private static MailBron Bron()
        {
            // A new source is built on every call. Classic Outlook joins when its path is found,
            // and an IMAP source is added for each account whose stored password can be read.
            List<MailBron> bronnen = new List<MailBron>();
            if (OutlookFuncties.ClassicPad() != null)
                bronnen.Add(new OutlookMail());
            foreach (MailAccount acc in Accounts())
                if (acc.Wachtwoord() != null)
                    bronnen.Add(new ImapMail(acc));
            // No source gives null, which callers turn into the GeenBron text or a mailto
            // fallback. A single source is returned directly, and several are wrapped so reading
            // and searching cover all of them.
            if (bronnen.Count == 0) return null;
            if (bronnen.Count == 1) return bronnen[0];
            return new MeerdereBronnen(bronnen);
        }

        private static string GeenBron()
        {
            // Full explanation for read and search requests without a source: which default
            // program was found, then how to link mail.
            return ProgrammaNaamTekst() + " " + GeenBronKort();
        }

        private static string GeenBronKort()
        {
            Programma p = Standaard();
            // With no mail program found, only the linking hint is given; otherwise the text names
            // the program the user has but cannot be read.
            if (p.Naam.StartsWith("geen") || p.Naam.StartsWith("no "))
                return Engels.T("Zeg: koppel mijn mail. Dan lees ik je mail rechtstreeks van de mailserver.", "Say: link my mail. Then I read your mail straight from the mail server.");
            return Engels.T("Daar kan ik niet in lezen: dat programma heeft geen koppeling. Zeg: koppel mijn mail. Dan lees ik je mail rechtstreeks van de mailserver, dezelfde mail als in " + p.Naam + ".",
                                   "I can't read in it: that program has no connection. Say: link my mail. Then I read your mail straight from the mail server, the same mail as in " + p.Naam + ".");
        }

        /// <summary>
        /// First sentence of several answers, based on the Naam prefix test described at Programma.
        /// </summary>
        private static string ProgrammaNaamTekst()
        {
            Programma p = Standaard();
            if (p.Naam.StartsWith("geen") || p.Naam.StartsWith("no "))
                return Engels.T("Ik vind geen standaard mailprogramma in Windows.", "I can't find a default mail program in Windows.");
            return Engels.T("Je standaard mailprogramma is " + p.Naam + ".", "Your default mail program is " + p.Naam + ".");
        }

        // ---- het gesprek ----

        public static bool WachtOpWachtwoord { get { return koppelStap == 2; } }

        /// <summary>
        /// Resets only the dialog state. lijst, huidig, leesRest and bron survive, so a cancelled
        /// dialog does not lose the mail the user was reading. The koppel address, password and
        /// server fields are also left as they were.
        /// </summary>
        private static void Vergeet()
        {
            nieuwStap = 0; nieuwTekst = null; nieuwOnderwerp = null; nieuwAan = null;
            antwoordWacht = false; bijlageWacht = null; koppelStap = 0;
        }

        private static void WachtOp()
        {
            // Passes Vergeet to Functies.Wacht under the key "mail". Every step that asks the user
            // something calls this before returning its question.
            Functies.Wacht("mail", Vergeet);
        }

        private static bool InGesprek
        {
            // E10's predicate: true while any of the four dialogs waits for input.
            get { return nieuwStap > 0 || antwoordWacht || bijlageWacht != null || koppelStap > 0; }
        }

        private static bool IsStop(Vraag v)
        {
            // Matches only when the whole input is one of these words, so a sentence that merely
            // contains "stop" continues the dialog.
            return Regex.IsMatch(v.T, @"^(?:stop|annuleer|annuleren|laat maar|niet|nee|cancel|never mind)$");
        }

        public static void Registreer()
        {
            // Weight 0 and no group or example, but its predicate is true whenever a dialog is
            // open, so follow-up answers can reach Vervolg.
            Functies.Speciaal("E10", "", "Antwoord op een vraag over mail", "", 0,
                v => InGesprek, Vervolg);

            // ---- vragen ----

            Functies.Speciaal("E01", Groep, "Welk mailprogramma gebruik ik", "welk mailprogramma gebruik ik", 3,
                v => Regex.IsMatch(v.T, @"^(?:welk|wat is|wat voor)\b.*\b(?:mailprogramma|e ?mailprogramma|mail programma|standaard mail|mail app|mailapp)\b|^(?:welke|wat voor)\s+(?:e ?)?mail\s+gebruik\s+ik$")
                   || Regex.IsMatch(v.Engels, @"\b(?:which|what)\b.*\b(?:mail (?:program|app|client)|email (?:program|app|client))\b"),
                v => Antwoord.Info(ProgrammaTekst()));

            // ---- nieuwe mail ----

            Functies.Speciaal("E02", Groep, "Mail schrijven en versturen",
                "stuur een mail naar piet@voorbeeld.nl met onderwerp Vakantie en de tekst Tot morgen, nieuwe mail",
                3,
                v => NieuwTreffer(v) != null,
                Nieuw);

            // ---- lezen ----

            Functies.Speciaal("E03", Groep, "Mail lezen",
                "lees mijn mail, heb ik nieuwe mail, lees nummer 2, lees de mail van Piet, lees verder",
                3,
                v => LeesSoort(v) != null,
                Lees);

            // ---- beantwoorden ----

            Functies.Speciaal("E04", Groep, "Mail beantwoorden",
                "beantwoord deze mail: Bedankt, ik kom morgen",
                3,
                v => Regex.IsMatch(v.T, @"^(?:beantwoord|antwoord op|antwoord|reageer|reply|answer)\b.*\b(?:mail|e mail|bericht|message)\b|^(?:beantwoord|antwoord|reageer)\s*:|^(?:stuur|schrijf)\s+(?:een\s+)?(?:antwoord|reactie)\b")
                   || (huidig != null && Regex.IsMatch(v.T, @"^(?:beantwoord|antwoord|reageer|reply)\b")),
                v => Beantwoord(v));

            // Needs an attachment word and a save or open verb, and no search word. "zoek mails
            // met bijlagen" therefore falls to E06 instead.
            Functies.Speciaal("E05", Groep, "Bijlage opslaan of openen",
                "bijlage opslaan in downloads, bijlage openen",
                3,
                v => Regex.IsMatch(v.T, @"\b(?:bijlage|bijlagen|attachment|attachments)\b") &&
                     Regex.IsMatch(v.T, @"\b(?:opslaan|bewaren|bewaar|sla|zet|open|openen|save|store)\b") &&
                     !Regex.IsMatch(v.T, @"\b(?:zoek|vind|welke|is er|zijn er)\b"),
                v => Bijlage(v));

            // ---- zoeken ----

            Functies.Speciaal("E06", Groep, "Mail zoeken",
                "zoek mail van de belastingdienst, zoek mails met bijlagen, mail over factuur, mail van gisteren",
                3,
                v => ZoekTreffer(v) != null,
                v => ZoekMail(v));

            // ---- koppelen en adressen ----

            Functies.Speciaal("E07", Groep, "Mail koppelen",
                "koppel mijn mail, mail ontkoppelen",
                3,
                v => Regex.IsMatch(v.T, @"^(?:koppel|verbind)\s+(?:mijn\s+|nog een\s+|een\s+)?(?:e ?)?mail(?:account|adres)?(?:\s+erbij)?$|^(?:ontkoppel|vergeet)\s+\S+@\S+$|^ontkoppel alle mail$|^(?:mijn\s+)?(?:e ?)?mail(?:account)?\s+(?:koppelen|instellen|verbinden|ontkoppelen|loskoppelen)$|^(?:stel|zet)\s+(?:mijn\s+)?(?:e ?)?mail(?:account)?\s+in$|^(?:ontkoppel|vergeet)\s+(?:mijn\s+)?(?:e ?)?mail(?:account)?$|^is mijn mail gekoppeld$")
                   || Regex.IsMatch(v.Ruw, @"^\s*(?:ontkoppel|vergeet|unlink)\s+\S+@\S+\s*[.!]?\s*$", RegexOptions.IgnoreCase)
                   || Regex.IsMatch(v.Engels, @"^(?:link|connect|set up|unlink|disconnect)\s+(?:my\s+)?(?:e-?mail|mail)(?:\s+account)?$"),
                v => Koppel(v));

            // Matches on v.Laag rather than v.T. It covers remember and forget phrasings, "het
            // mailadres van X is ...", and the question which addresses are known.
            Functies.Speciaal("E08", Groep, "Mailadres onthouden",
                "onthoud het mailadres van Piet: piet@voorbeeld.nl, welke mailadressen ken je, vergeet het mailadres van Piet",
                0,
                v => Regex.IsMatch(v.Laag, @"^(?:onthoud|bewaar|vergeet|verwijder)\s+(?:het\s+)?(?:e-?mail)?(?:mail)?adres\s+van\s+|^(?:het\s+)?(?:e-?mail)?(?:mail)?adres\s+van\s+.+\s+is\s+|^welke\s+(?:e-?mail)?(?:mail)?adressen\s+(?:ken|weet)\s+je"),
                v => Adressen(v));

            // The answer text is built by AccountsTekst inside the delegate given to Antwoord.Nu.
            Functies.Speciaal("E11", Groep, "Welke mailaccounts heb ik",
                "welke mailaccounts heb ik, welke e-mailadressen gebruik ik",
                2,
                v => Regex.IsMatch(v.T, @"^(?:welke|wat voor|hoeveel)\s+(?:e ?)?mail\s*(?:accounts?|adressen)\s+(?:heb|gebruik|ken|zijn er|hebben we)\b|^(?:mijn|welke)\s+(?:e ?)?mail\s*accounts$")
                   || Regex.IsMatch(v.Engels, @"^(?:which|what)\s+(?:e-?mail|mail)\s+accounts?\b"),
                v => Antwoord.Nu(() => AccountsTekst()));

            // ---- openen in het mailprogramma ----

            Functies.Speciaal("E09", Groep, "Mail openen in het mailprogramma",
                "open deze mail, open mail 3",
                2,
                v => lijst != null && Regex.IsMatch(v.T, @"^open\s+(?:deze\s+|die\s+)?mail(?:\s+(?:nummer\s+)?\d+)?$|^open\s+(?:de\s+)?mail\s+van\b"),
                v => OpenMail(v));
        }

        // Hoe heet het standaard e-mailprogramma, en wat kan ik er mee?
        private static string ProgrammaTekst()
        {
            // Answers "which mail program": the default program, then either the linking hint or
            // the accounts the current source reports.
            Programma p = Standaard();
            MailBron b = Bron();
            string verder;
            if (b == null)
                verder = " " + GeenBronKort();
            else
            {
                List<string> accs = b.Accounts();
                verder = Engels.T(" Ik werk met " + (accs.Count == 1 ? "dit account:" : "deze " + accs.Count + " accounts:") + "\r\n", " I work with " + (accs.Count == 1 ? "this account:" : "these " + accs.Count + " accounts:") + "\r\n");
                foreach (string a in accs) verder += "- " + a + "\r\n";
                // Suggests linking another account unless Outlook classic is both the default and
                // installed.
                if (!p.Classic || OutlookFuncties.ClassicPad() == null)
                    verder += Engels.T("Nog een account erbij? Zeg: koppel mijn mail.", "Another account? Say: link my mail.");
            }
            return ProgrammaNaamTekst() + verder.TrimEnd();
        }

        // Welke mailaccounts heeft dit mailprogramma?
        private static string AccountsTekst()
        {
            // Combines the source's accounts with addresses found in Thunderbird profiles. The
            // Thunderbird ones are only listed; Bron does not read from them.
            Programma p = Standaard();
            List<string> gevonden = new List<string>();
            MailBron b = Bron();
            if (b != null)
            {
                // A source that fails while listing its accounts is ignored here, so the answer
                // falls back to the "no accounts" wording.
                try { gevonden.AddRange(b.Accounts()); }
                catch { }
            }
            foreach (string a in ThunderbirdAccounts()) gevonden.Add(a + " - Thunderbird");
            StringBuilder sb = new StringBuilder(ProgrammaNaamTekst());
            if (gevonden.Count == 0)
            {
                // With nothing found, the hint depends on the program: the new Outlook, webmail or
                // no program get the account-by-account linking text, anything else the short
                // hint.
                if (p.Nieuw || p.Browser || p.Naam.StartsWith("geen") || p.Naam.StartsWith("no "))
                    sb.Append(Engels.T(" " + (p.Naam.StartsWith("geen") ? "Er is nog geen account" : p.Naam + " geeft de accounts niet prijs: dat programma heeft geen koppeling") + ". Zeg: koppel mijn mail, en zeg het mailadres. Dat kan voor elk account dat je gebruikt, een voor een.",
                                           " " + p.Naam + " does not reveal its accounts. Say: link my mail, for each account you use."));
                else
                    sb.Append(Engels.T(" Ik zie nog geen mailaccounts. Zeg: koppel mijn mail.", " I don't see any mail accounts yet. Say: link my mail."));
                return sb.ToString();
            }
            sb.Append(Engels.T(" Deze " + (gevonden.Count == 1 ? "mailaccount ken ik" : gevonden.Count + " mailaccounts ken ik") + ":\r\n", " I know " + (gevonden.Count == 1 ? "this mail account" : "these " + gevonden.Count + " mail accounts") + ":\r\n"));
            foreach (string a in gevonden) sb.Append("- ").Append(a).Append("\r\n");
            // The "all accounts at once" sentence appears only when the source itself reports more
            // than one account; Thunderbird entries do not count toward this.
            if (b != null && b.Accounts().Count > 1)
                sb.Append(Engels.T("Bij lezen en zoeken kijk ik in al deze accounts tegelijk. Een nieuwe mail stuur ik vanaf het eerste account.",
                                          "When reading and searching I look in all of them. A new mail goes from the first account."));
            if (p.Nieuw || p.Browser)
                sb.Append(Engels.T(" Nog een account erbij? Zeg: koppel mijn mail.", " Another account? Say: link my mail."));
            return sb.ToString().TrimEnd();
        }

        // De accounts die in Thunderbird staan, uit de prefs.js van elk profiel.
        private static List<string> ThunderbirdAccounts()
        {
            List<string> adressen = new List<string>();
            try
            {
                // Looks in the roaming application-data folder for the Thunderbird Profiles
                // directory; no directory gives an empty list.
                string profielen = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Thunderbird\Profiles");
                if (!Directory.Exists(profielen)) return adressen;
                foreach (string profiel in Directory.GetDirectories(profielen))
                {
                    string prefs = Path.Combine(profiel, "prefs.js");
                    if (!File.Exists(prefs)) continue;
                    // Takes the value of each user_pref line for a mail.identity.idN.useremail
                    // key. Duplicates across profiles are kept once, and any read error returns
                    // what was collected so far.
                    foreach (Match m in Regex.Matches(File.ReadAllText(prefs), "user_pref\\(\"mail\\.identity\\.id\\d+\\.useremail\", \"([^\"]+)\"\\)"))
                        if (!adressen.Contains(m.Groups[1].Value)) adressen.Add(m.Groups[1].Value);
                }
            }
            catch { }
            return adressen;
        }

        private static Antwoord Vervolg(Vraag v)
        {
            // Stop words end every dialog at once, whichever step is open.
            if (IsStop(v)) { Vergeet(); return Antwoord.Info(Engels.T("Oké, ik stop ermee.", "Okay, I'll stop.")); }
            // Zegt de gebruiker iets dat duidelijk niet bij dit gesprek hoort, dan stoppen we het gesprek,
            // zodat hij niet vastloopt op een adres of server die we vroegen.
            if ((nieuwStap == 1 || nieuwStap == 2 || koppelStap == 1 || koppelStap == 3 || koppelStap == 4 || bijlageWacht != null)
                && !v.T.Contains("@") && !v.Ruw.Contains("@"))
            {
                // More than five space-separated words, or a start that looks like a new command,
                // ends the dialog and returns null instead of an answer. Example: "wat is het
                // weer" while waiting for a subject starts with "wat", so the dialog is dropped.
                if (v.T.Split(' ').Length > 5 ||
                    Regex.IsMatch(v.T, @"^(?:zoek|lees|maak|open|zet|stuur|verstuur|koppel|start|sluit|speel|geluid|scherm|wat|hoe|welke|help|noteer|onthoud|bijlage|beantwoord|nieuwe?\s+mail)\b"))
                { Vergeet(); return null; }
            }
            // In server steps the raw input must be one token of word characters, dots and
            // hyphens, such as "imap.host.nl". Anything else ends linking.
            if (koppelStap == 3 || koppelStap == 4)
            {
                // Een servernaam hoort één woord te zijn. Een zin ernaast loopt niet vast.
                if (!Regex.IsMatch(v.Ruw.Trim(), @"^[\w.-]+$"))
                { Vergeet(); return null; }
            }
            // Order of precedence when several fields are set: new mail, then reply text, then
            // attachment place, then linking.
            if (nieuwStap > 0) return NieuwStap(v);
            if (antwoordWacht)
            {
                // Cleared before AntwoordKlaar, so the reply dialog does not stay open whatever
                // that call returns.
                antwoordWacht = false;
                return AntwoordKlaar(v.Ruw.Trim());
            }
            if (bijlageWacht != null) return BijlagePlek(v);
            // Step 2 also lands here, but KoppelStap has no branch for it and returns null; the
            // password arrives through WachtwoordIngetypt instead.
            if (koppelStap > 0) return KoppelStap(v);
            return null;
        }

        // ---- nieuwe mail ----

        private static Match NieuwTreffer(Vraag v)
        {
            // Works on raw text so addresses and capitals survive. Trailing '.' and '!' are
            // dropped, then the polite lead-ins are removed.
            string t = v.Ruw.Trim().TrimEnd('.', '!');
            // "maatje kun je een mail sturen naar ..." is net zo hoffelijk als "kun je even".
            t = Regex.Replace(t, @"^(?:maatje\s*,?\s*)?(?:(?:kun|kan|wil|zou)\s+(?:je|jij|u)\s+|ik\s+wil\s+(?:graag\s+)?|graag\s+)(?:even\s+)?", "", RegexOptions.IgnoreCase);
            // Groups: 1 recipient, 2 subject, 3 text after a keyword such as "tekst", 4 text after
            // a bare colon. The recipient and subject are lazy, so "stuur een mail naar piet met
            // onderwerp Vakantie en de tekst Tot morgen" gives "piet", "Vakantie" and "Tot
            // morgen".
            Match m = Regex.Match(t, @"^(?:stuur|verstuur|verzend|schrijf|maak|mail|e-?mail)\s+(?:een\s+|nog\s+een\s+)?(?:nieuwe?\s+)?(?:e-?mail(?:tje)?|mail(?:tje)?|bericht|berichtje)?\s*" +
                                      @"(?:(?:naar|aan)\s+(.+?))?" +
                                      @"(?:\s+(?:met\s+(?:als\s+)?onderwerp|onderwerp)\s*:?\s*(.+?))?" +
                                      @"(?:\s+(?:en\s+)?(?:met\s+)?(?:de\s+|als\s+)?(?:tekst|inhoud|bericht|boodschap)\s*:?\s*(.+)|\s*:\s*(.+))?$",
                                      RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Accepted only with a recipient, or when a mail word appears somewhere in the text.
            if (m.Success && (m.Groups[1].Success || Regex.IsMatch(t, @"\b(?:mail|e-?mail|bericht)", RegexOptions.IgnoreCase)))
                return m;
            // Bare requests such as "nieuwe mail" have no capture groups, so Nieuw leaves every
            // field null and the dialog asks for all three parts.
            m = Regex.Match(t, @"^(?:nieuwe?\s+(?:e-?mail|mail)(?:tje)?|(?:e-?mail|mail)\s+(?:schrijven|maken|opstellen|sturen|versturen))$", RegexOptions.IgnoreCase);
            if (m.Success) return m;
            // English fallback on v.Engels, with the same group numbering, so Nieuw reads both
            // patterns alike.
            if (v.Engels.Length > 0)
            {
                m = Regex.Match(v.Engels, @"^(?:send|write|compose)\s+(?:an?\s+)?(?:new\s+)?(?:e-?mail|mail|message)\s*" +
                                          @"(?:to\s+(.+?))?" +
                                          @"(?:\s+(?:with\s+)?subject\s*:?\s*(.+?))?" +
                                          @"(?:\s+(?:and\s+)?(?:with\s+)?(?:the\s+)?(?:text|body|message)\s*:?\s*(.+)|\s*:\s*(.+))?$",
                                          RegexOptions.IgnoreCase);
                if (m.Success) return m;
            }
            return null;
        }

        private static Antwoord Nieuw(Vraag v)
        {
            Match m = NieuwTreffer(v);
            // The Groups.Count checks cover the bare pattern, which has only group 0.
            nieuwAan = m.Groups.Count > 1 && m.Groups[1].Success ? m.Groups[1].Value.Trim() : null;
            nieuwOnderwerp = m.Groups.Count > 2 && m.Groups[2].Success ? m.Groups[2].Value.Trim() : null;
            nieuwTekst = m.Groups.Count > 3 && m.Groups[3].Success ? m.Groups[3].Value.Trim()
                         : (m.Groups.Count > 4 && m.Groups[4].Success ? m.Groups[4].Value.Trim() : null);

            // Een adres met "dat" en de tekst erachter, in een zin gezegd: "een mail naar jaap@...
            // dat we morgen eten".
            if (nieuwAan != null && nieuwTekst == null)
            {
                // Splits a recipient that carries the message in one sentence. Example: "jaap dat
                // we morgen eten" gives recipient "jaap" and text "we morgen eten".
                Match by = Regex.Match(nieuwAan, @"^(.+?)\s+(?:dat|om te zeggen dat|en zeg(?: dat)?)\s+(.+)$", RegexOptions.IgnoreCase);
                if (by.Success) { nieuwAan = by.Groups[1].Value.Trim(); nieuwTekst = by.Groups[2].Value.Trim(); }
            }
            // An empty recipient counts as none, so the next step asks for it.
            if (nieuwAan != null && nieuwAan.Length == 0) nieuwAan = null;
            return VolgendeStap();
        }

        private static Antwoord VolgendeStap()
        {
            // Fills the parts in order (recipient, subject, text) and asks only for the first one
            // missing. Each question sets nieuwStap and calls WachtOp.
            if (nieuwAan == null)
            {
                nieuwStap = 1;
                WachtOp();
                return Antwoord.Info(Engels.T("Aan wie moet de mail? Zeg een mailadres, of een naam die ik ken. Zeg stop om te stoppen.",
                                                     "Who is the mail for? Say an email address, or a name I know. Say stop to stop."));
            }
            string adres = ZoekAdres(nieuwAan);
            if (adres == null)
            {
                // A second unknown name ends the dialog. Example: "stuur een mail naar Piet" with
                // no Piet known asks for an address (step 1); if the answer is again an unknown
                // name, the user is told to remember the address first.
                if (nieuwStap == 1)
                {
                    string wie = nieuwAan;
                    Vergeet();
                    return Antwoord.Info(Engels.T("Ik ken geen mailadres van " + wie + ". Zeg eerst: onthoud het mailadres van " + wie + ": en dan het adres. Daarna: stuur een mail naar " + wie + ".",
                                                  "I don't know an email address for " + wie + ". First say: remember the email address of " + wie + ": and the address."));
                }
                nieuwStap = 1;
                WachtOp();
                return Antwoord.Info(Engels.T("Ik ken geen mailadres van " + nieuwAan + ". Zeg het mailadres, bijvoorbeeld piet@voorbeeld.nl. Later kun je zeggen: onthoud het mailadres van " + nieuwAan + ".",
                                              "I don't know an email address for " + nieuwAan + ". Say the address, like piet@example.com."));
            }
            // From here on nieuwAan holds the resolved address, so later steps do not resolve it
            // again.
            nieuwAan = adres;
            if (nieuwOnderwerp == null)
            {
                nieuwStap = 2;
                WachtOp();
                return Antwoord.Info(Engels.T("Wat is het onderwerp?", "What is the subject?"));
            }
            if (nieuwTekst == null)
            {
                nieuwStap = 3;
                WachtOp();
                return Antwoord.Info(Engels.T("Wat wil je zeggen in de mail? Zeg of typ de tekst.", "What do you want to say? Say or type the text."));
            }
            // All parts are known, so the dialog closes before the confirmation. The fields keep
            // their values until the next Vergeet.
            nieuwStap = 0;
            // Copied into locals because the delegate runs later, after the static fields may have
            // been reused.
            string aan = nieuwAan, onderwerp = nieuwOnderwerp, tekst = nieuwTekst;
            // The source is chosen now; the confirmation text and the delegate both depend on
            // whether one exists.
            MailBron b = Bron();
            // Antwoord.Belangrijk takes the confirmation text and a delegate that performs the
            // send; the delegate's return value is the follow-up message.
            return Antwoord.Belangrijk(b != null
                ? Engels.T("Ik stuur een mail naar " + aan + ", onderwerp: " + onderwerp + ". De tekst: " + tekst, "I'll send a mail to " + aan + ", subject: " + onderwerp + ". The text: " + tekst)
                : Engels.T("Ik zet een mail klaar in " + Standaard().Naam + " naar " + aan + ", onderwerp: " + onderwerp + ". De tekst: " + tekst + " Je drukt daar zelf op Verzenden.", "I'll prepare a mail in " + Standaard().Naam + " to " + aan + ", subject: " + onderwerp + ". The text: " + tekst + " You press Send there yourself."),
                delegate
                {
                    if (b == null)
                    {
                        // Without a source, a mailto link with each part escaped opens the default
                        // program, and the user sends the mail there.
                        Hulpjes.Open("mailto:" + Uri.EscapeDataString(aan) + "?subject=" + Uri.EscapeDataString(onderwerp) + "&body=" + Uri.EscapeDataString(tekst));
                        return Engels.T("De mail staat klaar in " + Standaard().Naam + ". Controleer hem en druk op Verzenden.", "The mail is ready in " + Standaard().Naam + ". Check it and press Send.");
                    }
                    // Sending runs in the background. The inner delegate's string reports success
                    // or failure, while "Ik verstuur de mail." is returned at once.
                    Hulpjes.InAchtergrond(delegate
                    {
                        // Any exception becomes a message shortened by Kort, so a failed send
                        // never escapes the background delegate.
                        try { b.Stuur(aan, onderwerp, tekst); return Engels.T("De mail naar " + aan + " is verstuurd.", "The mail to " + aan + " has been sent."); }
                        catch (Exception ex) { return Engels.T("Het versturen is mislukt: ", "Sending failed: ") + Kort(ex); }
                    });
                    return Engels.T("Ik verstuur de mail.", "Sending the mail.");
                });
        }

        private static Antwoord NieuwStap(Vraag v)
        {
            // The raw trimmed input fills the field for the current step. At step 1 it can be a
            // name or a spoken address, since VolgendeStap passes it through ZoekAdres.
            string t = v.Ruw.Trim();
            if (nieuwStap == 1) nieuwAan = t;
            else if (nieuwStap == 2) nieuwOnderwerp = t;
            else nieuwTekst = t;
            return VolgendeStap();
        }

        private static string Kort(Exception ex)
        {
            // Example: a 250-character message plus an 80-character inner message gives 331
            // characters, cut to the first 300.
            string t = ex.Message;
            if (ex.InnerException != null && ex.InnerException.Message.Length > 0) t += " " + ex.InnerException.Message;
            return t.Length > 300 ? t.Substring(0, 300) : t;
        }

        // ---- mailadressen onthouden ----

        private static Dictionary<string, string> EigenAdressen()
        {
            // Rows with fewer than two fields or an empty name are skipped. A repeated name
            // overwrites the earlier row, so the later line wins.
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string[] r in Hulpjes.LeesLijstMetStreep(AdresBestand))
                if (r.Length >= 2 && r[0].Trim().Length > 0) d[r[0].Trim()] = r[1].Trim();
            return d;
        }

        private static void BewaarAdressen(Dictionary<string, string> d)
        {
            List<string> r = new List<string>();
            foreach (KeyValuePair<string, string> p in d) r.Add(p.Key + "|" + p.Value);
            // Rewrites the whole file as UTF-8 without a BOM, one "name|address" line per entry.
            File.WriteAllLines(Path.Combine(Hulpjes.MaatjeMap(), AdresBestand), r.ToArray(), new UTF8Encoding(false));
        }

        // Een mailadres, een gesproken mailadres ("piet at voorbeeld punt nl"), of een naam uit
        // de eigen lijst of uit de contactpersonen van de bron.
        private static string ZoekAdres(string naam)
        {
            string t = naam.Trim();
            // Resolution order: a literal address, a spoken address, an exact name in the own
            // list, a partial name in the own list, an exact contact name, then a contact name
            // containing the word.
            if (Regex.IsMatch(t, @"^[^\s@]+@[^\s@]+\.[^\s@]+$")) return t;
            string norm = Regex.Replace(t.ToLowerInvariant(), @"\s+(?:at|apenstaartje)\s+", "@");
            norm = Regex.Replace(norm, @"\s+punt\s+", ".").Replace(" ", "");
            if (Regex.IsMatch(norm, @"^[^\s@]+@[^\s@]+\.[^\s@]+$"))
                return norm;

            string ruw = Hulpjes.Normaliseer(t);
            foreach (KeyValuePair<string, string> p in EigenAdressen())
                if (Hulpjes.Normaliseer(p.Key) == ruw) return p.Value;
            // Partial match: the first own-list key, in dictionary order, whose normalised form
            // contains the normalised input.
            foreach (KeyValuePair<string, string> p in EigenAdressen())
                if (Hulpjes.Normaliseer(p.Key).Contains(ruw)) return p.Value;
            try
            {
                MailBron b = Bron();
                if (b != null)
                {
                    // Remembers the first contact where the input is a whole word at the start,
                    // end or middle of the name. The loop keeps going, so an exact contact match
                    // found later still wins.
                    string midden = null;
                    foreach (KeyValuePair<string, string> c in b.Contacten())
                    {
                        string cn = Hulpjes.Normaliseer(c.Key);
                        if (cn == ruw) return c.Value;
                        if (midden == null && (cn.StartsWith(ruw + " ") || cn.EndsWith(" " + ruw) || cn.Contains(" " + ruw + " ")))
                            midden = c.Value;
                    }
                    if (midden != null) return midden;
                }
            }
            catch { }
            return null;
        }

        // ---- welke mailadressen ken je, en je eigen lijstje ----

        private static Antwoord Adressen(Vraag v)
        {
            string t = v.Ruw.Trim().TrimEnd('.', '!');
            // Three branches: the "welke" question lists the own list, "vergeet/verwijder" removes
            // a name, and anything else must be a remember phrasing.
            if (Regex.IsMatch(v.T, @"^welke\s+"))
            {
                Dictionary<string, string> d = EigenAdressen();
                if (d.Count == 0)
                    return Antwoord.Info(Engels.T("Ik ken nog geen mailadressen. Zeg bijvoorbeeld: onthoud het mailadres van Piet: piet@voorbeeld.nl.", "I don't know any addresses yet. Say: remember the email address of Piet: piet@example.com."));
                StringBuilder sb = new StringBuilder(Engels.T("Deze mailadressen ken ik:\r\n", "I know these email addresses:\r\n"));
                foreach (KeyValuePair<string, string> p in d)
                    sb.Append("- ").Append(p.Key).Append(": ").Append(p.Value).Append("\r\n");
                return Antwoord.Info(sb.ToString().TrimEnd());
            }
            Match m = Regex.Match(t, @"^(?:vergeet|verwijder)\s+(?:het\s+)?(?:e-?mail)?(?:mail)?adres\s+van\s+(.+)$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                Dictionary<string, string> d = EigenAdressen();
                string naam = m.Groups[1].Value.Trim();
                string sleutel = null;
                // Names are compared after Hulpjes.Normaliseer, so spelling variants it evens out
                // match. When several keys match, the last one wins.
                foreach (string k in d.Keys)
                    if (Hulpjes.Normaliseer(k) == Hulpjes.Normaliseer(naam)) sleutel = k;
                if (sleutel == null)
                    return Antwoord.Info(Engels.T("Ik ken geen mailadres van " + naam + ".", "I don't know an address for " + naam + "."));
                d.Remove(sleutel);
                BewaarAdressen(d);
                return Antwoord.Info(Engels.T("Oké, ik ben het mailadres van " + sleutel + " vergeten.", "Okay, I forgot the address of " + sleutel + "."));
            }
            // Two phrasings: "onthoud het mailadres van X: addr" fills groups 1 and 2, "het
            // mailadres van X is addr" fills groups 3 and 4.
            m = Regex.Match(t, @"^(?:onthoud|bewaar)\s+(?:het\s+)?(?:e-?mail)?(?:mail)?adres\s+van\s+(.+?)\s*(?::|is|=)\s*(\S+@\S+)$" +
                               @"|^(?:het\s+)?(?:e-?mail)?(?:mail)?adres\s+van\s+(.+?)\s+is\s+(\S+@\S+)$", RegexOptions.IgnoreCase);
            if (!m.Success)
                return Antwoord.Info(Engels.T("Zeg bijvoorbeeld: onthoud het mailadres van Piet: piet@voorbeeld.nl.", "Say for example: remember the email address of Piet: piet@example.com."));
            string wie = (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Value).Trim();
            string adres = (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[4].Value).Trim().TrimEnd('.');
            Dictionary<string, string> d2 = EigenAdressen();
            d2[wie] = adres;
            BewaarAdressen(d2);
            return Antwoord.Info(Engels.T("Goed, het mailadres van " + wie + " is " + adres + ". Zeg bijvoorbeeld: stuur een mail naar " + wie + ".", "Okay, the address of " + wie + " is " + adres + "."));
        }

        // ---- lezen ----

        // Wat voor lezen wil de gebruiker: lijst, nieuw, laatste, nummer, van of verder?
        private static string LeesSoort(Vraag v)
        {
            // Returns the kind of read as a string, or null. The tests run in order and the first
            // match wins.
            string t = v.T;
            // Anything mentioning attachments is left to E05.
            if (Regex.IsMatch(t, @"\b(?:bijlage|bijlagen|attachment)\b"))
                return null;   // over bijlagen gaat E05
            if (Regex.IsMatch(t, @"^(?:lees|laat zien|bekijk|check|controleer)\s+(?:mijn\s+|de\s+|m n\s+)?(?:e ?mail|mail|mails|mailbox|postvak in|postvak|inbox|berichten)$"
                               + @"|^(?:mijn\s+)?(?:e ?mail|mail|mails|mailbox|inbox)\s+(?:lezen|voorlezen|bekijken|checken|controleren)$"
                               + @"|^(?:wat is er voor|wat voor|is er)\s+(?:nieuwe\s+)?mail$|^(?:e ?mail|mail)\s+(?:lezen|voorlezen)$"
                               + @"|^lees mijn (?:e ?)?mail voor$"))
                return "lijst";
            if (Regex.IsMatch(t, @"^(?:heb ik|is er|zijn er)\s+(?:nog\s+)?(?:nieuwe|ongelezen)\s+(?:e ?mail|mail|mails|berichten)(?:\s+(?:gekregen|ontvangen|binnengekomen))?$"
                              + @"|^(?:nieuwe|ongelezen)\s+(?:e ?mail|mail|mails|berichten)$"
                              + @"|^(?:lees|toon)\s+(?:mijn\s+|de\s+)?(?:nieuwe|ongelezen)\s+(?:e ?mail|mail|mails|berichten)$"
                              + @"|^heb ik mail$"))
                return "nieuw";
            if (Regex.IsMatch(t, @"^(?:lees|open|toon)\s+(?:de\s+)?(?:laatste|nieuwste|jongste)\s+(?:e ?mail|mail|bericht)$"
                               + @"|^(?:lees|wat is)\s+(?:de\s+)?(?:laatste|nieuwste)\s+(?:e ?mail|mail)(?:\s+voor)?$"))
                return "laatste";
            // Numbered reads need a list shown within the last 30 minutes. Then a bare "3" or
            // "lees de tweede" counts as picking from that list.
            if (lijst != null && (DateTime.Now - lijstTijd).TotalMinutes < 30 &&
                Regex.IsMatch(t, @"^(?:lees|open|toon|lees voor)\s+(?:(?:e ?mail|mail|bericht)\s+)?(?:nummer\s+)?\d+(?:\s+voor)?$"
                               + @"|^(?:nummer\s+)?\d+$"
                               + @"|^(?:lees|open)\s+(?:de\s+)?(?:eerste|tweede|derde|vierde|vijfde)(?:\s+(?:e ?mail|mail|bericht))?$"))
                return "nummer";
            if (Regex.IsMatch(t, @"^(?:lees|open|toon)\s+(?:de\s+)?(?:e ?mail|mail|bericht)(?:s|en)?\s+van\s+\S"))
                return "van";
            // Same rule as LeesVerderVoor, seen from the mail side: a current mail, read within 30
            // minutes, with text left, and read after the Wikipedia and Bible parts.
            if (huidig != null && (DateTime.Now - LeesTijd).TotalMinutes < 30 && leesRest != null && LeesTijd > Kennis.WikiTijd && LeesTijd > Bijbel.LaatstTijd &&
                Regex.IsMatch(t, @"^(?:lees verder|ga verder|verder lezen|verder|en verder|lees de rest|de rest|read on|continue)$"))
                return "verder";
            // English fallback on v.Engels. "latest/last/newest" maps to "laatste", "new" to
            // "nieuw", anything else to "lijst".
            if (Regex.IsMatch(v.Engels, @"^(?:read|check|open)\s+(?:my\s+)?(?:e-?mail|mail|inbox|messages)$|^(?:do i have|is there|any)\s+(?:new\s+)?(?:e-?mail|mail)$|^(?:read|open)\s+(?:the\s+)?(?:latest|last|newest)\s+(?:e-?mail|mail|message)$"))
                return Regex.IsMatch(v.Engels, @"latest|last|newest") ? "laatste" : (Regex.IsMatch(v.Engels, @"\bnew\b") ? "nieuw" : "lijst");
            return null;
        }

        private static Antwoord Lees(Vraag v)
        {
            // LeesSoort runs again to get the kind, since the predicate only tested that it was
            // non-null.
            string soort = LeesSoort(v);

            if (soort == "verder")
            {
                // The rest is cleared before Stuk, which sets it again only when another cut is
                // needed.
                string rest = leesRest;
                leesRest = null;
                return Antwoord.Info(Stuk(rest));
            }

            if (soort == "nummer")
            {
                // An out-of-range number, including -1 from Nummer, gets the allowed range in the
                // answer.
                int n = Nummer(v);
                if (n < 1 || n > lijst.Count)
                    return Antwoord.Info(Engels.T("Dat nummer staat niet in de lijst. Kies een nummer van 1 tot en met " + lijst.Count + ".", "That number isn't in the list. Pick 1 to " + lijst.Count + "."));
                MailBericht gekozen = lijst[n - 1];
                // Copied because a later LijstTekst may replace bron before the background read
                // runs.
                MailBron bronNu = bron;
                return Antwoord.Nu(delegate { Hulpjes.InAchtergrond(() => LeesTekst(bronNu, gekozen)); return Engels.T("Ik haal de mail op.", "Getting the mail."); });
            }

            // The source is looked up only after the numbered branch, because numbered reads use
            // the source saved with the list.
            MailBron br = Bron();
            if (br == null)
                return Antwoord.Info(GeenBron());

            if (soort == "van")
            {
                // The name is whatever follows the last "van" phrase, without trailing
                // punctuation.
                Match wie = Regex.Match(v.Ruw, @"\bvan\s+(.+?)\s*[.!?]?$", RegexOptions.IgnoreCase);
                string naam = wie.Groups[1].Value.Trim();
                return Antwoord.Nu(delegate
                {
                    Hulpjes.InAchtergrond(delegate
                    {
                        try
                        {
                            // Searches by sender only, at most 10 mails. One hit is read aloud
                            // directly; several hits are shown as a list.
                            List<MailBericht> gevonden = br.Zoek(naam, null, false, null, 10);
                            if (gevonden.Count == 0) return Engels.T("Ik vind geen mail van " + naam + ".", "I can't find mail from " + naam + ".");
                            if (gevonden.Count == 1) return LeesTekst(br, gevonden[0]);
                            return LijstTekst(br, gevonden, Engels.T("mail van " + naam, "mail from " + naam));
                        }
                        catch (Exception ex) { return Engels.T("Het lukte niet om de mail op te halen: ", "Couldn't get the mail: ") + Kort(ex); }
                    });
                    return Engels.T("Ik zoek de mail van " + naam + ".", "Looking for mail from " + naam + ".");
                });
            }

            bool nieuw = soort == "nieuw", laatste = soort == "laatste";
            return Antwoord.Nu(delegate
            {
                Hulpjes.InAchtergrond(delegate
                {
                    try
                    {
                        // "laatste" fetches one mail and reads it; the other kinds fetch up to 10,
                        // and the flag restricts them to unread mail when "nieuw" was asked.
                        List<MailBericht> r = br.Lijst(laatste ? 1 : 10, nieuw);
                        if (r.Count == 0)
                            return nieuw ? Engels.T("Je hebt geen nieuwe mail.", "You have no new mail.") : Engels.T("Ik vind geen mail in je Postvak IN.", "I can't find any mail in your inbox.");
                        if (laatste) return LeesTekst(br, r[0]);
                        return LijstTekst(br, r, nieuw ? Engels.T("nieuwe mail", "new mail") : Engels.T("mail", "mail"));
                    }
                    catch (Exception ex)
                    {
                        return Engels.T("Het lukte niet om je mail op te halen: ", "Couldn't get your mail: ") + Kort(ex);
                    }
                });
                return Engels.T("Ik kijk in je mail.", "Checking your mail.");
            });
        }

        // Het nummer uit de vraag: een getal, of een telwoord van eerste tot en met vijfde.
        private static int Nummer(Vraag v)
        {
            // A parsed number wins; otherwise the first ordinal from "eerste" to "vijfde" found in
            // the text; otherwise -1.
            if (v.Getal > 0) return v.Getal;
            string[] namen = { "eerste", "tweede", "derde", "vierde", "vijfde" };
            for (int i = 0; i < namen.Length; i++)
                if (v.T.Contains(namen[i])) return i + 1;
            return -1;
        }

        private static string LijstTekst(MailBron br, List<MailBericht> r, string wat)
        {
            // Side effect: this list, its time and its source become the reference for "lees
            // nummer N" and "open mail N". It is called from background delegates.
            lijst = r; lijstTijd = DateTime.Now; bron = br;

            StringBuilder sb = new StringBuilder();
            // Header with the count, then one line per mail numbered from 1, matching the index
            // Lees uses (n - 1).
            sb.Append(Engels.T("Je " + wat + ", de nieuwste eerst (" + r.Count + "):", "Your " + wat + ", newest first (" + r.Count + "):")).Append("\r\n");
            for (int i = 0; i < r.Count; i++)
            {
                MailBericht b = r[i];
                sb.Append(i + 1).Append(". ");
                if (!b.Gelezen) sb.Append(Engels.T("Nieuw. ", "New. "));
                // The display name is shown when there is one, otherwise the address, followed by
                // Wanneer's time text.
                sb.Append(Engels.T("Van ", "From ")).Append(b.Van.Length > 0 ? b.Van : b.VanAdres).Append(", ").Append(Wanneer(b.Datum)).Append(": ");
                sb.Append(b.Onderwerp.Length > 0 ? b.Onderwerp : Engels.T("(geen onderwerp)", "(no subject)"));
                if (b.HeeftBijlage) sb.Append(Engels.T(" (met bijlage)", " (with attachment)"));
                sb.Append("\r\n");
            }
            sb.Append(Engels.T("Zeg: lees nummer 1, om een mail te horen.", "Say: read number 1, to hear a mail."));
            return sb.ToString();
        }

        private static string Wanneer(DateTime d)
        {
            // DateTime.MinValue stands for no date and prints nothing.
            if (d == DateTime.MinValue) return "";
            if (d.Date == DateTime.Today) return Engels.T("vandaag ", "today ") + d.ToString("HH:mm");
            if (d.Date == DateTime.Today.AddDays(-1)) return Engels.T("gisteren ", "yesterday ") + d.ToString("HH:mm");
            // Within the last week the weekday name and time are shown. Older mails get day and
            // month name, plus the year only when it differs from this year.
            if ((DateTime.Today - d.Date).TotalDays < 7) return d.ToString("dddd HH:mm", System.Globalization.CultureInfo.CurrentCulture);
            return d.ToString("d MMMM", System.Globalization.CultureInfo.CurrentCulture) + (d.Year != DateTime.Today.Year ? " " + d.Year : "");
        }

        private static string LeesTekst(MailBron br, MailBericht b)
        {
            // Laad fills in the body and attachments. On failure the error is returned, and
            // huidig, bron and leesRest keep their previous values.
            try { br.Laad(b); }
            catch (Exception ex) { return Engels.T("Het lukte niet om de mail op te halen: ", "Couldn't get the mail: ") + Kort(ex); }
            // Only a loaded mail becomes current, and any leftover text from an earlier mail is
            // dropped.
            huidig = b; bron = br; LeesTijd = DateTime.Now; leesRest = null;

            StringBuilder sb = new StringBuilder();
            sb.Append(Engels.T("Mail van ", "Mail from ")).Append(b.Van.Length > 0 ? b.Van : b.VanAdres);
            if (b.Van.Length > 0 && b.VanAdres.Length > 0 && b.Van != b.VanAdres) sb.Append(" (").Append(b.VanAdres).Append(")");
            sb.Append(", ").Append(Wanneer(b.Datum)).Append(". ")
              .Append(Engels.T("Onderwerp: ", "Subject: ")).Append(b.Onderwerp.Length > 0 ? b.Onderwerp : Engels.T("geen onderwerp", "no subject")).Append(".\r\n");

            string tekst = Schoon(b.Tekst ?? "");
            if (tekst.Length == 0) tekst = Engels.T("(De mail heeft geen tekst.)", "(The mail has no text.)");
            // Long texts are cut near 1500 characters at the last space. If that space lies before
            // index 1000, the cut is made hard at 1500. Example: 4000 characters with the last
            // space before 1500 at 1490 gives a first part of characters 0 to 1489, and the rest
            // is kept for "lees verder".
            if (tekst.Length > 1500)
            {
                int p = tekst.LastIndexOf(' ', 1500);
                if (p < 1000) p = 1500;
                leesRest = tekst.Substring(p).Trim();
                tekst = tekst.Substring(0, p).Trim() + Engels.T(" ... Zeg: lees verder, voor de rest.", " ... Say: read on, for the rest.");
            }
            sb.Append(tekst).Append("\r\n");

            if (b.Bijlagen != null && b.Bijlagen.Count > 0)
            {
                sb.Append("\r\n");
                if (b.Bijlagen.Count == 1) sb.Append(Engels.T("Er zit een bijlage bij: ", "There is an attachment: ")).Append(BijlageTekst(b.Bijlagen[0])).Append(".\r\n");
                else { sb.Append(Engels.T("Er zitten " + b.Bijlagen.Count + " bijlagen bij:", "There are " + b.Bijlagen.Count + " attachments:")).Append("\r\n");
                       for (int i = 0; i < b.Bijlagen.Count; i++) sb.Append(i + 1).Append(". ").Append(BijlageTekst(b.Bijlagen[i])).Append("\r\n"); }
                // Listing attachments opens the save-place dialog, so the next input goes to
                // BijlagePlek through Vervolg.
                bijlageWacht = b.Bijlagen;
                WachtOp();
                sb.Append(Engels.T("Waar moet ik " + (b.Bijlagen.Count == 1 ? "de bijlage" : "de bijlagen") + " opslaan? Zeg: in downloads, op het bureaublad, in documenten, hier (de map in de verkenner), of een map zoals D:\\Werk. Of zeg: niet opslaan.",
                                      "Where should I save " + (b.Bijlagen.Count == 1 ? "the attachment" : "the attachments") + "? Say: in downloads, on the desktop, in documents, here, or a folder like D:\\Work. Or say: don't save."));
            }
            else sb.Append(Engels.T("Zeg: beantwoord, om te antwoorden.", "Say: reply, to answer."));
            return sb.ToString();
        }

        private static string Stuk(string rest)
        {
            // Same cutting rule as in LeesTekst. LeesTijd is renewed only when a further part
            // remains; the last part ends with the "whole mail" notice.
            if (rest.Length > 1500)
            {
                int p = rest.LastIndexOf(' ', 1500);
                if (p < 1000) p = 1500;
                leesRest = rest.Substring(p).Trim();
                LeesTijd = DateTime.Now;
                return rest.Substring(0, p).Trim() + Engels.T(" ... Zeg: lees verder, voor de rest.", " ... Say: read on, for the rest.");
            }
            return rest + Engels.T("\r\nDat was de hele mail.", "\r\nThat was the whole mail.");
        }
        public static string Schoon(string tekst)
        {
            // Keeps lines up to the first quoted line ('>'), reply header ("Op ... schreef ...:",
            // "On ... wrote:", "Van:", "From:", an original-message banner) or the "-- " signature
            // line. Everything after that point is dropped.
            string[] delen = tekst.Replace("\r\n", "\n").Split('\n');
            List<string> regels = new List<string>();
            foreach (string ruw in delen)
            {
                string regel = ruw.TrimEnd();
                if (Regex.IsMatch(regel, @"^\s*>") ||
                    Regex.IsMatch(regel, @"^\s*(?:-{2,}\s*(?:Oorspronkelijk bericht|Original Message)\s*-{2,}|Op .{6,80} schreef .{0,80}:\s*$|On .{6,80} wrote:\s*$|Van:\s.+|From:\s.+|-- $)"))
                    break;
                regels.Add(regel);
            }
            // Runs of three or more newlines shrink to one blank line, then the text is trimmed
            // and given CRLF endings.
            return Regex.Replace(string.Join("\n", regels.ToArray()), @"\n{3,}", "\n\n").Trim().Replace("\n", "\r\n");
        }

        private static string BijlageTekst(MailBijlage b)
        {
            // The kind comes from the lowercased extension. Unknown extensions give "een
            // xyz-bestand", and a name without an extension gives "een bestand".
            string ext = Path.GetExtension(b.Naam).ToLowerInvariant();
            string soort;
            switch (ext)
            {
                case ".pdf": soort = Engels.T("een pdf", "a PDF"); break;
                case ".doc": case ".docx": soort = Engels.T("een Word-document", "a Word document"); break;
                case ".xls": case ".xlsx": soort = Engels.T("een Excel-bestand", "an Excel file"); break;
                case ".ppt": case ".pptx": soort = Engels.T("een PowerPoint", "a PowerPoint"); break;
                case ".jpg": case ".jpeg": case ".png": case ".gif": case ".bmp": case ".heic": soort = Engels.T("een foto of afbeelding", "a photo or image"); break;
                case ".mp3": case ".wav": case ".m4a": case ".ogg": soort = Engels.T("een geluidsbestand", "an audio file"); break;
                case ".mp4": case ".mov": case ".avi": case ".mkv": soort = Engels.T("een video", "a video"); break;
                case ".zip": case ".7z": case ".rar": soort = Engels.T("een zip-bestand", "a zip file"); break;
                case ".txt": soort = Engels.T("een tekstbestand", "a text file"); break;
                case ".exe": case ".msi": case ".bat": case ".cmd": case ".scr": case ".js": case ".vbs":
                    soort = Engels.T("een programma (pas op: open dit alleen als je de afzender vertrouwt)", "a program (careful: only open this if you trust the sender)"); break;
                default: soort = ext.Length > 1 ? Engels.T("een " + ext.Substring(1) + "-bestand", "a " + ext.Substring(1) + " file") : Engels.T("een bestand", "a file"); break;
            }
            // Example from the self-test: "factuur.pdf, een pdf, 19 bytes".
            return b.Naam + ", " + soort + ", " + Grootte(b.Grootte);
        }

        private static string Grootte(long n)
        {
            // Zero or negative means unknown. Below 1024 plain bytes; below 1 MiB whole kilobytes,
            // truncated, so 1536 gives "1 kB"; otherwise megabytes with at most one decimal in the
            // current culture, so 1572864 gives "1,5 MB" or "1.5 MB".
            if (n <= 0) return Engels.T("grootte onbekend", "size unknown");
            if (n < 1024) return n + " bytes";
            if (n < 1024 * 1024) return (n / 1024) + " kB";
            return (n / 1024.0 / 1024.0).ToString("0.#", System.Globalization.CultureInfo.CurrentCulture) + " MB";
        }

        // ---- bijlagen ----

        private static Antwoord Bijlage(Vraag v)
        {
            // Works only on the mail read last, not on an entry in the list.
            if (huidig == null || huidig.Bijlagen == null || huidig.Bijlagen.Count == 0)
                return Antwoord.Info(Engels.T("Bij de laatste mail die ik voorlas zit geen bijlage.", "The last mail I read has no attachment."));
            List<MailBijlage> doel = new List<MailBijlage>();
            int n = v.Getal;
            // A single attachment is picked only when the number is in range and the text says
            // "bijlage N" or "bijlage nummer N"; otherwise every attachment is used.
            if (n >= 1 && n <= huidig.Bijlagen.Count && Regex.IsMatch(v.T, @"\bbijlage\s+(?:nummer\s+)?\d+\b"))
                doel.Add(huidig.Bijlagen[n - 1]);
            else
                doel.AddRange(huidig.Bijlagen);

            // Openen: eerst in een tijdelijke map zetten, dan openen.
            if (Regex.IsMatch(v.T, @"\b(?:open|openen)\b"))
            {
                // Locals for the delegate, so the current mail and source can change in the
                // meantime.
                List<MailBijlage> doelNu = doel;
                MailBron br = bron;
                return Antwoord.EerstVragen(Engels.T("Ik open " + (doelNu.Count == 1 ? "de bijlage " + doelNu[0].Naam : doelNu.Count + " bijlagen") + ".", "I'll open " + (doelNu.Count == 1 ? "the attachment " + doelNu[0].Naam : doelNu.Count + " attachments") + "."),
                    delegate
                    {
                        // Opening saves each file into a fixed folder under the temp path and
                        // opens it from there. Failures are collected per file instead of stopping
                        // the loop.
                        string map = Path.Combine(Path.GetTempPath(), "Maatje bijlagen");
                        Directory.CreateDirectory(map);
                        List<string> fout = new List<string>();
                        foreach (MailBijlage b in doelNu)
                            try { string naar = Path.Combine(map, VeiligeNaam(b.Naam)); br.Bewaar(b, naar); Hulpjes.Open(naar); }
                            catch (Exception ex) { fout.Add(b.Naam + ": " + Kort(ex)); }
                        return fout.Count > 0 ? Engels.T("Het lukte niet: ", "It didn't work: ") + string.Join("; ", fout.ToArray()) : Engels.T("Ik heb de bijlage geopend.", "I opened the attachment.");
                    });
            }

            // Takes the place named after "in", "op" or "naar". Example: "bijlage opslaan in
            // downloads" passes "in downloads" to BijlagePlek. "de computer", "schijf" and "pc"
            // name no folder, so the user is asked.
            Match waar = Regex.Match(v.Ruw, @"\b(?:in|op|naar)\s+(.+?)\s*[.!]?$", RegexOptions.IgnoreCase);
            // Set before BijlagePlek is called, because BijlagePlek reads its attachments from
            // this field.
            bijlageWacht = doel;
            if (waar.Success && !Regex.IsMatch(waar.Groups[1].Value, @"^(?:de\s+)?(?:computer|schijf|pc)$", RegexOptions.IgnoreCase))
                return BijlagePlek(new Vraag("in " + waar.Groups[1].Value));
            if (Regex.IsMatch(v.T, @"\bhier\b"))
                return BijlagePlek(new Vraag("hier"));
            WachtOp();
            return Antwoord.Info(Engels.T("Waar moet ik " + (doel.Count == 1 ? "de bijlage " + doel[0].Naam : "de bijlagen") + " opslaan? Zeg: in downloads, op het bureaublad, in documenten, hier, of een map zoals D:\\Werk.",
                                          "Where should I save " + (doel.Count == 1 ? "the attachment " + doel[0].Naam : "the attachments") + "? Say: in downloads, on the desktop, in documents, here, or a folder like D:\\Work."));
        }

        private static string VeiligeNaam(string naam)
        {
            string s = naam;
            // Each character Windows forbids in file names becomes '_'; an empty result becomes
            // "bijlage".
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s.Length > 0 ? s : "bijlage";
        }

        // De plek voor een bijlage: downloads, bureaublad, documenten, "hier" (de map in de
        // verkenner), of een map zoals "D:\Werk". Bestaat er al een bestand met die naam, dan
        // krijgt het nieuwe een nummer erachter.
        private static Antwoord BijlagePlek(Vraag v)
        {
            // The attachments are kept in a local because the field is cleared or re-set along the
            // branches below.
            List<MailBijlage> doel = bijlageWacht;
            if (Regex.IsMatch(v.T, @"^(?:niet opslaan|niet|nee|nergens|laat maar|sla niet op|don t save|no)$"))
            {
                bijlageWacht = null;
                return Antwoord.Info(Engels.T("Oké, ik sla de bijlage niet op. Zeg later: bijlage opslaan, als je hem toch wilt. Zeg: beantwoord, om te antwoorden.",
                                              "Okay, I won't save it. Say: save attachment, if you want it later."));
            }
            // A null place means the answer could not be read as a location; the dialog stays open
            // for another try.
            string plek = ProgrammasEnMappen.PlekAntwoord(v);
            if (plek == null)
            {
                bijlageWacht = doel; // nog even wachten
                WachtOp();
                return Antwoord.Info(Engels.T("Die plek snap ik niet. Zeg: in downloads, op het bureaublad, in documenten, hier, of een map zoals D:\\Werk. Of: niet opslaan.",
                                              "I don't understand that place. Say: in downloads, on the desktop, in documents, here, or a folder like D:\\Work. Or: don't save."));
            }
            // An error, no folder found, or several candidate folders all keep the dialog open;
            // only a single resolved path goes on to the confirmation.
            ProgrammasEnMappen.Plek pl = ProgrammasEnMappen.ZoekPlek(plek, true);
            if (pl == null || pl.Fout != null || (pl.Pad == null && pl.Keuzes == null))
            {
                bijlageWacht = doel;
                WachtOp();
                return Antwoord.Info(pl != null && pl.Fout != null ? pl.Fout : Engels.T("Die plek kan ik niet vinden. Zeg: in downloads, op het bureaublad, in documenten, of een map zoals D:\\Werk.",
                                                                                        "I can't find that place. Say: in downloads, on the desktop, in documents, or a folder like D:\\Work."));
            }
            if (pl.Keuzes != null)
            {
                bijlageWacht = doel;
                WachtOp();
                StringBuilder tb = new StringBuilder(Engels.T("Ik vind meer mappen die zo heten. Zeg de hele plek, bijvoorbeeld: in ",
                                                               "I find more folders with that name. Say the whole place, for example: in "));
                // Only the first candidate is shown as an example of a full place.
                tb.Append(ProgrammasEnMappen.MooiPad(pl.Keuzes[0])).Append(".");
                return Antwoord.Info(tb.ToString());
            }
            // The dialog closes before the confirmation, so the next input is not read as a place.
            bijlageWacht = null;
            string map = pl.Pad;
            MailBron br = bron;
            string omschrijving = doel.Count == 1 ? doel[0].Naam : Engels.T("" + doel.Count + " bijlagen", "" + doel.Count + " attachments");
            return Antwoord.EerstVragen(Engels.T("Ik sla " + omschrijving + " op in " + ProgrammasEnMappen.MooiPad(map) + ".",
                                            "I'll save " + omschrijving + " in " + ProgrammasEnMappen.MooiPad(map) + "."),
                delegate
                {
                    List<string> goed = new List<string>();
                    List<string> fout = new List<string>();
                    // A failure to create the folder is ignored here; the save then fails per file
                    // and is reported in the list of failures.
                    try { Directory.CreateDirectory(map); } catch { }
                    foreach (MailBijlage mb in doel)
                        try
                        {
                            string naar = Path.Combine(map, VeiligeNaam(mb.Naam));
                            int i = 1;
                            // An existing name gets a number before the extension, starting at 2.
                            // Example: if "factuur.pdf" exists, the file becomes "factuur
                            // (2).pdf", then "factuur (3).pdf". The extension is taken from the
                            // original name.
                            while (File.Exists(naar)) { naar = Path.Combine(map, Path.GetFileNameWithoutExtension(VeiligeNaam(mb.Naam)) + " (" + (++i) + ")" + Path.GetExtension(mb.Naam)); }
                            br.Bewaar(mb, naar);
                            goed.Add(Path.GetFileName(naar));
                        }
                        catch (Exception ex) { fout.Add(mb.Naam + ": " + Kort(ex)); }
                    // Saved names and failures go into one answer; when everything fails, only the
                    // failure part remains.
                    string antw = goed.Count > 0 ? Engels.T("Opgeslagen in " + ProgrammasEnMappen.MooiPad(map) + ": " + string.Join(", ", goed.ToArray()) + ".", "Saved in " + ProgrammasEnMappen.MooiPad(map) + ": " + string.Join(", ", goed.ToArray()) + ".") : "";
                    if (fout.Count > 0) antw += " " + Engels.T("Niet gelukt: ", "Failed: ") + string.Join("; ", fout.ToArray());
                    return antw.Trim();
                });
        }

        // ---- beantwoorden ----

        private static Antwoord Beantwoord(Vraag v)
        {
            // Replies always go to huidig, the mail read last.
            if (huidig == null)
                return Antwoord.Info(Engels.T("Lees eerst een mail, dan kun je hem beantwoorden.", "Read a mail first, then you can reply."));

            // "beantwoord deze mail: ..." / "antwoord op de mail met Bedankt voor je mail"
            Match m = Regex.Match(v.Ruw.Trim(),
                @"^(?:beantwoord|antwoord op|antwoord|reageer op|reageer|reply to|reply|answer)\s*(?:deze|die|de|dit|this|the)?\s*(?:e-?mail|mail|bericht|message)?\s*(?:met|with)?\s*:?\s*(.*)$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string tekst = m.Success ? m.Groups[1].Value.Trim() : "";
            // A leading "de tekst:" is removed as well.
            tekst = Regex.Replace(tekst, @"^(?:de\s+)?(?:tekst|text)\s*:?\s*", "", RegexOptions.IgnoreCase);

            // With no text, the reply dialog opens and Vervolg passes the next input to
            // AntwoordKlaar.
            if (tekst.Length == 0)
            {
                antwoordWacht = true;
                WachtOp();
                return Antwoord.Info(Engels.T("Wat wil je terugschrijven aan " + huidig.Van + "? Zeg of typ de tekst. Zeg stop om te stoppen.",
                                              "What do you want to write back to " + huidig.Van + "? Say or type the text. Say stop to stop."));
            }
            return AntwoordKlaar(tekst);
        }

        private static Antwoord AntwoordKlaar(string tekst)
        {
            // The mail and source are captured now, so the reply targets the mail that was current
            // when it was asked for.
            MailBericht h = huidig;
            MailBron br = bron;
            // The name in the messages prefers the display name, but the mailto link below always
            // uses VanAdres.
            string aan = h.Van.Length > 0 ? h.Van : h.VanAdres;
            if (br == null)
            {
                // "Re: " is added only when the subject does not already start with "re:" in any
                // case and spacing.
                string onderwerp = Regex.IsMatch(h.Onderwerp, @"^\s*re\s*:", RegexOptions.IgnoreCase) ? h.Onderwerp : "Re: " + h.Onderwerp;
                return Antwoord.Belangrijk(Engels.T("Ik zet een antwoord klaar aan " + aan + ": " + tekst,
                                                    "I'll prepare a reply to " + aan + ": " + tekst),
                    delegate
                    {
                        Hulpjes.Open("mailto:" + Uri.EscapeDataString(h.VanAdres) +
                                     "?subject=" + Uri.EscapeDataString(onderwerp) + "&body=" + Uri.EscapeDataString(tekst));
                        return Engels.T("Het antwoord staat klaar in je mailprogramma. Druk daar op Verzenden.", "The reply is ready in your mail program. Press Send there.");
                    });
            }
            MailBericht doel = h;
            string ctekst = tekst;
            return Antwoord.Belangrijk(Engels.T("Ik stuur dit antwoord aan " + aan + ": " + tekst, "I'll send this reply to " + aan + ": " + tekst),
                delegate
                {
                    Hulpjes.InAchtergrond(delegate
                    {
                        // The source does the actual reply; any exception becomes a message
                        // through Kort.
                        try { br.Beantwoord(doel, ctekst, false); return Engels.T("Het antwoord aan " + aan + " is verstuurd.", "The reply to " + aan + " has been sent."); }
                        catch (Exception ex) { return Engels.T("Het versturen is mislukt: ", "Sending failed: ") + Kort(ex); }
                    });
                    return Engels.T("Ik verstuur het antwoord.", "Sending the reply.");
                });
        }

        // ---- zoeken ----

        // Wat vraagt de gebruiker: van wie, om welk onderwerp of met welke tekst, bijlage, datum.

        private class Zoekvraag
        {
            /// <summary>
            /// Sender text as said; words to look for in subject or text; whether attachments are
            /// wanted; the earliest date to include.
            /// </summary>
            public string Van;
            public string Tekst;
            public bool Bijlage;
            public DateTime? Sinds;
        }

        private static Zoekvraag ZoekTreffer(Vraag v)
        {
            // Null means this is not a search. ZoekMail calls this again to get the criteria.
            string t = v.T;
            // A mail word is required, and writing, replying, linking or address words rule the
            // input out, so those requests go to their own handlers.
            if (!Regex.IsMatch(t, @"\b(?:e ?mail|mail|mails|mailtje|berichten)\b")) return null;
            if (Regex.IsMatch(t, @"\b(?:stuur|verstuur|schrijf|beantwoord|koppel|ontkoppel|onthoud|mailadres|mailadressen|mailprogramma)\b")) return null;
            bool opdracht = Regex.IsMatch(t, @"^(?:zoek|vind|doorzoek|is er|heb ik|welke|laat zien|toon|zijn er|search|find|which|show)\b");
            bool overBijlage = Regex.IsMatch(t, @"\b(?:bijlage|bijlagen|attachment|attachments)\b");
            bool vanWie = Regex.IsMatch(t, @"\b(?:e ?mail|mail|mails|berichten)\s+(?:van|from)\s+\S")
                          || Regex.IsMatch(t, @"\b(?:van|from)\s+\S.*\b(?:e ?mail|mail|mails)\b");
            bool overOnderwerp = Regex.IsMatch(t, @"\b(?:over|about|met het woord|waarin|waar .* in staat)\b");
            // Without a search verb, only inputs starting with "mail met (een) bijlage" or "mail
            // over" count as searches.
            if (!opdracht)
            {
                bool metBijlage = overBijlage && Regex.IsMatch(t, @"^(?:e ?mail|mail|mails)\s+met\s+(?:een\s+)?bijlage");
                bool overIets = overOnderwerp && Regex.IsMatch(t, @"^(?:e ?mail|mail|mails)\s+over\b");
                if (!metBijlage && !overIets)
                    return null;
            }
            // At least one sender, topic, attachment or date cue must be present.
            if (!overBijlage && !vanWie && !overOnderwerp && !Regex.IsMatch(t, @"\b(?:gisteren|vandaag|vorige week|deze week|afgelopen week|vorige maand|deze maand|yesterday|today|last week|this week)\b"))
                return null;
            Zoekvraag z = new Zoekvraag();
            z.Bijlage = overBijlage;

            string letterlijk = v.Ruw.Trim().TrimEnd('.', '!', '?');
            // "zoek de mail van Piet van vorige week" / "mail van Jan over X"
            Match h = Regex.Match(letterlijk, @"\b(?:van|from)\s+(.+?)(?=\s+(?:over|about|met|with|van\s+(?:gisteren|vandaag|vorige|deze|afgelopen)|sinds|since)\b|$)", RegexOptions.IgnoreCase);
            if (h.Success)
            {
                string w = h.Groups[1].Value.Trim();
                // Date phrases are not senders. "mail van gisteren" therefore sets only Sinds to
                // yesterday.
                if (!Regex.IsMatch(w, @"^(?:gisteren|vandaag|vorige\s+week|deze\s+week|afgelopen\s+week|vorige\s+maand|deze\s+maand|de\s+afgelopen\s+\w+)$", RegexOptions.IgnoreCase))
                    z.Van = w;
            }
            // The topic is the lazy text after "over", "about", "met het woord" or "waarin",
            // ending before a sender, attachment or date keyword or a trailing "(in) staat".
            h = Regex.Match(letterlijk, @"\b(?:over|about|met het woord|waarin)\s+(.+?)(?=\s+(?:van|from|met\s+(?:een\s+)?bijlage|with\s+attachment|sinds|since)\b|\s+(?:in staat|staat)$|$)", RegexOptions.IgnoreCase);
            if (h.Success) z.Tekst = h.Groups[1].Value.Trim();

            // Relative dates become a lower bound: yesterday or today at midnight; any week
            // phrase, including "deze week", 7 days back; any month phrase one month back.
            if (Regex.IsMatch(t, @"\b(?:gisteren|yesterday)\b")) z.Sinds = DateTime.Today.AddDays(-1);
            else if (Regex.IsMatch(t, @"\b(?:vandaag|today)\b")) z.Sinds = DateTime.Today;
            else if (Regex.IsMatch(t, @"\b(?:vorige|afgelopen|deze|last|this)\s+(?:week)\b")) z.Sinds = DateTime.Today.AddDays(-7);
            else if (Regex.IsMatch(t, @"\b(?:vorige|afgelopen|deze|last|this)\s+(?:maand|month)\b")) z.Sinds = DateTime.Today.AddMonths(-1);

            if (z.Van == null && z.Tekst == null && !z.Bijlage && !z.Sinds.HasValue) return null;
            return z;
        }

        private static Antwoord ZoekMail(Vraag v)
        {
            // The criteria are computed again from the same input; the predicate already checked
            // they exist.
            Zoekvraag z = ZoekTreffer(v);
            MailBron br = Bron();
            if (br == null)
                return Antwoord.Info(GeenBron());

            List<string> waarover = new List<string>();
            if (z.Van != null) waarover.Add(Engels.T("van " + z.Van, "from " + z.Van));
            if (z.Tekst != null) waarover.Add(Engels.T("over " + z.Tekst, "about " + z.Tekst));
            if (z.Bijlage) waarover.Add(Engels.T("met bijlage", "with attachment"));
            if (z.Sinds.HasValue) waarover.Add(Engels.T("sinds " + z.Sinds.Value.ToString("d MMMM", System.Globalization.CultureInfo.CurrentCulture), "since " + z.Sinds.Value.ToString("d MMMM", System.Globalization.CultureInfo.CurrentCulture)));
            // The description names every criterion and is reused in the progress text, the
            // no-result text and the list header.
            string omschrijving = Engels.T("mail " + string.Join(" ", waarover.ToArray()), "mail " + string.Join(" ", waarover.ToArray()));

            return Antwoord.Nu(delegate
            {
                Hulpjes.InAchtergrond(delegate
                {
                    try
                    {
                        // At most 15 results; the list then becomes the reference for numbered
                        // reads.
                        List<MailBericht> r = br.Zoek(z.Van, z.Tekst, z.Bijlage, z.Sinds, 15);
                        if (r.Count == 0) return Engels.T("Ik vind geen " + omschrijving + ".", "I can't find " + omschrijving + ".");
                        return LijstTekst(br, r, omschrijving);
                    }
                    catch (Exception ex) { return Engels.T("Het zoeken is mislukt: ", "The search failed: ") + Kort(ex); }
                });
                return Engels.T("Ik zoek " + omschrijving + ".", "Searching " + omschrijving + ".");
            });
        }

        // ---- openen in het mailprogramma ----

        private static Antwoord OpenMail(Vraag v)
        {
            // Target order: the current mail by default, a valid list number overrides it, and
            // "van X" overrides both with the first list entry whose normalised name plus address
            // contains X.
            MailBericht doel = huidig;
            if (v.Getal >= 1 && lijst != null && v.Getal <= lijst.Count)
                doel = lijst[v.Getal - 1];
            Match wie = Regex.Match(v.Ruw, @"\bvan\s+(.+?)\s*[.!?]?$", RegexOptions.IgnoreCase);
            if (wie.Success && lijst != null)
            {
                string naam = Hulpjes.Normaliseer(wie.Groups[1].Value);
                foreach (MailBericht m in lijst)
                    if (Hulpjes.Normaliseer(m.Van + " " + m.VanAdres).Contains(naam)) { doel = m; break; }
            }
            if (doel == null)
                return Antwoord.Info(Engels.T("Welke mail? Zeg eerst: lees mijn mail, en dan: open mail 2.", "Which mail? Say: read my mail, then: open mail 2."));
            MailBron br = bron;
            MailBericht d = doel;
            return Antwoord.Nu(delegate
            {
                // When the source can open the mail itself, that is reported. Otherwise a bare
                // mailto link starts the default program, and the user is told what to look for.
                if (br != null && br.Open(d)) return Engels.T("Ik open de mail van " + d.Van + " in Outlook.", "Opening the mail from " + d.Van + " in Outlook.");
                Hulpjes.Open("mailto:");
                return Engels.T("Ik open " + Standaard().Naam + ". Daar vind je de mail van " + d.Van + ", onderwerp: " + d.Onderwerp + ".",
                                       "Opening " + Standaard().Naam + ". There you'll find the mail from " + d.Van + ", subject: " + d.Onderwerp + ".");
            });
        }

        // ---- mail koppelen ----

        private static Antwoord Koppel(Vraag v)
        {
            // Ontkoppelen: welk adres, of allemaal
            if (Regex.IsMatch(v.T, @"\b(?:ontkoppel|ontkoppelen|loskoppelen|vergeet|unlink|disconnect)\b"))
            {
                // Unlinking: a named address is removed directly; with one account, or when "alle"
                // is said, every account is removed; otherwise the user is asked which.
                List<MailAccount> accs = Accounts();
                if (accs.Count == 0)
                    return Antwoord.Info(Engels.T("Er is geen mail gekoppeld.", "No mail is linked."));
                Match adres = Regex.Match(v.Ruw, @"(\S+@\S+)");
                if (adres.Success)
                {
                    // The address is lowercased and stripped of a trailing dot before removal. An
                    // address that is not linked still goes through VergeetAccount.
                    string a = adres.Groups[1].Value.Trim().TrimEnd('.').ToLowerInvariant();
                    VergeetAccount(a);
                    return Antwoord.Info(Engels.T("Oké, " + a + " is ontkoppeld. Het wachtwoord is gewist.", "Okay, " + a + " is unlinked. The password is erased."));
                }
                if (accs.Count == 1 || Regex.IsMatch(v.T, @"\b(?:alle|alles|all)\b"))
                {
                    foreach (MailAccount a in accs) VergeetAccount(a.Adres);
                    return Antwoord.Info(Engels.T("Oké, je mail is ontkoppeld. De wachtwoorden zijn gewist.", "Okay, your mail is unlinked. The passwords are erased."));
                }
                List<string> namen = new List<string>();
                foreach (MailAccount a in accs) namen.Add(a.Adres);
                return Antwoord.Info(Engels.T("Welk account? Zeg bijvoorbeeld: ontkoppel " + namen[0] + ". Of: ontkoppel alle mail. Gekoppeld: " + string.Join(", ", namen.ToArray()) + ".",
                                              "Which account? Say: unlink " + namen[0] + ". Or: unlink all mail. Linked: " + string.Join(", ", namen.ToArray()) + "."));
            }
            if (Regex.IsMatch(v.T, @"^is mijn mail gekoppeld$"))
                return Antwoord.Info(ProgrammaTekst());

            Programma p = Standaard();
            // With classic Outlook as default and installed, linking is refused only while no
            // accounts exist; with accounts present the request continues, so extra accounts can
            // be added.
            if (p.Classic && OutlookFuncties.ClassicPad() != null && Accounts().Count == 0)
                return Antwoord.Info(Engels.T("Je mailprogramma is Outlook classic. Daar werk ik rechtstreeks mee, met alle accounts die erin staan; koppelen is niet nodig. Zeg: lees mijn mail. Heb je nog een account buiten Outlook? Zeg dan: koppel mijn mail erbij.",
                                              "Your mail program is Outlook classic. I work with it directly, no linking needed."));

            koppelStap = 1;
            WachtOp();
            string extra = p.Naam.StartsWith("geen") || p.Naam.StartsWith("no ") ? "" : Engels.T(", zodat ik dezelfde mail lees als " + p.Naam, ", so I read the same mail as " + p.Naam);
            return Antwoord.Info(Engels.T("Ik koppel je mail via de mailserver" + extra + ". Wat is je mailadres? Zeg stop om te stoppen.",
                                          "I'll link your mail through the mail server" + extra + ". What is your email address? Say stop to stop."));
        }

        private static Antwoord KoppelStap(Vraag v)
        {
            string t = v.Ruw.Trim();
            if (koppelStap == 1)
            {
                // Goes through ZoekAdres, so a spoken address or a known name also works. Without
                // '@' the question repeats.
                string schat = ZoekAdres(t);
                if (schat == null || !schat.Contains("@"))
                {
                    koppelStap = 1;
                    WachtOp();
                    return Antwoord.Info(Engels.T("Dat is geen mailadres. Zeg het nog eens, bijvoorbeeld: piet@voorbeeld.nl. Of zeg stop.",
                                                  "That's not an email address. Try again, like piet@example.com. Or say stop."));
                }
                koppelAdres = schat.ToLowerInvariant();
                string domein = koppelAdres.Substring(koppelAdres.IndexOf('@') + 1);
                // Addresses at these domain prefixes are refused and the dialog ends before the
                // password is asked.
                if (Regex.IsMatch(domein, @"^(?:outlook\.|hotmail\.|live\.|msn\.)"))
                {
                    koppelStap = 0;
                    return Antwoord.Info(Engels.T("Dat is een mailadres van Microsoft (" + domein + "). Microsoft laat programma's zoals Maatje niet meer inloggen met een wachtwoord. Wil je dat ik je mail lees, gebruik dan Outlook classic als mailprogramma: daar werk ik rechtstreeks mee. Mail versturen zet ik wel voor je klaar in " + Standaard().Naam + ".",
                                                  "That is a Microsoft address (" + domein + "). Microsoft no longer lets programs like Maatje log in with a password. To let me read your mail, use Outlook classic as your mail program."));
                }
                string uitleg = "";
                koppelImap = null;
                string smtp = null;
                // Looks up the domain in the provider table; a row sets the IMAP and SMTP server
                // and an optional hint.
                for (int i = 0; i < Aanbieders.GetLength(0); i++)
                    foreach (string deel in Aanbieders[i, 0].Split('|'))
                        if (domein == deel)
                        {
                            koppelImap = Aanbieders[i, 1];
                            smtp = Aanbieders[i, 2];
                            uitleg = Aanbieders[i, 3];
                        }
                // A row with an empty IMAP server means linking is not possible; only its hint is
                // given, and linking ends.
                if (koppelImap != null && koppelImap.Length == 0)
                {
                    koppelStap = 0;
                    return Antwoord.Info(uitleg); // Proton: alleen de Bridge
                }
                if (koppelImap == null)
                {
                    // Unknown domains get "imap." and "smtp." before the domain. A wrong guess
                    // shows up as a SocketException in Proef, which then asks for the server.
                    koppelImap = "imap." + domein;     // het meest gebruikte patroon, eventueel later corrigeren
                    smtp = "smtp." + domein;
                }
                // The SMTP server is handed over through the global "mailsmtp" setting; Proef
                // reads it back into the new account.
                Hulpjes.ZetInstelling("mailsmtp", smtp);
                koppelStap = 2;
                WachtOp();
                Antwoord ant = Antwoord.Info(Engels.T("Wat is het wachtwoord van " + koppelAdres + "? Typ het en druk op Enter. Wat je typt zie je niet op het scherm, en het komt niet in het gesprek. " + uitleg + " Typ stop om te stoppen.",
                                                      "What is the password of " + koppelAdres + "? Type it and press Enter. It is not shown on screen. " + uitleg + " Type stop to stop."));
                // Marks the answer as a password question, so the typed reply is expected through
                // WachtwoordIngetypt.
                ant.Geheim = true;
                return ant;
            }
            if (koppelStap == 3)
            {
                // The IMAP server the user gave after a failed connection; the SMTP server is
                // asked next.
                koppelImap = t.Trim();
                koppelStap = 4;
                WachtOp();
                return Antwoord.Info(Engels.T("En wat is de server voor uitgaande mail (SMTP)? Bijvoorbeeld smtp.voorbeeld.nl.", "And what is the outgoing mail server (SMTP)? For example smtp.example.com."));
            }
            if (koppelStap == 4)
            {
                // With both servers given by the user, the login is tried again with the password
                // stored earlier.
                Hulpjes.ZetInstelling("mailsmtp", t.Trim());
                koppelStap = 0;
                return Proef();
            }
            return null;
        }

        // Het wachtwoord kwam ingetypt binnen.
        public static Antwoord WachtwoordIngetypt(string ww)
        {
            // The dialog closes first, so a cancel, an empty input or a failed login all leave
            // linking idle.
            koppelStap = 0;
            string n = Hulpjes.Normaliseer(ww);
            if (n == "stop" || n == "annuleer" || n.Length == 0)
                return Antwoord.Info(Engels.T("Oké, ik koppel je mail niet.", "Okay, I won't link your mail."));
            koppelWachtwoord = ww;
            return Proef();
        }

        private static Antwoord Proef()
        {
            // Copies of the dialog values, so later dialog input cannot change this attempt.
            string adres = koppelAdres, ww = koppelWachtwoord, imap = koppelImap;
            return Antwoord.Nu(delegate
            {
                Hulpjes.InAchtergrond(delegate
                {
                    try
                    {
                        using (Imap c = new Imap())
                        {
                            // Connects on port 993, logs in and selects INBOX; the account is
                            // saved only after all three succeed.
                            c.Verbind(imap, 993);
                            c.Login(adres, ww);
                            c.Selecteer("INBOX");
                        }
                        // The login name saved is the address itself, and the SMTP server comes
                        // from the shared setting.
                        BewaarAccount(new MailAccount { Adres = adres, Imap = imap, Smtp = Hulpjes.Instelling("mailsmtp"), Gebruiker = adres }, ww);
                        int aantal = Accounts().Count;
                        return Engels.T("Gelukt! Je mail " + adres + " is gekoppeld" + (aantal > 1 ? " (je hebt nu " + aantal + " accounts; ik lees ze allemaal)" : "") + ". Zeg: lees mijn mail, of: heb ik nieuwe mail. Nog een account? Zeg nog eens: koppel mijn mail.",
                                        "Done! Your mail " + adres + " is linked. Say: read my mail. Another account? Say again: link my mail.");
                    }
                    catch (SocketException)
                    {
                        // A socket error, such as an unknown host, reopens the dialog at step 3
                        // from the background thread to ask for the IMAP server.
                        koppelStap = 3;
                        WachtOp();
                        return Engels.T("Ik kan de mailserver " + imap + " niet vinden. Wat is de server voor inkomende mail (IMAP) van je aanbieder? Bijvoorbeeld imap.voorbeeld.nl. Dat staat op de website van je aanbieder.",
                                        "I can't find the mail server " + imap + ". What is your provider's incoming mail server (IMAP)? For example imap.example.com.");
                    }
                    catch (Exception ex)
                    {
                        // Other failures, for example a refused password, end linking with the
                        // shortened error.
                        return Engels.T("Het koppelen is mislukt. ", "Linking failed. ") + Kort(ex);
                    }
                });
                return Engels.T("Ik probeer in te loggen bij de mailserver. Een momentje.", "Trying to log in to the mail server. One moment.");
            });
        }

        // ---- test ----

        public static int Test(string uitvoer)
        {
            // Self-test of MIME parsing, quote cutting and attachment text; writes a report to
            // uitvoer and returns 1 when any check fails.
            StringBuilder sb = new StringBuilder();
            int fout = 0;
            // Sample message: multipart/mixed holding a plain and HTML alternative and one base64
            // PDF attachment, with encoded From and Subject headers. The checks below state the
            // expected decoded results.
            string voorbeeld =
                "From: =?utf-8?B?SsO8cmdlbiBkZSBWcmllcw==?= <jurgen@voorbeeld.nl>\r\n" +
                "To: jaap@voorbeeld.nl\r\n" +
                "Subject: =?iso-8859-1?Q?Factuur_caf=E9?=\r\n" +
                "Date: Mon, 19 Oct 2026 10:00:00 +0200\r\n" +
                "Message-ID: <abc@voorbeeld.nl>\r\n" +
                "Content-Type: multipart/mixed; boundary=\"grens1\"\r\n" +
                "\r\n" +
                "--grens1\r\n" +
                "Content-Type: multipart/alternative; boundary=\"grens2\"\r\n" +
                "\r\n" +
                "--grens2\r\n" +
                "Content-Type: text/plain; charset=utf-8\r\n" +
                "Content-Transfer-Encoding: quoted-printable\r\n" +
                "\r\n" +
                "Hallo Jaap,\r\n" +
                "\r\n" +
                "Hierbij de factuur voor het caf=C3=A9.\r\n" +
                "\r\n" +
                "Groet, J=C3=BCrgen\r\n" +
                "\r\n" +
                "Op 18 oktober 2026 schreef Jaap:\r\n" +
                "> oude tekst\r\n" +
                "--grens2\r\n" +
                "Content-Type: text/html; charset=utf-8\r\n" +
                "\r\n" +
                "<html><body><p>Hallo <b>Jaap</b></p></body></html>\r\n" +
                "--grens2--\r\n" +
                "--grens1\r\n" +
                "Content-Type: application/pdf; name=\"factuur.pdf\"\r\n" +
                "Content-Disposition: attachment; filename=\"factuur.pdf\"\r\n" +
                "Content-Transfer-Encoding: base64\r\n" +
                "\r\n" +
                "JVBERi0xLjQKJcOkw7zDtsOfCg==\r\n" +
                "--grens1--\r\n";
            // Mime.Lees parses the raw UTF-8 bytes; the checks read its fields, text and
            // attachments.
            Mime.Deel d = Mime.Lees(Encoding.UTF8.GetBytes(voorbeeld));
            string van = Mime.KopVeld(d.Velden, "From");
            Controleer(sb, ref fout, "afzender", Mime.NaamUitAdres(van), "Jürgen de Vries");
            Controleer(sb, ref fout, "adres", Mime.AdresUit(van), "jurgen@voorbeeld.nl");
            Controleer(sb, ref fout, "onderwerp", Mime.KopVeld(d.Velden, "Subject"), "Factuur café");
            // Expects Schoon to stop at the "Op ... schreef" line, dropping the quoted text after
            // it.
            Controleer(sb, ref fout, "tekst", Schoon(d.Tekst), "Hallo Jaap,\r\n\r\nHierbij de factuur voor het café.\r\n\r\nGroet, Jürgen");
            Controleer(sb, ref fout, "bijlagen", "" + d.Bijlagen.Count, "1");
            Controleer(sb, ref fout, "bijlagenaam", d.Bijlagen.Count > 0 ? d.Bijlagen[0].Naam : "", "factuur.pdf");
            // Expects the attachment size as decoded bytes, which BijlageTekst turns into the "19
            // bytes" in its check.
            Controleer(sb, ref fout, "bijlagegrootte", d.Bijlagen.Count > 0 ? "" + d.Bijlagen[0].Grootte : "", "19");
            Controleer(sb, ref fout, "html", Mime.HtmlNaarTekst("<p>Hallo <b>Jaap</b></p><p>Tot &amp; morgen</p>"), "Hallo Jaap\r\nTot & morgen");
            string alleenHtml =
                "Content-Type: text/html; charset=utf-8\r\n\r\n<div>Regel 1<br>Regel 2</div>";
            // A message with only an HTML part must still give plain text, with <br> turned into a
            // line break.
            Controleer(sb, ref fout, "alleen html", Mime.Lees(Encoding.UTF8.GetBytes(alleenHtml)).Tekst, "Regel 1\r\nRegel 2");
            Controleer(sb, ref fout, "bijlage soort", BijlageTekst(d.Bijlagen.Count > 0 ? d.Bijlagen[0] : new MailBijlage()), "factuur.pdf, een pdf, 19 bytes");
            // The default program depends on the machine, so it is printed and not checked.
            Programma p = Standaard();
            sb.Append("standaard mailprogramma: ").Append(p.Naam).Append("\r\n");
            sb.Append(fout == 0 ? "Alles goed." : "" + fout + " fout(en).").Append("\r\n");
            // The report is written as UTF-8 with a BOM, replacing any existing file.
            File.WriteAllText(uitvoer, sb.ToString(), new UTF8Encoding(true));
            return fout != 0 ? 1 : 0;
        }

        /// <summary>One line of a self-test: GOED, or FOUT with what it should be. Other parts' self-tests use it too.</summary>
        internal static void Controleer(StringBuilder sb, ref int fouten, string wat, string uitkomst, string moet)
        {
            // Ordinal string equality. A null outcome prints as "(null)" and counts as a failure
            // unless moet is null too.
            bool goed = uitkomst == moet;
            if (!goed) fouten++;
            sb.Append(goed ? "GOED  " : "FOUT  ").Append(wat).Append(": ").Append(uitkomst ?? "(null)");
            if (!goed) sb.Append("   (moet zijn: ").Append(moet).Append(")");
            sb.Append("\r\n");
        }
    }
}
