using System;

namespace BeldeRel
{
    /// <summary>
    /// Wat Maatje op een vraag doet: alleen iets zeggen, of iets doen.
    /// Doet hij iets, dan kan hij eerst vragen: "Zal ik ...?" (zie MoetVragen).
    /// </summary>
    class Antwoord
    {
        public string Tekst;               // wat Maatje eerst zegt
        /// <summary>
        /// When Doe is null, the answer is only spoken and nothing is carried out.
        /// </summary>
        public Func<string> Doe;           // maakt het resultaat; null = alleen zeggen
        public bool MoetVragen;            // vraag eerst "Zal ik ...?" voor Doe
        public bool AltijdVragen;          // altijd eerst vragen
        public bool Geheim;                // het resultaat is geheim

        public static Antwoord Info(string tekst) { return new Antwoord { Tekst = tekst }; }
        public static Antwoord Actie(string tekst, Func<string> doe, bool moetVragen)
        { return new Antwoord { Tekst = tekst, Doe = doe, MoetVragen = moetVragen }; }
        // Meteen doen, zonder iets te zeggen of te vragen.
        public static Antwoord Nu(Func<string> doe) { return Actie("", doe, false); }
        /// <summary>
        /// The proposal text doubles as the "Zal ik ...?" question shown before Doe runs.
        /// </summary>
        public static Antwoord EerstVragen(string voorstel, Func<string> doe) { return Actie(voorstel, doe, true); }
        /// <summary>
        /// This works like EerstVragen, but AltijdVragen is also set, so callers can tell it apart
        /// from a question that may be skipped.
        /// </summary>
        public static Antwoord Belangrijk(string voorstel, Func<string> doe)
        { Antwoord a = Actie(voorstel, doe, true); a.AltijdVragen = true; return a; }
    }

    /// <summary>
    /// Een vraag aan Maatje, in een paar vormen om te kunnen herkennen
    /// wat er bedoeld wordt.
    /// </summary>
    class Vraag
    {
        public string Ruw;      // zoals ingetypt (trim)
        public string Laag;     // in kleine letters
        public string T;        // genormaliseerde versie
        public int Getal;       // een getal uit de vraag
        public string Origineel;
        public string Engels = "";

        public Vraag(string invoer)
        {
            // A null input is treated as empty, so Laag, T and Getal are always set.
            Ruw = (invoer ?? "").Trim();
            Laag = Ruw.ToLowerInvariant();
            T = Hulpjes.Normaliseer(Ruw);
            // The number is searched in the normalised text T, not in the raw input.
            Getal = Hulpjes.ZoekGetal(T);
        }

        public bool Bevat(params string[] woorden) { return Hulpjes.Bevat(T, woorden); }
        public bool Woord(string w) { return Hulpjes.Woord(T, w); }

        /// <summary>
        /// Both checks look at T, so a question can satisfy Aan and Uit at the same time; callers
        /// decide which wins.
        /// </summary>
        public bool Aan { get { return Woord("aan") || T.Contains("aanzet") || T.Contains("aan zetten") || T.Contains("aandoen"); } }
        public bool Uit { get { return Woord("uit") || T.Contains("uitzet") || T.Contains("uit zetten") || T.Contains("uitdoen") || Bevat("stop", "sluit"); } }
    }

    /// <summary>
    /// Een Maatje-functie: woorden, een herken-functie die de vraag bekijkt,
    /// en een doe-functie die het antwoord maakt.
    /// </summary>
    class Functie
    {
        public string Code;
        public string Groep;
        public string Naam;
        public string Voorbeeld;
        public string[] Woorden;
        public int Voorrang;
        public Func<Vraag, bool> Herken;
        public Func<Vraag, Antwoord> Doe;
    }
}
