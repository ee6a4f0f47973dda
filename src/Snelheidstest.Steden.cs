using System.Collections.Generic;

namespace BeldeRel
{
    internal static partial class Snelheidstest
    {
        private partial class Meting
        {
            // The airport codes by which the test server says where it is.
            private static readonly Dictionary<string, string> Steden = new Dictionary<string, string>
            {
                { "AMS", "Amsterdam" }, { "RTM", "Rotterdam" }, { "EIN", "Eindhoven" }, { "BRU", "Brussel" },
                { "DUS", "Düsseldorf" }, { "FRA", "Frankfurt" }, { "HAM", "Hamburg" }, { "TXL", "Berlijn" },
                { "BER", "Berlijn" }, { "MUC", "München" }, { "LHR", "Londen" }, { "LON", "Londen" },
                { "MAN", "Manchester" }, { "CDG", "Parijs" }, { "PAR", "Parijs" }, { "LUX", "Luxemburg" },
                { "CPH", "Kopenhagen" }, { "ZRH", "Zürich" }, { "VIE", "Wenen" }, { "MAD", "Madrid" },
                { "MXP", "Milaan" }, { "DUB", "Dublin" }, { "ARN", "Stockholm" }, { "OSL", "Oslo" }
            };

            /// <summary>The city for the test server's airport code; an unknown code stays as it is.</summary>
            private static string Plaats(string code)
            {
                string stad;
                code = (code ?? "").Trim().ToUpperInvariant();
                return Steden.TryGetValue(code, out stad) ? stad : code;
            }
        }
    }
}
