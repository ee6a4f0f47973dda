/*
 * Turns spoken or typed Dutch and English requests into Outlook and calendar actions: opening
 * classic or new Outlook, reading appointments for a period, and creating, deleting, moving,
 * renaming, relocating and looking up appointments. Registreer binds each command to Functies,
 * pairing a matcher (the …Treffer methods, which run regexes over the raw sentence and return the
 * extracted name or null) with a handler. Handlers parse dates and times through LeesMoment,
 * search through Agendas.Lees, and return an Antwoord.Belangrijk whose delegate makes the change
 * and registers an undo with Hulpjes.Onthoud. When a search finds several appointments, the static
 * fields gevondenAfspraken, wachtActie, wachtData and wachtTijd keep the list for five minutes, so
 * a following bare number selects one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BeldeRel
{
    // Outlook openen (classic of de nieuwe) en je afspraken bekijken, maken, verplaatsen,
    // wijzigen en verwijderen in je agenda's, steeds na een bevestiging.
    internal static class OutlookFuncties
    {
        /// <summary>
        /// Group label passed to every registration in Registreer.
        /// </summary>
        private const string Groep = "Programma's en mappen";
        /// <summary>
        /// Alternation of calendar nouns; LeesTreffer wraps it in \b so that a sentence counts as
        /// being about the calendar.
        /// </summary>
        private const string AgendaWoord = "(?:agenda|agendas|agenda s|kalender|planning|afspraak|afspraken|calendar|appointment|appointments|schedule)";
        /// <summary>
        /// Alternation of day and period words; LeesTreffer only uses it together with a short list
        /// of question openers.
        /// </summary>
        private const string TijdWoord = "(?:vandaag|morgen|overmorgen|vanavond|vanmiddag|vanochtend|week|weekend|maandag|dinsdag|woensdag|donderdag|vrijdag|zaterdag|zondag|komende dagen|today|tomorrow|tonight|monday|tuesday|wednesday|thursday|friday|saturday|sunday)";
        /// <summary>
        /// Optional determiner, optional source name and a calendar noun with an optional plural;
        /// the same pattern is written out inline in the create, delete and lookup regexes below.
        /// </summary>
        private const string AG = @"(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?";

        /// <summary>
        /// Reads the default value of the App Paths key for OUTLOOK.EXE under HKLM, trying the
        /// 64-bit registry view before the 32-bit one, and returns the unquoted path only if that
        /// file exists, or null otherwise.
        /// </summary>
        internal static string ClassicPad()
        {
            foreach (RegistryView weergave in new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                // Any registry error, such as denied access, is swallowed so the loop moves on to
                // the next view.
                try
                {
                    using (RegistryKey klasse = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, weergave))
                    using (RegistryKey k = klasse.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE"))
                    {
                        // k is null when the key is absent; GetValue("") reads the key's unnamed
                        // default value.
                        string p = k == null ? null : k.GetValue("") as string;
                        // The stored path may be wrapped in quotes, so they are trimmed before
                        // checking the file and again before returning it.
                        if (!string.IsNullOrEmpty(p) && File.Exists(p.Trim('"'))) return p.Trim('"');
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Reports whether the new Outlook app is installed by trying four checks in turn and
        /// returning true on the first hit: a package entry under HKCU, the olk.exe alias, a folder
        /// under WindowsApps, and finally a lookup through Programmas.DoelMet.
        /// </summary>
        internal static bool NieuweIsEr()
        {
            try
            {
                // Each subkey here is named after a registered package, so a name with the new
                // Outlook prefix means the app is registered for this user.
                using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages"))
                {
                    if (k != null)
                        foreach (string naam in k.GetSubKeyNames())
                            if (naam.StartsWith("Microsoft.OutlookForWindows_", StringComparison.OrdinalIgnoreCase))
                                return true;
                }
            }
            catch { }
            if (File.Exists(OlkPad())) return true;
            try
            {
                // Listing WindowsApps can fail for lack of rights, which is why this check sits in
                // its own try.
                string p = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\WindowsApps");
                if (Directory.Exists(p) && Directory.GetDirectories(p, "Microsoft.OutlookForWindows_*").Length > 0) return true;
            }
            catch { }
            return Programmas.DoelMet("OutlookForWindows") != null;
        }

        /// <summary>
        /// Builds the per-user execution-alias path of olk.exe under LocalApplicationData.
        /// </summary>
        private static string OlkPad()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\WindowsApps\olk.exe");
        }

        /// <summary>
        /// Tries three launch routes in order (the alias, the packaged app id through explorer,
        /// then a Programmas target) and stops at the first one Hulpjes.Start or
        /// Programmas.StartDoel reports as successful.
        /// </summary>
        private static bool StartNieuwe()
        {
            if (File.Exists(OlkPad()) && Hulpjes.Start(OlkPad())) return true;
            // explorer.exe with a shell:AppsFolder path launches a packaged app by its application
            // id.
            if (Hulpjes.Start("explorer.exe", @"shell:AppsFolder\Microsoft.OutlookForWindows_8wekyb3d8bbwe!Microsoft.OutlookforWindows")) return true;
            return Programmas.StartDoel(Programmas.DoelMet("OutlookForWindows"));
        }

        private const string NieuwId = @"Microsoft.OutlookForWindows_8wekyb3d8bbwe!Microsoft.OutlookforWindows";

        /// <summary>
        /// Overload without a preference for classic; the open-Outlook command uses it.
        /// </summary>
        private static string OpenOutlook(Vraag v, bool agenda) { return OpenOutlook(v, agenda, false); }

        /// <summary>
        /// Chooses between classic and new Outlook and returns the reply text; agenda=true opens
        /// classic straight on the calendar and only gives a keyboard hint for the new one, and
        /// classicGraag makes classic count as requested.
        /// </summary>
        private static string OpenOutlook(Vraag v, bool agenda, bool classicGraag)
        {
            string classic = ClassicPad();
            bool nieuwe = NieuweIsEr();
            // Words in the sentence that ask explicitly for the new or the classic version.
            bool gevraagdNieuwe = v.Bevat("nieuwe", "nieuw", "new");
            bool gevraagdClassic = classicGraag || v.Bevat("classic", "klassiek", "klassieke", "oude", "old");

            // Neither version was found: try a program target named Outlook, then the default mail
            // program through a mailto: launch, and otherwise say that Outlook is missing.
            if (classic == null && !nieuwe)
            {
                string d = Programmas.DoelMet("Outlook");
                if (d != null && Programmas.StartDoel(d)) return Engels.T("Ik open Outlook.", "Opening Outlook.");
                Mail.Programma mp = Mail.Standaard();
                // Mail program names starting with "geen" or "no " are not launched.
                if (!mp.Naam.StartsWith("geen") && !mp.Naam.StartsWith("no ") && Hulpjes.Start("mailto:"))
                    return Engels.T("Ik kan Outlook niet vinden op deze computer. Ik open je mailprogramma: " + mp.Naam + ".", "I can't find Outlook on this computer. Opening your mail program: " + mp.Naam + ".");
                return Engels.T("Ik kan Outlook niet vinden op deze computer.", "I can't find Outlook on this computer.");
            }

            // Welke bedoelt hij? "Nieuwe outlook" gaat altijd voor, daarna "classic". Anders de classic
            // als die het standaard mailprogramma is, en verder de nieuwe als die er is.
            bool classicStandaard = classic != null && Mail.Standaard().Classic;
            // Example: with both installed and the sentence "open outlook", javraagNieuwe is false
            // when classic is the default mail program, so classic opens; if classic is not the
            // default, it is true and the new one opens. "nieuwe outlook" makes it true even when
            // the new app is absent, which the next line turns into an explanation.
            bool javraagNieuwe = gevraagdNieuwe || (!gevraagdClassic && !classicStandaard && nieuwe);
            // The chosen version is missing, so the reply names the other one, which can be
            // present.
            if (javraagNieuwe && !nieuwe) return Engels.T("De nieuwe Outlook staat niet op deze computer. Zeg open outlook classic.", "The new Outlook isn't on this computer. Say open outlook classic.");
            if (!javraagNieuwe && classic == null) return Engels.T("Outlook classic staat niet op deze computer. Zeg open de nieuwe outlook.", "Outlook classic isn't on this computer. Say open the new outlook.");

            if (javraagNieuwe)
            {
                if (!StartNieuwe()) return Engels.T("Het lukte niet om de nieuwe Outlook te openen.", "Couldn't open the new Outlook.");
                // The hint about classic is only added when classic exists and the user did not
                // explicitly ask for the new version.
                string extra = classic != null && !gevraagdNieuwe ? Engels.T(" Wil je Outlook classic? Zeg open outlook classic.", " Want Outlook classic? Say open outlook classic.") : "";
                return (agenda ? Engels.T("Ik open de nieuwe Outlook. Druk op Ctrl en 2, dan ga je naar de agenda.", "Opening the new Outlook. Press Ctrl and 2 to go to the calendar.") : Engels.T("Ik open de nieuwe Outlook.", "Opening the new Outlook.")) + extra;
            }

            // The /select outlook:calendar switch makes classic Outlook start on the calendar
            // folder.
            if (!Hulpjes.Start(classic, agenda ? "/select outlook:calendar" : ""))
                return Engels.T("Het lukte niet om Outlook classic te openen.", "Couldn't open Outlook classic.");
            return agenda ? Engels.T("Ik open de agenda in Outlook classic.", "Opening the calendar in Outlook classic.") : Engels.T("Ik open Outlook classic.", "Opening Outlook classic.");
        }

        /// <summary>
        /// Registers commands P16 to P26. Voeg entries match on word lists built with Functies.W,
        /// while Speciaal entries take a number and a matcher delegate that decides whether a
        /// sentence belongs to the command before the handler runs.
        /// </summary>
        public static void Registreer()
        {
            Functies.Voeg("P16", Groep, "Outlook openen (classic of nieuw)", "open outlook, open outlook classic, open de nieuwe outlook",
                Functies.W("outlook", "outlook classic", "klassieke outlook", "oude outlook", "nieuwe outlook", "outlook openen", "open outlook"),
                delegate (Vraag v)
                {
                    return Antwoord.Nu(delegate
                    {
                        return OpenOutlook(v, false);
                    });
                });

            Functies.Voeg("P17", Groep, "Agenda openen", "open mijn agenda, open google agenda, open mijn eigen agenda",
                Functies.W("agenda openen", "open agenda", "open mijn agenda", "open de agenda", "outlook agenda", "kalender openen", "open de kalender", "agenda+outlook", "open google agenda", "google agenda openen", "open mijn eigen agenda"),
                delegate (Vraag v)
                {
                    return Antwoord.Nu(delegate
                    {

                        // Genoemd returns the key of a calendar named in the sentence, such as
                        // "google" or "eigen", or null.
                        string wie = Agendas.Genoemd(v.Ruw);
                        // Google Calendar is opened in the browser without checking whether it is
                        // linked.
                        if (wie == "google") { Hulpjes.Open("https://calendar.google.com"); return Engels.T("Ik open Google Agenda in je browser.", "Opening Google Calendar in your browser."); }
                        // For the own calendar, or when no Outlook is installed, the coming seven
                        // days are read out instead of opening a program.
                        if (wie == "eigen" || (ClassicPad() == null && !NieuweIsEr()))
                            return LeesPeriode(DateTime.Today, DateTime.Today.AddDays(7), Engels.T("de komende week", "in the coming week"), true);
                        // Classic is preferred unless the sentence says new, because only classic
                        // can open directly on the calendar.
                        if (!v.Bevat("nieuwe", "nieuw", "new") && ClassicPad() != null) return OpenOutlook(v, true, true);
                        return OpenOutlook(v, true);

                    });
                });

            // P18 reads appointments; LeesTreffer decides whether a sentence is a read request.
            Functies.Speciaal("P18", Groep, "Wat staat er in mijn agenda", "wat staat er morgen in mijn agenda, haal mijn afspraken voor morgen uit mijn agenda, wat moet ik vrijdag doen, agenda deze week", 14,
                delegate (Vraag v) { return LeesTreffer(v); },
                AgendaLezen);

            // P19 matches whenever MaakTreffer is non-null, including the empty string for a bare
            // "afspraak maken", which AfspraakMaken then answers with a question.
            Functies.Speciaal("P19", Groep, "Afspraak in de agenda zetten", "zet in mijn agenda: tandarts morgen om 10 uur, maak een afspraak in mijn google agenda: kapper vrijdag om 3 uur", 16,
                delegate (Vraag v) { return MaakTreffer(v) != null; },
                AfspraakMaken);

            Functies.Voeg("P20", Groep, "Wat is mijn volgende afspraak", "wat is mijn volgende afspraak",
                Functies.W("volgende afspraak", "eerstvolgende afspraak", "volgende afspraken", "wanneer is mijn volgende afspraak", "next appointment"),
                delegate (Vraag v) { return Antwoord.Nu(delegate { return VolgendeAfspraak(); }); });

            // Besides a delete sentence, a bare number also matches while a delete choice is
            // pending, so the user's pick reaches AfspraakWeg.
            Functies.Speciaal("P21", Groep, "Afspraak verwijderen", "verwijder de afspraak tandarts, zeg de afspraak met de kapper af, verwijder mijn afspraak van morgen om 10 uur", 15,
                delegate (Vraag v) { return WegTreffer(v) != null || WachtOpKeuze(v, "weg"); },
                AfspraakWeg);

            // Same pattern as P21: a move sentence, or a number while a move choice is pending.
            Functies.Speciaal("P22", Groep, "Afspraak verplaatsen", "verplaats de afspraak tandarts naar vrijdag om 11 uur, verzet de kapper naar dinsdag", 15,
                delegate (Vraag v) { return VerplaatsTreffer(v) != null || WachtOpKeuze(v, "verplaats"); },
                AfspraakVerplaatsen);

            // Same pattern for renaming or changing the place.
            Functies.Speciaal("P23", Groep, "Afspraak wijzigen (naam of plek)", "verander de naam van de afspraak tandarts in kaakchirurg, verander de plek van de afspraak kapper in Haren", 15,
                delegate (Vraag v) { return WijzigTreffer(v) != null || WachtOpKeuze(v, "wijzig"); },
                AfspraakWijzigen);

            // P24 answers when an appointment is, through WanneerTreffer.
            Functies.Speciaal("P24", Groep, "Wanneer is mijn afspraak", "wanneer is mijn afspraak bij de tandarts, wanneer moet ik naar de kapper", 15,
                delegate (Vraag v) { return WanneerTreffer(v) != null; },
                AfspraakWanneer);

            // Links or unlinks Google Calendar. Without a client id ending in the Google OAuth
            // client suffix, the linking window is shown over the active form instead, and a null
            // result from it gives the refusal text.
            Functies.Voeg("P25", Groep, "Google Agenda koppelen", "koppel google agenda, ontkoppel google agenda",
                Functies.W("koppel google agenda", "google agenda koppelen", "koppel mijn google agenda", "google+agenda+koppel", "google+kalender+koppel", "ontkoppel google agenda", "google agenda ontkoppelen", "link google calendar", "unlink google calendar"),
                delegate (Vraag v)
                {
                    return Antwoord.Nu(delegate
                    {

                        if (v.Bevat("ontkoppel", "unlink")) { GoogleAgenda.Ontkoppel(); return Engels.T("Google Agenda is ontkoppeld.", "Google Calendar has been unlinked."); }
                        if (GoogleAgenda.ClientId.Length == 0 || !GoogleAgenda.ClientId.EndsWith(".apps.googleusercontent.com", StringComparison.OrdinalIgnoreCase))
                            return Agendas.KoppelVenster(Form.ActiveForm) ?? Engels.T("Oké, ik koppel niets.", "OK, I won't link anything.");
                        return GoogleAgenda.Koppel();

                    });
                });

            // Reports the calendars in use or sets the default calendar for new appointments,
            // through WelkeAgendas.
            Functies.Voeg("P26", Groep, "Welke agenda's gebruik je", "welke agenda's gebruik je, zet nieuwe afspraken voortaan in google agenda",
                Functies.W("welke agenda", "welke agendas", "standaard agenda", "standaardagenda", "nieuwe afspraken+voortaan", "nieuwe afspraken+altijd", "nieuwe afspraken+standaard", "agenda+voortaan", "which calendar", "default calendar"),
                delegate (Vraag v)
                {
                    return Antwoord.Nu(delegate
                    {

                        return WelkeAgendas(v);

                    });
                });
        }

        //---------------------------------------------------------------- weergave

        private static readonly string[] MaandenNl = { "januari", "februari", "maart", "april", "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december" };
        /// <summary>
        /// Month names indexed 0 to 11 in both languages; Maand matches by position, so the two
        /// arrays must stay in the same order.
        /// </summary>
        private static readonly string[] MaandenEn = { "january", "february", "march", "april", "may", "june", "july", "august", "september", "october", "november", "december" };
        /// <summary>
        /// Day names start at Sunday so that an index equals the (int) value of DayOfWeek, which
        /// LeesMoment relies on.
        /// </summary>
        private static readonly string[] DagenNl = { "zondag", "maandag", "dinsdag", "woensdag", "donderdag", "vrijdag", "zaterdag" };
        private static readonly string[] DagenEn = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };
        /// <summary>
        /// Culture for Dutch date text; a new nl-NL CultureInfo is created on every read.
        /// </summary>
        private static CultureInfo Cultuur { get { return Engels.Aan ? Engels.EN : new CultureInfo("nl-NL"); } }

        /// <summary>
        /// Builds a one-line description of an appointment. Example in Dutch: a non-all-day
        /// "tandarts" from 10:00 to 11:00 in Haren tomorrow, with metDag, gives "morgen van 10:00
        /// tot 11:00: tandarts, in Haren". The source in brackets is only added when more than one
        /// calendar is active.
        /// </summary>
        private static string Beschrijf(Afspraak a, bool metDag)
        {
            string onderwerp = string.IsNullOrEmpty(a.Onderwerp) ? Engels.T("een afspraak zonder naam", "an appointment without a name") : a.Onderwerp;
            string plek = string.IsNullOrEmpty(a.Plek) ? "" : Engels.T(", in ", ", at ") + a.Plek;
            string bron = Agendas.MeerDanEen && a.Bron != null ? " (" + (a.Bron.Sleutel == "eigen" ? Engels.T("eigen agenda", "own calendar") : a.Bron.Naam) + ")" : "";
            string dag = metDag ? DagTekst(a.Start) + " " : "";
            if (a.HeleDag) return dag + Engels.T("de hele dag: ", "all day: ") + onderwerp + plek + bron;
            // English uses a 12-hour clock with AM/PM, Dutch a 24-hour clock.
            string tijd = Engels.Aan
                ? a.Start.ToString("h:mm tt", Engels.EN) + " to " + a.Eind.ToString("h:mm tt", Engels.EN)
                : a.Start.ToString("HH:mm") + " tot " + a.Eind.ToString("HH:mm");
            return dag + Engels.T("van ", "from ") + tijd + ": " + onderwerp + plek + bron;
        }

        /// <summary>
        /// Names a day relative to today by the difference in whole dates (0 today, 1 tomorrow, -1
        /// yesterday); any other day becomes the weekday name, day number and month name in the
        /// current language.
        /// </summary>
        private static string DagTekst(DateTime d)
        {
            int n = (d.Date - DateTime.Today).Days;
            if (n == 0) return Engels.T("vandaag", "today");
            if (n == 1) return Engels.T("morgen", "tomorrow");
            if (n == -1) return Engels.T("gisteren", "yesterday");
            return Engels.Aan ? d.ToString("dddd, MMMM d", Engels.EN) : d.ToString("dddd d MMMM", Cultuur);
        }

        // Dezelfde afspraak uit twee agenda's (zelfde begin en naam) maar één keer
        private static List<Afspraak> ZonderDubbele(List<Afspraak> lijst)
        {
            // The first appointment for each key is kept and the input order is preserved.
            List<Afspraak> uit = new List<Afspraak>();
            HashSet<string> gezien = new HashSet<string>();
            foreach (Afspraak a in lijst)
                if (gezien.Add(a.Start.ToString("s") + "|" + Hulpjes.Normaliseer(a.Onderwerp))) uit.Add(a);
            return uit;
        }

        /// <summary>
        /// Joins the errors collected from the calendar sources into a note on a new line; returns
        /// "" when there are none, so callers can always append it.
        /// </summary>
        private static string Fouten(List<string> fouten)
        {
            if (fouten.Count == 0) return "";
            return "\r\n" + Engels.T("Let op: ", "Note: ") + string.Join(" ", fouten.ToArray());
        }

        // ---------------------------------------------------------------- lezen

        // "wat staat er vandaag in mijn agenda" en zo. Alleen als het duidelijk over de agenda gaat,
        // en niet als een andere afspraak-opdracht het al herkent.
        private static bool LeesTreffer(Vraag v)
        {
            // Defers to every other appointment matcher first, so a sentence such as "verplaats de
            // afspraak tandarts naar morgen" is never read out as a calendar query.
            if (MaakTreffer(v) != null || WegTreffer(v) != null || VerplaatsTreffer(v) != null || WijzigTreffer(v) != null || WanneerTreffer(v) != null) return false;
            string t = v.T;
            // Sentences about other topics, linking, the next appointment or calendar choice
            // belong to other commands.
            if (Hulpjes.Bevat(t, new string[] { "weer", "nieuws", "radio", "televisie", "wikipedia", "koppel", "volgende afspraak", "eerstvolgende", "gebruik", "welke agenda", "which calendar" })) return false;
            // A command verb anywhere means the user wants to change something rather than read.
            if (Regex.IsMatch(t, @"\b(?:open|openen|zet|maak|plan|voeg|verwijder|wis|annuleer|schrap|verplaats|verzet|wijzig|verander|standaard|voortaan)\b")) return false;
            // Three direct read forms: a "wat staat er … morgen" style question, "agenda van
            // vrijdag" style phrases, and "lees/vertel mijn agenda".
            if (Regex.IsMatch(t, @"(?:wat|welke afspraken)\s+(?:staat|staan|heb|moet)\s+(?:er\s+)?(?:ik\s+)?.*(?:agenda|afspra|vandaag|morgen|overmorgen|week|maandag|dinsdag|woensdag|donderdag|vrijdag|zaterdag|zondag)")
                || Regex.IsMatch(t, @"^(?:mijn\s+)?(?:agenda|afspraken)\s+(?:van\s+|voor\s+)?(?:vandaag|morgen|overmorgen|deze week|volgende week|maandag|dinsdag|woensdag|donderdag|vrijdag|zaterdag|zondag|op\s+.+)$")
                || Regex.IsMatch(t, @"^(?:lees|vertel)\s+(?:mij\s+)?(?:mijn\s+|de\s+)?agenda"))
                return true;
            // Fallback: a calendar word together with a question opener at the start counts as a
            // read request.
            bool overAgenda = Regex.IsMatch(t, @"\b" + AgendaWoord + @"\b");
            bool vraag = Regex.IsMatch(t, @"^(?:wat|welke|wanneer|heb|hebben|ben|haal|pak|check|controleer|bekijk|kijk|lees|vertel|geef|noem|toon|laat|zeg|staat|staan|is|zijn|mijn|de|m n|agenda|afspraken|planning|kan je|kun je|wil je|what|which|do i|have i|read|check|show|tell|get|any)\b");
            if (overAgenda && vraag) return true;
            // Last fallback: a day or period word plus an opener such as "wat moet ik" or "heb
            // ik", as in "wat moet ik vrijdag doen".
            return Regex.IsMatch(t, @"\b" + TijdWoord + @"\b")
                && Regex.IsMatch(t, @"^(?:wat moet ik|wat doe ik|wat ga ik|ben ik|heb ik|wat staat er|what do i have|am i free|do i have)\b");
        }

        /// <summary>
        /// Picks the period to read from the sentence, checked in order: next week, weekend, this
        /// or the coming week, this month, a specific day, or else today. "volgende week" has to be
        /// tested before the plain "week" branch, which would otherwise catch it.
        /// </summary>
        private static Antwoord AgendaLezen(Vraag v)
        {
            DateTime van = DateTime.Today, tot = DateTime.Today.AddDays(1);
            string wanneer = Engels.T("vandaag", "today");
            bool alleenVandaag = true;
            string en = v.Engels;
            if (v.Bevat("volgende week") || en.Contains("next week"))
            {
                // Days until the next Monday: on a Wednesday (3) this is (1 - 3 + 7) % 7 = 5. On a
                // Monday the result is 0 and becomes 7, so "next week" never means the current
                // week.
                int totMaandag = (1 - (int)DateTime.Today.DayOfWeek + 7) % 7;
                if (totMaandag == 0) totMaandag = 7;
                van = DateTime.Today.AddDays(totMaandag);
                tot = van.AddDays(7);
                wanneer = Engels.T("volgende week", "next week");
                alleenVandaag = false;
            }
            else if (v.Bevat("weekend") || en.Contains("weekend"))
            {
                // Days until Saturday: on a Thursday (4) this is (6 - 4 + 7) % 7 = 2, giving
                // Saturday and Sunday. On a Saturday it is 0, so today and tomorrow; on a Sunday
                // only today is read.
                int totZaterdag = (6 - (int)DateTime.Today.DayOfWeek + 7) % 7;
                bool zondag = DateTime.Today.DayOfWeek == DayOfWeek.Sunday;
                van = zondag ? DateTime.Today : DateTime.Today.AddDays(totZaterdag);
                tot = zondag ? van.AddDays(1) : van.AddDays(2);
                wanneer = Engels.T("dit weekend", "this weekend");
                alleenVandaag = false;
            }
            else if (v.Bevat("komende dagen", "komende week", "de hele week", "deze week", "week") || en.Contains("this week") || en.Contains("coming days"))
            {
                bool komende = v.Bevat("komende");
                // "deze week" runs up to and including Sunday: on a Wednesday totZondag is 4 and
                // tot is today + 5, the start of Monday. On a Sunday it is 0, so only today. With
                // "komende" the range is always seven days.
                int totZondag = (7 - (int)DateTime.Today.DayOfWeek) % 7;
                van = DateTime.Today;
                tot = komende ? DateTime.Today.AddDays(7) : DateTime.Today.AddDays(totZondag + 1);
                wanneer = komende ? Engels.T("de komende week", "in the coming week") : Engels.T("deze week", "this week");
                alleenVandaag = false;
            }
            else if (v.Bevat("deze maand", "komende maand") || en.Contains("this month"))
            {
                van = DateTime.Today;
                // "this month" is read as the next 31 days rather than the calendar month.
                tot = DateTime.Today.AddDays(31);
                wanneer = Engels.T("de komende maand", "in the coming month");
                alleenVandaag = false;
            }
            else
            {
                DateTime dag; TimeSpan uur, eind, duur; string rest;
                // A specific day only counts when LeesMoment found a date; a time alone leaves the
                // default of today.
                if (LeesMoment(v.Ruw, out dag, out uur, out eind, out duur, out rest) && dag != DateTime.MinValue)
                {
                    van = dag;
                    tot = dag.AddDays(1);
                    wanneer = DagTekst(dag);
                    alleenVandaag = false;
                }
            }
            return Antwoord.Nu(delegate
            {
                // The day name is shown per appointment only when the range spans more than one
                // day.
                string antw = LeesPeriode(van, tot, wanneer, (tot - van).TotalDays > 1);
                // When nothing is on today, the next appointment is added; both checks compare
                // against the opening words of LeesPeriode and VolgendeAfspraak, so those texts
                // must stay in step with these prefixes.
                if (alleenVandaag && antw.StartsWith(Engels.T("Je hebt vandaag geen", "You have no appointments today")))
                {
                    string volgende = VolgendeAfspraak();
                    if (volgende.StartsWith(Engels.T("Je volgende", "Your next"))) antw = antw + " " + volgende;
                }
                return antw;
            });
        }

        /// <summary>
        /// Reads all active calendars for [van, tot), removes duplicates found in several
        /// calendars, and lists each appointment on its own line after a count sentence, with any
        /// source errors appended at the end.
        /// </summary>
        private static string LeesPeriode(DateTime van, DateTime tot, string wanneer, bool metDag)
        {
            List<string> fouten = new List<string>();
            List<Afspraak> lijst = ZonderDubbele(Agendas.Lees(van, tot, fouten));
            if (lijst.Count == 0) return Engels.T("Je hebt " + wanneer + " geen afspraken.", "You have no appointments " + wanneer + ".") + Fouten(fouten);
            StringBuilder sb = new StringBuilder();
            sb.Append(lijst.Count == 1
                ? Engels.T("Je hebt " + wanneer + " 1 afspraak:", "You have 1 appointment " + wanneer + ":")
                : Engels.T("Je hebt " + wanneer + " " + lijst.Count + " afspraken:", "You have " + lijst.Count + " appointments " + wanneer + ":"));
            foreach (Afspraak a in lijst) sb.Append("\r\n- ").Append(Beschrijf(a, metDag));
            sb.Append(Fouten(fouten));
            return sb.ToString();
        }

        /// <summary>
        /// Reads from now to 90 days ahead and returns the first appointment, in the order
        /// Agendas.Lees gives, that starts now or later or is all-day; an all-day appointment
        /// counts because its start at midnight is already past.
        /// </summary>
        private static string VolgendeAfspraak()
        {
            List<string> fouten = new List<string>();
            foreach (Afspraak a in Agendas.Lees(DateTime.Now, DateTime.Today.AddDays(90), fouten))
                if (a.Start >= DateTime.Now || a.HeleDag)
                    return Engels.T("Je volgende afspraak is ", "Your next appointment is ") + Beschrijf(a, true) + "." + Fouten(fouten);
            return Engels.T("Je hebt de komende 90 dagen geen afspraken.", "You have no appointments in the next 90 days.") + Fouten(fouten);
        }

        /// <summary>
        /// If a calendar is named together with a word such as "voortaan" or "standaard", it is
        /// stored as the "standaardagenda" setting after checking that Google is linked or classic
        /// Outlook is present. Otherwise the active calendars and the current default are listed,
        /// with a linking hint when Google is not linked.
        /// </summary>
        private static string WelkeAgendas(Vraag v)
        {
            string wie = Agendas.Genoemd(v.Ruw);
            if (wie != null && Regex.IsMatch(v.T, @"\b(?:standaard|voortaan|altijd|gebruik|default|always|from now on)\b"))
            {
                if (wie == "google" && !GoogleAgenda.Gekoppeld) return Engels.T("Google Agenda is nog niet gekoppeld. Zeg eerst koppel google agenda.", "Google Calendar isn't linked yet. First say link google calendar.");
                if (wie == "outlook" && !Agendas.Outlook.Aanwezig) return Engels.T("Outlook classic staat niet op deze computer.", "Outlook classic isn't on this computer.");
                Hulpjes.ZetInstelling("standaardagenda", wie);
                return Engels.T("Goed. Nieuwe afspraken zet ik voortaan in " + NaamVan(wie) + ".", "OK. From now on I'll put new appointments in " + NaamVan(wie) + ".");
            }
            StringBuilder sb = new StringBuilder(Engels.T("Ik lees je afspraken uit: ", "I read your appointments from: "));
            List<string> namen = new List<string>();
            foreach (AgendaBron b in Agendas.Actief()) namen.Add(b.Naam);
            sb.Append(string.Join(Engels.T(" en ", " and "), namen.ToArray())).Append(". ");
            sb.Append(Engels.T("Nieuwe afspraken zet ik in " + NaamVan(Agendas.StandaardSleutel) + ".", "I put new appointments in " + NaamVan(Agendas.StandaardSleutel) + "."));
            if (!GoogleAgenda.Gekoppeld) sb.Append(Engels.T(" Google Agenda koppelen? Zeg koppel google agenda.", " Want to link Google Calendar? Say link google calendar."));
            return sb.ToString();
        }

        // Haalt vulwoorden als "mijn", "de" en "afspraak" voor- en achteraan weg, tot er niets meer af kan.
        private static string ZonderVulwoorden(string s)
        {
            s = Hulpjes.Normaliseer(s);
            // Filler words in normalised form, so they contain no apostrophe; "an?" matches both
            // "a" and "an".
            string w = @"(?:mijn|m n|de|het|een|afspraak|afspraken|van|voor|op|om|met|bij|naar|in|uit|agenda|kalender|google|outlook|eigen|maatje|alle|weg|the|my|an?|appointment|with|at|on|for|calendar|from)";
            string vorig;
            do
            {
                vorig = s;
                // Each pass removes at most one filler word at the start and one at the end.
                // Example: "mijn afspraak bij de tandarts" loses "mijn", "afspraak", "bij" and
                // "de" over four passes, and the fifth pass leaves "tandarts" unchanged, which
                // ends the loop.
                s = Regex.Replace(s, "^" + w + "\\s+|\\s+" + w + "$|^" + w + "$", "").Trim();
            } while (s != vorig);
            return s;
        }

        // Haalt "datum tijd" (en een eind- of duurtijd) uit een zinnetje. Gebruikt voor: afspraak maken,
        // agenda lezen, zoeken en verplaatsen. In "rest" blijft wat over, de naam dus.
        private static bool LeesMoment(string zin, out DateTime dag, out TimeSpan tijd, out TimeSpan eind, out TimeSpan duur, out string rest)
        {
            // One negative second marks "not given" because TimeSpan.Zero is a valid midnight
            // time; callers compare against the same value. Padding with spaces lets every pattern
            // require whitespace before a match and look ahead for whitespace after it.
            TimeSpan geen = TimeSpan.FromSeconds(-1);
            dag = DateTime.MinValue; tijd = geen; eind = geen; duur = geen;
            string w = " " + zin + " ";
            RegexOptions o = RegexOptions.IgnoreCase;
            Match m;
            // Duration, in the forms "duurt 2 uur", "for 30 minutes" or "1,5 uur lang"; only whole
            // numbers or halves are accepted. "1,5 uur" becomes 1.5 hours, and a unit starting
            // with m gives minutes. Each part that is recognised is replaced by a space so later
            // patterns and the remaining name no longer see it.
            if ((m = Regex.Match(w, @"\s(?:duurt|duur|for)\s+(\d+(?:[.,]5)?)\s*(uur|uren|hours?|minuten|minutes?|min)\b", o)).Success
                || (m = Regex.Match(w, @"\s(\d+(?:[.,]5)?)\s*(uur|uren|hours?|minuten|minutes?|min)\s+(?:lang|long)\b", o)).Success)
            {
                double n = double.Parse(m.Groups[1].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                duur = m.Groups[2].Value.ToLowerInvariant().StartsWith("m") ? TimeSpan.FromMinutes(n) : TimeSpan.FromHours(n);
                w = w.Remove(m.Index, m.Length).Insert(m.Index, " ");
            }

            // Eerst uur en minuut: daar mag een "."-getal tussen zitten ("11.00")
            string A = @"(\d{1,2})(?:[:.](\d{2}))?\s*(uur|u|am|pm|a\.m\.|p\.m\.)?";
            // A time range: groups 1 to 3 are the start and 4 to 6 the end. The start falls back
            // to the end's suffix, so "from 2 to 4 pm" makes both times afternoon.
            if ((m = Regex.Match(w, @"\s(?:van|from|between)\s+" + A + @"\s*(?:tot|to|until|till|-|and)\s*" + A + @"(?=\s)", o)).Success)
            {
                tijd = Tijd(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value.Length > 0 ? m.Groups[3].Value : m.Groups[6].Value, w);
                eind = Tijd(m.Groups[4].Value, m.Groups[5].Value, m.Groups[6].Value, w);
                // An end that is not after the start and is before noon moves 12 hours: "from 10
                // am to 9" gives 10:00 and 09:00, so the end becomes 21:00.
                if (eind <= tijd && eind.Hours < 12) eind = eind.Add(TimeSpan.FromHours(12)); // "van 3 tot 4": zelfde dagdeel
                w = w.Remove(m.Index, m.Length).Insert(m.Index, " ");
            }
            else
            {
                // Dutch half-hour forms count back from the named hour: "half 3" is Tijd("3"),
                // which gives 15:00, minus 30 minutes, so 14:30. "kwart over 10" gives 10:15 and
                // "kwart voor 12" gives 11:45; a result below zero wraps to the previous evening.
                if ((m = Regex.Match(w, @"\s(?:(?:om|at|@)\s+)?(half|kwart\s+over|kwart\s+voor)\s+(\d{1,2})(?:\s*uur)?(?=\s)", o)).Success)
                {
                    TimeSpan uurAlleen = Tijd(m.Groups[2].Value, "", "", w);
                    string modus = m.Groups[1].Value.ToLowerInvariant();
                    int terug = modus == "half" ? -30 : (modus.EndsWith("over") ? 15 : -15);
                    tijd = uurAlleen.Add(TimeSpan.FromMinutes(terug));
                    if (tijd < TimeSpan.Zero) tijd = tijd.Add(TimeSpan.FromHours(24));
                    w = w.Remove(m.Index, m.Length).Insert(m.Index, " ");
                }
                else if ((m = Regex.Match(w, @"\s(?:om|at|@)\s+" + A + @"(?=\s)", o)).Success)
                {
                    tijd = Tijd(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, w);
                    w = w.Remove(m.Index, m.Length).Insert(m.Index, " ");
                }
                // A separate end time, such as "om 10 tot 12", is only looked for when there was
                // no range.
                if ((m = Regex.Match(w, @"\s(?:tot|until|till)\s+" + A + @"(?=\s)", o)).Success)
                {
                    eind = Tijd(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, w);
                    w = w.Remove(m.Index, m.Length).Insert(m.Index, " ");
                }
            }
            // Part-of-day phrases are removed only after the times are parsed, because Tijd reads
            // them from the sentence to choose morning or afternoon.
            w = Regex.Replace(w, @"\s(?:['’]s\s+(?:ochtends|morgens|middags|avonds|nachts)|in the morning|in the afternoon|in the evening)(?=\s)", " ", o);

            DateTime vandaag = DateTime.Today;
            // The longer form is tested first because "the day after tomorrow" also contains "
            // tomorrow"; the leading \s keeps "overmorgen" and "vanmorgen" from matching "morgen".
            if ((m = Regex.Match(w, @"\s(?:overmorgen|the day after tomorrow)(?=\s)", o)).Success) dag = vandaag.AddDays(2);
            else if ((m = Regex.Match(w, @"\s(?:morgen|tomorrow)(?=\s)", o)).Success) dag = vandaag.AddDays(1);
            else if ((m = Regex.Match(w, @"\s(?:vandaag|vanavond|vanmiddag|vanochtend|vanmorgen|today|tonight|this afternoon|this evening|this morning)(?=\s)", o)).Success) dag = vandaag;
            else
            {
                string dagen = string.Join("|", DagenNl) + "|" + string.Join("|", DagenEn);
                // Weekday, optionally preceded by "op"/"on" and a qualifier such as "volgende",
                // "next week" or "deze".
                if ((m = Regex.Match(w, @"\s(?:op\s+|on\s+)?(?:(volgende\s+week|next\s+week|volgende|next|aanstaande|komende|deze|this)\s+)?(" + dagen + @")(?=\s)", o)).Success)
                {
                    string onderdag = m.Groups[2].Value.ToLowerInvariant();
                    // Indexes are Sunday-first, so they equal DayOfWeek values.
                    int idx = Array.IndexOf(DagenNl, onderdag);
                    if (idx < 0) idx = Array.IndexOf(DagenEn, onderdag);
                    if (m.Groups[1].Value.ToLowerInvariant().Contains("week"))
                    {
                        // "volgende week": de dag in de week die op maandag begint
                        int aanmaandag = (1 - (int)vandaag.DayOfWeek + 7) % 7;
                        if (aanmaandag == 0) aanmaandag = 7;
                        DateTime volgendeMaandag = vandaag.AddDays(aanmaandag);
                        // (idx + 6) % 7 turns a Sunday-first index into an offset from Monday
                        // (Monday 0, Sunday 6). On a Friday, "volgende week dinsdag" gives next
                        // Monday in 3 days plus 1, so 4 days from today.
                        dag = volgendeMaandag.AddDays((idx + 6) % 7);
                    }
                    else
                    {
                        // A plain weekday is the next one after today; naming today's weekday
                        // gives the same day a week later. "deze" and "this" also end up here.
                        int over = (idx - (int)vandaag.DayOfWeek + 7) % 7;
                        if (over == 0) over = 7;
                        dag = vandaag.AddDays(over);
                    }
                }
                else
                {
                    m = null;
                    // Day-before-month form, such as "12 maart" or "3rd may" with an optional
                    // year; the first candidate whose word Maand recognises is used, so ordinary
                    // words after a number are skipped.
                    foreach (Match maand in Regex.Matches(w, @"\s(?:op\s+|on\s+)?(\d{1,2})(?:e|ste|de|st|nd|rd|th)?\s+([a-z]{3,9})\.?(?:\s+(\d{4}))?(?=\s)", o))
                        if (Maand(maand.Groups[2].Value) > 0) { m = maand; break; }
                    if (m != null)
                    {
                        dag = Datum(int.Parse(m.Groups[1].Value), Maand(m.Groups[2].Value), m.Groups[3].Value);
                    }
                    else
                    {
                        // Month-before-day form, such as "march 12" or "mar. 12, " plus a year.
                        // The word must be a full month name, or an abbreviation followed by a
                        // dot.
                        foreach (Match maand in Regex.Matches(w, @"\s(?:on\s+)?([a-z]{3,9})(\.)?\s+(\d{1,2})(?:st|nd|rd|th)?(?:,?\s+(\d{4}))?(?=\s)", o))
                        {
                            string woord = maand.Groups[1].Value.ToLowerInvariant();
                            bool bekend = Array.IndexOf(MaandenNl, woord) >= 0 || Array.IndexOf(MaandenEn, woord) >= 0;
                            if (Maand(woord) > 0 && (bekend || maand.Groups[2].Success)) { m = maand; break; }
                        }
                        if (m != null)
                        {
                            dag = Datum(int.Parse(m.Groups[3].Value), Maand(m.Groups[1].Value), m.Groups[4].Value);
                        }
                        else
                        {
                            // Numeric day-month or month-day with "-" or "/" and an optional year.
                            m = Regex.Match(w, @"\s(?:op\s+|on\s+)?(\d{1,2})[-/](\d{1,2})(?:[-/](\d{2,4}))?(?=\s)", o);
                            if (m.Success)
                            {
                                // 7/11 is in Nederland 7 november; in de Verenigde Staten 11 juli
                                int een = int.Parse(m.Groups[1].Value), twee = int.Parse(m.Groups[2].Value);
                                // The order follows the current Windows culture: a short date
                                // pattern that starts with M means month first.
                                bool maandEerst = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.StartsWith("M");
                                dag = maandEerst ? Datum(twee, een, m.Groups[3].Value) : Datum(een, twee, m.Groups[3].Value);
                            }
                        }
                    }
                }
            }
            // Only a matched date is removed from the sentence; m can also be null here when no
            // date form matched.
            if (m != null && m.Success && dag != DateTime.MinValue)
                w = w.Remove(m.Index, m.Length).Insert(m.Index, " ");

            // What is left after removal, with spaces collapsed and separators trimmed, is the
            // name of the appointment.
            rest = Regex.Replace(w, @"\s+", " ").Trim().Trim(':', ',', '.', '-').Trim();
            // Succeeds when a day or a time was found; a duration alone is not enough.
            return dag != DateTime.MinValue || tijd != geen;
        }

        /// <summary>
        /// Builds a date; a 4-digit year is used as is and a 2-digit year gets 2000 added. Without
        /// a year, a date already past becomes next year. An impossible date, such as day 31 in
        /// month 2, makes the constructor throw and returns DateTime.MinValue, which callers treat
        /// as no day.
        /// </summary>
        private static DateTime Datum(int d, int maand, string jaar)
        {
            int jr = DateTime.Today.Year;
            if (jaar.Length == 4) jr = int.Parse(jaar);
            else if (jaar.Length == 2) jr = 2000 + int.Parse(jaar);
            try { DateTime d2 = new DateTime(jr, maand, d); return jaar.Length == 0 && d2 < DateTime.Today ? d2.AddYears(1) : d2; }
            catch { return DateTime.MinValue; }
        }

        /// <summary>
        /// Converts hour, minute and suffix into a time of day, using the whole sentence to tell
        /// morning from afternoon. "3 pm" gives 15:00 and "12 am" gives 00:00. Without am/pm, an
        /// afternoon or evening word makes any hour below 12 afternoon, and otherwise hours 1 to 6
        /// become 13 to 18 unless a morning word appears: "om 3" gives 15:00 and "om 3 's nachts"
        /// gives 03:00.
        /// </summary>
        private static TimeSpan Tijd(string uur, string minuut, string ampm, string zin)
        {
            int h = int.Parse(uur);
            int min = minuut.Length > 0 ? int.Parse(minuut) : 0;
            string ap = ampm.ToLowerInvariant().Replace(".", "");
            if (ap == "pm" && h < 12) h += 12;
            else if (ap == "am" && h == 12) h = 0;
            else if (ap != "am")
            {
                bool middag = Regex.IsMatch(zin, @"['’]s\s+middags|['’]s\s+avonds|vanavond|vanmiddag|afternoon|evening|tonight", RegexOptions.IgnoreCase);
                bool ochtend = Regex.IsMatch(zin, @"['’]s\s+(?:ochtends|morgens|nachts)|vanochtend|vanmorgen|morning", RegexOptions.IgnoreCase);
                bool zonderAmPm = ap.Length == 0 || ap == "uur" || ap == "u";
                if (h < 12 && (middag || (!ochtend && zonderAmPm && h >= 1 && h <= 6))) h += 12;
            }
            // Out-of-range input such as "om 25" or "10:75" is clamped rather than rejected.
            if (h > 23) h = 23;
            if (min > 59) min = 59;
            return new TimeSpan(h, min, 0);
        }

        // ---------------------------------------------------------------- maken

        // Haalt de naam eruit uit "zet in mijn agenda: tandarts morgen om 10 uur" en zo.
        // Het moment zelf wordt door LeesMoment eruit gehaald, dat mag tot het eind van de zin staan.
        private static string MaakTreffer(Vraag v)
        {
            // Returns the part after the create command (name plus moment), "" when only a create
            // verb was said, or null when the sentence is not a create request.
            RegexOptions o = RegexOptions.IgnoreCase;
            string z = v.Ruw;
            // Sentences about defaults, such as "zet nieuwe afspraken voortaan in google agenda",
            // belong to WelkeAgendas.
            if (Regex.IsMatch(z, @"\b(?:voortaan|standaard|from now on|default)\b|\bnieuwe afspraken\b", o)) return null;
            // Tried in turn: "zet in mijn agenda: …", "in de agenda zetten: …", "maak een afspraak
            // …", "nieuwe afspraak …", "add to my calendar …" and "schedule an appointment …";
            // group 1 is always the remainder.
            Match m = Regex.Match(z, @"^\s*(?:zet|schrijf|noteer|plaats|voeg)\s+(?:in|aan)\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?(?:\s+toe)?\s*[:,]?\s*(.+?)\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*in\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?\s+(?:zetten|schrijven|noteren)\s*[:,]?\s*(.+?)\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(?:maak|plan|zet|boek)\s+(?:een\s+|nog\s+een\s+)?(?:nieuwe\s+)?afspraak(?:\s+in\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?)?(?:\s+(?:in|aan))?\s*[:,]?\s*(.+?)\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(?:nieuwe\s+afspraak|afspraak\s+(?:maken|toevoegen|inplannen|plannen)|voeg\s+(?:een\s+)?afspraak\s+toe|plan\s+in)\s*(?:in\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?)?\s*[:,]?\s*(.+?)\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(?:add|put)\s+(?:to|in)\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?\s*[:,]?\s*(.+?)\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(?:make|schedule|create)\s+(?:an?\s+)?(?:new\s+)?appointment\s*[:,]?\s*(.+?)\s*$", o);
            if (m.Success)
            {
                string restMaak = m.Groups[1].Value;
                // A remainder that is only a verb, as in "afspraak maken", gives "", which still
                // counts as a match and makes AfspraakMaken ask what to add.
                return Regex.IsMatch(restMaak, @"^(?:maken|zetten|toevoegen)$", o) ? "" : restMaak;
            }
            // Form with the calendar at the end, "zet tandarts morgen in mijn agenda"; a remainder
            // starting with "afspraak" is rejected here.
            m = Regex.Match(z, @"^\s*(?:zet|schrijf|noteer|plaats|plan|voeg|add|put)\s+(.+?)\s+(?:in|aan|to)\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?(?:\s+toe)?\s*[.!]?\s*$", o);
            if (m.Success && !Regex.IsMatch(m.Groups[1].Value, @"^(?:de\s+|mijn\s+)?afspraak\s+", o)) return m.Groups[1].Value;
            m = Regex.Match(z, @"^\s*ik\s+(?:heb|moet)\s+(.+?\bafspraak\b.+?)\s*[.!]?\s*$", o);
            DateTime mDag; TimeSpan mT, mE, mD; string mRest;
            // "ik heb morgen een afspraak bij de tandarts" counts only as a statement without a
            // question mark and only when it contains a date or time.
            if (m.Success && !Regex.IsMatch(z, @"\?\s*$") && LeesMoment(m.Groups[1].Value, out mDag, out mT, out mE, out mD, out mRest)) return m.Groups[1].Value;
            return null;
        }

        /// <summary>
        /// Turns the create sentence into an appointment: parse the moment, clean the name, split
        /// off a place, then ask for confirmation and create it in each target calendar.
        /// </summary>
        private static Antwoord AfspraakMaken(Vraag v)
        {
            string naam = MaakTreffer(v);
            // A calendar named in the sentence wins over the stored default.
            string wie = Agendas.Genoemd(v.Ruw) ?? Agendas.StandaardSleutel;

            DateTime gevonden; TimeSpan uur, einde, duur; string rest;
            // Phrases such as "in mijn google agenda" are removed from the middle so they do not
            // stay in the name.
            string schoon = Regex.Replace(naam, @"\s+(?:in|aan|to)\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?\b", " ", RegexOptions.IgnoreCase);
            LeesMoment(schoon, out gevonden, out uur, out einde, out duur, out rest);

            // "een afspraak met de tandarts" hoort bij "zet in mijn agenda: ..."
            rest = Regex.Replace(rest, @"^(?:een\s+|de\s+|an?\s+|the\s+)?(?:afspraak\s+(?:met|bij|voor)\s+|afspraak\s+|appointment\s+(?:with|at|for)\s+)", "", RegexOptions.IgnoreCase).Trim();
            rest = Regex.Replace(rest, @"\s+(?:een\s+)?afspraak$", "", RegexOptions.IgnoreCase).Trim();
            // Example: "een afspraak bij de tandarts" loses "een afspraak bij " on the first
            // replace and "de " here, leaving "tandarts".
            rest = Regex.Replace(rest, @"^(?:(?:bij|met|voor|naar)\s+)?(?:de|het|een)\s+(?=\S)", "", RegexOptions.IgnoreCase).Trim();
            rest = Regex.Replace(rest, @"^(?:bij|naar)\s+(?=\S)", "", RegexOptions.IgnoreCase).Trim();
            // "hoofdoperatie om 10 uur in Groningen": de plek eruit halen
            string plek = "";
            // The place is a trailing "in", "at" or "op de/het" followed by capitalised words. The
            // match is case-sensitive, so "in Groningen" is split off and "in de stad" is not;
            // Index > 0 keeps a name in front.
            Match plekMatch = Regex.Match(rest, @"\s+(?:in|at|op\s+de|op\s+het)\s+([A-Z][\w'-]*(?:\s+[A-Z0-9][\w'-]*)*)$");
            if (plekMatch.Success && plekMatch.Index > 0) { plek = plekMatch.Groups[1].Value; rest = rest.Substring(0, plekMatch.Index).Trim(); }
            if (rest.Length > 0) rest = char.ToUpper(rest[0]) + rest.Substring(1);
            if (rest.Length == 0) return Antwoord.Info(Engels.T("Wat moet er in de agenda? Zeg bijvoorbeeld: zet in mijn agenda: tandarts morgen om 10 uur.", "What should go in the calendar? For example: add to my calendar: dentist tomorrow at 10 am."));

            TimeSpan geen = TimeSpan.FromSeconds(-1);
            // With neither a day nor a time, the user is asked when, with the cleaned name in the
            // example.
            if (gevonden == DateTime.MinValue && uur == geen)
                return Antwoord.Info(Engels.T("Wanneer is " + rest + "? Zeg bijvoorbeeld: zet in mijn agenda: " + rest + " morgen om 10 uur.", "When is " + rest + "? For example: add to my calendar: " + rest + " tomorrow at 10 am."));

            bool dagGegeven = gevonden != DateTime.MinValue;
            // A time without a day means today, and a time already past today moves to tomorrow:
            // at 14:00, "om 10 uur" gives tomorrow 10:00. An explicitly given day is never
            // shifted.
            if (gevonden == DateTime.MinValue) gevonden = DateTime.Today;
            bool heleDag = uur == geen;
            DateTime startDt = heleDag ? gevonden : gevonden.Add(uur);
            if (!heleDag && startDt < DateTime.Now && !dagGegeven) startDt = startDt.AddDays(1);
            // Een eindtijd of duur telt alleen bij een afspraak met tijdstip; een hele-dagafspraak duurt één dag.
            DateTime eindeDt = heleDag ? startDt.AddDays(1) : einde != geen ? startDt.Date.Add(einde) : duur != geen ? startDt.Add(duur) : startDt.AddHours(1);
            // An end not after the start falls back to one hour: "om 22 uur tot 1" reads the end
            // as 13:00, which becomes 23:00.
            if (eindeDt <= startDt) eindeDt = startDt.AddHours(1);

            // Unless the target is all calendars, every target must be ready before the question
            // is asked; for "alle", unready ones are only reported after the attempt.
            List<AgendaBron> doelen = Agendas.Doel(wie);
            foreach (AgendaBron b in doelen)
            {
                string reden;
                if (wie != "alle" && !b.Klaar(out reden)) return Antwoord.Info(reden);
            }

            string waarheen = wie == "alle" ? Engels.T("al je agenda's", "all your calendars") : NaamVan(wie);
            string wanneer = heleDag ? DagTekst(startDt) + Engels.T(", de hele dag", ", all day") : DagTekst(startDt) + Engels.T(" van " + startDt.ToString("HH:mm") + " tot " + eindeDt.ToString("HH:mm"), " from " + startDt.ToString("h:mm tt", Engels.EN) + " to " + eindeDt.ToString("h:mm tt", Engels.EN));
            string waarbij = plek.Length > 0 ? Engels.T(", in " + plek, ", at " + plek) : "";
            Afspraak nieuw = new Afspraak { Onderwerp = rest, Plek = plek, Start = startDt, Eind = eindeDt, HeleDag = heleDag };
            string titel = rest;
            string herinner = heleDag ? Engels.T(" Je krijgt de dag ervoor om 12 uur een herinnering.", " You'll get a reminder at noon the day before.") : Engels.T(" Je krijgt 15 minuten van tevoren een herinnering.", " You'll get a reminder 15 minutes before.");
            // The delegate runs after confirmation and puts a separate copy into each target, so
            // one failing calendar does not stop the others; the copies that were created are
            // collected for the undo.
            return Antwoord.Belangrijk(Engels.T("Ik zet in " + waarheen + ": " + rest + ", " + wanneer + waarbij + ".", "I'll add to " + waarheen + ": " + rest + ", " + wanneer + waarbij + ".") + herinner, delegate
            {
                List<Afspraak> gemaakt = new List<Afspraak>();
                List<string> fouten = new List<string>();
                foreach (AgendaBron b in doelen)
                {
                    Afspraak kopie = new Afspraak { Onderwerp = nieuw.Onderwerp, Plek = nieuw.Plek, Start = nieuw.Start, Eind = nieuw.Eind, HeleDag = nieuw.HeleDag };
                    try
                    {
                        string anders;
                        if (!b.Klaar(out anders)) { fouten.Add(anders); continue; }
                        b.Maak(kopie); gemaakt.Add(kopie);
                    }
                    catch (Exception ex) { fouten.Add(Engels.T("Het lukte niet in " + b.Naam + ".", "It didn't work in " + b.Naam + ".") + (ex is InvalidOperationException ? " " + ex.Message : "")); }
                }
                if (gemaakt.Count == 0) return Engels.T("Het lukte niet om de afspraak in je agenda te zetten.", "Couldn't add the appointment to your calendar.") + Fouten(fouten);
                // The undo removes each created copy through its own source.
                Hulpjes.Onthoud(delegate { foreach (Afspraak a in gemaakt) try { a.Bron.Weg(a); } catch { } });
                return Engels.T("Klaar! " + titel + " staat in " + waarheen + ".", "Done! " + titel + " is in " + waarheen + ".") + Fouten(fouten);
            });
        }

        /// <summary>
        /// Display name of a calendar key; an unknown key is returned unchanged.
        /// </summary>
        private static string NaamVan(string sleutel)
        {
            if (sleutel == "alle") return Engels.T("al je agenda's", "all your calendars");
            AgendaBron b = Agendas.Bron(sleutel);
            return b != null ? b.Naam : sleutel;
        }

        // Maandnummer (1 tot en met 12) bij een (afgekorte) maandnaam, anders 0
        private static int Maand(string w)
        {
            // A full name or a prefix of at least 3 letters matches, in Dutch or English, checked
            // month by month from January: "okt" gives 10, "jun" gives 6 and "mrt" gives 0.
            w = w.ToLowerInvariant();
            for (int i = 0; i < 12; i++)
                if (MaandenNl[i] == w || MaandenEn[i] == w || (w.Length >= 3 && (MaandenNl[i].StartsWith(w) || MaandenEn[i].StartsWith(w)))) return i + 1;
            return 0;
        }

        // ---------------------------------------------------------------- kiezen

        private static List<Afspraak> gevondenAfspraken;
        // Welke bewerking zal gebeuren en op welke afspraak, terwijl je op de keuze wacht
        private static string wachtActie;
        /// <summary>
        /// Extra data for the pending action: [new moment] for a move, [what, value] for a change,
        /// null for a delete.
        /// </summary>
        private static string[] wachtData;
        /// <summary>
        /// When the choice list was shown; WachtOpKeuze rejects answers after five minutes.
        /// </summary>
        private static DateTime wachtTijd;

        private static bool WachtOpKeuze(Vraag v, string actie)
        {
            // A pending choice applies only for the same action, within five minutes, and when the
            // whole sentence is a number, optionally after "nummer".
            return gevondenAfspraken != null && wachtActie == actie && (DateTime.Now - wachtTijd).TotalMinutes < 5 && Regex.IsMatch(v.T, @"^(?:nummer\s+)?\d+$");
        }

        // Zoekt afspraken op naam en/of moment: alle woorden van de naam (zonder vulwoorden) moeten
        // in het onderwerp of de plek staan. Zonder dag kijkt hij een half jaar vooruit.
        private static List<Afspraak> ZoekAfspraken(string naam, List<string> fouten, out bool iets)
        {
            DateTime dag; TimeSpan tijd, eind, duur; string rest;
            TimeSpan geen = TimeSpan.FromSeconds(-1);
            bool moment = LeesMoment(naam, out dag, out tijd, out eind, out duur, out rest);
            // Without a moment, the whole input is used as the name.
            if (!moment) rest = naam;
            string woorden = ZonderVulwoorden(rest);
            iets = woorden.Length > 0 || moment;
            if (!iets) return new List<Afspraak>();
            DateTime van = DateTime.Today, tot = DateTime.Today.AddDays(180);
            if (moment && dag != DateTime.MinValue) { van = dag; tot = dag.AddDays(1); }
            string[] delen = woorden.Length > 0 ? woorden.Split(' ') : new string[0];
            List<Afspraak> gevonden = new List<Afspraak>();
            foreach (Afspraak a in Agendas.Lees(van, tot, fouten))
            {
                if (tijd != geen && !a.HeleDag && a.Start.TimeOfDay != tijd) continue;
                // Every filler-free word must occur somewhere in the normalised subject plus
                // place, in any order.
                string tekst = Hulpjes.Normaliseer(a.Onderwerp + " " + a.Plek);
                bool alles = true;
                foreach (string deel in delen)
                    if (!tekst.Contains(deel)) { alles = false; break; }
                if (alles) gevonden.Add(a);
                // At most 9 hits are kept, so every choice is a single-digit number.
                if (gevonden.Count >= 9) break;
            }
            return gevonden;
        }

        /// <summary>
        /// Stores the candidates and pending action for WachtOpKeuze and Gekozen, and lists them
        /// with numbers starting at 1.
        /// </summary>
        private static Antwoord Kies(List<Afspraak> gevonden, string naam, string actie, string[] nieuw)
        {
            gevondenAfspraken = gevonden; wachtActie = actie; wachtData = nieuw; wachtTijd = DateTime.Now;
            StringBuilder sb = new StringBuilder(Engels.T("Ik vond meer afspraken met " + naam + ". Welke bedoel je? Typ het nummer.", "I found several appointments with " + naam + ". Which one do you mean? Type the number."));
            for (int i = 0; i < gevonden.Count; i++) sb.Append("\r\n").Append(i + 1).Append(". ").Append(Beschrijf(gevonden[i], true));
            return Antwoord.Info(sb.ToString());
        }

        // Zoekt de bedoelde afspraak; bij meer dan een vraagt hij welke, bij precies een gaat hij verder
        private static Antwoord Vind(string naam, string actie, string[] nieuw, Func<Afspraak, Antwoord> verder)
        {
            List<string> fouten = new List<string>();
            bool iets;
            // Passes the outcome on: a request for clearer input, a not-found message, a numbered
            // choice, or the action on the single hit through the callback.
            List<Afspraak> gevonden = ZoekAfspraken(naam, fouten, out iets);
            if (!iets) return Antwoord.Info(Engels.T("Welke afspraak bedoel je? Noem de naam, of de dag en de tijd. Bijvoorbeeld: de afspraak tandarts, of: mijn afspraak van morgen om 10 uur.", "Which appointment do you mean? Say its name, or the day and time. For example: the appointment dentist, or: my appointment tomorrow at 10 am."));
            string kort = ZonderVulwoorden(naam);
            // The shortened name is only used in messages when the input has no digits, so a
            // phrase like "morgen om 10" keeps its time.
            if (kort.Length > 0 && !Regex.IsMatch(naam, @"\d")) naam = kort;
            if (gevonden.Count == 0) return Antwoord.Info(Engels.T("Ik vind geen afspraak met " + naam + " in je agenda.", "I can't find an appointment with " + naam + " in your calendar.") + Fouten(fouten));
            if (gevonden.Count > 1) return Kies(gevonden, naam, actie, nieuw);
            return verder(gevonden[0]);
        }

        // Haalt de gekozen afspraak weer op uit wat je eerder voorstelde
        private static Afspraak Gekozen(Vraag v, out Antwoord fout)
        {
            fout = null;
            // v.Getal is the number the user typed; an out-of-range value keeps the list so the
            // user can try again.
            if (v.Getal < 1 || v.Getal > gevondenAfspraken.Count)
            {
                fout = Antwoord.Info(Engels.T("Typ een nummer van 1 tot en met " + gevondenAfspraken.Count + ".", "Type a number from 1 to " + gevondenAfspraken.Count + "."));
                return null;
            }
            Afspraak a = gevondenAfspraken[v.Getal - 1];
            // The list is cleared after a valid pick, so repeating the number does not act a
            // second time.
            gevondenAfspraken = null;
            return a;
        }

        // ---------------------------------------------------------------- verwijderen

        private static string WegTreffer(Vraag v)
        {
            RegexOptions o = RegexOptions.IgnoreCase;
            string z = v.Ruw;
            Match m = Regex.Match(z, @"^\s*(?:verwijder|wis|annuleer|schrap|cancel|delete|remove)\s+(?:de\s+|mijn\s+|the\s+|my\s+)?(?:afspraak|appointment)(?:\s+(.+?))?\s*[.!]?\s*$", o);
            if (m.Success) return m.Groups[1].Value.Trim();
            m = Regex.Match(z, @"^\s*(?:verwijder|wis|schrap|delete|remove)\s+(.+?)\s+(?:uit|from)\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?\s*[.!]?\s*$", o);
            if (m.Success) return m.Groups[1].Value.Trim();
            m = Regex.Match(z, @"^\s*zeg\s+(?:de\s+|mijn\s+)?(?:afspraak\s+)?(.+?)\s+af\s*[.!]?\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(?:gooi|zet|doe)\s+(?:de\s+|mijn\s+)?(?:afspraak\s+(.+?)|(.+?)\s*afspraak)\s+weg\s*[.!]?\s*$", o);
            // Only the "gooi/zet/doe … weg" pattern has a second group, used when the name comes
            // before "afspraak"; the "zeg … af" match uses group 1.
            if (m.Success && m.Groups.Count > 2 && m.Groups[2].Success) return m.Groups[2].Value.Trim();
            if (m.Success) return m.Groups[1].Value.Trim();
            // "haal ... weg" alleen als er "afspraak" in staat, anders grijpt het "haal het geluid weg"
            m = Regex.Match(z, @"^\s*haal\s+(.+?)\s+(weg|uit\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?(?:\s+weg)?)\s*[.!]?\s*$", o);
            if (m.Success)
            {
                string naam = m.Groups[1].Value.Trim();
                DateTime aDag; TimeSpan at, ae, ad; string restA;
                // Without a moment, the whole phrase is treated as the name.
                if (!LeesMoment(naam, out aDag, out at, out ae, out ad, out restA)) restA = naam;
                if (m.Groups[2].Value.Equals("weg", StringComparison.OrdinalIgnoreCase)
                    && !Regex.IsMatch(naam, @"\bafspraak\b", o)) return null;
                // A "haal … uit mijn agenda" request without "weg" needs real words in the name;
                // one ending in "weg" is accepted as is.
                if (m.Groups[2].Value.EndsWith("weg", StringComparison.OrdinalIgnoreCase) || ZonderVulwoorden(restA).Length > 0) return naam;
            }
            return null;
        }

        /// <summary>
        /// A bare number while a delete choice is pending picks from the stored list; any other
        /// sentence drops that list and starts a new search.
        /// </summary>
        private static Antwoord AfspraakWeg(Vraag v)
        {
            string naam = WegTreffer(v);
            if (naam == null && WachtOpKeuze(v, "weg"))
            {
                Antwoord fout;
                Afspraak a = Gekozen(v, out fout);
                return a != null ? WegVoorstel(a) : fout;
            }
            gevondenAfspraken = null;
            return Vind(naam ?? "", "weg", null, WegVoorstel);
        }

        private static Antwoord WegVoorstel(Afspraak a)
        {
            // For a repeating appointment the user is told that only this occurrence is removed.
            string msgHerhaalt = a.Herhaalt ? Engels.T(" Dit is een afspraak die terugkomt. Ik haal alleen deze keer weg.", " This is a repeating appointment. I'll only remove this one time.") : "";
            string datum = Beschrijf(a, true);
            return Antwoord.Belangrijk(Engels.T("Ik haal deze afspraak uit je agenda: " + datum + "." + msgHerhaalt, "I'll remove this appointment from your calendar: " + datum + "." + msgHerhaalt), delegate
            {
                try
                {
                    a.Bron.Weg(a);
                    // An undo that recreates the appointment is only registered for sources other
                    // than "outlook".
                    if (a.Bron.Sleutel != "outlook")
                        Hulpjes.Onthoud(delegate { try { a.Bron.Maak(a); } catch { } });
                    return Engels.T("Klaar! De afspraak is weg.", "Done! The appointment has been removed.");
                }
                catch { return Engels.T("Het lukte niet om de afspraak te verwijderen.", "Couldn't remove the appointment."); }
            });
        }

        // ---------------------------------------------------------------- verplaatsen

        // twee elementen: [afspraaknaam, nieuw moment]
        private static string[] VerplaatsTreffer(Vraag v)
        {
            RegexOptions o = RegexOptions.IgnoreCase;
            string z = v.Ruw;
            Match m = Regex.Match(z, @"^\s*(verplaats|verzet|verschuif|schuif|zet|wijzig|verander|move|reschedule)\s+(?:de\s+|mijn\s+|the\s+|my\s+)?(?:afspraak|appointment)\s+(.+?)\s+(?:naar|tot|op|to)\s+(.+?)\s*[.!]?\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(verplaats|verzet|verschuif|schuif|zet|wijzig|verander|move|reschedule)\s+(?:de\s+|mijn\s+)?(.+?)\s*afspraak\s+(?:naar|tot|op|to)\s+(.+?)\s*[.!]?\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(verzet|verschuif|reschedule)\s+(.+?)\s+(?:naar|tot|op|to)\s+(.+?)\s*[.!]?\s*$", o);
            if (!m.Success) return null;
            string nieuw = m.Groups[3].Value.Trim();
            DateTime g; TimeSpan u, en, du; string rest;
            if (!LeesMoment(nieuw, out g, out u, out en, out du, out rest))
            {
                // Zonder herkenbaar moment alleen bij een echt verplaatswoord, niet bij "zet", "wijzig" of "verander"
                if (!Regex.IsMatch(m.Groups[1].Value, @"^(?:verplaats|verzet|verschuif|schuif|move|reschedule)$", RegexOptions.IgnoreCase)) return null;
                return new string[] { m.Groups[2].Value.Trim(), nieuw };
            }
            return new string[] { m.Groups[2].Value.Trim(), nieuw };
        }

        /// <summary>
        /// A number while a move choice is pending applies the stored target moment to the chosen
        /// appointment; otherwise the list is dropped and a new search starts.
        /// </summary>
        private static Antwoord AfspraakVerplaatsen(Vraag v)
        {
            string[] dl = VerplaatsTreffer(v);
            if (dl == null && WachtOpKeuze(v, "verplaats"))
            {
                Antwoord fout;
                // The target is read before Gekozen clears the pending state.
                string naarW = wachtData[0];
                Afspraak a = Gekozen(v, out fout);
                return a != null ? VerplaatsVoorstel(a, naarW) : fout;
            }
            gevondenAfspraken = null;
            if (dl == null || dl[0].Length == 0) return Antwoord.Info(Engels.T("Welke afspraak, en naar wanneer? Zeg bijvoorbeeld: verplaats de afspraak tandarts naar vrijdag om 11 uur.", "Which appointment, and to when? For example: move the appointment dentist to friday at 11 am."));
            string naar = dl[1];
            return Vind(dl[0], "verplaats", new string[] { naar }, delegate (Afspraak a) { return VerplaatsVoorstel(a, naar); });
        }

        /// <summary>
        /// Whatever the target leaves out is kept from the old appointment. Example: Tuesday 10:00
        /// to 10:45 moved "naar vrijdag" becomes Friday 10:00 to 10:45; "naar 14 uur" keeps Tuesday
        /// and gives 14:00 to 14:45. An all-day appointment without a new time stays all-day with
        /// its old length.
        /// </summary>
        private static Antwoord VerplaatsVoorstel(Afspraak a, string naar)
        {
            DateTime dag; TimeSpan uur, einde, duur; string rest;
            if (!LeesMoment(naar, out dag, out uur, out einde, out duur, out rest)) return Antwoord.Info(Engels.T("Naar wanneer? Zeg bijvoorbeeld: verplaats de afspraak tandarts naar vrijdag om 11 uur.", "To when? For example: move the appointment dentist to friday at 11 am."));
            TimeSpan geen = TimeSpan.FromSeconds(-1);
            DateTime oudStart = a.Start, oudEind = a.Eind;
            bool oudHeleDag = a.HeleDag;
            TimeSpan lengte = oudEind - oudStart;
            // Een hele-dagafspraak met een tijdstip erbij wordt een echte afspraak, geen tijd op hele dag
            bool wordtTijd = a.HeleDag && uur != geen;
            DateTime nieuwStart = (dag == DateTime.MinValue ? oudStart.Date : dag) + (uur == geen ? oudStart.TimeOfDay : uur);
            // Zonder eind of duur houdt hij zijn oude lengte; een hele dag die een tijdstip krijgt duurt een uur
            DateTime nieuwEinde = einde != geen ? nieuwStart.Date.Add(einde) : (duur != geen ? nieuwStart.Add(duur) : (wordtTijd ? nieuwStart.AddHours(1) : nieuwStart.Add(lengte)));
            // The description is made before the change, so the confirmation shows the old moment.
            string datum = Beschrijf(a, true);

            string wanneer = a.HeleDag && !wordtTijd ? DagTekst(nieuwStart)
                : DagTekst(nieuwStart) + Engels.T(" om " + nieuwStart.ToString("HH:mm"), " at " + nieuwStart.ToString("h:mm tt", Engels.EN));
            // After confirmation, the new times are saved and an undo is registered that restores
            // start, end and the all-day flag and saves again.
            return Antwoord.Belangrijk(Engels.T("Ik verplaats " + datum + ", naar " + wanneer + ".", "I'll move " + datum + ", to " + wanneer + "."), delegate
            {
                try
                {
                    a.Start = nieuwStart; a.Eind = nieuwEinde;
                    if (wordtTijd) a.HeleDag = false;
                    a.Bron.Bewaar(a);
                    Hulpjes.Onthoud(delegate { try { a.Start = oudStart; a.Eind = oudEind; a.HeleDag = oudHeleDag; a.Bron.Bewaar(a); } catch { } });
                    return Engels.T("Klaar! De afspraak staat nu op " + wanneer + ".", "Done! The appointment is now " + wanneer + ".");
                }
                catch
                {
                    // Bewaren is mislukt: zet het terug, anders heeft hij het gevoel dat het gelukt is
                    a.Start = oudStart; a.Eind = oudEind; a.HeleDag = oudHeleDag;
                    return Engels.T("Het lukte niet om de afspraak te verplaatsen.", "Couldn't move the appointment.");
                }
            });
        }

        // ---------------------------------------------------------------- wijzigen

        // drie elementen: [afspraaknaam, "naam", "plek" of "?", nieuwe waarde]
        private static string[] WijzigTreffer(Vraag v)
        {
            // Tried in order: "verander de naam/plek van de afspraak X in Y", "hernoem de afspraak
            // X in Y", the English rename forms, and a plain "verander de afspraak X in Y" that
            // counts as a rename.
            RegexOptions o = RegexOptions.IgnoreCase;
            string z = v.Ruw;
            Match m = Regex.Match(z, @"^\s*(?:verander|wijzig|pas)\s+(?:de\s+)?(naam|titel|onderwerp|plek|plaats|locatie|adres)\s+(?:van\s+)?(?:de\s+|mijn\s+)?afspraak\s+(.+?)\s+(?:in|naar|aan\s+in)\s+(.+?)\s*[.!]?\s*$", o);
            if (m.Success)
            {
                // Plek, plaats, locatie and adres all mean the place; every other field word means
                // the name.
                string wat = Regex.IsMatch(m.Groups[1].Value, @"^(?:plek|plaats|locatie|adres)$", o) ? "plek" : "naam";
                return new string[] { m.Groups[2].Value.Trim(), wat, m.Groups[3].Value.Trim() };
            }
            m = Regex.Match(z, @"^\s*(?:hernoem|noem)\s+(?:de\s+|mijn\s+)?afspraak\s+(.+?)\s+(?:in|naar|voortaan)\s+(.+?)\s*[.!]?\s*$", o);
            if (m.Success) return new string[] { m.Groups[1].Value.Trim(), "naam", m.Groups[2].Value.Trim() };
            m = Regex.Match(z, @"^\s*(?:rename|change\s+the\s+name\s+of)\s+(?:the\s+|my\s+)?appointment\s+(.+?)\s+to\s+(.+?)\s*[.!]?\s*$", o);
            if (m.Success) return new string[] { m.Groups[1].Value.Trim(), "naam", m.Groups[2].Value.Trim() };
            m = Regex.Match(z, @"^\s*(?:verander|wijzig)\s+(?:de\s+|mijn\s+)?afspraak\s+(.+?)\s+(?:in|naar)\s+(.+?)\s*[.!]?\s*$", o);
            // overslaan bij het verplaatsen ("de afspraak tandarts naar vrijdag": geen naamwijziging)
            if (m.Success && VerplaatsTreffer(v) == null) return new string[] { m.Groups[1].Value.Trim(), "naam", m.Groups[2].Value.Trim() };
            // Zonder wat er moet veranderen: uitleggen wat kan
            m = Regex.Match(z, @"^\s*(?:verander|wijzig|bewerk|pas)\s+(?:de\s+|mijn\s+)?afspraak(?:\s+(.+?))?(?:\s+aan)?\s*[.!]?\s*$", o);
            // "?" marks a change request without a field or value; the name after "afspraak" is
            // captured if present.
            if (m.Success) return new string[] { m.Groups[1].Value.Trim(), "?", "" };
            m = Regex.Match(z, @"^\s*(?:change|edit)\s+(?:the\s+|my\s+)?appointment(?:\s+(.+?))?\s*[.!]?\s*$", o);
            if (m.Success) return new string[] { m.Groups[1].Value.Trim(), "?", "" };
            return null;
        }

        /// <summary>
        /// A number while a change choice is pending applies the stored field and value; otherwise
        /// a "?" request gets examples, and a real change searches for the appointment.
        /// </summary>
        private static Antwoord AfspraakWijzigen(Vraag v)
        {
            string[] dl = WijzigTreffer(v);
            if (dl == null && WachtOpKeuze(v, "wijzig"))
            {
                Antwoord fout;
                string[] aan = wachtData;
                Afspraak a = Gekozen(v, out fout);
                return a != null ? WijzigVoorstel(a, aan[0], aan[1]) : fout;
            }
            gevondenAfspraken = null;
            // The examples use the name the user gave, or a sample name when there was none.
            if (dl[1] == "?") return Antwoord.Info(Engels.T("Wat wil je veranderen aan de afspraak? Zeg bijvoorbeeld:\r\n- verplaats de afspraak " + (dl[0].Length > 0 ? dl[0] : "tandarts") + " naar vrijdag om 11 uur\r\n- verander de naam van de afspraak " + (dl[0].Length > 0 ? dl[0] : "tandarts") + " in kaakchirurg\r\n- verander de plek van de afspraak " + (dl[0].Length > 0 ? dl[0] : "tandarts") + " in Haren\r\n- verwijder de afspraak " + (dl[0].Length > 0 ? dl[0] : "tandarts"), "What do you want to change about the appointment? For example:\r\n- move the appointment " + (dl[0].Length > 0 ? dl[0] : "dentist") + " to friday at 11 am\r\n- rename the appointment " + (dl[0].Length > 0 ? dl[0] : "dentist") + " to surgeon\r\n- delete the appointment " + (dl[0].Length > 0 ? dl[0] : "dentist")));
            string wat = dl[1];
            string waarde = dl[2];
            return Vind(dl[0], "wijzig", new string[] { wat, waarde }, delegate (Afspraak a) { return WijzigVoorstel(a, wat, waarde); });
        }

        /// <summary>
        /// Asks to confirm changing the name or place; an empty value gets a question instead. A
        /// new name starts with a capital, a place is kept as typed, and the old values are kept
        /// for the undo and for restoring the object when saving fails.
        /// </summary>
        private static Antwoord WijzigVoorstel(Afspraak a, string wat, string waarde)
        {
            if (waarde.Length == 0) return Antwoord.Info(Engels.T("Wat moet het worden?", "What should it be?"));
            bool plek = wat == "plek";
            if (!plek && waarde.Length > 0) waarde = char.ToUpper(waarde[0]) + waarde.Substring(1);
            string oudOnderwerp = a.Onderwerp, oudPlek = a.Plek;
            string nieuw = waarde;
            string datum = Beschrijf(a, true);
            return Antwoord.Belangrijk(plek
                ? Engels.T("Ik zet bij " + datum + " de plek: " + nieuw + ".", "For " + datum + " I'll set the location: " + nieuw + ".")
                : Engels.T("Ik verander de naam van " + datum + " in: " + nieuw + ".", "I'll rename " + datum + " to: " + nieuw + "."), delegate
            {
                try
                {
                    if (plek) a.Plek = nieuw; else a.Onderwerp = nieuw;
                    a.Bron.Bewaar(a);
                    Hulpjes.Onthoud(delegate { try { a.Onderwerp = oudOnderwerp; a.Plek = oudPlek; a.Bron.Bewaar(a); } catch { } });
                    return Engels.T("Klaar! De afspraak is veranderd.", "Done! The appointment has been changed.");
                }
                catch { a.Onderwerp = oudOnderwerp; a.Plek = oudPlek; return Engels.T("Het lukte niet om de afspraak te veranderen.", "Couldn't change the appointment."); }
            });
        }

        // ---------------------------------------------------------------- wanneer

        // Vragen naar de volgende afspraak horen niet hier maar bij "wat is mijn volgende afspraak"
        private static string WanneerTreffer(Vraag v)
        {
            // Returns the name to look up, or null when the sentence is not a when-question.
            RegexOptions o = RegexOptions.IgnoreCase;
            string z = v.Ruw;
            if (Regex.IsMatch(z, @"\b(?:volgende|eerstvolgende|next)\b", o)) return null;
            // Forms such as "wanneer is mijn afspraak bij de tandarts", "wanneer moet ik naar de
            // kapper" and "wanneer is mijn tandartsafspraak".
            Match m = Regex.Match(z, @"^\s*(?:wanneer|hoe\s+laat|welke\s+dag|op\s+welke\s+dag|when)\s+(?:is|heb\s+ik|was|zit|staat|is)\s+(?:mijn|de|my|the)\s+(?:afspraak|appointment)\s+(?:met\s+|bij\s+|van\s+|voor\s+|with\s+|at\s+)?(.+?)\s*\??\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(?:wanneer|hoe\s+laat|welke\s+dag|when)\s+(?:moet|ga)\s+ik\s+(?:naar|bij|weer\s+naar)\s+(.+?)\s*\??\s*$", o);
            if (!m.Success) m = Regex.Match(z, @"^\s*(?:wanneer|hoe\s+laat|when)\s+(?:is|heb\s+ik)\s+(?:mijn\s+|de\s+)?(.+?)\s*afspraak\s*\??\s*$", o);
            if (!m.Success)
            {
                // "staat de tandarts in mijn agenda" form; a moment is removed first, and if only
                // general words such as "iets" or "week" remain, the sentence is left to the read
                // command.
                m = Regex.Match(z, @"^\s*(?:staat|heb\s+ik)\s+(.+?)\s+(?:al\s+)?in\s+(?:(?:mijn|de|m'n|alle|al\s+mijn|beide|my|the|all)\s+)?(?:(?:eigen|google|outlook|maatje|maatjes|own)[\s-]*)?(?:agenda|kalender|calendar)(?:'s|s)?\s*\??\s*$", o);
                DateTime sDag; TimeSpan sT, sE, sD; string sRest;
                // "heb ik morgen iets in mijn agenda" asks to read the agenda, not to look up a name.
                string sNaam = m.Success && LeesMoment(m.Groups[1].Value, out sDag, out sT, out sE, out sD, out sRest) ? sRest : m.Groups[1].Value;
                if (m.Success && Regex.IsMatch(ZonderVulwoorden(sNaam), @"^(?:(?:er|iets|wat|nog|een|afspraken|anything|something|deze|volgende|komende|week|weekend|dagen)\s*)*$", o)) return null;
            }
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        /// <summary>
        /// Searches up to 180 days ahead (or the named day), removes duplicates from several
        /// calendars, and answers with one description or a list of up to 9, with any source errors
        /// appended.
        /// </summary>
        private static Antwoord AfspraakWanneer(Vraag v)
        {
            string naam = WanneerTreffer(v);
            List<string> fouten = new List<string>();
            bool iets;
            List<Afspraak> gevonden = ZonderDubbele(ZoekAfspraken(naam, fouten, out iets));
            if (gevonden.Count == 0) return Antwoord.Info(Engels.T("Ik vind geen afspraak met " + naam + " in je agenda, in het komende half jaar.", "I can't find an appointment with " + naam + " in your calendar in the next six months.") + Fouten(fouten));
            StringBuilder sb = new StringBuilder();
            if (gevonden.Count == 1) sb.Append(Engels.T("Je afspraak is ", "Your appointment is ")).Append(Beschrijf(gevonden[0], true)).Append(".");
            else
            {
                sb.Append(Engels.T("Ik vond " + gevonden.Count + " afspraken met " + naam + ":", "I found " + gevonden.Count + " appointments with " + naam + ":"));
                foreach (Afspraak a in gevonden) sb.Append("\r\n- ").Append(Beschrijf(a, true));
            }
            sb.Append(Fouten(fouten));
            return Antwoord.Info(sb.ToString());
        }
    
    }
}
