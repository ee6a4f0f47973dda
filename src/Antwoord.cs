using System;

namespace BeldeRel
{
    // Een antwoord kan uit drie delen bestaan:
    //   Tekst  = direct zeggen
    //   Vraag  = eerst iets vragen, dan doen met 'Doe'
    //   Doe    = iets doen dat even kan duren (apart laten splitsen), en daarna iets zeggen
    class Antwoord
    {
        /// <summary>
        /// Defaults to empty rather than null, so Info and EerstVragen answers always carry a
        /// string here.
        /// </summary>
        public string Tekst = "";
        public string Vraag;
        public Func<string> Doe;

        public static Antwoord Nu(Func<string> doe)
        {
            // Tekst is set to null on purpose: there is nothing to say up front, only the string
            // that Doe returns.
            return new Antwoord { Tekst = null, Doe = doe };
        }
        public static Antwoord Info(string tekst)
        {
            return new Antwoord { Tekst = tekst };
        }
        /// <summary>
        /// Tekst stays empty. The question is shown first, and Doe is kept so it can run after the
        /// user answers.
        /// </summary>
        public static Antwoord EerstVragen(string vraag, Func<string> doe)
        {
            return new Antwoord { Vraag = vraag, Doe = doe };
        }
    }

    class Functie
    {
        public string Code, Groep, Naam, Voorbeeld;
        public string[] Woorden;
        public Func<Vraag, Antwoord> Doe;
        // Voor functies zonder vaste woorden (bijvoorbeeld geluid wisselen)
        // Die worden eerst nagekeken, de laagste Voorrang eerst
        public int Voorrang = 100;
        /// <summary>
        /// Only set through Functies.Speciaal. A function with Herken has no Woorden, so it is
        /// found only by this test.
        /// </summary>
        public Func<Vraag, bool> Herken;
    }
}
