/*
 * Maps spoken Dutch or English place words to special-folder paths, and turns full paths back into
 * short readable names for messages. BekendePlek normalizes the word, drops a leading "mijn " and
 * matches it against fixed aliases. MooiPad replaces the longest matching known-folder prefix with
 * its display name, and PlekTekst builds a phrase from that. Downloads goes through DownloadsMap,
 * so a moved Downloads folder is still found.
 */
using System;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        /// <summary>Bekende plekken herkennen, zoals het bureaublad, documenten of downloads.</summary>
        static string BekendePlek(string woord)
        {
            string naam = Hulpjes.Normaliseer(woord);
            // "mijn " is exactly five characters, so "mijn bureaublad" becomes "bureaublad".
            if (naam.StartsWith("mijn ")) naam = naam.Substring(5);
            switch (naam)
            {
                case "bureaublad":
                case "desktop":
                    return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                case "documenten":
                case "documents":
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case "downloads":
                    return DownloadsMap();
                case "muziek":
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                case "foto s":
                case "afbeeldingen":
                case "fotos":
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                case "video s":
                case "videos":
                case "video":
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                case "onedrive":
                    string onedrive = Environment.GetEnvironmentVariable("OneDrive");
                    if (!string.IsNullOrEmpty(onedrive)) return onedrive;
                    // When the OneDrive variable is unset or empty, the break falls through to the
                    // null return, the same result as an unknown word.
                    break;
                case "eigen map":
                case "thuismap":
                case "gebruikersmap":
                case "persoonlijke map":
                    return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                case "program files":
                case "programmabestanden":
                case "programma bestanden":
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                case "openbare documenten":
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            }
            // Null means "not a known place"; ZoekPlek then searches for a folder with this name
            // instead.
            return null;
        }

        public static string MooiPad(string pad)
        {
            // Pairs of path and display name. OneDrive becomes "" when its variable is unset, and
            // the loop skips that row.
            string[,] namen = new string[,]
            {
                { Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Engels.T("Bureaublad", "Desktop") },
                { Environment.GetFolderPath(Environment.SpecialFolder.Personal), Engels.T("Documenten", "Documents") },
                { DownloadsMap(), "Downloads" },
                { Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Engels.T("Muziek", "Music") },
                { Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Engels.T("Afbeeldingen", "Pictures") },
                { Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), Engels.T("Video's", "Videos") },
                { Environment.GetEnvironmentVariable("OneDrive") ?? "", "OneDrive" },
            };
            string bron = null, plekNaam = null;
            // The longest matching root wins, so a known folder nested inside another one gets the
            // more specific name. For example, with OneDrive at C:\U\OneDrive and Desktop at
            // C:\U\OneDrive\Desktop, the path C:\U\OneDrive\Desktop\Werk is named after Desktop.
            for (int i = 0; i < namen.GetLength(0); i++)
            {
                string zo = namen[i, 0];
                if (string.IsNullOrEmpty(zo)) continue;
                // Requiring a backslash after the prefix stops "C:\U\Desktop2" from counting as
                // inside "C:\U\Desktop".
                if (pad.Equals(zo, StringComparison.OrdinalIgnoreCase) || pad.StartsWith(zo + "\\", StringComparison.OrdinalIgnoreCase))
                    if (bron == null || zo.Length > bron.Length) { bron = zo; plekNaam = namen[i, 1]; }
            }
            // Example: "C:\U\Desktop\Werk" with root "C:\U\Desktop" gives the desktop display name
            // followed by "\Werk". A path under no known folder is returned unchanged.
            if (bron != null) return plekNaam + pad.Substring(bron.Length);
            return pad;
        }

        /// <summary>"op het bureaublad" bij het bureaublad, anders de plek erbij.</summary>
        static string PlekTekst(string pad)
        {
            // Only the desktop itself gets "op het bureaublad"; a folder inside it gets "in " plus
            // its MooiPad form.
            if (pad.Equals(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringComparison.OrdinalIgnoreCase)) return "op het bureaublad";
            return "in " + MooiPad(pad);
        }
    }
}
