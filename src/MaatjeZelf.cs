/*
 * Handles the assistant's own commands: starting with Windows, a hotkey, undo, user-made command
 * sequences, repeating reminders, backups, language and speech-model settings, and copying the
 * last answer. Registreer gives each command to Functies with a handler that returns an Antwoord.
 * Most changes are wrapped in a delegate passed to Antwoord.Nu or Antwoord.EerstVragen, so the
 * handler itself only inspects state and builds text. Custom commands and repeating reminders are
 * stored as string rows in opdrachten.txt and herinneringen.txt through Hulpjes.LeesLijst and
 * SchrijfLijst, and every delegate that writes one of those files reads it again first.
 * ControleerHerinneringen is the public entry point that reports due reminders and records in each
 * row when it last spoke. The static diepte counter and MakkelijkeTaal.InEigenOpdracht limit and
 * silence custom commands nested inside each other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// All members are static, and diepte is the only field whose value changes; everything else is
    /// kept in files and settings through Hulpjes.
    /// </summary>
    internal static class MaatjeZelf
    {
        /// <summary>
        /// Shared group label given with every registration below.
        /// </summary>
        private const string Groep = "Maatje zelf";

        // hoe diep eigen opdrachten elkaar aanroepen
        private static int diepte;

        // =================================================================== registreren
        public static void Registreer()
        {
            // ---------------------------------------------------------------- starten met Windows
            Functies.Voeg("Z01", Groep, "Maatje starten met Windows",
                "starten met windows aan, starten met windows uit",
                Functies.W("starten met windows", "start met windows", "opstarten met windows", "automatisch starten+maatje", "maatje+opstarten"),
                v =>
                {
                    // The current autostart state is read first, so a request without aan or uit
                    // only reports it, and a request for the state that already holds ends without
                    // a question.
                    bool aan = Hulpjes.StartMetWindows();
                    if (!v.Aan && !v.Uit)
                        return Antwoord.Info(aan ? "Maatje start vanzelf als Windows opstart. Typ starten met windows uit om dat uit te zetten."
                                                 : "Maatje start niet vanzelf met Windows. Typ starten met windows aan om dat aan te zetten. Of zet het vinkje Met Windows starten aan.");
                    // Reached only when v.Aan or v.Uit is set, so v.Aan == aan means the wish
                    // matches the current state: for example uit while autostart is already off
                    // gives false == false.
                    if (v.Aan == aan) return Antwoord.Info(v.Aan ? "Dat is al zo. Maatje start vanzelf met Windows." : "Dat is al zo. Maatje start niet vanzelf met Windows.");
                    // Hulpjes.ZetStartMetWindows only runs inside the delegate, and its bool
                    // result picks the success or failure text.
                    return Antwoord.EerstVragen(v.Aan ? "Ik zorg dat Maatje vanzelf start als Windows opstart. Hij start dan klein onderin de taakbalk."
                                                      : "Ik zorg dat Maatje niet meer vanzelf start met Windows.",
                        () => Hulpjes.ZetStartMetWindows(v.Aan) ? (v.Aan ? "Klaar! Maatje start voortaan vanzelf met Windows." : "Klaar! Maatje start niet meer vanzelf met Windows.") : "Het lukte niet om dit te veranderen.");
                });

            // ---------------------------------------------------------------- sneltoets
            Functies.Voeg("Z02", Groep, "Eigen sneltoets kiezen om Maatje op te roepen",
                "sneltoets kiezen, sneltoets uit",
                Functies.W("sneltoets kiezen", "sneltoets instellen", "sneltoets voor maatje", "sneltoets+maatje", "eigen sneltoets", "sneltoets uit", "sneltoets weg"),
                v =>
                {
                    // Switching off is checked before choosing, so 'uit', 'weg' or 'geen
                    // sneltoets' clears the hotkey. SneltoetsWeg, OpenSneltoets and SneltoetsTekst
                    // are optional delegate hooks on Hulpjes, each checked for null, and a missing
                    // SneltoetsWeg is reported as 'no hotkey'.
                    if (v.Uit || v.Bevat("weg", "geen sneltoets"))
                        return Antwoord.Nu(() => Hulpjes.SneltoetsWeg != null && Hulpjes.SneltoetsWeg() ? "De sneltoets staat uit." : "Er was geen sneltoets.");
                    // Opens the hotkey chooser when the hook is set, then returns its text; with
                    // no SneltoetsTekst hook the reply is an empty string.
                    return Antwoord.Nu(() => { if (Hulpjes.OpenSneltoets != null) Hulpjes.OpenSneltoets(); return Hulpjes.SneltoetsTekst == null ? "" : Hulpjes.SneltoetsTekst(); });
                });

            // ---------------------------------------------------------------- ongedaan
            Functies.Voeg("Z03", Groep, "Ongedaan maken",
                "maak dat ongedaan", Functies.W("ongedaan", "zet het terug", "zet dat terug", "draai terug", "draai dat terug", "draai het terug", "terugdraaien", "vorige stand"),
                v =>
                {
                    // A null from LaatsteVerandering is the only case that ends without a
                    // question.
                    string wat = Hulpjes.LaatsteVerandering();
                    if (wat == null) return Antwoord.Info("Er is niets om ongedaan te maken. Ik kan instellingen terugzetten die ik veranderd heb, zoals het geluid, het scherm, de muis, de mapopties en een nieuwe naam van een bestand.");
                    // The text returned by LaatsteVerandering is shown in the question, and
                    // MaakOngedaan only runs inside the delegate; its bool picks the reply.
                    return Antwoord.EerstVragen("Ik maak dit ongedaan: " + wat, () => Hulpjes.MaakOngedaan() ? "Klaar. Het staat weer zoals het was." : "Het lukte niet helemaal om alles terug te zetten.");
                });

            // ---------------------------------------------------------------- eigen opdracht MAKEN (gaat vooraf aan het uitvoeren)
            Functies.Speciaal("Z04", Groep, "Eigen opdracht maken", "maak opdracht radio-avond: geluid op 60, donkere modus", 1,
                v => NieuweOpdrachtTreffer(v).Success, NieuweOpdracht);

            // ---------------------------------------------------------------- eigen opdracht UITVOEREN
            Functies.Speciaal("Z05", Groep, "Eigen opdracht uitvoeren", "radio-avond", 0,
                v => ZoekOpdracht(v) != null, VoerOpdrachtUit);

            // ---------------------------------------------------------------- eigen opdrachten tonen
            Functies.Voeg("Z06", Groep, "Mijn eigen opdrachten",
                "mijn opdrachten", Functies.W("mijn opdrachten", "eigen opdrachten", "welke opdrachten"),
                v => Antwoord.Info(OpdrachtenTekst()));

            // ---------------------------------------------------------------- eigen opdracht VERWIJDEREN
            // 'verwijder/wis opdracht radio-avond' gaat hier, voor de gewone verwijder-regel.
            Functies.Speciaal("Z07", Groep, "Eigen opdracht verwijderen", "verwijder opdracht radio-avond", 1,
                v => Regex.IsMatch(v.Ruw, @"^\s*(?:verwijder|wis)\s+(?:de\s+|mijn\s+)?(?:eigen\s+)?opdracht\s+.+", RegexOptions.IgnoreCase), OpdrachtWeg);

            // ---------------------------------------------------------------- waar ben ik
            Functies.Voeg("Z08", Groep, "Waar ben ik",
                "waar ben ik", Functies.W("waar ben ik", "welk venster", "in welk programma", "welk programma ben ik", "waar was ik"),
                v => Antwoord.Nu(WaarBenIk));

            // ---------------------------------------------------------------- batterijwaarschuwing aan/uit
            Functies.Voeg("Z09", Groep, "Batterijwaarschuwing aan of uit",
                "batterijwaarschuwing aan, batterijwaarschuwing uit",
                Functies.W("batterijwaarschuwing", "batterij waarschuwing", "waarschuw+batterij", "batterij+waarschuw"),
                v =>
                {
                    // The setting defaults to "aan", so the warning counts as on until it is
                    // switched off; any stored value other than "aan" counts as off.
                    bool aan = Hulpjes.Instelling("batterijwaarschuwing", "aan") == "aan";
                    // Without aan or uit the request only reports the state; the 20 and 10 percent
                    // in the text are not checked here.
                    if (!v.Aan && !v.Uit) return Antwoord.Info(aan ? "De batterijwaarschuwing staat aan. Ik zeg het als de batterij nog 20 procent heeft, en nog eens bij 10 procent."
                                                                    : "De batterijwaarschuwing staat uit. Typ batterijwaarschuwing aan om hem aan te zetten.");
                    // Unlike Z01 there is no check for an unchanged state: the setting is simply
                    // written again.
                    bool wil = v.Aan;
                    return Antwoord.Nu(() => { Hulpjes.ZetInstelling("batterijwaarschuwing", wil ? "aan" : "uit"); return wil ? "De batterijwaarschuwing staat aan." : "De batterijwaarschuwing staat uit."; });
                });

            // ---------------------------------------------------------------- herinnering die terugkomt
            Functies.Speciaal("Z10", Groep, "Herinnering die steeds terugkomt", "herinner me elke maandag om 19 uur aan de vuilnisbak", 2,
                v => HerhaalTreffer(v).Success, NieuweHerinnering);

            // welke herinneringen heb ik
            Functies.Voeg("Z11", Groep, "Mijn herinneringen",
                "mijn herinneringen", Functies.W("mijn herinneringen", "welke herinneringen", "herinneringen"),
                v => Antwoord.Info(HerinneringenTekst()));

            // herinnering verwijderen - gaat vooraf aan de gewone verwijder-regel
            Functies.Speciaal("Z12", Groep, "Herinnering verwijderen", "verwijder herinnering vuilnisbak", 1,
                v => Regex.IsMatch(v.Ruw, @"^\s*(?:verwijder|wis|stop)\s+(?:de\s+|mijn\s+)?herinnering\s+.+", RegexOptions.IgnoreCase), HerinneringWeg);

            // ---------------------------------------------------------------- back-up
            Functies.Speciaal("Z13", Groep, "Back-up maken", "maak een back-up naar de usb-stick", 6, v => BackupTreffer(v).Success, BackupMaken);

            // ---------------------------------------------------------------- makkelijke taal aan/uit - spreekt zelf in korte zinnen
            Functies.Voeg("Z15", Groep, "Makkelijke taal aan of uit",
                "makkelijke taal aan, makkelijke taal uit",
                Functies.W("makkelijke taal", "eenvoudige taal", "makkelijke stand", "simpele taal", "moeilijke taal", "gewone taal"),
                v =>
                {
                    // The wanted state is settled in order: 'moeilijke taal', 'gewone taal' or uit
                    // give false, then aan gives true, otherwise a bare request gives true only
                    // while the mode is off. So plain 'makkelijke taal' while off switches it on.
                    bool aan = v.Bevat("moeilijke taal", "gewone taal") || v.Uit ? false : v.Aan ? true : !MakkelijkeTaal.Aan ? true : false;
                    // A bare request while the mode is already on does not toggle it off;
                    // switching off needs uit or one of the two other phrases.
                    if (MakkelijkeTaal.Aan && !v.Aan && !v.Uit && !v.Bevat("moeilijke taal", "gewone taal"))
                        return Antwoord.Info("Makkelijke taal staat al aan. Wil je hem uitzetten? Zeg dan: makkelijke taal uit.");
                    // MakkelijkeTaal.Zet runs inside the delegate, and the reply is chosen from
                    // the same aan value that was applied.
                    return Antwoord.Nu(() => { MakkelijkeTaal.Zet(aan); return aan ? "Makkelijke taal staat aan. Ik praat nu in korte zinnen. Zeg help, dan hoor je wat je kunt zeggen."
                                                                                    : "Makkelijke taal staat uit. Maatje praat weer zoals altijd."; });
                });

            // ---------------------------------------------------------------- spraaktypen controleren
            Functies.Voeg("Z17", Groep, "Spraaktypen controleren",
                "spraak controleren", Functies.W("spraak controleren", "controleer spraak", "spraakherkenning controleren", "spraakherkenning werkt niet", "praten werkt niet", "spraaktypen werkt niet", "spraaktypen controleren", "microfoon werkt niet", "dicteren werkt niet", "spraak+werkt niet"),
                v => Antwoord.Nu(() => Spraakmodellen.InGebruik() != null ? Spraakmodellen.Controle()
                                                                           : Spraakmodellen.Controle() + "\r\n\r\n" + Spraaktypen.Controle()));

            // ---------------------------------------------------------------- spraakmodel downloaden
            Functies.Voeg("Z18", Groep, "Spraakmodel downloaden", "spraakmodel downloaden, groot spraakmodel downloaden, stop met downloaden",
                Functies.W("spraakmodel downloaden", "spraakmodel+download", "model+downloaden", "whisper+downloaden", "stop met downloaden", "download stoppen"),
                v =>
                {
                    // A request counts as stop when it names stopping in Dutch or in v.Engels, or
                    // when it merely contains 'stop' while Spraakmodellen or Assistent is
                    // downloading.
                    if (v.Bevat("stop met downloaden", "download stoppen") || v.Engels.Contains("stop download") || (v.Bevat("stop") && (Spraakmodellen.Bezig || Assistent.Bezig)))
                    {
                        // Both downloads are stopped together, because the request does not say
                        // which one.
                        if (!Spraakmodellen.Bezig && !Assistent.Bezig) return Antwoord.Info(Engels.T("Ik ben niets aan het downloaden.", "I'm not downloading anything."));
                        return Antwoord.Nu(() => { Spraakmodellen.Stop(); Assistent.StopDownload(); return Engels.T("Ik stop met downloaden.", "I'm stopping the download."); });
                    }
                    // A second download request while one runs only reports
                    // Spraakmodellen.Procent.
                    if (Spraakmodellen.Bezig)
                        return Antwoord.Info(Engels.T("Ik ben het spraakmodel al aan het downloaden. Het is voor " + Spraakmodellen.Procent + " procent binnen. Ik zeg het als het klaar is.",
                                                      "I'm already downloading the speech model. It's " + Spraakmodellen.Procent + " percent done. I'll tell you when it's done."));
                    // Words such as groot, beste, top, large or best pick "large-v3-turbo"; every
                    // other request picks "large-v3-turbo-q5_0".
                    Spraakmodel m = Spraakmodellen.Zoek(v.Bevat("groot", "grote", "beste", "top") || v.Engels.Contains("large") || v.Engels.Contains("best") ? "large-v3-turbo" : "large-v3-turbo-q5_0");
                    // A non-null Spraakmodellen.Pad for the chosen model counts as already on
                    // disk, so nothing is downloaded.
                    if (Spraakmodellen.Pad(m) != null) return Antwoord.Info(Engels.T("Dat spraakmodel staat al op je computer. Druk op F2 en zeg wat je wilt.", "That speech model is already on your computer. Press F2 and say what you want."));
                    // The delegate starts Spraakmodellen.Download with a callback that forwards
                    // each message it receives to Hulpjes.MeldVanuitAchtergrond, then returns its
                    // own text at once instead of waiting.
                    return Antwoord.Belangrijk(Engels.T("Ik download " + m.Naam + " voor spraakherkenning. Dat is " + Spraakmodellen.Grootte(m.Grootte) + ". Dat kan even duren. Daarna versta ik je zelf, ook zonder internet.",
                                                        "I'll download the speech model. It's " + Spraakmodellen.Grootte(m.Grootte) + ". That can take a while. After that I can understand you myself, without internet."),
                        () => { Spraakmodellen.Download(m, delegate(string t) { Hulpjes.MeldVanuitAchtergrond(t); }); return Engels.T("Ik ben begonnen met downloaden. Je kunt gewoon doorwerken. Ik zeg het als het klaar is. Wil je weten hoe ver het is? Zeg welk spraakmodel.", "I've started downloading. You can keep working. I'll tell you when it's done. Want to know how far it is? Say which speech model."); });
                });

            // Only reports; Spraakmodellen.Uitleg builds the whole text.
            Functies.Voeg("Z19", Groep, "Welk spraakmodel gebruik ik", "welk spraakmodel", Functies.W("welk spraakmodel", "welk model", "spraakmodel"), v => Antwoord.Info(Spraakmodellen.Uitleg()));

            // ---------------------------------------------------------------- handleiding nog eens openen
            Functies.Voeg("Z20", Groep, "Handleiding lezen", "handleiding, handleiding in het engels", Functies.W("handleiding", "gebruiksaanwijzing", "manual"),
                v => Antwoord.Nu(() => { bool engels = Engels.Aan ? !v.Engels.Contains("dutch") : v.Bevat("engels", "manual");
                                         // With Engels.Aan the English manual opens unless 'dutch'
                                         // is said; otherwise it opens only for 'engels' or
                                         // 'manual'. Without the OpenTekst hook nothing opens, but
                                         // the same reply is still returned.
                                         if (Hulpjes.OpenTekst != null) Hulpjes.OpenTekst(engels ? "manual" : "handleiding");
                                         return Engels.T("De handleiding is weer dicht. Je vindt hem ook in het menu Help.", "The manual is closed again. You can also find it in the Help menu."); }));

            // ---------------------------------------------------------------- antwoord op het klembord
            Functies.Speciaal("Z22", Groep, "Antwoord kopiëren", "kopieer het antwoord", 2,
                v => Regex.IsMatch(v.T, @"^(?:kopieer|kopieer eens)\s+(?:het\s+|je\s+|dat\s+|dit\s+)?(?:antwoord|dat|dit|de tekst|die tekst)(?:\s+naar het klembord)?$|^(?:het\s+)?antwoord\s+kopi[eë]ren$|^(?:zet\s+)?(?:het\s+)?antwoord\s+(?:op|naar)\s+het\s+klembord$")
                  || Regex.IsMatch(v.Engels, @"^copy\s+(?:the\s+)?(?:answer|that|this)$|^(?:the\s+)?answer\s+to\s+(?:the\s+)?clipboard$"),
                v => Antwoord.Nu(() => { string a = Hulpjes.LaatsteAntwoord;
                                         // LaatsteAntwoord is read when the delegate runs and is
                                         // used as non-null; an empty string means nothing has
                                         // been answered yet. The Z22 patterns are anchored at
                                         // both ends, so only whole phrases such as 'kopieer het
                                         // antwoord' or 'copy that' match.
                                         if (a.Length == 0) return Engels.T("Er is nog geen antwoord om te kopiëren.", "There is no answer to copy yet.");
                                         // The bool from Hulpjes.NaarKlembord picks the success or
                                         // failure text.
                                         return Hulpjes.NaarKlembord(a) ? Engels.T("Het antwoord staat op het klembord. Plak het met Ctrl+V, bijvoorbeeld in Kladblok.", "The answer is on the clipboard. Paste it with Ctrl+V, for example in Notepad.") : Engels.T("Het kopiëren lukte niet.", "Copying failed."); }));

            // ---------------------------------------------------------------- antwoord in Kladblok
            Functies.Voeg("Z23", Groep, "Antwoord in Kladblok zetten",
                "zet het antwoord in kladblok", Functies.W("antwoord in kladblok", "antwoord naar kladblok", "zet dat in kladblok", "zet dit in kladblok", "open het antwoord in kladblok",
                    "antwoord opslaan", "antwoord als tekstbestand", "antwoord bewaren"),
                v => Antwoord.Nu(() => { string a = Hulpjes.LaatsteAntwoord;
                                         // Same empty-answer rule as copying to the clipboard.
                                         if (a.Length == 0) return Engels.T("Er is nog geen antwoord om te bewaren.", "There is no answer to save yet.");
                                         // InKladblok gets a title in the current language plus
                                         // the answer text; its bool picks the reply.
                                         return Hulpjes.InKladblok(Engels.T("Antwoord van Maatje", "Answer from Maatje"), a) ? Engels.T("Ik open het antwoord in Kladblok. Daar kun je het bewaren met Ctrl+S.", "Opening the answer in Notepad. Save it there with Ctrl+S.") : Engels.T("Het lukte niet om Kladblok te openen.", "Couldn't open Notepad."); }));

            // ---------------------------------------------------------------- wat is er nieuw
            Functies.Voeg("Z21", Groep, "Wat is er nieuw", "wat is er nieuw, wijzigingen",
                Functies.W("wat is er nieuw", "wat is nieuw", "wijzigingen", "nieuwe versie", "welke versie"),
                v => Antwoord.Nu(() => { if (Hulpjes.OpenTekst != null) Hulpjes.OpenTekst("wijzigingen");
                                         // The version shown is the version of the running
                                         // assembly, read through reflection at reply time, after
                                         // the change list was opened when the hook is set.
                                         return Engels.T("Dit is versie " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + " van Maatje.", "This is version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + " of Maatje."); }));

            // ---------------------------------------------------------------- Nederlands of Engels
            // 'taal engels' / 'taal nederlands': zelf de taal kiezen. 'taal automatisch': de taal van Windows volgen.
            Functies.Voeg("Z16", Groep, "Taal kiezen: Nederlands of Engels",
                "taal engels, taal nederlands, taal automatisch", Functies.W("taal engels", "taal nederlands", "taal automatisch", "engelse taal", "nederlandse taal",
                    "maatje in het engels", "maatje in het nederlands"),
                v => { string k = v.Bevat("engels") ? "en" : v.Bevat("nederlands") ? "nl" : "auto";
                       // The key is fixed before the delegate: "en" if engels is mentioned,
                       // otherwise "nl" for nederlands, otherwise "auto". It is stored in setting
                       // "taal", and the optional Ververs hook is called.
                       return Antwoord.Nu(() => { Hulpjes.ZetInstelling("taal", k); if (Hulpjes.Ververs != null) Hulpjes.Ververs();
                              // For "en" and "nl" the reply is already in the newly chosen
                              // language; only the automatic case goes through Engels.T.
                              return k == "en" ? "Maatje now speaks English. Restart Maatje to change all buttons and the voice."
                                   : k == "nl" ? "Maatje praat nu Nederlands. Start Maatje opnieuw om ook alle knoppen en de stem te veranderen."
                                   : Engels.T("Maatje kiest de taal nu zelf, net als Windows. Start Maatje opnieuw om alles te veranderen.", "Maatje now follows the language of Windows. Restart Maatje to change everything."); });
                   });

            // ---------------------------------------------------------------- mappen voor de back-up kiezen
            Functies.Speciaal("Z14", Groep, "Mappen voor de back-up kiezen", "zet muziek in de back-up, welke mappen zitten in de back-up", 6, v => BackupMapTreffer(v) != null, BackupMappen);
        }

        // ============================================================================ eigen opdrachten
        // Een reeks stappen onder één woord.
        // 'Maak opdracht radio-avond: geluid op 60, donkere modus.' - en daarna: 'radio-avond'.
        // De stappen zijn gewone Maatje-zinnen, dus alles wat Maatje al kent kan erin.

        private static Match NieuweOpdrachtTreffer(Vraag v)
        {
            // Group 1 is the name, without quotes, colon or equals sign, and group 2 is everything
            // after the first ':' or '='. For example, 'maak opdracht radio-avond: geluid op 60,
            // donkere modus' gives name radio-avond and steps 'geluid op 60, donkere modus'.
            return Regex.Match(v.Ruw, @"^\s*(?:maak|nieuwe)\s+(?:een\s+)?(?:nieuwe\s+)?(?:eigen\s+)?opdracht\s+(?:met de naam\s+)?""?([^"":=]+?)""?\s*[:=]\s*(.+)$", RegexOptions.IgnoreCase);
        }

        /// <summary>Alle eigen opdrachten: [0] is de naam, [1..] de stappen (gewone zinnen, ook spreektaal).</summary>
        private static List<string[]> Opdrachten() { return Hulpjes.LeesLijst("opdrachten.txt"); }

        /// <summary>
        /// Finds the stored custom command the request names, or returns null; Z05 uses a non-null
        /// result as its match test.
        /// </summary>
        private static string[] ZoekOpdracht(Vraag v)
        {
            // A leading doe, start, voer uit or opdracht is removed from v.T and the rest is
            // compared as is with each stored name after Hulpjes.Normaliseer, so 'doe radio-avond'
            // looks up radio-avond.
            string naam = Regex.Replace(v.T, @"^(?:doe|start|voer uit|opdracht)\s+", "");
            // The file is read again on every call; a row with only a name has no steps and never
            // matches.
            foreach (string[] o in Opdrachten())
                if (o.Length > 1 && Hulpjes.Normaliseer(o[0]) == naam) return o;
            return null;
        }

        /// <summary>
        /// Parses the name and steps and shows them as a numbered list; the file is only changed
        /// inside the confirmation delegate.
        /// </summary>
        private static Antwoord NieuweOpdracht(Vraag v)
        {
            Match m = NieuweOpdrachtTreffer(v);
            string naam = m.Groups[1].Value.Trim();
            List<string> stappen = new List<string>();
            // Steps are split on a comma, a semicolon, 'en daarna', 'en dan' or 'daarna' as whole
            // words. For example, 'geluid op 60, donkere modus en dan lamp aan.' gives three
            // pieces.
            foreach (string s in Regex.Split(m.Groups[2].Value, @"\s*(?:,|;|\ben daarna\b|\ben dan\b|\bdaarna\b)\s*", RegexOptions.IgnoreCase))
                if (s.Trim().Trim('.').Length > 0) stappen.Add(s.Trim().Trim('.'));
            // The regex can match and still leave nothing, for example 'maak opdracht x: ,' gives
            // no steps, so a usage hint is returned instead.
            if (naam.Length == 0 || stappen.Count == 0)
                return Antwoord.Info("Zo maak je een eigen opdracht: maak opdracht radio-avond: geluid op 60, donkere modus. Zet de stappen achter de dubbele punt, met een komma ertussen.");
            // Only decides the wording, replace or make; the actual replacing is done again when
            // the delegate runs.
            bool bestaatAl = Opdrachten().Exists(delegate(string[] o) { return Hulpjes.Normaliseer(o[0]) == Hulpjes.Normaliseer(naam); });
            StringBuilder u = new StringBuilder();
            u.Append(bestaatAl ? "Ik vervang de opdracht " : "Ik maak de opdracht ").Append(naam).Append(". Als je ").Append(naam).Append(" zegt, doe ik:");
            // Steps are numbered from 1, each on its own line, for example '1. geluid op 60' then
            // '2. donkere modus'.
            for (int i = 0; i < stappen.Count; i++) u.Append("\r\n").Append(i + 1).Append(". ").Append(stappen[i]);
            return Antwoord.EerstVragen(u.ToString(), delegate
            {
                // The list is read again at confirmation time, every row with the same normalised
                // name is removed and the new row [name, steps...] is appended, so after the write
                // the name occurs once.
                List<string[]> lijst = Opdrachten();
                lijst.RemoveAll(delegate(string[] o) { return Hulpjes.Normaliseer(o[0]) == Hulpjes.Normaliseer(naam); });
                List<string> rij = new List<string>();
                rij.Add(naam);
                rij.AddRange(stappen);
                lijst.Add(rij.ToArray());
                // The name is kept as typed; lookups compare it through Normaliseer.
                return Hulpjes.SchrijfLijst("opdrachten.txt", lijst) ? "Klaar! Zeg of typ " + naam + ", dan doe ik alle stappen." : "Het lukte niet om de opdracht te bewaren.";
            });
        }

        /// <summary>
        /// Runs in two phases: each step first goes through Functies.Begrijp to get its Antwoord
        /// without running it, then the doe delegate runs the step actions in order and writes one
        /// report for the whole command.
        /// </summary>
        private static Antwoord VoerOpdrachtUit(Vraag v)
        {
            // Z05 picks this handler when ZoekOpdracht found a row, so o is used here without a
            // null check.
            string[] o = ZoekOpdracht(v);
            // The check comes before the increment: the outer call runs at 0, nested ones at 1 and
            // 2, and a call arriving at 3 is refused with this message.
            if (diepte > 2) return Antwoord.Info("Deze opdracht roept zichzelf aan. Dat kan niet.");

            // De stappen lopen we eerst één keer langs, om te zien welke eerst gevraagd willen worden; die
            // vragen we daarna samen, in één keer - zie Antwoord.EerstVragen.
            List<string> stapTeksten = new List<string>();
            // Element 0 is the name, so the steps start at 1.
            for (int i = 1; i < o.Length; i++) stapTeksten.Add(o[i]);
            List<string> stapNamen = new List<string>();
            List<Antwoord> antwoorden = new List<Antwoord>();
            List<string> vragen = new List<string>();
            // diepte only covers the understanding phase; doe runs later, after the finally has
            // already lowered it.
            diepte++;
            MakkelijkeTaal.InEigenOpdracht = true; // de stappen spreken niet tussendoor: het eindverslag gaat over de hele opdracht
            // The finally restores diepte and sets InEigenOpdracht to diepte > 0, so when a nested
            // command returns the flag stays on for the outer one still collecting steps.
            try
            {
                foreach (string stap in stapTeksten)
                {
                    // A step equal to the command's own name is skipped, which stops the plainest
                    // self-call without relying on the depth limit.
                    if (Hulpjes.Normaliseer(stap) == Hulpjes.Normaliseer(o[0])) continue;
                    Antwoord b = Functies.Begrijp(stap);
                    stapNamen.Add(stap); antwoorden.Add(b);
                    // Only steps that have an action and need a question are gathered for the
                    // single joint question; steps marked AltijdVragen are left out here and
                    // skipped when running.
                    if (b.Doe != null && b.MoetVragen && !b.AltijdVragen) vragen.Add(b.Tekst.Length > 0 ? b.Tekst : stap);
                }
            }
            finally { diepte--; MakkelijkeTaal.InEigenOpdracht = diepte > 0; }
            // Runs later, either at once or after the joint question, using the Antwoord objects
            // collected above.
            Func<string> doe = delegate
            {
                StringBuilder uitslag = new StringBuilder();
                uitslag.Append("Ik doe de opdracht ").Append(o[0]).Append(".");
                // Each step adds one report line: AltijdVragen steps are skipped with an
                // explanation, steps with Doe are run and an exception becomes a 'lukte niet' line
                // so later steps still run, and steps without Doe add their Tekst.
                for (int i = 0; i < antwoorden.Count; i++)
                {
                    Antwoord b = antwoorden[i];
                    if (b.AltijdVragen) uitslag.Append("\r\n- ").Append(stapNamen[i]).Append(": dit sla ik over, want dit vraag ik altijd eerst. Zeg het los als je het wilt.");
                    else if (b.Doe != null) { string regel; try { regel = b.Doe(); } catch { regel = stapNamen[i] + ": dit lukte niet."; } uitslag.Append("\r\n- ").Append(regel); }
                    else uitslag.Append("\r\n- ").Append(b.Tekst);
                }
                return uitslag.ToString();
            };
            // With no step needing a question the command runs straight away.
            if (vragen.Count == 0) return Antwoord.Nu(doe);
            StringBuilder kop = new StringBuilder();
            // With one gathered question the header reads 'Daarin zit een stap die ik normaal
            // eerst vraag:', followed by one line per question.
            kop.Append("Ik doe de opdracht ").Append(o[0]).Append(". Daarin zit")
               .Append(vragen.Count == 1 ? " een stap" : " " + vragen.Count + " stappen")
               .Append(" die ik normaal eerst vraag:");
            foreach (string vraag in vragen) kop.Append("\r\n- ").Append(vraag);
            return Antwoord.EerstVragen(kop.ToString(), doe);
        }

        /// <summary>
        /// Lists every stored command with its steps joined by commas, or a hint when the file
        /// holds none.
        /// </summary>
        private static string OpdrachtenTekst()
        {
            List<string[]> lijst = Opdrachten();
            if (lijst.Count == 0) return "Je hebt nog geen eigen opdrachten. Maak er een, bijvoorbeeld: maak opdracht radio-avond: geluid op 60, donkere modus.";
            StringBuilder u = new StringBuilder(lijst.Count == 1 ? "Je hebt 1 eigen opdracht:" : "Je hebt " + lijst.Count + " eigen opdrachten:");
            foreach (string[] o in lijst)
            {
                // A copy without element 0 leaves only the steps, so [radio-avond, geluid op 60,
                // donkere modus] becomes '- radio-avond: geluid op 60, donkere modus'.
                List<string> rest = new List<string>(o);
                rest.RemoveAt(0);
                u.Append("\r\n- ").Append(o[0]).Append(": ").Append(string.Join(", ", rest.ToArray()));
            }
            return u.ToString();
        }

        /// <summary>
        /// Deletes a custom command by its normalised name after a question; an unknown name lists
        /// the known ones.
        /// </summary>
        private static Antwoord OpdrachtWeg(Vraag v)
        {
            // Takes everything after the first 'opdracht', dropping quotes and a final '.' or '!',
            // so 'wis opdracht "radio-avond".' gives radio-avond.
            Match m = Regex.Match(v.Ruw, @"opdracht\s+""?(.+?)""?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            string naam = Hulpjes.Normaliseer(m.Groups[1].Value);
            List<string[]> lijst = Opdrachten();
            string[] gevonden = lijst.Find(delegate(string[] o) { return Hulpjes.Normaliseer(o[0]) == naam; });
            if (gevonden == null) return Antwoord.Info("Ik ken geen opdracht met die naam. " + OpdrachtenTekst());
            return Antwoord.EerstVragen("Ik verwijder de opdracht " + gevonden[0] + ".", delegate
            {
                // The file is read again on confirmation; if no row with that name remains, the
                // reply says it is already gone and nothing is written.
                List<string[]> l = Opdrachten();
                return l.RemoveAll(delegate(string[] o) { return Hulpjes.Normaliseer(o[0]) == naam; }) == 0 ? "De opdracht " + gevonden[0] + " is er al niet meer."
                     : Hulpjes.SchrijfLijst("opdrachten.txt", l) ? "De opdracht " + gevonden[0] + " is weg." : "Het lukte niet.";
            });
        }

        // ============================================================================ waar ben ik
        // Zegt in welk programma en venster je het laatst was.

        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(IntPtr venster, StringBuilder tekst, int lengte);
        [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(IntPtr venster, out uint proces);

        /// <summary>
        /// Describes the window in Hulpjes.VorigVenster by its title and by the program that owns
        /// it.
        /// </summary>
        private static string WaarBenIk()
        {
            // IntPtr.Zero is treated as no earlier window known yet.
            IntPtr v = Hulpjes.VorigVenster;
            if (v == IntPtr.Zero) return "Ik weet nog niet waar je was. Ga eerst naar een ander programma, en vraag het daarna.";
            // The title buffer holds 512 characters, so GetWindowText cuts longer titles off.
            StringBuilder titel = new StringBuilder(512);
            GetWindowText(v, titel, titel.Capacity);
            string naam = titel.ToString();
            string programma = "";
            // The owning process is found through the window's process id; any failure here, for
            // example a process that has already ended, leaves programma empty.
            try { uint pid; GetWindowThreadProcessId(v, out pid); Process p = Process.GetProcessById((int)pid);
                  // Reading MainModule can throw for some processes, so only the file description
                  // is lost and the process name below is the fallback.
                  try { programma = p.MainModule.FileVersionInfo.FileDescription; } catch { }
                  if (string.IsNullOrEmpty(programma)) programma = p.ProcessName; } catch { }
            // Only when both title and program are unknown is there no answer at all; otherwise
            // missing parts are left out of the sentence.
            if (naam.Length == 0 && programma.Length == 0) return "Ik weet niet in welk programma je was.";
            return "Je was in " + (programma.Length > 0 ? programma : "een programma") + (naam.Length > 0 ? ", in het venster: " + naam + "." : ".") + " Druk op Alt en Tab om erheen te gaan.";
        }

        // ============================================================================ herinneringen
        // Herinneringen die steeds terugkomen: elk uur, elke dag, elke werkdag, elk weekend of elke week op een vaste dag.

        private static readonly string[] Dagen = { "zondag", "maandag", "dinsdag", "woensdag", "donderdag", "vrijdag", "zaterdag" };

        /// <summary>'herinner me elke maandag om 19 uur aan de vuilnisbak' / 'elke dag om 8 uur' / 'elk uur'.</summary>
        private static Match HerhaalTreffer(Vraag v)
        {
            // Groups: 1 is the period, 2 the hour, 3 minutes after ':' or '.', 4 minutes after
            // 'uur', 5 the reminder text. For example, 'herinner me elke maandag om 19 uur aan de
            // vuilnisbak' gives 1='elke maandag', 2='19' and 5='de vuilnisbak'.
            return Regex.Match(v.Ruw, @"^\s*(?:herinner|waarschuw)\s+(?:me|mij)\s+(elke dag|iedere dag|dagelijks|elk uur|ieder uur|elke werkdag|elk weekend|(?:elke|iedere)\s+(?:zondag|maandag|dinsdag|woensdag|donderdag|vrijdag|zaterdag))(?:\s+om\s+(\d{1,2})(?:[:.](\d{2})|\s*uur(?:\s+(\d{1,2}))?)?)?\s*(?:uur)?\s*(?:aan|om|dat|voor)?\s*(.*)$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Turns a matched request into a row of six fields and asks before appending it to
        /// herinneringen.txt.
        /// </summary>
        private static Antwoord NieuweHerinnering(Vraag v)
        {
            Match m = HerhaalTreffer(v);
            string gekozen = m.Groups[1].Value.ToLowerInvariant();
            string soort;
            string dag = "";
            // The kind follows from group 1 in this order: 'uur' means hourly, then werkdag, then
            // weekend; otherwise a weekday name means weekly and anything else, such as
            // 'dagelijks', means daily.
            if (gekozen.Contains("uur")) soort = "uur";
            else if (gekozen.Contains("werkdag")) soort = "werkdag";
            else if (gekozen.Contains("weekend")) soort = "weekend";
            else { soort = "dag"; for (int d = 0; d < 7; d++) if (gekozen.Contains(Dagen[d])) { soort = "week"; dag = d.ToString(); } }
            int uur = 0, minuut = 0;
            if (soort != "uur")
            {
                // Every kind except hourly needs a time; hourly reminders keep 0:00 and ignore any
                // time given.
                if (!m.Groups[2].Success) return Antwoord.Info("Hoe laat? Typ bijvoorbeeld: herinner me elke maandag om 19 uur aan de vuilnisbak.");
                uur = int.Parse(m.Groups[2].Value);
                // Minutes come from '8:30' or '8.30' through group 3, or from '8 uur 30' through
                // group 4, otherwise they stay 0.
                if (m.Groups[3].Success) minuut = int.Parse(m.Groups[3].Value); else if (m.Groups[4].Success) minuut = int.Parse(m.Groups[4].Value);
                // The regex allows at most two digits, so int.Parse cannot overflow, but values
                // such as 25 or 75 still have to be refused here.
                if (uur > 23 || minuut > 59) return Antwoord.Info("Die tijd snap ik niet. Typ bijvoorbeeld: om 8 uur, of om 8:30.");
            }
            // A missing text falls back to a standard phrase, so a reminder always has something
            // to say.
            string tekst = m.Groups[5].Value.Trim().TrimEnd('.', '!');
            if (tekst.Length == 0) tekst = "de tijd is om";
            string uitleg = WanneerTekst(soort, dag, uur, minuut);
            DateTime nu = DateTime.Now;
            // wanneer hij voor het laatst is gezegd: is de tijd van vandaag al voorbij, dan telt vandaag als gezegd
            string laatste = soort == "uur" ? nu.ToString("yyyy-MM-dd HH") : (nu >= new DateTime(nu.Year, nu.Month, nu.Day, uur, minuut, 0) ? nu.ToString("yyyy-MM-dd") : "");
            // Row layout: kind, day index, hour, minute, text, and the key of the last time it was
            // said, which ControleerHerinneringen compares and updates.
            string[] rij = { soort, dag, uur.ToString(), minuut.ToString(), tekst, laatste };
            return Antwoord.EerstVragen("Ik herinner je " + uitleg + " aan: " + tekst + ". Dit werkt als Maatje aan staat. Zet daarom eventueel starten met windows aan.", delegate
            {
                List<string[]> lijst = Hulpjes.LeesLijst("herinneringen.txt");
                lijst.Add(rij);
                return Hulpjes.SchrijfLijst("herinneringen.txt", lijst) ? "Klaar! Ik herinner je " + uitleg + " aan: " + tekst + "." : "Het lukte niet om de herinnering te bewaren.";
            });
        }

        /// <summary>
        /// Builds the spoken schedule from a stored row's fields; for example, week with dag "1",
        /// 19 and 0 gives 'elke maandag om 19 uur', and 8 with 5 minutes gives 'om 8:05'.
        /// </summary>
        private static string WanneerTekst(string soort, string dag, int uur, int minuut)
        {
            // Minutes of 0 read as 'uur'; other minutes are padded to two digits.
            string wanneer = "om " + uur + (minuut > 0 ? ":" + minuut.ToString("00") : " uur");
            switch (soort)
            {
                case "uur": return "elk uur";
                case "werkdag": return "elke werkdag " + wanneer;
                case "weekend": return "elke zaterdag en zondag " + wanneer;
                case "week": return "elke " + Dagen[int.Parse(dag)] + " " + wanneer;
                default: return "elke dag " + wanneer;
            }
        }

        /// <summary>
        /// Combines the repeating reminders from the file with the dated reminders from
        /// Gids.KomendeHerinneringen.
        /// </summary>
        private static string HerinneringenTekst()
        {
            List<string[]> lijst = Hulpjes.LeesLijst("herinneringen.txt");
            // ook de herinneringen op een dag en tijd, uit de Gids
            List<string> komend = Gids.KomendeHerinneringen();
            // Text appended after the repeating list, empty when Gids has nothing upcoming.
            string erachter = komend.Count == 0 ? "" : "\r\n" + (komend.Count == 1 ? "En 1 herinnering op een dag en tijd: " : "En " + komend.Count + " herinneringen op een dag en tijd:\r\n- ") + string.Join("\r\n- ", komend.ToArray()) + ".";
            // With only Gids reminders the answer suggests deleting by text, since those have no
            // number in this list.
            if (lijst.Count == 0 && komend.Count > 0) return (komend.Count == 1 ? "Je hebt 1 herinnering: " : "Je hebt " + komend.Count + " herinneringen:\r\n- ") + string.Join("\r\n- ", komend.ToArray()) + ".\r\nVerwijderen? Zeg bijvoorbeeld: verwijder herinnering tandarts.";
            if (lijst.Count == 0) return "Je hebt geen herinneringen. Maak er een, bijvoorbeeld: herinner me morgen om 9 uur aan de tandarts, of: herinner me elke maandag om 19 uur aan de vuilnisbak.";
            StringBuilder u = new StringBuilder(lijst.Count == 1 ? "Je hebt 1 herinnering:" : "Je hebt " + lijst.Count + " herinneringen:");
            for (int i = 0; i < lijst.Count; i++)
            {
                string[] h = lijst[i];
                // Short rows are skipped, but i still counts them, so the numbers shown match
                // lijst[nummer - 1] in HerinneringWeg.
                if (h.Length < 5) continue;
                u.Append("\r\n").Append(i + 1).Append(". ").Append(WanneerTekst(h[0], h[1], int.Parse(h[2]), int.Parse(h[3]))).Append(": ").Append(h[4]);
            }
            u.Append(erachter);
            u.Append("\r\nVerwijderen? Typ bijvoorbeeld: verwijder herinnering 1.");
            return u.ToString();
        }

        /// <summary>
        /// Deletes a repeating reminder by number or by a piece of its text, and otherwise tries
        /// the dated reminders in Gids.
        /// </summary>
        private static Antwoord HerinneringWeg(Vraag v)
        {
            List<string[]> lijst = Hulpjes.LeesLijst("herinneringen.txt");
            // Takes everything after 'herinnering', dropping a final '.' or '!', so 'verwijder
            // herinnering 1' gives "1" and 'stop herinnering vuilnisbak' gives "vuilnisbak".
            string wat = Regex.Match(v.Ruw, @"herinnering\s+(.+?)\s*[.!]?\s*$", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            bool bijTijd = false;
            // Checks whether any repeating reminder's text contains the words, so the Gids search
            // below only runs when none does.
            foreach (string[] h in lijst) if (h.Length > 4 && Hulpjes.Normaliseer(h[4]).Contains(Hulpjes.Normaliseer(wat))) bijTijd = true;
            int nummer;
            // A number always refers to the repeating list, so the Gids is searched only for text
            // that is neither a number nor found in the file.
            if (!bijTijd && !int.TryParse(wat, out nummer))
            {
                // dan is het misschien een gewone herinnering, op een dag en tijd
                string zoek = wat;
                // The first upcoming Gids line containing the words is offered, and deletion is
                // left to Gids.VerwijderHerinnering with the same search text.
                foreach (string regel in Gids.KomendeHerinneringen())
                    if (Hulpjes.Normaliseer(regel).Contains(Hulpjes.Normaliseer(zoek)))
                        return Antwoord.EerstVragen("Ik verwijder de herinnering: " + regel + ".", delegate
                        { return Gids.VerwijderHerinnering(zoek) != null ? "De herinnering is weg." : "Die herinnering is er al niet meer."; });
            }
            // Reached when nothing in Gids matched either, or when the request was a number.
            if (lijst.Count == 0) return Antwoord.Info("Die herinnering kan ik niet vinden. " + HerinneringenTekst());
            string[] gevonden = null;
            // A number is valid only from 1 to the row count; anything else falls back to a text
            // search, where the first matching row wins.
            if (int.TryParse(wat, out nummer) && nummer >= 1 && nummer <= lijst.Count) gevonden = lijst[nummer - 1];
            else foreach (string[] h in lijst) if (h.Length > 4 && Hulpjes.Normaliseer(h[4]).Contains(Hulpjes.Normaliseer(wat))) { gevonden = h; break; }
            if (gevonden == null) return Antwoord.Info("Die herinnering kan ik niet vinden. " + HerinneringenTekst());
            // precies dezelfde herinnering meenemen, want het nummer ligt op het moment van vragen vast
            string[] weg = gevonden;
            return Antwoord.EerstVragen("Ik verwijder de herinnering: " + gevonden[4] + ".", delegate
            {
                List<string[]> l = Hulpjes.LeesLijst("herinneringen.txt");
                // The row is matched on its first five fields only, because field 5, the last-said
                // key, can be rewritten by ControleerHerinneringen between the question and the
                // answer.
                int plek = l.FindIndex(delegate(string[] r) { if (r.Length < 5) return false; for (int i = 0; i < 5; i++) if (r[i] != weg[i]) return false; return true; });
                if (plek < 0) return "Die herinnering is er al niet meer.";
                l.RemoveAt(plek);
                return Hulpjes.SchrijfLijst("herinneringen.txt", l) ? "De herinnering is weg." : "Het lukte niet.";
            });
        }

        /// <summary>Geeft de herinneringen die nu aan de beurt zijn, of null.</summary>
        public static string ControleerHerinneringen()
        {
            // Returns null when nothing is due, including when the file is empty or missing rows.
            List<string[]> lijst = Hulpjes.LeesLijst("herinneringen.txt");
            if (lijst.Count == 0) return null;
            DateTime nu = DateTime.Now;
            List<string> wat = new List<string>();
            bool veranderd = false;
            foreach (string[] h in lijst)
            {
                // Rows with fewer than six fields cannot hold a last-said key and are ignored.
                if (h.Length < 6) continue;
                string soort = h[0];
                int uur, minuut;
                int.TryParse(h[2], out uur);
                int.TryParse(h[3], out minuut);
                bool vandaag;
                string sleutel;
                // An hourly reminder is due once per clock hour: its key is date plus hour and its
                // time is the start of the current hour.
                if (soort == "uur") { sleutel = nu.ToString("yyyy-MM-dd HH"); vandaag = true; uur = nu.Hour; minuut = 0; }
                else
                {
                    // Other kinds use the date as key, so each fires at most once per day, and
                    // only on the days their kind allows.
                    sleutel = nu.ToString("yyyy-MM-dd");
                    DayOfWeek d = nu.DayOfWeek;
                    vandaag = soort == "dag" || (soort == "werkdag" && d != DayOfWeek.Saturday && d != DayOfWeek.Sunday)
                           || (soort == "weekend" && (d == DayOfWeek.Saturday || d == DayOfWeek.Sunday))
                           || (soort == "week" && h[1] == ((int)d).ToString());
                }
                // Skipped if today is not a matching day or the key for this day or hour is
                // already stored.
                if (!vandaag || h[5] == sleutel) continue;
                // For a daily 19:00 reminder, a check at 19:20 fires and stores today's date; a
                // check at 20:05 falls outside the hour, so a reminder missed for the whole hour
                // is not said that day.
                DateTime beurt = new DateTime(nu.Year, nu.Month, nu.Day, uur, minuut, 0);
                if (nu < beurt || nu >= beurt.AddMinutes(60)) continue; // alleen binnen een uur na de tijd
                // The row in the list is changed in place, and the whole list is written back once
                // after the loop.
                h[5] = sleutel;
                veranderd = true;
                wat.Add(h[4]);
            }
            if (veranderd) Hulpjes.SchrijfLijst("herinneringen.txt", lijst);
            // Several due reminders are joined into one message, for example 'Herinnering:
            // vuilnisbak. En: pillen!'.
            return wat.Count == 0 ? null : "Herinnering: " + string.Join(". En: ", wat.ToArray()) + "!";
        }

        // ============================================================================ back-up
        // Een back-up van de mappen die je kiest: eerst documenten, het bureaublad en afbeeldingen.

        private static System.Text.RegularExpressions.Match BackupTreffer(Vraag v)
        {
            // Group 1 is the optional target after naar, op or in: 'maak een back-up naar de
            // usb-stick' gives 'de usb-stick', while 'maak een backup' leaves it unmatched.
            return Regex.Match(v.Ruw, @"^\s*(?:maak|start)\s+(?:een\s+)?(?:back-?\s?up|reservekopie)(?:\s+(?:naar|op|in)\s+(.+?))?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
        }

        /// <summary>De mappen die in de back-up zitten (mappen, geen losse bestanden).</summary>
        private static List<string> BackupLijst()
        {
            // The folders are stored in the setting "backup.mappen" as one string separated by
            // '|'.
            string opgeslagen = Hulpjes.Instelling("backup.mappen", null);
            List<string> lijst = new List<string>();
            // Only a missing setting gives the three default folders; a stored empty string yields
            // an empty list, so removing every folder stays that way.
            if (opgeslagen == null)
            {
                // eerste keer: de gewone plekken
                lijst.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                lijst.Add(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                lijst.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            }
            else foreach (string p in opgeslagen.Split('|')) if (p.Length > 0) lijst.Add(p);
            return lijst;
        }

        /// <returns>[actie, map]: lijst / erbij / eraf - of null als het gewoon 'maak een back-up' is.</returns>
        private static string[] BackupMapTreffer(Vraag v)
        {
            // A question about which folders are in the backup returns "lijst" with an empty
            // folder.
            if (v.Bevat("back up", "backup", "reservekopie") && v.Bevat("welke map", "welke mappen", "wat zit er", "wat gaat er")) return new[] { "lijst", "" };
            // 'zet', 'doe' or 'stop' followed by a folder and 'in' or 'bij de back-up' means
            // adding; group 1 is the folder as typed.
            Match t = Regex.Match(v.Ruw, @"^\s*(?:zet|doe|stop)\s+(.+?)\s+(?:in|bij)\s+(?:de\s+)?(?:back-?\s?up|reservekopie)\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            if (t.Success) return new[] { "erbij", t.Groups[1].Value };
            // 'haal ... uit de back-up' means removing.
            t = Regex.Match(v.Ruw, @"^\s*(?:haal)\s+(.+?)\s+uit\s+(?:de\s+)?(?:back-?\s?up|reservekopie)\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            if (t.Success) return new[] { "eraf", t.Groups[1].Value };
            return null;
        }

        /// <summary>
        /// Turns the stored paths into readable names through ProgrammasEnMappen.MooiPad, or says
        /// the list is empty.
        /// </summary>
        private static string BackupLijstTekst(List<string> lijst)
        {
            List<string> namen = new List<string>();
            foreach (string p in lijst) namen.Add(ProgrammasEnMappen.MooiPad(p));
            return lijst.Count == 0 ? "Er zitten geen mappen in de back-up." : "In de back-up zitten deze mappen: " + string.Join(", ", namen.ToArray()) + ".";
        }

        /// <summary>
        /// Shows, adds or removes one backup folder and saves the list at once, without a question.
        /// </summary>
        private static Antwoord BackupMappen(Vraag v)
        {
            string[] actie = BackupMapTreffer(v);
            List<string> lijst = BackupLijst();
            if (actie[0] == "lijst")
                return Antwoord.Info(BackupLijstTekst(lijst) + " Typ bijvoorbeeld: zet muziek in de back-up, of: haal afbeeldingen uit de back-up.");

            // BestandFuncties.VindItem may return files as well, so only existing folders are
            // kept, and exactly one must remain.
            List<string> mappen = BestandFuncties.VindItem(actie[1]);
            mappen.RemoveAll(delegate(string p) { return !Directory.Exists(p); });
            if (mappen.Count == 0) return Antwoord.Info("Ik kan de map " + actie[1] + " niet vinden. Zeg de hele plek, bijvoorbeeld: zet documenten\\Belasting in de back-up.");
            if (mappen.Count > 1) return Antwoord.Info("Ik vond meer mappen met die naam. Zeg de hele plek, bijvoorbeeld: zet documenten\\" + actie[1] + " in de back-up.");
            string map = mappen[0];
            if (actie[0] == "erbij")
            {
                // Paths are compared ignoring case, so the same folder typed in other capitals is
                // not added twice.
                if (lijst.Exists(delegate(string p) { return string.Equals(p, map, StringComparison.OrdinalIgnoreCase); })) return Antwoord.Info(ProgrammasEnMappen.MooiPad(map) + " zit al in de back-up.");
                lijst.Add(map);
            }
            else
            {
                // Removes every entry equal to the folder ignoring case; zero removed means it was
                // not in the list.
                if (lijst.RemoveAll(delegate(string p) { return string.Equals(p, map, StringComparison.OrdinalIgnoreCase); }) == 0) return Antwoord.Info(ProgrammasEnMappen.MooiPad(map) + " zat niet in de back-up.");
            }
            // The whole list is saved, so the first change also turns the default folders into
            // stored ones.
            Hulpjes.ZetInstelling("backup.mappen", string.Join("|", lijst.ToArray()));
            return Antwoord.Info("Klaar. " + BackupLijstTekst(lijst));
        }

        /// <summary>
        /// Chooses a target, refuses targets inside a source folder, and after the question copies
        /// every folder in the background.
        /// </summary>
        private static Antwoord BackupMaken(Vraag v)
        {
            Match t = BackupTreffer(v);
            List<string> lijst = BackupLijst();
            if (lijst.Count == 0) return Antwoord.Info("Er zitten geen mappen in de back-up. Typ bijvoorbeeld: zet documenten in de back-up.");
            string doel = null;
            // A named target goes through ProgrammasEnMappen.ZoekPlek, where null, an error text
            // or several choices each end with advice instead of a backup.
            if (t.Groups[1].Success)
            {
                ProgrammasEnMappen.Plek pl = ProgrammasEnMappen.ZoekPlek(t.Groups[1].Value, true);
                if (pl == null) return Antwoord.Info("Die plek kan ik niet vinden. Typ bijvoorbeeld: maak een back-up naar de usb-stick, of naar schijf D.");
                if (pl.Fout != null) return Antwoord.Info(pl.Fout);
                if (pl.Keuzes != null) return Antwoord.Info("Ik vond meer plekken. Zeg de hele plek, bijvoorbeeld: maak een back-up naar E:\\.");
                doel = pl.Pad;
            }
            else
            {
                // Without a named target the only automatic choice is a single ready removable
                // drive.
                Plek(ref doel);
                if (doel == null) return Antwoord.Info("Waar moet de back-up komen? Typ bijvoorbeeld: maak een back-up naar de usb-stick, of: maak een back-up naar schijf D.");
            }
            // Each run gets its own folder named after the minute, for example D:\Back-up
            // BeldeRel\<date> 14.05, so a second run in the same minute reuses it.
            string map = Path.Combine(doel, "Back-up BeldeRel", DateTime.Now.ToString("yyyy-MM-dd HH.mm"));
            // Nooit een map in zichzelf kopiëren: dan groeit er onderweg altijd nieuws bij (oneindig lang bezig).
            foreach (string b in lijst) if (Binnen(map, b)) return Antwoord.Info("De back-up kan niet in " + ProgrammasEnMappen.MooiPad(doel) + " komen, want die map zit zelf in de back-up. Kies een andere plek, bijvoorbeeld: maak een back-up naar de usb-stick.");
            return Antwoord.EerstVragen("Ik maak een back-up van " + string.Join(", ", lijst.ConvertAll<string>(ProgrammasEnMappen.MooiPad).ToArray()) + ". Hij komt in " + ProgrammasEnMappen.MooiPad(map) + ". Dat kan even duren.", delegate
            {
                // The copying runs through Hulpjes.InAchtergrond, and the delegate's returned text
                // is the final report; the outer delegate returns its own message at once.
                Hulpjes.InAchtergrond(delegate
                {
                    int aantal = 0, fouten = 0;
                    foreach (string bron in lijst)
                    {
                        // A source folder that disappeared since the question counts as one error.
                        if (!Directory.Exists(bron)) { fouten++; continue; }
                        // Each source is copied into a subfolder named after its last segment, so
                        // C:\Users\x\Documents\ lands in '...\Documents'.
                        KopieerVeilig(bron, Path.Combine(map, Path.GetFileName(bron.TrimEnd('\\'))), ref aantal, ref fouten);
                    }
                    // The report gives files copied and failures; failures also include folders
                    // that could not be created or listed.
                    return "De back-up is klaar! Ik heb " + aantal + (aantal == 1 ? " bestand" : " bestanden") + " gekopieerd naar " + ProgrammasEnMappen.MooiPad(map) + "." + (fouten > 0 ? " " + fouten + (fouten == 1 ? " bestand lukte" : " bestanden lukten") + " niet, misschien omdat ze open stonden of omdat de schijf vol is." : "");
                });
                return "Ik ben de back-up aan het maken. Ik zeg het als ik klaar ben.";
            });
        }

        /// <summary>Een verwisselbare schijf, als er precies één is (meer dan één: laat de gebruiker kiezen).</summary>
        private static void Plek(ref string doel)
        {
            // Drives whose type or readiness cannot be read are skipped.
            List<string> sticks = new List<string>();
            foreach (DriveInfo s in DriveInfo.GetDrives())
                try { if (s.DriveType == DriveType.Removable && s.IsReady) sticks.Add(s.RootDirectory.FullName); } catch { }
            // With zero or several removable drives doel stays null, and the caller asks where the
            // backup should go.
            if (sticks.Count == 1) doel = sticks[0];
        }

        /// <summary>Is de doel-map binnen (of gelijk aan) de bron-map - want dan kopieer je jezelf tot in het oneindige?</summary>
        private static bool Binnen(string pad, string map)
        {
            try
            {
                // A separator is appended to both paths so D:\Data2 is not seen as inside D:\Data:
                // 'D:\Data2\' does not start with 'D:\Data\'. Equal paths do count as inside.
                string a = Path.GetFullPath(pad).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string b = Path.GetFullPath(map).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return a.StartsWith(b, StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        private static void KopieerVeilig(string van, string naar, ref int bestanden, ref int fouten)
        {
            // Copies files first, then subfolders recursively, counting each copied file and each
            // failure through the ref counters.
            try { Directory.CreateDirectory(naar); } catch { fouten++; return; }
            string[] losse;
            // A folder that cannot be listed counts as one error and its contents are skipped.
            try { losse = Directory.GetFiles(van); } catch { fouten++; return; }
            foreach (string b in losse)
                try { File.Copy(b, Path.Combine(naar, Path.GetFileName(b)), true); bestanden++; } catch { fouten++; }
            string[] mappen;
            // If the subfolders cannot be listed, the files already copied stay and no error is
            // added.
            try { mappen = Directory.GetDirectories(van); } catch { return; }
            foreach (string m in mappen)
            {
                try { if ((File.GetAttributes(m) & (FileAttributes.ReparsePoint | FileAttributes.System)) != 0) continue; } catch { continue; } // symboolkoppelingen en systeemmappen overslaan
                // Folders named like the backup root are never copied, so earlier backups lying
                // inside a source folder are not copied again.
                if (!string.Equals(Path.GetFileName(m), "Back-up BeldeRel", StringComparison.OrdinalIgnoreCase))
                    KopieerVeilig(m, Path.Combine(naar, Path.GetFileName(m)), ref bestanden, ref fouten);
            }
        }
    }
}
