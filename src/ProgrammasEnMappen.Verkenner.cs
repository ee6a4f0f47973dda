using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetTopWindow(IntPtr venster);

        [DllImport("user32.dll")]
        static extern IntPtr GetWindow(IntPtr venster, uint wat);

        /// <summary>
        /// De map die nu open staat in de verkenner, ook op een netwerkschijf of NAS.
        /// Als er meerdere mappen open staan, dan die in het venster waar de gebruiker net was, of anders het bovenste.
        /// </summary>
        public static string VerkennerMap()
        {
            try
            {
                Type soort = Type.GetTypeFromProgID("Shell.Application");
                if (soort == null) return null;
                // Shell.Application is late-bound through dynamic, so no interop assembly is
                // needed.
                dynamic shell = Activator.CreateInstance(soort);

                var padPerVenster = new Dictionary<long, string>();
                foreach (dynamic venster in shell.Windows())
                {
                    try
                    {
                        string pad = (string)venster.Document.Folder.Self.Path;
                        // Shell folders like This PC have a path starting with "::" and no real
                        // folder.
                        if (string.IsNullOrEmpty(pad) || pad.StartsWith("::")) continue;   // dit pc, prullenbak e.d.
                        if (!Directory.Exists(pad)) continue;
                        // Keyed by window handle, so the result can be matched with the window
                        // order below.
                        padPerVenster[Convert.ToInt64(venster.HWND)] = pad;
                    }
                    catch { }
                }
                if (padPerVenster.Count == 0) return null;

                // Het venster waar de gebruiker net was, anders het bovenste verkennervenster.
                long vorig = Hulpjes.VorigVenster.ToInt64();
                // The window the user came from wins over any other open Explorer window.
                if (vorig != 0 && padPerVenster.ContainsKey(vorig)) return padPerVenster[vorig];
                if (padPerVenster.Count == 1) { foreach (string enige in padPerVenster.Values) return enige; }
                // Walks the windows from top to bottom, so the first match is the Explorer window
                // nearest the front.
                for (IntPtr w = GetTopWindow(IntPtr.Zero); w != IntPtr.Zero; w = GetWindow(w, 2))   // GW_HWNDNEXT
                    if (padPerVenster.ContainsKey(w.ToInt64())) return padPerVenster[w.ToInt64()];

                // Anders de eerste die we tegenkomen.
                foreach (string eerste in padPerVenster.Values) return eerste;
            }
            catch { }
            return null;
        }

        /// <summary>Is het antwoord een plek, zoals hier, in documenten, de usb-stick of D:\Werk?</summary>
        internal static string PlekAntwoord(Vraag v)
        {
            // "daar" and "waar ik was" count as "hier" only in an answer to the place question.
            var hier = Regex.Match(v.Ruw, "^\\s*(?:hier|daar|in\\s+deze\\s+map|in\\s+de\\s+map\\s+waar\\s+ik\\s+(?:nu\\s+)?(?:ben|zit|was))\\s*[.!]?\\s*$", RegexOptions.IgnoreCase);
            if (hier.Success) return "@hier";
            Match metIn = Regex.Match(v.Ruw, "^\\s*(?:in|op)\\s+(.+?)\\s*[.!]?\\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (metIn.Success) return metIn.Groups[1].Value;
            // Accepts a drive path, a known place with an optional subpath, "schijf D", "D-schijf"
            // or a USB stick, without "in" or "op" in front.
            Match plek = Regex.Match(v.Ruw, "^\\s*([a-zA-Z]:.*|(?:mijn\\s+)?(?:bureaublad|documenten|downloads|muziek|afbeeldingen|foto'?s|video'?s|videos|onedrive)(?:[\\\\/].*)?|schijf\\s+[a-zA-Z]|[a-zA-Z]\\s*-?\\s*schijf|(?:de\\s+)?usb.*)\\s*[.!]?\\s*$", RegexOptions.IgnoreCase);
            return plek.Success ? plek.Groups[1].Value : null;
        }
    }
}
