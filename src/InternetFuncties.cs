/*
 * Registers the networking commands of the assistant and carries them out: wifi and Bluetooth
 * screens, the IP address, an internet check, a speed test, web search, mapping network drives,
 * network locations, NAS discovery and joining wifi networks. The registered predicates route each
 * sentence to a handler. The handler either answers at once or hands a callback to Antwoord.Nu or
 * Antwoord.EerstVragen, and slow scans run through Hulpjes.InAchtergrond. Numbered choices persist
 * between turns in static fields: nasApparaten or nasMappen for NAS answers, and wifiKeuzes or
 * wifiWachtwoordVoor for wifi. When one of these is set, WachtOpNas, WachtOpWifiNummer or
 * WachtOpWifiWachtwoord sends a following bare number, "alle" or password to the matching handler.
 * Windows work goes through mpr.dll, Netapi32 and shell32 calls, and through netsh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BeldeRel
{
    internal static partial class InternetFuncties
    {
        /// <summary>
        /// Group label passed with every registration in Registreer, so all of these commands share
        /// one category.
        /// </summary>
        private const string Groep = "Internet en verbindingen";

        // de apparaten van de laatste NAS-zoektocht
        private static List<string> nasApparaten;
        // de map-lijst van de vorige vraag, zelfde geldigheid
        private static List<string> nasMappen;
        // de netwerken van de vorige wifi-vraag
        private static List<WifiNetwerk> wifiKeuzes;
        // het netwerk waarvan Maatje het wachtwoord aan het vragen is
        private static WifiNetwerk wifiWachtwoordVoor;
        // waarschijnlijk staat locatie uit, en dan laat Windows geen wifi-netwerken zien
        private static bool wifiLocatieNodig;

        /// <summary>
        /// Passed by reference to WNetAddConnection3, with fields in the Win32 NETRESOURCE order.
        /// dwType defaults to 1, which drive mapping keeps, and GedeeldeMappen sets it to 0 for its
        /// IPC$ connection. Only the local and remote names are ever filled in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType = 1;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        /// <summary>
        /// Returns 0 on success and a Windows error code otherwise, and NetwerkFout turns that code
        /// into text. Every call here passes a null password, so Windows can prompt for one itself.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection3(IntPtr venster, NETRESOURCE bron, string wachtwoord, string gebruiker, int vlaggen);

        /// <summary>
        /// Cancels a mapping by its drive letter. Only NetwerkschijfLoskoppelen calls it, with
        /// forcing off.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string naam, int vlaggen, bool forceren);

        /// <summary>
        /// Writes the remote path of a local drive letter into the buffer, and lengte is the
        /// capacity in characters going in. Both callers treat a return of 0 as "this letter is a
        /// network drive".
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string lokaal, StringBuilder extern_, ref int lengte);

        /// <summary>
        /// Turns an address into an item ID list for the shortcut built in MaakNetwerklocatie. That
        /// method frees the list with Marshal.FreeCoTaskMem once it has been used.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHParseDisplayName(string naam, IntPtr bindContext, out IntPtr lijst, uint gevraagd, out uint gekregen);

        /// <summary>
        /// COM shell-link interface declared by vtable order, so its members must keep this exact
        /// order even though only SetIDList, SetPath and SetDescription are called.
        /// </summary>
        [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder bestand, int lengte, IntPtr data, uint vlaggen);
            void GetIDList(out IntPtr lijst);
            void SetIDList(IntPtr lijst);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder naam, int lengte);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string naam);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder map, int lengte);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string map);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder argumenten, int lengte);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string argumenten);
            void GetHotkey(out short toets);
            void SetHotkey(short toets);
            void GetShowCmd(out int tonen);
            void SetShowCmd(int tonen);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pictogram, int lengte, out int nummer);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pictogram, int nummer);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pad, uint gereserveerd);
            void Resolve(IntPtr venster, uint vlaggen);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string bestand);
        }

        /// <summary>
        /// GedeeldeMappen calls this at level 1 with -1 as the maximum, so all share records come
        /// back in one buffer. That buffer must be released with NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(string server, int niveau, out IntPtr buffer, int max, out int gelezen, out int totaal, ref int verder);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Must match the level-1 share record layout, because GedeeldeMappen walks the returned
        /// buffer in steps of Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string Naam;
            /// <summary>
            /// Type flags of the share. GedeeldeMappen keeps an entry only when its low byte is 0
            /// and its top bit is clear.
            /// </summary>
            public uint Soort;
            [MarshalAs(UnmanagedType.LPWStr)] public string Uitleg;
        }

        /// <summary>
        /// Adds every command of this group with an id, a title and an example sentence. Voeg and
        /// Scherm match on keyword lists, and Speciaal matches on a predicate with a number.
        /// Several predicates exclude each other so that one sentence leads to one action: I14
        /// rejects what IsLoskoppelen accepts and I15 requires it, and I17 rejects removal words
        /// that I19 requires.
        /// </summary>
        public static void Registreer()
        {
            // Handles both explaining wifi and opening its settings, depending on the words used.
            Functies.Voeg("I01", Groep, "Wifi bekijken of instellen",
                "wifi, wifi instellingen",
                Functies.W("wifi", "internet", "netwerk", "verbinding"),
                v =>
                {
                    // Without "instelling" or "scherm" and without an on or off word, the reply is
                    // only the wifi explanation. Any of those words opens the settings page
                    // instead.
                    if (!v.Bevat("instelling", "scherm") && !v.Aan && !v.Uit)
                        return Antwoord.Nu(Hulpjes.WifiTekst);
                    return Functies.OpenScherm("ms-settings:network-wifi", "Ik open het wifi-scherm. Bovenaan staat de schakelaar om wifi aan of uit te zetten.");
                });

            Functies.Scherm("I02", Groep, "Bluetooth", "bluetooth", "ms-settings:bluetooth", "Ik open de bluetooth-instellingen. Daar kun je bluetooth aanzetten en je koptelefoon of speaker koppelen.",
                "bluetooth", "koptelefoon", "oortjes", "speaker", "luidspreker");

            Functies.Scherm("I03", Groep, "Vliegtuigmodus", "vliegtuigmodus", "ms-settings:network-airplanemode", "Ik open de vliegtuigmodus. Daar zet je alle draadloze verbindingen in een keer uit of aan.",
                "vliegtuig");

            // IpTekst is handed over as a method, not called here, so the address is looked up
            // when the answer is produced.
            Functies.Voeg("I04", Groep, "Wat is mijn IP-adres", "wat is mijn ip-adres",
                Functies.W("ip adres", "ipadres", "mijn ip"), v => Antwoord.Nu(IpTekst));

            // Matches only when the raw text starts with "zoek" or "google" and also mentions
            // internet or google, so "zoek de nas" does not end up here.
            Functies.Speciaal("I05", Groep, "Zoeken op internet", "zoek op internet naar pannenkoeken", 3,
                v => Regex.IsMatch(v.Ruw, @"^\s*(zoek|google)\b", RegexOptions.IgnoreCase) && v.Bevat("internet", "google"),
                ZoekOpInternet);

            Functies.Voeg("I06", Groep, "Internetbrowser openen", "browser",
                Functies.W("browser", "chrome", "firefox", "edge", "brave", "opera", "vivaldi", "internet+open"), BrowserFuncties.OpenBrowser);

            Functies.Voeg("I07", Groep, "Mailprogramma openen", "mail",
                Functies.W("e mail", "email", "mailprogramma", "mail"), v => Functies.OpenScherm("mailto:", "Ik open je mailprogramma."));

            Functies.Voeg("I08", Groep, "Werkt mijn internet", "werkt mijn internet",
                Functies.W("werkt+internet", "internet+werkt", "internet+kapot", "internet+stuk", "geen internet", "is er internet", "internet+doet het"),
                v => Antwoord.Nu(InternetTest));

            Functies.Voeg("I09", Groep, "Internetsnelheid meten", "hoe snel is mijn internet",
                Functies.W("internetsnelheid", "snelheidstest", "speedtest", "snelheid+internet", "hoe snel+internet", "internettest"),
                v =>
                {
                    // Stops a second parallel measurement. The running one reports its own result
                    // through the callback it was started with.
                    if (Snelheidstest.Bezig)
                        return Antwoord.Info(Engels.T("Ik ben je internetsnelheid al aan het meten. Ik zeg het als het klaar is.",
                            "I'm already measuring your internet speed. I'll tell you when it's done."));
                    return Antwoord.Nu(() =>
                    {
                        // The result arrives later through Hulpjes.MeldVanuitAchtergrond, so this
                        // reply returns while the test is still running.
                        Snelheidstest.Start(tekst => Hulpjes.MeldVanuitAchtergrond(tekst));
                        return Engels.T("Ik meet hoe snel je internet is. Dat duurt ongeveer 25 seconden. Je kunt gewoon doorwerken. Ik zeg het als het klaar is.",
                            "I'm measuring how fast your internet is. It takes about 25 seconds. You can keep working. I'll tell you when it's done.");
                    });
                });

            // One command both reports the stored plan and sets a new one: a number in the
            // sentence decides which.
            Functies.Voeg("I30", Groep, "Mijn internetabonnement",
                "mijn internetabonnement is 1000 megabit",
                Functies.W("internetabonnement", "abonnement+megabit", "abonnement+internet"),
                v =>
                {
                    // Takes the first number in the sentence, with an optional decimal comma or
                    // dot. For example, "1000" comes from "mijn internetabonnement is 1000
                    // megabit".
                    var m = Regex.Match(v.Ruw, @"\d+(?:[.,]\d+)?");
                    // No number means a question. The reply gives the stored plan when
                    // Snelheidstest.Abonnement is above 0, and otherwise explains how to set it.
                    if (!m.Success)
                    {
                        var nu = Snelheidstest.Abonnement;
                        return Antwoord.Info(nu > 0
                            ? Engels.T("Je internetabonnement is " + nu.ToString("0") + " megabit per seconde. Anders? Zeg bijvoorbeeld: mijn internetabonnement is 500 megabit.",
                                "Your internet plan is " + nu.ToString("0") + " megabits per second. Different? Say for example: my internet plan is 500 megabits.")
                            : Engels.T("Ik weet je internetabonnement nog niet. Zeg bijvoorbeeld: mijn internetabonnement is 1000 megabit. Dat staat op je contract of op de website van je provider.",
                                "I don't know your internet plan yet. Say for example: my internet plan is 1000 megabits. You can find it in your contract or on your provider's website."));
                    }
                    double getal;
                    // The comma becomes a dot and the invariant culture is used, so "2,5" parses
                    // as 2.5 on any locale. A failed parse leaves 0, which the range check below
                    // rejects.
                    double.TryParse(m.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out getal);
                    // Accepted values lie above 0 and up to 100000 megabit.
                    if (getal <= 0 || getal > 100000)
                        return Antwoord.Info(Engels.T("Dat getal klopt niet. Zeg bijvoorbeeld: mijn internetabonnement is 1000 megabit.",
                            "That number isn't right. Say for example: my internet plan is 1000 megabits."));
                    return Antwoord.Nu(() =>
                    {
                        // Saved rounded and in invariant form under the key "abonnement". For
                        // example, "1000,6" is stored as "1001".
                        Hulpjes.ZetInstelling("abonnement", Math.Round(getal).ToString(CultureInfo.InvariantCulture));
                        return Engels.T("Goed, je internetabonnement is " + Math.Round(getal).ToString() + " megabit per seconde. Bij de snelheidstest zeg ik nu welk deel je daarvan haalt.",
                            "OK, your internet plan is " + Math.Round(getal).ToString() + " megabits per second. The speed test will now tell you what share of it you get.");
                    });
                });

            Functies.Scherm("I12", Groep, "VPN instellen", "vpn", "ms-settings:network-vpn", "Ik open de VPN-instellingen. Daar voeg je een VPN-verbinding toe of maak je verbinding.", "vpn", "vpn+verbinding");

            Functies.Scherm("I13", Groep, "Mobiele hotspot", "hotspot", "ms-settings:network-mobilehotspot", "Ik open de mobiele hotspot. Daarmee deel je het internet van deze computer met je telefoon of een ander apparaat.", "hotspot");

            // netwerkschijf koppelen: UNC-pad met \\ of //
            Functies.Speciaal("I14", Groep, "Netwerkschijf koppelen", "koppel netwerkschijf \\\\nas\\muziek als Z", 9,
                v => !IsLoskoppelen(v) && !v.Bevat("netwerklocatie") && !IsWebadres(v.Ruw) && (UncTreffer(v.Ruw) != null
                    || (!IsLijstVraag(v) && v.Bevat("netwerkschijf", "netwerkstation", "netwerkverbinding maken", "netwerkverbinding opzetten", "netwerkverbinding toevoegen", "schijf koppelen", "netwerkmap koppelen"))),
                NetwerkschijfKoppelen);

            // Needs a disconnect word and a drive word. IsLoskoppelen also counts "verwijder" with
            // netwerkschijf, so "netwerkschijf Z verwijderen" lands here.
            Functies.Speciaal("I15", Groep, "Netwerkschijf loskoppelen", "netwerkschijf Z loskoppelen", 8,
                v => IsLoskoppelen(v) && v.Bevat("netwerkschijf", "netwerkstation", "netwerkverbinding", "schijf", "station"),
                NetwerkschijfLoskoppelen);

            Functies.Voeg("I16", Groep, "Welke netwerkschijven en netwerklocaties heb ik", "welke netwerkschijven heb ik",
                Functies.W("netwerkschijven", "netwerkstations", "welke netwerk", "netwerklocaties", "gekoppelde schijven"), v => Antwoord.Nu(NetwerkOverzicht));

            // Matches a sentence with "netwerklocatie" that is not a list question. It also
            // matches an ftp, http or https address together with a keep or add word, such as
            // "ftp.voorbeeld.nl toevoegen". Removal words send the sentence to I19 instead.
            Functies.Speciaal("I17", Groep, "Netwerklocatie toevoegen, bijvoorbeeld een FTP-server", "netwerklocatie toevoegen ftp.voorbeeld.nl", 10,
                v => !v.Bevat("verwijder") && !v.Woord("wis") && !v.Woord("wissen") && !v.Woord("weg")
                    && ((v.Bevat("netwerklocatie") && !IsLijstVraag(v)) || (IsWebadres(v.Ruw) && v.Bevat("toevoeg", "vast", "onthoud", "deze pc", "blijvend", "bewaar"))),
                NetwerklocatieToevoegen);

            Functies.Speciaal("I18", Groep, "FTP-server openen in de verkenner", "open ftp-server ftp.voorbeeld.nl", 11,
                v => v.Laag.Contains("ftp://") || v.Woord("ftp") || v.Bevat("ftp server", "ftpserver"), FtpOpenen);

            Functies.Speciaal("I19", Groep, "Netwerklocatie verwijderen", "netwerklocatie Muziek verwijderen", 7,
                v => v.Bevat("netwerklocatie") && (v.Bevat("verwijder") || v.Woord("wis") || v.Woord("wissen") || v.Woord("weg")),
                NetwerklocatieVerwijderen);

            Functies.Voeg("I20", Groep, "Andere computers in het netwerk bekijken", "netwerk bekijken",
                Functies.W("netwerk bekijken", "computers in het netwerk", "andere computers", "netwerkcomputers", "apparaten in het netwerk"),
                v => Antwoord.Nu(() =>
                    Hulpjes.Start("explorer.exe", "shell:NetworkPlacesFolder")
                        ? "Ik open Netwerk in de verkenner. Daar zie je de andere computers en apparaten in je netwerk. Zie je niks? Dan staat netwerkdetectie misschien uit. Typ dan netwerkcentrum."
                        : "Het lukte niet om Netwerk te openen."));

            // NAS zoeken in het eigen netwerk, en mappen van een NAS koppelen
            Functies.Voeg("I21", Groep, "NAS zoeken in het netwerk", "zoek de nas",
                Functies.W("nas+zoek", "zoek+nas", "vind+nas", "welke nas", "nas in het netwerk", "nas+vinden", "gedeelde computers"),
                v => Antwoord.Nu(() =>
                {
                    // The scan takes seconds, so ZoekNasTekst runs in the background and produces
                    // the later message, while this reply only says the search has started.
                    Hulpjes.InAchtergrond(ZoekNasTekst);
                    return "Ik zoek in je netwerk naar een NAS en computers die mappen delen. Dat duurt een paar seconden.";
                }));

            // Lists shares without mapping them, because NasMappen gets false here and true from
            // I23.
            Functies.Speciaal("I22", Groep, "Gedeelde mappen van een NAS bekijken", "welke mappen deelt de nas", 8,
                v => !IsLoskoppelen(v) && v.Bevat("gedeelde map", "gedeelde mappen", "deelt", "mappen van de nas", "mappen op de nas", "wat staat er op de nas", "shares"),
                v => NasMappen(v, false));

            // WachtOpNas is checked first, so a bare number or "alle" after a NAS or share list
            // always comes here. Otherwise the sentence needs a connect verb plus either "nas" or
            // a server that ServerUitTekst recognises. It must contain no UNC path or web address,
            // which I14, I17 and I18 handle.
            Functies.Speciaal("I23", Groep, "NAS koppelen", "koppel de nas", 8,
                v => WachtOpNas(v) || (!IsLoskoppelen(v) && UncTreffer(v.Ruw) == null && !IsWebadres(v.Ruw) && !v.Bevat("netwerklocatie", "ftp")
                    && v.Bevat("koppel", "verbind", "aansluit", "toevoeg") && (v.Bevat("nas") || ServerUitTekst(v) != null)),
                v => WachtOpNas(v) ? NasKeuze(v) : NasMappen(v, true));

            // Uses the same matcher that NetwerkschijfNaam runs again, so the handler can rely on
            // the match succeeding.
            Functies.Speciaal("I24", Groep, "Netwerkschijf een eigen naam geven", "geef netwerkschijf Z de naam Muziek", 5,
                v => LabelTreffer(v).Success,
                NetwerkschijfNaam);

            // A pending wifi number wins. Otherwise sentences with an on or off word are excluded,
            // so "wifi aan" keeps reaching I01.
            Functies.Speciaal("I25", Groep, "Verbinden met een wifi-netwerk", "verbind met wifi, welke wifi-netwerken zijn er", 9,
                v => WachtOpWifiNummer(v) || (!v.Uit && !v.Woord("aan") && (v.Bevat("welke wifi", "wifi netwerken", "wifinetwerken", "ander wifi", "wifi kiezen", "nieuw wifi", "wifi netwerk")
                    || (v.Bevat("verbind", "verbinding maken", "maak verbinding") && v.Bevat("wifi", "draadloos", "netwerk")))),
                WifiVerbinden);
        }

        // ===================== netwerkschijf =====================

        private static bool IsLoskoppelen(Vraag v)
        {
            // "verwijder" counts as disconnecting only together with netwerkschijf or
            // netwerkstation, so "netwerklocatie verwijderen" stays with I19.
            return v.Bevat("loskoppel", "los koppel", "ontkoppel", "verbreek", "verbinding verbreken")
                || (v.Bevat("verwijder") && v.Bevat("netwerkschijf", "netwerkstation"));
        }

        private static bool IsLijstVraag(Vraag v)
        {
            // Keeps listing questions such as "welke netwerkschijven heb ik" from triggering the
            // add handlers for drives (I14) and network locations (I17).
            return v.Woord("welke") || v.Bevat("heb ik", "netwerkschijven", "netwerkstations", "netwerklocaties");
        }

        private static bool IsWebadres(string tekst)
        {
            // True for an ftp, http or https URL, or for a bare host that starts with "ftp." and
            // is followed by a domain, such as "ftp.voorbeeld.nl". Such text is kept away from UNC
            // handling.
            return Regex.IsMatch(tekst, @"(?:ftp|https?)://", RegexOptions.IgnoreCase)
                || Regex.IsMatch(tekst, @"(?:^|\s)ftp\.[\w-]+\.[a-z]{2,}", RegexOptions.IgnoreCase);
        }

        // \\pad en //pad; gebruikersnaam, schijfletter en werkwoord aan het eind gaan eraf
        private static string UncTreffer(string tekst)
        {
            // Group 1 is the server and group 2 is everything after the first separator, up to a
            // quote. The lookbehinds reject drive paths like "C:\\" and URLs: "//" counts only
            // when no colon or word character comes before it. For example, "koppel \\nas\muziek
            // als Z" gives server "nas" and remainder "muziek als Z".
            var m = Regex.Match(tekst, @"(?<![a-zA-Z]:)(?:\\\\|(?<![:\w])//)([^\s\\/""]+)[\\/]([^""]+)");
            if (!m.Success)
                return null;
            var mapNaam = m.Groups[2].Value;
            // Removes a trailing user-name clause and everything after it: "muziek gebruiker jaap"
            // becomes "muziek".
            mapNaam = Regex.Replace(mapNaam, @"\s+(?:met\s+)?(?:als\s+)?(?:gebruikersnaam|gebruiker)\s+\S+.*$", "", RegexOptions.IgnoreCase);
            // Removes a trailing drive-letter clause, so "muziek als Z" and "muziek op schijf Y:"
            // both become "muziek".
            mapNaam = Regex.Replace(mapNaam, @"\s+(?:als|op|met|onder)\s+(?:de\s+)?(?:schijfletter|letter|schijf|station)?\s*[a-zA-Z]\s*:?\s*[.!]?\s*$", "", RegexOptions.IgnoreCase);
            // Removes a trailing verb: "muziek koppelen" becomes "muziek".
            mapNaam = Regex.Replace(mapNaam, @"\s+(?:koppelen|toevoegen|maken|opzetten)\s*[.!]?\s*$", "", RegexOptions.IgnoreCase);
            // Forward slashes become backslashes, so "//nas/foto/2020" gives \\nas\foto\2020. A
            // remainder that ends up empty, as with "\\nas\" alone, returns null.
            mapNaam = mapNaam.Trim().TrimEnd('.', '!', '\\', '/').Replace('/', '\\');
            if (mapNaam.Length == 0)
                return null;
            return @"\\" + m.Groups[1].Value + @"\" + mapNaam;
        }

        // schijfletter: "als Z", "schijf Z", "station Z", "Z:"
        private static string ZoekLetter(Vraag v)
        {
            // Tries patterns on the lowercased text from strictest to loosest. The first wants a
            // letter at the very end after a keyword ("als z"), the second a keyword and a letter
            // anywhere, the third "als" or "op" followed by a one-letter word that has no
            // apostrophe or letter after it, and the last a bare "z:". The result is uppercase
            // with a colon, such as "Z:".
            var m = Regex.Match(v.Laag, @"(?:schijfletter|letter|schijf|station|als|op|onder)\s+([a-z])\s*:?\s*[.!]?\s*$");
            if (!m.Success)
                m = Regex.Match(v.Laag, @"(?:schijfletter|letter|schijf|station)\s+([a-z])\b");
            if (!m.Success)
                m = Regex.Match(v.Laag, @"\b(?:als|op)\s+([a-z])\b(?!['\w])");
            if (!m.Success)
                m = Regex.Match(v.Laag, @"(?:^|\s)([a-z]):(?:\s|$)");
            if (!m.Success)
                return null;
            return m.Groups[1].Value.ToUpperInvariant() + ":";
        }

        private static string ZoekGebruiker(Vraag v)
        {
            // Takes the word after "gebruiker" or "gebruikersnaam" from the raw text, so its case
            // is kept, and trims dots, exclamation marks and quotes from its ends.
            var m = Regex.Match(v.Ruw, @"(?:gebruikersnaam|gebruiker)\s+([^\s]+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                return null;
            return m.Groups[1].Value.Trim('.', '!', '"');
        }

        private static string VrijeLetter()
        {
            // Counts down from Z to D and returns the first letter that no drive uses, so A to C
            // are never offered. Returns null when every letter from D to Z is taken, and reads
            // the drive list again for each letter.
            for (var letter = 'Z'; letter >= 'D'; letter--)
            {
                bool bezet = false;
                foreach (var schijf in DriveInfo.GetDrives())
                {
                    if (char.ToUpperInvariant(schijf.Name[0]) == letter) { bezet = true; break; }
                }
                if (!bezet)
                    return letter + ":";
            }
            return null;
        }

        /// <summary>
        /// Turns error codes from the WNet and NetShareEnum calls into Dutch advice, and reports
        /// any other code by its number. MappenTekst and AllesKoppelen use it too.
        /// </summary>
        private static string NetwerkFout(int code)
        {
            switch (code)
            {
                case 85:
                    return "Die letter is al in gebruik. Kies een andere letter, bijvoorbeeld: als Y.";
                case 53:
                case 67:
                    return "Ik kan dat netwerkpad niet vinden. Klopt de naam? Staat de andere computer of NAS aan?";
                case 1223:
                    return "Je hebt het geannuleerd, dus ik heb niets gekoppeld.";
                case 86:
                case 1326:
                    return "De gebruikersnaam of het wachtwoord klopt niet.";
                case 1219:
                    return "Je bent al met een andere gebruikersnaam met deze computer verbonden. Koppel die eerst los.";
                case 1203:
                case 1222:
                    return "Er is geen netwerk gevonden. Heb je een netwerkverbinding?";
                case 2401:
                case 2404:
                    return "Er staan nog bestanden open op die schijf. Sluit ze eerst, en probeer het dan nog eens.";
                case 2250:
                    return "Die netwerkschijf bestaat niet.";
                default:
                    return "Het lukte niet. Windows gaf foutcode " + code + ".";
            }
        }

        /// <summary>
        /// Supplies the owner window for credential prompts, or IntPtr.Zero when none of this
        /// application's forms is active.
        /// </summary>
        private static IntPtr Venster()
        {
            var actief = Form.ActiveForm;
            return actief != null ? actief.Handle : IntPtr.Zero;
        }

        /// <summary>
        /// Without a UNC path, this opens the Windows dialog for mapping a network drive. Otherwise
        /// the drive letter is the named one or the highest free one, and a user name is optional.
        /// The connection is made only inside the callback given to Antwoord.EerstVragen, after the
        /// preview text.
        /// </summary>
        private static Antwoord NetwerkschijfKoppelen(Vraag v)
        {
            var pad = UncTreffer(v.Ruw);
            if (pad == null)
            {
                return Antwoord.Nu(() =>
                {
                    Hulpjes.Start("rundll32.exe", "shell32.dll,SHHelpShortcuts_RunDLL Connect");
                    return "Ik open het venster Netwerkverbinding maken. Je kunt het ook aan mij vragen, bijvoorbeeld: koppel netwerkschijf \\\\nas\\muziek als Z.";
                });
            }
            // A named letter isn't checked here. If it is already taken, the connect call returns
            // an error code, and NetwerkFout words that code.
            var letter = ZoekLetter(v) ?? VrijeLetter();
            if (letter == null)
                return Antwoord.Info("Alle letters zijn al in gebruik. Koppel eerst een andere netwerkschijf los.");
            var gebruiker = ZoekGebruiker(v);
            var doelPad = pad;
            var doelLetter = letter;
            var doelGebruiker = gebruiker;

            return Antwoord.EerstVragen("Ik koppel " + doelPad + " als schijf " + doelLetter.Substring(0, 1) + (doelGebruiker != null ? ", met de gebruikersnaam " + doelGebruiker : "")
                + ". Hij blijft ook na opnieuw opstarten gekoppeld. Is er een wachtwoord nodig? Dan vraagt Windows erom.", () =>
            {
                var hulp = new NETRESOURCE();
                hulp.lpLocalName = doelLetter;
                hulp.lpRemoteName = doelPad;
                int code;
                try
                {
                    // Called with a null password and the same flag value that AllesKoppelen uses.
                    // A thrown P/Invoke error becomes a general failure message.
                    code = WNetAddConnection3(Venster(), hulp, null, doelGebruiker, 0x01 | 0x08);
                }
                catch { return "Het lukte niet om de netwerkschijf te koppelen."; }
                if (code != 0)
                    return NetwerkFout(code);
                return "Klaar! " + doelPad + " staat nu in de verkenner als schijf " + doelLetter.Substring(0, 1) + ". Typ verkenner om hem te bekijken.";
            });
        }

        /// <summary>
        /// Disconnects the named letter. Without a letter, it goes ahead only when exactly one
        /// network drive exists; otherwise it says there are none or lists them.
        /// </summary>
        private static Antwoord NetwerkschijfLoskoppelen(Vraag v)
        {
            var lijst = Netwerkschijven();
            var doel = ZoekLetter(v);
            if (doel == null)
            {
                if (lijst.Count == 0)
                    return Antwoord.Info("Je hebt geen netwerkschijven gekoppeld.");
                if (lijst.Count > 1)
                    return Antwoord.Info("Welke netwerkschijf wil je loskoppelen? Je hebt: " + string.Join("; ", lijst.ToArray()) + ". Typ bijvoorbeeld: netwerkschijf Z loskoppelen.");
                // Entries look like "schijf Z, gekoppeld aan \\nas\muziek", so index 7 holds the
                // letter, because "schijf " is seven characters long.
                doel = lijst[0].Substring(7, 1) + ":";
            }
            var doelLetter = doel;

            return Antwoord.EerstVragen("Ik koppel netwerkschijf " + doelLetter.Substring(0, 1) + " los. De bestanden op de andere computer blijven gewoon bestaan.", () =>
            {
                int code;
                try
                {
                    // A named letter isn't compared with the list. A letter that is not a network
                    // drive returns an error code, which NetwerkFout words.
                    code = WNetCancelConnection2(doelLetter, 0x01, false);
                }
                catch { return "Het lukte niet om de netwerkschijf los te koppelen."; }
                if (code != 0)
                    return NetwerkFout(code);
                return "Netwerkschijf " + doelLetter.Substring(0, 1) + " is losgekoppeld.";
            });
        }

        /// <summary>
        /// Each drive of type Network becomes "schijf X", followed by its remote path when
        /// WNetGetConnection succeeds. A failed lookup only leaves the path out.
        /// NetwerkschijfLoskoppelen depends on this exact prefix.
        /// </summary>
        private static List<string> Netwerkschijven()
        {
            var lijst = new List<string>();
            foreach (var s in DriveInfo.GetDrives())
            {
                if (s.DriveType != DriveType.Network) continue;
                // A drive name such as "Z:\" becomes "Z:", the form that WNetGetConnection
                // accepts.
                var letter = s.Name.Substring(0, 2);
                var buf = new StringBuilder(512);
                var lengte = buf.Capacity;
                string doel = "";
                try { if (WNetGetConnection(letter, buf, ref lengte) == 0) doel = buf.ToString(); }
                catch { }
                lijst.Add("schijf " + letter.Substring(0, 1) + (doel.Length > 0 ? ", gekoppeld aan " + doel : ""));
            }
            return lijst;
        }

        // ===================== netwerklocaties =====================

        private static string NetwerklocatieMap()
        {
            // Network locations are folders in the roaming profile's Network Shortcuts directory,
            // and each folder name is the name the user sees, adds and removes.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Microsoft\Windows\Network Shortcuts");
        }

        /// <summary>
        /// Puts mapped drives and location folder names into one reply, using singular or plural
        /// wording. A failed folder read just counts as no locations.
        /// </summary>
        private static string NetwerkOverzicht()
        {
            var schijven = Netwerkschijven();
            var locaties = new List<string>();
            try { if (Directory.Exists(NetwerklocatieMap())) foreach (var d in Directory.GetDirectories(NetwerklocatieMap())) locaties.Add(Path.GetFileName(d)); }
            catch { }
            var tekst = new StringBuilder();
            tekst.Append(schijven.Count == 0 ? "Je hebt geen netwerkschijven gekoppeld." : "Je hebt " + (schijven.Count == 1 ? "1 netwerkschijf: " : schijven.Count + " netwerkschijven: ") + string.Join("; ", schijven.ToArray()) + ".");
            tekst.Append(" ");
            tekst.Append(locaties.Count == 0 ? "Je hebt geen netwerklocaties." : "Je hebt " + (locaties.Count == 1 ? "1 netwerklocatie: " : locaties.Count + " netwerklocaties: ") + string.Join(", ", locaties.ToArray()) + ".");
            return tekst.ToString();
        }

        private static string ZoekAdres(Vraag v)
        {
            var topMatch = Regex.Match(v.Ruw, @"((?:ftp|https?)://[^\s""]+)", RegexOptions.IgnoreCase);
            if (topMatch.Success) return topMatch.Groups[1].Value.TrimEnd('.', '!', ',');
            topMatch = Regex.Match(v.Ruw, @"(?:^|\s)(ftp\.[\w.-]+\.[a-z]{2,}(?::\d+)?(?:/[^\s""]*)?)", RegexOptions.IgnoreCase);
            if (topMatch.Success) return "ftp://" + topMatch.Groups[1].Value.TrimEnd('.', '!', ',');
            var unc = UncTreffer(v.Ruw);
            if (unc != null) return unc;
            if (v.Bevat("ftp")) {
                topMatch = Regex.Match(v.Ruw, @"(?:^|\s)((?:\d{1,3}\.){3}\d{1,3}(?::\d+)?|[\w-]+\.[\w.-]*[a-z]{2,}(?::\d+)?)(?:\s|$|[.!])", RegexOptions.IgnoreCase);
                if (topMatch.Success) return "ftp://" + topMatch.Groups[1].Value;
            }
            return null;
        }

        private static string MetGebruiker(string adres, string gebruiker)
        {
            if (gebruiker == null || !Regex.IsMatch(adres, @"^(?:ftp|https?)://", RegexOptions.IgnoreCase) || adres.Contains("@"))
                return adres;
            var plek = adres.IndexOf("://") + 3;
            return adres.Substring(0, plek) + Uri.EscapeDataString(gebruiker) + "@" + adres.Substring(plek);
        }

        private static Antwoord NetwerklocatieToevoegen(Vraag v)
        {
            var adres = ZoekAdres(v);
            if (adres == null)
                return Antwoord.Info("Welk adres wil je toevoegen? Typ bijvoorbeeld: netwerklocatie toevoegen ftp.voorbeeld.nl. Of: netwerklocatie toevoegen \\\\nas\\muziek.");
            adres = MetGebruiker(adres, ZoekGebruiker(v));
            if (adres.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) && !adres.Substring(6).Contains("/"))
                adres += "/";
            // An explicit name comes from "met de naam X", "genaamd X", "noem hem X" or "als naam
            // X" at the end of the sentence, with quotes optional.
            var naamMatch = Regex.Match(v.Ruw, @"(?:met de naam|genaamd|noem (?:hem|het)|als naam)\s+""?([^""]+?)""?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            string naam;
            if (naamMatch.Success)
                naam = naamMatch.Groups[1].Value.Trim();
            else
            {
                var hostMatch = Regex.Match(adres.TrimStart('\\'), @"^(?:\w+://)?(?:[^@/]+@)?([^/:\\]+)(?:[:/\\]+([^/\\]+))?", RegexOptions.IgnoreCase);
                naam = hostMatch.Success ? hostMatch.Groups[1].Value + (hostMatch.Groups[2].Success && hostMatch.Groups[2].Value.Length > 0 && !Regex.IsMatch(hostMatch.Groups[2].Value, @"^\d+$") ? " - " + hostMatch.Groups[2].Value : "") : "Netwerklocatie";
            }
            // Characters that are invalid in file names become "-", because the name becomes a
            // folder name.
            foreach (var teken in Path.GetInvalidFileNameChars()) naam = naam.Replace(teken, '-');
            // An existing folder with this name means the location already exists, and the request
            // is refused before anything is written.
            if (Directory.Exists(Path.Combine(NetwerklocatieMap(), naam)))
                return Antwoord.Info("Er is al een netwerklocatie met de naam " + naam + ". Kies een andere naam, bijvoorbeeld: met de naam Werk.");
            var doelAdres = adres;
            var doelNaam = naam;
            return Antwoord.EerstVragen("Ik voeg " + adres + " toe als netwerklocatie met de naam " + naam + ". Je vindt hem daarna in de verkenner, bij Deze pc. Is er een wachtwoord nodig? Dan vraagt de verkenner erom.",
                () => MaakNetwerklocatie(doelAdres, doelNaam) ? "Klaar! " + doelNaam + " staat nu in de verkenner, bij Deze pc. Typ verkenner om hem te bekijken." : "Het lukte niet om de netwerklocatie toe te voegen.");
        }

        /// <summary>
        /// Builds a location as a folder that holds desktop.ini and target.lnk, then marks the
        /// folder read-only. If any step throws, the partly built folder is deleted and false is
        /// returned.
        /// </summary>
        private static bool MaakNetwerklocatie(string adres, string naam)
        {
            var map = Path.Combine(NetwerklocatieMap(), naam);
            try
            {
                Directory.CreateDirectory(map);
                // desktop.ini met CLSID maakt het vanuit de verkenner tot een doorklikbare locatie
                var ini = Path.Combine(map, "desktop.ini");
                // Written as ASCII with CRLF line ends, then marked hidden and system.
                File.WriteAllText(ini, "[.ShellClassInfo]\r\nCLSID2={0AFACED1-E828-11D1-9187-B532F1E9575D}\r\nFlags=2\r\n", Encoding.ASCII);
                File.SetAttributes(ini, FileAttributes.Hidden | FileAttributes.System);
                var link = (IShellLinkW)new ShellLinkCom();
                IntPtr lijst = IntPtr.Zero;
                uint gekregen;
                bool helemaal = false;
                // A parsed ID list is used when parsing returns 0 and a non-null list. Otherwise,
                // including when the call throws, the shortcut gets the address as a plain path.
                // The list is freed after Save, and only when one was obtained.
                try { helemaal = SHParseDisplayName(adres, IntPtr.Zero, out lijst, 0, out gekregen) == 0 && lijst != IntPtr.Zero; }
                catch { }
                if (helemaal)
                    link.SetIDList(lijst);
                else
                    link.SetPath(adres);
                link.SetDescription(adres);
                ((System.Runtime.InteropServices.ComTypes.IPersistFile)link).Save(Path.Combine(map, "target.lnk"), true);
                if (helemaal)
                    Marshal.FreeCoTaskMem(lijst);
                // The read-only attribute is set only after both files are written. Both the
                // cleanup below and NetwerklocatieVerwijderen reset it to plain Directory before
                // deleting.
                File.SetAttributes(map, FileAttributes.ReadOnly | FileAttributes.Directory);
                Hulpjes.VerversVerkenner();
                return true;
            }
            catch
            {
                // Clears the folder's read-only flag before a recursive delete. Errors during
                // cleanup are swallowed, so the result is still false.
                try { if (Directory.Exists(map)) { File.SetAttributes(map, FileAttributes.Directory); Directory.Delete(map, true); } } catch { }
                return false;
            }
        }

        private static Antwoord FtpOpenen(Vraag v)
        {
            var adres = ZoekAdres(v);
            if (adres == null || !adres.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
                return Antwoord.Info("Welke FTP-server wil je openen? Typ bijvoorbeeld: open ftp-server ftp.voorbeeld.nl. Met een gebruikersnaam: open ftp-server ftp.voorbeeld.nl gebruiker jaap.");
            adres = MetGebruiker(adres, ZoekGebruiker(v));
            if (!adres.Substring(6).Contains("/"))
                adres += "/";
            var doel = adres;
            return Antwoord.Nu(() => Hulpjes.Start("explorer.exe", doel)
                ? "Ik open " + doel + " in de verkenner. Is er een wachtwoord nodig? Dan vraagt de verkenner erom. Wil je hem vast in Deze pc? Typ dan: netwerklocatie toevoegen " + doel + "."
                : "Het lukte niet om de FTP-server te openen.");
        }

        /// <summary>
        /// Picks the target by checking whether the lowercased sentence contains a location name,
        /// and the first hit in folder order wins. With one location and no name in the sentence,
        /// that location is used.
        /// </summary>
        private static Antwoord NetwerklocatieVerwijderen(Vraag v)
        {
            var locaties = new List<string>();
            try { if (Directory.Exists(NetwerklocatieMap())) foreach (var d in Directory.GetDirectories(NetwerklocatieMap())) locaties.Add(Path.GetFileName(d)); }
            catch { }
            if (locaties.Count == 0)
                return Antwoord.Info("Je hebt geen netwerklocaties.");
            string doel = null;
            foreach (var l in locaties)
                if (v.Laag.Contains(l.ToLowerInvariant())) { doel = l; break; }
            if (doel == null && locaties.Count == 1)
                doel = locaties[0];
            if (doel == null)
                return Antwoord.Info("Welke netwerklocatie wil je verwijderen? Je hebt: " + string.Join(", ", locaties.ToArray()) + ". Typ bijvoorbeeld: netwerklocatie " + locaties[0] + " verwijderen.");
            var map = Path.Combine(NetwerklocatieMap(), doel);
            var naam = doel;
            return Antwoord.EerstVragen("Ik haal de netwerklocatie " + naam + " weg uit Deze pc. De bestanden op de server blijven gewoon bestaan.", () =>
            {
                try
                {
                    // Resets the folder's read-only flag and makes every file Normal, which clears
                    // the hidden, system and read-only flags set by MaakNetwerklocatie, so the
                    // recursive delete isn't blocked by them.
                    File.SetAttributes(map, FileAttributes.Directory);
                    foreach (var bestand in Directory.GetFiles(map))
                        File.SetAttributes(bestand, FileAttributes.Normal);
                    Directory.Delete(map, true);
                    Hulpjes.VerversVerkenner();
                    return "De netwerklocatie " + naam + " is weg.";
                }
                catch { return "Het lukte niet om de netwerklocatie te verwijderen."; }
            });
        }

        // ===================== NAS zoeken en mappen koppelen =====================

        // Na "zoek de nas" of na een lijst met mappen wacht Maatje op een nummer (of op "alle").
        private static bool WachtOpNas(Vraag v)
        {
            // Waits only when ZoekNasTekst, NasMappen or MappenTekst left a list. "3" or "nummer
            // 3" always counts, while "alle", "allemaal" or "alles" (optionally with "koppelen")
            // counts only while a share list is pending.
            if (nasMappen == null && nasApparaten == null)
                return false;
            return Regex.IsMatch(v.T, @"^(?:nummer\s+)?\d+$") || (nasMappen != null && Regex.IsMatch(v.T, @"^(?:alle|allemaal|alles)(?: koppelen)?$"));
        }

        private static string ServerUitTekst(Vraag v)
        {
            // Matches a server after \\ or // only when a space or the end follows, with at most
            // one separator between. So "deelt \\nas" gives "nas", while "\\nas\muziek" doesn't
            // match this pattern.
            var m = Regex.Match(v.Ruw, @"(?:\\\\|(?<![:\w])//)([^\s\\/""]+)[\\/]?(?:\s|$)");
            if (m.Success)
                return m.Groups[1].Value;
            // Next, the first dotted IPv4 address in the sentence.
            m = Regex.Match(v.Ruw, @"\b(\d{1,3}(?:\.\d{1,3}){3})\b");
            if (m.Success)
                return m.Groups[1].Value;
            // Last, the word after "nas", "server" or "computer", unless it is one of the listed
            // verbs or filler words. "koppel nas opslag1" gives "opslag1"; "koppel de nas" has no
            // word after "nas" and gives null.
            m = Regex.Match(v.Ruw, @"\b(?:nas|server|computer)\s+([A-Za-z0-9][\w.-]*)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                var woord = m.Groups[1].Value.ToLowerInvariant();
                if (Array.IndexOf(new[] { "koppelen", "koppel", "zoeken", "bekijken", "toevoegen", "mappen", "map", "netwerk", "verbinden", "aansluiten", "van", "op", "in", "aan", "met", "de", "het", "als", "en", "deelt", "delen", "is" }, woord) < 0)
                    return m.Groups[1].Value;
            }
            return null;
        }

        /// <summary>
        /// Checks each active, non-loopback IPv4 address's range, skipping 169.254 addresses, for
        /// hosts that accept TCP on port 445, leaving out this machine's own addresses. Each hit
        /// becomes "name|ip" when a reverse lookup answers within 1.5 seconds, and the bare ip
        /// otherwise. This blocks for at least 1.5 seconds, and its callers here run it through
        /// Hulpjes.InAchtergrond.
        /// </summary>
        private static List<string> ZoekNas()
        {
            var kandidaten = new List<string>();
            var eigen = new List<string>();
            try
            {
                foreach (var netwerk in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (netwerk.OperationalStatus != OperationalStatus.Up || netwerk.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    foreach (var adres in netwerk.GetIPProperties().UnicastAddresses)
                    {
                        if (adres.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                            continue;
                        var b = adres.Address.GetAddressBytes();
                        if (b[0] == 169 && b[1] == 254)
                            continue;
                        eigen.Add(adres.Address.ToString());
                        for (int i = 1; i < 255; i++)
                        {
                            var ip = b[0] + "." + b[1] + "." + b[2] + "." + i;
                            if (!kandidaten.Contains(ip)) kandidaten.Add(ip);
                        }
                    }
                }
            }
            catch { }
            // Own addresses are removed only after all ranges are built, so another adapter's
            // range can't add them back.
            foreach (var ip in eigen)
                kandidaten.Remove(ip);

            // alle adressen tegelijk proberen op poort 445, en dan 1,5 seconde wachten
            var sockets = new List<System.Net.Sockets.Socket>();
            var pogingen = new List<IAsyncResult>();
            var bereikbaar = new List<string>();
            foreach (var ip in kandidaten)
            {
                try
                {
                    // Every connect is started without waiting. If creating or starting one
                    // throws, that address is simply skipped.
                    var s = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    pogingen.Add(s.BeginConnect(IPAddress.Parse(ip), 445, null, null));
                    sockets.Add(s);
                }
                catch { }
            }
            // One shared wait for all attempts. Any attempt not finished by then counts as
            // unreachable, and its socket is closed below.
            System.Threading.Thread.Sleep(1500);
            for (int i = 0; i < sockets.Count; i++)
            {
                // A refused connection throws in EndConnect, and the catch treats that as
                // unreachable. Only a socket that is connected adds its remote address.
                try { if (pogingen[i].IsCompleted) { sockets[i].EndConnect(pogingen[i]); if (sockets[i].Connected) bereikbaar.Add(((IPEndPoint)sockets[i].RemoteEndPoint).Address.ToString()); } } catch { }
                try { sockets[i].Close(); } catch { }
            }

            // naam opzoeken, maar nooit te lang wachten
            var lijst = new List<string>();
            foreach (var ip in bereikbaar)
            {
                string naam = null;
                try
                {
                    var s1 = Dns.BeginGetHostEntry(ip, null, null);
                    // Each reverse lookup waits at most 1.5 seconds. Only the first label is kept,
                    // so "nas.lan" becomes "nas", and a name equal to the ip is ignored.
                    if (s1.AsyncWaitHandle.WaitOne(1500))
                    {
                        var hostnaam = Dns.EndGetHostEntry(s1).HostName;
                        if (!string.IsNullOrEmpty(hostnaam) && hostnaam != ip)
                            naam = hostnaam.Split('.')[0];
                    }
                }
                catch { }
                lijst.Add(naam != null ? naam + "|" + ip : ip);
            }
            return lijst;
        }

        private static string ApparaatTekst(string item)
        {
            var delen = item.Split('|');
            if (delen.Length != 2)
                return item;
            return delen[0] + ", met IP-adres " + delen[1];
        }

        /// <summary>
        /// On a hit, stores the list as nasApparaten and clears nasMappen, so the next bare number
        /// picks a device in NasKeuze. The callback registered under "nas" clears both lists. When
        /// nothing is found, the earlier state stays as it was.
        /// </summary>
        private static string ZoekNasTekst()
        {
            var lijst = ZoekNas();
            if (lijst.Count == 0)
                return "Ik heb geen NAS of computer gevonden die mappen deelt. Staat de NAS aan, en zit hij in hetzelfde netwerk? Weet je het IP-adres? Typ dan bijvoorbeeld: welke mappen deelt 192.168.1.20.";
            nasApparaten = lijst;
            nasMappen = null;
            Functies.Wacht("nas", () => { nasApparaten = null; nasMappen = null; });
            var tekst = new StringBuilder();
            tekst.Append(lijst.Count == 1 ? "Ik heb 1 apparaat gevonden dat mappen deelt:" : "Ik heb " + lijst.Count + " apparaten gevonden die mappen delen:");
            for (int i = 0; i < lijst.Count; i++)
                tekst.Append("\r\n").Append(i + 1).Append(". ").Append(ApparaatTekst(lijst[i]));
            tekst.Append("\r\nTyp het nummer om te kiezen. Dan laat ik zien welke mappen het deelt.");
            return tekst.ToString();
        }

        // gedeelde mappen van een server ophalen, desnoods na aanmelden bij de server
        private static List<string> GedeeldeMappen(string server, IntPtr venster, out int fout)
        {
            // Full UNC paths such as \\nas\muziek are collected here; the sort at the end fixes
            // their numbering.
            var lijst = new List<string>();
            // Leading slashes and backslashes are stripped and "\\" is added, so "nas", "\\nas"
            // and "//nas" all become \\nas.
            var doel = @"\\" + server.TrimStart('\\', '/');
            IntPtr buffer;
            int gelezen, totaal, verder = 0;
            fout = NetShareEnum(doel, 1, out buffer, -1, out gelezen, out totaal, ref verder);
            // On code 5, or on the codes that NetwerkFout words as a wrong name or password or
            // another user, an IPC$ connection is made so Windows can ask for credentials. The
            // enumeration is then retried once.
            if (fout == 5 || fout == 1326 || fout == 86 || fout == 1219)
            {
                var hulp = new NETRESOURCE();
                hulp.dwType = 0;
                hulp.lpRemoteName = doel + @"\IPC$";
                if (WNetAddConnection3(venster, hulp, null, null, 0x08) == 0)
                    fout = NetShareEnum(doel, 1, out buffer, -1, out gelezen, out totaal, ref verder);
            }
            // Any other failure returns an empty list and leaves the code in fout. Code 234 is let
            // through like 0, so the records that were read are still used.
            if (fout != 0 && fout != 234)
                return lijst;
            try
            {
                int grootte = Marshal.SizeOf(typeof(SHARE_INFO_1));
                // Records lie back to back, so entry i sits at the buffer address plus i times the
                // struct size.
                for (int i = 0; i < gelezen; i++)
                {
                    var s = (SHARE_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * grootte), typeof(SHARE_INFO_1));
                    // Keeps entries by their type flags and drops every name that ends in "$",
                    // such as IPC$.
                    if ((s.Soort & 0xFF) == 0 && (s.Soort & 0x80000000) == 0 && !s.Naam.EndsWith("$"))
                        lijst.Add(doel + @"\" + s.Naam);
                }
            }
            finally { NetApiBufferFree(buffer); }
            // Reset so that the 234 case reaches callers as success.
            fout = 0;
            // Sorted case-insensitively before MappenTekst numbers and stores the list, so a
            // number the user types later in NasKeuze picks the share that was shown with it.
            lijst.Sort(StringComparer.OrdinalIgnoreCase);
            return lijst;
        }

        // gedeelde mappen van een server opzoeken, en dan eventueel meteen koppelen
        private static Antwoord NasMappen(Vraag v, bool koppelen)
        {
            // With no server in the sentence, a background scan runs. Finding nothing gives
            // advice. Finding one or more devices stores nasApparaten and asks for a number, and
            // for a single device the reply asks the user to type 1.
            var server = ServerUitTekst(v);
            if (server == null)
            {
                return Antwoord.Nu(() =>
                {
                    Hulpjes.InAchtergrond(() => { var l = ZoekNas(); if (l.Count == 0) return "Ik heb geen NAS gevonden in je netwerk. Weet je het IP-adres of de naam? Typ dan bijvoorbeeld: koppel nas 192.168.1.20."; if (l.Count > 1) { nasApparaten = l; nasMappen = null; Functies.Wacht("nas", () => { nasApparaten = null; nasMappen = null; }); var t = new StringBuilder("Ik heb meer apparaten gevonden. Welke bedoel je? Typ het nummer."); for (int i = 0; i < l.Count; i++) t.Append("\r\n").Append(i + 1).Append(". ").Append(ApparaatTekst(l[i])); return t.ToString(); } nasApparaten = l; nasMappen = null; Functies.Wacht("nas", () => { nasApparaten = null; nasMappen = null; }); return "Ik heb 1 apparaat gevonden: " + ApparaatTekst(l[0]) + ". Typ 1 om de gedeelde mappen te zien en te koppelen."; });
                    return "Ik zoek de NAS in je netwerk. Dat duurt een paar seconden.";
                });
            }
            return MappenVan(server, koppelen);
        }

        /// <summary>
        /// The owner window is read here and passed into the background work, so a credential
        /// prompt from GedeeldeMappen has a parent.
        /// </summary>
        private static Antwoord MappenVan(string server, bool koppelen)
        {
            return Antwoord.Nu(() =>
            {
                var venster = Venster();
                Hulpjes.InAchtergrond(() => MappenTekst(server, venster));
                return "Ik kijk welke mappen " + server + " deelt. Even geduld.";
            });
        }

        /// <summary>
        /// Codes 53, 2114 and 1222 are reported as the server being unreachable, and other codes go
        /// through NetwerkFout. On success, the full UNC paths are stored as nasMappen and
        /// nasApparaten is cleared, while the reply shows only the share names: "\\nas\muziek" is
        /// listed as "muziek".
        /// </summary>
        private static string MappenTekst(string server, IntPtr venster)
        {
            int fout;
            var mappen = GedeeldeMappen(server, venster, out fout);
            if (fout == 53 || fout == 2114 || fout == 1222)
                return "Ik kan " + server + " niet bereiken. Staat hij aan, en klopt de naam of het IP-adres?";
            if (fout != 0)
                return "Ik kan de gedeelde mappen van " + server + " niet opvragen. " + NetwerkFout(fout);
            if (mappen.Count == 0)
                return server + " deelt geen mappen, of je hebt er geen toegang toe.";
            nasMappen = mappen;
            nasApparaten = null;
            Functies.Wacht("nas", () => { nasApparaten = null; nasMappen = null; });
            var tekst = new StringBuilder();
            tekst.Append(server).Append(mappen.Count == 1 ? " deelt 1 map:" : " deelt " + mappen.Count + " mappen:");
            for (int i = 0; i < mappen.Count; i++)
                tekst.Append("\r\n").Append(i + 1).Append(". ").Append(mappen[i].Substring(mappen[i].LastIndexOf('\\') + 1));
            tekst.Append("\r\nTyp het nummer van de map die je wilt koppelen. Of typ alle, dan koppel ik ze allemaal.");
            return tekst.ToString();
        }

        /// <summary>
        /// A pending share list wins over a device list. The list is taken and cleared first; an
        /// out-of-range number restores it and registers the "nas" reset again, so the user can
        /// retry. A valid share number becomes the sentence "koppel netwerkschijf \\server\share"
        /// for NetwerkschijfKoppelen, which then picks the highest free letter and asks for
        /// confirmation.
        /// </summary>
        private static Antwoord NasKeuze(Vraag v)
        {
            if (nasMappen != null)
            {
                var mappen = nasMappen;
                nasMappen = null;
                // Checks only the prefix here, because WachtOpNas has already required the full
                // form.
                if (Regex.IsMatch(v.T, @"^(?:alle|allemaal|alles)"))
                    return AllesKoppelen(mappen);
                if (v.Getal < 1 || v.Getal > mappen.Count)
                {
                    nasMappen = mappen;
                    Functies.Wacht("nas", () => { nasApparaten = null; nasMappen = null; });
                    return Antwoord.Info("Typ een nummer van 1 tot en met " + mappen.Count + ", of typ alle.");
                }
                return NetwerkschijfKoppelen(new Vraag("koppel netwerkschijf " + mappen[v.Getal - 1]));
            }
            var lijst = nasApparaten;
            nasApparaten = null;
            if (v.Getal < 1 || v.Getal > lijst.Count)
            {
                nasApparaten = lijst;
                Functies.Wacht("nas", () => { nasApparaten = null; nasMappen = null; });
                return Antwoord.Info("Typ een nummer van 1 tot en met " + lijst.Count + ".");
            }
            var delen = lijst[v.Getal - 1].Split('|');
            return MappenVan(delen[delen.Length - 1], true);
        }

        // alle mappen koppelen, met vrije letters vanaf Z
        private static Antwoord AllesKoppelen(List<string> mappen)
        {
            // Collects the first letter of every drive, then takes free letters from Z down to D
            // until there is one for each share. For three shares with Z and Y in use, that gives
            // X, W and V, paired with the shares in list order.
            var beschikbaar = new List<string>();
            var bezet = new List<string>();
            foreach (var s in DriveInfo.GetDrives())
                bezet.Add(s.Name.Substring(0, 1).ToUpperInvariant());
            for (char letter = 'Z'; letter >= 'D' && beschikbaar.Count < mappen.Count; letter--)
                if (!bezet.Contains(letter.ToString()))
                    beschikbaar.Add(letter + ":");
            // All or nothing: if there are fewer free letters than shares, the whole request is
            // refused before any mapping is done.
            if (beschikbaar.Count < mappen.Count)
                return Antwoord.Info("Er zijn niet genoeg vrije letters om alle " + mappen.Count + " mappen te koppelen. Kies er een paar met hun nummer.");
            var tekstMappen = new StringBuilder();
            for (int i = 0; i < mappen.Count; i++)
                tekstMappen.Append(i == 0 ? "" : "; ").Append(mappen[i].Substring(mappen[i].LastIndexOf('\\') + 1)).Append(" als schijf ").Append(beschikbaar[i].Substring(0, 1));
            return Antwoord.EerstVragen("Ik koppel alle " + mappen.Count + " mappen: " + tekstMappen + ". Is er een wachtwoord nodig? Dan vraagt Windows erom.", () =>
            {
                // Each share is mapped on its own with the same flags as NetwerkschijfKoppelen,
                // and a failure doesn't stop the others. fout holds the message of the last
                // failure; a thrown call counts as -1 and sets the message to null.
                var gelukt = 0;
                string fout = null;
                for (int i = 0; i < mappen.Count; i++)
                {
                    var hulp = new NETRESOURCE();
                    hulp.lpLocalName = beschikbaar[i];
                    hulp.lpRemoteName = mappen[i];
                    int code;
                    try { code = WNetAddConnection3(Venster(), hulp, null, null, 0x01 | 0x08); }
                    catch { code = -1; }
                    if (code == 0)
                        gelukt++;
                    else
                        fout = code > 0 ? NetwerkFout(code) : null;
                }
                if (gelukt == mappen.Count)
                    return "Klaar! Alle " + gelukt + " mappen zijn gekoppeld. Je vindt ze in de verkenner, bij Deze pc.";
                // Partial result, for example "2 van de 3 mappen zijn gekoppeld." followed by the
                // last error message if there is one.
                return gelukt + " van de " + mappen.Count + " mappen zijn gekoppeld." + (fout != null ? " " + fout : "");
            });
        }

        /// <summary>
        /// Accepts two forms. One is "geef" or "noem" with an optional "de", then netwerkschijf,
        /// netwerkstation or schijf, a letter, an optional "de naam", and the name. The other is
        /// "hernoem", "wijzig de naam van" or "verander de naam van" with netwerkschijf or
        /// netwerkstation, a letter, then "naar" or "in" and the name. Group 1 is the letter and
        /// group 2 the name, without a trailing "." or "!".
        /// </summary>
        private static System.Text.RegularExpressions.Match LabelTreffer(Vraag v)
        {
            var m = Regex.Match(v.Ruw, @"^\s*(?:geef|noem)\s+(?:de\s+)?(?:netwerkschijf|netwerkstation|schijf)\s+([a-zA-Z])\s*:?\s+(?:de\s+naam\s+)?(.+?)\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            if (m.Success)
                return m;
            return Regex.Match(v.Ruw, @"^\s*(?:hernoem|wijzig de naam van|verander de naam van)\s+(?:de\s+)?(?:netwerkschijf|netwerkstation)\s+([a-zA-Z])\s*:?\s+(?:naar|in)\s+(.+?)\s*[.!]?\s*$", RegexOptions.IgnoreCase);
        }

        // de naam staat als _LabelFromReg bij MountPoints2 van de verkenner, per gebruiker
        private static Antwoord NetwerkschijfNaam(Vraag v)
        {
            // Matched again here; the I24 predicate has already made sure this succeeds.
            var m = LabelTreffer(v);
            var letter = m.Groups[1].Value.ToUpperInvariant() + ":";
            // Straight and curly quotes are both trimmed, so "“Muziek”" becomes Muziek.
            var naam = m.Groups[2].Value.Trim().Trim('"', '“', '”');
            var buf = new StringBuilder(512);
            var lengte = buf.Capacity;
            int code;
            // Only a letter that WNetGetConnection resolves counts as a network drive. Any nonzero
            // code, or an exception mapped to -1, gives the not-a-network-drive reply.
            try { code = WNetGetConnection(letter, buf, ref lengte); } catch { code = -1; }
            if (code != 0)
                return Antwoord.Info("Schijf " + letter.Substring(0, 1) + " is geen netwerkschijf. Typ welke netwerkschijven heb ik.");
            var unc = buf.ToString();
            // The key name is the remote path with every backslash replaced by "#", so
            // \\nas\muziek becomes ##nas#muziek.
            var sleutel = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + unc.Replace('\\', '#');
            return Antwoord.EerstVragen("Ik geef netwerkschijf " + letter.Substring(0, 1) + " de naam " + naam + ". Zo heet hij voortaan in de verkenner.", () =>
            {
                if (!Hulpjes.ZetTekst(sleutel, "_LabelFromReg", naam))
                    return "Het lukte niet om de naam te veranderen.";
                Hulpjes.VerversVerkenner();
                return "Klaar! Netwerkschijf " + letter.Substring(0, 1) + " heet nu " + naam + ". Heb je de verkenner open? Druk dan op F5.";
            });
        }

        // ===================== wifi verbinden =====================

        // Maatje vraagt om het wachtwoord van een wifi-netwerk.
        public static bool WachtOpWifiWachtwoord { get { return wifiWachtwoordVoor != null; } }

        /// <summary>
        /// True only after WifiVerbinden has shown a numbered list, and accepts "4" or "nummer 4".
        /// </summary>
        private static bool WachtOpWifiNummer(Vraag v)
        {
            return wifiKeuzes != null && Regex.IsMatch(v.T, @"^(?:nummer\s+)?\d+$");
        }

        /// <summary>
        /// One scanned network. Signaal is the highest percentage seen among its access points,
        /// Beveiliging is the first authentication text seen, and Open is derived from it.
        /// </summary>
        private class WifiNetwerk
        {
            public string Naam;
            public int Signaal;
            public bool Open;
            public string Beveiliging = "";
        }

        /// <summary>
        /// Parses "netsh wlan show networks mode=bssid" line by line. An "SSID n : name" line
        /// starts or reuses a network; an empty name skips the lines that follow it. Percentage
        /// lines raise Signaal, and the first authentication line, English or Dutch, sets the
        /// security. Returns the list sorted strongest first, or empty on a netsh failure or when
        /// location looks required.
        /// </summary>
        private static List<WifiNetwerk> ScanWifi()
        {
            var lijst = new List<WifiNetwerk>();
            string uit;
            bool gelukt = Hulpjes.Draai("netsh.exe", "wlan show networks mode=bssid", out uit);
            // Location counts as required when the output mentions "location" or "locatie" and
            // contains no "SSID n" line at all. WifiVerbinden reads this flag after the scan.
            wifiLocatieNodig = Regex.IsMatch(uit ?? "", @"location|locatie", RegexOptions.IgnoreCase)
                && !Regex.IsMatch(uit ?? "", @"^\s*SSID\s+\d+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (!gelukt || wifiLocatieNodig)
                return lijst;
            WifiNetwerk huidig = null;
            foreach (var r in uit.Split('\n'))
            {
                string regel = r.Trim();
                var naam = Regex.Match(regel, @"^SSID\s+\d+\s*:\s*(.*)$", RegexOptions.IgnoreCase);
                if (naam.Success)
                {
                    huidig = null;
                    var n = naam.Groups[1].Value.Trim();
                    if (n.Length > 0)
                    {
                        // One SSID seen through several access points merges into one entry by
                        // exact name.
                        huidig = lijst.Find(w => w.Naam == n);
                        if (huidig == null)
                        {
                            huidig = new WifiNetwerk();
                            huidig.Naam = n;
                            lijst.Add(huidig);
                        }
                    }
                    continue;
                }
                if (huidig == null)
                    continue;
                // Any line with ": 80%" counts as signal. With access points at 62% and 80%, the
                // network keeps 80.
                var signaal = Regex.Match(regel, @":\s*(\d{1,3})\s*%");
                if (signaal.Success)
                {
                    int p = int.Parse(signaal.Groups[1].Value);
                    if (p > huidig.Signaal)
                        huidig.Signaal = p;
                    continue;
                }
                var auth = Regex.Match(regel, @"^(?:Authentication|Verificatie|Authentificatie|Verificatiemethode)\s*:\s*(.*)$", RegexOptions.IgnoreCase);
                if (auth.Success && huidig.Beveiliging.Length == 0)
                {
                    huidig.Beveiliging = auth.Groups[1].Value.Trim();
                    // Open when the authentication text starts with "open", in any case.
                    huidig.Open = huidig.Beveiliging.ToLowerInvariant().StartsWith("open");
                }
            }
            lijst.Sort((x, y) => y.Signaal.CompareTo(x.Signaal));
            return lijst;
        }

        /// <summary>
        /// Examples: 80 gives sterk, 50 gives goed, 30 gives matig and 10 gives zwak.
        /// </summary>
        private static string SignaalTekst(int p)
        {
            if (p >= 75) return "sterk signaal";
            if (p >= 45) return "goed signaal";
            if (p >= 25) return "matig signaal";
            return "zwak signaal";
        }

        /// <summary>
        /// Looks for a line in "netsh wlan show profiles" whose text after its first colon equals
        /// the name exactly. A failed netsh run counts as no profile.
        /// </summary>
        private static bool HeeftProfiel(string naam)
        {
            string uit;
            if (!Hulpjes.Draai("netsh.exe", "wlan show profiles", out uit))
                return false;
            foreach (var regel in uit.Split('\n'))
            {
                int p = regel.IndexOf(':');
                if (p > 0 && regel.Substring(p + 1).Trim() == naam)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A pending number picks from wifiKeuzes; otherwise the networks are scanned again. A name
        /// in the sentence, as in "verbind met wifi Thuis", connects directly, trying an exact
        /// case-insensitive match first and then a substring. Otherwise the 15 strongest networks
        /// at most are listed and kept for the next number.
        /// </summary>
        private static Antwoord WifiVerbinden(Vraag v)
        {
            if (WachtOpWifiNummer(v))
            {
                var lijst = wifiKeuzes;
                // Cleared before the check; a wrong number puts the list back so the user can try
                // again.
                wifiKeuzes = null;
                if (v.Getal < 1 || v.Getal > lijst.Count)
                {
                    wifiKeuzes = lijst;
                    return Antwoord.Info("Typ een nummer van 1 tot en met " + lijst.Count + ".");
                }
                return Kies(lijst[v.Getal - 1]);
            }
            var netwerken = ScanWifi();
            // An empty scan with the location flag set opens the location settings rather than
            // suggesting that wifi is off.
            if (netwerken.Count == 0 && wifiLocatieNodig)
                return Functies.OpenScherm("ms-settings:privacy-location", "Windows laat me de wifi-netwerken pas zien als locatie aan staat. Ik open de instellingen voor locatie. Zet Locatievoorzieningen aan. Typ daarna nog eens: verbind met wifi.");
            if (netwerken.Count == 0)
                return Antwoord.Info("Ik zie geen wifi-netwerken. Staat wifi aan? Typ anders: wifi aan.");
            var naamMatch = Regex.Match(v.Ruw, @"(?:met|naar)\s+(?:het\s+)?(?:wifi(?:-?\s?netwerk)?|netwerk)\s+""?(.+?)""?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            if (naamMatch.Success)
            {
                var n = naamMatch.Groups[1].Value.Trim();
                var gevonden = netwerken.Find(w => string.Equals(w.Naam, n, StringComparison.OrdinalIgnoreCase)) ?? netwerken.Find(w => w.Naam.ToLowerInvariant().Contains(n.ToLowerInvariant()));
                if (gevonden != null)
                    return Kies(gevonden);
            }
            // At most 15 networks are shown, and the numbers 1 to 15 match indexes in the stored
            // sublist.
            int aantal = Math.Min(netwerken.Count, 15);
            wifiKeuzes = netwerken.GetRange(0, aantal);
            var tekst = new StringBuilder("Deze wifi-netwerken zijn er. Typ het nummer van het netwerk waarmee je wilt verbinden.");
            for (int i = 0; i < aantal; i++)
                tekst.Append("\r\n").Append(i + 1).Append(". ").Append(netwerken[i].Naam).Append(", ").Append(SignaalTekst(netwerken[i].Signaal)).Append(netwerken[i].Open ? ", zonder wachtwoord" : "");
            return Antwoord.Info(tekst.ToString());
        }

        /// <summary>
        /// Decides whether this code can create a profile itself. Open networks, unknown security,
        /// and WPA texts marked personal, PSK or SAE (in English or Dutch) qualify, while
        /// ENTERPRISE or ZAKELIJK does not.
        /// </summary>
        private static bool KanZelfVerbinden(WifiNetwerk w)
        {
            if (w.Open)
                return true;
            var b = w.Beveiliging.ToUpperInvariant();
            if (b.Length == 0)
                return true; // onbekend = persoonlijk wachtwoord, Maatje zal wachtwoord vragen
            return b.Contains("WPA") && !b.Contains("ENTERPRISE") && !b.Contains("ZAKELIJK") && (b.Contains("PERSONAL") || b.Contains("PERSOONLIJK") || b.Contains("PSK") || b.Contains("SAE"));
        }

        /// <summary>
        /// With an existing profile or an open network, it asks for confirmation and connects in
        /// the background without a password. A supported secured network is stored in
        /// wifiWachtwoordVoor, which makes WachtOpWifiWachtwoord true, and the question is marked
        /// Geheim. Unsupported types without a profile open the wifi settings.
        /// </summary>
        private static Antwoord Kies(WifiNetwerk w)
        {
            bool profiel = HeeftProfiel(w.Naam);
            if (!profiel && !KanZelfVerbinden(w))
            {
                return Functies.OpenScherm("ms-settings:network-wifi", "Met dit soort netwerk kan ik zelf geen verbinding maken. Ik open het wifi-scherm. Kies daar Beschikbare netwerken tonen, en dan " + w.Naam + ".");
            }
            if (w.Open || profiel)
            {
                var waarschuwing = w.Open ? " Let op: dit netwerk heeft geen wachtwoord. Anderen kunnen misschien meekijken wat je doet." : "";
                return Antwoord.EerstVragen("Ik maak verbinding met " + w.Naam + "." + waarschuwing, () => { Hulpjes.InAchtergrond(() => Verbind(w, null)); return "Ik maak verbinding met " + w.Naam + ". Een momentje."; });
            }
            wifiWachtwoordVoor = w;
            var vraag = Antwoord.Info("Wat is het wachtwoord van " + w.Naam + "? Typ het, en druk op Enter. Wat je typt, zie je niet op het scherm, en het komt niet in het gesprek. Typ stop om te stoppen.");
            vraag.Geheim = true;
            return vraag;
        }

        /// <summary>
        /// Takes and clears the pending network first. "stop", "annuleer" or empty normalised text
        /// cancels, and a password shorter than 8 characters sets the wait again. The length check
        /// uses the raw text, while the cancel words are compared after normalising.
        /// </summary>
        public static Antwoord WifiWachtwoord(string wachtwoord)
        {
            var w = wifiWachtwoordVoor;
            wifiWachtwoordVoor = null;
            var schoon = Hulpjes.Normaliseer(wachtwoord);
            if (schoon == "stop" || schoon == "annuleer" || schoon.Length == 0)
                return Antwoord.Info("Oké, ik maak geen verbinding.");
            if (wachtwoord.Length < 8)
            {
                // een wifi-wachtwoord heeft minstens 8 tekens, dus opnieuw vragen
                wifiWachtwoordVoor = w;
                var opnieuw = Antwoord.Info("Een wifi-wachtwoord heeft minstens 8 tekens. Typ het nog eens, of typ stop.");
                opnieuw.Geheim = true;
                return opnieuw;
            }
            var ww = wachtwoord;
            return Antwoord.Nu(() => { Hulpjes.InAchtergrond(() => Verbind(w, ww)); return "Ik maak verbinding met " + w.Naam + ". Een momentje."; });
        }

        /// <summary>
        /// Refuses names with a double quote, because the name is placed inside quoted netsh
        /// arguments. A profile is written only when a password is given, or for an open network
        /// that has none yet. After the connect command, the connected SSIDs are checked once a
        /// second for up to 12 seconds. A profile added by this call is deleted again if connecting
        /// fails.
        /// </summary>
        private static string Verbind(WifiNetwerk w, string wachtwoord)
        {
            if (w.Naam.Contains("\""))
                return "Het lukte niet om te verbinden met " + w.Naam + ".";
            bool nieuw = false;
            if (wachtwoord != null || (w.Open && !HeeftProfiel(w.Naam)))
            {
                var b = w.Beveiliging.ToUpperInvariant();
                // Authentication comes from the scan text: WPA3 or SAE gives WPA3SAE, WPA without
                // WPA2 gives WPAPSK, and anything else, including empty text, gives WPA2PSK.
                // Encryption is AES unless the network is open.
                string auth = w.Open ? "open" : (b.Contains("WPA3") || b.Contains("SAE") ? "WPA3SAE" : (!b.Contains("WPA2") && b.Contains("WPA") ? "WPAPSK" : "WPA2PSK"));
                var encryp = w.Open ? "none" : "AES";
                // Escaped so that names containing &, < or > stay valid XML in both name elements.
                var naam = System.Security.SecurityElement.Escape(w.Naam);
                var xml = new StringBuilder();
                xml.Append("<?xml version=\"1.0\"?>\r\n<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">\r\n");
                xml.Append("<name>").Append(naam).Append("</name>\r\n<SSIDConfig><SSID><name>").Append(naam).Append("</name></SSID></SSIDConfig>\r\n");
                xml.Append("<connectionType>ESS</connectionType>\r\n<connectionMode>auto</connectionMode>\r\n<MSM><security>\r\n");
                xml.Append("<authEncryption><authentication>").Append(auth).Append("</authentication><encryption>").Append(encryp).Append("</encryption><useOneX>false</useOneX></authEncryption>\r\n");
                if (!w.Open)
                    xml.Append("<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>").Append(System.Security.SecurityElement.Escape(wachtwoord)).Append("</keyMaterial></sharedKey>\r\n");
                xml.Append("</security></MSM>\r\n</WLANProfile>\r\n");
                // A unique temp file name, and the finally block deletes the file whether netsh
                // succeeds or not.
                var pad = Path.Combine(Path.GetTempPath(), "maatje_wifi_" + Guid.NewGuid().ToString("N") + ".xml");
                try
                {
                    File.WriteAllText(pad, xml.ToString(), new UTF8Encoding(false));
                    if (!Hulpjes.Draai("netsh.exe", "wlan add profile filename=\"" + pad + "\" user=current"))
                        return "Het lukte niet om het netwerk " + w.Naam + " toe te voegen.";
                    nieuw = true;
                }
                finally
                {
                    try { File.Delete(pad); } catch { }
                }
            }
            // The return value is ignored; success is judged only by checking the connected SSIDs
            // afterwards.
            Hulpjes.Draai("netsh.exe", "wlan connect name=\"" + w.Naam + "\"");
            for (int i = 0; i < 12; i++)
            {
                System.Threading.Thread.Sleep(1000);
                if (VerbondenMet(w.Naam))
                    return "Gelukt! Je bent verbonden met " + w.Naam + ".";
            }
            if (nieuw)
            {
                Hulpjes.Draai("netsh.exe", "wlan delete profile name=\"" + w.Naam + "\" interface=*");
                if (wachtwoord != null)
                    return "Het lukte niet om te verbinden met " + w.Naam + ". Misschien klopt het wachtwoord niet. Probeer het nog eens: typ verbind met wifi.";
            }
            return "Het lukte niet om te verbinden met " + w.Naam + ". Staat de router aan, en ben je dichtbij genoeg?";
        }

        /// <summary>
        /// Whether an adapter is connected to the wifi network naam (by SSID, as read by VerbondenNetwerken).
        /// </summary>
        private static bool VerbondenMet(string naam)
        {
            return VerbondenNetwerken().Contains(naam);
        }

        /// <summary>
        /// The SSIDs of the connected adapters ("" for one without an SSID), read from "netsh wlan
        /// show interfaces" in English or Dutch. A "name" line starts a new interface block and
        /// resets the state, so a connected state on one adapter is never paired with the SSID of
        /// another.
        /// </summary>
        internal static List<string> VerbondenNetwerken()
        {
            string uit;
            Hulpjes.Draai("netsh.exe", "wlan show interfaces", out uit);
            var netwerken = new List<string>();
            bool verbonden = false;
            string ssid = null;
            // A final "name:" line is appended, so the last interface block is added to the result
            // like the ones before it.
            foreach (var regel in ((uit ?? "") + "\nname:").Split('\n'))
            {
                // Splits at the first colon, and lines without one are skipped. Because the key is
                // compared exactly, a "BSSID" line never counts as "ssid".
                var m = Regex.Match(regel.Trim(), @"^([^:]+?)\s*:\s*(.*)$");
                if (!m.Success)
                    continue;
                var sleutel = m.Groups[1].Value.Trim().ToLowerInvariant();
                var waarde = m.Groups[2].Value.Trim();
                if (sleutel == "name" || sleutel == "naam")
                {
                    if (verbonden) netwerken.Add(ssid ?? "");
                    verbonden = false;
                    ssid = null;
                }
                else if (sleutel == "state" || sleutel == "status" || sleutel == "staat")
                {
                    var s = waarde.ToLowerInvariant();
                    // Only "connected" or "verbonden", in any case, mark the current block as
                    // connected.
                    verbonden = s == "connected" || s == "verbonden";
                }
                else if (sleutel == "ssid")
                    ssid = waarde;
            }
            return netwerken;
        }

        /// <summary>
        /// Lists the non-loopback IPv4 addresses for the local host name, which are the addresses
        /// in the local network and not a public one, joined with " en ".
        /// </summary>
        private static string IpTekst()
        {
            try
            {
                var vonden = new List<string>();
                foreach (var ip in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                        vonden.Add(ip.ToString());
                }
                if (vonden.Count == 0)
                    return "Ik vind geen IP-adres. Misschien heb je geen netwerkverbinding.";
                return "Je IP-adres in je eigen netwerk is " + string.Join(" en ", vonden.ToArray()) + ".";
            }
            catch { return "Het lukte niet om je IP-adres te vinden."; }
        }

        private static Antwoord ZoekOpInternet(Vraag v)
        {
            // Removes the leading verb, an optional "op" or "via" with "internet" or "google", and
            // an optional "naar": "zoek op internet naar pannenkoeken" gives "pannenkoeken".
            var m = Regex.Match(v.Ruw, @"^\s*(?:zoek|google)(?:\s+(?:op|via)\s+(?:internet|google))?(?:\s+naar)?\s+(.+)$", RegexOptions.IgnoreCase);
            var vraag = m.Success ? m.Groups[1].Value.Trim() : "";
            var a = Hulpjes.Normaliseer(vraag);
            // Nothing left, or only the phrase "op internet", "internet" or "op google", means
            // there is no query yet, so the reply asks for one.
            if (a.Length == 0 || a == "op internet" || a == "internet" || a == "op google")
                return Antwoord.Info("Wat wil je zoeken? Typ bijvoorbeeld: zoek op internet naar pannenkoeken.");
            return Antwoord.Nu(() =>
            {
                // The query is escaped, so spaces and symbols survive in the URL.
                Hulpjes.Open("https://www.google.com/search?q=" + Uri.EscapeDataString(vraag));
                return "Ik zoek op internet naar: " + vraag + ". De uitkomsten staan in je browser.";
            });
        }

        public static string InternetTest()
        {
            try
            {
                using (var ping = new Ping())
                {
                    // Pings a public address with a 3-second timeout. When the ping fails, the
                    // answer tells "network but no internet" apart from "no network at all".
                    // MAATJE_PING_ADRES points it elsewhere (tests), like MAATJE_SNELHEID_SERVER.
                    var stuur = ping.Send(Environment.GetEnvironmentVariable("MAATJE_PING_ADRES") ?? "1.1.1.1", 3000);
                    if (stuur != null && stuur.Status == IPStatus.Success)
                        return string.Format("Je internet werkt! Het antwoord kwam binnen {0} milliseconden.", stuur.RoundtripTime);
                }
            }
            catch { }
            // Reached when the ping fails or throws. Whether any network is available then chooses
            // between the two messages.
            if (NetworkInterface.GetIsNetworkAvailable())
                return "Je bent wel verbonden met een netwerk, maar ik kom niet op internet. Probeer je modem of router even uit en weer aan te zetten.";
            return "Je bent niet verbonden met internet. Typ wifi instellingen om het wifi-scherm te openen.";
        }
    }
}
