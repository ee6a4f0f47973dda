using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// Reading the Bible aloud (H19), choosing the translation (H20) and having it retold in plain language (H21).
    /// The text comes from getBible (api.getbible.net, version 2).
    /// </summary>
    internal static class Bijbel
    {
        const string Groep = "Handig";

        /// <summary>When a passage from the Bible was last read aloud (for "lees verder").</summary>
        public static DateTime LaatstTijd = DateTime.MinValue;

        // The books in order (number = index + 1): Dutch name, English name, and other names separated by ;
        static readonly string[,] Boeken =
        {
            {"Genesis","Genesis",""}, {"Exodus","Exodus",""}, {"Leviticus","Leviticus",""}, {"Numeri","Numbers",""},
            {"Deuteronomium","Deuteronomy",""}, {"Jozua","Joshua",""}, {"Richteren","Judges","rechters"}, {"Ruth","Ruth",""},
            {"1 Samuël","1 Samuel",""}, {"2 Samuël","2 Samuel",""}, {"1 Koningen","1 Kings",""}, {"2 Koningen","2 Kings",""},
            {"1 Kronieken","1 Chronicles",""}, {"2 Kronieken","2 Chronicles",""}, {"Ezra","Ezra",""}, {"Nehemia","Nehemiah",""},
            {"Esther","Esther","ester"}, {"Job","Job",""}, {"Psalm","Psalm","psalmen;psalms"}, {"Spreuken","Proverbs",""},
            {"Prediker","Ecclesiastes",""}, {"Hooglied","Song of Solomon","song of songs"}, {"Jesaja","Isaiah",""}, {"Jeremia","Jeremiah",""},
            {"Klaagliederen","Lamentations",""}, {"Ezechiël","Ezekiel",""}, {"Daniël","Daniel",""}, {"Hosea","Hosea",""},
            {"Joël","Joel",""}, {"Amos","Amos",""}, {"Obadja","Obadiah",""}, {"Jona","Jonah",""},
            {"Micha","Micah",""}, {"Nahum","Nahum",""}, {"Habakuk","Habakkuk",""}, {"Sefanja","Zephaniah","zefanja"},
            {"Haggaï","Haggai",""}, {"Zacharia","Zechariah",""}, {"Maleachi","Malachi",""}, {"Mattheüs","Matthew","matteus"},
            {"Markus","Mark","marcus"}, {"Lukas","Luke","lucas"}, {"Johannes","John",""}, {"Handelingen","Acts","handelingen der apostelen"},
            {"Romeinen","Romans",""}, {"1 Korinthe","1 Corinthians","1 korintiers;1 korinthiers"}, {"2 Korinthe","2 Corinthians","2 korintiers;2 korinthiers"}, {"Galaten","Galatians",""},
            {"Efeze","Ephesians","efeziers"}, {"Filippenzen","Philippians",""}, {"Kolossenzen","Colossians",""}, {"1 Thessalonicenzen","1 Thessalonians",""},
            {"2 Thessalonicenzen","2 Thessalonians",""}, {"1 Timotheüs","1 Timothy",""}, {"2 Timotheüs","2 Timothy",""}, {"Titus","Titus",""},
            {"Filemon","Philemon",""}, {"Hebreeën","Hebrews",""}, {"Jakobus","James",""}, {"1 Petrus","1 Peter",""},
            {"2 Petrus","2 Peter",""}, {"1 Johannes","1 John",""}, {"2 Johannes","2 John",""}, {"3 Johannes","3 John",""},
            {"Judas","Jude",""}, {"Openbaring","Revelation","openbaringen;revelations"}
        };

        // What was read last: book, chapter and the last verse read aloud
        static int boek, hoofdstuk, laatsteVers;
        // The chapter fetched last (translation/book/chapter) and its verses
        static string opgehaald;
        static List<KeyValuePair<int, string>> verzen;

        public static void Registreer()
        {
            Functies.Speciaal("H19", Groep, "De bijbel voorlezen",
                "lees johannes 3 vers 16, lees psalm 23, volgend vers, lees verder, volgend hoofdstuk",
                8, v => IsLezen(v), v => Lezen(v));
            Functies.Speciaal("H20", Groep, "Bijbelvertaling kiezen",
                "gebruik de king james, gebruik de statenvertaling, welke bijbelvertaling",
                8, v => IsVertaling(v), v => Vertaling(v));
            Functies.Speciaal("H21", Groep, "De bijbel in gewone taal",
                "lees de bijbel vanaf nu in gewone taal, lees de bijbel weer in het origineel",
                7, v => IsGewoneTaal(v), v => GewoneTaal(v));
        }

        // ------------------------------------------------------------------ reading aloud (H19)

        static bool IsLezen(Vraag v)
        {
            string n = Hulpjes.Normaliseer(v.Origineel);
            if (Regex.IsMatch(n, @"^(?:(?:lees|ga naar|read)\s+(?:het\s+|the\s+)?)?(?:volgend|volgende|next)\s+(?:vers|hoofdstuk|verse|chapter)$")) return true;
            if (IsVerder(v)) return true;
            int b, h, vs;
            bool gevonden = Verwijzing(n, out b, out h, out vs);
            // Lezen asks what to read for "lees de bijbel" and for a book it doesn't know ("lees harry 3"); "lees mail 2" stays with the mail.
            if (!gevonden && Regex.IsMatch(n, @"^(?:lees|read)\b") && (h > 0 && !Regex.IsMatch(n, @"\b(?:e ?mail|mail|bericht|nummer|message|number)\b") || Regex.IsMatch(n, @"\b(?:bijbel|bible)\b"))) return true;
            // Psalm is accepted without "lees" or "bijbel", so "psalm 23" alone reads it aloud.
            return gevonden && (Regex.IsMatch(n, @"^(?:lees|read|zoek)\b|\b(?:vers|verse|bijbel|bible|voor|voorlezen)\b") || b == 19);
        }

        static bool IsVerder(Vraag v)
        {
            // Before anything has been read, "lees verder" is left to other functions.
            return verzen != null && Mail.LeesVerderVoor(LaatstTijd, v);
        }

        static Antwoord Lezen(Vraag v)
        {
            string n = Hulpjes.Normaliseer(v.Origineel);
            bool volgend = Regex.IsMatch(n, @"\b(?:volgend|volgende|next)\b");
            if (volgend || IsVerder(v))
            {
                if (boek == 0) return Antwoord.Info(Engels.T("Wat wil je lezen? Zeg bijvoorbeeld: lees psalm 23.", "What do you want to read? Say, for example: read psalm 23."));
                // Vers 0 and vanaf 0 give the next chapter from its first verse, in pieces.
                if (volgend && Regex.IsMatch(n, @"\b(?:hoofdstuk|chapter)$")) return Voorlezen(boek, hoofdstuk + 1, 0, 0);
                if (volgend)
                {
                    // After the last verse of a chapter comes the first verse of the next one.
                    if (verzen != null && laatsteVers >= verzen[verzen.Count - 1].Key) return Voorlezen(boek, hoofdstuk + 1, 1, 0);
                    return Voorlezen(boek, hoofdstuk, laatsteVers + 1, 0);
                }
                // verzen is not null here: without "volgend", this branch is reached only through
                // IsVerder, which requires verzen. boek is non-zero because of the check above.
                if (laatsteVers >= verzen[verzen.Count - 1].Key)
                    return Antwoord.Info(Engels.T("Het hoofdstuk is uit. Zeg: volgend hoofdstuk.", "That was the whole chapter. Say: next chapter."));
                return Voorlezen(boek, hoofdstuk, 0, laatsteVers + 1);
            }
            int b, h, vs;
            if (!Verwijzing(n, out b, out h, out vs))
                return Regex.IsMatch(n, @"\b(?:bijbel|bible)\b") || h > 0
                    ? Antwoord.Info(Engels.T("Wat wil je lezen? Zeg bijvoorbeeld: lees psalm 23, of: lees johannes 3 vers 16.", "What do you want to read? Say, for example: read psalm 23, or: read john 3 verse 16."))
                    : null;
            return Voorlezen(b, h, vs, 0);
        }

        /// <summary>
        /// A Bible reference in a normalised sentence: "lees johannes 3 vers 16", "read psalm 23", not "lees de eerste brief... ".
        /// The verse is 0 for a whole chapter.
        /// </summary>
        static bool Verwijzing(string n, out int boekNr, out int hoofdstukNr, out int versNr)
        {
            boekNr = hoofdstukNr = versNr = 0;
            // The sentence is padded with spaces so that ordinals at the start or end also match.
            // "eerste petrus 2" becomes "1 petrus 2", which matches the book name "1 Petrus".
            string z = Regex.Replace(" " + n + " ", @" (?:eerste|1e|first|1st) ", " 1 ");
            z = Regex.Replace(z, @" (?:tweede|2e|second|2nd) ", " 2 ");
            z = Regex.Replace(z, @" (?:derde|3e|third|3rd) ", " 3 ").Trim();
            Match m = Regex.Match(z, @"^(?:(?:lees|read|zoek)\s+)?(?:(?:me|mij|voor|uit|de|het|the|boek|book|of|bijbel|bible)\s+)*((?:[123]\s+)?[a-z]+(?:\s+[a-z]+){0,3}?)\s+(?:hoofdstuk\s+|chapter\s+)?(\d{1,3})(?:\s+(?:vers\s+|verse\s+)?(\d{1,3}))?(?:\s+(?:voor|uit de bijbel|from the bible))?$");
            if (!m.Success) return false;
            // The chapter is also given for a book it doesn't know ("lees harry 3").
            hoofdstukNr = int.Parse(m.Groups[2].Value);
            boekNr = BoekNummer(m.Groups[1].Value);
            if (boekNr == 0) return false;
            versNr = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
            // A chapter number of 0 is not a reference.
            return hoofdstukNr > 0;
        }

        static int BoekNummer(string naam)
        {
            string n = Hulpjes.Normaliseer(naam);
            for (int i = 0; i < Boeken.GetLength(0); i++)
            {
                // Only the input and the two main names are normalised. Other names are compared
                // as written, so they must be stored in the form Normaliseer produces. The empty
                // third column splits into one empty string, which is skipped.
                if (Hulpjes.Normaliseer(Boeken[i, 0]) == n || Hulpjes.Normaliseer(Boeken[i, 1]) == n) return i + 1;
                foreach (string ander in Boeken[i, 2].Split(';'))
                    if (ander.Length > 0 && ander == n) return i + 1;
            }
            return 0;
        }

        /// <summary>
        /// nr counts from 1; 0 is out of range for the table.
        /// </summary>
        static string BoekNaam(int nr) { return Engels.T(Boeken[nr - 1, 0], Boeken[nr - 1, 1]); }

        /// <summary>
        /// The default translation follows the interface language: Statenvertaling in Dutch, King
        /// James in English.
        /// </summary>
        static string Vertaalcode() { return Hulpjes.Instelling("bijbelvertaling", Engels.T("statenvertaling", "kjv")); }

        /// <summary>
        /// Reads one verse (vers > 0), a whole chapter, or the chapter from verse vanaf on (for "lees verder");
        /// a long chapter in pieces.
        /// </summary>
        static Antwoord Voorlezen(int b, int h, int vers, int vanaf)
        {
            string code = Vertaalcode();
            // A failed lookup puts back the verses of the place read last, so "lees verder" goes on there.
            var vorige = verzen; string vorigeSleutel = opgehaald;
            // If Haal throws, verzen and opgehaald are not yet overwritten, so nothing needs to be
            // restored here.
            try { Haal(code, b, h); }
            catch (Exception ex)
            {
                return Antwoord.Info(Gids.Mislukt(ex, Engels.T(BoekNaam(b) + " heeft geen hoofdstuk " + h + ".", BoekNaam(b) + " has no chapter " + h + "."),
                    Engels.T("Het lukte niet om de bijbeltekst op te halen. Is er internet?", "I couldn't get the Bible text. Is there internet?")));
            }
            // An empty chapter (past the last one, for example after "volgend hoofdstuk") restores
            // the previous cache. The book, chapter and verse position are not updated, so "lees
            // verder" stays where it was.
            if (verzen.Count == 0) { verzen = vorige; opgehaald = vorigeSleutel; return Antwoord.Info(Engels.T(BoekNaam(b) + " heeft geen hoofdstuk " + h + ".", BoekNaam(b) + " has no chapter " + h + ".")); }

            var sb = new StringBuilder();
            int laatste = 0;
            if (vers > 0)
            {
                string tekst = null;
                foreach (var kv in verzen) if (kv.Key == vers) tekst = kv.Value;
                if (tekst == null) { verzen = vorige; opgehaald = vorigeSleutel; return Antwoord.Info(Engels.T(BoekNaam(b) + " " + h + " heeft geen vers " + vers + ".", BoekNaam(b) + " " + h + " has no verse " + vers + ".")); }
                sb.Append(tekst);
                laatste = vers;
            }
            else
            {
                // A long chapter is read in pieces of whole verses of about 900 characters; "lees verder" reads the next piece.
                foreach (var kv in verzen)
                {
                    if (kv.Key < vanaf) continue;
                    // The sb.Length > 0 test lets the first verse through even when it alone is
                    // longer than 900, so every call reads at least one verse and "lees verder"
                    // always moves on. The check counts only verse text, not the number and space,
                    // so pieces run slightly over. Example: texts of 500, 350 and 200 characters
                    // give a piece of verses 1 and 2 (about 856 characters), and verse 3 starts
                    // the next one.
                    if (sb.Length > 0 && sb.Length + kv.Value.Length > 900) break;
                    sb.Append(sb.Length > 0 ? " " : "").Append(kv.Key).Append(' ').Append(kv.Value);
                    laatste = kv.Key;
                }
            }
            // The position is stored only after the text was found, so a failed request keeps the
            // previous place.
            boek = b; hoofdstuk = h; laatsteVers = laatste;
            LaatstTijd = DateTime.Now;

            string kop = BoekNaam(b) + " " + h + (vers > 0 ? ":" + vers : vanaf > 1 ? Engels.T(", vanaf vers ", ", from verse ") + vanaf : "") + ". ";
            // Because the list is sorted, the last key is the highest verse, so a smaller laatste
            // means part of the chapter is still unread.
            string staart = vers > 0 ? "" : laatste < verzen[verzen.Count - 1].Key
                ? Engels.T(" Zeg: lees verder.", " Say: read on.")
                : Engels.T(" Dat was het hele hoofdstuk. Zeg: volgend hoofdstuk.", " That was the whole chapter. Say: next chapter.");
            string stuk = sb.ToString();
            // Plain language is used only when the setting is on and the assistant is ready.
            // Otherwise the literal text is read, even when the setting is on.
            if (Hulpjes.Instelling("bijbelgewonetaal", "uit") == "aan" && Assistent.Klaar)
            {
                return Antwoord.Nu(() =>
                {
                    Hulpjes.InAchtergrond(() =>
                    {
                        string gewoon = Assistent.VraagEenmalig(Engels.T(
                            "Vertel deze bijbeltekst na in gewone, eenvoudige Nederlandse woorden, voor volwassenen. Laat niets weg en voeg niets toe. Schrijf alleen de tekst.\r\n\r\n",
                            "Retell this Bible passage in plain, simple English words, for adults. Leave nothing out and add nothing. Write only the text.\r\n\r\n") + stuk);
                        // An empty reply from the assistant falls back to the original passage.
                        Hulpjes.MeldLetterlijkVanuitAchtergrond(kop + (string.IsNullOrEmpty(gewoon) ? stuk : gewoon.Trim()) + staart);
                        return null;
                    });
                    // This is the immediate answer. The retold text is reported later from the
                    // background task.
                    return Engels.T("De assistent zet " + kop.TrimEnd(' ', '.') + " in gewone taal. Even geduld.", "The assistant is putting " + kop.TrimEnd(' ', '.') + " into plain English. One moment.");
                });
            }
            return Antwoord.Info(kop + stuk + staart);
        }

        static void Haal(string code, int b, int h)
        {
            string sleutel = code + "/" + b + "/" + h;
            // The key includes the translation, so changing translation fetches the chapter again
            // instead of reusing the old text.
            if (sleutel == opgehaald && verzen != null) return;
            verzen = Verzen(Gids.Json(Gids.Haal("https://api.getbible.net/v2/" + code + "/" + b + "/" + h + ".json")));
            opgehaald = sleutel;
        }

        static List<KeyValuePair<int, string>> Verzen(object hoofdstukJson)
        {
            var l = new List<KeyValuePair<int, string>>();
            foreach (object v in Gids.Rij(hoofdstukJson, "verses"))
            {
                int nr;
                string tekst = Regex.Replace(Gids.Tekst(v, "text"), @"\s+", " ").Trim();
                if (int.TryParse(Gids.Tekst(v, "verse"), out nr) && tekst.Length > 0) l.Add(new KeyValuePair<int, string>(nr, tekst));
            }
            // Verses are sorted because other code takes the last element as the highest verse
            // number. The self-test gives verse 2 before verse 1. Entries with a non-numeric
            // number or empty text are dropped, and duplicates are kept.
            l.Sort((x, y) => x.Key.CompareTo(y.Key));
            return l;
        }

        // ------------------------------------------------------------------ translation (H20)

        static bool IsVertaling(Vraag v)
        {
            string n = Hulpjes.Normaliseer(v.Origineel);
            return Regex.IsMatch(n, @"\b(?:king james|kjv|statenvertaling|bijbelvertaling|bijbel vertaling|bible translation)\b|\bvertaling van de bijbel\b|\btranslation of the bible\b");
        }

        static Antwoord Vertaling(Vraag v)
        {
            string n = Hulpjes.Normaliseer(v.Origineel);
            string nieuw = Regex.IsMatch(n, @"\b(?:king james|kjv)\b") ? "kjv" : Regex.IsMatch(n, @"\bstatenvertaling\b") ? "statenvertaling" : null;
            // A question ("welke ...", "which ...") only reports the current choice, even when it
            // names a translation.
            if (nieuw == null || Regex.IsMatch(n, @"^(?:welke|wat is de|which|what)\b"))
                return Antwoord.Info(Engels.T("Ik lees voor uit de " + VertaalNaam(Vertaalcode()) + ". Je kunt kiezen: gebruik de statenvertaling, of: gebruik de king james.",
                    "I read from the " + VertaalNaam(Vertaalcode()) + ". You can choose: use the statenvertaling, or: use the king james."));
            Hulpjes.ZetInstelling("bijbelvertaling", nieuw);
            return Antwoord.Info(Engels.T("Klaar. Ik lees de bijbel nu voor uit de " + VertaalNaam(nieuw) + ".", "Done. I'll now read the Bible from the " + VertaalNaam(nieuw) + "."));
        }

        /// <summary>
        /// Any code other than "kjv" is named Statenvertaling.
        /// </summary>
        static string VertaalNaam(string code) { return code == "kjv" ? "King James" : "Statenvertaling"; }

        // ------------------------------------------------------------------ plain language (H21)

        static bool IsGewoneTaal(Vraag v)
        {
            string n = Hulpjes.Normaliseer(v.Origineel);
            return (Regex.IsMatch(n, @"\b(?:bijbel|bible)\b") && Regex.IsMatch(n, @"\b(?:gewone|makkelijke|eenvoudige|simpele) (?:taal|woorden)\b|\b(?:plain|simple|easy) (?:english|language|words)\b|\borigine(?:el|le)\b|\boriginal\b"))
                || Regex.IsMatch(n, @"^(?:lees\s+)?weer (?:in )?het origineel$");
        }

        static Antwoord GewoneTaal(Vraag v)
        {
            string n = Hulpjes.Normaliseer(v.Origineel);
            // Origineel is tested first, so a sentence that names both plain language and the
            // original switches plain language off.
            if (Regex.IsMatch(n, @"\borigine(?:el|le)\b|\boriginal\b"))
            {
                Hulpjes.ZetInstelling("bijbelgewonetaal", "uit");
                return Antwoord.Info(Engels.T("Klaar. Ik lees de bijbel weer voor zoals hij er staat.", "Done. I'll read the Bible as written again."));
            }
            // Switching off needs no assistant; switching on requires one to be ready.
            if (!Assistent.Klaar) return Antwoord.Info(Engels.T("De bijbel in gewone taal maakt de assistent, en daarvoor is eerst een taalmodel nodig (zeg: taalmodel downloaden).",
                "The Bible in plain English is made by the assistant, which needs a language model first."));
            Hulpjes.ZetInstelling("bijbelgewonetaal", "aan");
            return Antwoord.Info(Engels.T("Klaar. Vanaf nu vertelt de assistent de bijbel na in gewone taal. Terug? Zeg: lees de bijbel weer in het origineel.",
                "Done. From now on the assistant retells the Bible in plain English. To go back, say: read the bible in the original again."));
        }

        // ------------------------------------------------------------------ self-test

        public static int Test(string uitvoer)
        {
            var sb = new StringBuilder();
            int fouten = 0;
            Controleer(sb, ref fouten, "johannes", BoekNummer("johannes"), 43);
            Controleer(sb, ref fouten, "John", BoekNummer("John"), 43);
            Controleer(sb, ref fouten, "psalmen", BoekNummer("psalmen"), 19);
            Controleer(sb, ref fouten, "1 koningen", BoekNummer("1 koningen"), 11);
            Controleer(sb, ref fouten, "song of solomon", BoekNummer("song of solomon"), 22);
            Controleer(sb, ref fouten, "openbaring", BoekNummer("openbaring"), 66);
            Controleer(sb, ref fouten, "geen boek", BoekNummer("geluid"), 0);
            Controleer(sb, ref fouten, "lees johannes 3 vers 16", Plaats("lees johannes 3 vers 16"), "43/3/16");
            Controleer(sb, ref fouten, "read john 3:16", Plaats("read john 3:16"), "43/3/16");
            Controleer(sb, ref fouten, "lees psalm 23", Plaats("lees psalm 23"), "19/23/0");
            Controleer(sb, ref fouten, "lees eerste petrus 2", Plaats("lees eerste petrus 2"), "60/2/0");
            Controleer(sb, ref fouten, "read first corinthians 13", Plaats("read first corinthians 13"), "46/13/0");
            Controleer(sb, ref fouten, "geluid harder", Plaats("geluid harder"), "geen");
            Controleer(sb, ref fouten, "zet radio 2 aan", Plaats("zet radio 2 aan"), "geen");

            var l = Verzen(Gids.Json("{\"book_nr\":19,\"chapter\":23,\"verses\":[{\"chapter\":23,\"verse\":2,\"text\":\"Hij doet mij nederliggen. \"},{\"chapter\":23,\"verse\":1,\"text\":\"De HEERE is mijn Herder.\"}]}"));
            Controleer(sb, ref fouten, "verzen uit getBible", l.Count + ": " + (l.Count > 1 ? l[0].Key + " " + l[0].Value + " | " + l[1].Key + " " + l[1].Value : ""),
                "2: 1 De HEERE is mijn Herder. | 2 Hij doet mij nederliggen.");
            Controleer(sb, ref fouten, "vertaling kjv", VertaalNaam("kjv"), "King James");

            return Hulpjes.TestEinde(sb, fouten, uitvoer);
        }

        static string Plaats(string zin)
        {
            int b, h, vs;
            return Verwijzing(Hulpjes.Normaliseer(zin), out b, out h, out vs) ? b + "/" + h + "/" + vs : "geen";
        }

        static void Controleer<T>(StringBuilder sb, ref int fouten, string wat, T uitkomst, T moet)
        {
            // Both values are compared as text, so numbers and strings share one check.
            Mail.Controleer(sb, ref fouten, wat, Convert.ToString(uitkomst), Convert.ToString(moet));
        }
    }
}
