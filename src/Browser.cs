/*
 * Holds plain data about one browser in public fields, with no behaviour or checks.
 */
namespace BeldeRel
{
    internal class Browser
    {

        public string Naam;
        public string Proces;
        public string Schema;
        public bool IsFirefox;
        public string Gegevens;
        public string Exe;
        public string Prive;
        public string[] Woorden;
    }
}
