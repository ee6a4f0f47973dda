/*
 * Holds six public fields with defaults only, no behaviour or validation.
 */
namespace BeldeRel
{
    internal class Taalmodel
    {
        public string Id;
        public string[] Mappen;
        public long Grootte;
        public string Naam;
        public string Name;
        public int Geheugen;
    }
}
