/*
 * Registers this group's commands with Functies: opening five programs and four user folders,
 * showing the desktop, listing open programs, three Settings pages, and making folders. It also
 * holds the shared state for the folder conversation: three static lists that MappenMaken and
 * PlekGevonden set, and that they and the wait callbacks clear. DownloadsMap asks the shell for
 * the Downloads known folder and falls back to the Downloads subfolder of the profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BeldeRel
{
    // --- Programma's die openen, maar ook: wat er nu open staat --------------

    static partial class ProgrammasEnMappen
    {
        /// <summary>
        /// Group name passed with every registration below.
        /// </summary>
        const string Groep = "Programma's en mappen";

        /// <summary>
        /// Set when folder names were given without a place; the next message that PlekAntwoord
        /// recognizes as a place completes the request.
        /// </summary>
        static List<string> wachtendeMappen;   // mappen die nog op een plek wachten
        /// <summary>
        /// Set together with keuzePlekken when several places matched; a message that is only a
        /// number counts as a choice only while this is not null.
        /// </summary>
        static List<string> keuzeMappen;       // mappen die wachten tot de gebruiker een nummer kiest
        static List<string> keuzePlekken;      // de plekken waaruit gekozen kan worden

        /// <summary>
        /// PlekWoorden captures the place word, which MappenMaken reads as Groups[1].
        /// PlekWoordenVrij is non-capturing, so it can be embedded in other patterns without
        /// shifting their group numbers.
        /// </summary>
        const string PlekWoorden = "(bureaublad|documenten|downloads|muziek|afbeeldingen|foto'?s|video'?s|videos|onedrive)";
        const string PlekWoordenVrij = "(?:bureaublad|documenten|downloads|muziek|afbeeldingen|foto'?s|video'?s|videos|onedrive)";

        /// <summary>
        /// SHGetKnownFolderPath returns 0 on success and allocates the path string, which the
        /// caller must free with CoTaskMemFree.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid map, uint vlaggen, IntPtr gebruiker, out IntPtr pad);

        public static void Registreer()
        {
            // Each program gets a code, a display name, an example phrase, an executable and its
            // trigger words.
            Programma("P01", "Kladblok", "kladblok", "notepad.exe", "kladblok", "notepad");
            Programma("P02", "Rekenmachine", "rekenmachine", "calc.exe", "rekenmachine", "calculator");
            Programma("P03", "Verkenner", "verkenner", "explorer.exe", "verkenner", "bestandsbeheer", "bestanden bekijken");
            Programma("P04", "Taakbeheer", "taakbeheer", "taskmgr.exe", "taakbeheer");
            Programma("P05", "Configuratiescherm", "configuratiescherm", "control.exe", "configuratiescherm");

            // The folder paths are read once at registration and captured by the command's
            // delegate.
            Map("P06", "Documenten", Environment.GetFolderPath(Environment.SpecialFolder.Personal), "documenten");
            Map("P07", "Downloads", DownloadsMap(), "downloads", "downloadmap", "map download");
            Map("P08", "Afbeeldingen", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "afbeeldingen", "foto s", "fotomap");
            Map("P09", "Muziek", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "muziek");

            // The action presses Windows+D through Hulpjes.Toetsen and returns the text telling
            // the user how to restore the windows.
            Functies.Voeg("P10", Groep, "Bureaublad laten zien", "bureaublad", Functies.W("bureaublad"), v =>
                Antwoord.Nu(() => {
                    Hulpjes.Toetsen(91, 68);   // Windows-toets + D: alles wegduwen
                    return "Ik laat het bureaublad zien. Druk nog een keer op Windows-toets en D om alles terug te halen.";
                }));

            Functies.Voeg("P11", Groep, "Welke programma's staan open", "welke programma's staan open", Functies.W(
                "welke programma", "open programma", "open vensters", "wat staat er open", "geopende programma", "welke vensters"),
                v => Antwoord.Nu(OpenProgrammas));

            Functies.Scherm("P12", Groep, "Programma's die vanzelf starten", "opstartprogramma's",
                "ms-settings:startupapps",
                "Ik open de opstartprogramma's. Daar kies je welke programma's vanzelf starten als je de computer aanzet.",
                "opstartprogramma", "automatisch starten", "automatisch opstarten", "bij het opstarten", "start automatisch", "starten automatisch");

            Functies.Scherm("P13", Groep, "Programma verwijderen", "programma verwijderen",
                "ms-settings:appsfeatures",
                "Ik open de lijst met programma's. Daar kun je een programma verwijderen.",
                "app verwijderen", "apps verwijderen", "programma verwijderen", "programma s verwijderen", "deinstalleren", "geinstalleerde");

            Functies.Scherm("P14", Groep, "Standaard-apps kiezen", "standaard apps",
                "ms-settings:defaultapps",
                "Ik open de standaard-apps. Daar kies je met welk programma iets opent, bijvoorbeeld je browser of muziekspeler.",
                "standaard app", "standaardapp", "standaard programma", "standaardprogramma", "standaard browser", "standaardbrowser", "openen met");

            // The predicate claims a message when it is a folder sentence, a number answering a
            // pending choice, or a place while folders are waiting for one.
            Functies.Speciaal("P15", Groep, "Mappen maken", "maak mappen Rock, Pop en Jazz op het bureaublad",
                7, v => MapTreffer(v).Success || WachtOpKeuze(v) || (wachtendeMappen != null && PlekAntwoord(v) != null),
                MappenMaken);
        }

        /// <summary>De echte map Downloads, ook als die verplaatst is.</summary>
        public static string DownloadsMap()
        {
            try
            {
                IntPtr pad;
                // Flags 0 and a null token ask for the current user's folder. The returned string
                // is freed in finally, even when it turns out empty.
                if (SHGetKnownFolderPath(DownloadsId, 0, IntPtr.Zero, out pad) == 0 && pad != IntPtr.Zero)
                {
                    try
                    {
                        string map = Marshal.PtrToStringUni(pad);
                        if (!string.IsNullOrEmpty(map)) return map;
                    }
                    finally { Marshal.FreeCoTaskMem(pad); }
                }
            }
            catch { }
            // Used when the shell call fails or gives nothing: the Downloads subfolder of the user
            // profile.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        /// <summary>Een programma dat je kunt openen.</summary>
        static void Programma(string code, string naam, string voorbeeld, string exe, params string[] woorden)
        {
            // The action starts the executable and reports success or failure depending on
            // Hulpjes.Start's result.
            Functies.Voeg(code, Groep, naam + " openen", voorbeeld, woorden, v =>
                Antwoord.Nu(() => Hulpjes.Start(exe) ? naam + " staat open." : "Het lukte niet om " + naam + " te openen."));
        }

        /// <summary>Een map die je in de verkenner kunt openen.</summary>
        static void Map(string code, string naam, string pad, params string[] woorden)
        {
            // The path is quoted so that a folder path with spaces reaches explorer.exe as one
            // argument.
            Functies.Voeg(code, Groep, "Map " + naam + " openen", naam.ToLowerInvariant(), woorden, v =>
                Antwoord.Nu(() => Hulpjes.Start("explorer.exe", "\"" + pad + "\"") ? "Ik open de map " + naam + "." : "Het lukte niet om de map " + naam + " te openen."));
        }
    }
}
