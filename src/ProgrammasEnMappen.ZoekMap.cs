/*
 * Finds folders whose name equals the given name (ignoring case), starting from the user's known
 * folders and, when overal is set, also the profile and every ready fixed or removable drive.
 * ZoekIn walks depth-first and skips hidden, system and reparse-point folders as well as the names
 * in OverslaanMappen. All calls share a visited dictionary and a counter of folders looked at, and
 * the search stops at 9 results or once the counter passes 40000.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        /// <summary>
        /// Alle mappen met deze naam op de bekende plekken, en met overal ook in het profiel en op de schijven.
        /// Hooguit 9, en niet eindeloos zoeken.
        /// </summary>
        static List<string> ZoekMap(string naam, bool overal)
        {
            // Without an explicit budget the full 40000 folders are allowed when overal is set.
            return ZoekMap(naam, overal, 40000);
        }
        static List<string> ZoekMap(string naam, bool overal, int maximaal)
        {
            List<string> gevonden = new List<string>();
            Dictionary<string, bool> gezien = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            if (naam.Length == 0) return gevonden;

            List<string> begin = new List<string>();
            begin.Add(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            begin.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            begin.Add(DownloadsMap());
            begin.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
            begin.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            begin.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
            string onedrive = Environment.GetEnvironmentVariable("OneDrive");
            if (!string.IsNullOrEmpty(onedrive)) begin.Add(onedrive);
            if (overal)
            {
                begin.Add(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                foreach (DriveInfo schijf in DriveInfo.GetDrives())
                {
                    try { if ((schijf.DriveType == DriveType.Fixed || schijf.DriveType == DriveType.Removable) && schijf.IsReady) begin.Add(schijf.RootDirectory.FullName); }
                    catch { }
                }
            }

            // Overal mag dieper en verder, maar niet eindeloos: anders hangt het programma.
            int bekeken = overal ? 40000 - maximaal : 37000;
            // With overal the counter starts at 40000 - maximaal, so maximaal is the number of
            // folders that may be visited (15000 in ZoekPlek's wider pass). Without overal it
            // starts at 37000, leaving 3000 for the known folders.
            foreach (string plek in begin)
            {
                if (string.IsNullOrEmpty(plek) || !Directory.Exists(plek)) continue;
                // Drive roots (three characters or fewer, such as "D:\") are searched 4 levels
                // deep; other places 7 levels with overal and 3 without.
                int diepte = plek.Length <= 3 ? 4 : overal ? 7 : 3;
                ZoekIn(plek, naam, diepte, gevonden, gezien, ref bekeken);
                if (gevonden.Count >= 9) break;
                if (bekeken > 40000) break;
            }
            return gevonden;
        }

        static void ZoekIn(string map, string naam, int diepte, List<string> gevonden, Dictionary<string, bool> gezien, ref int bekeken)
        {
            // Every recursive call checks the depth, the result limit and the budget first, so the
            // walk ends as soon as one of them is used up.
            if (diepte < 0 || gevonden.Count >= 9 || bekeken > 40000) return;
            // A folder reachable from two start places, such as Documents inside the profile, is
            // walked only once.
            if (gezien.ContainsKey(map)) return;
            gezien[map] = true;
            bekeken++;
            string[] submappen;
            // An unreadable folder is silently skipped.
            try { submappen = Directory.GetDirectories(map); }
            catch { return; }
            foreach (string submap in submappen)
            {
                string deel = Path.GetFileName(submap);
                if (Array.IndexOf(OverslaanMappen, deel.ToLowerInvariant()) >= 0) continue;
                try
                {
                    FileAttributes attr = File.GetAttributes(submap);
                    if ((attr & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) != 0) continue;
                }
                catch { continue; }

                // Found paths are stored in the same dictionary under a "gevonden:" key, so each
                // path is added once. A matching folder's own subfolders are still searched.
                if (string.Equals(deel, naam, StringComparison.OrdinalIgnoreCase) && !gezien.ContainsKey("gevonden:" + submap))
                {
                    gezien["gevonden:" + submap] = true;
                    gevonden.Add(submap);
                    if (gevonden.Count >= 9) return;
                }
                ZoekIn(submap, naam, diepte - 1, gevonden, gezien, ref bekeken);
                if (gevonden.Count >= 9) return;
            }
        }

        // De bekende map Downloads van Windows
        static readonly Guid DownloadsId = new Guid("374DE290-123F-4565-9164-39C4925E467B");
    }
}
