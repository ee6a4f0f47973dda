using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// Helping and being helped on another computer, and going to one of your own computers.
    /// Who may do what is in a list in MaatjeMap() (afstandsbediening.txt: naam, ikhelp, helptmij, computer).
    /// The connection itself is Windows': Quick Assist (or Remote Assistance) for people, Remote Desktop for own computers.
    /// </summary>
    internal static class Afstandsbediening
    {
        private const string Groep = "Computer";
        private const string Bestand = "afstandsbediening.txt";

        public class Item
        {
            public string Naam = "";
            public bool IkHelp, HelptMij, Computer;
        }

        /// <summary>Test mode: start nothing, only say what would be started.</summary>
        public static bool Proef;
        /// <summary>Set as soon as a function would start something in test mode.</summary>
        public static bool Gedaan;
        private static List<Item> lijst;

        public static void ZetProefLijst(List<Item> l) { lijst = l; }

        public static void Registreer()
        {
            // The list is read only when it is needed, and a test list stays in place.
            // Priority 2: before the help (H18, priority 5), otherwise "help Marie" becomes Maatje's help.
            Functies.Speciaal("C29", Groep, "Iemand helpen op zijn computer", "help Marie", 2,
                v => HelpTreffer(v) != null, v => Verbind(HelpTreffer(v), 0));
            Functies.Speciaal("C30", Groep, "Iemand laten meekijken om mij te helpen", "laat Jaap meekijken", 2,
                v => LaatTreffer(v) != null, v => Verbind(LaatTreffer(v), 1));
            Functies.Speciaal("C31", Groep, "Naar een eigen computer gaan", "ga naar de computer Beneden", 2,
                v => ComputerTreffer(v) != null, v => Verbind(ComputerTreffer(v), 2));
            Functies.Speciaal("C32", Groep, "Wie kan ik helpen en wie helpt mij", "wie kan ik helpen", 2,
                v => Regex.IsMatch(v.T, @"^(?:wie (?:kan|mag) ik helpen|wie (?:kan|mag|mogen|kunnen) (?:mij|me) helpen|wie mag (?:er )?meekijken|welke (?:eigen )?computers(?: heb ik)?|lijst (?:voor )?hulp op afstand)$")
                    || Regex.IsMatch(v.Engels, @"^(?:who (?:can|may) i help|who (?:can|may) help me|who may watch|which (?:of my )?(?:own )?computers(?: do i have)?|list (?:for )?remote help)$"),
                v => Antwoord.Info(LijstTekst()));
        }

        private static List<Item> Lijst()
        {
            if (lijst != null) return lijst;
            var l = new List<Item>();
            foreach (string[] rij in Hulpjes.LeesLijst(Bestand))
            {
                if (rij.Length == 0 || rij[0].Trim().Length == 0) continue;
                l.Add(new Item
                {
                    Naam = rij[0].Trim(),
                    IkHelp = rij.Length > 1 && rij[1] == "ja",
                    HelptMij = rij.Length > 2 && rij[2] == "ja",
                    Computer = rij.Length > 3 && rij[3] == "ja"
                });
            }
            return l;
        }

        private static Item Zoek(string naam)
        {
            string n = Hulpjes.Normaliseer(naam);
            foreach (Item i in Lijst()) if (Hulpjes.Normaliseer(i.Naam) == n) return i;
            return null;
        }

        // ---------------------------------------------------------------- recognising

        /// <summary>
        /// The name from "help Marie" or "help Marie op afstand"; from a bare "help X" only when X is on the list,
        /// so that "help geluid" stays Maatje's help.
        /// </summary>
        private static string HelpTreffer(Vraag v)
        {
            // The Dutch text, then the English one ("help Marie remotely").
            foreach (string t in new[] { v.T, v.Engels })
            {
                Match m = Regex.Match(t, @"^(?:help|hulp geven aan|kijk mee bij|meekijken bij|neem de computer over van|give help to|take over the computer of)\s+(.+?)(\s+op afstand|\s+met (?:zijn|haar|de) computer|\s+remotely|\s+on (?:his|her|their|the) computer)?$");
                if (m.Success && (m.Groups[2].Success || !m.Value.StartsWith("help ") || Zoek(m.Groups[1].Value) != null)) return m.Groups[1].Value;
            }
            return null;
        }

        private static string LaatTreffer(Vraag v)
        {
            foreach (string t in new[] { v.T, v.Engels })
            {
                Match m = Regex.Match(t, @"^(?:laat|mag|let|may)\s+(.+?)\s+(?:meekijken|mij helpen|me helpen|helpen op afstand|op afstand helpen|watch|help me|help me remotely)$");
                if (!m.Success) m = Regex.Match(t, @"^(?:hulp vragen aan|vraag hulp aan|ask help from|ask for help from)\s+(.+?)(?:\s+op afstand|\s+remotely)?$");
                if (m.Success) return m.Groups[1].Value;
            }
            return null;
        }

        private static string ComputerTreffer(Vraag v)
        {
            foreach (string t in new[] { v.T, v.Engels })
            {
                Match m = Regex.Match(t, @"^(?:ga naar|verbind met|verbinden met|maak verbinding met|go to|connect to|connect with)\s+(?:de |mijn |the |my )?computer\s+(.+)$");
                if (m.Success) return m.Groups[1].Value;
            }
            return null;
        }

        // ---------------------------------------------------------------- doing

        /// <summary>
        /// Helps someone (soort 0), lets someone help you (1) or goes to one of your own computers (2), if the list
        /// allows it; with Proef it only says what it would start.
        /// </summary>
        private static Antwoord Verbind(string naam, int soort)
        {
            Item i = Zoek(naam);
            if (i == null) return Onbekend(naam);
            // "Helping" one of your own computers is going there.
            if (soort == 0 && i.Computer) soort = 2;
            string n = i.Naam;
            if (!(soort == 0 ? i.IkHelp : soort == 1 ? i.HelptMij && !i.Computer : i.Computer && i.IkHelp))
                return Antwoord.Info(Engels.T(n + " staat niet in je lijst als " + new[] { "iemand die jij mag helpen", "iemand die jou mag helpen", "een eigen computer waar je heen mag" }[soort] + ". Dat doe ik dus niet.",
                    n + " is not on your list as " + new[] { "someone you may help", "someone who may help you", "one of your own computers you may go to" }[soort] + ". So I won't do that."));
            string programma = soort == 2 ? Engels.T("Extern bureaublad", "Remote Desktop") : Engels.T("Snelle hulp", "Quick Assist");
            string waarvoor = new[] { Engels.T(", om " + n + " te helpen", " to help " + n), Engels.T(", zodat " + n + " je kan helpen", " so " + n + " can help you"),
                Engels.T(" voor de computer " + n, " for the computer " + n) }[soort];
            if (Proef)
            {
                Gedaan = true;
                return Antwoord.Nu(() => Engels.T("Ik zou nu " + programma + " starten" + waarvoor + ".", "I would now start " + programma + waarvoor + "."));
            }
            return Antwoord.Nu(() => (soort == 2 ? Hulpjes.Start("mstsc.exe", "/v:" + n) : StartSnelleHulp(soort == 0 ? "/expert" : "/novice"))
                ? new[] {
                    Engels.T("Ik heb Snelle hulp gestart. Kies Iemand helpen, en geef " + n + " de code die je krijgt.", "I started Quick Assist. Choose Help someone, and give " + n + " the code you get."),
                    Engels.T("Ik heb Snelle hulp gestart. Kies Hulp krijgen, en typ de code die " + n + " je geeft.", "I started Quick Assist. Choose Get help, and type the code " + n + " gives you."),
                    Engels.T("Ik maak verbinding met de computer " + n + ". Log daar in zoals je dat op die computer doet.", "I'm connecting to the computer " + n + ". Sign in there the way you do on that computer.") }[soort]
                : Engels.T("Het lukte niet om " + programma + " te starten.", "Couldn't start " + programma + "."));
        }

        private static bool StartSnelleHulp(string msraRol)
        {
            return Hulpjes.Start("ms-quick-assist:") || Hulpjes.Start("quickassist.exe") || Hulpjes.Start("msra.exe", msraRol);
        }

        private static Antwoord Onbekend(string naam)
        {
            naam = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(naam);
            return Antwoord.Info(Engels.T("Ik ken " + naam + " niet. Die naam staat niet in je lijst voor hulp op afstand. Zeg: wie kan ik helpen.",
                "I don't know " + naam + ". That name isn't on your list for remote help. Say: who can I help."));
        }

        private static string Namen(List<string> l)
        {
            if (l.Count == 1) return l[0];
            return string.Join(", ", l.GetRange(0, l.Count - 1).ToArray()) + Engels.T(" en ", " and ") + l[l.Count - 1];
        }

        private static string LijstTekst()
        {
            var help = new List<string>(); var helpt = new List<string>(); var computers = new List<string>();
            foreach (Item i in Lijst())
            {
                if (i.Computer) { if (i.IkHelp) computers.Add(i.Naam); continue; }
                if (i.IkHelp) help.Add(i.Naam);
                if (i.HelptMij) helpt.Add(i.Naam);
            }
            if (help.Count + helpt.Count + computers.Count == 0)
                return Engels.T("Er staat nog niemand in je lijst voor hulp op afstand.", "There's nobody on your list for remote help yet.");
            var regels = new List<string>();
            if (help.Count > 0) regels.Add(Engels.T("Jij mag helpen: ", "You may help: ") + Namen(help) + ".");
            if (helpt.Count > 0) regels.Add(Engels.T("Jou mogen helpen: ", "Who may help you: ") + Namen(helpt) + ".");
            if (computers.Count > 0) regels.Add(Engels.T("Je eigen computers: ", "Your own computers: ") + Namen(computers) + ".");
            return string.Join("\r\n", regels.ToArray());
        }
    }
}
