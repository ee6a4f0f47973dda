/*
 * Two nested data holders for Engels: one pairs a Regex with two strings and an int array, the
 * other pairs a Regex with a MatchEvaluator.
 */
using System.Text.RegularExpressions;

namespace BeldeRel
{
    static partial class Engels
    {
        class Stuk
        {
            public string Nl;
            public Regex Patroon;
            public string En;
            public int[] Plekken;
        }

        class Regel
        {
            public Regex Patroon;
            public MatchEvaluator Nieuw;
        }
    }
}
