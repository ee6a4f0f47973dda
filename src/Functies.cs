using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // Hier staan alle dingen die de computer voor je kan doen.
    // Elke groep meldt zijn functies aan in de statische constructor.
    static class Functies
    {
        // ============================================================
        //  WOORDEN
        // ============================================================

        // Lijst met alle dingen die ik kan, in een vaste volgorde
        public static readonly List<Functie> Lijst = new List<Functie>();

        // De groepen, in de volgorde van de hulp
        public static readonly string[] Groepen = new string[]
        {
            "Geluid en media", "Scherm", "Makkelijker gebruiken", "Muis en toetsenbord",
            "Internet en verbindingen", "Handig", "Programma's en mappen", "Computer",
            "Beheer", "Verkenner en mapopties", "Configuratiescherm", "Browsers",
            "Media Player", "Bestanden", "Maatje zelf", "E-mail"
        };
        // De Engelse namen van die groepen, om te herkennen bij help
        static readonly string[] EngelseGroepWoorden = new string[]
        {
            "sound", "screen", "ease", "mouse", "internet", "handy", "program", "computer",
            "admin", "explorer", "control panel", "browser", "media", "file", "maatje", "mail"
        };
        /// <summary>
        /// Same index as Groepen and EngelseGroepWoorden. The three arrays must stay the same
        /// length and in the same order.
        /// </summary>
        static readonly string[] GroepWoorden = new string[]
        {
            "geluid", "scherm", "makkelijk", "muis", "internet", "handig", "programma",
            "computer", "beheer", "verkenner", "configuratiescherm", "browser", "media",
            "bestand", "maatje", "mail"
        };

        // ============================================================
        //  ANDERE WOORDEN
        // ============================================================

        // Als je andere woorden gebruikt voor iets wat de computer zoekt
        static readonly string[,] AndereWoorden = new string[,]
        {
            { "wiefie", "wifi" }, { "wifie", "wifi" }, { "wi fi", "wifi" }, { "wie fie", "wifi" }, { "wlan", "wifi" },
            { "vuilnisbak", "prullenbak" }, { "afvalbak", "prullenbak" }, { "prullemand", "prullenbak" }, { "verwijderde bestanden", "prullenbak" },
            { "beeldscherm", "scherm" }, { "monitor", "scherm" },
            { "geluidje", "geluid" }, { "geluidjes", "geluid" }, { "volumeknop", "volume" },
            { "harder zetten", "harder" }, { "zachter zetten", "zachter" },
            { "hard", "harder" }, { "zacht", "zachter" }, { "zachtjes", "zachter" }, { "luid", "harder" },
            { "internetverbinding", "internet" }, { "netwerkverbinding", "netwerk" },
            { "mapje", "map" }, { "mapjes", "mappen" }, { "uitdoen", "uit" }, { "aandoen", "aan" },
            { "laten zien", "tonen" }, { "zichtbaar maken", "tonen" }, { "onzichtbaar maken", "verbergen" },
            { "lettergrootte", "letters groter" }, { "grotere letters", "letters groter" }, { "kleinere letters", "letters kleiner" },
            { "muisje", "muis" }, { "pijltje", "muisaanwijzer" }, { "pijl", "muisaanwijzer" },
            { "printen lukt niet", "printer zit vast" }, { "printer werkt niet", "printer zit vast" }, { "printer doet het niet", "printer zit vast" },
            { "internet werkt niet", "werkt mijn internet" }, { "internet doet het niet", "werkt mijn internet" }, { "geen verbinding", "werkt mijn internet" },
            { "kan de muis niet vinden", "waar is de muis" }, { "muis niet vinden", "waar is de muis" }, { "zie de muis niet", "waar is de muis" },
            { "foto van het beeld", "schermafbeelding" }, { "afdrukken van het scherm", "schermafbeelding" },
            { "computer is traag", "computer traag" }, { "computer is langzaam", "computer traag" }, { "loopt vast", "computer traag" },
            { "virussen", "virus" }, { "virusscanner", "virusscan" },
            { "updaten", "update" }, { "bijwerken", "update" }
        };

        // Woorden die bijna nooit iets zeggen. Die mogen we zonder waarschuwing overslaan.
        static readonly string[] Stopwoorden = new string[]
        {
            "ik", "je", "jij", "u", "de", "het", "een", "mijn", "wil", "wilt", "kun", "kunt", "kan",
            "hoe", "wat", "is", "op", "in", "van", "met", "maak", "zet", "graag", "alsjeblieft", "alstublieft",
            "even", "mij", "me", "dat", "die", "er", "niet", "wel", "nog", "ook", "maar", "en", "of", "om",
            "te", "voor", "naar", "bij", "zo", "dan", "als", "hij", "zij", "we", "dit", "deze",
            "waar", "waarom", "wanneer", "welke", "heb", "heeft", "hebben", "moet", "moeten", "wordt", "word",
            "worden", "gaan", "gaat", "doe", "doen", "zou", "zouden", "help", "maatje", "computerhulp", "please", "nou", "eens", "toch", "hier", "daar"
        };

        // Alle woorden die in de functies voorkomen
        static Dictionary<string, bool> woordenschat = null;

        // Per functie de woorden waarop ik voorstellen zoek
        static Dictionary<Functie, List<string>> functieWoorden = null;

        // ============================================================
        //  AANMELDEN
        // ============================================================

        static Functies()
        {
            // The registration order sets the order of Lijst. That order breaks ties in scores and
            // suggestions, and sets the order of examples in the help.
            GeluidEnMedia.Registreer();
            Radio.Registreer();
            SchermFuncties.Registreer();
            Toegankelijkheid.Registreer();
            MuisEnToetsenbord.Registreer();
            InternetFuncties.Registreer();
            Kennis.Registreer();
            Wereldklok.Registreer();
            Praatjes.Registreer();
            Herinneringen.Registreer();
            Voetbal.Registreer();
            Lucht.Registreer();
            Afstandsbediening.Registreer();
            Podcasts.Registreer();
            Spelletjes.Registreer();
            Gids.Registreer();
            Sinterklaas.Registreer();
            Handig.Registreer();
            ProgrammasEnMappen.Registreer();
            OutlookFuncties.Registreer();
            Mail.Registreer();
            Zoeken.Registreer();
            Programmas.Registreer();
            Bijbel.Registreer();
            ComputerFuncties.Registreer();
            Systeem.Registreer();
            Beheer.Registreer();
            VerkennerFuncties.Registreer();
            Configuratiescherm.Registreer();
            BrowserFuncties.Registreer();
            MediaPlayer.Registreer();
            BestandFuncties.Registreer();
            MaatjeZelf.Registreer();
            Assistent.Registreer();
        }

        // Korte schrijfwijze voor een rijtje woorden
        public static string[] W(params string[] woorden)
        {
            return woorden;
        }

        // Een functie met vaste woorden
        public static void Voeg(string code, string groep, string naam, string voorbeeld, string[] woorden, Func<Vraag, Antwoord> doe)
        {
            Lijst.Add(new Functie { Code = code, Groep = groep, Naam = naam, Voorbeeld = voorbeeld, Woorden = woorden, Doe = doe });
        }

        // Een functie zonder vaste woorden, die zelf de vraag herkent
        public static void Speciaal(string code, string groep, string naam, string voorbeeld, int voorrang, Func<Vraag, bool> herken, Func<Vraag, Antwoord> doe)
        {
            Lijst.Add(new Functie { Code = code, Groep = groep, Naam = naam, Voorbeeld = voorbeeld, Woorden = new string[0],
                Voorrang = voorrang, Herken = herken, Doe = doe });
        }

        // Een functie die alleen een scherm van Windows opent
        public static void Scherm(string code, string groep, string naam, string voorbeeld, string adres, string uitleg, params string[] woorden)
        {
            // Each screen function captures its own adres and uitleg in the lambda.
            Voeg(code, groep, naam, voorbeeld, woorden, v => OpenScherm(adres, uitleg));
        }

        public static Antwoord OpenScherm(string adres, string uitleg)
        {
            return Antwoord.Nu(() => { Hulpjes.Open(adres); return uitleg; });
        }

        // Maak de woordenschat: alle woorden uit de namen, voorbeelden en woorden van de functies
        static void MaakWoordenschat()
        {
            // Built only once, on first use. Engels.Aan is read at that moment, so English words
            // are added only if English is on then.
            if (woordenschat != null) return;
            woordenschat = new Dictionary<string, bool>();
            functieWoorden = new Dictionary<Functie, List<string>>();
            foreach (Functie f in Lijst)
            {
                List<string> lijst = new List<string>();
                StringBuilder s = new StringBuilder();
                s.Append(f.Naam).Append(' ').Append(f.Voorbeeld);
                // A '+' becomes a space, so "muziek+pauze" gives the words "muziek" and "pauze".
                foreach (string w in f.Woorden) s.Append(' ').Append(w.Replace('+', ' '));
                foreach (string w in Hulpjes.Normaliseer(s.ToString()).Split(' '))
                {
                    // Single letters are left out of the word list and the suggestion words.
                    if (w.Length < 2) continue;
                    woordenschat[w] = true;
                    // Stop words do go into woordenschat, so Verbeter leaves them alone. They are
                    // kept out of the suggestion words.
                    if (!lijst.Contains(w) && Array.IndexOf(Stopwoorden, w) < 0) lijst.Add(w);
                }
                // Ook zoeken kunnen in Engels
                if (Engels.Aan)
                    foreach (string w in Engels.WoordenVoor(f.Code))
                        if (w.Length >= 2 && !lijst.Contains(w)) lijst.Add(w);
                functieWoorden[f] = lijst;
            }
            // Extra words that Verbeter must never "correct", even though no function name
            // contains them.
            foreach (string w in new string[] { "aan", "uit", "harder", "zachter", "tonen", "verbergen", "sneller", "langzamer", "groter", "kleiner",
                "open", "openen", "sluiten", "nooit", "minuten", "minuut", "uur", "seconden", "verander", "veranderen" }) woordenschat[w] = true;
        }

        // Verbeter andere woorden en tikfouten met de woordenschat
        public static string Verbeter(string t)
        {
            MaakWoordenschat();
            // Spaces on both sides so only whole words are replaced. The pairs run in order, so
            // "harder zetten" becomes "harder" before the single "hard" is checked, and that
            // "harder" no longer matches "hard".
            string naOmzet = " " + t + " ";
            for (int i = 0; i < AndereWoorden.GetLength(0); i++)
                naOmzet = naOmzet.Replace(" " + AndereWoorden[i, 0] + " ", " " + AndereWoorden[i, 1] + " ");
            List<string> bron = new List<string>(naOmzet.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            List<string> doel = new List<string>();
            for (int i = 0; i < bron.Count; i++)
            {
                string w = bron[i];
                // Twee losse woorden die samen een bekend woord zijn, plak ik aan elkaar
                if (i + 1 < bron.Count && woordenschat.ContainsKey(w + bron[i + 1]) && !woordenschat.ContainsKey(w))
                {
                    doel.Add(w + bron[i + 1]);
                    i++;
                    continue;
                }
                // Kort, met een cijfer, bekend of een stopwoord: dan laat ik het staan
                if (w.Length < 4 || Regex.IsMatch(w, @"\d") || woordenschat.ContainsKey(w) || Array.IndexOf(Stopwoorden, w) >= 0)
                {
                    doel.Add(w);
                    continue;
                }
                // Hoeveel fouten mogen er in zitten: een voor korte woorden, twee of drie voor langere
                int beperk = w.Length <= 7 ? 1 : (w.Length <= 11 ? 2 : 3);
                string beste = null;
                // Starts just above the limit, so only words within the limit can win. If none
                // fits, the original word stays.
                int besteKost = beperk + 1;
                foreach (string w2 in woordenschat.Keys)
                {
                    if (w2.Length < 3) continue;
                    int kost = Hulpjes.Afstand(w, w2, beperk);
                    // A strict less-than, so with equal distance the first word in dictionary
                    // order stays the winner.
                    if (kost < besteKost) { besteKost = kost; beste = w2; }
                }
                doel.Add(beste ?? w);
            }
            return string.Join(" ", doel.ToArray());
        }

        // ============================================================
        //  VOORSTELLEN: alleen voor wie de computer echt niet kan
        // ============================================================

        static List<Functie> voorstellen = null;

        /// <summary>
        /// Per meaningful word we take the best match with a function word: exact is 3, one
        /// containing the other (both at least 4 letters) is 2, one typo (at least 5 letters) is 1.
        /// A function needs 2 points in total to be suggested.
        /// </summary>
        static List<Functie> BesteVoorstellen(string t, int aantal)
        {
            MaakWoordenschat();
            // De woorden die iets zeggen
            List<string> w = new List<string>();
            foreach (string onderdeel in t.Split(' '))
                if (onderdeel.Length >= 3 && Array.IndexOf(Stopwoorden, onderdeel) < 0 && !w.Contains(onderdeel)) w.Add(onderdeel);
            List<Functie> antwoord = new List<Functie>();
            // Empty or only filler words give no suggestions, so Begrijp says it does not
            // understand.
            if (w.Count == 0) return antwoord; // Alleen maar stopwoorden of te korte woorden
            List<KeyValuePair<Functie, int>> scores = new List<KeyValuePair<Functie, int>>();
            foreach (Functie f in Lijst)
            {
                // Functions that are blocked in easy mode are never suggested.
                if (MakkelijkeTaal.MagNiet(f)) continue;
                int punten = 0;
                foreach (string woord in w)
                {
                    int beste = 0;
                    foreach (string fw in functieWoorden[f])
                    {
                        int p = 0;
                        if (fw == woord) p = 3;
                        else if (woord.Length >= 4 && fw.Length >= 4 && (fw.Contains(woord) || woord.Contains(fw))) p = 2;
                        else if (woord.Length >= 5 && Hulpjes.Afstand(woord, fw, 1) <= 1) p = 1; // tikfout
                        if (p > beste) beste = p;
                    }
                    punten += beste;
                }
                // Minstens twee punten, anders zeg ik liever dat ik het niet snap
                if (punten >= 2) scores.Add(new KeyValuePair<Functie, int>(f, punten));
            }
            scores.Sort(delegate(KeyValuePair<Functie, int> x, KeyValuePair<Functie, int> y)
            {
                // Highest points first. Equal points keep the registration order.
                int s = y.Value.CompareTo(x.Value); return s != 0 ? s : Lijst.IndexOf(x.Key).CompareTo(Lijst.IndexOf(y.Key));
            });
            for (int i = 0; i < scores.Count && antwoord.Count < aantal; i++) antwoord.Add(scores[i].Key);
            return antwoord;
        }

        // Hoe goed een functie bij de vraag past (langere woorden tellen meer).
        // Woorden mogen aan elkaar geplakt zijn met +, dan horen ze allemaal.
        static int Score(Functie f, string t)
        {
            int beste = 0;
            foreach (string woord in f.Woorden)
            {
                int punten = 0;
                bool alles = true;
                foreach (string deel in woord.Split('+'))
                {
                    if (!t.Contains(deel)) { alles = false; break; }
                    punten += deel.Length;
                }
                if (alles && punten > beste) beste = punten;
            }
            return beste;
        }

        // Wat zeg ik als iemand 'help' zegt? De groepen, of de voorbeelden van een groep.
        public static string HulpTekst(Vraag v)
        {
            if (MakkelijkeTaal.Aan && !Engels.Aan)
                return MakkelijkeTaal.Hulp();
            // Wordt er naar een groep gevraagd?
            int groep = -1;
            // The longest group word wins, so "help configuratiescherm" is not the group Scherm.
            for (int i = 0; i < GroepWoorden.Length; i++)
                if ((v.T.Contains(GroepWoorden[i]) || (v.Engels.Length > 0 && v.Engels.Contains(EngelseGroepWoorden[i]))) && (groep < 0 || GroepWoorden[i].Length > GroepWoorden[groep].Length)) groep = i;
            StringBuilder sb = new StringBuilder();
            if (groep < 0)
            {
                sb.Append("Ik kan ").Append(Lijst.Count).Append(" dingen. Ze staan in groepjes.\r\n")
                  .Append("Typ help en de naam van een groep, bijvoorbeeld: help geluid.\r\n")
                  .Append("Je mag ook gewoon in je eigen woorden zeggen wat je wilt. Snap ik het niet zeker? Dan stel ik een paar dingen voor.\r\n\r\nDe groepen zijn:\r\n");
                for (int i = 0; i < Groepen.Length; i++)
                {
                    int aantal = 0;
                    foreach (Functie f in Lijst) if (f.Groep == Groepen[i]) aantal++;
                    sb.Append("- ").Append(Groepen[i]).Append(" (").Append(aantal).Append("), typ: help ")
                      .Append(Engels.Aan ? EngelseGroepWoorden[i] : GroepWoorden[i]).Append("\r\n");
                }
            }
            else
            {
                sb.Append(Groepen[groep]).Append(". Dit kun je zeggen of typen:\r\n");
                foreach (Functie f in Lijst) if (f.Groep == Groepen[groep]) sb.Append("- ").Append(Engels.Aan ? (Engels.Voorbeeld(f.Code) ?? f.Voorbeeld) : f.Voorbeeld).Append("\r\n");
            }
            return sb.ToString().TrimEnd();
        }

        public static bool IsJa(string invoer)
        {
            if (Engels.IsJa(invoer)) return true;
            string t = Hulpjes.Normaliseer(invoer);
            return t == "ja" || t == "j" || t == "ok" || t == "oke" || t == "goed" || t == "doe maar" || t == "prima" || t == "ja hoor"
                || t == "ja graag" || t == "ja doe maar";
        }

        public static bool IsNee(string invoer)
        {
            if (Engels.IsNee(invoer)) return true;
            string t = Hulpjes.Normaliseer(invoer);
            return t == "nee" || t == "n" || t == "niet" || t == "stop" || t == "laat maar" || t == "nee dank je" || t == "liever niet" || t == "annuleer";
        }

        // ============================================================
        //  EVEN WACHTEN OP EEN ANTWOORD
        //  Wie op een antwoord wacht, meldt zich met Wacht. Komt het
        //  antwoord niet in de volgende beurt, dan vergeet ik de vraag.
        // ============================================================

        static int beurt = 0;
        static readonly object wachtSlot = new object();
        static readonly Dictionary<string, KeyValuePair<int, Action>> wachtenden = new Dictionary<string, KeyValuePair<int, Action>>();

        /// <summary>
        /// Registering again under the same name replaces the earlier entry and its turn.
        /// </summary>
        public static void Wacht(string naam, Action wis)
        {
            lock (wachtSlot) wachtenden[naam] = new KeyValuePair<int, Action>(beurt, wis);
        }

        /// <summary>
        /// An entry made in turn n survives the next input (turn n+1) and is removed on the one
        /// after that. The wis actions run outside the lock, and their errors are ignored.
        /// </summary>
        static void VergeetOudeVragen()
        {
            List<Action> wissen = new List<Action>();
            lock (wachtSlot)
            {
                beurt++;
                foreach (string k in new List<string>(wachtenden.Keys))
                {
                    if (wachtenden[k].Key < beurt - 1)
                    {
                        wissen.Add(wachtenden[k].Value);
                        wachtenden.Remove(k);
                    }
                }
            }
            foreach (Action wis in wissen) { try { wis(); } catch { } }
        }

        public static Antwoord Begrijp(string invoer)
        {
            // The password checks come before VergeetOudeVragen, so typing a password does not
            // advance the turn.
            if (InternetFuncties.WachtOpWifiWachtwoord) return InternetFuncties.WifiWachtwoord(invoer ?? "");
            // Wacht de e-mail op een wachtwoord? Dan is dit het wachtwoord
            if (Mail.WachtOpWachtwoord) return Mail.WachtwoordIngetypt(invoer ?? "");
            VergeetOudeVragen();
            // In het Engels eerst vertalen: de functies herkennen alleen het Nederlands
            string origineel = invoer;
            // Functions only recognise Dutch. The normalised original is kept in v.Engels for the
            // English scores.
            if (Engels.Aan) invoer = Engels.NaarNederlands(invoer);
            Vraag v = new Vraag(invoer);
            if (Engels.Aan) v.Engels = Hulpjes.Normaliseer(origineel);
            v.Origineel = (origineel ?? "").Trim();
            if (v.T.Length == 0 && v.Laag.Length == 0) return Antwoord.Info("Typ of zeg wat je wilt doen. Bijvoorbeeld: geluid harder.");
            // We hebben net een paar dingen voorgesteld, en ze kiezen nu met een nummer
            if (voorstellen != null)
            {
                // Cleared at once: a number only chooses from suggestions if it is the very next
                // input.
                List<Functie> keuze = voorstellen; voorstellen = null;
                // Accepts "2" or "nummer 2". Any other text is handled as a new request.
                if (Regex.IsMatch(v.T, @"^(?:nummer\s+)?\d+$"))
                {
                    if (v.Getal >= 1 && v.Getal <= keuze.Count) return KiesVoorstel(keuze[v.Getal - 1]);
                    return Antwoord.Info("Dat nummer staat er niet bij. Zeg het nog eens met andere woorden.");
                }
                // Zeggen ze iets anders: dan doen we gewoon de vraag
            }
            Antwoord a;
            if ((a = ZoekFunctie(v)) != null) return a;
            // Niets gevonden: misschien een programma of een kennisvraag
            if ((a = Programmas.AlsProgramma(v)) != null) return a;
            if ((a = Kennis.AlsKennisvraag(v)) != null) return a;
            // Misschien hebben ze het verkeerd geschreven of andere woorden gebruikt
            string gebetert = Verbeter(v.T);
            if (gebetert != v.T && gebetert.Length > 0)
            {
                Antwoord b = ZoekFunctie(new Vraag(gebetert));
                if (b != null) return MetUitleg(b, "Ik denk dat je bedoelt: " + gebetert + ".");
            }
            // Nog steeds niets: dan kijken of er een voorstel is dat bij de woorden past
            List<Functie> kandidaten = BesteVoorstellen(gebetert, 3);
            // The assistant goes before the suggestions and is told whether there are any.
            a = Assistent.AlsVangnet(v, kandidaten.Count > 0);
            if (a != null) return a;
            if (kandidaten.Count == 0) return Antwoord.Info("Dat snap ik nog niet. Probeer het met andere woorden, of typ help.");
            // Kept so that a number in the next input picks from these, starting at 1.
            voorstellen = kandidaten;
            StringBuilder sb = new StringBuilder();
            sb.Append(kandidaten.Count == 1 ? "Dat snap ik niet helemaal. Bedoel je dit? Typ dan 1." : "Dat snap ik niet helemaal. Bedoel je een van deze? Typ het nummer.").Append("\r\n");
            for (int i = 0; i < kandidaten.Count; i++)
                sb.Append(i + 1).Append(". ").Append(kandidaten[i].Naam).Append(". Zeg bijvoorbeeld: ").Append((Engels.Aan ? Engels.Voorbeeld(kandidaten[i].Code) : null) ?? kandidaten[i].Voorbeeld).Append("\r\n");
            sb.Append("Iets anders? Zeg het dan met andere woorden.");
            return Antwoord.Info(sb.ToString());
        }

        // Zoek welke handeling er bij de vraag past
        static Antwoord ZoekFunctie(Vraag v)
        {
            // Eerst de handelingen zonder vaste woorden, die zelf de vraag herkennen, de laagste voorrang eerst
            List<Functie> vrij = new List<Functie>();
            foreach (Functie f in Lijst) if (f.Herken != null) vrij.Add(f);
            // Ordered by Voorrang, and by registration order when equal, so the result does not
            // depend on how the sort runs.
            vrij.Sort(delegate(Functie x, Functie y)
            {
                int s = x.Voorrang.CompareTo(y.Voorrang);
                return s != 0 ? s : Lijst.IndexOf(x).CompareTo(Lijst.IndexOf(y));
            });
            foreach (Functie f in vrij)
            {
                // A Herken that throws is treated as not recognised, so the search goes on.
                bool herkend; try { herkend = f.Herken(v); } catch { herkend = false; }
                if (!herkend) continue;
                // The first recognised function decides. If it is blocked in easy mode, the search
                // stops here.
                if (MakkelijkeTaal.MagNiet(f))
                    return Antwoord.Info(MakkelijkeTaal.NietTekst);
                Antwoord a = Probeer(f, v); if (a != null) return a;
            }
            // Dan de handelingen met vaste woorden, de beste score eerst
            List<int> scores = new List<int>();
            List<int> volgorde = new List<int>();
            for (int i = 0; i < Lijst.Count; i++) { scores.Add(Math.Max(Score(Lijst[i], v.T), Engels.Score(Lijst[i].Code, v.Engels))); volgorde.Add(i); }
            volgorde.Sort(delegate(int x, int y)
            {
                int s = scores[y].CompareTo(scores[x]);
                return s != 0 ? s : x.CompareTo(y);
            });
            foreach (int i in volgorde)
            {
                // Sorted from high to low, so the first zero means no later function matches.
                if (scores[i] == 0) break;
                if (MakkelijkeTaal.MagNiet(Lijst[i]))
                    return Antwoord.Info(MakkelijkeTaal.NietTekst);
                Antwoord a = Probeer(Lijst[i], v);
                // A null answer means the function does not apply after all, so the next one is
                // tried.
                if (a != null) return a;
            }
            return null;
        }

        static Antwoord Probeer(Functie f, Vraag v)
        {
            try { return f.Doe(v); }
            catch { return Antwoord.Info("Er ging iets mis, en het lukte niet. Probeer het nog eens met andere woorden."); }
        }

        // Een uitleg vooraan, ook als er al een vraag in het antwoord zit
        static Antwoord MetUitleg(Antwoord a, string uitleg)
        {
            // With text, the explanation goes in front of it. Otherwise Doe is wrapped, so the
            // explanation comes before the result when it is carried out.
            if (a.Doe == null || a.Tekst.Length > 0) { a.Tekst = uitleg + " " + a.Tekst; return a; }
            Func<string> oud = a.Doe;
            a.Doe = () => uitleg + " " + oud();
            return a;
        }

        // Een gekozen voorstel: met één eenvoudig voorbeeld doe ik het meteen, anders zeg ik hoe je het vraagt
        static Antwoord KiesVoorstel(Functie f)
        {
            string[] delen = f.Voorbeeld.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            // Runs directly only with a single example, no Herken, and no number or on/off-style
            // words that would need a choice. The example itself becomes the request.
            if (delen.Length <= 1 && f.Herken == null && !Regex.IsMatch(" " + delen[0] + " ", @"\d| aan | uit | tonen | verbergen | harder | zachter "))
            {
                Antwoord a = f.Doe(new Vraag(delen[0]));
                if (a != null) return a;
            }
            return Antwoord.Info(f.Naam + ". Zeg bijvoorbeeld: " + f.Voorbeeld + ".");
        }
    }
}
