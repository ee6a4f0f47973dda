/*
 * Registers the "Browsers" group of functions B01 to B30 and implements them. They find installed
 * browsers, pick the one a question means, open a browser, a website or an internal page, and read
 * or change the download folder and the ask-where-to-save rule. Registreer hands each function's
 * code, name, example and trigger words to Functies together with a handler. Most handlers choose
 * a browser through Kies, which falls back to Standaard; both rely on the list that Browsers
 * builds once and caches. Setting changes first close the browser with Sluit, then rewrite either
 * the Chromium JSON Preferences file or Firefox's prefs.js, keeping a ".maatje-reserve" copy of
 * the old file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using System.Web.Script.Serialization;

namespace BeldeRel
{
    // Browsers: welke browsers heeft u, en pagina's daarin (downloads,
    // privacy, instellingen). Ook de downloadmap en de vraagregel voor
    // downloads kunnen hier veranderd worden.
    internal static class BrowserFuncties
    {
        /// <summary>
        /// Group name passed with every function registered in this file, directly or through
        /// Pagina.
        /// </summary>
        private const string Groep = "Browsers";

        // Woorden waarmee een browser herkend wordt.
        private static readonly string[] BrowserWoorden =
            { "browser", "chrome", "edge", "firefox", "brave", "opera", "vivaldi" };

        /// <summary>
        /// Returns the loose words first, then every pairing of a browser word with a page word
        /// joined by "+". Example: metBrowser {"download"} with los {"downloadlijst"} gives
        /// "downloadlijst", "browser+download", "chrome+download" and so on up to
        /// "vivaldi+download", 8 words in all.
        /// </summary>
        static string[] PaginaWoorden(string[] metBrowser, params string[] los)
        {
            // Starting from a copy of los keeps the loose words ahead of the pairs and leaves the
            // caller's array untouched.
            List<string> w = new List<string>(los);
            foreach (string b in metBrowser)
                foreach (string br in BrowserWoorden) w.Add(br + "+" + b);
            return w.ToArray();
        }

        /// <summary>
        /// Shorthand for one internal-page function. The three addresses are the Chromium path, the
        /// Edge path and the full Firefox address, and omschrijving is the phrase used in the
        /// reply.
        /// </summary>
        static void Pagina(string code, string naam, string voorbeeld,
            string chromium, string edge, string firefox, string omschrijving,
            params string[] woorden)
        {
            // The trigger words go in as metBrowser with no loose words, so every trigger this
            // builds is paired with a browser word.
            Functies.Voeg(code, Groep, naam, voorbeeld, PaginaWoorden(woorden),
                v => OpenPagina(v, chromium, edge, firefox, omschrijving));
        }

        // B01-B30: de functies van deze groep.
        public static void Registreer()
        {
            // Overzicht is passed as a method, not as its result, so the text is built only when
            // Antwoord.Nu calls it.
            Functies.Voeg("B01", Groep, "Welke browsers heb ik", "welke browsers heb ik",
                Functies.W("welke browser", "browsers", "geinstalleerde browser",
                    "standaard browser+welke", "welke+standaardbrowser"),
                v => Antwoord.Nu(Overzicht));

            // The predicate accepts the question only when the whole raw text matches
            // WebsiteTreffer; the number 13 is passed through as given.
            Functies.Speciaal("B02", Groep, "Website openen in een browser", "open nos.nl in firefox", 13,
                v => WebsiteTreffer(v).Success,
                v =>
                {
                    // The match is repeated here because the predicate's match is not kept.
                    Match m = WebsiteTreffer(v);
                    // Group 2 is the browser name at the end of the sentence. Zoek can return a
                    // browser that is not installed, which the next line handles through its null
                    // Exe.
                    Browser b = Zoek(m.Groups[2].Value);
                    // A named browser that is missing gets a message and no other browser, so the
                    // site never opens somewhere the user did not ask for.
                    if (b == null || b.Exe == null) return Antwoord.Info(NietGevonden(m.Groups[2].Value));
                    // Trailing punctuation is cut from the address, for example "nos.nl," becomes
                    // "nos.nl".
                    string adres = m.Groups[1].Value.TrimEnd('.', '!', ',');
                    if (!Regex.IsMatch(adres, @"^\w+://")) adres = "https://" + adres;
                    string doel = adres;
                    // The address is wrapped in quotes so it reaches the browser as one argument;
                    // the bool from Hulpjes.Start picks the reply.
                    return Antwoord.Nu(() => Hulpjes.Start(b.Exe, "\"" + doel + "\"")
                        ? "Ik open " + doel + " in " + b.Naam + "."
                        : "Het lukte niet om " + b.Naam + " te openen.");
                });

            // B03 starts the browser with only its private-window flag, for example "--inprivate"
            // for Edge or "-private-window" for Firefox.
            Functies.Voeg("B03", Groep, "Privévenster openen", "privévenster in chrome",
                Functies.W("privevenster", "prive venster", "incognito", "inprivate", "prive surfen"),
                v =>
                {
                    // A null result means either no browser at all or a named browser that is not
                    // installed; GeenBrowser tells the two apart for the message.
                    Browser b = Kies(v);
                    if (b == null) return Antwoord.Info(GeenBrowser(v));
                    return Antwoord.Nu(() => Hulpjes.Start(b.Exe, b.Prive)
                        ? "Ik open een privévenster in " + b.Naam + ". Wat je daar doet, onthoudt de browser niet als je het venster sluit."
                        : "Het lukte niet om een privévenster te openen.");
                });

            // Because && binds tighter than ||, this is: "download" present AND (a change word
            // plus a place that PlekNaWoord can find, OR a folder word plus a change word). The
            // second branch also lets "verander de downloadmap" through without a place, so the
            // handler then asks where the downloads should go.
            Functies.Speciaal("B04", Groep, "Downloadmap van de browser veranderen", "zet de downloadmap van chrome naar D:\\Downloads", 14,
                v => v.Bevat("download") && (Regex.IsMatch(v.T, @"\b(?:naar|voortaan|opslaan|verander|wijzig|zet|komen in|moeten in)\b") && PlekNaWoord(v) != null || v.Bevat("downloadmap", "downloadlocatie", "download locatie") && v.Bevat("verander", "wijzig", "zet", "andere", "nieuwe")),
                v => DownloadmapVeranderen(v));

            // B05 reads and flips the browser's ask-where-to-save rule in AltijdVragen.
            Functies.Voeg("B05", Groep, "Altijd vragen waar een download moet komen", "vragen waar downloads komen aan",
                Functies.W("vragen waar", "vragen waar+download", "vraag waar", "vraag waar+download",
                    "waar+opslaan+download", "download+vragen", "vragen+download"),
                v => AltijdVragen(v));

            // B06 only reports the current download folder and changes nothing.
            Functies.Voeg("B06", Groep, "Waar komen mijn downloads", "waar komen mijn downloads",
                Functies.W("waar+download", "waar komen+download", "waar staan+download",
                    "waar gaan+download", "welke downloadmap", "downloadmap van"),
                v => WaarDownloads(v));

            // Unlike Pagina, B07 also has loose words, so "downloadlijst" triggers it without any
            // browser word. Chromium-type browsers get "<scheme>downloads" and Firefox gets
            // "about:downloads".
            Functies.Voeg("B07", Groep, "Lijst met downloads in de browser", "downloads in chrome",
                PaginaWoorden(new string[] { "download" }, "downloadlijst", "gedownloade bestanden"),
                v => OpenPagina(v, "downloads", "downloads", "about:downloads", "de lijst met downloads"));

            Pagina("B08", "Alle instellingen van de browser", "instellingen van chrome",
                "settings", "settings", "about:preferences", "de instellingen",
                "instelling", "opties", "settings");
            Pagina("B09", "Downloadinstellingen", "downloadinstellingen van edge",
                "settings/downloads", "settings/downloads", "about:preferences#general", "de downloadinstellingen",
                "downloadinstelling", "download+instelling");
            Pagina("B10", "Privacy en beveiliging", "privacy in firefox",
                "settings/privacy", "settings/privacy", "about:preferences#privacy", "privacy en beveiliging",
                "privacy", "beveiliging", "tracking", "volgen");
            Pagina("B11", "Cookies", "cookies in chrome",
                "settings/cookies", "settings/content/cookies", "about:preferences#privacy", "de cookies",
                "cookie");
            Pagina("B12", "Browsegegevens wissen", "browsegegevens wissen in chrome",
                "settings/clearBrowserData", "settings/clearBrowserData", "about:preferences#privacy", "browsegegevens wissen",
                "browsegegevens", "gegevens wissen", "geschiedenis wissen", "cache", "wis+geschiedenis");
            Pagina("B13", "Opgeslagen wachtwoorden", "wachtwoorden in chrome",
                "settings/passwords", "settings/passwords", "about:logins", "de opgeslagen wachtwoorden",
                "wachtwoord");
            Pagina("B14", "Startpagina", "startpagina van edge",
                "settings/onStartup", "settings/startHomeNTP", "about:preferences#home", "de startpagina",
                "startpagina", "beginpagina", "homepage", "bij het opstarten", "nieuw tabblad", "opstarten");
            Pagina("B15", "Zoekmachine", "zoekmachine van firefox",
                "settings/search", "settings/search", "about:preferences#search", "de zoekmachine",
                "zoekmachine", "zoeken met", "standaard zoek");
            Pagina("B16", "Uiterlijk en lettergrootte", "lettergrootte in chrome",
                "settings/appearance", "settings/appearance", "about:preferences#general", "uiterlijk en lettergrootte",
                "uiterlijk", "lettergrootte", "letters", "zoom", "thema", "donker");
            Pagina("B17", "Toegankelijkheid", "toegankelijkheid in edge",
                "settings/accessibility", "settings/accessibility", "about:preferences#general", "toegankelijkheid",
                "toegankelijkheid", "toegankelijk", "schermlezer", "ondertitel");
            Pagina("B18", "Taal en spelling", "taal van chrome",
                "settings/languages", "settings/languages", "about:preferences#general", "taal en spelling",
                "taal", "vertal", "spelling");
            Pagina("B19", "Meldingen van websites", "meldingen in chrome",
                "settings/content/notifications", "settings/content/notifications", "about:preferences#privacy", "meldingen van websites",
                "melding", "notificatie");
            Pagina("B20", "Pop-ups", "pop-ups in edge",
                "settings/content/popups", "settings/content/popups", "about:preferences#privacy", "pop-ups",
                "pop up", "popup");
            Pagina("B21", "Camera en microfoon voor websites", "camera in chrome",
                "settings/content/camera", "settings/content/camera", "about:preferences#privacy", "camera en microfoon",
                "camera", "microfoon", "webcam");
            Pagina("B22", "Locatie voor websites", "locatie in chrome",
                "settings/content/location", "settings/content/location", "about:preferences#privacy", "locatie",
                "locatie");
            Pagina("B23", "Extensies", "extensies in firefox",
                "extensions", "extensions", "about:addons", "de extensies",
                "extensie", "add on", "addon", "uitbreiding", "plugin");
            Pagina("B24", "Synchronisatie en account", "synchronisatie in edge",
                "settings/syncSetup", "settings/profiles/sync", "about:preferences#sync", "synchronisatie",
                "synchron", "sync", "account", "inloggen");
            Pagina("B25", "Geschiedenis", "geschiedenis in chrome",
                "history", "history", "about:preferences#privacy", "de geschiedenis",
                "geschiedenis", "bezochte");
            Pagina("B26", "Bijwerken en versie", "chrome bijwerken",
                "settings/help", "settings/help", "about:preferences#general", "bijwerken en versie",
                "bijwerk", "update", "versie");
            Pagina("B27", "Instellingen terugzetten", "edge terugzetten",
                "settings/reset", "settings/resetProfileSettings", "about:support", "instellingen terugzetten",
                "terugzetten", "reset", "herstel");
            Pagina("B28", "Automatisch invullen", "automatisch invullen in chrome",
                "settings/autofill", "settings/personalinfo", "about:preferences#privacy", "automatisch invullen",
                "automatisch invullen", "adres", "formulier");
            Pagina("B29", "Prestaties en geheugen", "prestaties van edge",
                "settings/performance", "settings/system", "about:preferences#general", "prestaties",
                "prestatie", "geheugen", "sneller", "energie");
            Pagina("B30", "Browser als standaard instellen", "maak firefox mijn standaardbrowser",
                "settings/defaultBrowser", "settings/defaultBrowser", "about:preferences#general", "standaardbrowser",
                "standaardbrowser", "standaard browser", "standaard maken", "standaard instellen");
        }

        // Een pagina van een Chromium-browser heeft een andere naam dan een
        // pagina van Firefox; Edge heeft soms nog weer een eigen naam voor wat
        // hetzelfde is.
        private static Antwoord OpenPagina(Vraag v, string chromium, string edge, string firefox, string omschrijving)
        {
            Browser b = Kies(v);
            if (b == null) return Antwoord.Info(GeenBrowser(v));
            string adres = b.IsFirefox ? firefox : b.Schema + (b.Proces == "msedge" ? edge : chromium);
            return Antwoord.Nu(() => Hulpjes.Start(b.Exe, "\"" + adres + "\"")
                ? "Ik open " + omschrijving + " in " + b.Naam + "."
                : "Het lukte niet om " + b.Naam + " te openen.");
        }

        // ---- de browsers -----------------------------------------------

        static List<Browser> browsers;
        /// <summary>
        /// The list is built on the first call and kept in the static field, and later calls return
        /// that same list. The order Chrome, Edge, Firefox, Brave, Opera, Vivaldi matters, because
        /// Kies, Zoek, GeenBrowser and the Standaard fallback all take the first hit in this order.
        /// </summary>
        static List<Browser> Browsers()
        {
            if (browsers != null) return browsers;
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // If the ProgramFiles(x86) variable is not set, the 64-bit Program Files folder is
            // used for both sets of candidate paths.
            string pf86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? pf;
            browsers = new List<Browser>();
            // Arguments in order are: display name, process name, page scheme, Firefox flag,
            // user-data folder, private-window flag, recognition words, App Paths key name, and
            // then candidate exe paths tried in order.
            browsers.Add(Maak("Chrome", "chrome", "chrome://", false,
                Path.Combine(local, @"Google\Chrome\User Data"), "--incognito", new string[] { "google chrome", "chrome" },
                "chrome.exe",
                Path.Combine(pf, @"Google\Chrome\Application\chrome.exe"),
                Path.Combine(pf86, @"Google\Chrome\Application\chrome.exe"),
                Path.Combine(local, @"Google\Chrome\Application\chrome.exe")));
            browsers.Add(Maak("Edge", "msedge", "edge://", false,
                Path.Combine(local, @"Microsoft\Edge\User Data"), "--inprivate", new string[] { "microsoft edge", "edge" },
                "msedge.exe",
                Path.Combine(pf86, @"Microsoft\Edge\Application\msedge.exe"),
                Path.Combine(pf, @"Microsoft\Edge\Application\msedge.exe")));
            // Firefox gets no user-data folder, so ChromiumBestand returns null for it. Its
            // settings are found through profiles.ini in FirefoxProfiel instead.
            browsers.Add(Maak("Firefox", "firefox", "about:", true,
                null, "-private-window", new string[] { "mozilla firefox", "firefox", "mozilla" },
                "firefox.exe",
                Path.Combine(pf, @"Mozilla Firefox\firefox.exe"),
                Path.Combine(pf86, @"Mozilla Firefox\firefox.exe")));
            browsers.Add(Maak("Brave", "brave", "brave://", false,
                Path.Combine(local, @"BraveSoftware\Brave-Browser\User Data"), "--incognito", new string[] { "brave" },
                "brave.exe",
                Path.Combine(pf, @"BraveSoftware\Brave-Browser\Application\brave.exe"),
                Path.Combine(local, @"BraveSoftware\Brave-Browser\Application\brave.exe")));
            // Opera's data folder lies under roaming AppData, and its launcher.exe is tried before
            // opera.exe.
            browsers.Add(Maak("Opera", "opera", "opera://", false,
                Path.Combine(roaming, @"Opera Software\Opera Stable"), "--private", new string[] { "opera" },
                "opera.exe",
                Path.Combine(local, @"Programs\Opera\launcher.exe"),
                Path.Combine(local, @"Programs\Opera\opera.exe")));
            browsers.Add(Maak("Vivaldi", "vivaldi", "vivaldi://", false,
                Path.Combine(local, @"Vivaldi\User Data"), "--incognito", new string[] { "vivaldi" },
                "vivaldi.exe",
                Path.Combine(local, @"Vivaldi\Application\vivaldi.exe"),
                Path.Combine(pf, @"Vivaldi\Application\vivaldi.exe")));
            return browsers;
        }

        /// <summary>
        /// Builds one Browser from the given values. A null Exe is what the rest of the file reads
        /// as "not installed".
        /// </summary>
        static Browser Maak(string naam, string proces, string schema, bool firefox,
            string gegevens, string prive, string[] woorden, string appPath, params string[] plekken)
        {
            Browser b = new Browser();
            b.Naam = naam;
            b.Proces = proces;
            b.Schema = schema;
            b.IsFirefox = firefox;
            b.Gegevens = gegevens;
            b.Prive = prive;
            b.Woorden = woorden;
            // The registered App Paths location is tried first, and the fixed candidate paths only
            // when that gives nothing.
            b.Exe = AppPath(appPath);
            if (b.Exe == null)
                foreach (string plek in plekken)
                    if (File.Exists(plek)) { b.Exe = plek; break; }
            return b;
        }

        // De browser heeft een eigen invoer bij de toepassingen. "chrome.exe"
        // is geen onderdeel van Windows en ligt dus ook niet op het pad, maar
        // daar staat wel waar hij geïnstalleerd is.
        static string AppPath(string exe)
        {
            // The current user's hive is read before the machine hive, so a per-user registration
            // takes precedence.
            foreach (RegistryKey bron in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                // Any registry error on one hive is swallowed, and the loop goes on to the next
                // hive.
                try
                {
                    using (RegistryKey sleutel = bron.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe))
                    {
                        // continue leaves the using block, so the key is still disposed.
                        if (sleutel == null) continue;
                        // The key's default (unnamed) value holds the exe path, sometimes in
                        // quotes. A missing value becomes "" through Convert.ToString, which then
                        // fails File.Exists.
                        string pad = Convert.ToString(sleutel.GetValue("")).Trim('"');
                        if (File.Exists(pad)) return pad;
                    }
                }
                catch { }
            }
            return null;
        }

        static Browser Zoek(string woord)
        {
            // Returns the first browser, in list order, for which the normalized text equals one
            // of its words or contains one. Example: "mozilla firefox" contains "firefox" and
            // gives Firefox. The result may be a browser that is not installed.
            string w = Hulpjes.Normaliseer(woord);
            foreach (Browser b in Browsers())
                foreach (string bw in b.Woorden)
                    if (w == bw || w.Contains(bw)) return b;
            return null;
        }

        // Welke browser de standaardbrowser is, via de gekozen toepassing voor
        // https. Lukt dat niet: de eerste browser die geïnstalleerd is.
        static Browser Standaard()
        {
            // Maps the user's chosen ProgId for https to a process name by its prefix, for example
            // a ProgId starting with "MSEdge" gives "msedge".
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\https\UserChoice"))
                {
                    // A missing key gives "", which matches no prefix and leaves proces null, so
                    // the loop below finds nothing and the fallback runs.
                    string prog = k == null ? "" : Convert.ToString(k.GetValue("ProgId"));
                    string proces = prog.StartsWith("ChromeHTML") ? "chrome"
                        : prog.StartsWith("MSEdge") ? "msedge"
                        : prog.StartsWith("Firefox") ? "firefox"
                        : prog.StartsWith("Brave") ? "brave"
                        : prog.StartsWith("Opera") ? "opera"
                        : prog.StartsWith("Vivaldi") ? "vivaldi" : null;
                    // Only a browser found on disk counts as the default. A default browser that
                    // has no Exe here falls through to the fallback.
                    foreach (Browser b in Browsers())
                        if (b.Proces == proces && b.Exe != null) return b;
                }
            }
            catch { }
            // The fallback is the first installed browser in list order, so Chrome when it is
            // present. The result is null only when no browser has an Exe.
            foreach (Browser b in Browsers()) if (b.Exe != null) return b;
            return null;
        }

        // Welke browser de gebruiker bedoelt. Geen browser genoemd: de
        // standaardbrowser. Een browser genoemd maar niet geinstalleerd: geen
        // andere teruggeven, want dan opent u iets anders dan gevraagd.
        static Browser Kies(Vraag v)
        {
            // The first browser word found in v.T, checked in list order, decides. If that browser
            // is not installed, the result is null even when others are installed. When several
            // browsers are named, the one earlier in the list wins, for example Chrome over
            // Firefox.
            foreach (Browser b in Browsers())
                foreach (string w in b.Woorden)
                    if (v.T.Contains(w)) return b.Exe != null ? b : null;
            // No browser word at all gives the default browser, which may itself be null.
            return Standaard();
        }

        static string GeenBrowser(Vraag v)
        {
            // Repeats Kies's search so the message names the same browser that made Kies return
            // null. With no browser word, the general "no browser" text is used.
            foreach (Browser b in Browsers())
                foreach (string bw in b.Woorden)
                    if (v.T.Contains(bw)) return NietGevonden(b.Naam);
            return "Ik kan geen browser vinden op deze computer.";
        }

        static string NietGevonden(string naam)
        {
            return "Ik kan " + naam + " niet vinden op deze computer. "
                + "Typ welke browsers heb ik, dan vertel ik welke er zijn.";
        }

        /// <summary>
        /// Lists installed browsers in list order. Example with Chrome and Firefox installed: "Je
        /// hebt 2 browsers: Chrome, Firefox." followed by the default browser's name.
        /// </summary>
        static string Overzicht()
        {
            List<string> namen = new List<string>();
            foreach (Browser b in Browsers()) if (b.Exe != null) namen.Add(b.Naam);
            if (namen.Count == 0) return "Ik kan geen browser vinden op deze computer.";
            // Once at least one browser is installed, Standaard's fallback returns one of them.
            Browser standaard = Standaard();
            return (namen.Count == 1 ? "Je hebt 1 browser: " : "Je hebt " + namen.Count + " browsers: ")
                + string.Join(", ", namen.ToArray()) + "."
                + (standaard != null ? " Je standaardbrowser is " + standaard.Naam + "." : "");
        }

        // Een adres in Firefox openen. Is Firefox er niet, dan in de
        // standaardbrowser, behalve als dat Edge is. Geeft het bericht voor
        // de gebruiker terug, ook als het niet lukte.
        public static string OpenInFirefox(string adres, string wat)
        {
            // Public entry returning the user message in Dutch or English through Engels.T.
            // Firefox comes first, then the default browser unless it is Edge, and otherwise an
            // install hint.
            Browser ff = null;
            foreach (Browser b in Browsers())
                if (b.IsFirefox && b.Exe != null) ff = b;
            // The Firefox attempt only counts when Hulpjes.Start reports success. A failed start
            // goes on to the default-browser attempt.
            if (ff != null && Hulpjes.Start(ff.Exe, "\"" + adres + "\""))
                return Engels.T("Ik open " + wat + " in Firefox.", "I'm opening " + wat + " in Firefox.");
            Browser standaard = Standaard();
            // An Edge default is skipped here, so the install message is returned instead of
            // opening the address in Edge.
            if (standaard != null && standaard.Proces != "msedge" && Hulpjes.Start(standaard.Exe, "\"" + adres + "\""))
                return Engels.T("Ik kan Firefox niet vinden. Ik open " + wat + " in " + standaard.Naam + ".", "I can't find Firefox. I'm opening " + wat + " in " + standaard.Naam + ".");
            return Engels.T("Ik kan Firefox niet vinden op deze computer. Installeer Firefox, dan kan ik " + wat + " voor je openen.", "I can't find Firefox on this computer. Install Firefox, and I can open " + wat + " for you.");
        }

        // De browser zelf openen, zonder pagina. Zonder naam: de
        // standaardbrowser.
        public static Antwoord OpenBrowser(Vraag v)
        {
            // Starts the chosen browser without arguments. The same null handling as the page
            // functions gives the not-found message.
            Browser b = Kies(v);
            if (b == null) return Antwoord.Info(GeenBrowser(v));
            return Antwoord.Nu(() => Hulpjes.Start(b.Exe)
                ? "Ik open " + b.Naam + "."
                : "Het lukte niet om " + b.Naam + " te openen.");
        }

        // "Open nos.nl in Firefox": gewoon openen. Aan het einde moet een
        // browser genoemd worden, anders is het niet te onderscheiden van een
        // gewone vraag.
        static Match WebsiteTreffer(Vraag v)
        {
            // Matches the whole raw text, ignoring case. Group 1 is a token containing a dot
            // followed by at least two letters, and group 2 is a browser name right at the end,
            // with optional "." or "!". Example: "Open nos.nl in Firefox" gives "nos.nl" and
            // "Firefox". Without a browser name at the end, there is no match.
            return Regex.Match(v.Ruw,
                @"^\s*(?:open|ga naar|bezoek|toon)\s+(?:de\s+website\s+)?(\S+\.[a-z]{2,}\S*)\s+(?:in|met)\s+"
                + @"(google chrome|microsoft edge|mozilla firefox|chrome|edge|firefox|brave|opera|vivaldi)\s*[.!]?\s*$",
                RegexOptions.IgnoreCase);
        }

        // Sluit de browser zodat een instelling veranderd kan worden. Geeft
        // null als het gelukt is, anders het bericht voor de gebruiker.
        static string Sluit(Browser b)
        {
            // A browser that is not running needs no closing, and null means success to the
            // callers.
            if (!Hulpjes.Draait(b.Proces)) return null;
            // First asks each process to close its main window; errors on single processes are
            // ignored.
            foreach (Process p in Process.GetProcessesByName(b.Proces))
                try { p.CloseMainWindow(); } catch { }
            // Polls every 500 ms, for at most 16 times, so up to about 8 seconds pass before
            // forcing.
            for (int i = 0; i < 16 && Hulpjes.Draait(b.Proces); i++) Thread.Sleep(500);
            if (Hulpjes.Draait(b.Proces))
            {
                // Only if processes remain, Hulpjes.Stop is used, followed by up to 6 more polls,
                // about 3 seconds.
                Hulpjes.Stop(b.Proces);
                for (int i = 0; i < 6 && Hulpjes.Draait(b.Proces); i++) Thread.Sleep(500);
            }
            // The final check decides: null when every process is gone, otherwise a message asking
            // the user to close the browser.
            if (!Hulpjes.Draait(b.Proces)) return null;
            return "Het lukte niet om " + b.Naam + " te sluiten. Sluit hem zelf, en vraag het dan nog eens.";
        }

        // Staat de browser open, dan gebeurt het veranderen op de achtergrond,
        // want het sluiten kan even duren. Anders meteen.
        static Func<string> OpAchtergrondAlsOpen(Browser b, Func<string> werk)
        {
            // The running check happens when the returned function is called, not when it is
            // built. If the browser runs at that moment, werk is handed to Hulpjes.InAchtergrond
            // and a holding message returns at once; otherwise werk runs here and its own message
            // is returned.
            return () =>
            {
                if (!Hulpjes.Draait(b.Proces)) return werk();
                Hulpjes.InAchtergrond(werk);
                return "Ik sluit " + b.Naam + " even en verander het dan. Ik zeg het als ik klaar ben.";
            };
        }

        // Het stukje bericht dat zegt dat de browser eerst gesloten wordt,
        // als hij open staat.
        static string SluitTekst(Browser b)
        {
            // Empty when the browser is not running, so the confirmation text is unchanged.
            // Otherwise it starts with a space so it can be appended directly.
            if (!Hulpjes.Draait(b.Proces)) return "";
            return " " + b.Naam + " staat open. Ik sluit " + b.Naam
                + " daarvoor even. Je tabbladen komen meestal terug als je hem weer opent.";
        }

        // ---- Chromium-instellingen (één JSON-bestand per profiel) -------

        // Het instellingenbestand van het standaardprofiel.
        static string ChromiumBestand(Browser b)
        {
            // Firefox and any browser without a data folder have no Preferences file here.
            if (b.Gegevens == null) return null;
            // The Default profile is tried first, then a Preferences file in the data folder
            // itself. Null when neither exists, which ZetChromium turns into false.
            string standaard = Path.Combine(b.Gegevens, "Default\\Preferences");
            if (File.Exists(standaard)) return standaard;
            // Sommige browsers hebben geen Default-map: het bestand staat dan
            // in de gegevensmap zelf.
            string rechtstreeks = Path.Combine(b.Gegevens, "Preferences");
            return File.Exists(rechtstreeks) ? rechtstreeks : null;
        }

        static JavaScriptSerializer Json()
        {
            // The length and depth limits are raised well above JavaScriptSerializer's defaults so
            // that large, deeply nested Preferences files still parse.
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 1000 };
        }

        // De waarde van een groep instellingen (download, savefile), en die
        // aanmaken als hij er niet is: een nieuwe browser heeft hem soms nog
        // niet.
        static Dictionary<string, object> Onder(Dictionary<string, object> d, string sleutel)
        {
            object o;
            // Returns the nested dictionary stored under the key, so writes to it land in the root
            // that will be serialized. A missing key, or one holding something other than a
            // dictionary, is replaced by a new empty dictionary.
            if (d.TryGetValue(sleutel, out o) && o is Dictionary<string, object>)
                return (Dictionary<string, object>)o;
            Dictionary<string, object> nieuw = new Dictionary<string, object>();
            d[sleutel] = nieuw;
            return nieuw;
        }

        // Een waarde lezen, of null als het bestand er niet is of niet kan.
        static object LeesChromium(Browser b, string groep, string sleutel)
        {
            // Reads the file fresh on every call. Any failure, such as no file, bad JSON or a
            // locked file, gives null, the same as a missing key.
            try
            {
                string bestand = ChromiumBestand(b);
                if (bestand == null) return null;
                Dictionary<string, object> d = Json()
                    .Deserialize<Dictionary<string, object>>(File.ReadAllText(bestand, Encoding.UTF8));
                object g;
                if (d.TryGetValue(groep, out g) && g is Dictionary<string, object>)
                {
                    object w;
                    if (((Dictionary<string, object>)g).TryGetValue(sleutel, out w)) return w;
                }
            }
            catch { }
            return null;
        }

        // Een waarde zetten in het instellingenbestand, met een noodkopie
        // ernaast. De browser moet dicht zijn: anders schrijft hij het bij het
        // afsluiten over wat we hier doen.
        static bool ZetChromium(Browser b, Action<Dictionary<string, object>> wijzig)
        {
            // No exception handling here: read, parse and write errors go up to the catch in the
            // caller's werk.
            string bestand = ChromiumBestand(b);
            if (bestand == null) return false;
            JavaScriptSerializer j = Json();
            Dictionary<string, object> d = j.Deserialize<Dictionary<string, object>>(File.ReadAllText(bestand, Encoding.UTF8));
            // The caller's change is applied to the parsed tree before anything is written, so a
            // parse failure leaves the file untouched.
            wijzig(d);
            // The current file is copied beside itself, overwriting an older ".maatje-reserve"
            // copy, just before it is rewritten.
            File.Copy(bestand, bestand + ".maatje-reserve", true);
            // Writes UTF-8 without a byte-order mark.
            File.WriteAllText(bestand, j.Serialize(d), new UTF8Encoding(false));
            return true;
        }

        // ---- Firefox-instellingen (regels in prefs.js) ------------------

        // De profielmap van Firefox. Eerst het profiel dat bij de installatie
        // hoort, dan het profiel dat als standaard gemarkeerd is, en anders
        // het eerste profiel.
        static string FirefoxProfiel()
        {
            // Profiles are read from profiles.ini under roaming AppData. Without that file, no
            // profile is returned.
            string hoofd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox");
            string ini = Path.Combine(hoofd, "profiles.ini");
            if (!File.Exists(ini)) return null;
            string sectie = "";
            string install = null;
            string standaard = null, eerste = null;
            string pad = null; bool relatief = true, die = false;
            List<string> regels = new List<string>(File.ReadAllLines(ini));
            // A sentinel header makes the last real section pass through the same flush code as
            // all earlier ones.
            regels.Add("[einde]");
            foreach (string raw in regels)
            {
                string r = raw.Trim();
                if (r.StartsWith("["))
                {
                    // Naar de volgende groep: het profiel dat net gelezen is,
                    // verwerken.
                    if (sectie.StartsWith("Profile") && pad != null)
                    {
                        // Relative paths in the ini use forward slashes; they are converted and
                        // joined to the Firefox folder.
                        string p = relatief ? Path.Combine(hoofd, pad.Replace('/', '\\')) : pad;
                        if (eerste == null) eerste = p;
                        if (die) standaard = p;
                    }
                    // Per-section values are reset, so a Path or Default flag never carries over
                    // into the next section.
                    sectie = r.Trim('[', ']'); pad = null; relatief = true; die = false;
                    continue;
                }
                int i = r.IndexOf('=');
                if (i < 0) continue;
                // Splits at the first "=", so a value that itself contains "=" stays whole. Lines
                // without "=" were skipped above.
                string sl = r.Substring(0, i), wa = r.Substring(i + 1);
                // Default inside an Install section names the installation's profile. If there are
                // several Install sections, the last one read wins.
                if (sectie.StartsWith("Install") && sl == "Default") install = wa;
                if (sectie.StartsWith("Profile"))
                {
                    if (sl == "Path") pad = wa;
                    if (sl == "IsRelative") relatief = wa == "1";
                    if (sl == "Default") die = wa == "1";
                }
            }
            if (install != null)
            {
                // The installation profile may be absolute or relative. It is used only if the
                // folder exists, otherwise the marked or first profile is used.
                string p = Path.IsPathRooted(install) ? install : Path.Combine(hoofd, install.Replace('/', '\\'));
                if (Directory.Exists(p)) return p;
            }
            return standaard ?? eerste;
        }

        /// <summary>
        /// Returns the value text exactly as written after the key. Example:
        /// user_pref("browser.download.folderList", 2); gives "2", and string values keep their
        /// quotes and escapes. Any error gives null.
        /// </summary>
        static string LeesFirefox(string sleutel)
        {
            try
            {
                string profiel = FirefoxProfiel();
                if (profiel == null) return null;
                string prefs = Path.Combine(profiel, "prefs.js");
                if (!File.Exists(prefs)) return null;
                foreach (string raw in File.ReadAllLines(prefs, Encoding.UTF8))
                {
                    // The key is escaped so its dots match literally, and the pattern must fill
                    // the whole line.
                    Match m = Regex.Match(raw, @"^user_pref\(""" + Regex.Escape(sleutel) + @""",\s*(.*)\);\s*$");
                    if (m.Success) return m.Groups[1].Value;
                }
            }
            catch { }
            return null;
        }

        // Eén of meer voorkeuren zetten. Staat de voorkeur er al, dan
        // vervangen we die regel; anders komt er een regel bij.
        static bool ZetFirefox(string[,] waarden)
        {
            // Each row of waarden is a key and a value already in prefs.js syntax, so string
            // values come pre-quoted from JsTekst.
            string profiel = FirefoxProfiel();
            if (profiel == null) return false;
            string prefs = Path.Combine(profiel, "prefs.js");
            // prefs.js bestaat pas als het profiel ten minste 1 keer is
            // gestart. Is het er niet, dan maken we het aan.
            List<string> regels = File.Exists(prefs) ? new List<string>(File.ReadAllLines(prefs, Encoding.UTF8)) : new List<string>();
            for (int i = 0; i < waarden.GetLength(0); i++)
            {
                // Including the closing quote and comma means key "a.b" never matches a line for
                // "a.bc".
                string begin = "user_pref(\"" + waarden[i, 0] + "\",";
                string regel = "user_pref(\"" + waarden[i, 0] + "\", " + waarden[i, 1] + ");";
                int plek = regels.FindIndex(r => r.StartsWith(begin));
                // Only the first line with that key is replaced; a key not yet present is appended
                // at the end.
                if (plek >= 0) regels[plek] = regel; else regels.Add(regel);
            }
            // The backup copy is made only when prefs.js already existed, and it overwrites an
            // older backup.
            if (File.Exists(prefs)) File.Copy(prefs, prefs + ".maatje-reserve", true);
            File.WriteAllLines(prefs, regels.ToArray(), new UTF8Encoding(false));
            return true;
        }

        // Een tekst voor prefs.js: tussen aanhalingstekens, met backslashes
        // en aanhalingstekens erin ontsnapt.
        static string JsTekst(string s)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again. Example: C:\Downloads becomes "C:\\Downloads" including
            // the quotes.
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        // ---- Downloadmap en vraagregel ---------------------------------

        static Antwoord DownloadmapVeranderen(Vraag v)
        {
            // Steps in order: choose the browser, take the place from the sentence, resolve it
            // through ProgrammasEnMappen, build the confirmation text, then hand over werk to run
            // later.
            Browser b = Kies(v);
            if (b == null) return Antwoord.Info(GeenBrowser(v));
            string woord = PlekNaWoord(v);
            // Without a place in the sentence, the user gets an example sentence naming this
            // browser.
            if (woord == null)
                return Antwoord.Info("Waar moeten de downloads van " + b.Naam + " komen? Typ bijvoorbeeld: zet de downloadmap "
                    + "van " + b.Naam.ToLowerInvariant() + " naar D:\\Downloads. Of: naar het bureaublad.");
            // The place lookup can end four ways: nothing found, an error text, several matching
            // folders, or one path. Only the last continues.
            ProgrammasEnMappen.Plek p = ProgrammasEnMappen.ZoekPlek(woord, true);
            if (p == null) return Antwoord.Info("Die plek kan ik niet vinden. Typ bijvoorbeeld: naar documenten, of naar D:\\Downloads.");
            if (p.Fout != null) return Antwoord.Info(p.Fout);
            if (p.Keuzes != null) return Antwoord.Info("Ik vond meer mappen met die naam. Zeg de hele plek, bijvoorbeeld: naar documenten\\" + woord + ".");
            string map = p.Pad;
            string mooi = ProgrammasEnMappen.MooiPad(map);
            // The confirmation mentions creating the folder only when it is missing now, and adds
            // the closing notice when the browser is running.
            string bericht = "Ik zorg dat downloads van " + b.Naam + " voortaan in " + mooi + " komen."
                + (Directory.Exists(map) ? "" : " Die map bestaat nog niet, die maak ik er ook bij.")
                + SluitTekst(b);
            // werk runs later, after the confirmation. It closes the browser first, so the browser
            // cannot write back its own values on exit and undo this change.
            Func<string> werk = delegate
            {
                string fout = Sluit(b);
                if (fout != null) return fout;
                try
                {
                    // Creating a folder that already exists does nothing, so this is harmless when
                    // the folder is present.
                    Directory.CreateDirectory(map);
                    // A false result from ZetFirefox or ZetChromium means no profile or settings
                    // file was found, and the user is asked to open the browser once first.
                    return (b.IsFirefox
                        ? ZetFirefox(new string[,] { { "browser.download.dir", JsTekst(map) }, { "browser.download.folderList", "2" } })
                        : ZetChromium(b, root =>
                        {
                            // For Chromium both download.default_directory and
                            // savefile.default_directory get the new folder, together with
                            // directory_upgrade set to true.
                            Dictionary<string, object> dl = Onder(root, "download");
                            dl["default_directory"] = map;
                            dl["directory_upgrade"] = true;
                            Onder(root, "savefile")["default_directory"] = map;
                        }))
                        ? "Klaar! Downloads van " + b.Naam + " komen voortaan in " + mooi
                            + ". Je kunt " + b.Naam + " weer openen."
                        : "Ik kan de instellingen van " + b.Naam + " niet vinden. Open " + b.Naam + " een keer, en probeer het dan nog eens.";
                }
                catch { return "Het lukte niet om de downloadmap te veranderen."; }
            };
            // A browser that is not running gets Antwoord.EerstVragen, and a running one gets
            // Antwoord.Belangrijk. Both wrap werk in OpAchtergrondAlsOpen, which checks again
            // whether the browser runs at the moment it executes.
            if (!Hulpjes.Draait(b.Proces)) return Antwoord.EerstVragen(bericht, OpAchtergrondAlsOpen(b, werk));
            return Antwoord.Belangrijk(bericht, OpAchtergrondAlsOpen(b, werk));
        }

        // De naam van de doelmap, zoals in "zet de downloadmap van chrome naar
        // D:\Downloads". Het laatste "naar", "in" of "op" dat bij een plek
        // past, telt. Een browsernaam aan het einde wordt weggelaten, en
        // alleen een browsernaam is geen plek: "naar chrome" is geen plek.
        static string PlekNaWoord(Vraag v)
        {
            // Finds every " naar ", " in " or " op " surrounded by whitespace, ignoring case, and
            // tries them from the last one backwards.
            MatchCollection nw = Regex.Matches(v.Ruw, @"\s(?:naar|in|op)\s+", RegexOptions.IgnoreCase);
            for (int i = nw.Count - 1; i >= 0; i--)
            {
                // The candidate is everything after the word, trimmed, with trailing "." and "!"
                // removed.
                string x = v.Ruw.Substring(nw[i].Index + nw[i].Length).Trim().TrimEnd('.', '!');
                // A trailing phrase such as "in chrome" or "van de browser firefox" is cut off the
                // candidate.
                x = Regex.Replace(x, @"\s+(?:in|van|voor|met)\s+(?:de\s+browser\s+)?(?:google\s+chrome|microsoft\s+edge|mozilla\s+firefox|chrome|edge|firefox|mozilla|brave|opera|vivaldi)\s*$", "", RegexOptions.IgnoreCase).Trim();
                // The candidate is rejected if it is empty or is recognised as a browser name by
                // Zoek. Example: "zet downloads naar het bureaublad in chrome" first tries
                // "chrome", which is rejected, then "het bureaublad in chrome", which after
                // trimming gives "het bureaublad".
                if (x.Length > 0 && Zoek(x) == null) return x;
            }
            return null;
        }

        static Antwoord AltijdVragen(Vraag v)
        {
            Browser b = Kies(v);
            if (b == null) return Antwoord.Info(GeenBrowser(v));
            bool aan;
            if (b.IsFirefox)
            {
                // Firefox asks where to save when useDownloadDir is false. The raw value is
                // compared, so a missing preference counts as not asking.
                aan = LeesFirefox("browser.download.useDownloadDir") == "false";
            }
            else
            {
                object w = LeesChromium(b, "download", "prompt_for_download");
                // A missing or non-bool prompt_for_download counts as not asking.
                aan = w is bool && (bool)w;
            }
            // doel is 0 for off, 1 for on and -1 for neither. Off words are checked first, so
            // "niet meer altijd vragen" gives 0.
            int doel = v.Woord("uit") || v.Bevat("niet meer", "uitzet", "niet vragen") ? 0
                : v.Woord("aan") || v.Woord("wel") || v.Bevat("aanzet", "altijd") ? 1 : -1;
            string wel = b.Naam + " vraagt bij elke download waar hij moet komen.";
            string niet = b.Naam + " zet downloads meteen in de downloadmap, zonder te vragen.";
            // With no wanted state, only the current state is reported, together with how to
            // switch it.
            if (doel < 0)
                return Antwoord.Info((aan ? wel : niet) + " Typ vragen waar downloads komen aan, of uit.");
            bool nieuw = doel == 1;
            // Asking for the state that is already set changes nothing and closes no browser.
            if (nieuw == aan)
                return Antwoord.Info("Dat is al zo. " + (nieuw ? wel : niet));
            string bericht = (nieuw ? "Ik zorg dat " + b.Naam + " bij elke download vraagt waar hij moet komen."
                                     : "Ik zorg dat " + b.Naam + " downloads meteen in de downloadmap zet.") + SluitTekst(b);
            Func<string> werk = delegate
            {
                string fout = Sluit(b);
                if (fout != null) return fout;
                try
                {
                    // For Firefox the meaning is inverted: asking on is written as useDownloadDir
                    // false.
                    bool ok = b.IsFirefox
                        ? ZetFirefox(new string[,] { { "browser.download.useDownloadDir", nieuw ? "false" : "true" } })
                        : ZetChromium(b, root => Onder(root, "download")["prompt_for_download"] = nieuw);
                    return ok ? "Klaar! " + (nieuw ? wel : niet) : "Ik kan de instellingen van " + b.Naam + " niet vinden. Open " + b.Naam + " een keer, en probeer het dan nog eens.";
                }
                catch { return "Het lukte niet om dit te veranderen."; }
            };
            // Same pattern as DownloadmapVeranderen: EerstVragen when the browser is closed,
            // Belangrijk when it runs, with the running check repeated when werk is about to run.
            if (!Hulpjes.Draait(b.Proces)) return Antwoord.EerstVragen(bericht, OpAchtergrondAlsOpen(b, werk));
            return Antwoord.Belangrijk(bericht, OpAchtergrondAlsOpen(b, werk));
        }

        static Antwoord WaarDownloads(Vraag v)
        {
            Browser b = Kies(v);
            if (b == null) return Antwoord.Info(GeenBrowser(v));
            string map = null;
            if (b.IsFirefox)
            {
                // folderList 2: een gekozen map (download.dir). 1: Downloads.
                // 0: het bureaublad.
                string lijst = LeesFirefox("browser.download.folderList");
                string pad = LeesFirefox("browser.download.dir");
                if (lijst == "0") map = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                else if (pad != null && lijst == "2") map = pad.Trim('"').Replace("\\\\", "\\");
            }
            else
            {
                object w = LeesChromium(b, "download", "default_directory");
                // Only a string value is used; anything else leaves map null.
                if (w is string) map = (string)w;
            }
            // With no folder read from the settings, or an empty one, the value from
            // BestandFuncties.DownloadMap is reported instead.
            if (String.IsNullOrEmpty(map)) map = BestandFuncties.DownloadMap();
            return Antwoord.Info("Downloads van " + b.Naam + " komen in " + ProgrammasEnMappen.MooiPad(map)
                + ". Wil je dat veranderen? Typ bijvoorbeeld: zet de downloadmap van " + b.Naam.ToLowerInvariant()
                + " naar D:\\Downloads.");
        }
    }
}
