/*
 * Answers questions about the computer's hardware and Windows installation. Registreer adds one
 * command whose matcher asks Onderwerp to turn the question into a topic key such as "video" or
 * "alles". Its action runs Tekst on a background task, and Tekst either calls one describer for
 * that topic or joins all of them into a report. Each describer reads WMI through Vraag and the
 * helpers S, D and Letters, which swallow errors and return empty text or zero, so a missing class
 * or field gives an "unknown" style sentence instead of an exception. Every sentence is built in
 * Dutch and English and passed to Engels.T.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BeldeRel
{
    /// <summary>
    /// Welk type computer, welke schijven, welke videokaart, welke geluidskaart/e,
    /// welk windows, hoeveel geheugen en dergelijke, in een keer of per onderwerp, hardop of in kladblok.
    /// Kijkt met de Windows-verbinding (WMI) in de computer, de bron die Windows zelf gebruikt.
    /// </summary>
    internal static class Systeem
    {
        /// <summary>
        /// Group name under which the command is registered with Functies.Speciaal.
        /// </summary>
        private const string Groep = "Computer";

        /// <summary>
        /// Registers the only command of this class. The match predicate and the action both call
        /// Onderwerp, so a matching question is classified twice. The predicate accepts only
        /// questions for which Onderwerp returns a key.
        /// </summary>
        public static void Registreer()
        {
            // The long string holds sample phrasings of the question. Matching is decided entirely
            // by Onderwerp, not by these samples.
            Functies.Speciaal("C28", Groep, "Alles over mijn systeem",
                "alles over mijn systeem, hoe heet mijn computer, welk model is mijn computer, welke videokaart heb ik, welke geluidskaart, welke harde schijven, welke windows heb ik", 6,
                v => Onderwerp(v) != null,
                v =>
                {
                    string wat = Onderwerp(v);
                    // The save check looks only at v.T, while Onderwerp also reads v.Engels. This
                    // word list also contains "bestand", which Onderwerp's own save test does not.
                    bool kladblok = Regex.IsMatch(v.T, @"\b(?:kladblok|opslaan|bewaren|bewaar|tekstbestand|bestand|notepad|save)\b");
                    // The spoken answer is the short "let me look" sentence, returned at once. The
                    // slow WMI queries run inside Hulpjes.InAchtergrond, and its lambda returns
                    // the full report.
                    return Antwoord.Nu(delegate
                    {
                        Hulpjes.InAchtergrond(() =>
                        {
                            string a = Tekst(wat);
                            // Notepad gets the bare report. The Ctrl+S hint is only added to the
                            // returned text, because it would make no sense inside Notepad itself.
                            if (kladblok) Hulpjes.InKladblok(Engels.T(@"Systeeminformatie van " + Environment.MachineName, @"System information of " + Environment.MachineName), a);
                            return a + (kladblok ? Engels.T("\r\nDit staat nu ook in Kladblok; bewaar het daar met Ctrl+S.", "\r\nThis is also in Notepad now; save it there with Ctrl+S.") : "");
                        });
                        return Engels.T("Ik kijk even in je computer.", "Let me look inside your computer.");
                    });
                });
        }

        /// <summary>
        /// Maps a question to a topic key, or to null when the question is not about the system.
        /// The order of the checks decides the result. First come veto words that belong to other
        /// commands, then save requests, then whole-system requests. After that a question word is
        /// required, and the topic tests run in a fixed order where the first match wins. For
        /// example, "welke videokaart heb ik" has no veto word and no summary phrase, its question
        /// word is "welke", and no test before the video test matches, so the result is "video".
        /// </summary>
        public static string Onderwerp(Vraag v)
        {
            // Joining the original and English text means a veto word in either language blocks
            // the match. None of these patterns use IgnoreCase, so they match only the lowercase
            // words exactly as written.
            string t = (v.T + " " + v.Engels).Trim();
            // Eerst kijken of er in dit zinnetje iets anders wordt gevraagd
            if (Regex.IsMatch(t,
                // Andere functies gaan voor: wie naar de schijvenruimte vraagt, wil op schijf opruimen.
                @"\b(?:mail|radio|zender|agenda|afspraak|zoek|sluit|start|maak|verwijder|kopieer|verplaats|weer|bijbel|printer|printers|camera|wifi|bluetooth|ruimte|vol|opruimen|schoonmaken|snelheid|internet)\b"))
                return null;
            // "Systeeminformatie opslaan in een tekstbestand": dat is geen vraag maar een verzoek om de uitkomst te bewaren.
            if (Regex.IsMatch(t, @"\b(?:systeeminformatie|systeeminfo|systeem informatie|specificaties|system info|system information)\b")
                && Regex.IsMatch(t, @"\b(?:kladblok|opslaan|bewaren|bewaar|tekstbestand|notepad|save)\b")) return "alles";
            // This is computed early but first used after the "alles" checks, so whole-system
            // requests need no question word.
            bool vraag = Regex.IsMatch(t, @"\b(?:welke|welk|wat|hoeveel|hoe|heb ik|is mijn|is het|which|what|how much|how many|do i have)\b");
            // Both a summary phrase and a subject word are needed. For example, "alles over mijn
            // computer" matches "alles over" and "computer". The word "hardware" appears in both
            // lists, so "hardware" by itself already gives "alles".
            if (Regex.IsMatch(t, @"\b(?:alles over|systeeminformatie|systeem informatie|systeeminfo|specificaties|specs|hardware|wat zit er in|wat zit erin|system information|system info|specifications|everything about)\b")
                && Regex.IsMatch(t, @"\b(?:systeem|computer|pc|laptop|machine|system|hardware|specificaties|specs|systeeminformatie|systeeminfo|system info|system information)\b"))
                return "alles";
            // Whole-text match for bare commands such as "specs" or "mijn systeem", which contain
            // no question word.
            if (Regex.IsMatch(t, @"^(?:systeeminformatie|systeeminfo|systeem informatie|specificaties|specs|mijn systeem|system info|system information|specifications)$")) return "alles";
            // From here on a question word is required, so a bare "videokaart" returns null.
            if (!vraag) return null;
            // A naming word alone is not enough. A machine word must also appear, so "wat is de
            // naam van dit nummer" does not match, while "hoe heet mijn computer" gives "naam".
            if (Regex.IsMatch(t, @"\b(?:naam|heet|heten|computernaam|hostnaam|hostname|name|called)\b") && Regex.IsMatch(t, @"\b(?:computer|pc|laptop|systeem|machine)\b")) return "naam";
            if (Regex.IsMatch(t, @"\b(?:serienummer|serie nummer|serial)\b")) return "serie";
            // Component words block this topic. For example, "welk merk videokaart" skips the
            // model test and reaches the video test further down.
            if (Regex.IsMatch(t, @"\b(?:model|merk|fabrikant|type computer|soort computer|brand|manufacturer)\b") && !Regex.IsMatch(t, @"\b(?:videokaart|geluidskaart|processor|schijf|speech model|language model)\b")) return "model";
            if (Regex.IsMatch(t, @"\b(?:windows|besturingssysteem|64 bits|32 bits|64 bit|32 bit|build|operating system)\b")) return "windows";
            if (Regex.IsMatch(t, @"\b(?:processor|cpu|kernen|cores|kloksnelheid|gigahertz|ghz)\b")) return "processor";
            // Words about video or graphics keep questions about graphics memory out of this
            // topic.
            if (Regex.IsMatch(t, @"\b(?:geheugen|werkgeheugen|ram|memory)\b") && !Regex.IsMatch(t, @"\b(?:video|grafisch|graphics)\b")) return "geheugen";
            // Questions about free space are stopped earlier by the veto words "ruimte" and "vol",
            // so "hoeveel ruimte op mijn schijf" returns null before it gets here.
            if (Regex.IsMatch(t, @"\b(?:schijf|schijven|harde schijf|harde schijven|ssd|hdd|disk|disks|drive|drives|opslag|storage)\b")) return "schijven";
            if (Regex.IsMatch(t, @"\b(?:videokaart|videokaarten|grafische kaart|grafische kaarten|gpu|graphics card|video card|beeldkaart)\b")) return "video";
            if (Regex.IsMatch(t, @"\b(?:geluidskaart|geluidskaarten|audio|sound card|sound|luidsprekers|speakers|microfoon|microfoons|microphone)\b")) return "geluid";
            if (Regex.IsMatch(t, @"\b(?:netwerkkaart|netwerkkaarten|netwerkadapter|netwerkadapters|network card|network adapter|ethernet|wifi kaart|wifikaart|mac adres|mac address)\b")) return "netwerk";
            if (Regex.IsMatch(t, @"\b(?:beeldscherm|beeldschermen|monitor|monitoren|scherm|schermen|resolutie|screen|display|resolution)\b")) return "scherm";
            if (Regex.IsMatch(t, @"\b(?:moederbord|mainboard|motherboard|bios|uefi|firmware)\b")) return "moederbord";
            // A word about the type is also needed. For example, "hoeveel procent batterij" has no
            // such word and returns null.
            if (Regex.IsMatch(t, @"\b(?:batterij|accu|battery)\b") && Regex.IsMatch(t, @"\b(?:welke|wat voor|soort|type|capaciteit|which|what)\b")) return "batterij";
            return null;
        }

        // De bron: WMI, een interne database van Windows met alles wat de computer "weet".
        private static List<ManagementObject> Vraag(string ruimte, string query)
        {
            // Runs one WMI query and collects the results. It uses the default namespace when
            // ruimte is null, and the given namespace otherwise. Any failure, such as a missing
            // namespace or class or denied access, is swallowed. The caller then gets an empty
            // list, or the objects collected before the failure.
            List<ManagementObject> r = new List<ManagementObject>();
            try
            {
                using (ManagementObjectSearcher s = ruimte == null ? new ManagementObjectSearcher(query) : new ManagementObjectSearcher(ruimte, query))
                    foreach (ManagementObject o in s.Get()) r.Add(o);
            }
            catch { }
            return r;
        }

        private static List<ManagementObject> Vraag(string query) { return Vraag(null, query); }

        /// <summary>
        /// Reads a property as trimmed text. A null value, a property missing from the query or a
        /// conversion error all give an empty string, and callers treat that as unknown.
        /// </summary>
        private static string S(ManagementObject o, string veld)
        {
            try { object v = o[veld]; return v == null ? "" : Convert.ToString(v).Trim(); }
            catch { return ""; }
        }

        /// <summary>
        /// Reads a property as a number using the invariant culture. Null or any error gives 0, and
        /// callers use "greater than 0" as their test for a known value.
        /// </summary>
        private static double D(ManagementObject o, string veld)
        {
            try { object v = o[veld]; return v == null ? 0 : Convert.ToDouble(v, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        /// <summary>
        /// Formats bytes in binary units, where 1 GB is 1024^3 bytes. From 1000 GB upward the value
        /// is shown in TB with one optional decimal. From 10 GB upward it is rounded to whole GB,
        /// and below 10 GB one optional decimal is kept. For example, a disk of 1000204886016 bytes
        /// gives 931.51 GB, which is shown as "932 GB". A size of 2199023255552 bytes gives 2048
        /// GB, which becomes "2 TB". The decimal sign follows the current culture.
        /// </summary>
        private static string GB(double bytes)
        {
            double gb = bytes / (1024.0 * 1024 * 1024);
            if (gb >= 1000) return (gb / 1024).ToString("0.#", CultureInfo.CurrentCulture) + " TB";
            return (gb >= 10 ? Math.Round(gb).ToString(CultureInfo.CurrentCulture) : gb.ToString("0.#", CultureInfo.CurrentCulture)) + " GB";
        }

        /// <summary>
        /// Localized word for "unknown", used in the fallback sentences.
        /// </summary>
        private static string Onbekend { get { return Engels.T(@"onbekend", @"unknown"); } }

        /// <summary>
        /// Uses only Environment, so it needs no WMI, and its output always contains the machine
        /// name. Test depends on this.
        /// </summary>
        public static string Naam() { return Engels.T(@"Je computer heet " + Environment.MachineName + @". Je bent aangemeld als " + Environment.UserName + @".", @"Your computer is called " + Environment.MachineName + @". You're signed in as " + Environment.UserName + @"."); }

        /// <summary>
        /// Describes brand, model and form factor. If Win32_ComputerSystem returns several rows,
        /// the last one overwrites the earlier ones. A PCSystemType of "2" is shown as laptop and
        /// "1" as desktop. Any other value leaves the kind out.
        /// </summary>
        public static string Model()
        {
            string merk = "", model = "", soort = "";
            foreach (ManagementObject o in Vraag("SELECT Manufacturer, Model, PCSystemType FROM Win32_ComputerSystem"))
            {
                merk = S(o, "Manufacturer");
                model = S(o, "Model");
                string t = S(o, "PCSystemType");
                soort = t == "2" ? Engels.T(@"een laptop", @"a laptop") : t == "1" ? Engels.T(@"een desktop", @"a desktop") : "";
            }
            // These are prefix matches, because the pattern has ^ but no $. Any value that starts
            // with one of these placeholder texts is cleared, and cleared values are treated as
            // not set.
            if (Regex.IsMatch(merk, @"^(?:System manufacturer|To be filled|Default string)", RegexOptions.IgnoreCase)) merk = "";
            if (Regex.IsMatch(model, @"^(?:System Product Name|To be filled|Default string)", RegexOptions.IgnoreCase)) model = "";
            string r = merk.Length == 0 && model.Length == 0
                ? Engels.T(@"Het merk en model staan niet in de computer (waarschijnlijk zelf gebouwd).", @"The brand and model aren't stored in the computer (probably self-built).")
                : Engels.T(@"Je computer is " + (soort.Length > 0 ? soort + ", " : "") + @"een " + (merk + @" " + model).Trim() + @".", @"Your computer is " + (soort.Length > 0 ? soort + ", " : "") + @"a " + (merk + @" " + model).Trim() + @".");
            foreach (ManagementObject o in Vraag("SELECT Manufacturer, Product FROM Win32_BaseBoard"))
            {
                string mb = (S(o, "Manufacturer") + " " + S(o, "Product")).Trim();
                // The motherboard is added only when the brand is empty, for example when the
                // brand was a placeholder but the model was real. In that case the answer reads "a
                // X. The motherboard is a ...".
                if (mb.Length > 0 && merk.Length == 0) r += Engels.T(@" Het moederbord is een " + mb + @".", @" The motherboard is a " + mb + @".");
            }
            return r;
        }

        /// <summary>
        /// Returns the first BIOS serial number that is not empty, not a known placeholder and not
        /// made only of zeros. If none qualifies, it gives the "no serial number" sentence.
        /// </summary>
        public static string Serie()
        {
            foreach (ManagementObject o in Vraag("SELECT SerialNumber FROM Win32_BIOS"))
            {
                string s = S(o, "SerialNumber");
                if (s.Length > 0 && !Regex.IsMatch(s, @"^(?:To be filled|Default string|System Serial Number|0+)$", RegexOptions.IgnoreCase))
                    return Engels.T(@"Het serienummer van je computer is " + Spel(s) + @".", @"Your computer's serial number is " + Spel(s) + @".");
            }
            return Engels.T(@"Er staat geen serienummer in de computer.", @"No serial number is stored in the computer.");
        }

        /// <summary>
        /// Returns the serial number followed by each character separated by spaces, so it can be
        /// spelled out. For example, "AB12" becomes "AB12 (A B 1 2)".
        /// </summary>
        private static string Spel(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s) sb.Append(c).Append(' ');
            return s + @" (" + sb.ToString().Trim() + @")";
        }

        /// <summary>
        /// Reads name, display version and build from the registry. Convert.ToString turns a
        /// missing value into "". If the key cannot be opened, the exception is caught and all
        /// three stay empty, and the name then falls back to Environment.OSVersion.VersionString.
        /// </summary>
        public static string Windows()
        {
            string naam = "", versie = "", build = "";
            try
            {
                using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    naam = Convert.ToString(k.GetValue("ProductName"));
                    versie = Convert.ToString(k.GetValue("DisplayVersion"));
                    build = Convert.ToString(k.GetValue("CurrentBuild"));
                    int b;
                    // Builds of 22000 and up are renamed to Windows 11. For example, build "22631"
                    // turns "Windows 10 Pro" into "Windows 11 Pro". Lower builds and builds that
                    // cannot be parsed keep the name as read.
                    if (int.TryParse(build, out b) && b >= 22000) naam = naam.Replace("Windows 10", "Windows 11");
                }
            }
            catch { }
            // The bit width comes from Environment, not from WMI, so it is always filled in.
            string bits = Environment.Is64BitOperatingSystem ? "64" : "32";
            string geinstalleerd = "";
            foreach (ManagementObject o in Vraag("SELECT InstallDate FROM Win32_OperatingSystem"))
            {
                // InstallDate is a WMI (DMTF) date string. If converting it fails, the install
                // sentence is simply left out. The month name follows the current culture.
                try { geinstalleerd = System.Management.ManagementDateTimeConverter.ToDateTime(S(o, "InstallDate")).ToString("d MMMM yyyy", CultureInfo.CurrentCulture); }
                catch { }
            }
            if (naam.Length == 0) naam = Environment.OSVersion.VersionString;
            return Engels.T(@"Je hebt " + naam + (versie.Length > 0 ? @", versie " + versie : "") + (build.Length > 0 ? @" (build " + build + @")" : "") + @", " + bits + @" bits." + (geinstalleerd.Length > 0 ? @" Windows is geïnstalleerd op " + geinstalleerd + @"." : ""), @"You have " + naam + (versie.Length > 0 ? @", version " + versie : "") + (build.Length > 0 ? @" (build " + build + @")" : "") + @", " + bits + @"-bit." + (geinstalleerd.Length > 0 ? @" Windows was installed on " + geinstalleerd + @"." : ""));
        }

        /// <summary>
        /// Builds one sentence per Win32_Processor row, so a machine with several sockets gets
        /// several sentences. Threads are mentioned only when there are more of them than cores.
        /// MaxClockSpeed is in MHz, so 3600 becomes "3.6", or "3,6" in a Dutch culture.
        /// </summary>
        public static string Processor()
        {
            List<string> ls = new List<string>();
            foreach (ManagementObject o in Vraag("SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed FROM Win32_Processor"))
            {
                // Collapses runs of whitespace in the processor name into single spaces.
                string naam = Regex.Replace(S(o, "Name"), @"\s+", " ");
                int cores = (int)D(o, "NumberOfCores");
                int threads = (int)D(o, "NumberOfLogicalProcessors");
                double ghz = D(o, "MaxClockSpeed") / 1000.0;
                ls.Add(Engels.T(@"De processor is een " + naam + @", met " + cores + @" kernen" + (threads > cores ? @" (" + threads + @" threads)" : "") + (ghz > 0 ? @", tot " + ghz.ToString("0.0", CultureInfo.CurrentCulture) + @" gigahertz" : "") + @".", @"The processor is a " + naam + @", with " + cores + @" cores" + (threads > cores ? @" (" + threads + @" threads)" : "") + (ghz > 0 ? @", up to " + ghz.ToString("0.0", CultureInfo.CurrentCulture) + @" GHz" : "") + @"."));
            }
            return ls.Count > 0 ? string.Join(" ", ls.ToArray()) : Engels.T(@"De processor is " + Onbekend + @".", @"The processor is " + Onbekend + @".");
        }

        /// <summary>
        /// Reports total and free memory, then the installed modules. The two operating-system
        /// values are in kilobytes and are multiplied by 1024 to get bytes for GB. For example,
        /// 16658000 KB gives 15.9 GB, which is shown rounded as "16 GB". Module capacities are
        /// already in bytes.
        /// </summary>
        public static string Geheugen()
        {
            double totaal = 0, vrij = 0;
            foreach (ManagementObject o in Vraag("SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem"))
            {
                totaal = D(o, "TotalVisibleMemorySize") * 1024;
                vrij = D(o, "FreePhysicalMemory") * 1024;
            }
            List<string> delen = new List<string>();
            foreach (ManagementObject o in Vraag("SELECT Capacity, Speed, Manufacturer FROM Win32_PhysicalMemory"))
            {
                double grootte = D(o, "Capacity");
                double snel = D(o, "Speed");
                // The speed is printed with the default double format, for example "3200 MHz".
                delen.Add(GB(grootte) + (snel > 0 ? @" (" + snel + @" MHz)" : ""));
            }
            // When the total is 0 the answer is unknown, and any module list already collected is
            // dropped.
            if (totaal == 0) return Engels.T(@"Het werkgeheugen is " + Onbekend + @".", @"The memory is " + Onbekend + @".");
            string r = Engels.T(@"Het werkgeheugen is " + GB(totaal) + @", waarvan nu " + GB(vrij) + @" vrij.", @"The memory is " + GB(totaal) + @", of which " + GB(vrij) + @" is free now.");
            if (delen.Count > 0) r += Engels.T(@" Het zit in " + delen.Count + (delen.Count == 1 ? " module: " : " modules: ") + string.Join(", ", delen.ToArray()) + @".", @" It's in " + delen.Count + (delen.Count == 1 ? " module: " : " modules: ") + string.Join(", ", delen.ToArray()) + @".");
            return r;
        }

        /// <summary>
        /// Builds two parts. The first lists physical disks from Win32_DiskDrive, with their kind
        /// looked up in the Windows storage namespace. The second lists each ready logical drive
        /// with its size and free space. The kind is linked by name: a FriendlyName from
        /// MSFT_PhysicalDisk that appears inside the Win32 model string. Because the dictionary is
        /// keyed by FriendlyName, two disks with the same name share one entry.
        /// </summary>
        public static string Schijven()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Het soort schijf (SSD, harde schijf, NVMe, USB) komt uit de opslagruimte van Windows
            Dictionary<string, string> soorten = new Dictionary<string, string>();
            foreach (ManagementObject o in Vraag(@"root\Microsoft\Windows\Storage", "SELECT FriendlyName, MediaType, BusType, Size FROM MSFT_PhysicalDisk"))
            {
                string soort = S(o, "MediaType"), bus = S(o, "BusType");
                // The codes are mapped as written here: MediaType 4 is SSD, 3 is hard disk and 5
                // is SCM, and anything else is left empty. BusType 17 then replaces the kind with
                // "NVMe SSD", while BusType 7 adds "USB".
                string s = soort == "4" ? "SSD" : soort == "3" ? Engels.T(@"harde schijf", @"hard disk") : soort == "5" ? "SCM" : "";
                if (bus == "17") s = "NVMe SSD";
                else if (bus == "7") s = (s.Length > 0 ? s + ", " : "") + "USB";
                soorten[S(o, "FriendlyName")] = s;
            }
            List<ManagementObject> disken = Vraag("SELECT Model, Size, InterfaceType, MediaType FROM Win32_DiskDrive");
            if (disken.Count > 0)
            {
                sb.Append(disken.Count == 1 ? Engels.T(@"Er zit 1 schijf in je computer: ", @"There is 1 disk in your computer: ") : Engels.T(@"Er zitten " + disken.Count + @" schijven in je computer: ", @"There are " + disken.Count + @" disks in your computer: "));
                List<string> ls = new List<string>();
                foreach (ManagementObject o in disken)
                {
                    string model = Regex.Replace(S(o, "Model"), @"\s+", " ");
                    string soort = "";
                    foreach (KeyValuePair<string, string> p in soorten)
                        if (p.Key.Length > 0 && model.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) >= 0) soort = p.Value;
                    // If the storage namespace gave nothing, USB is still detected from the Win32
                    // interface type.
                    if (soort.Length == 0 && S(o, "InterfaceType") == "USB") soort = "USB";
                    ls.Add(model + @" (" + GB(D(o, "Size")) + (soort.Length > 0 ? @", " + soort : "") + @")");
                }
                sb.Append(string.Join("; ", ls.ToArray())).Append(".\r\n");
            }
            // Drives that are not ready, such as an empty card reader, are skipped. The try covers
            // one drive at a time, so an exception on one drive drops only that line.
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try
                {
                    if (!d.IsReady) continue;
                    string soort = d.DriveType == DriveType.Network ? Engels.T(@"netwerkschijf", @"network drive") : d.DriveType == DriveType.Removable ? Engels.T(@"usb-stick of kaart", @"USB stick or card") : d.DriveType == DriveType.CDRom ? @"cd/dvd" : Engels.T(@"station", @"drive");
                    sb.Append(Engels.T(@"Station " + d.Name.TrimEnd('\\') + (d.VolumeLabel.Length > 0 ? @" (" + d.VolumeLabel + @")" : "") + @", " + soort + @": " + GB(d.TotalSize) + @", nog " + GB(d.AvailableFreeSpace) + @" vrij.", @"Drive " + d.Name.TrimEnd('\\') + (d.VolumeLabel.Length > 0 ? @" (" + d.VolumeLabel + @")" : "") + @", " + soort + @": " + GB(d.TotalSize) + @", " + GB(d.AvailableFreeSpace) + @" free.")).Append("\r\n");
                }
                catch { }
            }
            // The "can't find" sentence appears only when there are no physical disks and no ready
            // drives. TrimEnd removes the last line break.
            return sb.Length > 0 ? sb.ToString().TrimEnd() : Engels.T(@"Ik kan de schijven niet vinden.", @"I can't find the disks.");
        }

        /// <summary>
        /// Builds one entry per video controller, with its name, video memory from AdapterRAM in
        /// bytes, and the current resolution. The resolution is shown only when the horizontal
        /// value is above 0, for example "1920 x 1080".
        /// </summary>
        public static string Video()
        {
            List<string> ls = new List<string>();
            foreach (ManagementObject o in Vraag("SELECT Name, AdapterRAM, CurrentHorizontalResolution, CurrentVerticalResolution, DriverVersion FROM Win32_VideoController"))
            {
                string naam = S(o, "Name");
                double geheugen = D(o, "AdapterRAM");
                string res = D(o, "CurrentHorizontalResolution") > 0 ? D(o, "CurrentHorizontalResolution") + " x " + D(o, "CurrentVerticalResolution") : "";
                ls.Add(naam + (geheugen > 0 ? @" (" + GB(geheugen) + Engels.T(@" videogeheugen", @" video memory") + @")" : "") + (res.Length > 0 ? Engels.T(@", nu op " + res + @" pixels", @", now at " + res + @" pixels") : ""));
            }
            if (ls.Count == 0) return Engels.T(@"Ik kan de videokaart niet vinden.", @"I can't find the video card.");
            return Engels.T(ls.Count == 1 ? @"De videokaart is een " + ls[0] + @"." : @"Er zijn " + ls.Count + @" videokaarten: " + string.Join("; ", ls.ToArray()) + @".", ls.Count == 1 ? @"The video card is a " + ls[0] + @"." : @"There are " + ls.Count + @" video cards: " + string.Join("; ", ls.ToArray()) + @".");
        }

        /// <summary>
        /// Lists sound devices, removing duplicate names, and then working audio endpoints from the
        /// PnP class AudioEndpoint whose status is "OK". Endpoints are shown even when no sound
        /// device was found, after the "can't find" sentence.
        /// </summary>
        public static string Geluid()
        {
            List<string> kaarten = new List<string>();
            foreach (ManagementObject o in Vraag("SELECT Name, Status FROM Win32_SoundDevice"))
            {
                string naam = S(o, "Name");
                if (naam.Length > 0 && !kaarten.Contains(naam)) kaarten.Add(naam);
            }
            // De eindpunten vertellen welke luidsprekers, koptelefoons en microfoons er werken
            List<string> luidsprekers = new List<string>(), microfoons = new List<string>();
            foreach (ManagementObject o in Vraag("SELECT Name, Status FROM Win32_PnPEntity WHERE PNPClass = 'AudioEndpoint'"))
            {
                string naam = S(o, "Name");
                if (naam.Length == 0 || S(o, "Status") != "OK") continue;
                // The endpoint name decides the group. Names that match a microphone or recording
                // word count as microphones, and everything else counts as speakers or headphones.
                // The \b after "mic" keeps names such as "Microsoft ..." out of the microphone
                // group.
                if (Regex.IsMatch(naam, @"microfoon|microphone|mic\b|line in|lijningang|opname", RegexOptions.IgnoreCase)) microfoons.Add(naam);
                else luidsprekers.Add(naam);
            }
            System.Text.StringBuilder r = new System.Text.StringBuilder();
            if (kaarten.Count == 0) r.Append(Engels.T(@"Ik kan geen geluidskaart vinden.", @"I can't find a sound card."));
            else r.Append(Engels.T(kaarten.Count == 1 ? @"De geluidskaart is " + kaarten[0] + @"." : @"Er zijn " + kaarten.Count + @" geluidskaarten: " + string.Join("; ", kaarten.ToArray()) + @".", kaarten.Count == 1 ? @"The sound card is " + kaarten[0] + @"." : @"There are " + kaarten.Count + @" sound cards: " + string.Join("; ", kaarten.ToArray()) + @"."));
            if (luidsprekers.Count > 0) r.Append(Engels.T("\r\nLuidsprekers en koptelefoons: ", "\r\nSpeakers and headphones: ")).Append(string.Join("; ", luidsprekers.ToArray())).Append(@".");
            if (microfoons.Count > 0) r.Append(Engels.T("\r\nMicrofoons: ", "\r\nMicrophones: ")).Append(string.Join("; ", microfoons.ToArray())).Append(@".");
            return r.ToString();
        }

        /// <summary>
        /// Lists physical network adapters and skips names that look virtual, tunnel or Bluetooth.
        /// An adapter counts as wifi when its name or connection name contains a wireless word. The
        /// speed is in bits per second and is shown only when the adapter is enabled. For example,
        /// 1e9 gives "1 Gbit/s" and 866700000 gives "867 Mbit/s". Several adapters are shown as a
        /// dashed list on separate lines.
        /// </summary>
        public static string Netwerk()
        {
            List<string> ls = new List<string>();
            foreach (ManagementObject o in Vraag("SELECT Name, NetConnectionID, Speed, MACAddress, NetEnabled, PhysicalAdapter FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE"))
            {
                string naam = S(o, "Name"), verbinding = S(o, "NetConnectionID");
                if (Regex.IsMatch(naam, @"virtual|vmware|hyper-v|bluetooth|wan miniport|loopback|tap-|tunnel", RegexOptions.IgnoreCase)) continue;
                // NetEnabled is a boolean, and Convert.ToString turns it into "True" or "False".
                bool aan = S(o, "NetEnabled") == "True";
                double snelheid = D(o, "Speed");
                string soort = Regex.IsMatch(naam + @" " + verbinding, @"wi-?fi|wireless|draadloos|802\.11", RegexOptions.IgnoreCase) ? @"wifi" : Engels.T(@"bekabeld", @"wired");
                ls.Add(naam + (verbinding.Length > 0 ? @" (" + verbinding + @")" : "") + @", " + soort + (aan && snelheid > 0 ? @", " + (snelheid >= 1e9 ? (snelheid / 1e9).ToString("0.#", CultureInfo.CurrentCulture) + @" Gbit/s" : (snelheid / 1e6).ToString("0", CultureInfo.CurrentCulture) + @" Mbit/s") : "") + (aan ? Engels.T(@", verbonden", @", connected") : Engels.T(@", niet verbonden", @", not connected")));
            }
            if (ls.Count == 0) return Engels.T(@"Ik kan geen netwerkkaart vinden.", @"I can't find a network card.");
            return Engels.T(ls.Count == 1 ? @"De netwerkkaart is " + ls[0] + @"." : @"Er zijn " + ls.Count + " netwerkkaarten:\r\n- " + string.Join("\r\n- ", ls.ToArray()), ls.Count == 1 ? @"The network card is " + ls[0] + @"." : @"There are " + ls.Count + " network cards:\r\n- " + string.Join("\r\n- ", ls.ToArray()));
        }

        /// <summary>
        /// Names monitors from WmiMonitorID in root\WMI, decoded by Letters. The resolution is
        /// taken only from the primary screen. The screen count from AllScreens is used only when
        /// no monitor names were found.
        /// </summary>
        public static string Scherm()
        {
            // Het merk en type komen uit de gegevens die het beeldscherm zelf doorgeeft
            List<string> schermen = new List<string>();
            foreach (ManagementObject o in Vraag(@"root\WMI", "SELECT ManufacturerName, UserFriendlyName, YearOfManufacture FROM WmiMonitorID"))
            {
                string merk = Letters(o, "ManufacturerName");
                string naam = Letters(o, "UserFriendlyName");
                string jaar = S(o, "YearOfManufacture");
                // Uses the friendly name when there is one, and the manufacturer code otherwise. A
                // monitor with neither is left out.
                string deze = naam.Length > 0 ? naam : merk;
                // A year of "0" is treated as unknown and left out.
                if (deze.Length > 0) schermen.Add(deze + (jaar.Length > 0 && jaar != "0" ? Engels.T(@" (uit " + jaar + @")", @" (from " + jaar + @")") : ""));
            }
            string res = "";
            try { System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds; res = r.Width + " x " + r.Height; }
            catch { }
            int aantal = 0;
            try { aantal = System.Windows.Forms.Screen.AllScreens.Length; }
            catch { }
            // The "can't find" sentence appears only when WMI gave no names and Windows Forms
            // counted no screens.
            if (schermen.Count == 0 && aantal == 0) return Engels.T(@"Ik kan het beeldscherm niet vinden.", @"I can't find the display.");
            string r2 = schermen.Count == 0
                ? Engels.T(@"Er " + (aantal == 1 ? "is 1 beeldscherm" : @"zijn " + aantal + @" beeldschermen") + @".", @"There " + (aantal == 1 ? "is 1 display" : @"are " + aantal + @" displays") + @".")
                : Engels.T(schermen.Count == 1 ? @"Het beeldscherm is een " + schermen[0] + @"." : @"Er zijn " + schermen.Count + @" beeldschermen: " + string.Join("; ", schermen.ToArray()) + @".", schermen.Count == 1 ? @"The display is a " + schermen[0] + @"." : @"There are " + schermen.Count + @" displays: " + string.Join("; ", schermen.ToArray()) + @".");
            if (res.Length > 0) r2 += Engels.T(@" De resolutie is " + res + @" pixels.", @" The resolution is " + res + @" pixels.");
            return r2;
        }

        /// <summary>
        /// These monitor properties come as arrays of 16-bit character codes, padded with zeros.
        /// Zeros are dropped and every other value is cast to a char, so an array like {65, 66, 0,
        /// 0} becomes "AB". A property of any other type, or a failure, gives "".
        /// </summary>
        private static string Letters(ManagementObject o, string veld)
        {
            try
            {
                ushort[] c = o[veld] as ushort[];
                if (c == null) return "";
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (ushort u in c) if (u > 0) sb.Append((char)u);
                return sb.ToString().Trim();
            }
            catch { return ""; }
        }

        /// <summary>
        /// Combines the motherboard's manufacturer and product with the BIOS manufacturer, version
        /// and release date. For each query, the last row overwrites the earlier ones.
        /// </summary>
        public static string Moederbord()
        {
            string bord = "", bios = "";
            foreach (ManagementObject o in Vraag("SELECT Manufacturer, Product FROM Win32_BaseBoard"))
                bord = (S(o, "Manufacturer") + " " + S(o, "Product")).Trim();
            foreach (ManagementObject o in Vraag("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS"))
            {
                bios = (S(o, "Manufacturer") + " " + S(o, "SMBIOSBIOSVersion")).Trim();
                // The date is converted before the += runs. If conversion throws, the whole " from
                // date" suffix is skipped and the version stays as it was.
                try { bios += Engels.T(@" van ", @" from ") + System.Management.ManagementDateTimeConverter.ToDateTime(S(o, "ReleaseDate")).ToString("d MMMM yyyy", CultureInfo.CurrentCulture); }
                catch { }
            }
            return Engels.T(@"Het moederbord is " + (bord.Length > 0 ? @"een " + bord : Onbekend) + @". De BIOS is " + (bios.Length > 0 ? bios : Onbekend) + @".", @"The motherboard is " + (bord.Length > 0 ? @"a " + bord : Onbekend) + @". The BIOS is " + (bios.Length > 0 ? bios : Onbekend) + @".");
        }

        /// <summary>
        /// Describes only the first battery returned. The percentage is printed with the default
        /// double format, for example "85".
        /// </summary>
        public static string Batterij()
        {
            List<ManagementObject> b = Vraag("SELECT Name, EstimatedChargeRemaining, BatteryStatus, DesignCapacity FROM Win32_Battery");
            if (b.Count == 0) return Engels.T(@"Deze computer heeft geen batterij (of Windows ziet hem niet).", @"This computer has no battery (or Windows doesn't see it).");
            string naam = S(b[0], "Name");
            double percent = D(b[0], "EstimatedChargeRemaining");
            return Engels.T(@"De batterij" + (naam.Length > 0 ? @" is een " + naam : "") + @" en zit op " + percent + @" procent.", @"The battery" + (naam.Length > 0 ? @" is a " + naam : "") + @" is at " + percent + @" percent.");
        }

        /// <summary>
        /// Sends a topic key to its describer. Any other value, including "alles" and null, builds
        /// the full report in a fixed order, ending with the serial number and a hint about
        /// separate questions. An exception that escapes a describer becomes a sentence containing
        /// the exception message.
        /// </summary>
        public static string Tekst(string wat)
        {
            try
            {
                switch (wat)
                {
                    case "naam": return Naam();
                    case "model": return Model();
                    case "serie": return Serie();
                    case "windows": return Windows();
                    case "processor": return Processor();
                    case "geheugen": return Geheugen();
                    case "schijven": return Schijven();
                    case "video": return Video();
                    case "geluid": return Geluid();
                    case "netwerk": return Netwerk();
                    case "scherm": return Scherm();
                    case "moederbord": return Moederbord();
                    case "batterij": return Batterij();
                    default:
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.Append(Engels.T(@"Alles over je systeem:", @"Everything about your system:")).Append("\r\n");
                        sb.Append(Naam()).Append("\r\n");
                        sb.Append(Model()).Append("\r\n");
                        sb.Append(Windows()).Append("\r\n");
                        sb.Append(Processor()).Append("\r\n");
                        sb.Append(Geheugen()).Append("\r\n");
                        sb.Append(Schijven()).Append("\r\n");
                        sb.Append(Video()).Append("\r\n");
                        sb.Append(Geluid()).Append("\r\n");
                        sb.Append(Netwerk()).Append("\r\n");
                        sb.Append(Scherm()).Append("\r\n");
                        sb.Append(Moederbord()).Append("\r\n");
                        sb.Append(Serie()).Append("\r\n");
                        sb.Append(Engels.T(@"Vraag ook los: welke videokaart heb ik, welke geluidskaart, welke harde schijven, hoeveel geheugen, welke windows, wat is het serienummer.", @"Ask separately too: which video card do I have, which sound card, which disks, how much memory, which windows, what is the serial number."));
                        return sb.ToString().TrimEnd();
                }
            }
            catch (Exception e) { return Engels.T(@"Het lukte niet om in de computer te kijken: ", @"Couldn't look inside the computer: ") + e.Message; }
        }

        /// <summary>
        /// Writes the full report to the given path as UTF-8 with a byte order mark. It returns 0
        /// when the report contains the machine name and 1 otherwise. Naam always includes that
        /// name, so 1 means Tekst fell into its exception sentence. Exceptions from writing the
        /// file are not caught.
        /// </summary>
        public static int Test(string uitvoer)
        {
            string samenvatting = Tekst("alles");
            System.IO.File.WriteAllText(uitvoer, samenvatting, new System.Text.UTF8Encoding(true));
            return samenvatting.Contains(Environment.MachineName) ? 0 : 1;
        }
    }
}
