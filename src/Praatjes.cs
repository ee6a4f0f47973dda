/*
 * Registers two special handlers in the "Handig" group and supplies the functions behind them. One
 * handler finds a request to spell a word in the user's sentence and reads that word back piece by
 * piece. The other answers thanks, greetings, how-are-you, who-are-you and goodbye phrases. For
 * each handler, the predicate and the answer call the same function, so the text is parsed once to
 * accept the question and again to build the reply. Every reply is passed to Engels.T as a Dutch
 * and English pair.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // Kleine praatjes: woorden spellen en beleefd kletsen.
    internal static class Praatjes
    {
        const string Groep = "Handig";

        public static void Registreer()
        {
            // The predicate accepts a question only when WoordOmTeSpellen returns a word, and the
            // answer calls it again to get that word.
            Functies.Speciaal("H26", Groep, "Een woord spellen",
                "spel het woord rhythm, hoe schrijf je chrysant, hoe spel je bureau",
                2,
                v => WoordOmTeSpellen(v) != null,
                v => Antwoord.Info(Spel(WoordOmTeSpellen(v)))
            );
            Functies.Speciaal("H27", Groep, "Een praatje",
                "dank je wel, goedemorgen, hoe gaat het, wie ben jij",
                2,
                v => Praatje(v) != null,
                v => Antwoord.Info(Praatje(v))
            );
        }

        // ------- spellen -------

        static readonly Regex SpelZin = new Regex(
            @"^\s*(?:kun\s+je\s+|wil\s+je\s+)?(?:spel|spell)\s+(?:het\s+woord\s+|de\s+naam\s+|the\s+word\s+|eens\s+)?(.+?)\s*[.!?]*\s*$" +
            @"|^\s*hoe\s+(?:schrijf|spel)\s+(?:je|jij|ik|u)\s+(?:het\s+woord\s+|de\s+naam\s+)?(.+?)\s*[.!?]*\s*$" +
            @"|^\s*how\s+do\s+(?:you|i)\s+spell\s+(?:the\s+word\s+)?(.+?)\s*[.!?]*\s*$",
            RegexOptions.IgnoreCase);

        static string WoordOmTeSpellen(Vraag v)
        {
            // Origineel is used when it has text, otherwise Ruw; a null value becomes an empty
            // string, so the match fails and null is returned.
            string ruw = string.IsNullOrEmpty(v.Origineel) ? v.Ruw : v.Origineel;
            Match m = SpelZin.Match(ruw ?? "");
            if (!m.Success) return null;
            // Each capture group belongs to one alternative of the pattern, so only one can
            // succeed; for "hoe spel je bureau?" group 2 holds "bureau", because the lazy capture
            // leaves the question mark to [.!?]*.
            string woord = m.Groups[1].Success ? m.Groups[1].Value :
                           m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            woord = woord.Trim().Trim('"', '\'', '“', '”');
            // Rejects an empty capture or one with more than four space-separated pieces; "spel
            // het woord dit is een hele zin" leaves five pieces and returns null, so the handler
            // does not claim the question.
            if (woord.Length == 0 || woord.Split(' ').Length > 4) return null;
            return woord;
        }

        // Een woord in letters uit elkaar halen.
        public static string Spel(string woord)
        {
            List<string> letters = new List<string>();
            foreach (char c in woord)
            {
                // Spaces, hyphens and apostrophes are named instead of echoed, uppercase letters
                // get a capital prefix, and the listed accented lowercase letters get an accent
                // note.
                if (char.IsWhiteSpace(c)) { letters.Add(Engels.T("spatie", "space")); continue; }
                if (c == '-') { letters.Add(Engels.T("streepje", "hyphen")); continue; }
                if (c == '\'') { letters.Add(Engels.T("apostrof", "apostrophe")); continue; }
                string s = c.ToString();
                if (char.IsUpper(c)) s = Engels.T("hoofdletter ", "capital ") + s;
                else if ("éèëêáàäâíìïîóòöôúùüûç".IndexOf(c) >= 0) s += Engels.T(" (met een teken erop)", " (with an accent)");
                letters.Add(s);
            }
            // Only letters and digits are counted, so "e-mail" spells six items but reports five
            // letters.
            int aantal = 0;
            foreach (char c in woord) if (char.IsLetterOrDigit(c)) aantal++;
            return Engels.T(woord + " schrijf je zo: ", woord + " is spelled: ") + string.Join(", ", letters.ToArray()) + "." +
                Engels.T(" Dat zijn " + aantal + " letters.", " That's " + aantal + " letters.");
        }

        // ------- beleefd kletsen -------

        static string Praatje(Vraag v)
        {
            // Strips one leading address word such as "hee" or a trailing one such as "maatje", so
            // "hee dank je wel" still matches the thanks pattern.
            string t = Regex.Replace(v.T, @"\s+(?:maatje|belderel|computer maatje)$|^(?:maatje|hee|he|hey)\s+", "").Trim();
            string e = v.Engels;
            // The greeting follows the local hour; at 14 the hour is not below 12 but is below 18,
            // so the afternoon greeting is chosen.
            int uur = DateTime.Now.Hour;
            string begroeting = uur < 6 ? Engels.T("Goedenacht", "Good night")
                : uur < 12 ? Engels.T("Goedemorgen", "Good morning")
                : uur < 18 ? Engels.T("Goedemiddag", "Good afternoon")
                : Engels.T("Goedenavond", "Good evening");

            // The checks run in order and the first match wins, each testing the cleaned text t
            // and the English form e; "prima" is answered here as thanks before the later reply
            // check sees it.
            if (Regex.IsMatch(t, @"^(?:dank\s+je(?:\s+wel)?|dankjewel|dank\s+u(?:\s+wel)?|bedankt|merci|thanks|top|super|fijn|lekker|mooi zo|goed zo|prima|perfect|geweldig|fantastisch|heel goed|dankjewel maatje)$")
                || Regex.IsMatch(e, @"^(?:thanks|thank you(?: very much)?|great|perfect|awesome)$"))
                return Engels.T("Graag gedaan! Zeg het maar als ik nog iets kan doen.", "You're welcome! Just say if there's anything else.");

            if (Regex.IsMatch(t, @"^(?:goedemorgen|goede\s+morgen|goedemiddag|goede\s+middag|goedenavond|goeden\s+avond|goede\s+avond|goedenacht|hallo|hoi|hai|hey|dag|daag|hee|yo)$")
                || Regex.IsMatch(e, @"^(?:hello|hi|hey|good (?:morning|afternoon|evening))$"))
                return begroeting + Engels.T("! Wat kan ik voor je doen?", "! What can I do for you?");

            if (Regex.IsMatch(t, @"^(?:hoe\s+gaat\s+het(?:\s+met\s+(?:je|jou|u))?|hoe\s+is\s+het(?:\s+met\s+(?:je|jou))?|alles\s+goed|gaat\s+het\s+goed)$")
                || Regex.IsMatch(e, @"^(?:how are you(?: doing)?|how's it going|are you ok)$"))
                return Engels.T("Met mij gaat het goed, dank je! Ik sta klaar om je te helpen. Hoe gaat het met jou?",
                    "I'm fine, thank you! I'm ready to help. How are you?");

            if (Regex.IsMatch(t, @"^(?:wie\s+ben\s+(?:jij|je)|wat\s+ben\s+(?:jij|je)|hoe\s+heet\s+(?:jij|je)|wie\s+heeft\s+(?:jou|je)\s+gemaakt)$")
                || Regex.IsMatch(e, @"^(?:who are you|what are you|what's your name|who made you)$"))
                return Engels.T("Ik ben BeldeRel, gemaakt door Tom Jansen. Ik help je met je computer, in gewone taal. Zeg help om te horen wat ik allemaal kan.",
                    "I'm BeldeRel, made by Tom Jansen. I help you with your computer in plain language. Say help to hear everything I can do.");

            // A bare "goed" is answered only when the last answer contained the how-are-you
            // question; otherwise it falls through to the goodbye check.
            if (Regex.IsMatch(t, @"^(?:goed|het\s+gaat\s+goed|prima|goed\s+hoor|met\s+mij\s+gaat\s+het\s+goed)$"))
            {
                // dit komt meestal na "hoe gaat het", maar kan ook los
                if ((Hulpjes.LaatsteAntwoord ?? "").Contains("Hoe gaat het met jou"))
                    return Engels.T("Fijn om te horen! Wat zullen we doen?", "Glad to hear it! What shall we do?");
            }

            if (Regex.IsMatch(t, @"^(?:tot\s+ziens|doei|dag\s+maatje|tot\s+straks|tot\s+morgen|welterusten|slaap\s+lekker)$")
                || Regex.IsMatch(e, @"^(?:bye|goodbye|see you|good night)$"))
                return Engels.T("Tot ziens! Ik ben er als je me nodig hebt.", "Goodbye! I'm here when you need me.");

            // Null makes the registered predicate report that this is not a chat phrase.
            return null;
        }
    }
}
