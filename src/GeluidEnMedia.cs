/*
 * Registers the sound and media commands with Functies and holds their handlers. Each command
 * either opens a Windows settings page, presses a media key, or runs its own handler, and the work
 * itself waits in the Antwoord's Doe delegate, so nothing changes at registration. Volume changes
 * go through EerstVragen, so the plan is shown before Doe acts. G12 is the only entry here with
 * its own recognizer; at priority 9 it is tried before any word-matched command, and it also
 * catches the reply while Geluidsapparaten waits for a number.
 */
using System.Media;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    static class GeluidEnMedia
    {
        /// <summary>
        /// Must equal an entry in Functies.Groepen, otherwise help neither counts nor lists these
        /// commands.
        /// </summary>
        const string Groep = "Geluid en media";

        public static void Registreer()
        {
            // Geluid itself decides from the question whether to set, raise, lower, mute, unmute
            // or just report the volume.
            Functies.Voeg("G01", Groep, "Geluid harder, zachter, uit of aan", "geluid harder, geluid zachter, geluid op 50, geluid uit, geluid aan",
                Functies.W("geluid", "volume", "harder", "zachter", "luider", "stiller", "dempen", "mute"),
                Geluid);
            Functies.Scherm("G02", Groep, "Luidspreker of koptelefoon kiezen", "andere luidspreker", "ms-settings:sound",
                "Ik open de geluidsinstellingen. Bovenaan kies je waar het geluid uit moet komen, bijvoorbeeld je luidsprekers of je koptelefoon.",
                "geluidsapparaat", "afspeelapparaat", "andere luidspreker", "geluid via", "geluidskaart", "uitvoerapparaat");
            Functies.Scherm("G03", Groep, "Microfoon kiezen en testen", "microfoon", "ms-settings:sound",
                "Ik open de geluidsinstellingen. Onder Invoer kies je je microfoon, en kun je hem testen.",
                "microfoon");
            // A word with + matches only when every part occurs in the question and scores the
            // summed part lengths, so "muziek+pauze" scores 11 against 5 for "pauze".
            Functies.Voeg("G04", Groep, "Muziek afspelen of pauzeren", "muziek pauze, muziek afspelen",
                Functies.W("pauze", "pauzeer", "afspelen", "muziek+pauze", "muziek+afspel", "muziek+speel", "muziek+verder"),
                v => Media(179, "Ik heb op afspelen of pauze gedrukt."));
            Functies.Voeg("G05", Groep, "Volgend nummer", "volgend nummer", Functies.W("volgend nummer", "volgende nummer", "volgend liedje", "volgende liedje", "nummer overslaan", "overslaan"),
                v => Media(176, "Ik ga naar het volgende nummer."));
            Functies.Voeg("G06", Groep, "Vorig nummer", "vorig nummer", Functies.W("vorig nummer", "vorige nummer", "vorig liedje", "vorige liedje"),
                v => Media(177, "Ik ga naar het vorige nummer."));
            Functies.Voeg("G07", Groep, "Muziek stoppen", "muziek stoppen", Functies.W("muziek+stop", "muziek uit"),
                v => Media(178, "Ik heb de muziek gestopt."));
            Functies.Voeg("G08", Groep, "Geluid testen", "test het geluid", Functies.W("test+geluid", "geluid+test", "testgeluid", "werkt+geluid", "hoor ik geluid"),
                v => Antwoord.Nu(() =>
                {
                    // The chime is best-effort: if it fails, the answer still reports volume and
                    // mute state.
                    try { SystemSounds.Asterisk.Play(); } catch { }
                    int p = Hulpjes.HuidigVolume();
                    // A negative HuidigVolume means the level could not be read, and then the
                    // percentage sentence is left out.
                    string m = p >= 0 ? string.Format(" Het geluid staat op {0} procent.", p) : "";
                    if (Hulpjes.IsGedempt()) m += " Let op: het geluid staat uit. Zeg geluid aan.";
                    return "Ik speel een geluidje af. Hoor je het? Dan werkt je geluid." + m;
                }));
            Functies.Scherm("G09", Groep, "Volume per programma", "volumemixer", "ms-settings:apps-volume",
                "Ik open de volumemixer. Daar zet je het geluid per programma harder of zachter.",
                "volumemixer", "volume per programma", "mixer");
            Functies.Voeg("G10", Groep, "Geluidjes van Windows", "systeemgeluiden", Functies.W("systeemgeluid", "windows geluiden", "geluidjes van windows", "piepjes"),
                v => Antwoord.Nu(() => { Hulpjes.Start("rundll32.exe", "shell32.dll,Control_RunDLL mmsys.cpl,,2");
                    return "Ik open de geluidjes van Windows. Daar kun je ze veranderen, of kiezen voor Geen geluiden."; }));
            Functies.Scherm("G11", Groep, "Mono-geluid", "mono geluid", "ms-settings:easeofaccess-audio",
                "Ik open de geluidsinstellingen voor toegankelijkheid. Daar zet je mono-geluid aan. Dan hoor je alles in allebei je oren.",
                "mono", "mono+geluid", "mono audio");
            // Geluid wisselen: laptop, koptelefoon en beamer kunnen
            // zomaar verschillende geluidsapparaten zijn.
            Functies.Speciaal("G12", Groep, "Geluid wisselen naar koptelefoon of luidsprekers",
                "geluid naar koptelefoon", 9,
                delegate(Vraag v) { return Geluidsapparaten.WachtOpNummer(v) ||
                    (v.Bevat("geluid", "audio", "muziek") && Regex.IsMatch(v.T, @"\b(?:naar|via|op de|uit de|uit mijn|op mijn)\b")
                        && v.Bevat("koptelefoon", "hoofdtelefoon", "headset", "oortjes", "luidspreker", "speaker", "boxen", "tv", "hdmi",
                            "beeldscherm", "monitor", "ander apparaat", "andere uitgang")); },
                Geluidsapparaten.Wissel);
            // The method is passed as the delegate, so the list is built only when Doe runs.
            Functies.Voeg("G13", Groep, "Welke geluidsapparaten heb ik", "welke geluidsapparaten heb ik",
                Functies.W("welke geluidsapparaten", "geluidsapparaten", "waar komt het geluid uit",
                    "welke luidsprekers", "geluid wisselen", "geluid+wissel"),
                v => Antwoord.Nu(Geluidsapparaten.LijstTekst));
        }

        /// <summary>
        /// The key is pressed only when the caller runs Doe, not when the answer is created.
        /// </summary>
        static Antwoord Media(byte toets, string tekst)
        {
            return Antwoord.Nu(() => { Hulpjes.MediaToets(toets); return tekst; });
        }

        static Antwoord Geluid(Vraag v)
        {
            // A negative volume means it can't be controlled here, so the sound settings open
            // instead.
            int huidig = Hulpjes.HuidigVolume();
            if (huidig < 0)
                return Functies.OpenScherm("ms-settings:sound", "Het lukt me niet om het geluid zelf te regelen. Ik open de geluidsinstellingen voor je.");
            // minder is checked first and meer only when minder is false, so a question with both
            // counts as softer.
            bool minder = v.Bevat("zachter", "stiller", "lager", "omlaag", "minder", "te hard", "te luid", "te veel geluid");
            bool meer = !minder && v.Bevat("harder", "luider", "hoger", "omhoog", "meer", "te zacht", "te stil", "hoor niks", "hoor niets", "hoor het niet");
            if (v.Getal >= 0 || minder || meer)
            {
                // With op or naar the number is an absolute target; otherwise a direction word
                // turns the number into a step.
                bool relatief = (minder || meer) && !v.Woord("op") && !v.Woord("naar");
                int stap = v.Getal >= 0 && relatief ? v.Getal : 10;
                // At volume 40: "geluid 20 harder" steps to 60, "geluid harder naar 80" targets
                // 80, "geluid op 150" clamps to 100, and "geluid zachter" alone drops the default
                // 10 to 30.
                int doel = (v.Getal >= 0 && !relatief) ? v.Getal : (minder ? huidig - stap : huidig + stap);
                if (doel < 0) doel = 0; if (doel > 100) doel = 100;
                int d = doel;
                // ZetVolume runs only in Doe, after the planned change was shown; a false result
                // becomes a failure sentence.
                return Antwoord.EerstVragen(string.Format("Ik zet het geluid van {0} naar {1} procent.", huidig, d),
                    () => Hulpjes.ZetVolume(d) ? string.Format("Het geluid staat nu op {0} procent.", d) : "Het lukte niet om het geluid te veranderen.");
            }
            // Any number or direction word above takes precedence over on and off, and on is
            // tested before off.
            if (v.Aan || v.Bevat("unmute"))
                return Antwoord.EerstVragen("Ik zet het geluid weer aan.", () => Hulpjes.ZetDempen(false) ? "Het geluid staat weer aan." : "Het lukte niet om het geluid aan te zetten.");
            if (v.Uit || v.Bevat("dempen", "mute", "stil"))
                return Antwoord.EerstVragen("Ik zet het geluid uit.", () => Hulpjes.ZetDempen(true) ? "Het geluid staat nu uit. Zeg geluid aan om het weer aan te zetten." : "Het lukte niet om het geluid uit te zetten.");
            // With no number, direction or on/off word, only the current level is reported, plus a
            // note when muted.
            string extra = Hulpjes.IsGedempt() ? " Het geluid staat wel uit." : "";
            return Antwoord.Info(string.Format("Het geluid staat op {0} procent.{1}", huidig, extra));
        }
    }
}
