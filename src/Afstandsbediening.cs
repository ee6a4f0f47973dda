using System.Collections.Generic;

namespace BeldeRel
{
    // Helpen en geholpen worden op een andere computer. Nog niet ingevuld (eigen stap).
    internal static class Afstandsbediening
    {
        public class Item
        {
            public string Naam = "";
            public bool IkHelp, HelptMij, Computer;
        }

        public static bool Proef;
        public static bool Gedaan;
        private static List<Item> lijst;
        public static void ZetProefLijst(List<Item> l) { lijst = l; }
        public static void Registreer() { }
    }
}
