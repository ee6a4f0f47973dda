/*
 * Turns the program's replies into simpler Dutch and limits which functions may run while an easy
 * mode is on. The on/off state lives in the "makkelijk" setting, read by Aan and written by Zet,
 * which also raises Veranderd. MagNiet checks a function's code against a fixed allow-list, but
 * only when the mode is on and InEigenOpdracht is false. Maak sends each reply through MaakDeel,
 * which builds the rewrite rules once and applies all of them in a fixed order, each rule working
 * on the output of the rules before it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    static class MakkelijkeTaal
    {
        /// <summary>
        /// Raised by Zet after the new setting is stored, so subscribers see the updated value when
        /// they read Aan.
        /// </summary>
        public static Action Veranderd;
        /// <summary>
        /// While true, MagNiet allows every function even with the mode on; Maak does not look at
        /// this flag.
        /// </summary>
        public static bool InEigenOpdracht;
        /// <summary>
        /// Fixed refusal message in the same simple wording as the rewritten replies.
        /// </summary>
        public const string NietTekst = "Dat doe ik niet in de makkelijke stand. Het is moeilijk, of er kan iets mis gaan. Vraag hulp aan iemand die je kent.";
        /// <summary>
        /// The setting defaults to "uit", and only the exact value "aan" counts as on, so a missing
        /// or unknown value means off.
        /// </summary>
        public static bool Aan { get { return Hulpjes.Instelling("makkelijk", "uit") == "aan"; } }
        /// <summary>
        /// The setting is saved first and listeners are called after it; with no listeners the null
        /// check skips the call.
        /// </summary>
        public static void Zet(bool aan){ Hulpjes.ZetInstelling("makkelijk", aan ? "aan" : "uit"); if(Veranderd!=null) Veranderd(); }

        // wat in de makkelijke stand mag
        static readonly string[] Toegestaan = { "Z24", "Z25", "Z27", "P16", "P17", "P18", "P19", "P20", "G01", "G04", "G05", "G06", "G07", "G08", "G12", "G13", "G14", "G15", "G16", "G17", "G18", "G19", "G20", "G21", "G22", "G23", "G24", "G25", "G26", "G27", "S01", "S02", "S03", "S09", "T01", "T02", "T05", "T06", "T14", "M01", "M02", "M06", "M10", "M12", "I01", "I02", "I05", "I06", "I07", "I08", "I09", "I10", "I11", "I25", "I26", "I27", "I28", "I29", "H01", "H03", "H04", "H05", "H06", "H07", "H08", "H09", "H10", "H11", "H12", "H13", "H14", "H16", "H17", "H18", "H19", "H20", "H21", "H22", "H23", "H24", "H25", "H26", "H27", "H28", "H29", "P01", "P02", "P06", "P07", "P08", "P09", "P10", "P11", "P15", "C01", "C04", "C06", "C07", "C08", "C17", "C18", "C19", "C25", "C28", "W01", "W02", "W03", "W04", "W06", "W07", "W08", "F01", "F06", "F07", "E01", "E02", "E03", "E04", "E05", "E09", "E10", "E11", "Z03", "Z05", "Z06", "Z08", "Z11", "Z15" };
        /// <summary>
        /// Returns true only when all three hold: the mode is on, no own task is running, and the
        /// code is missing from the list. Array.IndexOf compares codes exactly, so case matters.
        /// </summary>
        public static bool MagNiet(Functie f)
        {
            // in een eigen opdracht geldt de makkelijke stand niet
            return Aan && !InEigenOpdracht && Array.IndexOf(Toegestaan, f.Code) < 0;
        }

        /// <summary>
        /// Fixed list of example sentences for the easy mode; it does not depend on Aan.
        /// </summary>
        public static string Hulp()
        {
            // Lines are joined with \r\n so each example shows on its own line.
            return "Dit kun je zeggen:\r\n" +
              "- geluid harder, of: geluid zachter\r\n- geluid uit, of: geluid aan\r\n- geluid naar koptelefoon\r\n" +
              "- muziek pauze, of: volgend nummer\r\n" +
              "- letters groter\r\n- vergrootglas aan\r\n- scherm donker, of: scherm licht\r\n" +
              "- waar is de muis\r\n" +
              "- hoe laat is het\r\n- welke dag is het\r\n- timer 10 minuten\r\n- noteer: boodschappen doen\r\n" +
              "- wifi, of: verbind met wifi\r\n- werkt mijn internet\r\n- weerbericht, of: nieuws\r\n" +
              "- batterij\r\n- open documenten\r\n- print brief\r\n" +
              "- maak dat ongedaan\r\n- waar ben ik\r\n- computer uit\r\n" +
              "Zeg het gewoon in je eigen woorden. Snap ik het niet? Dan vraag ik het.";
        }

        // de makkelijke antwoorden. Als het patroon past, wordt de zin daarvan.
        class Regel { public Regex Patroon; public MatchEvaluator Nieuw; public bool NietBijWachtwoord; }
        /// <summary>
        /// Stays null until the first MaakDeel call; MaakRegels uses null to mean "not built yet".
        /// </summary>
        static List<Regel> regels;
        /// <summary>
        /// Text rule: m.Result fills in $1, $2 from the match, so a group that did not take part
        /// gives an empty string.
        /// </summary>
        static void Voeg(string patroon, string nieuw)
        {
            Voeg(patroon, m => m.Result(nieuw));
        }
        /// <summary>
        /// Each call appends to the end of the list, so the call order in MaakRegels is the order
        /// in which rules are applied.
        /// </summary>
        static void Voeg(string patroon, MatchEvaluator nieuw)
        {
            var r = new Regel();
            // With Singleline, '.' also matches line breaks, so a trailing ".*$" removes
            // everything up to the end of the whole reply, not just the current line.
            r.Patroon = new Regex(patroon, RegexOptions.Singleline);
            r.Nieuw = nieuw;
            regels.Add(r);
        }

        /// <summary>
        /// Builds the list once; later calls return at once because regels is no longer null.
        /// </summary>
        static void MaakRegels()
        {
            if(regels != null) return;
            regels = new List<Regel>();

            // geluid
            Voeg(@"Ik zet het geluid van (\d+) naar (\d+) procent\.", m => {
                // Only the direction of the change is kept. From 40 to 60 gives "harder", from 60
                // to 40 gives "zachter", and any target of 0 gives "uit". An unchanged value (50
                // to 50) counts as softer because of <=.
                int v = int.Parse(m.Groups[1].Value), n = int.Parse(m.Groups[2].Value);
                if(n == 0) return "Ik zet het geluid uit.";
                return (n <= v ? "Ik zet het geluid zachter." : "Ik zet het geluid harder.");
            });
            // The "nu" form is a different sentence, so it keeps its own "Klaar." wording apart
            // from the next rule.
            Voeg(@"Het geluid staat nu op (\d+) procent\.", "Klaar. Het geluid staat nu op $1 van de 100.");
            Voeg(@"Het geluid staat op (\d+) procent\.", "Het geluid staat op $1 van de 100.");
            // The pattern starts with a space and the replacement keeps it, so the sentence stays
            // apart from the one before.
            Voeg(@" Het geluid staat wel uit\.", " Maar het geluid is uit. Zeg: geluid aan.");
            Voeg(@"Het geluid staat weer aan\.", "Klaar. Het geluid is weer aan.");
            Voeg(@"Het geluid staat nu uit\. Zeg geluid aan om het weer aan te zetten\.", "Klaar. Het geluid is uit. Wil je weer iets horen? Zeg dan: geluid aan.");
            // The ".*$" drops any text after this sentence.
            Voeg(@"Ik speel een geluidje af\. Hoor je het\? Dan werkt je geluid\..*$", "Luister goed. Hoor je een geluidje? Dan doet het geluid het.");

            // muziek
            Voeg(@"Ik heb op afspelen of pauze gedrukt\.", "Ik heb op de knop gedrukt. De muziek gaat nu aan, of staat nu stil.");
            Voeg(@"Ik ga naar het volgende nummer\.", "Volgend liedje.");
            Voeg(@"Ik ga naar het vorige nummer\.", "Vorig liedje.");
            Voeg(@"Ik heb de muziek gestopt\.", "De muziek is gestopt.");

            // uitvoer van geluid
            Voeg(@"Ik laat het geluid voortaan uit (.+?) komen\.", "Ik laat het geluid uit $1 komen.");
            Voeg(@"Klaar! Het geluid komt nu uit (.+?)\. Je hoort ter controle een geluidje\.", "Klaar. Het geluid komt nu uit $1. Hoor je een geluidje?");
            Voeg(@"Het geluid komt al uit (.+?)\.", "Het geluid komt al uit $1.");
            Voeg(@"Waar moet het geluid uit komen\? Typ het nummer\.", "Waar moet het geluid uit komen? Zeg het nummer.");
            // The second group is optional. When the reply does not name the current device,
            // Groups[2].Success is false and only the list of devices is kept.
            Voeg(@"^Je hebt deze geluidsapparaten: (.+?)\.(?: Het geluid komt nu uit (.+?)\.)?.*$",
                m => "Het geluid kan hieruit komen: " + m.Groups[1].Value + "." + (m.Groups[2].Success ? " Nu komt het uit " + m.Groups[2].Value + "." : ""));

            // helderheid en scherm
            Voeg(@"Ik zet de helderheid van (\d+) naar (\d+) procent\.",
                m => int.Parse(m.Groups[2].Value) > int.Parse(m.Groups[1].Value) ? "Ik maak het scherm feller." : "Ik maak het scherm minder fel.");
            // Comes before the general "(\d+) procent" rule lower down, so this sentence gets its
            // own wording first.
            Voeg(@"De helderheid staat nu op (\d+) procent\.", "Klaar. Het scherm staat nu op $1 van de 100.");
            Voeg(@"De helderheid van je scherm staat op (\d+) procent\.", "Het scherm staat op $1 van de 100. Zeg: scherm feller, of: scherm minder fel.");
            // Replaces the whole reply from this sentence on, so any technical extra text after it
            // is not shown.
            Voeg(@"^Bij deze computer kan ik de helderheid niet zelf aanpassen\..*$", "Dat kan ik niet op deze computer. Vraag hulp aan iemand die je kent.");
            Voeg(@"Ik zet Windows in de donkere modus\.", "Ik maak het scherm donker.");
            Voeg(@"Windows staat nu in de donkere modus\.", "Klaar. Het scherm is nu donker.");
            Voeg(@"Ik zet Windows in de lichte modus\.", "Ik maak het scherm licht.");
            Voeg(@"Windows staat nu in de lichte modus\.", "Klaar. Het scherm is nu licht.");
            // Matches only at the start of the reply and throws away the rest.
            Voeg(@"^Ik heb een schermafbeelding gemaakt\..*$", "Klaar. Ik heb een foto van het scherm gemaakt. Je vindt hem bij Afbeeldingen.");

            // vergrootglas en voorleesmachine
            Voeg(@"^Het vergrootglas staat aan\. Met Windows-toets en plus.*$", "Klaar. Het vergrootglas staat aan. Wil je het weer uit? Zeg: vergrootglas uit.");
            Voeg(@"^Het vergrootglas staat al aan\..*$", "Het vergrootglas staat al aan.");
            Voeg(@"Ik zet Verteller aan\. Dat is de schermlezer van Windows\.", "Ik zet Verteller aan. Verteller leest voor wat er op het scherm staat.");
            Voeg(@"^Verteller staat aan\. Met Ctrl.*$", "Klaar. Verteller staat aan.");
            Voeg(@"^Verteller staat al aan\..*$", "Verteller staat al aan.");
            Voeg(@"Ik zet Verteller uit\. Let op: dan praat Verteller niet meer tegen je\.", "Ik zet Verteller uit. Dan leest Verteller niets meer voor.");
            // The ".*$" after the first sentence removes any extra text that follows.
            Voeg(@"^Het schermtoetsenbord staat aan\..*$", "Klaar. Er staat nu een toetsenbord op het scherm. Klik op de letters om te typen.");

            // muis
            Voeg(@"Ik zet muis terugvinden aan\..*$", "Ik zorg dat je de muis makkelijk vindt. Druk op de Ctrl-toets. Dan zie je een rondje om de muis.");
            // Both forms of the circle sentence are rewritten here, before the general "cirkel"
            // rule further down could change just the single word.
            Voeg(@"^Klaar\. Druk op Ctrl, dan zie je een cirkel rond de muis\.", "Klaar. Druk op de Ctrl-toets. Dan zie je een rondje om de muis.");
            Voeg(@"^Druk op de Ctrl-toets\. Dan zie je een cirkel rond de muis\.", "Druk op de Ctrl-toets. Dan zie je een rondje om de muis.");
            // Same direction idea as for sound: a higher new value means faster, an equal or lower
            // value means slower.
            Voeg(@"Ik zet de muissnelheid van (\d+) naar (\d+)\. Het hoogste is 20\.",
                m => int.Parse(m.Groups[2].Value) > int.Parse(m.Groups[1].Value) ? "Ik maak de muis sneller." : "Ik maak de muis langzamer.");
            Voeg(@"De muis staat nu op snelheid (\d+) van de 20\.", "Klaar. De muis staat nu op $1 van de 20.");
            Voeg(@"De muis staat op snelheid (\d+) van de 20\..*$", "De muis staat op $1 van de 20. Zeg: muis sneller, of: muis langzamer.");

            // toetsen
            Voeg(@"^Caps Lock staat aan\..*$", "De hoofdletter-knop staat aan. Alles wat je typt, wordt een hoofdletter.");
            // The rule above has already rewritten a reply that starts with "Caps Lock staat
            // aan.", so this one handles the other forms. Group 1 is "nu ", "al " or empty, and
            // group 2 is on or off, giving for example "staat nu aan".
            Voeg(@"Caps Lock staat (nu |al )?(aan|uit)\.", "De hoofdletter-knop staat $1$2.");
            Voeg(@"^Caps Lock staat uit\.$", "De hoofdletter-knop staat uit.");

            // verbinden en internet
            Voeg(@"^Je bent verbonden met het wifi-netwerk (.+?)\. Typ wifi instellingen.*$", "Je hebt wifi. Het netwerk heet $1.");
            Voeg(@"^Je bent verbonden met wifi\..*$", "Je hebt wifi.");
            Voeg(@"^Je bent verbonden met internet via een kabel.*$", "Je hebt internet via een kabel.");
            // Two different checks that find no internet get the same simple answer, here and
            // further down.
            Voeg(@"^Ik zie geen internetverbinding\..*$", "Je hebt geen internet. Zeg: verbind met wifi. Of vraag hulp aan iemand die je kent.");
            Voeg(@"^Ik zoek op internet naar: (.+?)\. De uitkomsten staan in je browser\.", "Ik zoek op internet naar: $1.");
            Voeg(@"Ik open je mailprogramma\.", "Ik open je e-mail.");
            Voeg(@"^Je internet werkt!.*$", "Je internet werkt!");
            Voeg(@"^Je bent wel verbonden met een netwerk, maar ik kom niet op internet\..*$", "Het internet doet het niet. Zet het kastje van internet uit en weer aan. Of vraag hulp aan iemand die je kent.");
            Voeg(@"^Je bent niet verbonden met internet\..*$", "Je hebt geen internet. Zeg: verbind met wifi. Of vraag hulp aan iemand die je kent.");
            Voeg(@"^Ik open Buienradar in je browser\..*$", "Ik open het weerbericht.");
            Voeg(@"^Ik open het nieuws van de NOS in je browser\.", "Ik open het nieuws.");

            // wifi met de hand
            Voeg(@"^Deze wifi-netwerken zijn er\. Typ het nummer van het netwerk waarmee je wilt verbinden\.", "Deze wifi-netwerken zijn er. Zeg het nummer van jouw netwerk.");
            // Keeps the word "wachtwoord" in its output. Because MaakDeel checks for that word
            // before any rule runs, the later Typ→Zeg rules are skipped for this reply anyway.
            Voeg(@"^Wat is het wachtwoord van (.+?)\? Typ het, en druk op Enter\..*$", "Wat is het wachtwoord van $1? Typ het. Druk dan op Enter.");
            Voeg(@"^Het lukte niet om te verbinden met (.+?)\. Misschien klopt het wachtwoord niet\..*$", "Dat lukt niet. Misschien klopt het wachtwoord niet. Probeer het nog eens. Of vraag hulp aan iemand die je kent.");
            Voeg(@"^Ik zie geen wifi-netwerken\..*$", "Ik zie geen wifi. Zeg: wifi aan. Of vraag hulp aan iemand die je kent.");

            // timer
            Voeg(@"^De timer staat op (.+?)\. Ik waarschuw je als de tijd om is\..*$", "De wekker loopt: $1. Ik zeg het als de tijd om is.");
            Voeg(@"^De timer is klaar! (.+?) zijn voorbij\.", "De tijd is om! $1 zijn voorbij.");
            Voeg(@"^De timer is gestopt\.", "De wekker is uit.");

            // aantekeningen
            Voeg(@"^Genoteerd: (.+?)\. Typ mijn notities om ze terug te horen\.", "Ik heb het opgeschreven: $1.");
            // An empty replacement, together with the leading \s*, removes the sentence and the
            // space in front of it.
            Voeg(@"\s*Typ notities openen om ze allemaal in Kladblok te zien\.", "");
            Voeg(@"^Op het klembord staat: ", "Je hebt dit gekopieerd: ");
            Voeg(@"^Het klembord is leeg\.", "Je hebt niets gekopieerd.");

            // mappen maken
            Voeg(@"^Ik laat het bureaublad zien\..*$", "Ik laat het bureaublad zien.");
            Voeg(@"^Waar moeten de mappen komen\?.*$", "Waar moet de map komen? Zeg bijvoorbeeld: op het bureaublad.");

            // stroom en langer aan
            Voeg(@"De batterij is voor (\d+) procent vol\.", "De batterij is voor $1 van de 100 vol.");
            Voeg(@"Hij werkt gewoon op stroom uit het stopcontact\.", "Hij gebruikt stroom uit het stopcontact.");
            // \w matches one drive letter. The ending "genoeg." together with $ has to close the
            // reply, so this rule and the next, ending in "weinig.", do not overlap.
            Voeg(@"^Op schijf \w is nog .*? Dat is genoeg\.$", "Er is nog genoeg plek op je computer.");
            Voeg(@"^Op schijf \w is nog .*? Dat is weinig\..*$", "Er is bijna geen plek meer op je computer. Vraag hulp aan iemand die je kent om op te ruimen.");
            Voeg(@"^Ik maak de prullenbak leeg\..*$", "Ik maak de prullenbak leeg. Daarna is alles weg. Echt weg.");
            // "dingen?" matches both "ding" and "dingen", and the count group is optional. Without
            // a count only the hint to empty the bin is given.
            Voeg(@"^Dit is de prullenbak\.(?: Er (?:zit|zitten) (\d+) dingen? in\.)?.*$",
                m => (m.Groups[1].Success ? "In de prullenbak zitten " + m.Groups[1].Value + " dingen. " : "") + "Zeg: prullenbak leegmaken. Dan gooi ik alles weg.");
            // Removes this sentence and everything after it, so memory and processor details are
            // not shown.
            Voeg(@" Het werkgeheugen is .*$", "");
            Voeg(@" De processor is een .*$", "");
            Voeg(@" Dat is lang\. Het is goed om de computer af en toe opnieuw op te starten\.", " Dat is lang. Zet de computer eens uit en weer aan.");
            Voeg(@"Ik vergrendel de computer\. Daarna moet je opnieuw inloggen\.", "Ik zet de computer op slot. Daarna moet je weer inloggen.");
            Voeg(@"De computer is vergrendeld\.", "De computer is op slot.");
            // The lazy match stops right before " Is dat goed" or at the end, so a following
            // yes/no question stays for its own rule.
            Voeg(@"^Ik zet de computer helemaal uit\..*?(?= Is dat goed|$)", "Ik zet de computer uit. Heb je alles bewaard?");
            Voeg(@"^Ik start de computer opnieuw op\..*?(?= Is dat goed|$)", "Ik zet de computer uit en weer aan. Heb je alles bewaard?");
            Voeg(@"De computer start over 5 seconden opnieuw op\.", "De computer gaat zo uit en weer aan.");

            // printen
            Voeg(@"^Ik heb (.+?) naar de printer gestuurd\..*$", "Ik heb $1 naar de printer gestuurd.");
            Voeg(@"^Dit soort bestand kan ik niet zelf printen\..*$", "Dit kan ik niet printen. Vraag hulp aan iemand die je kent.");

            // muziek en herhalen
            Voeg(@"^Ik heb shuffle omgezet\..*$", "Klaar. De liedjes spelen nu door elkaar, of weer op volgorde.");
            Voeg(@"^Ik heb herhalen omgezet\..*$", "Klaar. Ik heb herhalen aan- of uitgezet.");

            // bestanden opruimen en opzoeken
            Voeg(@" Staat er al iets met dezelfde naam\? Dan overschrijf ik niets, maar geef ik het een nieuwe naam\.", "");
            Voeg(@"^Waar naartoe\?.*$", "Waar moet het naartoe? Zeg bijvoorbeeld: naar de usb-stick.");
            Voeg(@"^Ik kan (.+?) niet vinden\. Zeg de hele plek.*$", "Ik kan $1 niet vinden. Vraag hulp aan iemand die je kent.");
            Voeg(@" De extensie \S+ laat ik staan, anders werkt het bestand niet meer\.", "");
            // The lookahead only accepts a dot followed by whitespace or the end, so dots inside
            // file names stay in the groups. For "van brief.txt in brief2.txt. " group 1 is
            // "brief.txt" and group 2 is "brief2.txt".
            Voeg(@"^Ik verander de naam van (.+?) in (.+?)\.(?=\s|$)", "Ik geef $1 een nieuwe naam: $2.");

            // ongedaan maken
            Voeg(@"^Ik maak dit ongedaan: .*?(?= Is dat goed|$)", "Ik zet het terug zoals het was.");
            Voeg(@"^Er is niets om ongedaan te maken\..*$", "Er is niets om terug te zetten.");

            // waar ben ik
            Voeg(@"^Je was in (.+?)(?:, in het venster: .+?)?\. Druk op Alt en Tab om erheen te gaan\.", "Je was in $1. Druk op Alt en Tab om daar weer heen te gaan.");
            Voeg(@"^Letters in dit programma: \d+ punten\.", "De letters van Maatje zijn nu zo groot.");

            // in een gewone zin: procent en cirkel
            Voeg(@"(\d+) procent", "$1 van de 100");
            Voeg(@"\bcirkel\b", "rondje");

            // antwoorden en soms-dingen
            Voeg(@" Is dat goed\? Kies Ja of Nee, of typ ja of nee\.", " Is dat goed? Zeg ja of nee.");
            Voeg(@"^Dat snap ik nog niet\..*$", "Dat snap ik niet. Zeg het op een andere manier. Of zeg: help.");
            Voeg(@"^Dat snap ik niet helemaal\. Bedoel je (?:een van deze|dit)\? Typ (?:het nummer|dan 1)\.", "Ik weet niet zeker wat je bedoelt. Bedoel je een van deze? Zeg het nummer.");
            Voeg(@"Iets anders\? Zeg het dan met andere woorden\.", "Iets anders? Zeg het op een andere manier.");
            // "lukte?" matches "lukt" and "lukte", and [^.]* runs to the first dot. The whole
            // reply from there on is replaced.
            Voeg(@"^Het lukte? (?:me )?niet[^.]*\..*$", "Dat lukt niet. Vraag hulp aan iemand die je kent.");
            // Must come before the general Windows-screen rule that follows it. Its output also
            // starts with "Ik open het scherm", and the negative lookahead at the start of that
            // rule keeps this text from being rewritten a second time.
            Voeg(@"^Ik open het scherm Tekstgrootte\..*$", "Ik open het scherm voor grote letters. Schuif het schuifje naar rechts. Druk daarna op Toepassen. Is het moeilijk? Vraag dan hulp aan iemand die je kent.");
            // elk schermpje van Windows zelf: precies uitleggen wat daar stond is te moeilijk
            Voeg(@"^(?!Ik open het scherm voor grote letters)(?:Ik open (?:de |het )?[^.]*?(?:instellingen|scherm|mixer|venster|onderdelen|geluidjes van Windows)[^.]*\.).*$",
                 "Ik open een scherm van Windows. Is het moeilijk? Vraag dan hulp aan iemand die je kent.");
            // Runs before the single-word Typ rule below and changes this whole sentence into its
            // own spoken form.
            Voeg(@"Typ een nummer van 1 tot en met (\d+)\.", "Zeg een nummer van 1 tot en met $1.");
            // Any "Typ" still left after all the sentence rules becomes "Zeg".
            Voeg(@"\bTyp\b", "Zeg");
            // Marks the rule just added so MaakDeel skips it when the reply is about a password
            // that really has to be typed.
            regels[regels.Count - 1].NietBijWachtwoord = true;
            Voeg(@"\btyp\b", "zeg");
            regels[regels.Count - 1].NietBijWachtwoord = true;
        }

        /// <summary>
        /// Returns the reply unchanged when the mode is off, or when the text is null or empty.
        /// </summary>
        public static string Maak(string tekst)
        {
            if(!Aan || string.IsNullOrEmpty(tekst)) return tekst;
            // een vraag met ja of nee aan het eind wordt apart omgezet
            const string vraag = " Is dat goed? Kies Ja of Nee, of typ ja of nee.";
            // The question is only split off when there is text before it. The body and the
            // question are rewritten separately and then joined again, so a body rule ending in
            // ".*$" cannot swallow the question. For example, "Ik maak de prullenbak leeg. Is dat
            // goed? …" becomes the rewritten body followed by " Is dat goed? Zeg ja of nee."
            if(tekst.EndsWith(vraag) && tekst.Length > vraag.Length)
                return MaakDeel(tekst.Substring(0, tekst.Length - vraag.Length)) + MaakDeel(vraag);
            // Covers replies without the trailing question, and the reply that is only the
            // question.
            return MaakDeel(tekst);
        }
        static string MaakDeel(string tekst)
        {
            // Builds the rules on first use, so Maak works without any setup call.
            MaakRegels();
            // Checked once on the incoming text, before any rule runs, so a rule that adds or
            // removes the word does not change the decision for this reply.
            bool wachtwoord = tekst.Contains("wachtwoord");
            // Each replacement works on the result of the one before, so a rule never sees text
            // that an earlier rule has already rewritten.
            foreach(Regel r in regels)
                if(!wachtwoord || !r.NietBijWachtwoord) tekst = r.Patroon.Replace(tekst, r.Nieuw);
            return tekst;
        }
    }
}
