/*
 * Runs spoken word games inside a command dispatcher: multiple-choice quizzes (built-in or
 * generated by the assistant), hangman, guess-the-number and a ten-sum arithmetic drill.
 * Registreer hands two callbacks to Functies.Speciaal: Herken decides whether an utterance belongs
 * here, and Doe builds the reply. One set of static fields holds the game state between
 * utterances: actief, the per-game fields and the laatste timestamp. Because there is a single
 * actief, only one game runs at a time. Each Start method fills that state, and Doe then routes
 * later answers to QuizAntwoord or the matching Beurt handler until the game ends, is stopped or
 * times out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    internal static class Spelletjes
    {
        private const string Groep = "Handig";
        /// <summary>
        /// One Random shared by every shuffle, word pick, secret number and generated sum.
        /// </summary>
        private static readonly Random toeval = new Random();
        /// <summary>
        /// Geen means no game is running, so Herken only claims start phrases.
        /// </summary>
        private enum Spel { Geen, Quiz, Galgje, Getal, Rekenen }
        /// <summary>
        /// Which game owns follow-up utterances. Every Start method sets it, and it returns to Geen
        /// when a game is won, lost, finished, stopped or times out.
        /// </summary>
        private static Spel actief = Spel.Geen;
        /// <summary>
        /// Time of the last activity. Doe and every Start method update it, and Herken compares it
        /// against the ten-minute limit.
        /// </summary>
        private static DateTime laatste;

        public static void Registreer()
        {
            // The phrase string lists example requests for this function, and Herken and Doe are
            // passed as recogniser and handler.
            Functies.Speciaal("H29", Groep, "Spelletjes",
                "speel een spelletje, quiz, sinterklaasquiz, landenquiz, quiz over vogels, galgje, raad het getal, rekenspel, stop met het spel",
                1,
                Herken, Doe);
        }

        /// <summary>
        /// Anchored at both ends, so it matches only when the whole utterance is a request to start
        /// or pick a game. Accepted forms include "(ik wil) een spelletje (spelen)",
        /// "speel/start/begin/doe" plus a game name, a bare game name such as "galgje", "quiz over
        /// ..." or "vragen over ..." with any topic, "welke spelletjes (ken je)", and "nog een
        /// keer/spelletje/potje/quiz". Herken and Doe both test this before anything else, so a
        /// start phrase takes priority over an answer to a running game.
        /// </summary>
        private static readonly Regex Start = new Regex(@"^(?:(?:ik\s+wil\s+|laten\s+we\s+|zullen\s+we\s+|kunnen\s+we\s+|mag\s+ik\s+)?(?:een\s+|het\s+|de\s+)?(?:spelletje|spel|spelletjes)(?:\s+(?:spelen|doen))?|(?:speel|start|begin|doe)\s+(?:een\s+|het\s+|de\s+)?(?:spelletje|spel|quiz|galgje|landenquiz|sinterklaasquiz|rekenspel|sommen|raad\s+het\s+getal)|(?:een\s+|de\s+)?(?:quiz|landenquiz|sinterklaasquiz|sinterklaas\s+quiz|galgje|rekenspel|rekenen|sommen|getallenspel|raad\s+het\s+getal)(?:\s+(?:spelen|doen))?|(?:quiz|vragen)\s+over\s+.+|welke\s+spelletjes(?:\s+(?:ken|heb)\s+je)?|nog\s+een\s+(?:keer|spelletje|potje|quiz))$");

        /// <summary>
        /// Checks run in a fixed order: start phrases first, then nothing more without an active
        /// game, then the timeout, then control words, then whether the text can be an answer for
        /// the active game. Keeping answer recognition narrow lets unrelated requests fall through
        /// to other functions while a game is running.
        /// </summary>
        private static bool Herken(Vraag v)
        {
            var t = v.T;
            // The English pattern on v.Engels is anchored only at the start and closed with \b, so
            // "let's play hangman" matches as well as a bare "quiz".
            if (Start.IsMatch(t) || Regex.IsMatch(v.Engels, @"^(?:play\s+a\s+game|quiz|hangman|guess\s+the\s+number|let'?s\s+play)\b")) return true;
            // With no game running, control words and answers such as "3" or "de e" are left to
            // other functions.
            if (actief == Spel.Geen) return false;
            // Na tien minuten zonder antwoord vervalt het spel, zodat de vraag weer naar de andere functies gaat.
            if ((DateTime.Now - laatste).TotalMinutes > 10)
            {
                // The game is dropped without any message, and its fields keep their old values
                // until the next start overwrites them.
                actief = Spel.Geen;
                return false;
            }
            // Control words are stop, repeat, hint and score. Doe answers each of them before
            // dispatching to a game.
            if (Regex.IsMatch(t, @"^(?:stop|stoppen|ik\s+stop|stop\s+(?:met\s+)?(?:het\s+)?(?:spel|spelletje|quiz|galgje)|klaar|genoeg|ik\s+geef\s+het\s+op|opgeven|herhaal(?:\s+de\s+vraag)?|nog\s+een\s+keer\s+de\s+vraag|wat\s+was\s+de\s+vraag|hint|tip|hoeveel\s+punten(?:\s+heb\s+ik)?|wat\s+is\s+mijn\s+score|score)$")) return true;
            return IsAntwoord(t);
        }

        /// <summary>
        /// For each game, this accepts only the forms that game's handler can interpret. Anything
        /// else returns false, so the utterance goes to other functions.
        /// </summary>
        private static bool IsAntwoord(string t)
        {
            switch (actief)
            {
                case Spel.Quiz:
                    // "1", "een", of het antwoordwoord zelf
                    if (Regex.IsMatch(t, @"^(?:antwoord\s+|nummer\s+|het\s+is\s+|ik\s+denk\s+|de\s+)?(?:[123abc]|een|twee|drie|eerste|tweede|derde)$")) return true;
                    // Returns null instead of indexing when vragen has never been set or vraagNr
                    // has run past the last question.
                    var v = vragen != null && vraagNr < vragen.Count ? vragen[vraagNr] : null;
                    // Compares each normalised answer text with t, so the player can also say the
                    // answer itself instead of its number.
                    if (v != null) foreach (string a in v.Antwoorden) if (Hulpjes.Normaliseer(a) == t) return true;
                    return false;
                case Spel.Galgje:
                    // A single letter or a spoken letter name counts as a guess, e.g. "de letter
                    // k" or "ka".
                    if (Letter(t) != '\0') return true;
                    // Het hele woord raden: "het woord is huis", of gewoon "huis"
                    if (Regex.IsMatch(t, @"^(?:het\s+woord\s+is\s+|is\s+het\s+|het\s+is\s+)?[a-z]+$"))
                    {
                        string w = Hulpjes.Normaliseer(Regex.Replace(t, @"^(?:het\s+woord\s+is\s+|is\s+het\s+|het\s+is\s+)", ""));
                        // A bare word is taken as a guess only when its length equals the secret
                        // word's. A wrong word of that length still costs a chance in GalgjeBeurt.
                        return w.Length == woord.Length;
                    }
                    return false;
                case Spel.Getal:
                case Spel.Rekenen:
                    // Both number games accept anything GetalUit can read as a number.
                    // int.MinValue is its "no number" result.
                    return GetalUit(t) != int.MinValue;
            }
            return false;
        }

        /// <summary>
        /// Start phrases go to Begin. Stop, score, repeat and hint are then answered for whichever
        /// game is active. Anything left is routed by actief to that game's turn handler, and with
        /// no game active the reply is the menu from Keuze.
        /// </summary>
        private static Antwoord Doe(Vraag v)
        {
            laatste = DateTime.Now;     // bezigheidstimer, zie hierboven
            string t = v.T;
            // Both the Dutch and the English text are passed on, so Begin's keyword checks can
            // match either, e.g. "hangman" found only in v.Engels.
            if (Start.IsMatch(t) || Regex.IsMatch(v.Engels, @"^(?:play\s+a\s+game|quiz|hangman|guess\s+the\s+number|let'?s\s+play)\b")) return Begin(t + " " + v.Engels);
            // This list is only the stop part of Herken's control words. Repeat, hint and score
            // fall through to the checks below.
            if (Regex.IsMatch(t, @"^(?:stop|stoppen|ik\s+stop|stop\s+(?:met\s+)?(?:het\s+)?(?:spel|spelletje|quiz|galgje)|klaar|genoeg|ik\s+geef\s+het\s+op|opgeven)$"))
            {
                // The secret is revealed before actief is cleared: hangman shows woord and
                // guess-the-number shows geheim. The quiz and the maths game report punten
                // instead.
                string wat = actief == Spel.Galgje ? Engels.T("Het woord was: " + woord + ". ", "The word was: " + woord + ". ")
                    : actief == Spel.Getal ? Engels.T("Het getal was " + geheim + ". ", "The number was " + geheim + ". ")
                    : "";
                string score = actief == Spel.Quiz || actief == Spel.Rekenen ? Engels.T("Je had " + punten + " punten. ", "You had " + punten + " points. ") : "";
                actief = Spel.Geen;
                return Antwoord.Info(wat + score + Engels.T("Gestopt met het spel. Tot de volgende keer!", "Game stopped. See you next time!"));
            }
            // punten is one field shared by the quiz and the maths game, so this reports whichever
            // of them set it last.
            if (Regex.IsMatch(t, @"^(?:hoeveel\s+punten(?:\s+heb\s+ik)?|wat\s+is\s+mijn\s+score|score)$"))
                return Antwoord.Info(Engels.T("Je hebt " + punten + " punten.", "You have " + punten + " points."));
            // Huidig repeats whatever the active game is waiting for.
            if (Regex.IsMatch(t, @"^(?:herhaal(?:\s+de\s+vraag)?|nog\s+een\s+keer\s+de\s+vraag|wat\s+was\s+de\s+vraag)$"))
                return Antwoord.Info(Huidig());
            if (Regex.IsMatch(t, @"^(?:hint|tip)$"))
                return Antwoord.Info(Hint());

            // Only answers reach this point. Each handler updates its game's fields and ends the
            // game itself by setting actief to Geen.
            switch (actief)
            {
                case Spel.Quiz: return Antwoord.Info(QuizAntwoord(t));
                case Spel.Galgje: return Antwoord.Info(GalgjeBeurt(t));
                case Spel.Getal: return Antwoord.Info(GetalBeurt(GetalUit(t)));
                case Spel.Rekenen: return Antwoord.Info(RekenBeurt(GetalUit(t)));
            }
            return Antwoord.Info(Keuze());
        }

        /// <summary>
        /// Menu text, used when no game is active or when Begin finds no game keyword.
        /// </summary>
        private static string Keuze()
        {
            return Engels.T("Welk spelletje wil je doen? Ik ken: quiz, sinterklaasquiz, landenquiz, galgje, raad het getal en rekenspel. Met de assistent ook: quiz over een onderwerp, bijvoorbeeld quiz over vogels. Zeg de naam van het spel.",
                "Which game? I know: quiz, Sinterklaas quiz, countries quiz, hangman, guess the number and maths game. Say the name of the game.");
        }

        /// <summary>
        /// Picks a game by keyword from the combined Dutch and English text, and the order of the
        /// tests matters. A topic quiz is tried first. "sinterklaas" and "landen" come before the
        /// plain \bquiz\b test, so "sinterklaas quiz" does not start the general quiz. "nog een" is
        /// tested last, so "nog een keer" or "nog een potje" restarts the general quiz.
        /// </summary>
        private static Antwoord Begin(string t)
        {
            // Every game chosen below starts scoring from zero. vorige lets the no-match path
            // restore the old score, so asking "welke spelletjes" during a quiz keeps the running
            // total.
            int vorige = punten;
            punten = 0;
            // Een quiz over een willekeurig onderwerp, gemaakt door de assistent:
            Match over = Regex.Match(t, @"\b(?:quiz|vragen)\s+over\s+(.+?)\s*$");
            // Topics that begin with "sinterklaas" are left to the built-in Sinterklaas quiz
            // instead of the assistant.
            if (over.Success && !Regex.IsMatch(over.Groups[1].Value, "^sinterklaas"))
            {
                string onderwerp = over.Groups[1].Value.Trim();
                // Without a ready language model the player gets an explanation and no game
                // starts, while punten stays at zero.
                if (!Assistent.Klaar) return Antwoord.Info(Engels.T("Een quiz over een eigen onderwerp maakt de assistent, en daarvoor is eerst een taalmodel nodig (zeg: taalmodel downloaden). Zeg anders: quiz, sinterklaasquiz of landenquiz.",
                    "A quiz on your own topic is made by the assistant, which needs a language model first. Otherwise say: quiz."));
                // The reply is built by the callback given to Antwoord.Nu. That callback starts
                // QuizOver through Hulpjes.InAchtergrond and returns only a "please wait" text.
                // QuizOver sets the quiz state itself through StartQuiz.
                return Antwoord.Nu(() =>
                {
                    Hulpjes.InAchtergrond(() => QuizOver(onderwerp));
                    return Engels.T("De assistent bedenkt vragen over " + onderwerp + ". Even geduld.",
                        "The assistant is making questions about " + onderwerp + ". One moment.");
                });
            }
            // Each built-in quiz asks for 10 questions. StartQuiz uses fewer if the pool is
            // smaller.
            if (Regex.IsMatch(t, "sinterklaas")) return Antwoord.Info(StartQuiz(Engels.T("de Sinterklaasquiz", "the Sinterklaas quiz"), Sinterklaasvragen(), 10));
            if (Regex.IsMatch(t, "landen|werelddeel|aardrijkskunde|countries")) return Antwoord.Info(StartQuiz(Engels.T("de landenquiz", "the countries quiz"), Landenvragen(), 10));
            if (Regex.IsMatch(t, "\\bquiz\\b|vragen")) return Antwoord.Info(StartQuiz(Engels.T("de quiz", "the quiz"), Algemenevragen(), 10));
            if (Regex.IsMatch(t, "galgje|hangman")) return Antwoord.Info(StartGalgje());
            if (Regex.IsMatch(t, @"raad\s+het\s+getal|getallenspel|guess")) return Antwoord.Info(StartGetal());
            if (Regex.IsMatch(t, "reken|sommen|maths|math")) return Antwoord.Info(StartRekenen());
            if (Regex.IsMatch(t, "nog\\s+een")) return Antwoord.Info(StartQuiz(Engels.T("de quiz", "the quiz"), Algemenevragen(), 10));
            // No game keyword matched, so the score is put back and the menu is offered.
            punten = vorige;
            return Antwoord.Info(Keuze());
        }

        /// <summary>
        /// Text for "herhaal": the current question, the hangman state, the number range or the
        /// current sum. With no game active it is the menu.
        /// </summary>
        private static string Huidig()
        {
            switch (actief)
            {
                case Spel.Quiz: return VraagTekst();
                case Spel.Galgje: return GalgjeStand();
                case Spel.Getal: return Engels.T("Raad een getal tussen 1 en 100.", "Guess a number between 1 and 100.");
                case Spel.Rekenen: return SomTekst();
            }
            return Keuze();
        }

        private static string Hint()
        {
            switch (actief)
            {
                case Spel.Quiz:
                {
                    // Een fout antwoord eruit
                    Vraag3 v = vragen[vraagNr];
                    // Goed + 1 or Goed + 2, taken mod 3, is always one of the two wrong indices.
                    // For example, Goed = 2 gives 0 or 1. The player hears that option's 1-based
                    // number and its text.
                    int fout = (v.Goed + 1 + toeval.Next(2)) % 3;
                    return Engels.T("Hint: het is niet " + (fout + 1) + ", " + v.Antwoorden[fout] + ".", "Hint: it's not " + (fout + 1) + ", " + v.Antwoorden[fout] + ".");
                }
                case Spel.Galgje:
                    // Reveals the first letter of the word not yet guessed, adds it to geraden and
                    // charges one chance, like a wrong guess. If every letter is already guessed,
                    // only the state is repeated.
                    foreach (char c in woord) if (!geraden.Contains(c)) { geraden.Add(c); kansen--; return Engels.T("Ik geef je de letter " + c + ". Dat kost een kans. ", "Here's the letter " + c + ". That costs a try. ") + GalgjeStand(); }
                    return GalgjeStand();
                case Spel.Getal:
                    // For guess-the-number the hint is only the parity of the secret. The maths
                    // game gets the default reply below.
                    return Engels.T("Hint: het getal is " + (geheim % 2 == 0 ? "even." : "oneven."), "Hint: the number is " + (geheim % 2 == 0 ? "even." : "odd."));
            }
            return Engels.T("Bij dit spel is er geen hint.", "No hint for this game.");
        }

        /* ---------------- quiz ---------------- */

        private class Vraag3
        {
            public string Vraag;
            public string[] Antwoorden;
            /// <summary>
            /// Index in Antwoorden of the correct answer, from 0 to 2. V sets it to 0, and
            /// StartQuiz recomputes it after shuffling.
            /// </summary>
            public int Goed;
        }

        /// <summary>
        /// vragen holds the running quiz's questions in playing order. vraagNr is the 0-based index
        /// of the question now being asked.
        /// </summary>
        private static List<Vraag3> vragen;
        private static int vraagNr;
        private static string quizNaam = "";

        /// <summary>
        /// Shuffles the pool, keeps at most aantal questions, shuffles each question's options and
        /// makes the quiz the active game. Both the built-in quizzes and QuizOver start through
        /// here.
        /// </summary>
        private static string StartQuiz(string naam, List<Vraag3> alle, int aantal)
        {
            // Shuffelen, en het goede antwoord niet altijd op plek 1
            var lijst = new List<Vraag3>(alle);
            // Fisher–Yates shuffle on a new list, so the caller's list order is untouched. The
            // Vraag3 objects themselves are shared with the caller and are changed below.
            for (int i = lijst.Count - 1; i > 0; i--) { int j = toeval.Next(i + 1); var x = lijst[i]; lijst[i] = lijst[j]; lijst[j] = x; }
            // Keeps the first aantal questions after shuffling, e.g. 10 of the 30 Dutch general
            // questions.
            if (lijst.Count > aantal) lijst.RemoveRange(aantal, lijst.Count - aantal);
            foreach (Vraag3 v in lijst)
            {
                // The correct text is saved before shuffling so that Goed can be found again by
                // IndexOf. For example, options ["Paris","Lyon","Marseille"] shuffled to
                // ["Lyon","Marseille","Paris"] give Goed = 2.
                string juist = v.Antwoorden[v.Goed];
                var opties = new List<string>(v.Antwoorden);
                for (int i = opties.Count - 1; i > 0; i--) { int j = toeval.Next(i + 1); string x = opties[i]; opties[i] = opties[j]; opties[j] = x; }
                v.Antwoorden = opties.ToArray();
                v.Goed = opties.IndexOf(juist);
            }
            // Setting laatste here matters for the assistant quiz, which starts in the background
            // after Doe has already stamped the time.
            vragen = lijst; vraagNr = 0; actief = Spel.Quiz; quizNaam = naam; laatste = DateTime.Now;
            return Engels.T("We beginnen met " + naam + ": " + lijst.Count + " vragen. Zeg 1, 2 of 3. Stoppen: stop met het spel. ",
                "Starting " + naam + ": " + lijst.Count + " questions. Say 1, 2 or 3. ") + VraagTekst();
        }

        private static string VraagTekst()
        {
            // Reads exactly three options, which is what V and the QuizOver parser always produce.
            Vraag3 v = vragen[vraagNr];
            return Engels.T("Vraag " + (vraagNr + 1) + ": ", "Question " + (vraagNr + 1) + ": ") + v.Vraag + "\r\n1. " + v.Antwoorden[0] + "\r\n2. " + v.Antwoorden[1] + "\r\n3. " + v.Antwoorden[2];
        }

        /// <summary>
        /// Scores the answer to the current question, moves on to the next one, and at the end
        /// stores a new record if it is beaten.
        /// </summary>
        private static string QuizAntwoord(string t)
        {
            Vraag3 v = vragen[vraagNr];
            int kies = -1;
            // Strips a leading phrase, so "ik denk twee" becomes "twee" and maps to index 1.
            string nr = Regex.Replace(t, @"^(?:antwoord\s+|nummer\s+|het\s+is\s+|ik\s+denk\s+|de\s+)", "");
            if (Regex.IsMatch(nr, @"^(?:1|a|een|eerste)$")) kies = 0;
            else if (Regex.IsMatch(nr, @"^(?:2|b|twee|tweede)$")) kies = 1;
            else if (Regex.IsMatch(nr, @"^(?:3|c|drie|derde)$")) kies = 2;
            else for (int i = 0; i < 3; i++) if (Hulpjes.Normaliseer(v.Antwoorden[i]) == t) kies = i;

            var sb = new StringBuilder();
            if (kies == v.Goed)
            {
                punten++;
                sb.Append(Engels.T("Goed zo! ", "Correct! "));
                Piepjes.Speel(true);
            }
            else
            {
                sb.Append(Engels.T("Helaas. Het goede antwoord is " + (v.Goed + 1) + ": " + v.Antwoorden[v.Goed] + ". ",
                    "Sorry. The right answer is " + (v.Goed + 1) + ": " + v.Antwoorden[v.Goed] + ". "));
                Piepjes.Speel(false);
            }
            // Advancing before the end test means the check after the tenth answer sees vraagNr =
            // 10 and finishes the quiz.
            vraagNr++;
            if (vraagNr >= vragen.Count)
            {
                actief = Spel.Geen;
                // Je beste quizscore onthouden: het hoogste aantal goede antwoorden
                string sleutel = "quizrecord";
                int beste;
                // A missing or unreadable setting leaves beste at 0, so the first finished quiz
                // with at least one point sets the record. The record counts correct answers
                // whatever the quiz length.
                int.TryParse(Hulpjes.Instelling(sleutel, "0"), out beste);
                string nieuw = "";
                if (punten > beste)
                {
                    Hulpjes.ZetInstelling(sleutel, punten.ToString());
                    nieuw = Engels.T(" Dat is een nieuw record!", " That's a new record!");
                }
                sb.Append(Engels.T("Dat was de laatste vraag. Je hebt " + punten + " van de " + vragen.Count + " goed." + nieuw + " Nog een keer? Zeg: nog een quiz.",
                    "That was the last question. You got " + punten + " of " + vragen.Count + " right." + nieuw + " Again? Say: another quiz."));
                return sb.ToString();
            }
            // The Dutch text uses the singular "punt" only for exactly 1 point.
            sb.Append(Engels.T("Je hebt " + punten + (punten == 1 ? " punt. " : " punten. "), "You have " + punten + " points. ")).Append(VraagTekst());
            return sb.ToString();
        }

        /// <summary>
        /// Builds a question with the correct answer at index 0. StartQuiz shuffles the options
        /// before they are shown.
        /// </summary>
        private static Vraag3 V(string vraag, string goed, string fout1, string fout2)
        {
            return new Vraag3 { Vraag = vraag, Antwoorden = new[] { goed, fout1, fout2 }, Goed = 0 };
        }

        /// <summary>
        /// The question pool depends on Engels.Aan: a short English list, or the Dutch list
        /// otherwise.
        /// </summary>
        private static List<Vraag3> Algemenevragen()
        {
            // In het Engels een eigen lijst vragen
            if (Engels.Aan) return new List<Vraag3>
            {
                V("What is the capital of France?", "Paris", "Lyon", "Marseille"),
                V("How many days are in a leap year?", "366", "365", "364"),
                V("Which planet is closest to the sun?", "Mercury", "Venus", "Mars"),
                V("How many legs does a spider have?", "8", "6", "10"),
                V("Who painted the Night Watch?", "Rembrandt", "Van Gogh", "Vermeer"),
                V("What is the largest ocean?", "The Pacific", "The Atlantic", "The Indian Ocean"),
                V("How many minutes are in an hour?", "60", "100", "30"),
                V("What do bees make?", "Honey", "Milk", "Wax only"),
                V("Which is the longest river in the world?", "The Nile", "The Rhine", "The Thames"),
                V("What is frozen water called?", "Ice", "Steam", "Fog"),
                V("Which animal is known as the king of the jungle?", "The lion", "The elephant", "The tiger"),
                V("How many strings does a normal guitar have?", "6", "4", "8"),
            };
            return new List<Vraag3>
            {
                V("Wat is de hoofdstad van Nederland?", "Amsterdam", "Den Haag", "Rotterdam"),
                V("Hoeveel provincies heeft Nederland?", "12", "10", "14"),
                V("Wie schilderde De Nachtwacht?", "Rembrandt", "Vincent van Gogh", "Johannes Vermeer"),
                V("Hoeveel dagen heeft een schrikkeljaar?", "366", "365", "364"),
                V("Welke planeet staat het dichtst bij de zon?", "Mercurius", "Venus", "Mars"),
                V("Hoeveel poten heeft een spin?", "8", "6", "10"),
                V("In welke provincie ligt Groningen?", "Groningen", "Friesland", "Drenthe"),
                V("Wat is het hoogste punt van Nederland, op het vasteland?", "De Vaalserberg", "De Veluwe", "De Sint-Pietersberg"),
                V("Wat is de langste rivier van de wereld?", "De Nijl", "De Rijn", "De Amazone"),
                V("Hoeveel minuten heeft een uur?", "60", "100", "30"),
                V("Welk dier legt eieren?", "De kip", "De koe", "Het paard"),
                V("Hoe heet de koning van Nederland?", "Willem-Alexander", "Willem-Lodewijk", "Claus"),
                V("Op welke dag is Koningsdag?", "27 april", "30 april", "5 mei"),
                V("Wat maken bijen?", "Honing", "Melk", "Kaas"),
                V("Hoeveel spelers heeft een voetbalteam in het veld?", "11", "10", "12"),
                V("Welke kleur krijg je als je blauw en geel mengt?", "Groen", "Paars", "Oranje"),
                V("Wat is de grootste oceaan?", "De Grote Oceaan", "De Atlantische Oceaan", "De Indische Oceaan"),
                V("Hoe heet bevroren water?", "IJs", "Stoom", "Mist"),
                V("Welke stad heet ook wel de Domstad?", "Utrecht", "Leiden", "Haarlem"),
                V("Hoeveel snaren heeft een gewone gitaar?", "6", "4", "8"),
                V("Wie schreef Het Achterhuis?", "Anne Frank", "Annie M.G. Schmidt", "Godfried Bomans"),
                V("Wat is de hoofdstad van België?", "Brussel", "Antwerpen", "Gent"),
                V("Welk getal komt na negenennegentig?", "Honderd", "Negentig", "Duizend"),
                V("In welk jaar werd de euro ons geld, in de winkel?", "2002", "1999", "2010"),
                V("Welk instrument heeft 88 toetsen?", "De piano", "De gitaar", "De trompet"),
                V("Hoe heet de jongste dag van de week, na zaterdag?", "Zondag", "Maandag", "Vrijdag"),
                V("Welk zoogdier kan vliegen?", "De vleermuis", "De muis", "De egel"),
                V("Hoe heet het grootste meer van Nederland?", "Het IJsselmeer", "Het Markermeer", "Het Veluwemeer"),
                V("Wat is H2O?", "Water", "Zout", "Suiker"),
                V("Wie zong Bloed, Zweet en Tranen?", "André Hazes", "Frans Bauer", "Marco Borsato"),
            };
        }

        private static List<Vraag3> Sinterklaasvragen()
        {
            return new List<Vraag3>
            {
                V("Op welke dag is pakjesavond?", "5 december", "6 december", "25 december"),
                V("Hoe heet het paard van Sinterklaas?", "Ozosnel", "Amerigo", "Bucephalus"),
                V("Uit welk land komt Sinterklaas, volgens het verhaal?", "Spanje", "Turkije", "Italië"),
                V("Wat stop je traditioneel in je schoen?", "Een wortel voor het paard", "Een appel", "Een tekening van een boot"),
                V("Wat is het oude paard van Sinterklaas?", "Amerigo", "Ozosnel", "Slechtvalk"),
                V("Wat leg je in een chocoladeletter?", "Niets, hij is van chocola", "Een cadeautje", "Een gedicht"),
                V("Hoe heet het programma met het nieuws over Sinterklaas?", "Het Sinterklaasjournaal", "Het Jeugdjournaal", "Klokhuis"),
                V("Wat staat er in een surprise?", "Een cadeau, verstopt in iets zelfgemaakts", "Alleen een gedicht", "Een taart"),
                V("Waarmee komt Sinterklaas aan in Nederland?", "Met de stoomboot", "Met het vliegtuig", "Met de trein"),
                V("Wie helpen Sinterklaas?", "De Pieten", "De kabouters", "De elfjes"),
                V("Wat zijn kruidnoten?", "Kleine harde koekjes", "Snoepjes van suiker", "Nootjes uit Spanje"),
                V("Waar schrijft de Sint alles in op?", "Het grote boek", "Een schrift", "Een telefoon"),
                V("Hoe rijdt Sinterklaas over de daken?", "Op zijn paard", "In een slee", "In een auto"),
                V("Waar komen de cadeautjes doorheen, in het lied?", "De schoorsteen", "De brievenbus", "Het raam"),
                V("Welk lied zing je bij de schoen?", "Zie ginds komt de stoomboot", "Er is er een jarig", "Jingle bells"),
            };
        }

        /// <summary>
        /// Builds one continent question per usable country from the world clock's country list,
        /// with the right continent and two different wrong ones.
        /// </summary>
        private static List<Vraag3> Landenvragen()
        {
            // Uit de landenlijst van de wereldklok: het werelddeel, en twee verkeerde
            var landen = Wereldklok.LandenMetWerelddeel();
            // The Dutch and English arrays are parallel: the same index is the same continent. An
            // index found in the Dutch array therefore also picks the English name.
            string[] werelddelen = { "Europa", "Afrika", "Azië", "Noord-Amerika", "Zuid-Amerika", "Oceanië" };
            string[] engels = { "Europe", "Africa", "Asia", "North America", "South America", "Oceania" };
            var lijst = new List<Vraag3>();
            foreach (var kv in landen)
            {
                // Eilandjes en kleine gebiedjes zijn raar als vraag
                if (Regex.IsMatch(kv.Key, @"eiland|Eiland|Island|Territor|Minor|Sint|Saint|Heard|Bouvet|Pitcairn|Tokelau|Wallis|Jersey|Guernsey|Man$")) continue;
                int goed = Array.IndexOf(werelddelen, kv.Value);
                // Countries whose continent is not one of the six names are skipped.
                if (goed < 0) continue;
                var verkeerd = new List<int>();
                // Draws random indices until there are two distinct ones that both differ from
                // goed. Six continents always leave five candidates, so the loop ends.
                while (verkeerd.Count < 2) { int i = toeval.Next(werelddelen.Length); if (i != goed && !verkeerd.Contains(i)) verkeerd.Add(i); }
                string[] wereldnamen = Engels.Aan ? engels : werelddelen;
                lijst.Add(V(Engels.T("In welk werelddeel ligt " + kv.Key + "?", "Which continent is " + kv.Key + " in?"), wereldnamen[goed], wereldnamen[verkeerd[0]], wereldnamen[verkeerd[1]]));
            }
            return lijst;
        }

        // Een quiz over een onderwerp dat de gebruiker wil: de assistent bedenkt de vragen
        private static string QuizOver(string onderwerp)
        {
            // A one-shot assistant request that spells out a fixed one-line-per-question format,
            // which the regex below parses.
            string tekst = Assistent.VraagEenmalig(Engels.T(
                "Maak een quiz van 5 vragen over " + onderwerp + ", voor volwassenen, in eenvoudige taal. Elke vraag heeft precies 3 antwoorden, waarvan 1 goed. Schrijf elke vraag op één regel, precies zo: V: de vraag | 1: antwoord | 2: antwoord | 3: antwoord | Goed: het nummer van het goede antwoord. Schrijf verder niets.",
                "Make a quiz of 5 questions about " + onderwerp + ", in simple English. Each question has exactly 3 answers, 1 of them correct. Write each question on one line, exactly like this: Q: the question | 1: answer | 2: answer | 3: answer | Correct: the number of the correct answer. Write nothing else."));
            var lijst = new List<Vraag3>();
            if (tekst != null)
            {
                // Each line is searched rather than matched whole, so leading numbering or extra
                // text before "V:" is tolerated. Labels may be Dutch or English in any case, and
                // only lines ending in a correct number from 1 to 3 are kept.
                foreach (string regel in tekst.Split('\n'))
                {
                    Match m = Regex.Match(regel, @"(?:V|Q)\s*:\s*(.+?)\s*\|\s*1\s*:\s*(.+?)\s*\|\s*2\s*:\s*(.+?)\s*\|\s*3\s*:\s*(.+?)\s*\|\s*(?:Goed|Correct)\s*:\s*([123])", RegexOptions.IgnoreCase);
                    // The 1-based number from the reply becomes the 0-based Goed.
                    if (m.Success) lijst.Add(new Vraag3 { Vraag = m.Groups[1].Value.Trim(), Antwoorden = new[] { m.Groups[2].Value.Trim(), m.Groups[3].Value.Trim(), m.Groups[4].Value.Trim() }, Goed = int.Parse(m.Groups[5].Value) - 1 });
                }
            }
            // Fewer than three parsed questions ends with a message and no game is started. A null
            // reply counts as zero questions.
            if (lijst.Count < 3) return Engels.T("Het lukte de assistent niet om vragen over " + onderwerp + " te maken. Zeg anders: quiz, of: landenquiz.",
                "The assistant couldn't make questions about " + onderwerp + ". Say: quiz.");
            // Every parsed question is used, so the five asked for in the prompt is the usual
            // size, not a guaranteed one.
            return StartQuiz(Engels.T("de quiz over " + onderwerp, "the quiz about " + onderwerp), lijst, lijst.Count) + Engels.T("\r\n(Deze vragen zijn bedacht door de assistent; heel soms klopt er een niet.)",
                "\r\n(The assistant made these questions; occasionally one may be wrong.)");
        }

        /* ---------------- galgje ---------------- */

        private static readonly string[] Woorden = {
            "appel", "banaan", "fiets", "molen", "tulp", "kaas", "klompen", "dijk", "gracht", "boterham", "pannenkoek",
            "zomer", "winter", "herfst", "lente", "regen", "zonnig", "paraplu", "telefoon", "computer", "radio", "muziek",
            "gitaar", "piano", "trompet", "olifant", "giraffe", "pinguin", "schildpad", "vlinder", "konijn", "paard", "kasteel",
            "brug", "trein", "vliegtuig", "boot", "strand", "duinen", "bos", "bloem", "boom", "tuin", "keuken", "slaapkamer",
            "deken", "kussen", "koffie", "thee", "chocolade", "taart", "koekje", "stroopwafel", "drop", "hagelslag", "sinterklaas",
            "kerstmis", "verjaardag", "vakantie", "camping", "sneeuw", "schaatsen", "voetbal", "tennis", "zwemmen", "wandelen",
            "fietsen", "bibliotheek", "boek", "krant", "brief", "postbode", "dokter", "apotheek", "ziekenhuis", "school", "juffrouw",
            "rekenen", "taal", "aardrijkskunde", "geschiedenis", "zonnebloem", "regenboog", "onweer", "bliksem", "donder", "wolk", "maan",
            "ster", "planeet", "raket", "kompas", "landkaart", "eiland", "vuurtoren", "haven", "zeilboot", "anker", "vis", "garnaal",
            "mossel", "haring", "kibbeling", "patat", "frikandel", "kroket", "mayonaise", "pindakaas", "ontbijt", "lunch", "avondeten",
            "vork", "lepel", "mes", "bord", "kopje", "schotel", "theepot", "koelkast", "wasmachine", "stofzuiger", "televisie",
            "afstandsbediening", "luidspreker", "koptelefoon", "microfoon", "toetsenbord", "schermlezer", "printer", "klok", "wekker",
            "kalender", "dinsdag", "zaterdag", "januari", "december", "nederland", "amsterdam", "rotterdam", "groningen", "maastricht"
        };
        /// <summary>
        /// woord is the secret word in lowercase letters, geraden holds every letter guessed so far
        /// (right or wrong), and kansen is the number of chances left.
        /// </summary>
        private static string woord = "";
        private static List<char> geraden = new List<char>();
        private static int kansen;

        private static string StartGalgje()
        {
            var lang = new List<string>();
            // Only words of four letters or more are used, so e.g. "bos" and "vis" are never
            // picked.
            foreach (string w in Woorden) if (w.Length >= 4) lang.Add(w);   // te korte woorden zijn te makkelijk
            // In English mode the word comes from an inline list, and Next(15) matches its fifteen
            // entries.
            woord = Engels.Aan ? new[] { "apple", "bicycle", "garden", "window", "computer", "music", "guitar", "elephant", "rainbow", "kitchen", "holiday", "football", "library", "teacher", "planet" }[toeval.Next(15)]
                : lang[toeval.Next(lang.Count)];
            geraden = new List<char>();
            kansen = 8;
            actief = Spel.Galgje; laatste = DateTime.Now;
            return Engels.T("Galgje! Ik denk aan een woord van " + woord.Length + " letters. Je hebt 8 kansen. Zeg een letter, bijvoorbeeld: de e. Of zeg het hele woord. ",
                "Hangman! I'm thinking of a word with " + woord.Length + " letters. You have 8 tries. Say a letter, or the whole word. ") + GalgjeStand();
        }

        /// <summary>
        /// Rows of {spoken name, letter}. Several letters have two spellings, e.g. "kaa" and "ka"
        /// both give k.
        /// </summary>
        private static readonly string[,] Letternamen =
        {
            {"aa", "a"}, {"bee", "b"}, {"be", "b"}, {"cee", "c"}, {"ce", "c"}, {"dee", "d"}, {"de", "d"}, {"ee", "e"},
            {"ef", "f"}, {"gee", "g"}, {"ge", "g"}, {"haa", "h"}, {"ha", "h"}, {"ie", "i"}, {"jee", "j"}, {"je", "j"},
            {"kaa", "k"}, {"ka", "k"}, {"el", "l"}, {"em", "m"}, {"en", "n"}, {"oo", "o"}, {"pee", "p"}, {"pe", "p"},
            {"kuu", "q"}, {"ku", "q"}, {"er", "r"}, {"es", "s"}, {"tee", "t"}, {"te", "t"}, {"uu", "u"}, {"vee", "v"},
            {"ve", "v"}, {"wee", "w"}, {"we", "w"}, {"iks", "x"}, {"ij", "y"}, {"griekse y", "y"}, {"zet", "z"}, {"zed", "z"}
        };

        /// <summary>
        /// Turns a spoken guess into one letter, or returns '\0' when it is not a letter.
        /// IsAntwoord and GalgjeBeurt both test for that value.
        /// </summary>
        private static char Letter(string t)
        {
            // Removes one leading phrase and then a trailing "erin" or "in het woord". For
            // example, "zit er een k in het woord" becomes "k". A lone "de" survives because the
            // prefix needs trailing whitespace, and the table then maps it to d.
            string x = Regex.Replace(t, @"^(?:de\s+letter\s+|letter\s+|de\s+|is\s+er\s+een\s+|zit\s+er\s+een\s+|heb\s+je\s+een\s+)", "");
            x = Regex.Replace(x, @"\s+(?:erin|in\s+het\s+woord)$", "");
            if (Regex.IsMatch(x, "^[a-z]$")) return x[0];
            for (int i = 0; i < Letternamen.GetLength(0); i++) if (x == Letternamen[i, 0]) return Letternamen[i, 1][0];
            return '\0';
        }

        /// <summary>
        /// Spells the word position by position. For example, woord "kaas" with geraden {a, x}
        /// gives "streepje, a, a, streepje." followed by the chances left and "Niet goed: x.".
        /// </summary>
        private static string GalgjeStand()
        {
            var letters = new List<string>();
            foreach (char c in woord) letters.Add(geraden.Contains(c) ? c.ToString() : Engels.T("streepje", "blank"));
            var fout = new List<string>();
            // Wrong letters are the guesses that do not occur in woord. The list is empty when all
            // guesses were hits.
            foreach (char c in geraden) if (woord.IndexOf(c) < 0) fout.Add(c.ToString());
            return Engels.T("Het woord: ", "The word: ") + string.Join(", ", letters.ToArray()) + "." + Engels.T(" Nog " + kansen + (kansen == 1 ? " kans." : " kansen."), " " + kansen + " tries left.")
                + (fout.Count > 0 ? Engels.T(" Niet goed: " + string.Join(", ", fout.ToArray()) + ".", " Wrong: " + string.Join(", ", fout.ToArray()) + ".") : "");
        }

        /// <summary>
        /// Handles one hangman turn: a whole-word guess when Letter finds no letter, otherwise a
        /// letter guess. Misses cost a chance, and the game ends on a win or when kansen reaches 0.
        /// </summary>
        private static string GalgjeBeurt(string t)
        {
            char c = Letter(t);
            if (c == '\0')
            {
                // Het hele woord in één keer: goed, of het kost een kans.
                string w = Hulpjes.Normaliseer(Regex.Replace(t, @"^(?:het\s+woord\s+is\s+|is\s+het\s+|het\s+is\s+)", ""));
                if (w == woord) { actief = Spel.Geen; Piepjes.Speel(true); return Engels.T("Ja! Het woord is " + woord + ". Goed geraden, met nog " + kansen + " kansen over! Nog een keer? Zeg: galgje.", "Yes! The word is " + woord + ". Well done! Again? Say: hangman."); }
                kansen--;
                Piepjes.Speel(false);
                if (kansen <= 0) { actief = Spel.Geen; return Engels.T("Helaas, het woord was " + woord + ". Nog een keer? Zeg: galgje.", "Sorry, the word was " + woord + ". Again? Say: hangman."); }
                return Engels.T("Nee, het is niet " + w + ". ", "No, it's not " + w + ". ") + GalgjeStand();
            }
            // Repeating a letter already guessed costs no chance.
            if (geraden.Contains(c)) return Engels.T("De " + c + " had je al gezegd. ", "You already said " + c + ". ") + GalgjeStand();
            // The letter is recorded before counting hits, so a miss also appears in GalgjeStand's
            // list of wrong letters.
            geraden.Add(c);
            int treft = 0;
            foreach (char k in woord) if (k == c) treft++;
            if (treft == 0)
            {
                kansen--;
                Piepjes.Speel(false);
                if (kansen <= 0) { actief = Spel.Geen; return Engels.T("De " + c + " zit er niet in. Je kansen zijn op. Het woord was " + woord + ". Nog een keer? Zeg: galgje.", "No " + c + ". Out of tries. The word was " + woord + "."); }
                return Engels.T("De " + c + " zit er niet in. ", "No " + c + ". ") + GalgjeStand();
            }
            bool klaar = true;
            // The word is complete when every letter of woord is in geraden.
            foreach (char k in woord) if (!geraden.Contains(k)) klaar = false;
            Piepjes.Speel(true);
            if (klaar) { actief = Spel.Geen; return Engels.T("Ja! Het woord is " + woord + ". Gewonnen! Nog een keer? Zeg: galgje.", "Yes! The word is " + woord + ". You win!"); }
            return Engels.T("Ja, de " + c + " zit er " + (treft == 1 ? "1 keer" : treft + " keer") + " in. ", "Yes, " + c + " is in it " + treft + (treft == 1 ? " time. " : " times. ")) + GalgjeStand();
        }

        // Getal tot honderd, als cijfers of woord, eventueel met "min"
        private static readonly string[] Telwoorden = { "nul", "een", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen", "tien",
            "elf", "twaalf", "dertien", "veertien", "vijftien", "zestien", "zeventien", "achttien", "negentien" };
        /// <summary>
        /// The index is the tens digit. Slots 0 and 1 are empty because 0 to 19 come from
        /// Telwoorden.
        /// </summary>
        private static readonly string[] Tientallen = { "", "", "twintig", "dertig", "veertig", "vijftig", "zestig", "zeventig", "tachtig", "negentig" };

        /// <summary>
        /// Reads a number from digits or from Dutch number words, with an optional leading "min".
        /// Returns int.MinValue when no number is found.
        /// </summary>
        private static int GetalUit(string t)
        {
            // Strips a leading phrase such as "ik denk" and turns "één" into "een", so the word
            // list below can match it.
            string n = Regex.Replace(t, @"^(?:is\s+het\s+|het\s+is\s+|ik\s+denk\s+|ik\s+zeg\s+|antwoord\s+|het\s+antwoord\s+is\s+)", "").Replace("één", "een").Trim();
            int cijfer;
            // At most six digits, so int.TryParse cannot overflow. A leading minus sign is
            // allowed, e.g. "-12".
            if (Regex.IsMatch(n, @"^-?\d{1,6}$") && int.TryParse(n, out cijfer)) return cijfer;
            // A bare "min" is not a number.
            if (n == "min") return int.MinValue;
            bool negatief = n.StartsWith("min ");
            // Drops the four characters of "min " and remembers the sign.
            if (negatief) n = n.Substring(4);
            if (n == "honderd") return negatief ? -100 : 100;
            int i = Array.IndexOf(Telwoorden, n);
            if (i >= 0) return negatief ? -i : i;
            for (int t2 = 2; t2 < Tientallen.Length; t2++)
            {
                if (n == Tientallen[t2]) return (negatief ? -1 : 1) * t2 * 10;
                // Compound words are unit + "en" + tens. For example, "zevenenveertig" gives e = 7
                // and t2 = 4, so 47. The "ën" form covers spellings such as "drieënveertig".
                // Together the loops cover 21 to 99, except the round tens handled on the line
                // above.
                for (int e = 1; e <= 9; e++) if (n == Telwoorden[e] + "en" + Tientallen[t2] || n == Telwoorden[e] + "ën" + Tientallen[t2] || n == Telwoorden[e] + "entwintig".Substring(0, 0) + "en" + Tientallen[t2])
                        return (negatief ? -1 : 1) * (t2 * 10 + e);
            }
            return int.MinValue;
        }

        /* ---------------- raad het getal ---------------- */

        private static int geheim, pogingen;

        private static string StartGetal()
        {
            // The upper bound is exclusive, so the secret is 1 to 100 inclusive.
            geheim = toeval.Next(1, 101);
            pogingen = 0;
            actief = Spel.Getal; laatste = DateTime.Now;
            return Engels.T("Raad het getal! Ik denk aan een getal van 1 tot en met 100. Wat denk je?", "Guess the number! I'm thinking of a number from 1 to 100. What's your guess?");
        }

        private static string GetalBeurt(int g)
        {
            // Every call counts as a try, including the winning one.
            pogingen++;
            if (g == geheim)
            {
                actief = Spel.Geen;
                Piepjes.Speel(true);
                // Beste score: het kleinste aantal pogingen waarmee het getal te vinden was
                int beste;
                int.TryParse(Hulpjes.Instelling("getalrecord", "0"), out beste);
                // A stored 0 means there is no record yet, and fewer tries is better. For example,
                // a stored 7 and a win in 5 tries writes 5.
                string nieuw = beste == 0 || pogingen < beste ? Engels.T(" Dat is je beste score!", " That's your best score!") : "";
                if (nieuw.Length > 0) Hulpjes.ZetInstelling("getalrecord", pogingen.ToString());
                return Engels.T("Ja! Het getal is " + geheim + ". Je had " + pogingen + (pogingen == 1 ? " poging" : " pogingen") + " nodig." + nieuw + " Nog een keer? Zeg: raad het getal.",
                    "Yes! It's " + geheim + ". It took you " + pogingen + " tries." + nieuw);
            }
            // A guess below the secret gets "Hoger", any other wrong guess "Lager", and both
            // report the try number.
            return (g < geheim ? Engels.T("Hoger!", "Higher!") : Engels.T("Lager!", "Lower!")) + Engels.T(" Poging " + pogingen + ".", " Try " + pogingen + ".");
        }

        /* ---------------- rekenspel ---------------- */

        private static int punten, somNr, somAntwoord;
        /// <summary>
        /// som is the spoken text of the current sum and somAntwoord its answer. somNr counts the
        /// sums already asked, starting at 0. punten is also the quiz score.
        /// </summary>
        private static string som = "";

        private static string StartRekenen()
        {
            punten = 0;
            somNr = 0;
            actief = Spel.Rekenen; laatste = DateTime.Now;
            // The first sum is generated before SomTekst reads som.
            NieuweSom();
            return Engels.T("Rekenspel! Tien sommen, steeds een beetje moeilijker. Zeg het antwoord. ", "Maths game! Ten sums, getting harder. Say the answer. ") + SomTekst();
        }

        private static void NieuweSom()
        {
            // Steeds moeilijker: hoe verder je zit, hoe groter de getallen en hoe meer soorten sommen er bij komen
            int graad = 1 + somNr / 3;   // 1-3, 4-6, 7-9, 10
            // At graad 1 only plus (0) and minus (1) are drawn. From the fourth sum on, times (2)
            // and division (3) join in.
            int soort = toeval.Next(graad >= 2 ? 4 : 2);
            int a, b;
            switch (soort)
            {
                // Upper bounds are exclusive, so at graad 1 both terms are 2 to 19.
                case 0: a = toeval.Next(2, 10 * graad + 10); b = toeval.Next(2, 10 * graad + 10); som = a + Engels.T(" plus ", " plus ") + b; somAntwoord = a + b; break;
                // b is below a, so the result is at least 1. At graad 2, a is 10 to 59.
                case 1: a = toeval.Next(10, 20 * graad + 20); b = toeval.Next(1, a); som = a + Engels.T(" min ", " minus ") + b; somAntwoord = a - b; break;
                // At graad 1 the first factor is 2 to 7 and the second is 2 to 10.
                case 2: a = toeval.Next(2, 6 + 2 * graad); b = toeval.Next(2, 11); som = a + Engels.T(" keer ", " times ") + b; somAntwoord = a * b; break;
                // The division is built backwards from the quotient so it is always exact. For
                // example, b = 7 and somAntwoord = 5 give "35 gedeeld door 7".
                default: b = toeval.Next(2, 11); somAntwoord = toeval.Next(2, 6 + 2 * graad); a = b * somAntwoord; som = a + Engels.T(" gedeeld door ", " divided by ") + b; break;
            }
        }

        private static string SomTekst()
        {
            return Engels.T("Som " + (somNr + 1) + ": hoeveel is " + som + "?", "Sum " + (somNr + 1) + ": what is " + som + "?");
        }

        /// <summary>
        /// Scores the answer to the current sum and moves on to the next one. The game ends after
        /// the tenth sum.
        /// </summary>
        private static string RekenBeurt(int g)
        {
            var sb = new StringBuilder();
            if (g == somAntwoord)
            {
                punten++;
                sb.Append(Engels.T("Goed! ", "Correct! "));
                Piepjes.Speel(true);
            }
            else
            {
                sb.Append(Engels.T("Helaas, " + som + " is " + somAntwoord + ". ", "Sorry, " + som + " is " + somAntwoord + ". "));
                Piepjes.Speel(false);
            }
            somNr++;
            // The game always has exactly ten sums, so it ends after somNr reaches 10.
            if (somNr >= 10)
            {
                actief = Spel.Geen;
                // Concatenating the StringBuilder with a string uses its ToString.
                return sb + Engels.T("Klaar! Je had " + punten + " van de 10 goed. Nog een keer? Zeg: rekenspel.", "Done! You got " + punten + " out of 10. Again? Say: maths game.");
            }
            NieuweSom();
            return sb + SomTekst();
        }
    }
}
