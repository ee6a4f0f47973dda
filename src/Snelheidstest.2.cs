using System.Collections.Generic;

namespace BeldeRel
{
    internal static partial class Snelheidstest
    {
        private partial class Meting
        {
            // De vliegveldcodes waarmee de testserver zegt waar hij staat.
            private static readonly Dictionary<string, string> Steden = new Dictionary<string, string>
            {
                { "AMS", "Amsterdam" }, { "RTM", "Rotterdam" }, { "EIN", "Eindhoven" }, { "BRU", "Brussel" },
                { "DUS", "Düsseldorf" }, { "FRA", "Frankfurt" }, { "HAM", "Hamburg" }, { "TXL", "Berlijn" },
                { "BER", "Berlijn" }, { "MUC", "München" }, { "LHR", "Londen" }, { "LON", "Londen" },
                { "MAN", "Manchester" }, { "CDG", "Parijs" }, { "PAR", "Parijs" }, { "LUX", "Luxemburg" },
                { "CPH", "Kopenhagen" }, { "ZRH", "Zürich" }, { "VIE", "Wenen" }, { "MAD", "Madrid" },
                { "MXP", "Milaan" }, { "DUB", "Dublin" }, { "ARN", "Stockholm" }, { "OSL", "Oslo" }
            };

            /// <summary>De stad bij de vliegveldcode van de testserver; een onbekende code blijft zoals hij is.</summary>
            private static string Plaats(string code)
            {
                string stad;
                code = (code ?? "").Trim().ToUpperInvariant();
                return Steden.TryGetValue(code, out stad) ? stad : code;
            }
        }
    }
}
