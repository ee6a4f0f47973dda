/*
 * Registers the maintenance and repair commands of the Beheer group, each with an id, a title, an
 * example phrase, trigger words and a handler that turns the parsed request into an answer. Most
 * handlers go through Klus, which wraps one elevated shell command in an answer that first asks
 * the user. Once the user agrees, Klus runs the command in the background through
 * Hulpjes.AlsBeheerder and turns the returned BeheerUitkomst into a closing message. Some handlers
 * first read the current state (the wifi adapter name, the firewall profiles, the HiberbootEnabled
 * registry value) to choose a command, or to answer without asking. Verslag saves long command
 * output to a text file in Documents and quotes its last lines.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // Onderhouds- en herstelklussen. De computer bekijken en nakijken,
    // niet in Instellingen duiken en iets nieuws instellen.
    // Daarom gaan ze niet onder Instellingen hieronder.
    static class Beheer
    {
        /// <summary>
        /// Passed as the group of every command registered below, so all fifteen share one group.
        /// </summary>
        const string Groep = "Beheer";

        /// <summary>
        /// Only builds and hands over the handler delegates. No command runs here; each one runs
        /// later, with the parsed request v.
        /// </summary>
        public static void Registreer()
        {
            // WifiAanUit returns null when the request says neither on nor off, or both.
            Functies.Voeg("A01", Groep, "Wifi echt aan- of uitzetten", "wifi aan, wifi uit", Functies.W("wifi+aan", "wifi+uit"), v => WifiAanUit(v));

            // Internet herstellen. Opdrachten onder Beheer vragen om Beheerdersrechten.
            Functies.Voeg("A02", Groep, "Internetverbinding herstellen", "internet herstellen", Functies.W("internet+herstel", "netwerk+herstel", "internet+repar", "netwerk+repar", "internet+reset", "netwerk+reset"), v =>
                Klus(
                    "Ik herstel je internetverbinding. Je bent dan heel even offline.",
                    "Ik ben je internetverbinding aan het herstellen.",
                    "ipconfig /flushdns & ipconfig /release & ipconfig /renew",
                    u => "Klaar met herstellen. " + InternetFuncties.InternetTest(),
                    false));

            // The sfc output can be long, so Verslag saves all of it and quotes only the last
            // three lines.
            Functies.Voeg("A03", Groep, "Windows controleren en repareren", "windows controleren", Functies.W("windows+controle", "windows+controleer", "windows+repar", "kapotte bestanden", "systeembestanden", "sfc"), v =>
                Klus(
                    "Ik controleer of er kapotte Windows-bestanden zijn, en repareer ze. Dit duurt ongeveer 15 minuten. Je kunt gewoon verder werken.",
                    "Ik ben Windows aan het controleren. Ik waarschuw je als ik klaar ben.",
                    "sfc /scannow",
                    u => Verslag("Windows-controle", u, "De controle van Windows is klaar."),
                    false));

            // The script turns its outcome into exit codes: 1 when Checkpoint-Computer failed ($?
            // false), 3 when it succeeded but left a warning in $w. The closing lambda reads code
            // 3 as the once-a-day case, and any other non-success as a general failure.
            Functies.Voeg("A04", Groep, "Herstelpunt maken", "herstelpunt maken", Functies.W("herstelpunt"), v =>
                Klus(
                    "Ik maak een herstelpunt. Als er later iets misgaat, kun je de computer terugzetten naar nu.",
                    "Ik ben een herstelpunt aan het maken. Dat duurt een paar minuten.",
                    "powershell -NoProfile -ExecutionPolicy Bypass -Command \"Checkpoint-Computer -Description 'BeldeRel' -RestorePointType MODIFY_SETTINGS -WarningVariable w; if (-not $?) { exit 1 }; if ($w) { exit 3 }\"",
                    u => u.Gelukt
                        ? "Het herstelpunt is gemaakt."
                        : u.Code == 3
                            ? "Windows maakt maar één herstelpunt per dag. Er is vandaag al een gemaakt, dus ik heb geen nieuw herstelpunt gemaakt."
                            : "Het lukte niet om een herstelpunt te maken. Misschien staat Systeembeveiliging uit, of is er vandaag al een herstelpunt gemaakt. Windows maakt er maar een per dag.",
                    false));

            // Goes straight to Wereldklok.KlokGelijkZetten and does not pass through Klus in this
            // file.
            Functies.Voeg("A05", Groep, "Klok gelijkzetten met de atoomklok", "klok gelijkzetten", Functies.W("klok+synchron", "tijd+synchron", "klok gelijkzetten", "klok gelijk zetten", "tijd gelijkzetten", "tijd+internet", "zet de klok gelijk", "zet de tijd gelijk", "klok+atoomklok", "tijd+atoomklok", "zomertijd+automatisch", "wintertijd+automatisch", "tijd automatisch", "klok goed zetten", "klok goedzetten", "tijd goed zetten"), v => Wereldklok.KlokGelijkZetten());
            Functies.Voeg("A06", Groep, "Tijdelijke bestanden opruimen", "tijdelijke bestanden opruimen", Functies.W("tijdelijke bestanden+opruim", "tijdelijke bestanden+verwijder", "tijdelijke bestanden+wis", "temp+opruim", "rommel opruimen", "opruimen+rommel"), v => TijdelijkeBestanden(v));
            Functies.Voeg("A07", Groep, "Firewall bekijken of aanzetten", "firewall, firewall aan", Functies.W("firewall"), v => Firewall(v));

            // Uses a predicate instead of a word list: the command matches only when NaamTreffer
            // finds a name at the end of the sentence.
            Functies.Speciaal("A08", Groep, "Naam van de computer veranderen", "verander de computernaam in Jaap-PC", 6, v => NaamTreffer(v).Success, v => ComputerNaam(v));

            Functies.Voeg("A09", Groep, "Sluimerstand aan of uit", "sluimerstand aan, sluimerstand uit", Functies.W("sluimerstand", "hibernate", "winterslaap"), v => Sluimerstand(v));
            Functies.Voeg("A10", Groep, "Snel opstarten aan of uit", "snel opstarten uit", Functies.W("snel opstarten", "snelle opstart", "fast startup"), v => SnelOpstarten(v));

            // Asks first through Klus, like the other commands that do not pass true as the last
            // argument.
            Functies.Voeg("A11", Groep, "Nu zoeken naar updates", "zoek naar updates", Functies.W("update+zoek", "update+controleer", "update+nu", "update+install"), v =>
                Klus(
                    "Ik laat Windows nu zoeken naar updates.",
                    "Windows gaat zoeken naar updates. Ik open ook het scherm van Windows Update, zodat je kunt meekijken.",
                    "UsoClient StartInteractiveScan",
                    u =>
                    {
                        // Runs after the scan command has returned, and does not check u, so the
                        // Windows Update page opens whatever the outcome.
                        Hulpjes.Open("ms-settings:windowsupdate");
                        return "Windows is aan het zoeken naar updates. In het scherm van Windows Update zie je wat er gevonden wordt.";
                    },
                    false));

            // De printer loopt vast omdat er een printopdracht in de wachtrij
            // bleef hangen. De wachtrij leegmaken en de printservice opnieuw
            // starten lost dat meestal op.
            Functies.Voeg("A12", Groep, "Vastgelopen printer weer laten werken", "printer zit vast", Functies.W(
                "printer+vast", "printer+hangt", "printer+werkt niet", "printer+doet het niet",
                "printen+lukt niet", "printer+kapot", "printer+doet niks", "printer+doet niets",
                "printwachtrij", "afdrukwachtrij", "printer+wachtrij", "printopdracht"), v =>
                {
                    // Passes true for belangrijk, because the command deletes every waiting print
                    // job.
                    return Klus(
                        "Ik maak de wachtrij van de printer leeg, en start de printservice opnieuw. Dingen die nog moesten printen, moet je daarna opnieuw printen.",
                        "Ik ben de printer aan het herstellen.",
                        "net stop spooler /y & del /q /f \"%WINDIR%\\System32\\spool\\PRINTERS\\*\" & net start spooler",
                        u => u.Gelukt
                            ? "Klaar. De wachtrij is leeg en de printservice draait weer. Probeer nog eens te printen."
                            : "Het lukte niet helemaal om de printer te herstellen. Zet de printer even uit en weer aan, en probeer het nog eens.",
                        true);
                });

            // Controleert de hele harde schijf op fouten. Het duurt minuten,
            // dus je kunt gewoon verder werken.
            Functies.Voeg("A13", Groep, "Harde schijf controleren", "schijf controleren", Functies.W(
                "schijf+controle", "schijf+controleer", "schijf+fout", "chkdsk"), v =>
                {
                    // Keeps the drive letter and colon that chkdsk takes. For a system directory
                    // of C:\Windows\system32 the root is "C:\", and Substring(0, 2) gives "C:".
                    string schijf = Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 2);
                    return Klus(
                        "Ik controleer de harde schijf op fouten. Dit duurt een paar minuten. Je kunt gewoon verder werken.",
                        "Ik ben de harde schijf aan het controleren. Ik waarschuw je als ik klaar ben.",
                        "chkdsk " + schijf + " /scan",
                        u => Verslag("Schijfcontrole", u, u.Gelukt
                            ? "De schijfcontrole is klaar. Er zijn geen problemen gevonden."
                            : "De schijfcontrole is klaar, maar er is misschien iets gevonden."),
                        false);
                });

            // Snelle scan met Windows-beveiliging.
            Functies.Voeg("A14", Groep, "Nu op virussen scannen", "scan op virussen", Functies.W(
                "scan op virus", "scannen op virus", "scan de computer", "scan mijn computer",
                "virus+scan nu", "virusscan+nu", "virusscan+start", "snelle scan", "controleer+virus"), v =>
                {
                    // ScanType 1 is the quick scan named in the comment above this command.
                    return Klus(
                        "Ik laat Windows-beveiliging je computer snel scannen op virussen. Dit duurt een paar minuten.",
                        "De virusscan is bezig. Ik waarschuw je als hij klaar is.",
                        "\"%ProgramFiles%\\Windows Defender\\MpCmdRun.exe\" -Scan -ScanType 1",
                        u =>
                        {
                            // The code reads exit code 0 as a clean scan.
                            if (u.Code == 0) return "De virusscan is klaar. Er zijn geen virussen gevonden. Goed zo!";
                            // Code 2 is read as a find. Open returns an empty string, so appending
                            // it leaves the message as it is and opens Windows Security as a side
                            // effect.
                            if (u.Code == 2) return "De virusscan is klaar, en er is iets gevonden! Ik open Windows-beveiliging, zodat je kunt zien wat er gevonden is." + Open("windowsdefender:");
                            return "De virusscan kon niet goed draaien. Gebruik je misschien een ander virusprogramma? Dan scan je daarmee.";
                        },
                        false);
                });

            // Opent Systeemherstel. Je bestanden blijven, programma's niet.
            Functies.Voeg("A15", Groep, "Computer terugzetten naar een herstelpunt", "systeemherstel", Functies.W("systeemherstel", "terugzetten naar", "herstel naar eerder", "computer terugzetten"), v =>
                Antwoord.Belangrijk("Ik open Systeemherstel. Daar kun je de computer terugzetten naar een eerder herstelpunt. Je bestanden blijven bewaard, maar programma's die je daarna hebt geinstalleerd, gaan weg.", () => Hulpjes.Start("rstrui.exe")
                    ? "Systeemherstel is geopend. Windows vraagt misschien om toestemming. Volg daarna de stappen."
                    : "Het lukte niet om Systeemherstel te openen."));
        }

        // Een beheerdersklus die eerst om toestemming vraagt.
        // Als je geen toestemming geeft, raak je niets aan.
        // voorstel: wat ik voorstel (vragend)
        // start: wat er gebeurt, om te zeggen bij "Ja"
        // opdracht: wat er uitgevoerd wordt
        // klaar: hoe het wordt opgeschreven als het klaar is
        // belangrijk: vragen of het echt mag
        static Antwoord Klus(string voorstel, string start, string opdracht, System.Func<BeheerUitkomst, string> klaar, bool belangrijk)
        {
            // Runs only after the user says yes. The background work is started and the start text
            // comes back at once; the string that the background lambda returns is the later
            // message.
            System.Func<string> ja = delegate()
            {
                Hulpjes.InAchtergrond(() =>
                {
                    // Geweigerd is checked before Mislukt, so klaar only ever sees a command that
                    // was allowed and started.
                    BeheerUitkomst u = Hulpjes.AlsBeheerder(opdracht);
                    if (u.Geweigerd) return "Je hebt geen toestemming gegeven, dus ik heb niets veranderd.";
                    if (u.Mislukt) return "Het lukte niet om dit te starten.";
                    return klaar(u);
                });
                return start + " Windows vraagt zo om toestemming. Kies dan Ja.";
            };
            // belangrijk only picks the stronger confirmation; both paths run the same ja
            // delegate.
            return belangrijk ? Antwoord.Belangrijk(voorstel, ja) : Antwoord.EerstVragen(voorstel, ja);
        }

        // Opent een adres, en zegt niets.
        static string Open(string adres)
        {
            // Returns an empty string so the call can be appended to a message, as the virus scan
            // result does.
            Hulpjes.Open(adres);
            return "";
        }

        // Schrijft de uitvoer naar een bestand, en geeft een korte samenvatting.
        static string Verslag(string naam, BeheerUitkomst u, string begin)
        {
            // Taken before the file write, so the summary can still quote Windows if the write
            // fails.
            string einde = Hulpjes.LaatsteRegels(u.Uitvoer, 3);
            try
            {
                // Personal is the Documents folder. For naam "Windows-controle" the file is
                // "BeldeRel Windows-controle.txt", and WriteAllText replaces it on every run.
                string pad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeldeRel " + naam + ".txt");
                File.WriteAllText(pad, u.Uitvoer, Encoding.UTF8);
                return begin + (einde.Length > 0 ? " Windows zegt: " + einde : "") + " Het hele verslag staat in Documenten, in het bestand " + Path.GetFileName(pad) + ".";
            }
            catch
            {
                // Any failure to write gives the same summary, but without pointing to a file.
                return begin + (einde.Length > 0 ? " Windows zegt: " + einde : "");
            }
        }

        // De naam van de wifi-verbinding. Pak de eerste draadloze verbinding uit de lijst.
        // De naam zit rechts in de laatste kolom.
        static string WifiNaam()
        {
            // netsh prints its columns with two or more spaces between them, and the interface
            // name is the last column.
            string uitvoer;
            if (Hulpjes.Draai("netsh.exe", "interface show interface", out uitvoer))
            {
                foreach (string regel in uitvoer.Split('\n'))
                {
                    string r = regel.Trim();
                    string r2 = r.ToLowerInvariant();
                    // The keywords are checked on the whole lowercased line, so a match in any
                    // column counts, including Dutch and English names.
                    if (!r2.Contains("wi-fi") && !r2.Contains("wifi") && !r2.Contains("wlan") && !r2.Contains("draadloos") && !r2.Contains("wireless")) continue;
                    // For "Enabled   Connected   Dedicated   Wi-Fi" the split gives four parts,
                    // and the last one, "Wi-Fi", is returned. Lines with fewer than four parts,
                    // such as headers, are skipped.
                    string[] k = Regex.Split(r, @"\s{2,}");
                    if (k.Length >= 4) return k[k.Length - 1].Trim();
                }
            }
            // Fallback when netsh fails or finds no wireless line: the first adapter of type
            // Wireless80211. Errors from the adapter list are ignored.
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) return adapter.Name;
                }
            }
            catch { }
            // Used when neither source finds an adapter.
            return "Wi-Fi";
        }

        static Antwoord WifiAanUit(Vraag v)
        {
            bool aan = v.Aan, uit = v.Uit;
            // Also covers a request that says both on and off; returning null gives no answer from
            // this handler.
            if (aan == uit) return null;
            // Looked up before asking, so the name can go in quotes into the netsh command.
            string naam = WifiNaam();
            return Klus(
                aan ? "Ik zet de wifi aan." : "Ik zet de wifi uit. Dan heb je geen internet via wifi meer.",
                aan ? "Ik zet de wifi aan." : "Ik zet de wifi uit.",
                "netsh interface set interface name=\"" + naam + "\" admin=" + (aan ? "enabled" : "disabled"),
                u => u.Gelukt
                    ? aan
                        ? "De wifi staat weer aan. Het kan even duren voordat je verbinding hebt."
                        : "De wifi staat uit. Zeg wifi aan om hem weer aan te zetten."
                    : "Het lukte niet om de wifi " + (aan ? "aan" : "uit") + " te zetten.",
                false
            );
        }

        /// <summary>
        /// Does not use Klus, because it measures the free space before and after cleaning.
        /// </summary>
        static Antwoord TijdelijkeBestanden(Vraag v)
        {
            // The first free-space reading is made only after the user has agreed.
            return Antwoord.EerstVragen("Ik ruim tijdelijke bestanden op. Die heb je niet meer nodig. Bestanden die nog in gebruik zijn, laat ik staan.", () =>
            {
                // The root of the system drive, for example "C:\".
                string schijf = Path.GetPathRoot(Environment.SystemDirectory);
                long voor = 0;
                // If DriveInfo fails, voor stays 0.
                try { voor = new DriveInfo(schijf).AvailableFreeSpace; } catch { }

                // %TEMP% (de map van deze gebruiker) en C:\Windows\Temp.
                // Bestanden die nog in gebruik zijn, laat del overslaan.
                string opdracht = "del /f /s /q \"%TEMP%\\*\" & for /d %i in (\"%TEMP%\\*\") do (rd /s /q \"%i\") & del /f /s /q \"%WINDIR%\\Temp\\*\" & for /d %i in (\"%WINDIR%\\Temp\\*\") do (rd /s /q \"%i\")";
                // The parts are joined with &, so each one runs even when an earlier one fails. %i
                // has one percent sign because it runs as a command line, not as a batch file.
                Hulpjes.InAchtergrond(() =>
                {
                    BeheerUitkomst u = Hulpjes.AlsBeheerder(opdracht);
                    if (u.Geweigerd) return "Je hebt geen toestemming gegeven, dus ik heb niets opgeruimd.";
                    if (u.Mislukt) return "Het lukte niet om dit te starten.";
                    long na = 0;
                    try { na = new DriveInfo(schijf).AvailableFreeSpace; } catch { }
                    // Integer division by 1,048,576 bytes. For 5,000,000,000 bytes free before and
                    // 5,524,288,000 after, the gain is 524,288,000 bytes, which is 500 MB.
                    long ruimte = (na - voor) / (1024 * 1024);
                    // A gain under 1 MB truncates to 0, and a drop is negative; both give the
                    // short message.
                    if (ruimte <= 0) return "Klaar met opruimen. Er was niet veel op te ruimen.";
                    return string.Format("Klaar met opruimen! Er is {0} megabyte ruimte bijgekomen.", ruimte);
                });
                return "Ik ben tijdelijke bestanden aan het opruimen. Windows vraagt zo om toestemming. Kies dan Ja.";
            });
        }

        static Antwoord Firewall(Vraag v)
        {
            // De firewall uitzetten raden we nooit.
            if (v.Uit) return Antwoord.Info("De firewall zet ik liever niet uit. Hij beschermt je computer tegen aanvallen van buitenaf. Moet het echt? Dan kan dat in Windows-beveiliging. Typ virusscan om dat te openen.");
            string uitvoer;
            // Counts profiles by the state netsh prints for them.
            int aantalAan = 0, aantalUit = 0;
            if (Hulpjes.Draai("netsh.exe", "advfirewall show allprofiles state", out uitvoer))
            {
                foreach (string regel in uitvoer.Split('\n'))
                {
                    // A state line such as "State    ON" splits into exactly two parts; every
                    // other line is skipped.
                    string[] k = Regex.Split(regel.Trim(), @"\s{2,}");
                    if (k.Length != 2) continue;
                    // Accepts both English and Dutch state words.
                    string s = k[1].Trim().ToUpperInvariant();
                    if (s == "ON" || s == "AAN") aantalAan++;
                    else if (s == "OFF" || s == "UIT") aantalUit++;
                }
            }
            // Every profile found was on, and at least one was found.
            if (aantalUit == 0 && aantalAan > 0) return Antwoord.Info("De firewall staat aan. Je computer is goed beschermd.");
            // Nothing could be read and the user did not ask to turn it on, so the settings screen
            // is opened instead of changing anything.
            if (aantalUit == 0 && aantalAan == 0 && !v.Aan) return Functies.OpenScherm("windowsdefender:", "Ik kon niet zien of de firewall aanstaat. Ik open Windows-beveiliging, daar kun je het zien bij Firewall en netwerkbeveiliging.");
            // Reached when at least one profile is off, or when nothing was read but the user
            // asked for on.
            return Klus(
                "De firewall staat niet overal aan. Ik zet hem aan, zodat je computer beschermd is.",
                "Ik zet de firewall aan.",
                "netsh advfirewall set allprofiles state on",
                u => u.Gelukt ? "De firewall staat nu aan. Je computer is weer goed beschermd." : "Het lukte niet om de firewall aan te zetten.",
                false);
        }

        static Match NaamTreffer(Vraag v)
        {
            // Needs "computernaam" or "naam van de/mijn/deze computer", then as little text as
            // possible, then "in" or "naar", then a name of 1 to 15 letters, digits or hyphens at
            // the end of the sentence, with an optional . or !. "verander de computernaam in
            // Jaap-PC" gives group 1 "Jaap-PC".
            Match m = Regex.Match(v.Ruw, @"(?:computernaam|naam van (?:de|mijn|deze) computer)\b.*?\b(?:in|naar)\s+([A-Za-z0-9-]{1,15})\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            if (m.Success) return m;
            // Of: "noem de computer Jaap-PC".
            return Regex.Match(v.Ruw, @"noem\s+(?:de|mijn|deze)\s+computer\s+([A-Za-z0-9-]{1,15})\s*[.!]?\s*$", RegexOptions.IgnoreCase);
        }

        static Antwoord ComputerNaam(Vraag v)
        {
            // Parses the request again with the same patterns that the registration predicate
            // used.
            string naam = NaamTreffer(v).Groups[1].Value;
            // The regex already limits the characters. This adds the rules it cannot express:
            // "1234" is refused, and so are "-PC" and "PC-".
            if (Regex.IsMatch(naam, @"^\d+$") || naam.StartsWith("-") || naam.EndsWith("-"))
                return Antwoord.Info("Die naam kan niet. Een computernaam mag letters, cijfers en streepjes hebben, maar niet alleen cijfers. Hij mag niet met een streepje beginnen of eindigen.");
            // Passes true, because the change takes effect only after a restart.
            return Klus(
                "Ik verander de naam van de computer van " + Environment.MachineName + " in " + naam + ". Daarna moet je de computer opnieuw opstarten.",
                "Ik verander de naam van de computer.",
                "powershell -NoProfile -ExecutionPolicy Bypass -Command Rename-Computer -NewName '" + naam + "' -Force",
                u => u.Gelukt ? "Klaar! De computer heet " + naam + " zodra je hem opnieuw opstart. Zeg opnieuw opstarten als je dat nu wilt." : "Het lukte niet om de naam te veranderen.",
                true);
        }

        static Antwoord Sluimerstand(Vraag v)
        {
            // Without on or off, only explains and changes nothing.
            if (!v.Aan && !v.Uit) return Antwoord.Info("Bij sluimerstand bewaart de computer alles wat open staat, en gaat dan helemaal uit. Zo gebruikt hij geen stroom. Typ sluimerstand aan of sluimerstand uit.");
            // When both words are present, aan is true, so on wins.
            bool aan = v.Aan;
            return Klus(
                aan ? "Ik zet de sluimerstand aan." : "Ik zet de sluimerstand uit. Dat maakt ook wat ruimte vrij op je schijf.",
                aan ? "Ik zet de sluimerstand aan." : "Ik zet de sluimerstand uit.",
                "powercfg /hibernate " + (aan ? "on" : "off"),
                u => u.Gelukt
                    ? aan ? "De sluimerstand staat aan." : "De sluimerstand staat uit."
                    : "Het lukte niet om de sluimerstand te veranderen.",
                false);
        }

        static Antwoord SnelOpstarten(Vraag v)
        {
            // Starts at 1, so a missing or unreadable value is treated as on.
            int waarde = 1;
            try
            {
                using (RegistryKey sleutel = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Power"))
                {
                    // Convert.ToInt32 turns the stored value into a number; any non-zero value
                    // means on.
                    if (sleutel != null && sleutel.GetValue("HiberbootEnabled") != null) waarde = Convert.ToInt32(sleutel.GetValue("HiberbootEnabled"));
                }
            }
            catch { }
            // Without on or off, only reports the current state.
            if (!v.Aan && !v.Uit) return Antwoord.Info(waarde != 0 ? "Snel opstarten staat aan. Daardoor start de computer sneller op. Maar soms helpt opnieuw opstarten dan minder goed bij problemen. Typ snel opstarten uit om het uit te zetten." : "Snel opstarten staat uit. Typ snel opstarten aan om het aan te zetten.");
            bool aan = v.Aan;
            // != binds tighter than ==, so this reads (waarde != 0) == aan. For waarde 1 and a
            // request for on it answers "already on" and does not run reg add.
            if (waarde != 0 == aan) return Antwoord.Info(aan ? "Snel opstarten staat al aan." : "Snel opstarten staat al uit.");
            // reg add with /f overwrites the value without asking; the DWORD is set to 1 for on
            // and 0 for off.
            return Klus(
                aan ? "Ik zet snel opstarten aan." : "Ik zet snel opstarten uit.",
                aan ? "Ik zet snel opstarten aan." : "Ik zet snel opstarten uit.",
                "reg add \"HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Power\" /v HiberbootEnabled /t REG_DWORD /d " + (aan ? "1" : "0") + " /f",
                u => u.Gelukt ? (aan ? "Snel opstarten staat aan." : "Snel opstarten staat uit.") : "Het lukte niet om dit te veranderen.",
                false);
        }
    }

    /// <summary>
    /// The result of one elevated command as Hulpjes.AlsBeheerder fills it in. Klus reads Geweigerd
    /// and then Mislukt, and the closing lambdas read Gelukt, Code and Uitvoer.
    /// </summary>
    class BeheerUitkomst
    {
        public bool Geweigerd;
        public bool Mislukt;
        public bool Gelukt;
        /// <summary>
        /// The exit code, read by the restore-point and virus-scan results.
        /// </summary>
        public int Code;
        /// <summary>
        /// Starts empty, so Verslag and LaatsteRegels get a string even when the command printed
        /// nothing.
        /// </summary>
        public string Uitvoer = "";
    }
}
