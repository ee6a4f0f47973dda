using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        /// <summary>Nette naam: zonder "die heten", "genaamd" en punt of uitroepteken erachter.</summary>
        static string SchoonNaam(string s)
        {
            // Removes lead-in words like "met de naam", ": " or "die heten", so only the name
            // itself remains.
            s = Regex.Replace(s.Trim(), "^(?:[:,]\\s*)?(?:aan\\s+)?(?:(?:de|een)\\s+)?(?:(?:nieuwe?\\s+)?(?:map|mappen|mapje|mapjes|submap|submappen)\\s+)?(?:met\\s+(?:de\\s+)?(?:naam|namen)|met\\s+als\\s+naam|genaamd|die\\s+heten|die\\s+heet|namelijk)?\\s*:?\\s*", "", RegexOptions.IgnoreCase);
            return s.Trim().TrimEnd('.', '!').Trim();
        }

        /// <summary>"Vakantie, Werk en Stage" in drie mappen; aanhalingstekens behouden een naam met een komma erin.</summary>
        static List<string> SplitsNamen(string s)
        {
            var gevonden = new List<string>();
            MatchCollection metAanhaling = Regex.Matches(s, "\"([^\"]+)\"|“([^”]+)”");
            if (metAanhaling.Count > 0)
            {
                foreach (Match m in metAanhaling) gevonden.Add((m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Trim());
                return gevonden;
            }
            foreach (string deel in Regex.Split(s, "\\s*,\\s*|\\s+en\\s+", RegexOptions.IgnoreCase))
            {
                string schoon = deel.Trim();
                if (schoon.Length > 0) gevonden.Add(schoon);
            }
            return gevonden;
        }

        /// <summary>Klopt de naam wel als mapnaam? Niet elk teken mag in een map.</summary>
        public static string NaamFout(string naam)
        {
            if (naam.Length == 0) return "Een map moet een naam hebben.";
            // A long name is cut to 30 characters in the message to keep it readable.
            if (naam.Length > 200) return "De naam " + naam.Substring(0, 30) + "... is te lang.";
            foreach (char teken in naam)
                if (Array.IndexOf(Path.GetInvalidFileNameChars(), teken) >= 0)
                    return "De naam " + naam + " mag niet. Deze tekens mogen niet in een mapnaam: \\ / : * ? \" < > |";
            // Windows drops a trailing dot or space from a folder name, so such names are refused.
            if (naam.EndsWith(".") || naam.EndsWith(" "))
                return "De naam " + naam + " mag niet eindigen met een punt.";
            string basis = naam.ToUpperInvariant();
            int punt = basis.IndexOf('.');
            // "CON.txt" is reserved too: only the part before the first dot is compared.
            if (punt >= 0) basis = basis.Substring(0, punt);
            if (Regex.IsMatch(basis, "^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$"))
                return "De naam " + naam + " mag niet. Windows gebruikt die naam zelf.";
            return null;
        }

        /// <summary>"Vakantie, Werk en Stage": de laatste met en ervoor; bij meer dan tien alleen het begin en het eind.</summary>
        static string Rijtje(List<string> namen)
        {
            // Over ten names shows the first three and the last, as in "Week 1, Week 2, Week 3, en
            // zo verder tot en met Week 52".
            if (namen.Count > 10) return namen[0] + ", " + namen[1] + ", " + namen[2] + ", en zo verder tot en met " + namen[namen.Count - 1];
            if (namen.Count == 1) return namen[0];
            return string.Join(", ", namen.GetRange(0, namen.Count - 1).ToArray()) + " en " + namen[namen.Count - 1];
        }
    }
}
