/*
 * Resolves a spoken place into a Plek holding a path, several candidate paths, or an error
 * message. The text is normalized and "X in Y" chains are split, so the last place becomes the
 * base and the others are appended as subfolders. The base then comes from "@hier" (the Explorer
 * folder), a drive letter, a USB stick, a known folder, or, as a last resort, a search by folder
 * name through ZoekMap. The zeker flag decides whether a failure gives an error or null, and how
 * widely ZoekMap searches; AanvullenKeuzes appends the subfolders to each candidate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        /// <summary>
        /// On every non-null return from ZoekPlek exactly one of the three fields is set;
        /// PlekGevonden checks Fout first, then Keuzes, then uses Pad.
        /// </summary>
        public class Plek
        {
            public string Pad;                  // de uiteindelijke map
            public List<string> Keuzes;         // meerdere mappen met dezelfde naam gevonden
            public string Fout;                 // wat er niet klopt
        }

        /// <summary>
        /// Wat mensen zeggen als ze een map bedoelen: het bureaublad, documenten, een schijf,
        /// de usb-stick, of een mapnaam die ergens bestaat. Eerst zo'n map zoeken: je hoeft niet te weten waar die staat.
        /// </summary>
        public static Plek ZoekPlek(string tekst, bool zeker)
        {
            var plek = new Plek();
            tekst = tekst.Trim().Trim('"', '“', '”').Trim().TrimEnd('.', '!', ' ');
            tekst = Regex.Replace(tekst, "\\s+aan$", "", RegexOptions.IgnoreCase);
            tekst = tekst.Replace(",", " ");
            // "map Foto van de map Werk" becomes "map Foto in de map Werk", so "van" chains are
            // split the same way as "in" chains.
            tekst = Regex.Replace(tekst, "^((?:de\\s+)?(?:sub)?map\\s+.+?)\\s+van\\s+(?:de\\s+(?:sub)?map\\s+)?", "$1 in de map ", RegexOptions.IgnoreCase);
            tekst = Regex.Replace(tekst, "^(?:de\\s+)?submap\\s+", "de map ", RegexOptions.IgnoreCase);
            string hoofdMap = Regex.IsMatch(tekst, "^de\\s+(?!map\\b)", RegexOptions.IgnoreCase) ? tekst : null;
            tekst = Regex.Replace(tekst, "^(?:de\\s+map\\s+|het\\s+|de\\s+)", "", RegexOptions.IgnoreCase);

            // "map Belasting in de map D:\Werk": de laatste plek is de basis
            string[] plekdelen = Regex.Split(tekst, "\\s+(?:in|op)\\s+(?:de\\s+map\\s+|het\\s+|mijn\\s+|de\\s+)?", RegexOptions.IgnoreCase);
            // A chain points to a concrete location, so it counts as sure.
            if (plekdelen.Length > 1) zeker = true;
            // "bureaublad in de map Foto" is reversed to "Foto", "bureaublad", so the desktop
            // becomes the base and Foto the subfolder.
            if (plekdelen.Length > 1 && BekendePlek(plekdelen[0].Trim()) != null && BekendePlek(plekdelen[plekdelen.Length - 1].Trim()) == null) Array.Reverse(plekdelen);
            string onderin = plekdelen[plekdelen.Length - 1].Trim();
            var achteraf = new List<string>();
            // The other parts are appended nearest-first: "A in B in C" gives base C, then C\B,
            // then C\B\A.
            for (int i = plekdelen.Length - 2; i >= 0; i--) achteraf.Add(plekdelen[i].Trim().Trim('"', '“', '”'));

            string basis = null;   // waar de plek begint, als die met de computer te vinden is
            if (onderin.Equals("@hier", StringComparison.OrdinalIgnoreCase))
            {
                basis = VerkennerMap();
                if (basis == null) { plek.Fout = "Ik zie geen map open staan in de verkenner. Open de map in de verkenner (dat mag ook op een netwerkschijf of NAS), en zeg het dan nog eens. Of zeg de plek, bijvoorbeeld: in documenten, of in D:\\Werk."; return plek; }
                // With "@hier" the Explorer folder is the whole base; an empty onderin skips the
                // drive patterns.
                onderin = "";
            }

            // Alleen een schijfletter: D wordt D:
            Match schijfletter = Regex.Match(onderin, "^([a-zA-Z])$");
            // A lone letter such as "d" becomes "d:" and is then handled as a drive path.
            if (schijfletter.Success) onderin = schijfletter.Groups[1].Value + ":";

            // Schijven: D:\Werk, schijf D\Werk, D-schijf
            Match metSchijf = Regex.Match(onderin, "^([a-zA-Z]):(.*)$");
            Match metSchijfWoord = Regex.Match(onderin, "^(?:schijf\\s+([a-zA-Z])|([a-zA-Z])\\s*-?\\s*schijf)(?:[\\\\/](.*))?$", RegexOptions.IgnoreCase);

            if (basis == null)
            {
                if (metSchijf.Success)
                {
                    // Example: "d:/Werk/2024" gives "D:\Werk\2024".
                    basis = metSchijf.Groups[1].Value.ToUpperInvariant() + ":\\" + metSchijf.Groups[2].Value.TrimStart('\\', '/').Replace('/', '\\');
                }
                else if (metSchijfWoord.Success)
                {
                    string letter = (metSchijfWoord.Groups[1].Success ? metSchijfWoord.Groups[1].Value : metSchijfWoord.Groups[2].Value).ToUpperInvariant();
                    // "schijf d\Werk" or "d-schijf" gives a path on drive D.
                    basis = letter + ":\\" + metSchijfWoord.Groups[3].Value.Replace('/', '\\');
                }
                else if (Regex.IsMatch(onderin, "\\busb\\b|usb-?stick|\\bstick\\b", RegexOptions.IgnoreCase))
                {
                    var stikken = new List<string>();
                    foreach (DriveInfo schijf in DriveInfo.GetDrives())
                    {
                        try { if (schijf.DriveType == DriveType.Removable && schijf.IsReady) stikken.Add(schijf.RootDirectory.FullName); }
                        catch { }
                    }
                    if (stikken.Count == 0) { plek.Fout = "Ik zie geen USB-stick. Zit hij goed in de computer?"; return plek; }
                    // More than one ready removable drive becomes a choice, with the chain's
                    // subfolders appended to each.
                    if (stikken.Count > 1) { plek.Keuzes = stikken; return AanvullenKeuzes(plek, achteraf); }
                    basis = stikken[0];
                }
                else
                {
                    string[] padDelen = onderin.Split('\\', '/');
                    string bekend = BekendePlek(padDelen[0]);
                    if (bekend != null)
                    {
                        basis = bekend;
                        // "documenten\Belasting\2024" gives the Documents path with Belasting and
                        // 2024 appended; empty pieces are skipped.
                        for (int i = 1; i < padDelen.Length; i++) if (padDelen[i].Trim().Length > 0) basis = Path.Combine(basis, padDelen[i].Trim());
                    }
                    else
                    {
                        // Een mapnaam: dan even zoeken waar die staat.
                        if (padDelen.Length > 1) zeker = true;   // "map Werk\Belasting" is al duidelijk
                        var gevonden = new List<string>();
                        if (hoofdMap != null && plekdelen.Length == 1 && padDelen.Length == 1) gevonden = ZoekMap(hoofdMap.Trim(), zeker);
                        if (gevonden.Count == 0) gevonden = ZoekMap(padDelen[0].Trim(), zeker);
                        if (gevonden.Count == 0 && !zeker && hoofdMap != null && plekdelen.Length == 1 && padDelen.Length == 1) gevonden = ZoekMap(hoofdMap.Trim(), true, 15000);   // ook op de schijven
                        if (gevonden.Count == 0 && !zeker) gevonden = ZoekMap(padDelen[0].Trim(), true, 15000);   // ook op de schijven
                        Match metVanMap = Regex.Match(padDelen[0].Trim(), "^(.+?)\\s+van\\s+(?:de\\s+(?:sub)?map\\s+)?(.+)$", RegexOptions.IgnoreCase);
                        if (gevonden.Count == 0 && metVanMap.Success && plekdelen.Length == 1 && padDelen.Length == 1)
                        {
                            // "Foto van Werk" is retried as "Foto in de map Werk"; the result is
                            // used only when it is not an error.
                            Plek zo = ZoekPlek(metVanMap.Groups[1].Value + " in de map " + metVanMap.Groups[2].Value, true);
                            if (zo != null && zo.Fout == null) return zo;
                        }
                        if (gevonden.Count == 0)
                        {
                            // Not sure and nothing found returns null, so MappenMaken treats the
                            // text as part of a name rather than a place.
                            if (!zeker) return null;
                            plek.Fout = "Ik kan de map " + padDelen[0].Trim() + " nergens vinden. Zeg de hele plek, bijvoorbeeld: in documenten\\" + padDelen[0].Trim() + ". Of in D:\\Werk\\" + padDelen[0].Trim() + ".";
                            return plek;
                        }
                        var achteraf2 = new List<string>();
                        for (int i = 1; i < padDelen.Length; i++) if (padDelen[i].Trim().Length > 0) achteraf2.Add(padDelen[i].Trim());
                        if (gevonden.Count > 1)
                        {
                            plek.Keuzes = new List<string>();
                            // For "Werk\2024" with several Werk folders, each candidate gets \2024
                            // appended.
                            foreach (string g in gevonden) { plek.Keuzes.Add(achteraf2.Count > 0 ? Path.Combine(g, string.Join("\\", achteraf2.ToArray())) : g); }
                            return AanvullenKeuzes(plek, achteraf);
                        }
                        basis = gevonden[0];
                        foreach (string d in achteraf2) basis = Path.Combine(basis, d);
                    }
                }
            }

            // De mappen uit "in de map ..." er nog achter zetten.
            foreach (string erbij in achteraf)
            {
                string fout = NaamFout(erbij);
                if (fout != null) { plek.Fout = fout; return plek; }
                basis = Path.Combine(basis, erbij);
            }

            string schijfpad = Path.GetPathRoot(basis);
            // A base on a drive that does not exist, such as "Q:\", gives an error instead of a
            // path.
            if (string.IsNullOrEmpty(schijfpad) || !Directory.Exists(schijfpad)) { plek.Fout = "Schijf " + (schijfpad ?? basis).TrimEnd('\\') + " bestaat niet op deze computer."; return plek; }

            plek.Pad = basis;
            return plek;
        }
        /// <summary>
        /// Appends the same chain subfolders to every candidate, changing the list in place.
        /// </summary>
        static Plek AanvullenKeuzes(Plek p, List<string> erbij)
        {
            for (int i = 0; i < p.Keuzes.Count; i++)
                foreach (string d in erbij) p.Keuzes[i] = Path.Combine(p.Keuzes[i], d);
            return p;
        }

        // Mappen waar het zoeken overheen slaat
        static readonly string[] OverslaanMappen = new string[]
        {
            "windows", "program files", "program files (x86)", "programdata", "appdata",
            "$recycle.bin", "system volume information", "node_modules"
        };
    }
}
