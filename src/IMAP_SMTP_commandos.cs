/*
 * Supplies two sets of helpers: place names for weather questions and a mail layer that can span
 * several mailboxes. Known places are read once from an embedded resource and cached, while
 * recently asked places are kept in a pipe-separated setting capped at five. Verbeter matches a
 * possibly misheard name against the home town, then recent places, then the known list, and
 * VoorHint turns home and recent places into short sentences. On the mail side, MailBron is the
 * contract each source implements, and MeerdereBronnen merges listings and searches from several
 * sources and routes per-message actions back to the source recorded in each item's Bron.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace BeldeRel
{
    // De bekende plaatsen, uit de meegeleverde lijst.
    internal static class Plaatsen
    {
        private static List<string> lijst;
        /// <summary>
        /// Loads on first call only; if the resource cannot be opened or read, whatever was read so
        /// far (possibly nothing) is cached and the load is never retried.
        /// </summary>
        public static List<string> Lijst()
        {
            if (lijst != null) return lijst;
            List<string> l = new List<string>();
            try
            {
                using (System.IO.Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("plaatsen.txt"))
                using (StreamReader r = new StreamReader(s, System.Text.Encoding.UTF8))
                {
                    string rij;
                    while ((rij = r.ReadLine()) != null)
                        if (rij.Trim().Length > 0) l.Add(rij.Trim());
                }
            }
            catch { }
            lijst = l;
            return l;
        }

        // De plaatsen waarnaar recent is gevraagd; elke plaats staat één keer,
        // en er worden er slechts vijf bewaard.
        public static List<string> Recent()
        {
            List<string> l = new List<string>();
            // Entries are trimmed and duplicates dropped, so a hand-edited setting with spaces or
            // repeats still yields a clean list.
            foreach (string rij in Hulpjes.Instelling("weerplaatsen", "").Split(new char[] { '|' }))
                if (rij.Trim().Length > 0 && !l.Contains(rij.Trim())) l.Add(rij.Trim());
            return l;
        }
        public static void Onthoud(string naam)
        {
            if (string.IsNullOrEmpty(naam)) return;
            List<string> l = Recent();
            // Removing before inserting moves an existing name to the front instead of duplicating
            // it. With A|B|C|D|E, remembering C gives C|A|B|D|E, and remembering F gives F|A|B|C|D
            // after the cap of five.
            l.Remove(naam);
            l.Insert(0, naam);
            if (l.Count > 5) l.RemoveRange(5, l.Count - 5);
            Hulpjes.ZetInstelling("weerplaatsen", string.Join("|", l.ToArray()));
        }

        // Woonplaats, recente plaatsen en de lijst samen; de woonplaats en de
        // recente plaatsen gaan de lijst voor.
        public static string Verbeter(string gehoord)
        {
            string h = Hulpjes.Normaliseer(gehoord);
            // Names shorter than three normalized characters are too short to correct reliably and
            // yield null.
            if (h.Length < 3)
                return null;
            // The allowed distance grows with length: a 9-character name allows 2 edits, while 3
            // to 7 characters allow 1, because h.Length / 4 rounds down and the minimum is 1.
            int toelaatbaar = Math.Max(1, h.Length / 4);
            string beste = null;
            // Starting one above the allowance means only candidates within the allowance can ever
            // become beste.
            int besteAfstand = toelaatbaar + 1;
            List<string> kandidaten = new List<string>();
            string eigen = Hulpjes.Instelling("woonplaats", "");
            // Candidate order sets priority: an exact match returns at the first hit, and on a tie
            // only a strictly shorter name replaces the current best, so the home town and recent
            // places win over the list.
            if (eigen.Length > 0) kandidaten.Add(eigen);
            kandidaten.AddRange(Recent());
            kandidaten.AddRange(Lijst());
            foreach (string q in kandidaten)
            {
                string qn = Hulpjes.Normaliseer(q);
                if (qn == h) return q;
                int a = Hulpjes.Afstand(h, qn, toelaatbaar);
                if (a < besteAfstand || (a == besteAfstand && beste != null && q.Length < beste.Length))
                {
                    beste = q;
                    besteAfstand = a;
                }
            }
            return besteAfstand <= toelaatbaar ? beste : null;
        }

        // De woonplaats en de recente plaatsen als hint aan Whisper.
        public static string VoorHint()
        {
            try
            {
                List<string> l = new List<string>();
                string eigen = Hulpjes.Instelling("woonplaats", "");
                if (eigen.Length > 0) l.Add(eigen);
                // At most four places are used in total, including the home town, which keeps the
                // hint short.
                foreach (string q in Recent())
                    if (l.Count < 4 && !l.Contains(q)) l.Add(q);
                if (l.Count == 0) return "";
                StringBuilder zin = new StringBuilder();
                foreach (string q in l)
                    zin.Append(Engels.T(" Het weer in ", " The weather in ")).Append(q).Append(".");
                return zin.ToString();
            }
            catch { return ""; }
        }
    }

    internal class MailAccount
    {
        public string Adres = "", Imap = "", Smtp = "", Gebruiker = "";
        // Het wachtwoord wordt per adres opgevraagd.
        public string Wachtwoord() { return Mail.WachtwoordVan(Adres); }
    }

    // Een bijlage van een bericht, met de bron die haar beheert.
    internal class MailBijlage
    {
        public string Naam = "";
        public long Grootte;
        public dynamic Item;
        public byte[] Inhoud;
        public MailBron Bron;
    }

    internal class MailBericht
    {
        public string Id = "", Van = "", VanAdres = "", Aan = "", Onderwerp = "", MessageId = "";
        public DateTime Datum;
        public bool Gelezen = true, HeeftBijlage;
        public string Tekst;       // pas bekend na laden
        /// <summary>
        /// Tekst and Bijlagen stay null until Laad has filled them for this message.
        /// </summary>
        public List<MailBijlage> Bijlagen; // pas bekend na laden
        public dynamic Item;
        /// <summary>
        /// MeerdereBronnen uses this to send Laad, Beantwoord and Open back to the source that
        /// produced the message.
        /// </summary>
        public MailBron Bron;      // welke bron dit bericht beheert
    }

    internal abstract class MailBron
    {
        public abstract string Naam { get; }
        // Staat de bron klaar? Zo niet, dan staat de reden in fout.
        public abstract bool Klaar(out string fout);
        public abstract List<MailBericht> Lijst(int aantal, bool alleenNieuw);
        public abstract List<MailBericht> Zoek(string van, string tekst, bool metBijlage, DateTime? sinds, int aantal);
        public abstract void Laad(MailBericht b);
        public abstract void Bewaar(MailBijlage bijlage, string pad);
        public abstract void Beantwoord(MailBericht b, string tekst, bool allen);
        public abstract void Stuur(string aan, string onderwerp, string tekst);
        // Het bericht openen; false als dat niet lukt.
        public virtual bool Open(MailBericht b) { return false; }
        // Adres per naam.
        public virtual System.Collections.Generic.Dictionary<string, string> Contacten()
        { return new System.Collections.Generic.Dictionary<string, string>(); }
        // De adressen waarvandaan de bron post verstuurt.
        public virtual System.Collections.Generic.List<string> Accounts()
        { return new System.Collections.Generic.List<string>(); }
    }

    // Mail uit meer dan één bron tegelijk.
    internal class MeerdereBronnen : MailBron
    {
        private readonly List<MailBron> bronnen;
        public MeerdereBronnen(List<MailBron> b) { bronnen = b; }
        public override string Naam
        {
            get { List<string> n = new List<string>(); foreach (MailBron b in bronnen) n.Add(b.Naam); return string.Join(Engels.T(" en ", " and "), n.ToArray()); }
        }
        /// <summary>
        /// Reports ready as soon as any one source is ready. In that case fout may still hold the
        /// reason from an earlier source that was not ready. With no sources it returns false and
        /// fout stays null.
        /// </summary>
        public override bool Klaar(out string fout)
        {
            fout = null;
            foreach (MailBron b in bronnen)
            {
                string f;
                if (b.Klaar(out f)) return true;
                fout = f;
            }
            return false;
        }
        /// <summary>
        /// Each source may return up to aantal items, so the merge is sorted newest first and then
        /// cut. For example, two sources returning 10 each with aantal 10 give 20 items, of which
        /// the 10 newest are kept.
        /// </summary>
        private static List<MailBericht> Samen(List<List<MailBericht>> lijsten, int aantal)
        {
            List<MailBericht> alles = new List<MailBericht>();
            foreach (List<MailBericht> l in lijsten) alles.AddRange(l);
            alles.Sort(delegate(MailBericht a, MailBericht b) { return b.Datum.CompareTo(a.Datum); });
            if (alles.Count > aantal) alles.RemoveRange(aantal, alles.Count - aantal);
            return alles;
        }
        public override List<MailBericht> Lijst(int aantal, bool alleenNieuw)
        {
            List<List<MailBericht>> l = new List<List<MailBericht>>();
            Exception laatste = null;
            foreach (MailBron b in bronnen)
            {
                // A failing source is skipped so the others still answer. The last exception is
                // rethrown only when no source succeeded, and an empty source list yields an empty
                // result.
                try { l.Add(b.Lijst(aantal, alleenNieuw)); }
                catch (Exception ex) { laatste = ex; }
            }
            if (l.Count == 0 && laatste != null) throw laatste;
            return Samen(l, aantal);
        }
        public override List<MailBericht> Zoek(string van, string tekst, bool metBijlage, DateTime? sinds, int aantal)
        {
            List<List<MailBericht>> l = new List<List<MailBericht>>();
            Exception laatste = null;
            foreach (MailBron b in bronnen)
            {
                try { l.Add(b.Zoek(van, tekst, metBijlage, sinds, aantal)); }
                catch (Exception ex) { laatste = ex; }
            }
            if (l.Count == 0 && laatste != null) throw laatste;
            return Samen(l, aantal);
        }
        /// <summary>
        /// Items without a Bron fall back to the first source. This, like Stuur, needs at least one
        /// source in the list.
        /// </summary>
        public override void Laad(MailBericht b) { (b.Bron ?? bronnen[0]).Laad(b); }
        public override void Bewaar(MailBijlage bijlage, string pad) { (bijlage.Bron ?? bronnen[0]).Bewaar(bijlage, pad); }
        public override void Beantwoord(MailBericht b, string tekst, bool allen) { (b.Bron ?? bronnen[0]).Beantwoord(b, tekst, allen); }
        /// <summary>
        /// New mail always leaves through the first source.
        /// </summary>
        public override void Stuur(string aan, string onderwerp, string tekst) { bronnen[0].Stuur(aan, onderwerp, tekst); }
        public override bool Open(MailBericht b) { return (b.Bron ?? bronnen[0]).Open(b); }
        public override System.Collections.Generic.Dictionary<string, string> Contacten()
        {
            System.Collections.Generic.Dictionary<string, string> alles = new System.Collections.Generic.Dictionary<string, string>();
            foreach (MailBron b in bronnen)
            {
                try
                {
                    foreach (System.Collections.Generic.KeyValuePair<string, string> c in b.Contacten())
                        if (!alles.ContainsKey(c.Key)) alles[c.Key] = c.Value;
                }
                catch { }
            }
            return alles;
        }
        public override List<string> Accounts()
        {
            List<string> lijst = new List<string>();
            foreach (MailBron b in bronnen)
            {
                // Addresses are concatenated in source order without removing duplicates, and
                // sources that throw are skipped.
                try { lijst.AddRange(b.Accounts()); }
                catch { }
            }
            return lijst;
        }
    }
}
