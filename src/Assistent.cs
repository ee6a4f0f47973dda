namespace BeldeRel
{
    // De assistent met een taalmodel op deze computer (Z24-Z28). Nog niet ingevuld (eigen stap).
    internal static class Assistent
    {
        public static bool Klaar { get { return false; } }
        public static bool Bezig { get { return false; } }
        public static void Registreer() { }
        public static Antwoord AlsVangnet(Vraag v, bool erZijnVoorstellen) { return null; }
        public static string VraagEenmalig(string prompt) { return null; }
        public static void StopDownload() { }
        public static int Test(string[] args) { return 1; }
    }
}
