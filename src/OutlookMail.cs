/*
 * Reads, searches and sends mail through the Outlook classic COM object model, using late-bound
 * dynamic calls. Klaar checks that Outlook classic is installed and caches the MAPI namespace in
 * ns, and every other entry point calls it first, so the connection is made lazily and reused.
 * Listing and searching both go through Nieuwste: it collects inboxes from Postvakken, takes the
 * newest mail items from each, merges them and trims the result. Each MailBericht keeps the live
 * COM item in Item, and Laad, Beantwoord, Open and Bewaar later act on that stored object.
 */
using System;
using System.Collections.Generic;

namespace BeldeRel
{
    internal class OutlookMail : MailBron
    {
        /// <summary>
        /// Cached MAPI namespace: null until Klaar succeeds, and set back to null when connecting
        /// fails, so the next call tries again.
        /// </summary>
        private dynamic ns;

        public override string Naam
        {
            get { return "Outlook"; }
        }

        /// <summary>Bestaand (geopend) Outlook-object, of we creëren het zelf (werkt bij Classic).</summary>
        private static dynamic App()
        {
            // GetActiveObject attaches to an Outlook instance that is already running; if that
            // throws, a new instance is created from the ProgID instead.
            try { return System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application"); }
            catch { /* niet open */ }
            return Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
        }

        /// <summary>Controleert of Outlook classic geïnstalleerd is en maakt verbinding met de
        /// MAPI-namespace.</summary>
        public override bool Klaar(out string fout)
        {
            fout = null;
            // The install check runs before any COM call, so a missing Outlook classic gives a
            // readable message instead of a COM exception.
            if (OutlookFuncties.ClassicPad() == null)
            {
                fout = Engels.T("Ik kan Outlook classic niet vinden op deze computer.",
                    "I can't find Outlook classic on this computer.");
                return false;
            }
            try
            {
                // The namespace is only fetched when none is cached, so repeated calls reuse one
                // connection.
                if (ns == null) ns = App().GetNamespace("MAPI");
                return true;
            }
            catch { ns = null; fout = Engels.T("Het lukte niet om bij Outlook te komen. Open Outlook classic een keer, en probeer het dan nog eens.",
                "Couldn't reach Outlook. Open Outlook classic once, then try again."); return false; }
        }

        /// <summary>Postvak-IN.</summary>
        private dynamic Postvak()
        {
            string fout;
            // Throws with the message from Klaar; Postvakken swallows this, so there a failure
            // just leaves the default inbox out of the list.
            if (!Klaar(out fout)) throw new InvalidOperationException(fout);
            return ns.GetDefaultFolder(6); // olFolderInbox
        }

        /// <summary>
        /// Turns an Outlook item into a MailBericht. Each property is read in its own try, so one
        /// unreadable property keeps that field at its default while the others are still filled.
        /// The COM object itself is kept in Item for later calls.
        /// </summary>
        private MailBericht Van(dynamic o)
        {
            MailBericht m = new MailBericht();
            m.Item = o;
            m.Bron = this;
            try { m.Id = (string)o.EntryID; } catch { }
            try { m.Van = (string)o.SenderName ?? ""; } catch { }
            try { m.VanAdres = (string)o.SenderEmailAddress ?? ""; } catch { }
            try { m.Aan = (string)o.To ?? ""; } catch { }
            try { m.Onderwerp = (string)o.Subject ?? ""; } catch { }
            try { m.Datum = (DateTime)o.ReceivedTime; } catch { }
            try { m.Gelezen = !(bool)o.UnRead; } catch { }
            try { m.HeeftBijlage = (int)o.Attachments.Count > 0; } catch { }
            return m;
        }

        /// <summary>Alle postvakken waar we in mogen: het hoofdadres plus de postvakken die
        /// de gebruiker er in Outlook zelf naast heeft geopend (met gedeelde postvakken
        /// gaat dat meestal vanzelf).</summary>
        private List<dynamic> Postvakken()
        {
            var lijst = new List<dynamic>();
            // The default inbox goes in first, so it comes first in the list. If it fails, the
            // store loop below still runs.
            try { lijst.Add(Postvak()); } catch { }
            try
            {
                string fout;
                if (Klaar(out fout))
                {
                    foreach (dynamic store in ns.Stores)
                    {
                        try
                        {
                            dynamic postvak = store.GetDefaultFolder(6);
                            bool al = false;
                            foreach (dynamic bekend in lijst)
                            {
                                // Duplicates are detected by comparing EntryID. A store whose
                                // default inbox is already in the list, such as the main mailbox,
                                // is skipped.
                                try { if ((string)bekend.EntryID == (string)postvak.EntryID) al = true; }
                                catch { }
                            }
                            if (!al) lijst.Add(postvak);
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return lijst;
        }

        /// <summary>Zoekt onder de nieuwste mails, in alle postvakken samen; gesorteerd
        /// nieuwste eerst. De lijst wordt eerst op tijd gesorteerd en geknipt, anders loopt
        /// het bij een grote inbox vast op alles tot het eind ophalen.</summary>
        private List<MailBericht> Nieuwste(int aantal, string filter)
        {
            var lijst = new List<MailBericht>();
            foreach (dynamic postvak in Postvakken())
            {
                try
                {
                    dynamic items = postvak.Items;
                    // Sorting descending on received time before the optional Restrict means the
                    // loop below meets the newest items first, so it can stop early.
                    items.Sort("[ReceivedTime]", true);
                    if (filter != null) items = items.Restrict(filter);
                    int geteld = 0, gevonden = 0;
                    foreach (dynamic o in items)
                    {
                        try
                        {
                            // Non-mail items leave through continue, so they skip the two break
                            // checks below and do not add to either counter.
                            if ((int)o.Class != 43) continue; // 43 = olMail
                            lijst.Add(Van(o));
                            gevonden++;
                        }
                        catch { }
                        // Stops per inbox after aantal mails, or once geteld reaches 2000, so a
                        // very large folder is never read to the end.
                        if (gevonden >= aantal) break;
                        if (++geteld >= 2000) break;
                    }
                }
                catch { }
            }
            // Each inbox can contribute up to aantal mails. With three inboxes and aantal 20 there
            // can be up to 60, which are merged newest first and then cut back to 20.
            lijst.Sort(delegate(MailBericht a, MailBericht b) { return b.Datum.CompareTo(a.Datum); });
            if (lijst.Count > aantal) lijst.RemoveRange(aantal, lijst.Count - aantal);
            return lijst;
        }

        public override List<string> Accounts()
        {
            var lijst = new List<string>();
            try
            {
                string fout;
                if (!Klaar(out fout))
                    return lijst;
                foreach (dynamic account in ns.Accounts)
                {
                    string naam = "";
                    string adres = "";
                    try { naam = (string)account.DisplayName ?? ""; } catch { }
                    try { adres = (string)account.SmtpAddress ?? ""; } catch { }
                    // Shows the display name with the SMTP address in parentheses. When the name
                    // is empty the address is shown on its own, and because it then equals naam no
                    // parenthesised copy is added.
                    lijst.Add((naam.Length > 0 ? naam : adres) + (adres.Length > 0 && adres != naam ? " (" + adres + ")" : "") + " - Outlook classic");
                }
            }
            catch { }
            return lijst;
        }

        public override List<MailBericht> Lijst(int aantal, bool alleenNieuw)
        {
            // The unread filter is an Outlook Restrict expression, applied to each inbox after
            // sorting.
            return Nieuwste(aantal, alleenNieuw ? "[Unread] = True" : null);
        }

        public override List<MailBericht> Zoek(string van, string tekst, bool metBijlage,
            DateTime? sinds, int aantal)
        {
            var treffers = new List<MailBericht>();
            // The query and the mail fields pass through the same Normaliseer call, so the
            // comparison is consistent. A null argument means that criterion is not applied.
            string v = van == null ? null : Hulpjes.Normaliseer(van);
            string t = tekst == null ? null : Hulpjes.Normaliseer(tekst);
            // eerst de meest recente mails ophalen en daarin zoeken (dat is het snelst, en
            // wat men zocht is vaak net gestuurd of ontvangen)
            foreach (MailBericht m in Nieuwste(500, sinds.HasValue
                ? "[ReceivedTime] >= '" + sinds.Value.ToString("g", System.Globalization.CultureInfo.CurrentCulture) + "'" : null))
            {
                // Only the 500 newest mails, or those since the sinds date, are searched. The date
                // is formatted with the current culture's short date and time for the Restrict
                // string.
                if (metBijlage && !m.HeeftBijlage) continue;
                if (v != null && !Hulpjes.Normaliseer(m.Van + " " + m.VanAdres).Contains(v)) continue;
                if (t != null)
                {
                    bool ok2 = Hulpjes.Normaliseer(m.Onderwerp).Contains(t);
                    if (!ok2)
                    {
                        // The body is read from the live item only when the subject did not match,
                        // because reading the body costs an extra COM call per mail.
                        try { ok2 = Hulpjes.Normaliseer((string)m.Item.Body ?? "").Contains(t); }
                        catch { }
                    }
                    if (!ok2) continue;
                }
                treffers.Add(m);
                // Stops as soon as aantal matches are found; the results keep the newest-first
                // order from Nieuwste.
                if (treffers.Count >= aantal) break;
            }
            return treffers;
        }

        public override void Laad(MailBericht m)
        {
            dynamic o = m.Item;
            // Tekst is reset first so it is never null or left over from an earlier call, which
            // keeps the Trim below safe when the Body read fails.
            m.Tekst = "";
            // platte tekst: dat is het eerlijkst om een blinde voor te lezen
            try { m.Tekst = (string)o.Body ?? ""; } catch { }
            // When the plain-text body is blank, the HTML body is converted to text instead.
            if (m.Tekst.Trim().Length == 0)
                try { m.Tekst = Mime.HtmlNaarTekst((string)o.HTMLBody ?? ""); } catch { }

            m.Bijlagen = new List<MailBijlage>();
            try
            {
                dynamic atts = o.Attachments;
                int aantal = (int)atts.Count;
                for (int i = 1; i <= aantal; i++) // Attachments is 1-gebaseerd
                {
                    dynamic a = atts.Item(i);
                    MailBijlage b = new MailBijlage();
                    b.Item = a;
                    b.Bron = this;
                    try { b.Naam = (string)a.FileName ?? ""; } catch { }
                    try { b.Grootte = (int)a.Size; } catch { }
                    // Attachments with an empty file name are left out of Bijlagen.
                    if (b.Naam.Length > 0) m.Bijlagen.Add(b);
                }
            }
            catch { }
            // de mail als gelezen markeren
            try { o.UnRead = false; o.Save(); m.Gelezen = true; } catch { }
        }

        public override void Bewaar(MailBijlage bijlage, string pad)
        {
            // There is no catch here, so a failing save reaches the caller.
            bijlage.Item.SaveAsFile(pad);
        }

        public override void Beantwoord(MailBericht m, string tekst, bool allen)
        {
            dynamic o = m.Item;
            dynamic antwoord = allen ? o.ReplyAll() : o.Reply();
            // The new text goes above the quoted original, separated by a blank line. Failures
            // while replying or sending reach the caller.
            antwoord.Body = tekst + "\r\n\r\n" + (string)antwoord.Body;
            antwoord.Send();
        }

        public override void Stuur(string aan, string onderwerp, string tekst)
        {
            string fout;
            if (!Klaar(out fout)) throw new InvalidOperationException(fout);
            // Uses App() again rather than ns, which attaches to the running Outlook or starts
            // one.
            dynamic nieuw = App().CreateItem(0); // olMailItem
            nieuw.To = aan;
            nieuw.Subject = onderwerp;
            nieuw.Body = tekst;
            nieuw.Send();
        }

        public override bool Open(MailBericht m)
        {
            // Opens the mail in an Outlook window. Any failure is reported as false rather than
            // thrown.
            try { m.Item.Display(); return true; }
            catch { return false; }
        }

        /// <summary>Contacten met e-mail (persoonsnaam, adres), uniek gemaakt.</summary>
        public override Dictionary<string, string> Contacten()
        {
            var uit = new Dictionary<string, string>();
            try
            {
                string fout;
                if (!Klaar(out fout)) return uit;
                dynamic contacten = ns.GetDefaultFolder(10).Items; // olFolderContacts
                int tel = 0;
                foreach (dynamic c in contacten)
                {
                    try
                    {
                        // Only the first address per full name is kept, and addresses without an @
                        // are ignored.
                        if ((int)c.Class != 40) continue; // 40 = persoon (DistList eruit)
                        string naam = (string)c.FullName ?? "";
                        string adres = (string)c.Email1Address ?? "";
                        if (naam.Length > 0 && adres.Contains("@") && !uit.ContainsKey(naam))
                            uit[naam] = adres;
                    }
                    catch { }
                    // Like the limit in Nieuwste, the counter caps the work on large contact
                    // folders at 3000 counted items.
                    if (++tel >= 3000) break;
                }
            }
            catch { }
            return uit;
        }
    }
}
