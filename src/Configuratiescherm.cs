/*
 * Registers a fixed list of Windows system tools as commands, each with a callback that starts the
 * tool and returns a Dutch sentence to speak. Registreer makes one Onderdeel call per entry.
 * Onderdeel passes the code, the shared group name, the display name, the example phrase and the
 * match words to Functies.Voeg, together with a lambda. The lambda, wrapped in Antwoord.Nu, only
 * calls Process.Start when it is invoked, not while registering. A successful start returns the
 * entry's own explanation, error code 1223 returns a permission message, and any other failure
 * returns a generic could-not-open message.
 */
using System.Diagnostics;

namespace BeldeRel
{
    /// <summary>
    /// De onderdelen van het Configuratiescherm.
    ///
    /// Veel systeemprogramma's stonden alleen in het Configuratiescherm (en
    /// niet in Windows Instellingen). De computer opent dan "control.exe"
    /// met een specifieke naam, of direct het programma, bv:
    ///   lettertypen    -> /name Microsoft.Fonts
    ///   apparaatbeheer -> devmgmt.msc
    /// </summary>
    internal static class Configuratiescherm
    {
        /// <summary>
        /// Every entry in this class is filed under this one group name, so all fifty entries end
        /// up in the same group.
        /// </summary>
        private const string Groep = "Configuratiescherm";

        /// <summary>
        /// Makes exactly fifty Onderdeel calls, coded K01 to K50 in order with no code repeated.
        /// Nothing is started here: each call only builds and registers a callback, so running this
        /// method has no visible effect on Windows.
        /// </summary>
        public static void Registreer()
        {
            // Argument order is code, display name, example phrase, program, arguments (or null),
            // spoken explanation, then any number of match words. The match words here drop the
            // apostrophe and hyphen, as in "hulpprogramma s van windows", while the example phrase
            // keeps them.
            Onderdeel("K01", "Windows-hulpprogramma's", "windows-hulpprogramma's", "control.exe", "/name Microsoft.AdministrativeTools",
                "Ik open de Windows-hulpprogramma's. Daar staan alle beheerprogramma's van Windows bij elkaar.",
                "beheerprogramma", "windows hulpprogramma", "hulpprogramma s van windows");
            Onderdeel("K02", "Automatisch afspelen", "automatisch afspelen", "control.exe", "/name Microsoft.AutoPlay",
                "Ik open Automatisch afspelen. Daar kies je wat er gebeurt als je een USB-stick of cd erin doet.",
                "automatisch afspelen", "autoplay");
            // "versleutel" is a bare verb stem rather than a full phrase.
            Onderdeel("K03", "BitLocker", "bitlocker", "control.exe", "/name Microsoft.BitLockerDriveEncryption",
                "Ik open BitLocker. Daarmee versleutel je een schijf, zodat niemand anders erbij kan.",
                "bitlocker", "versleutel");
            Onderdeel("K04", "Kleurbeheer", "kleurbeheer", "control.exe", "/name Microsoft.ColorManagement",
                "Ik open Kleurbeheer. Daar kies je kleurprofielen voor je scherm en printer.",
                "kleurbeheer", "kleurprofiel");
            // The display name carries a bracketed explanation; that same text is put into both
            // failure messages, so a failed start says "Referentiebeheer (opgeslagen
            // wachtwoorden)" in full.
            Onderdeel("K05", "Referentiebeheer (opgeslagen wachtwoorden)", "opgeslagen wachtwoorden", "control.exe", "/name Microsoft.CredentialManager",
                "Ik open Referentiebeheer. Daar staan wachtwoorden die Windows voor je heeft onthouden, bijvoorbeeld voor netwerkschijven.",
                "referentiebeheer", "opgeslagen wachtwoord", "inloggegevens", "onthouden wachtwoord");
            Onderdeel("K06", "Apparaten en printers", "apparaten en printers", "control.exe", "/name Microsoft.DevicesAndPrinters",
                "Ik open Apparaten en printers. Daar zie je alle apparaten die aan je computer hangen.",
                "apparaten en printers");
            // With null as the argument, Onderdeel takes the one-argument Process.Start path and
            // starts the .msc file by its name alone.
            Onderdeel("K07", "Apparaatbeheer", "apparaatbeheer", "devmgmt.msc", null,
                "Ik open Apparaatbeheer. Daar zie je alle onderdelen van je computer, en of de stuurprogramma's goed werken.",
                "apparaatbeheer", "stuurprogramma", "driver");
            Onderdeel("K08", "Toegankelijkheidscentrum", "toegankelijkheidscentrum", "control.exe", "/name Microsoft.EaseOfAccessCenter",
                "Ik open het Toegankelijkheidscentrum. Daar staan alle hulpmiddelen om de computer makkelijker te gebruiken.",
                "toegankelijkheidscentrum", "toegankelijkheid");
            Onderdeel("K09", "Bestandsgeschiedenis", "bestandsgeschiedenis", "control.exe", "/name Microsoft.FileHistory",
                "Ik open Bestandsgeschiedenis. Daarmee maakt Windows vanzelf een back-up van je bestanden, bijvoorbeeld op een externe schijf.",
                "bestandsgeschiedenis", "back up van bestanden", "backup van bestanden", "back up van mijn bestanden");
            Onderdeel("K10", "Lettertypen", "lettertypen", "control.exe", "/name Microsoft.Fonts",
                "Ik open Lettertypen. Daar zie je alle lettertypen die op je computer staan.",
                "lettertype", "fonts");
            Onderdeel("K11", "Indexeringsopties", "indexeringsopties", "control.exe", "/name Microsoft.IndexingOptions",
                "Ik open de Indexeringsopties. Daar kies je in welke mappen Windows snel kan zoeken.",
                "indexering", "zoekindex");
            // The explanation here is a single short sentence, so a successful start says only
            // that the options are being opened.
            Onderdeel("K12", "Internetopties", "internetopties", "control.exe", "/name Microsoft.InternetOptions",
                "Ik open de Internetopties.",
                "internetopties", "internet opties");
            // The plus sign in "configuratiescherm+toetsenbord" and "knipperen+cursor" is passed
            // on unchanged as part of the word; this class gives it no meaning of its own.
            Onderdeel("K13", "Toetsenbord (eigenschappen)", "toetsenbord eigenschappen", "control.exe", "/name Microsoft.Keyboard",
                "Ik open de eigenschappen van het toetsenbord. Daar stel je in hoe snel toetsen herhalen en hoe snel de cursor knippert.",
                "toetsenbordeigenschappen", "toetsenbord eigenschappen", "configuratiescherm+toetsenbord", "knipperen+cursor");
            // A .cpl file name is given as the program, with no arguments.
            Onderdeel("K14", "Muis (eigenschappen)", "muis eigenschappen", "main.cpl", null,
                "Ik open de eigenschappen van de muis. Daar vind je onder andere de knoppen, de aanwijzers en de snelheid.",
                "muiseigenschappen", "muis eigenschappen", "configuratiescherm+muis");
            Onderdeel("K15", "Netwerkcentrum", "netwerkcentrum", "control.exe", "/name Microsoft.NetworkAndSharingCenter",
                "Ik open het Netwerkcentrum. Daar zie je je netwerk, en kun je delen met andere computers.",
                "netwerkcentrum", "netwerk en delen", "delen in het netwerk");
            Onderdeel("K16", "Netwerkverbindingen", "netwerkverbindingen", "ncpa.cpl", null,
                "Ik open Netwerkverbindingen. Daar zie je al je netwerkadapters, zoals wifi en de kabel.",
                "netwerkverbinding", "netwerkadapter", "adapterinstelling");
            // The list holds both spellings, "aan knop" and "aanknop", so each form is registered
            // as its own word.
            Onderdeel("K17", "Energiebeheer", "energiebeheer", "powercfg.cpl", null,
                "Ik open Energiebeheer. Daar kies je een energieschema, en wat de aan-knop doet.",
                "energiebeheer", "energieschema", "energieopties", "energie opties", "aan knop", "aanknop");
            // Both "programma s" and "programmas" are listed, covering two ways the apostrophe can
            // disappear.
            Onderdeel("K18", "Programma's en onderdelen", "programma's en onderdelen", "appwiz.cpl", null,
                "Ik open Programma's en onderdelen. Daar kun je programma's verwijderen of repareren.",
                "programma s en onderdelen", "programmas en onderdelen");
            Onderdeel("K19", "Windows-onderdelen in- of uitschakelen", "windows-onderdelen", "optionalfeatures.exe", null,
                "Ik open Windows-onderdelen. Daar zet je extra onderdelen van Windows aan of uit.",
                "windows onderdelen", "onderdelen in of uitschakelen", "onderdelen aan of uit");
            Onderdeel("K20", "Herstelopties", "herstelopties", "control.exe", "/name Microsoft.Recovery",
                "Ik open Herstel. Daar vind je de manieren om je computer te herstellen.",
                "herstelopties", "herstel opties", "configuratiescherm+herstel");
            Onderdeel("K21", "Regio en notatie", "regio", "intl.cpl", null,
                "Ik open Regio. Daar kies je hoe datums, tijden, getallen en geld geschreven worden.",
                "regio", "landinstelling", "getalnotatie", "datumnotatie", "valuta", "notatie");
            Onderdeel("K22", "Beveiliging en onderhoud", "beveiliging en onderhoud", "control.exe", "/name Microsoft.ActionCenter",
                "Ik open Beveiliging en onderhoud. Daar zie je of er problemen zijn met je computer.",
                "beveiliging en onderhoud", "onderhoud");
            Onderdeel("K23", "Geluid (eigenschappen)", "geluid eigenschappen", "mmsys.cpl", null,
                "Ik open de eigenschappen van het geluid. Daar zie je al je afspeel- en opnameapparaten.",
                "geluidseigenschappen", "geluid eigenschappen", "configuratiescherm+geluid", "afspeelapparaten", "opnameapparaat");
            Onderdeel("K24", "Spraakherkenning instellen", "spraakherkenning instellen", "control.exe", "/name Microsoft.SpeechRecognition",
                "Ik open Spraakherkenning. Daar kun je je microfoon instellen en de computer je stem laten leren.",
                "spraakherkenning instellen", "spraakherkenning trainen", "configuratiescherm+spraak", "spraakherkenning starten");
            Onderdeel("K25", "Opslagruimten", "opslagruimten", "control.exe", "/name Microsoft.StorageSpaces",
                "Ik open Opslagruimten. Daarmee maak je van meerdere schijven samen een grote schijf.",
                "opslagruimte");
            Onderdeel("K26", "Synchronisatiecentrum", "synchronisatiecentrum", "control.exe", "/name Microsoft.SyncCenter",
                "Ik open het Synchronisatiecentrum. Daar regel je offline bestanden.",
                "synchronisatiecentrum", "offline bestanden");
            Onderdeel("K27", "Systeemeigenschappen", "systeemeigenschappen", "SystemPropertiesAdvanced.exe", null,
                "Ik open de Systeemeigenschappen. Daar vind je de geavanceerde instellingen van Windows.",
                "systeemeigenschappen", "systeem eigenschappen", "geavanceerde systeeminstelling", "configuratiescherm+systeem");
            // "sysdm.cpl,EditEnvironmentVariables" is handed to rundll32 as one argument string;
            // the comma has no space around it, so it stays a single token.
            Onderdeel("K28", "Omgevingsvariabelen", "omgevingsvariabelen", "rundll32.exe", "sysdm.cpl,EditEnvironmentVariables",
                "Ik open de Omgevingsvariabelen.",
                "omgevingsvariabele");
            Onderdeel("K29", "Visuele effecten en prestaties", "visuele effecten", "SystemPropertiesPerformance.exe", null,
                "Ik open de Prestatieopties. Daar zet je visuele effecten uit, zodat de computer sneller wordt.",
                "visuele effecten", "prestatieopties", "prestatie opties", "virtueel geheugen", "wisselbestand");
            Onderdeel("K30", "Systeembeveiliging (herstelpunten instellen)", "systeembeveiliging", "SystemPropertiesProtection.exe", null,
                "Ik open Systeembeveiliging. Daar zet je herstelpunten aan, en kies je hoeveel ruimte ze mogen gebruiken.",
                "systeembeveiliging", "herstelpunten instellen", "herstelpunten aanzetten", "systeemherstel aanzetten", "systeemherstel instellen");
            Onderdeel("K31", "Extern bureaublad en hulp op afstand", "extern bureaublad", "SystemPropertiesRemote.exe", null,
                "Ik open Externe toegang. Daar kies je of iemand anders je computer op afstand mag helpen.",
                "extern bureaublad", "externe toegang", "remote desktop");
            // "probleemoplos" is a stem, not a complete word; "kalibr" (K49) and "defragment"
            // (K43) are stems in the same way.
            Onderdeel("K32", "Probleemoplossing", "probleemoplosser", "control.exe", "/name Microsoft.Troubleshooting",
                "Ik open Probleemoplossing. Daar laat je Windows zelf zoeken naar problemen.",
                "probleemoplos", "problemen oplossen", "probleem oplossen");
            Onderdeel("K33", "Gebruikersaccounts", "gebruikersaccounts", "control.exe", "/name Microsoft.UserAccounts",
                "Ik open Gebruikersaccounts. Daar regel je de accounts op deze computer.",
                "gebruikersaccount", "gebruikers account", "accounts op deze computer");
            // The explanation also includes advice, which is spoken only when the program actually
            // started.
            Onderdeel("K34", "Gebruikersaccountbeheer (toestemmingsvragen)", "gebruikersaccountbeheer", "UserAccountControlSettings.exe", null,
                "Ik open Gebruikersaccountbeheer. Daar kies je hoe vaak Windows om toestemming vraagt. Mijn tip: laat het op de standaardstand staan, dat is het veiligst.",
                "gebruikersaccountbeheer", "toestemmingsvragen", "uac");
            // This entry's example phrase, "firewall instellingen", differs from its match word
            // "firewall instelling", which has no final "en".
            Onderdeel("K35", "Windows Defender Firewall (uitgebreid)", "firewall instellingen", "firewall.cpl", null,
                "Ik open de instellingen van de firewall.",
                "firewall instelling", "firewall+configuratiescherm", "firewall uitgebreid", "firewall+toestaan");
            Onderdeel("K36", "Mobiliteitscentrum", "mobiliteitscentrum", "mblctr.exe", null,
                "Ik open het Mobiliteitscentrum. Daar regel je snel de helderheid, het volume en de batterij van een laptop.",
                "mobiliteitscentrum");
            // The warning to be careful is part of the success text, so the user only hears it
            // once the tool has opened.
            Onderdeel("K37", "Schijfbeheer", "schijfbeheer", "diskmgmt.msc", null,
                "Ik open Schijfbeheer. Daar zie je al je schijven en partities. Wees hier voorzichtig: verander niets als je het niet zeker weet.",
                "schijfbeheer", "partitie");
            Onderdeel("K38", "Services", "services", "services.msc", null,
                "Ik open Services. Daar zie je alle programma's die op de achtergrond draaien.",
                "services", "achtergronddiensten", "windows diensten");
            Onderdeel("K39", "Logboeken", "logboeken", "eventvwr.msc", null,
                "Ik open Logboeken. Daar schrijft Windows op wat er gebeurd is, ook als er iets misging.",
                "logboek", "gebeurtenissenlogboek", "event viewer", "foutmeldingen bekijken");
            Onderdeel("K40", "Taakplanner", "taakplanner", "taskschd.msc", null,
                "Ik open de Taakplanner. Daar zie je taken die Windows vanzelf op vaste tijden doet.",
                "taakplanner", "geplande taken");
            Onderdeel("K41", "Computerbeheer", "computerbeheer", "compmgmt.msc", null,
                "Ik open Computerbeheer. Daar staan apparaatbeheer, schijfbeheer, logboeken en services bij elkaar.",
                "computerbeheer");
            Onderdeel("K42", "Schijfopruiming", "schijfopruiming", "cleanmgr.exe", null,
                "Ik open Schijfopruiming. Kies de schijf, en vink aan wat je wilt opruimen.",
                "schijfopruiming");
            // "optimaliseren" is listed as a plain general word next to the more specific phrases.
            Onderdeel("K43", "Stations optimaliseren", "stations optimaliseren", "dfrgui.exe", null,
                "Ik open Stations optimaliseren. Daarmee houdt Windows je schijven snel.",
                "defragment", "stations optimaliseren", "schijf optimaliseren", "optimaliseren");
            Onderdeel("K44", "Systeeminformatie", "systeeminformatie", "msinfo32.exe", null,
                "Ik open Systeeminformatie. Daar staat alles over je computer, heel uitgebreid.",
                "systeeminformatie", "systeem informatie");
            Onderdeel("K45", "Bronnenmonitor", "bronnenmonitor", "resmon.exe", null,
                "Ik open de Bronnenmonitor. Daar zie je precies wat de computer aan het doen is.",
                "bronnenmonitor", "resource monitor");
            // The explanation mentions that the computer has to restart, but only the tool is
            // started here; no restart is done by this code.
            Onderdeel("K46", "Geheugen testen", "geheugen testen", "mdsched.exe", null,
                "Ik open Windows Geheugencontrole. Daarmee test je of het geheugen van je computer goed is. De computer moet daarvoor opnieuw opstarten.",
                "geheugen testen", "geheugentest", "geheugen controleren");
            Onderdeel("K47", "Systeemconfiguratie", "systeemconfiguratie", "msconfig.exe", null,
                "Ik open Systeemconfiguratie. Daar regel je hoe Windows opstart. Wees hier voorzichtig.",
                "msconfig", "systeemconfiguratie", "opstartopties");
            // The success text includes a warning, so the user hears it after the editor has
            // opened.
            Onderdeel("K48", "Register-editor", "register-editor", "regedit.exe", null,
                "Ik open de Register-editor. Let op: hier kun je Windows kapotmaken. Verander alleen iets als je precies weet wat je doet.",
                "register editor", "registereditor", "regedit");
            Onderdeel("K49", "Beeldschermkleuren kalibreren", "kleuren kalibreren", "dccw.exe", null,
                "Ik open Beeldschermkleuren kalibreren. Volg de stappen, dan worden de kleuren op je scherm beter.",
                "kalibr", "beeldschermkleur");
            // The display name contains a colon, and that name goes unchanged into both failure
            // messages.
            Onderdeel("K50", "ClearType: letters scherper", "cleartype", "cttune.exe", null,
                "Ik open ClearType. Kies steeds de tekst die er voor jou het scherpst uitziet.",
                "cleartype", "letters scherper", "tekst scherper");
        }

        /// <summary>
        /// Registers one entry and captures programma, erachter, naam and uitleg in a lambda, so
        /// each of the fifty calls gets its own closure with its own values. The callback's
        /// parameter v is never read, so what launches and what is said depends only on the values
        /// captured here.
        /// </summary>
        private static void Onderdeel(string code, string naam, string voorbeeld, string programma,
            string erachter, string uitleg, params string[] woorden)
        {
            // Code, group, display name, example and match words go straight to Functies.Voeg;
            // only the launch behaviour is wrapped in the lambda.
            Functies.Voeg(code, Groep, naam, voorbeeld, woorden, v =>
                Antwoord.Nu(() =>
                {
                    try
                    {
                        // A null erachter selects the one-argument Process.Start overload. Any
                        // other value is passed as the argument string, so K01 becomes control.exe
                        // with "/name Microsoft.AdministrativeTools".
                        if (erachter == null) { Process.Start(programma); }
                        else { Process.Start(programma, erachter); }
                        // Process.Start returns without waiting for the program to close, so
                        // uitleg is returned as soon as the start succeeded, not when the user has
                        // finished with the tool.
                        return uitleg;
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        // Error code 1223 gets its own reply about permission not being given,
                        // with the display name filled in. Any other Win32Exception code leaves
                        // this block without returning and falls through to the generic message
                        // below.
                        if (ex.NativeErrorCode == 1223) { return "Je hebt geen toestemming gegeven, dus ik heb " + naam + " niet geopend."; }
                    }
                    catch { }
                    // Reached for a Win32Exception other than 1223 and for any other exception,
                    // which the empty catch drops without detail. For K48 this gives "Het lukte
                    // niet om Register-editor te openen. Misschien zit dit onderdeel niet in jouw
                    // versie van Windows."
                    return "Het lukte niet om " + naam + " te openen. Misschien zit dit onderdeel niet in jouw versie van Windows.";
                }));
        }
    }
}
