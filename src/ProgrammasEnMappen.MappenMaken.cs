/*
 * Turns a free-form Dutch request into folder names and a target place, and keeps the
 * multi-message conversation that can follow. MaakZin rewrites many phrasings into one canonical
 * "maak ... map NAMES in PLACE" sentence, and MapTreffer checks that form. MappenMaken then
 * separates nesting, counts, number ranges, week folders and lists, validates every part with
 * NaamFout and resolves the place through ZoekPlek. When the place is missing or ambiguous, the
 * static fields wachtendeMappen, keuzeMappen and keuzePlekken hold the pending folders until the
 * next message supplies a place or a number; PlekGevonden and Voorstel then produce the
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// Mappen maken waar je wilt, ook in de map die open staat in de verkenner.
    /// Herkent wat mensen zeggen, bijvoorbeeld: mapje aanmaken in D:\Werk, of maak hier drie nieuwe mappen.
    /// </summary>
    static partial class ProgrammasEnMappen
    {
        /// <summary>
        /// Runs the same normalization as MappenMaken on the raw text; the predicate in Registreer
        /// uses this to decide whether a message belongs to the folder function.
        /// </summary>
        static Match MapTreffer(Vraag v)
        {
            return MapTreffer(MaakZin(v.Ruw));
        }

        static Match MapTreffer(string zin)
        {
            // Group 1 collects the words before the folder word: numbers, articles, "nieuw(e)", or
            // "in/op" with a known place word. Group 2 is everything after the folder word,
            // meaning the names and possibly a place. The folder word sits between the two groups,
            // which MappenMaken reads to tell singular from plural.
            return Regex.Match(zin, "^\\s*(?:maak|creeer|creëer)\\s+((?:(?:\\d+|de|een|nieuwe?|(?:in|op)\\s+(?:de\\s+map\\s+|het\\s+|mijn\\s+|de\\s+)?" + PlekWoordenVrij + ")\\s+)*)(?:map|mappen|mapje|mapjes|submap|submappen)\\b\\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>Maakt van wat de gebruiker zegt een zin die begint met "maak ... map".</summary>
        static string MaakZin(string ruw)
        {
            // Null becomes empty. Then trailing whitespace and punctuation, a trailing politeness
            // word and a leading request phrase are stripped, so "Kun je even een map Foto maken?"
            // becomes "een map Foto maken".
            string zin = (ruw ?? "").Trim();
            zin = Regex.Replace(zin, "[\\s.?!]+$", "");
            zin = Regex.Replace(zin, "\\s+(?:alsjeblieft|alstublieft|graag|even|voor\\s+mij)$", "", RegexOptions.IgnoreCase);
            zin = Regex.Replace(zin, "^(?:maatje\\s*,?\\s*)?(?:(?:kun|kan|kunt|wil|zou|wilt)\\s+(?:je|jij|u)\\s+|ik\\s+wil\\s+|ik\\s+zou\\s+(?:graag\\s+)?|graag\\s+)(?:(?:even|eens|graag|alsjeblieft|alstublieft|voor\\s+mij|mij)\\s+)*", "", RegexOptions.IgnoreCase);
            // Without a folder word this is not a folder request; the stripped sentence is
            // returned without further rewriting.
            if (!Regex.IsMatch(zin, "\\b(?:sub)?(?:map|mappen|mapje|mapjes)\\b", RegexOptions.IgnoreCase)) return zin;

            // "een map, in documenten": de komma voor de plek weg
            zin = Regex.Replace(zin, "\\s*,\\s*(?=(?:in|op)\\s)", " ", RegexOptions.IgnoreCase);

            // "drie mappen" wordt "3 mappen"
            string[] getallen = { "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen", "tien", "elf", "twaalf" };
            // Index i stands for the number i + 2, because the list starts at "twee": "drie
            // mappen" becomes "3 mappen". Only a number word directly before "mappen" or "mapjes"
            // is replaced.
            for (int i = 0; i < getallen.Length; i++)
                zin = Regex.Replace(zin, "\\b" + getallen[i] + "(?=\\s+(?:nieuwe\\s+)?(?:mappen|mapjes)\\b)", (i + 2).ToString(), RegexOptions.IgnoreCase);

            // "hier" of "in deze map": de map die open staat in de verkenner
            string hierPatroon = "\\s*\\b(?:hier|in\\s+deze\\s+map|in\\s+de\\s+huidige\\s+map|in\\s+de\\s+map\\s+waar\\s+ik\\s+(?:nu\\s+)?(?:ben|zit)|in\\s+de\\s+geopende\\s+map|in\\s+de\\s+open\\s+map)\\b";
            bool hier = Regex.IsMatch(zin, hierPatroon, RegexOptions.IgnoreCase);
            if (hier) zin = Regex.Replace(zin, hierPatroon, "", RegexOptions.IgnoreCase).Trim();

            // A sentence that does not start with a make verb is rewritten. "zet/plaats een map"
            // becomes "maak een map"; a "maken/aanmaken" later in the sentence is removed and
            // "maak" is put in front; "een nieuwe map ..." gets "maak" prepended. Anything else
            // returns the raw input unchanged.
            if (!Regex.IsMatch(zin, "^(?:maak|creeer|creëer)\\b", RegexOptions.IgnoreCase))
            {
                Match maken = Regex.Match(zin, "\\s+(?:maken|aanmaken|creëren|creeren)\\b", RegexOptions.IgnoreCase);
                Match zet = Regex.Match(zin, "^(?:zet|plaats)\\s+(?=(?:(?:een|nieuwe?|\\d+)\\s+)+(?:map|mappen|mapje|mapjes)\\b)", RegexOptions.IgnoreCase);
                if (zet.Success) zin = "maak " + zin.Substring(zet.Length);
                else if (maken.Success) zin = "maak " + (zin.Substring(0, maken.Index) + zin.Substring(maken.Index + maken.Length)).Trim();
                else if (Regex.IsMatch(zin, "^(?:(?:een|de)\\s+)?nieuwe?\\s+(?:map|mappen|mapje|mapjes)\\b", RegexOptions.IgnoreCase)) zin = "maak " + zin;
                else return ruw;
            }

            // "een map in documenten die Belasting heet": de naam komt voor de plek
            Match naamAchter = Regex.Match(zin, "^(.*?\\b(?:map|mappen|mapje|mapjes))\\s+((?:in|op)\\s+.+?)\\s+(?:(?:die|dat)\\s+(.+?)\\s+(?:moet(?:en)?\\s+)?(?:heet|heten)|(?:met\\s+(?:de\\s+)?(?:naam|namen)|genaamd|met\\s+als\\s+naam)\\s+(.+))$", RegexOptions.IgnoreCase);
            // Example: "maak een map in documenten die Belasting heet" gives group 1 "maak een
            // map", group 2 "in documenten" and group 3 "Belasting", so the result is "maak een
            // map Belasting in documenten". With no place in between, "die X heet" is simply
            // reduced to X.
            if (naamAchter.Success)
                zin = naamAchter.Groups[1].Value + " " + (naamAchter.Groups[3].Success ? naamAchter.Groups[3].Value : naamAchter.Groups[4].Value) + " " + naamAchter.Groups[2].Value;
            else
                zin = Regex.Replace(zin, "\\b(?:die|dat)\\s+(.+?)\\s+(?:moet(?:en)?\\s+)?(?:heet|heten)\\b", "$1", RegexOptions.IgnoreCase);

            // "maak in D:\Werk een map Belasting": de plek gaat achteraan
            Match plekVoor = Regex.Match(zin, "^(maak|creeer|creëer)\\s+((?:in|op)\\s+.+)\\s+((?:(?:een|de|nieuwe?|\\d+)\\s+)*)((?:sub)?(?:map|mappen|mapje|mapjes))\\b(.*)$", RegexOptions.IgnoreCase);
            if (plekVoor.Success)
            {
                string plek = plekVoor.Groups[2].Value.Trim();
                string woorden = plekVoor.Groups[3].Value;
                // The greedy group 2 swallows trailing count words. For "maak in D:\Werk een map
                // Belasting", plek is "in D:\Werk een"; this moves "een" back into woorden, so the
                // result becomes "maak een map Belasting in D:\Werk".
                Match losseWoorden = Regex.Match(plek, "^(.*?)((?:\\s+(?:een|de|nieuwe?|\\d+))+)$", RegexOptions.IgnoreCase);
                if (losseWoorden.Success)
                {
                    plek = losseWoorden.Groups[1].Value;
                    woorden = losseWoorden.Groups[2].Value.Trim() + " " + woorden;
                }
                // A bare known place word ("maak op het bureaublad een map X") is left in front,
                // because MapTreffer's group 1 already accepts it there. Only other places are
                // moved behind the names.
                if (!Regex.IsMatch(plek, "^(?:in|op)\\s+(?:de\\s+map\\s+|het\\s+|mijn\\s+|de\\s+)?" + PlekWoordenVrij + "$", RegexOptions.IgnoreCase))
                    zin = plekVoor.Groups[1].Value + " " + woorden.Trim() + (woorden.Trim().Length > 0 ? " " : "") + plekVoor.Groups[4].Value + plekVoor.Groups[5].Value + " " + plek;
            }

            if (hier) zin += " in @hier";
            return zin;
        }

        /// <summary>Maakt de map of mappen die je vraagt: het bureaublad, documenten, een schijf, of ergens anders.</summary>
        static Antwoord MappenMaken(Vraag v)
        {
            string zin = MaakZin(v.Ruw);
            Match map = MapTreffer(zin);

            // Een nummer: de plek die de gebruiker kiest uit de lijst
            if (!map.Success && WachtOpKeuze(v))
            {
                // This is not a folder sentence, and a numbered choice is pending, so the message
                // is a number picking one of keuzePlekken (counting from 1).
                int keuze = v.Getal;
                if (keuze < 1 || keuze > keuzePlekken.Count)
                {
                    Functies.Wacht("mappen", () => { wachtendeMappen = null; keuzeMappen = null; keuzePlekken = null; });
                    return Antwoord.Info("Typ een nummer van 1 tot en met " + keuzePlekken.Count + ".");
                }
                List<string> doe = keuzeMappen;
                string gekozen = keuzePlekken[keuze - 1];
                // The choice fields are cleared before Voorstel, so a later number cannot reuse
                // this choice.
                keuzeMappen = null;
                keuzePlekken = null;
                return Voorstel(doe, gekozen);
            }

            // Die eerst naar een plek vroeg, hoort een plek te krijgen
            if (!map.Success)
            {
                List<string> wachtend = wachtendeMappen;
                // Cleared before any check, so an answer that is not a usable place ends the wait
                // instead of being tried again.
                wachtendeMappen = null;
                string plekZin = PlekAntwoord(v);
                if (wachtend == null || plekZin == null) return null;
                // A "map" word or a path character (backslash, slash, colon) marks the answer as
                // surely a folder. ZoekPlek then searches everywhere and reports an error instead
                // of returning null.
                bool zeker = Regex.IsMatch(v.Ruw, "\\bmap\\b|[\\\\/:]", RegexOptions.IgnoreCase);
                Plek gevondenPlek = ZoekPlek(plekZin, zeker);
                if (gevondenPlek == null) return null;
                return PlekGevonden(wachtend, gevondenPlek);
            }

            // A new folder request drops any question that is still pending.
            wachtendeMappen = null;
            keuzeMappen = null;
            keuzePlekken = null;

            // Wat er voor "map" staat, en wat erna komt
            string voorMap = map.Groups[1].Value;
            string naamTekst = map.Groups[2].Value.Trim();

            // Direct voor "map": zit hier een aantal bij, zoals "twee mappen"
            int aantal = 0;
            int getal;
            var metGetal = Regex.Match(voorMap, "\\d+");
            // The first number before the folder word is the count: "3 mappen" gives 3.
            if (metGetal.Success && int.TryParse(metGetal.Value, out getal)) aantal = getal;

            // Tussen het aantal en de naam: "mappen" of "map"
            string tussendoor = zin.Substring(map.Groups[1].Index + map.Groups[1].Length, map.Groups[2].Index - (map.Groups[1].Index + map.Groups[1].Length)).Trim().ToLowerInvariant();
            bool meerdereMappen = tussendoor == "mappen" || tussendoor == "mapjes" || tussendoor == "submappen";

            // De plek: iets van "in/op ..." dat geen onderdeel van de namen lijkt
            Plek plek = null;
            // A known place inside group 1, such as "op het bureaublad", takes precedence.
            // PlekWoorden captures the place word as Groups[1].
            Match plekMatch = Regex.Match(voorMap, "(?:in|op)\\s+(?:de\\s+map\\s+|het\\s+|mijn\\s+|de\\s+)?" + PlekWoorden, RegexOptions.IgnoreCase);
            if (plekMatch.Success)
            {
                plek = ZoekPlek(plekMatch.Groups[1].Value, true);
            }
            else
            {
                // Quoted names are overwritten with underscores of the same length. An "in" inside
                // quotes is then never taken as a place, while indexes still line up with
                // naamTekst.
                string veilig = Regex.Replace(naamTekst, "\"[^\"]*\"|“[^”]*”", m => new string('_', m.Length));
                // Every " in " or " op " followed by text is a candidate place; candidates are
                // tried from left to right.
                MatchCollection kandidaten = Regex.Matches(veilig, "\\s(?:in|op)\\s+(de\\s+map\\s+|het\\s+|mijn\\s+|de\\s+)?(?=\\S)", RegexOptions.IgnoreCase);
                for (int k = 0; k < kandidaten.Count; k++)
                {
                    Match kandidaat = kandidaten[k];
                    // "op de usb-stick": "de" hoort bij de plek
                    bool plekMetDe = kandidaat.Groups[1].Success && Regex.IsMatch(kandidaat.Groups[1].Value, "^de\\s+$", RegexOptions.IgnoreCase);
                    // When the article is "de", the rest starts at "de", so "de usb-stick" reaches
                    // ZoekPlek whole; otherwise the rest starts after the matched prefix.
                    string rest = naamTekst.Substring(plekMetDe ? kandidaat.Groups[1].Index : kandidaat.Index + kandidaat.Length);
                    // "in de map Belasting": dan is het zeker een map
                    bool plekMetDeMap = kandidaat.Groups[1].Success && kandidaat.Groups[1].Value.Trim().ToLowerInvariant().StartsWith("de map");
                    Plek plekHier = ZoekPlek(rest, plekMetDeMap);
                    if (plekHier == null) continue;
                    bool laatste = k == kandidaten.Count - 1;
                    bool metMapDe = Regex.IsMatch(rest, "\\bde\\s+map\\b", RegexOptions.IgnoreCase) || plekMetDeMap;
                    // A candidate is accepted when it is the last one, mentions "de map", has no
                    // Pad (a choice or an error), or names an existing directory. Otherwise the
                    // next candidate is tried, so an "in" inside a name can stay part of that
                    // name.
                    if (laatste || metMapDe || plekHier.Pad == null || Directory.Exists(plekHier.Pad))
                    {
                        plek = plekHier;
                        // Everything from the accepted " in/op" onward is removed from the names.
                        naamTekst = naamTekst.Substring(0, kandidaat.Index);
                        break;
                    }
                }
            }
            // "maak een map X aan": het woord "aan" hoort niet bij de naam
            naamTekst = Regex.Replace(naamTekst, "\\s+aan\\s*[.!]?\\s*$", "", RegexOptions.IgnoreCase).Trim().TrimEnd('.', '!').Trim();
            // A Plek with none of Pad, Keuzes or Fout set counts as no place, so the user is asked
            // where the folders should go.
            if (plek != null && plek.Pad == null && plek.Keuzes == null && plek.Fout == null) plek = null;   // niets daarvan: zoeken als naam

            // De namen opdelen: mappen in elkaar.
            var delen = new List<string>();
            // Backslash, slash and "(met/en) daarin" separate nesting levels. "Werk\2024 met
            // daarin Jan" gives the parents Werk and 2024 and the last part Jan.
            foreach (string deel in Regex.Split(naamTekst, "\\s*(?:\\\\|/|\\bmet daarin\\b|\\ben daarin\\b|\\bmet daar in\\b|\\bdaarin\\b)\\s*", RegexOptions.IgnoreCase))
            {
                string deeltje = SchoonNaam(deel);
                if (deeltje.Length > 0) delen.Add(deeltje);
            }
            string laatst = delen.Count > 0 ? delen[delen.Count - 1] : "";
            if (delen.Count > 0) delen.RemoveAt(delen.Count - 1);
            // Example: "Aflevering 1 tot en met 10" gives prefix "Aflevering", 1 and 10. The
            // prefix may repeat before the second number, as in "Week 1 - Week 5".
            Match reeks = Regex.Match(laatst, "^(.*?)\\s*(\\d+)\\s*(?:tot\\s+en\\s+met|t\\s*/\\s*m|tot|-)\\s*(?:\\1\\s*)?(\\d+)$", RegexOptions.IgnoreCase);
            if (!meerdereMappen && !Regex.IsMatch(laatst, "^week\\b", RegexOptions.IgnoreCase)) reeks = Match.Empty;   // één map: een naam als "1-2" blijft heel

            // Weekmappen: mappen voor even, oneven of alle weken
            var weken = Weekmappen(laatst);
            if (aantal > 0 && SplitsNamen(laatst).Count > 1) aantal = 0;   // een lijst: dan gaat het getal over iets anders
            List<string> opTePakken;
            if (weken != null)
            {
                if (weken.Count == 0) return Antwoord.Info("Welke weken bedoel je? Zeg bijvoorbeeld: maak hier mappen voor de even weken, voor de oneven weken, voor elke week, of voor week 10 tot en met 20.");
                opTePakken = weken;
            }
            else if (aantal > 0)
            {
                string woord = laatst.Length > 0 ? laatst : "Nieuwe map";
                opTePakken = new List<string>();
                for (int i = 1; i <= Math.Min(aantal, 201); i++) opTePakken.Add(woord + " " + i);
            }
            else if (reeks.Success)
            {
                int van, tot;
                // Rejected when a number does not parse, when the end is lower than the start, or
                // when the range spans more than 201 numbers.
                if (!int.TryParse(reeks.Groups[2].Value, out van) || !int.TryParse(reeks.Groups[3].Value, out tot) || tot < van || tot - van > 200)
                    return Antwoord.Info("Die nummers snap ik niet. Typ bijvoorbeeld: maak mappen Aflevering 1 tot en met 10 op het bureaublad.");
                string tekst = reeks.Groups[1].Value.Trim();
                opTePakken = new List<string>();
                // Without a prefix the folder names are just the numbers.
                for (int i = van; i <= tot; i++) opTePakken.Add(tekst.Length > 0 ? tekst + " " + i : "" + i);
            }
            else
            {
                opTePakken = SplitsNamen(laatst);
            }

            if (opTePakken.Count == 0) return Antwoord.Info("Hoe moet de map heten? Typ bijvoorbeeld: maak map Vakantie op het bureaublad. Of: maak mappen Rock, Pop en Jazz in documenten.");
            if (opTePakken.Count > 200) return Antwoord.Info("Dat zijn er wel heel veel. Ik maak maximaal 200 mappen tegelijk.");

            // Parents and new names are all checked, so one bad part stops the whole request
            // before anything is asked or made.
            var alle = new List<string>(delen);
            alle.AddRange(opTePakken);
            foreach (string onderdeel in alle)
            {
                string onderdeelFout = NaamFout(onderdeel);
                if (onderdeelFout != null) return Antwoord.Info(onderdeelFout);
            }

            string bovenin = string.Join("\\", delen.ToArray());
            var teMaken = new List<string>();
            // Example: parents Werk and 2024 with names A and B give "Werk\2024\A" and
            // "Werk\2024\B".
            foreach (string m in opTePakken) teMaken.Add(bovenin.Length > 0 ? bovenin + "\\" + m : m);

            // De plek nog niet bekend: dat eerst aan de gebruiker vragen.
            if (plek == null)
            {
                // The folders wait here. The predicate in Registreer routes the next message back
                // to this method when PlekAntwoord recognizes it as a place.
                wachtendeMappen = teMaken;
                Functies.Wacht("mappen", () => { wachtendeMappen = null; keuzeMappen = null; keuzePlekken = null; });
                // "hier" is offered only when an Explorer folder is open.
                string hier = VerkennerMap();
                return Antwoord.Info("Waar moeten de mappen komen? Typ bijvoorbeeld: op het bureaublad, in documenten, in de map Belasting, op de usb-stick, of een plek zoals D:\\Werk." + (hier != null ? " Of zeg hier, voor de map " + MooiPad(hier) + " waar je net was." : ""));
            }

            return PlekGevonden(teMaken, plek);
        }
    }
}
