/*
 * Builds the confirmation text for creating folders under a base path and returns it as
 * Antwoord.Belangrijk, together with a delegate that does the work. The delegate creates each path
 * and sorts the results into made, already existing, failed and access denied. The access-denied
 * paths are retried in one elevated mkdir command, and the outcome is reported in Dutch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        static Antwoord Voorstel(List<string> mappen, string basis)
        {
            string plekTekst = PlekTekst(basis);
            string bovenin = "";
            // The parent prefix is taken from the first entry only. MappenMaken gives every entry
            // the same prefix, so cutting its length plus one backslash leaves the bare names:
            // "Werk\2024\A" gives parent "Werk\2024" and name "A".
            int laatste = mappen[0].LastIndexOf('\\');
            if (laatste >= 0) bovenin = mappen[0].Substring(0, laatste);
            var namen = new List<string>();
            foreach (string m in mappen) namen.Add(bovenin.Length > 0 ? m.Substring(bovenin.Length + 1) : m);
            string dezeNamen = namen.Count == 1 ? "de map " + namen[0] : namen.Count + " mappen: " + Rijtje(namen);
            // Example: "Ik maak in de map Werk, daarin 2024, op het bureaublad, 2 mappen: A en B."
            string antwoord = bovenin.Length > 0
                ? "Ik maak in de map " + bovenin.Replace("\\", ", daarin ") + ", " + plekTekst + ", " + dezeNamen + "."
                : "Ik maak " + plekTekst + " " + dezeNamen + ".";
            if (!Directory.Exists(basis)) antwoord += " De plek " + MooiPad(basis) + " bestaat nog niet, die maak ik er ook bij.";
            var doel = mappen;
            return Antwoord.Belangrijk(antwoord, () =>
            {
                var gemaakt = new List<string>();
                var bestond = new List<string>();
                var mislukt = new List<string>();
                var metBeheer = new List<string>();            // geen toegang: die maak ik met toestemming van Windows
                foreach (string deel in doel)
                {
                    string pad = Path.Combine(basis, deel);
                    string naam = Path.GetFileName(pad);
                    try
                    {
                        // Folders that already exist are left untouched and reported separately.
                        if (Directory.Exists(pad)) bestond.Add(naam);
                        else { Directory.CreateDirectory(pad); gemaakt.Add(naam); }
                    }
                    catch (UnauthorizedAccessException) { metBeheer.Add(pad); }
                    catch { mislukt.Add(naam); }
                }
                // Alle mappen zonder toegang in één keer met mkdir maken:
                // één keer toestemming vragen, niet voor elke map apart.
                bool geweigerd = false;
                if (metBeheer.Count > 0)
                {
                    var opdracht = new StringBuilder();
                    // Paths containing '%' are left out of the command. The others become mkdir
                    // commands joined with " & ", so only one elevation prompt is shown.
                    foreach (string pad in metBeheer) { if (pad.IndexOf('%') >= 0) continue; if (opdracht.Length > 0) opdracht.Append(" & "); opdracht.Append("mkdir \"").Append(pad).Append("\""); }
                    // A command of 7500 characters or more is not run; those paths then end up in
                    // the failed list below.
                    if (opdracht.Length > 0 && opdracht.Length < 7500) geweigerd = Hulpjes.AlsBeheerder(opdracht.ToString()).Geweigerd;
                    // Success is judged only by whether the directory exists now, whatever the
                    // elevated call returned.
                    foreach (string pad in metBeheer)
                    {
                        if (Directory.Exists(pad)) gemaakt.Add(Path.GetFileName(pad));
                        else mislukt.Add(Path.GetFileName(pad));
                    }
                }
                var terug = new StringBuilder();

                // The reply lists only the outcomes that occurred; with no outcomes at all, Trim
                // leaves an empty string.
                if (gemaakt.Count == 1) terug.Append("Klaar! Ik heb de map ").Append(gemaakt[0]).Append(" gemaakt ").Append(plekTekst).Append(".");
                else if (gemaakt.Count > 1) terug.Append("Klaar! Ik heb ").Append(gemaakt.Count).Append(" mappen gemaakt ").Append(plekTekst).Append(": ").Append(Rijtje(gemaakt)).Append(".");
                if (bestond.Count > 0)
                    terug.Append(" ").Append(bestond.Count == 1 ? "De map " + bestond[0] + " bestond al. Die heb ik zo gelaten." : "Deze mappen bestonden al, die heb ik zo gelaten: " + Rijtje(bestond) + ".");
                if (geweigerd) terug.Append(" Voor deze plek was toestemming van Windows nodig, maar die heb je niet gegeven.");
                if (mislukt.Count > 0) terug.Append(" Het lukte niet om deze te maken: ").Append(Rijtje(mislukt)).Append(".");
                return terug.ToString().Trim();
            });
        }
    }
}
