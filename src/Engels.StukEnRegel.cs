using System.IO.Compression;
using System.Windows.Forms;
using System.Management;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Dynamic;
using System.Media;
using Microsoft.VisualBasic.Devices;
using Microsoft.VisualBasic.Logging;
using Microsoft.Win32;
using Whisper.net;
using Whisper.net.Ggml;

namespace BeldeRel
{
    static partial class Engels
    {
        /// <summary>
        /// One translation piece: a Dutch text, a pattern, the English text and positions. The
        /// field names are all that is shown, so the use is left to the code that reads them.
        /// </summary>
        class Stuk
        {
            public string Nl;
            public Regex Patroon;
            public string En;
            public int[] Plekken;
        }

        /// <summary>
        /// A pattern with a MatchEvaluator that builds the replacement text for each match.
        /// </summary>
        class Regel
        {
            public Regex Patroon;
            public MatchEvaluator Nieuw;
        }
    }
}
