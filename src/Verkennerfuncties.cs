/*
 * Registers thirty-eight commands, V01 to V38, that read and change File Explorer and
 * folder-option settings from the user's typed request. Most go through Schakelaar, which turns
 * one registry DWORD into an on/off toggle. The rest have their own handlers that read the text
 * with Bevat: V19, V20 and V38 use shell32 calls instead of the registry, V12 deletes history
 * files and keys, and V18 opens the dialog. Most handlers first describe the current state, then
 * either answer that it is already so or return a proposal. The proposal's action runs later; it
 * writes the setting, refreshes Explorer and, on the shell32 paths, registers an undo with
 * Hulpjes.Onthoud.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace BeldeRel
{
    /// <summary>
    /// De Verkenner en Mapopties: verborgen bestanden, extensies, vensters, klikken, zoeken in bestanden,
    /// de standaarduitvoering en het Mapopties-scherm zelf.
    /// </summary>
    internal static class VerkennerFuncties
    {
        /// <summary>
        /// Group label given to every Functies.Voeg call in this class, including those made
        /// through Schakelaar, so all these commands share one group.
        /// </summary>
        private const string Groep = "Verkenner en mapopties";

        // De standaardsleutels van Mapopties, bij elke gebruiker.
        private const string Geavanceerd = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        /// <summary>
        /// Parent key of Advanced; V08, V10, V11 and V21 read and write their values directly under
        /// this key instead of under Advanced.
        /// </summary>
        private const string Verkenner = @"Software\Microsoft\Windows\CurrentVersion\Explorer";
        /// <summary>
        /// Starts with a space because it is appended right after a sentence ending in a full stop;
        /// only the registry-based paths (Schakelaar and V08) add it, telling the user to press F5
        /// or reopen a window.
        /// </summary>
        private const string Ververs = " Heb je de verkenner al open? Druk dan op F5, of open hem opnieuw.";

        #region De keuzevlaggen van Verkenner, dezelfde die bij de knop Standaard herstellen achterliggen

        private const uint SSF_NOCONFIRMRECYCLE   = 0x00008000; // bestanden gaan meteen naar de Prullenbak
        private const uint SSF_DOUBLECLICKINWEBVIEW = 0x00000080; // klik 2 keer iets open

        /// <summary>
        /// Buffer for SHGetSetSettings; only Vlaggen1 is ever read or changed here, and the other
        /// fields are carried along unchanged between the read and the write in ZetVlag.
        /// </summary>
        private struct SHELLSTATE
        {
            public uint Vlaggen1;
            public uint Win95Ongebruikt1, Win95Ongebruikt2;
            public int SorteerVeld, SorteerRichting;
            public uint Versie, NietGebruikt, Vlaggen2;
        }

        /// <summary>
        /// With zetten false the call fills staat with the settings chosen by masker, with true it
        /// writes them back; LeesVlag and ZetVlag pass one SSF_ constant as the mask each time.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetSetSettings")]
        private static extern void SHGetSetSettings(ref SHELLSTATE staat, uint masker, bool zetten);

        /// <summary>
        /// Sequential layout of two ushorts and two uints, so Marshal.SizeOf gives 2 + 2 + 4 + 4 =
        /// 12 bytes, the length passed to ReadCabinetState.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CABINETSTATE
        {
            public ushort Lengte, Versie;
            /// <summary>
            /// Vlaggen holds the bit that VensterModus tests and flips with 32; MenuFilter is
            /// written back as it was read.
            /// </summary>
            public uint Vlaggen, MenuFilter;
        }

        /// <summary>
        /// Imported by ordinal from shell32 rather than by exported name, and called with the
        /// struct and its marshalled size.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#651")]
        private static extern bool ReadCabinetState(ref CABINETSTATE staat, int lengte);

        /// <summary>
        /// In VensterModus its result decides whether the change is reported as done and whether an
        /// undo is registered.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#652")]
        private static extern bool WriteCabinetState(ref CABINETSTATE staat);

        #endregion

        /// <summary>
        /// Registers the commands in code order; Schakelaar covers plain two-state registry values,
        /// while Functies.Voeg with its own handler is used where a setting has more than two
        /// states, lives outside the registry, or performs an action.
        /// </summary>
        public static void Registreer()
        {
            // Hidden uses 1 for shown and 2 for hidden, with 2 as the default; any stored value
            // other than 1, including 0, is reported as hidden.
            Schakelaar("V01", "Verborgen bestanden en mappen", "verborgen bestanden tonen, verborgen bestanden verbergen",
                Functies.W("verborgen", "onzichtbare bestanden", "onzichtbare mappen"),
                Geavanceerd, "Hidden", 1, 2, 2,
                "Verborgen bestanden en mappen worden getoond.",
                "Verborgen bestanden en mappen worden niet getoond.",
                "Ik zorg dat verborgen bestanden en mappen getoond worden.",
                "Ik zorg dat verborgen bestanden en mappen niet meer getoond worden.",
                "Typ verborgen bestanden tonen, of verborgen bestanden verbergen.");

            // Inverted toggle: showing extensions writes HideFileExt 0 and hiding writes 1; the
            // default is also 1, so extensions count as hidden unless 0 is stored.
            Schakelaar("V02", "Extensies van bestanden", "extensies tonen, extensies verbergen",
                Functies.W("extensie", "bestandstype", "achtervoegsel"),
                Geavanceerd, "HideFileExt", 0, 1, 1,
                "Extensies worden getoond. Je ziet bijvoorbeeld brief.docx in plaats van brief.",
                "Extensies worden niet getoond. Je ziet bijvoorbeeld brief in plaats van brief.docx.",
                "Ik zorg dat extensies getoond worden. Dan zie je bijvoorbeeld brief.docx in plaats van brief.",
                "Ik zorg dat extensies niet meer getoond worden.",
                "Typ extensies tonen, of extensies verbergen.");

            // The only toggle with aanIsRiskant set, so showing these files is proposed through
            // Antwoord.Belangrijk with the warning text, while hiding them again uses the ordinary
            // EerstVragen prompt.
            Schakelaar("V03", "Beveiligde systeembestanden", "beveiligde systeembestanden tonen",
                Functies.W("beveiligde systeembestand", "beveiligde besturingssysteembestand", "beveiligde bestanden",
                    "systeembestanden+toon", "systeembestanden+tonen", "systeembestanden+laat", "systeembestanden+zien",
                    "systeembestanden+weergeven", "systeembestanden+verberg"),
                Geavanceerd, "ShowSuperHidden", 1, 0, 0,
                "Beveiligde systeembestanden worden getoond.", "Beveiligde systeembestanden worden niet getoond. Dat is het veiligst.",
                "Ik zorg dat beveiligde systeembestanden getoond worden. Let op: pas die bestanden nooit aan of gooi ze niet weg, anders kan Windows kapotgaan.",
                "Ik zorg dat beveiligde systeembestanden weer verborgen worden.",
                "Typ beveiligde systeembestanden tonen, of verbergen.", aanIsRiskant: true);

            // Same Schakelaar logic, but the value lives under the CabinetState registry key; with
            // default 0, the short folder name is reported unless FullPath is 1.
            Schakelaar("V04", "Volledig pad in de titelbalk", "volledig pad tonen",
                Functies.W("volledig pad", "hele pad", "pad in titelbalk", "pad in de titelbalk"),
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\CabinetState", "FullPath", 1, 0, 0,
                "De verkenner toont het volledige pad in de titelbalk, zoals C:\\Gebruikers\\Documenten.",
                "De verkenner toont alleen de naam van de map in de titelbalk.",
                "Ik zorg dat de verkenner het volledige pad in de titelbalk toont. Je schermlezer leest dan precies voor waar je bent.",
                "Ik zorg dat de verkenner alleen de naam van de map toont.",
                "Typ volledig pad tonen, of volledig pad verbergen.");

            Functies.Voeg("V05", Groep, "Waar de verkenner begint", "verkenner openen in deze pc",
                Functies.W("verkenner+openen in", "verkenner+start bij", "verkenner+begin", "verkenner+deze pc", "verkenner+snelle toegang"),
                v => {
                    // LaunchTo defaults to 2; 1, 3 and 4 get their own names, and every other
                    // value, including 2, is described as Start (quick access).
                    int start = Hulpjes.LeesDword(Geavanceerd, "LaunchTo", 2);
                    // Target 1 for This PC words, 2 for quick-access or start words, 0 when
                    // neither occurs; This PC is tested first, so a text with both picks 1.
                    // Example: verkenner openen in deze pc gives 1.
                    int doel = v.Bevat("deze pc", "mijn computer", "deze computer") ? 1 : v.Bevat("snelle toegang", "start", "home", "begin") ? 2 : 0;
                    string nu = start == 1 ? "Deze pc" : start == 4 ? "OneDrive" : start == 3 ? "Downloads" : "Start (snelle toegang)";
                    // Without a target, or when asked where it begins, only the current start is
                    // reported; only 1 and 2 can be written here, so 3 or 4 can be shown but never
                    // set.
                    if (doel == 0 || v.Bevat("waar begint"))
                        return Antwoord.Info("De verkenner begint nu bij " + nu + ". Typ verkenner openen in deze pc, of verkenner openen in start.");
                    string doelTekst = doel == 1 ? "Deze pc" : "Start (snelle toegang)";
                    // Compared with the raw stored value, so a stored 3 or 4 never equals the
                    // target and is always offered for change.
                    if (doel == start) return Antwoord.Info("Dat is al zo. De verkenner begint bij " + doelTekst + ".");
                    // The write happens only in the deferred action; unlike Schakelaar this path
                    // neither refreshes Explorer nor adds the reopen hint.
                    return Antwoord.EerstVragen("Ik zorg dat de verkenner begint bij " + doelTekst + ".", () =>
                        Hulpjes.ZetDword(Geavanceerd, "LaunchTo", doel) ? "Klaar. De verkenner begint nu bij " + doelTekst + "." : "Het lukte niet om dit te veranderen.");
                });

            Schakelaar("V06", "Selectievakjes bij bestanden", "selectievakjes aan",
                Functies.W("selectievak", "vinkjes bij bestand", "vakjes+selecteren", "aankruisvak"),
                Geavanceerd, "AutoCheckSelect", 1, 0, 0,
                "Er staan selectievakjes bij bestanden. Zo kun je met de muis makkelijk meerdere bestanden kiezen.",
                "Er staan geen selectievakjes bij bestanden.",
                "Ik zet selectievakjes bij bestanden. Zo kun je met de muis makkelijk meerdere bestanden kiezen.",
                "Ik haal de selectievakjes bij bestanden weg.",
                "Typ selectievakjes aan, of selectievakjes uit.");

            // Named after hiding, but on means shown here: tonen writes HideDrivesWithNoMedia 0,
            // verbergen writes 1, which is also the default.
            Schakelaar("V07", "Lege stations verbergen", "lege stations verbergen",
                Functies.W("lege stations", "lege schijven", "lege station"),
                Geavanceerd, "HideDrivesWithNoMedia", 0, 1, 1,
                "Lege stations, zoals een kaartlezer zonder kaart, worden getoond.",
                "Lege stations, zoals een kaartlezer zonder kaart, worden verborgen.",
                "Ik zorg dat lege stations getoond worden.",
                "Ik zorg dat lege stations verborgen worden.",
                "Typ lege stations tonen, of lege stations verbergen.");

            Functies.Voeg("V08", Groep, "Stationsletters tonen", "stationsletters tonen",
                Functies.W("stationsletter", "schijfletter", "letters van schijven", "letter van de schijf"),
                v => {
                    // ShowDriveLettersFirst defaults to 0; the texts treat 4 as before the name, 2
                    // as hidden, and any other value as after the name.
                    int nu = Hulpjes.LeesDword(Verkenner, "ShowDriveLettersFirst", 0);
                    int keuze = Keuze(v);
                    bool vooraan = v.Bevat("vooraan", "eerst", "voor de naam");
                    // Hiding wins over position: keuze 0 gives 2; otherwise vooraan gives 4 even
                    // without a show word; a plain show gives 0; anything else -1. Example:
                    // stationsletters vooraan has keuze -1 but vooraan true, so doel is 4;
                    // stationsletters tonen gives 0.
                    int doel = keuze == 0 ? 2 : vooraan ? 4 : keuze == 1 ? 0 : -1;
                    string eerder = nu == 4 ? "Stationsletters staan voor de naam, zoals C: Windows."
                        : nu == 2 ? "Stationsletters worden niet getoond."
                        : "Stationsletters staan achter de naam, zoals Windows (C:).";
                    if (doel < 0) return Antwoord.Info(eerder + " Typ stationsletters tonen, stationsletters vooraan, of stationsletters verbergen.");
                    // A stored value other than 0, 2 or 4 never equals doel, so it is offered for
                    // change even though it is described as after the name.
                    if (doel == nu) return Antwoord.Info("Dat is al zo. " + eerder);
                    return Antwoord.EerstVragen(doel == 2 ? "Ik verberg de stationsletters." : doel == 4 ? "Ik zet de stationsletters voor de naam." : "Ik toon de stationsletters achter de naam.", () => {
                        // Returns before refreshing when the write fails, so Explorer is only
                        // refreshed after a successful write.
                        if (!Hulpjes.ZetDword(Verkenner, "ShowDriveLettersFirst", doel)) return "Het lukte niet om dit te veranderen.";
                        Hulpjes.VerversVerkenner();
                        return "Klaar." + Ververs;
                    });
                });

            // Default 1 means the status bar is reported as shown when no value is stored.
            Schakelaar("V09", "Statusbalk in de verkenner", "statusbalk aan",
                Functies.W("statusbalk"),
                Geavanceerd, "ShowStatusBar", 1, 0, 1,
                "De statusbalk wordt getoond. Daar zie je onder andere hoeveel bestanden er in een map staan.",
                "De statusbalk wordt niet getoond.",
                "Ik zet de statusbalk aan. Daar zie je onder andere hoeveel bestanden er in een map staan.",
                "Ik zet de statusbalk uit.",
                "Typ statusbalk aan, of statusbalk uit.");

            // V10 and V11 use the Explorer key itself, with default 1, so both lists count as
            // shown until 0 is stored.
            Schakelaar("V10", "Recente bestanden tonen", "recente bestanden verbergen",
                Functies.W("recente bestanden", "recent gebruikte bestanden", "laatst gebruikte bestanden", "recente documenten"),
                Verkenner, "ShowRecent", 1, 0, 1,
                "De verkenner toont je recente bestanden.", "De verkenner toont geen recente bestanden.",
                "Ik zorg dat de verkenner je recente bestanden toont.", "Ik zorg dat de verkenner je recente bestanden niet meer toont. Fijn voor je privacy.",
                "Typ recente bestanden tonen, of recente bestanden verbergen.");

            Schakelaar("V11", "Veelgebruikte mappen tonen", "veelgebruikte mappen verbergen",
                Functies.W("veelgebruikte map", "vaak gebruikte map", "veel gebruikte map"),
                Verkenner, "ShowFrequent", 1, 0, 1,
                "De verkenner toont je veelgebruikte mappen.", "De verkenner toont geen veelgebruikte mappen.",
                "Ik zorg dat de verkenner je veelgebruikte mappen toont.", "Ik zorg dat de verkenner je veelgebruikte mappen niet meer toont.",
                "Typ veelgebruikte mappen tonen, of veelgebruikte mappen verbergen.");

            // WisGeschiedenis is handed over as the action, not called here, so nothing is deleted
            // during registration.
            Functies.Voeg("V12", Groep, "Geschiedenis van de verkenner wissen", "verkennergeschiedenis wissen",
                Functies.W("verkenner+geschiedenis", "verkennergeschiedenis", "recente bestanden+wis", "geschiedenis+wis+verkenner", "lijst met recente+wis"),
                v => Antwoord.Belangrijk("Ik wis de geschiedenis van de verkenner: de lijst met recente bestanden, de adressen die je hebt getypt, en wat je in het venster Uitvoeren hebt getypt. Je bestanden zelf blijven gewoon bestaan.", WisGeschiedenis));

            Schakelaar("V13", "Pop-upbeschrijving bij bestanden", "pop-upbeschrijving uit",
                Functies.W("pop up beschrijving", "pop upbeschrijving", "popupbeschrijving", "infotip", "tooltip", "uitleg bij de muis"),
                Geavanceerd, "ShowInfoTip", 1, 0, 1,
                "Als je met de muis op een bestand staat, verschijnt er een korte beschrijving.",
                "Er verschijnt geen beschrijving als je met de muis op een bestand staat.",
                "Ik zet de pop-upbeschrijving bij bestanden aan.", "Ik zet de pop-upbeschrijving bij bestanden uit.",
                "Typ pop-upbeschrijving aan, of pop-upbeschrijving uit.");

            Schakelaar("V14", "Compacte weergave", "compacte weergave uit",
                Functies.W("compacte weergave", "compact"),
                Geavanceerd, "UseCompactMode", 1, 0, 0,
                "De verkenner gebruikt de compacte weergave: alles staat dichter op elkaar.",
                "De verkenner gebruikt de ruime weergave: er zit meer ruimte tussen de bestanden. Dat is makkelijker klikken.",
                "Ik zet de compacte weergave aan. Dan staat alles dichter op elkaar.",
                "Ik zet de compacte weergave uit. Dan zit er meer ruimte tussen de bestanden, dat is makkelijker klikken.",
                "Typ compacte weergave aan, of compacte weergave uit.");

            // Inverted: voorbeeldplaatjes aan writes IconsOnly 0 and voorbeeldplaatjes uit writes
            // 1; the default 0 makes thumbnails count as on when nothing is stored.
            Schakelaar("V15", "Voorbeeldplaatjes van bestanden", "voorbeeldplaatjes uit",
                Functies.W("miniatuur", "miniaturen", "voorbeeldplaatje", "voorbeeldafbeelding"),
                Geavanceerd, "IconsOnly", 0, 1, 0,
                "De verkenner toont voorbeeldplaatjes van foto's en filmpjes.",
                "De verkenner toont alleen pictogrammen, geen voorbeeldplaatjes. Dat is sneller.",
                "Ik zet de voorbeeldplaatjes aan.", "Ik zet de voorbeeldplaatjes uit. Dan toont de verkenner alleen pictogrammen. Dat is sneller.",
                "Typ voorbeeldplaatjes aan, of voorbeeldplaatjes uit.");

            Schakelaar("V16", "Alle mappen in het navigatievenster", "alle mappen tonen in het navigatievenster",
                Functies.W("navigatievenster", "navigatie venster", "zijbalk+mappen"),
                Geavanceerd, "NavPaneShowAllFolders", 1, 0, 0,
                "Het navigatievenster links toont alle mappen, ook het bureaublad en het configuratiescherm.",
                "Het navigatievenster links toont alleen de gewone plekken.",
                "Ik zorg dat het navigatievenster links alle mappen toont.",
                "Ik zorg dat het navigatievenster links alleen de gewone plekken toont.",
                "Typ navigatievenster alle mappen tonen, of navigatievenster alle mappen verbergen.");

            Schakelaar("V17", "Tips en reclame in de verkenner", "reclame in de verkenner uit",
                Functies.W("reclame+verkenner", "tips+verkenner", "synchronisatieprovider", "onedrive+melding+verkenner"),
                Geavanceerd, "ShowSyncProviderNotifications", 1, 0, 1,
                "De verkenner toont soms tips en reclame, bijvoorbeeld voor OneDrive.", "De verkenner toont geen tips en reclame.",
                "Ik zet tips en reclame in de verkenner aan.", "Ik zet tips en reclame in de verkenner uit.",
                "Typ reclame in de verkenner uit, of aan.");

            // Opens the dialog through rundll32 at once; the returned text depends only on whether
            // Hulpjes.Start reported success.
            Functies.Voeg("V18", Groep, "Scherm Mapopties openen", "mapopties",
                Functies.W("mapoptie", "map opties", "opties voor verkenner", "verkenneropties", "verkenner opties", "opties van de verkenner"),
                v => Antwoord.Nu(() => Hulpjes.Start("rundll32.exe", "shell32.dll,Options_RunDLL 7") ? "Ik open de Mapopties. Bij het tabblad Weergave vind je alle opties. Je kunt ze ook aan mij vragen, typ dan help verkenner." : "Het lukte niet om de Mapopties te openen."));

            // VensterModus handles this through the cabinet state instead of a registry value.
            Functies.Voeg("V19", Groep, "Mappen in hetzelfde of een eigen venster openen", "elke map in een eigen venster, mappen in hetzelfde venster",
                Functies.W("eigen venster", "nieuw venster", "apart venster", "zelfde venster", "hetzelfde venster", "mappen+venster"),
                VensterModus);

            // Klikken handles this; the matchers include dubbelklik forms so both directions reach
            // the same handler.
            Functies.Voeg("V20", Groep, "Openen met een klik of met dubbelklikken", "openen met een klik, openen met dubbelklikken",
                Functies.W("openen met een klik", "met een klik", "met 1 klik", "enkel klik", "enkele klik", "een klik", "1 klik", "klikken om te openen", "klik+openen",
                    "openen+dubbelklik", "openen+enkel"), Klikken);

            Schakelaar("V21", "Bestanden van Office.com tonen", "bestanden van office.com verbergen",
                Functies.W("office com", "bestanden van office", "office bestanden"),
                Verkenner, "ShowCloudFilesInQuickAccess", 1, 0, 1,
                "De verkenner toont ook bestanden van Office.com.", "De verkenner toont geen bestanden van Office.com.",
                "Ik zorg dat de verkenner bestanden van Office.com toont.", "Ik zorg dat de verkenner geen bestanden van Office.com meer toont.",
                "Typ bestanden van office.com tonen, of verbergen.");

            Schakelaar("V22", "Altijd menu's tonen", "altijd menu's tonen",
                Functies.W("menu s altijd", "altijd menu", "menubalk"),
                Geavanceerd, "AlwaysShowMenus", 1, 0, 0,
                "De verkenner toont altijd de menubalk.", "De verkenner toont de menubalk alleen als je op Alt drukt.",
                "Ik zorg dat de verkenner altijd de menubalk toont.", "Ik zorg dat de menubalk alleen verschijnt als je op Alt drukt.",
                "Typ altijd menu's tonen aan, of uit.");

            Schakelaar("V23", "Bestandspictogram op voorbeeldplaatjes", "pictogram op miniatuur tonen",
                Functies.W("pictogram op miniatuur", "pictogram op voorbeeld", "bestandspictogram+miniatuur", "icoon op miniatuur"),
                Geavanceerd, "ShowTypeOverlay", 1, 0, 1,
                "Op voorbeeldplaatjes staat een klein pictogram van het soort bestand.", "Op voorbeeldplaatjes staat geen pictogram van het soort bestand.",
                "Ik zet het pictogram op voorbeeldplaatjes aan.", "Ik zet het pictogram op voorbeeldplaatjes uit.",
                "Typ pictogram op miniatuur tonen, of verbergen.");

            Schakelaar("V24", "Grootte tonen in de beschrijving van mappen", "mapgrootte tonen",
                Functies.W("mapgrootte", "grootte+maptip", "bestandsgrootte+map", "grootte van mappen"),
                Geavanceerd, "FolderContentsInfoTip", 1, 0, 1,
                "Als je met de muis op een map staat, zie je hoe groot de bestanden erin zijn.",
                "Als je met de muis op een map staat, zie je niet hoe groot de bestanden erin zijn.",
                "Ik zet de grootte in de beschrijving van mappen aan.", "Ik zet de grootte in de beschrijving van mappen uit.",
                "Typ mapgrootte tonen, of verbergen.");

            // Inverted: tonen writes HideMergeConflicts 0 and verbergen writes 1, the default, so
            // without a stored value merging without asking is reported.
            Schakelaar("V25", "Conflicten bij samenvoegen van mappen tonen", "samenvoegconflicten tonen",
                Functies.W("samenvoegconflict", "conflicten bij samenvoegen", "samenvoegen+conflict"),
                Geavanceerd, "HideMergeConflicts", 0, 1, 1,
                "Als je een map kopieert naar een plek waar al een map met dezelfde naam staat, vraagt Windows wat je wilt doen.",
                "Als je een map kopieert naar een plek waar al een map met dezelfde naam staat, voegt Windows ze zonder vragen samen.",
                "Ik zorg dat Windows vraagt wat je wilt doen als twee mappen dezelfde naam hebben.", "Ik zorg dat Windows mappen met dezelfde naam zonder vragen samenvoegt.",
                "Typ samenvoegconflicten tonen, of verbergen.");

            // Default 0, so windows count as sharing one process until SeparateProcess is 1.
            Schakelaar("V26", "Mappen in een apart proces openen", "apart proces aan",
                Functies.W("apart proces", "afzonderlijk proces", "eigen proces"),
                Geavanceerd, "SeparateProcess", 1, 0, 0,
                "Elk verkennervenster draait apart. Loopt er een vast, dan blijven de andere werken.",
                "Alle verkennervensters draaien samen.",
                "Ik zorg dat elk verkennervenster apart draait. Loopt er een vast, dan blijven de andere werken.", "Ik zorg dat alle verkennervensters samen draaien.",
                "Typ apart proces aan, of uit.");

            Schakelaar("V27", "Mappen weer openen na het aanmelden", "vorige mappen herstellen aan",
                Functies.W("vorige mappen", "mappen herstellen", "vensters herstellen", "mappen weer openen", "mappen+aanmelden"),
                Geavanceerd, "PersistBrowsers", 1, 0, 0,
                "De verkenner opent de mappen die nog open stonden weer, als je je aanmeldt.",
                "De verkenner opent geen mappen vanzelf als je je aanmeldt.",
                "Ik zorg dat de mappen die nog open stonden weer opengaan als je je aanmeldt.", "Ik zorg dat er geen mappen vanzelf opengaan als je je aanmeldt.",
                "Typ vorige mappen herstellen aan, of uit.");

            Schakelaar("V28", "Versleutelde en gecomprimeerde bestanden in kleur", "gecomprimeerde bestanden in kleur",
                Functies.W("in kleur", "kleur+gecomprimeerd", "kleur+versleuteld", "ntfs"),
                Geavanceerd, "ShowEncryptCompressedColor", 1, 0, 0,
                "Versleutelde en gecomprimeerde bestanden hebben een eigen kleur.", "Versleutelde en gecomprimeerde bestanden hebben dezelfde kleur als andere bestanden.",
                "Ik geef versleutelde en gecomprimeerde bestanden een eigen kleur.", "Ik geef versleutelde en gecomprimeerde bestanden weer de gewone kleur.",
                "Typ gecomprimeerde bestanden in kleur aan, of uit.");

            Schakelaar("V29", "Voorbeeld in het voorbeeldvenster", "voorbeeldvenster aan",
                Functies.W("voorbeeldvenster", "voorbeeldhandler", "voorbeeld handler"),
                Geavanceerd, "ShowPreviewHandlers", 1, 0, 1,
                "Het voorbeeldvenster laat zien wat er in een bestand staat. Je opent het in de verkenner met Alt en P.",
                "Het voorbeeldvenster laat niet zien wat er in een bestand staat.",
                "Ik zorg dat het voorbeeldvenster laat zien wat er in een bestand staat.", "Ik zorg dat het voorbeeldvenster niet meer laat zien wat er in een bestand staat.",
                "Typ voorbeeldvenster aan, of uit.");

            Schakelaar("V30", "Wizard voor delen", "wizard voor delen aan",
                Functies.W("wizard voor delen", "deelwizard", "wizard+delen"),
                Geavanceerd, "SharingWizardOn", 1, 0, 1,
                "De wizard voor delen staat aan. Die helpt je stap voor stap als je een map deelt.", "De wizard voor delen staat uit.",
                "Ik zet de wizard voor delen aan.", "Ik zet de wizard voor delen uit.",
                "Typ wizard voor delen aan, of uit.");

            Functies.Voeg("V31", Groep, "Typen in een map: bestand kiezen of zoeken", "bij typen het bestand kiezen",
                Functies.W("typen in", "typ+zoekvak", "typen+zoekvak", "getypte", "bij typen"),
                v => {
                    // TypeAhead defaults to 1; only 0 is described as typing into the search box,
                    // and any other value as jumping to the file.
                    int nu = Hulpjes.LeesDword(Geavanceerd, "TypeAhead", 1);
                    // Search words are checked first, so a text with both zoeken and kiezen gives
                    // 0. Example: bij typen het bestand kiezen contains kiez and gives 1; bij
                    // typen in het zoekvak gives 0.
                    int doel = v.Bevat("zoekvak", "zoeken") ? 0 : v.Bevat("kies", "kiez", "selecteer", "spring", "ga naar") ? 1 : -1;
                    const string kiezen = "Als je in een map typt, springt de verkenner naar het bestand dat zo begint.";
                    const string zoeken = "Als je in een map typt, komt wat je typt in het zoekvak.";
                    if (doel < 0) return Antwoord.Info((nu == 0 ? zoeken : kiezen) + " Typ bij typen het bestand kiezen, of bij typen in het zoekvak.");
                    // A stored value other than 0 or 1 never equals doel, so it is always offered
                    // for change.
                    if (doel == nu) return Antwoord.Info("Dat is al zo. " + (nu == 0 ? zoeken : kiezen));
                    return Antwoord.EerstVragen(doel == 0 ? "Ik zorg dat wat je typt in het zoekvak komt." : "Ik zorg dat de verkenner naar het bestand springt dat je typt.", () => {
                        // The refresh and the final text run only after a successful write.
                        if (!Hulpjes.ZetDword(Geavanceerd, "TypeAhead", doel)) return "Het lukte niet om dit te veranderen.";
                        Hulpjes.VerversVerkenner();
                        return "Klaar. " + (doel == 0 ? zoeken : kiezen);
                    });
                });

            Schakelaar("V32", "Navigatievenster uitvouwen naar de geopende map", "uitvouwen naar geopende map aan",
                Functies.W("uitvouwen", "navigatievenster+uitvouw", "uitklappen+navigatie"),
                Geavanceerd, "NavPaneExpandToCurrentFolder", 1, 0, 0,
                "Het navigatievenster klapt open tot de map waar je bent.", "Het navigatievenster klapt niet vanzelf open.",
                "Ik zorg dat het navigatievenster openklapt tot de map waar je bent.", "Ik zorg dat het navigatievenster niet vanzelf openklapt.",
                "Typ uitvouwen naar geopende map aan, of uit.");

            // Same toggle logic, but the value sits under a Software\Classes key rather than the
            // Explorer keys.
            Schakelaar("V33", "Bibliotheken tonen", "bibliotheken tonen",
                Functies.W("bibliothe"),
                @"Software\Classes\CLSID\{031E4825-7B94-4dc3-B131-E946B44C8DD5}", "System.IsPinnedToNameSpaceTree", 1, 0, 0,
                "Het navigatievenster toont de bibliotheken, zoals Documenten, Muziek en Afbeeldingen.",
                "Het navigatievenster toont geen bibliotheken.",
                "Ik zorg dat het navigatievenster de bibliotheken toont.", "Ik zorg dat het navigatievenster geen bibliotheken toont.",
                "Typ bibliotheken tonen, of verbergen.");

            Schakelaar("V34", "Beschikbaarheid van online bestanden tonen", "beschikbaarheid altijd tonen",
                Functies.W("beschikbaarheid"),
                Geavanceerd, "NavPaneShowAllCloudStates", 1, 0, 0,
                "Het navigatievenster toont altijd of bestanden online of op je computer staan.",
                "Het navigatievenster toont niet altijd of bestanden online of op je computer staan.",
                "Ik zorg dat altijd te zien is of bestanden online of op je computer staan.", "Ik zorg dat dit niet altijd getoond wordt.",
                "Typ beschikbaarheid altijd tonen, of verbergen.");

            // V35 to V37 share the Search\Preferences key; only the value name and the default
            // differ.
            Schakelaar("V35", "Altijd zoeken in de inhoud van bestanden", "zoeken in de inhoud van bestanden aan",
                Functies.W("inhoud van bestanden", "bestandsinhoud", "zoek+inhoud", "zoeken+inhoud"),
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\Search\Preferences", "WholeFileSystem", 1, 0, 0,
                "Als je zoekt, kijkt Windows altijd naar de namen en de inhoud van bestanden. Dat is grondiger, maar langzamer.",
                "Als je zoekt, kijkt Windows naar de namen van bestanden, en alleen naar de inhoud waar dat snel kan.",
                "Ik zorg dat Windows altijd ook in de inhoud van bestanden zoekt. Dat is grondiger, maar langzamer.", "Ik zorg dat Windows niet altijd in de inhoud van bestanden zoekt. Dat is sneller.",
                "Typ zoeken in de inhoud van bestanden aan, of uit.");

            Schakelaar("V36", "Systeemmappen meezoeken", "systeemmappen meezoeken aan",
                Functies.W("systeemmappen+zoek", "zoek+systeemmappen", "zoeken+systeemmappen", "systeemmappen mee"),
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\Search\Preferences", "SystemFolders", 1, 0, 1,
                "Als je zoekt, kijkt Windows ook in de mappen van Windows zelf.", "Als je zoekt, slaat Windows de mappen van Windows zelf over.",
                "Ik zorg dat Windows bij het zoeken ook in systeemmappen kijkt.", "Ik zorg dat Windows bij het zoeken de systeemmappen overslaat.",
                "Typ systeemmappen meezoeken aan, of uit.");

            Schakelaar("V37", "Zip-bestanden meezoeken", "zip-bestanden meezoeken aan",
                Functies.W("zip+zoek", "zoek+zip", "zoeken+zip", "zoeken+gecomprimeerd", "gecomprimeerde bestanden+zoek", "gecomprimeerde bestanden mee"),
                @"Software\Microsoft\Windows\CurrentVersion\Explorer\Search\Preferences", "ArchivedFiles", 1, 0, 0,
                "Als je zoekt, kijkt Windows ook in zip-bestanden.", "Als je zoekt, kijkt Windows niet in zip-bestanden.",
                "Ik zorg dat Windows bij het zoeken ook in zip-bestanden kijkt.", "Ik zorg dat Windows bij het zoeken niet in zip-bestanden kijkt.",
                "Typ zip-bestanden meezoeken aan, of uit.");

            // VragenBijVerwijderen handles this; its on means asking, the opposite of the shell
            // flag it sets.
            Functies.Voeg("V38", Groep, "Vragen voordat iets naar de prullenbak gaat", "vragen bij verwijderen aan",
                Functies.W("vragen bij verwijderen", "bevestig+verwijder", "vraag+verwijder", "verwijderen+vragen", "verwijderen+bevestig"),
                VragenBijVerwijderen);
        }

        // ---------------------------------------------------------------

        /// <summary>
        /// Wat bedoelt de gebruiker bij een vlag: aan (1), uit (0) of niets gezegd (-1)?
        /// </summary>
        private static int Keuze(Vraag v)
        {
            // Off words are tested before on words, so niet tonen returns 0 although it also
            // contains tonen; uit and weg are tested with Woord rather than Bevat. Example: lege
            // stations verbergen contains verberg and gives 0.
            if (v.Bevat("niet tonen", "niet weergeven", "niet laten zien", "niet zien", "verberg", "verstop", "uitzet", "uit zetten", "onzichtbaar maken", "weghalen", "weg halen")
                || v.Woord("uit") || v.Woord("weg")) return 0;
            // Reached only after every off word has failed. Example: verborgen bestanden tonen
            // contains no off word, since verborgen does not contain verberg, and tonen gives 1.
            if (v.Bevat("toon", "tonen", "laat", "weergeven", "weergave aan", "zichtbaar", "zien", "aanzet", "aan zetten", "laten zien")
                || v.Woord("aan") || v.Woord("wel")) return 1;
            // Schakelaar and VragenBijVerwijderen answer -1 by reporting the current state with a
            // hint; in V08 -1 still allows vooraan to choose a target.
            return -1;
        }

        /// <summary>Een keuzevlag die alleen in het register staat: Verkenner leest hem bij de opening van een venster.</summary>
        private static void Schakelaar(string code, string naam, string voorbeeld, string[] woorden,
            string sleutel, string waarde, int aanWaarde, int uitWaarde, int standaard,
            string aanStaat, string uitStaat, string aanVoorstel, string uitVoorstel, string uitleg,
            bool aanIsRiskant = false)
        {
            // Each call builds one closure that captures all the parameters, so every registered
            // toggle keeps its own key, value name, numbers and texts.
            Functies.Voeg(code, Groep, naam, voorbeeld, woorden, v => {
                // On only when the stored value equals aanWaarde exactly; everything else,
                // including values matching neither aanWaarde nor uitWaarde, counts as off.
                // standaard is what LeesDword gets as the default: V02 with default 1 and
                // aanWaarde 0 reports extensions as hidden.
                bool nuAan = Hulpjes.LeesDword(sleutel, waarde, standaard) == aanWaarde;
                int keuze = Keuze(v);
                if (keuze < 0) return Antwoord.Info((nuAan ? aanStaat : uitStaat) + " " + uitleg);
                bool aan = keuze == 1;
                // Only on/off is compared, so an off request on a stored odd value answers already
                // so without writing uitWaarde.
                if (aan == nuAan) return Antwoord.Info("Dat is al zo. " + (aan ? aanStaat : uitStaat));
                // Runs only when the proposal is accepted, and writes the value chosen when the
                // question was asked.
                Func<string> toepassen = () => {
                    // Returns before refreshing if the write fails; this path registers no undo.
                    if (!Hulpjes.ZetDword(sleutel, waarde, aan ? aanWaarde : uitWaarde)) return "Het lukte niet om dit te veranderen.";
                    Hulpjes.VerversVerkenner();
                    return "Klaar. " + (aan ? aanStaat : uitStaat) + Ververs;
                };
                // Only switching a risky option on goes through Belangrijk; switching it off, and
                // any change on a normal toggle, goes through EerstVragen with the matching
                // proposal.
                return aan && aanIsRiskant ? Antwoord.Belangrijk(aanVoorstel, toepassen) : Antwoord.EerstVragen(aan ? aanVoorstel : uitVoorstel, toepassen);
            });
        }

        /// <summary>
        /// Reads the settings chosen by masker and tests one bit of Vlaggen1: bit 5 is 1u &lt;&lt;
        /// 5 = 32, bit 2 is 4. Exceptions are not caught here, so Klikken and VragenBijVerwijderen
        /// wrap the call.
        /// </summary>
        private static bool LeesVlag(uint masker, int bit)
        {
            SHELLSTATE staat = new SHELLSTATE();
            SHGetSetSettings(ref staat, masker, false);
            return (staat.Vlaggen1 & (1u << bit)) != 0;
        }

        /// <summary>
        /// Read-modify-write of one bit with a check afterwards, used by Klikken and
        /// VragenBijVerwijderen; returns whether the bit now has the requested value.
        /// </summary>
        private static bool ZetVlag(uint masker, int bit, bool aan)
        {
            try {
                SHELLSTATE staat = new SHELLSTATE();
                SHGetSetSettings(ref staat, masker, false);
                // The old bit is captured before the change so the undo can restore it; the undo
                // is registered only when the value really changes, and it calls ZetVlag again
                // with the old value.
                bool oud = (staat.Vlaggen1 & (1u << bit)) != 0;
                if (oud != aan) Hulpjes.Onthoud(() => ZetVlag(masker, bit, oud));
                // Only the one bit changes; all other bits and fields are written back as they
                // were read.
                if (aan) staat.Vlaggen1 |= 1u << bit; else staat.Vlaggen1 &= ~(1u << bit);
                SHGetSetSettings(ref staat, masker, true);
                Hulpjes.VerversVerkenner();
                // Success is judged by reading the flag again, so a write that did not stick
                // returns false even without an exception; any exception also returns false.
                return LeesVlag(masker, bit) == aan;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Reads the cabinet state to describe it and reads it again inside the deferred action, so
        /// the write starts from what is stored when the user agrees, not from the earlier copy.
        /// </summary>
        private static Antwoord VensterModus(Vraag v)
        {
            CABINETSTATE staat = new CABINETSTATE();
            // A failure to call shell32 ends with a read-error answer before any text is matched.
            try { ReadCabinetState(ref staat, Marshal.SizeOf(typeof(CABINETSTATE))); }
            catch { return Antwoord.Info("Het lukte niet om dit te lezen."); }
            bool nuEigen = (staat.Vlaggen & 32) != 0; // NewWindowMode: elke map in een eigen venster

            // zelfde is tested before eigen, and hetzelfde contains zelfde. Example: elke map in
            // een eigen venster gives 1, mappen in hetzelfde venster gives 0.
            int doel = v.Bevat("zelfde", "hetzelfde") ? 0 : v.Bevat("eigen", "nieuw", "apart") ? 1 : -1;
            const string eigen = "Elke map opent in een eigen venster.";
            const string zelfde = "Mappen openen in hetzelfde venster.";
            if (doel < 0) return Antwoord.Info((nuEigen ? eigen : zelfde) + " Typ mappen in hetzelfde venster, of elke map in een eigen venster.");
            // doel 1 is compared with the current bit, so a request for the state already present
            // changes nothing.
            if ((doel == 1) == nuEigen) return Antwoord.Info("Dat is al zo. " + (nuEigen ? eigen : zelfde));

            bool aan = doel == 1;
            return Antwoord.EerstVragen(aan ? "Ik zorg dat elke map in een eigen venster opent." : "Ik zorg dat mappen in hetzelfde venster openen.", () => {
                try {
                    CABINETSTATE s = new CABINETSTATE();
                    ReadCabinetState(ref s, Marshal.SizeOf(typeof(CABINETSTATE)));
                    uint oud = s.Vlaggen;
                    // Sets or clears the same bit 32 tested above; all other bits of Vlaggen stay
                    // as read.
                    if (aan) s.Vlaggen |= 32; else s.Vlaggen &= ~32u;
                    if (!WriteCabinetState(ref s)) return "Het lukte niet om dit te veranderen.";
                    // Registered only after a successful write; the undo re-reads the rest of the
                    // state, then puts back the whole Vlaggen word saved in oud.
                    Hulpjes.Onthoud(() => { CABINETSTATE t = new CABINETSTATE(); ReadCabinetState(ref t, Marshal.SizeOf(typeof(CABINETSTATE))); t.Vlaggen = oud; WriteCabinetState(ref t); });
                    Hulpjes.VerversVerkenner();
                    return "Klaar. " + (aan ? eigen : zelfde);
                } catch {
                    return "Het lukte niet om dit te veranderen.";
                }
            });
        }

        private static Antwoord Klikken(Vraag v)
        {
            bool nu;
            // A set bit 5 is treated as double-click mode; if the read throws, the answer says it
            // could not be read.
            try { nu = LeesVlag(SSF_DOUBLECLICKINWEBVIEW, 5); } catch { return Antwoord.Info("Het lukte niet om dit te lezen."); }
            // dubbel is checked first. Example: openen met dubbelklikken gives 1, openen met een
            // klik gives 0; a text naming neither only reports the current mode.
            int keuze = v.Bevat("dubbel") ? 1 : v.Bevat("enkel", "een klik", "1 klik", "enkele") ? 0 : -1;
            const string tekstDubbel = "Je opent bestanden en mappen door te dubbelklikken.";
            const string tekstEnkel = "Je opent bestanden en mappen met een klik. Kiezen doe je door de muis erop te zetten.";
            if (keuze < 0) return Antwoord.Info((nu ? tekstDubbel : tekstEnkel) + " Typ openen met een klik, of openen met dubbelklikken.");
            if ((keuze == 1) == nu) return Antwoord.Info("Dat is al zo. " + (nu ? tekstDubbel : tekstEnkel));

            bool naarDubbel = keuze == 1;
            return Antwoord.EerstVragen(naarDubbel ? "Ik zorg dat je bestanden en mappen opent door te dubbelklikken." : "Ik zorg dat je bestanden en mappen opent met een klik.", () => {
                // ZetVlag takes care of undo, refresh and the check; false covers both an
                // exception and a bit that did not stick.
                if (!ZetVlag(SSF_DOUBLECLICKINWEBVIEW, 5, naarDubbel)) return "Het lukte niet om dit te veranderen.";
                return "Klaar. " + (naarDubbel ? tekstDubbel : tekstEnkel);
            });
        }

        private static Antwoord VragenBijVerwijderen(Vraag v)
        {
            bool nu;
            // A set bit means no confirmation, so nu true stands for deleting without asking.
            try { nu = LeesVlag(SSF_NOCONFIRMRECYCLE, 2); } catch { return Antwoord.Info("Het lukte niet om dit te lezen."); }
            int keuze = Keuze(v);
            const string welVragen = "Windows vraagt eerst of het goed is, voordat iets naar de prullenbak gaat.";
            const string geenVragen = "Windows gooit dingen meteen in de prullenbak, zonder te vragen.";
            // The texts are picked by the inverse meaning: nu true shows the no-asking sentence.
            if (keuze < 0) return Antwoord.Info((nu ? geenVragen : welVragen) + " Typ vragen bij verwijderen aan, of uit.");
            bool vragen = keuze == 1; // aan = vragen
            // Because nu is the opposite of asking, the state already matches when vragen equals
            // !nu. Example: bit set (nu true) and vragen uit (vragen false) gives false == false,
            // so nothing changes.
            if (vragen == !nu) return Antwoord.Info("Dat is al zo. " + (vragen ? welVragen : geenVragen));

            return Antwoord.EerstVragen(vragen ? "Ik zorg dat Windows eerst vraagt, voordat iets naar de prullenbak gaat." : "Ik zorg dat Windows dingen meteen in de prullenbak gooit, zonder te vragen.", () => {
                // Writes the inverse of vragen: asking clears the bit, not asking sets it.
                if (!ZetVlag(SSF_NOCONFIRMRECYCLE, 2, !vragen)) return "Het lukte niet om dit te veranderen.";
                return "Klaar. " + (vragen ? welVragen : geenVragen);
            });
        }

        private static string WisGeschiedenis()
        {
            // Counts failures instead of stopping, so one file in use does not block the rest; the
            // count only chooses between the two closing messages.
            int mislukt = 0;
            try
            {
                // Deletes only files directly inside the Recent folder; subfolders are left alone
                // except the two handled next.
                string recent = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                foreach (string bestand in Directory.GetFiles(recent))
                {
                    try { File.Delete(bestand); } catch { mislukt++; /* wordt nog gebruikt */ }
                }
                // Directory.GetFiles does not descend into subfolders, so these two are listed
                // separately; a missing one is skipped without counting as a failure.
                foreach (string map in new[] { "AutomaticDestinations", "CustomDestinations" })
                {
                    string pad = Path.Combine(recent, map);
                    if (!Directory.Exists(pad)) continue;
                    foreach (string bestand in Directory.GetFiles(pad))
                    {
                        try { File.Delete(bestand); } catch { mislukt++; /* wordt nog gebruikt */ }
                    }
                }
            }
            catch { mislukt++; }
            // Runs even when the folder part failed, because the outer catch above only counts one
            // failure and carries on.
            foreach (string sleutel in new[] { "RecentDocs", "TypedPaths", "RunMRU" })
            {
                // With false, a missing key raises no error, so an already empty history is not a
                // failure; each key is removed with every subkey and value under it.
                try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\" + sleutel, false); }
                catch { mislukt++; }
            }
            // Explorer is refreshed whether or not anything failed.
            Hulpjes.VerversVerkenner();
            // Any non-zero count, even a single one from a folder that could not be listed, gives
            // the in-use message.
            return mislukt != 0 ? "Klaar. De geschiedenis is gewist. Een paar dingen waren nog in gebruik, die blijven nog even staan."
                : "Klaar. De geschiedenis van de verkenner is gewist.";
        }
    }
}
