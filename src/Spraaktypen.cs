/*
 * Checks whether Windows voice typing can run and starts it by injecting Windows key + H. Probleem
 * walks the prerequisites in a fixed order (build, Windows-key policy, microphone count,
 * microphone consent, online speech, network) and returns the first user message plus an optional
 * settings URI, while Controle reports every check at once. Registry reads all go through Waarde,
 * which turns missing keys and exceptions into null, so unknown states mostly count as passing.
 * ToetsenLos reports whether held keys would mix with the injected chord, ZetTaal switches the
 * input language to follow Engels.Aan, and DrukWinH sends the chord itself.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BeldeRel
{
    static class Spraaktypen
    {
        // Start spraaktypen van Windows (Windows-toets + H) en controleert wat daarvoor nodig is:
        // de Windows-versie, een microfoon, toegang tot de microfoon, online spraakherkenning,
        // internet, de Windows-toets en de toetsenbordtaal.

        private const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
        /// <summary>
        /// Both flags are OR-ed into Vlaggen; KEYUP turns a press into a release and EXTENDEDKEY
        /// marks extended keys such as the Windows key.
        /// </summary>
        private const uint KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// Builds one keyboard INPUT record; Soort 1 selects the keyboard member of the union, and
        /// Tijd 0 lets Windows stamp the event time itself.
        /// </summary>
        private static Invoer Toets(ushort vk, ushort scan, bool uitgebreid, bool omhoog)
        {
            Invoer k = default(Invoer);
            k.Soort = 1; // INPUT_KEYBOARD
            k.U.Toets.Vk = vk;
            k.U.Toets.Scan = scan;
            // Example: Toets(0x5B, 0x5B, true, true) gives Vlaggen 0x0001 | 0x0002 = 0x0003, an
            // extended key release.
            k.U.Toets.Vlaggen = (uitgebreid ? KEYEVENTF_EXTENDEDKEY : 0) | (omhoog ? KEYEVENTF_KEYUP : 0);
            k.U.Toets.Tijd = 0;
            k.U.Toets.Extra = IntPtr.Zero;
            return k;
        }

        // Geeft true als geen van de bekeken toetsen nog ingedrukt is.
        public static bool ToetsenLos()
        {
            // Windows, Shift, Ctrl, Alt, Enter, F2 en spatie moeten allemaal losgelaten zijn.
            // Anders landt "h" waar de gebruiker zit in plaats van bij Windows-toets + H.
            foreach (int vk in new int[] { 0x71 /*F2*/, 0x10 /*Shift*/, 0x11 /*Ctrl*/,
                    0x12 /*Menu*/, 0x0D /*Enter*/, 0x5B /*LWin*/, 0x5C /*RWin*/, 0x20 /*spatie*/ })
            {
                // Bit 15 van GetAsyncKeyState betekent "nu ingedrukt".
                if ((GetAsyncKeyState(vk) & 0x8000) != 0)
                {
                    // Returns on the first held key, so the remaining keys are not polled.
                    return false;
                }
            }
            return true;
        }

        // Windows-toets + H in een keer via SendInput; lukt dat niet, dan met keybd_event.
        public static void DrukWinH()
        {
            // Order matters: Windows goes down before H and comes up after it, so the system sees
            // H pressed while Windows is held.
            Invoer[] reeks = new Invoer[] {
                Toets(0x5B, 0x5B, true,  false), // Windows omlaag
                Toets(0x48, 0x23, false, false), // H omlaag
                Toets(0x48, 0x23, false, true),  // H omhoog
                Toets(0x5B, 0x5B, true,  true)   // Windows omhoog
            };
            uint verstuurd = 0;
            try
            {
                // The size argument must match the native INPUT size, which is why Invoer carries
                // the mouse variant in its union; a wrong size makes SendInput insert nothing.
                verstuurd = SendInput((uint)reeks.Length, reeks, Marshal.SizeOf(typeof(Invoer)));
            }
            catch { }

            // SendInput returns how many events it inserted; anything short of all four, including
            // zero after a failure or exception, triggers the keybd_event path.
            if (verstuurd != reeks.Length)
            {
                // Oude methode met scancodes
                keybd_event(0x5B, 0x5B, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
                keybd_event(0x48, 0x23, 0, UIntPtr.Zero);
                keybd_event(0x48, 0x23, KEYEVENTF_KEYUP, UIntPtr.Zero);
                keybd_event(0x5B, 0x5B, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, UIntPtr.Zero);
            }
        }

        /// <summary>
        /// Reads CurrentBuild as a string and parses it; a missing key, non-numeric value or any
        /// exception yields 0, which callers treat as unknown.
        /// </summary>
        private static int Build()
        {
            try
            {
                using (RegistryKey sleutel = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    int n;
                    // The as-cast gives null for a non-string value and TryParse then fails, so a
                    // DWORD-typed value also yields 0.
                    if (sleutel != null && int.TryParse(sleutel.GetValue("CurrentBuild") as string, out n)) return n;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Shared registry reader: returns the raw value, or null when the key or value is absent
        /// or opening or reading throws.
        /// </summary>
        private static object Waarde(RegistryKey basis, string pad, string naam)
        {
            try
            {
                using (RegistryKey sleutel = basis.OpenSubKey(pad))
                {
                    return (sleutel == null) ? null : sleutel.GetValue(naam);
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Per-user and machine-wide consent are checked independently; either one set to Deny,
        /// case-insensitively, counts as refused. Missing values are null and compare unequal, so
        /// they count as allowed.
        /// </summary>
        public static bool MicrofoonGeweigerd()
        {
            // Geweigerd als de gebruiker of de computer de microfoon op "Deny" heeft staan.
            string huidig = Waarde(Registry.CurrentUser,
                @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone", "Value") as string;
            string hklm = Waarde(Registry.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone", "Value") as string;
            return string.Equals(huidig, "Deny", StringComparison.OrdinalIgnoreCase)
                || string.Equals(hklm, "Deny", StringComparison.OrdinalIgnoreCase);
        }

        // 1 = online spraakherkenning aan, 0 = uit, -1 = onbekend.
        private static int OnlineSpraak()
        {
            // A REG_DWORD comes back boxed as int, so any other type or a missing value falls
            // through to -1.
            object waarde = Waarde(Registry.CurrentUser,
                @"Software\Microsoft\Speech_OneCore\Settings\OnlineSpeechPrivacy", "HasAccepted");
            // Any integer other than 1, not only 0, is reported as off.
            if (waarde is int) return ((int)waarde == 1) ? 1 : 0;
            return -1; // niet te zien, dan maar niet hard van zeggen
        }

        private static bool WindowsToetsUit()
        {
            // Beleid NoWinKeys = 1 zet de Windows-toets uit.
            object waarde = Waarde(Registry.CurrentUser,
                @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer", "NoWinKeys");
            // Only a DWORD exactly equal to 1 disables the key; absent or differently typed values
            // mean it works. Only the current-user hive is read.
            return (waarde is int) && ((int)waarde == 1);
        }

        // Spraaktypen luistert naar de taal van het toetsenbord; die moet de gekozen taal volgen.
        private static string GewensteTaal
        {
            get
            {
                // The result is compared against two-letter ISO codes, so the switch on Engels.Aan
                // decides both the keyboard language and the Windows 10 check.
                return Engels.Aan ? "en" : "nl";
            }
        }

        public static bool ZetTaal()
        {
            // Zet de toetsenbordtaal op de gewenste taal, als die geïnstalleerd is.
            try
            {
                InputLanguage huidig = InputLanguage.CurrentInputLanguage;
                // If the current input language already matches, nothing is switched and the call
                // reports success.
                if (huidig != null && huidig.Culture.TwoLetterISOLanguageName == GewensteTaal)
                {
                    return true;
                }
                // Takes the first installed layout whose culture has the wanted language,
                // regardless of region, so any English or Dutch variant qualifies.
                foreach (InputLanguage taal in InputLanguage.InstalledInputLanguages)
                {
                    if (taal.Culture.TwoLetterISOLanguageName == GewensteTaal)
                    {
                        InputLanguage.CurrentInputLanguage = taal;
                        return true;
                    }
                }
            }
            catch { }
            // False means no installed layout matches, or listing or setting the language threw.
            return false;
        }

        // Geeft een uitleg voor de gebruiker als spraaktypen niet kan, anders null.
        // instellingen: een ms-settings adres om te openen, of null.
        public static string Probleem(out string instellingen)
        {
            // Set first so every return path leaves the out parameter assigned; only the
            // microphone-count, microphone-access and online-speech cases replace it.
            instellingen = null;

            int build = Build();

            // A build of 0 means unknown and skips both version checks, so an unreadable registry
            // never blocks voice typing. Example: build 19045 passes here but fails the next test
            // when Dutch is wanted.
            if (build > 0 && build < 17134)
            {
                return Engels.T("Deze versie van Windows heeft nog geen spraaktypen. Werk Windows bij, dan kan het wel.",
                                 "This version of Windows doesn't have voice typing yet. Update Windows to use it.");
            }
            // Below 22000 counts as Windows 10; this message is Dutch only because it can only be
            // reached when the wanted language is Dutch.
            if (build > 0 && build < 22000 && GewensteTaal == "nl")
            {
                return "Je hebt Windows 10. Spraaktypen van Windows 10 kent helaas geen Nederlands. Dat kan pas op Windows 11. Je kunt wel gewoon typen.";
            }

            // The first failing check returns, so a user with several problems sees them one at a
            // time.
            if (WindowsToetsUit())
            {
                return Engels.T("De Windows-toets staat uit op deze computer. Daarom kan ik spraaktypen niet starten. Vraag de beheerder om de Windows-toets aan te zetten.",
                                 "The Windows key is turned off on this computer, so I can't start voice typing. Ask the administrator to turn it on.");
            }

            uint apparaten = 0;
            // If the call throws, a count of 1 is assumed, so only a definite zero reports a
            // missing microphone.
            try { apparaten = waveInGetNumDevs(); }
            catch { apparaten = 1; } // kan het niet vertellen, dan niet hard zeggen dat er geen mic is
            if (apparaten == 0u)
            {
                instellingen = "ms-settings:sound";
                return Engels.T("Ik vind geen microfoon. Sluit een microfoon of headset aan, en probeer het dan opnieuw. Ik open de geluidsinstellingen voor je.",
                                 "I can't find a microphone. Connect a microphone or headset, then try again. I'm opening the sound settings.");
            }

            if (MicrofoonGeweigerd())
            {
                instellingen = "ms-settings:privacy-microphone";
                return Engels.T("Windows laat programma's je microfoon niet gebruiken. Ik open het scherm Microfoon. Zet daar Toegang tot microfoon aan, en ook Apps toegang geven tot je microfoon.",
                                 "Windows doesn't let programs use your microphone. I'm opening the Microphone screen. Turn on Microphone access there, and also Let apps access your microphone.");
            }

            // Only a definite 0 stops here; the unknown state -1 lets the check pass.
            if (OnlineSpraak() == 0)
            {
                instellingen = "ms-settings:privacy-speech";
                return Engels.T("Online spraakherkenning staat uit. Spraaktypen heeft dat nodig. Ik open het scherm Spraak. Zet daar Online spraakherkenning aan, en zeg dan opnieuw praten, of druk op F2.",
                                 "Online speech recognition is off. Voice typing needs it. I'm opening the Speech screen. Turn on Online speech recognition there, then press F2 again.");
            }

            bool internet = true;
            // GetIsNetworkAvailable only says some network interface is up, not that the internet
            // is reachable; if it throws, internet stays true.
            try { internet = NetworkInterface.GetIsNetworkAvailable(); } catch { }
            if (!internet)
            {
                return Engels.T("Je hebt geen internet. Spraaktypen van Windows werkt via internet. Zeg wifi instellingen, of typ wat je wilt.",
                                 "You don't have internet. Windows voice typing works over the internet. Say wifi settings, or type what you want.");
            }

            return null;
        }

        // Een overzicht van alle controles, een regel per onderdeel.
        public static string Controle()
        {
            // Unlike Probleem, every check runs and appends one line prefixed with CRLF and a
            // dash, and nothing stops early.
            StringBuilder Tekst = new StringBuilder(Engels.T("Ik heb spraaktypen gecontroleerd:", "I checked voice typing:"));
            int build = Build();
            bool windows11 = build >= 22000;
            // Example: build 19045 gives the Windows 10 line, 22621 the Windows 11 line, 15063 the
            // too-old line, and 0 the unknown line.
            Tekst.Append("\r\n- ").Append(build == 0
                ? Engels.T("Windows-versie: onbekend.", "Windows version: unknown.")
                : windows11
                    ? Engels.T("Je hebt Windows 11. Goed.", "You have Windows 11. Good.")
                    : (build >= 17134
                        ? Engels.T("Je hebt Windows 10. Spraaktypen kent daar geen Nederlands, wel Engels.", "You have Windows 10. Voice typing works in English there.")
                        : Engels.T("Je Windows is te oud voor spraaktypen.", "Your Windows is too old for voice typing.")));

            uint mic = 0;
            // Here an exception leaves mic at 0 and reports not found, whereas Probleem assumes a
            // device in that case.
            try { mic = waveInGetNumDevs(); } catch { }
            Tekst.Append("\r\n- ").Append(mic > 0u
                ? Engels.T("Microfoon: gevonden. Goed.", "Microphone: found. Good.")
                : Engels.T("Microfoon: niet gevonden. Sluit er een aan.", "Microphone: not found. Connect one."));

            Tekst.Append("\r\n- ").Append(MicrofoonGeweigerd()
                ? Engels.T("Toegang tot de microfoon: staat uit. Zeg microfoon privacy, of zet het aan in Instellingen, Privacy, Microfoon.", "Microphone access: off. Turn it on in Settings, Privacy, Microphone.")
                : Engels.T("Toegang tot de microfoon: staat aan. Goed.", "Microphone access: on. Good."));

            int online = OnlineSpraak();
            // Unlike Probleem, the unknown state -1 gets its own line instead of passing silently.
            Tekst.Append("\r\n- ").Append(online == 1
                ? Engels.T("Online spraakherkenning: staat aan. Goed.", "Online speech recognition: on. Good.")
                : (online == 0
                    ? Engels.T("Online spraakherkenning: staat uit. Die is nodig. Zet hem aan in Instellingen, Privacy, Spraak.", "Online speech recognition: off. It's needed. Turn it on in Settings, Privacy, Speech.")
                    : Engels.T("Online spraakherkenning: ik kan niet zien of die aan staat. Kijk in Instellingen, Privacy, Spraak.", "Online speech recognition: I can't tell if it's on. Check Settings, Privacy, Speech.")));

            bool internet = true;
            try { internet = NetworkInterface.GetIsNetworkAvailable(); } catch { }
            Tekst.Append("\r\n- ").Append(internet
                ? Engels.T("Internet: er is verbinding. Goed.", "Internet: connected. Good.")
                : Engels.T("Internet: geen verbinding. Spraaktypen heeft internet nodig.", "Internet: not connected. Voice typing needs the internet."));

            // Only reports whether the wanted language is installed; unlike ZetTaal it does not
            // switch to it, and an exception while listing counts as absent.
            bool taalAanwezig = false;
            try
            {
                foreach (InputLanguage taal in InputLanguage.InstalledInputLanguages)
                {
                    if (taal.Culture.TwoLetterISOLanguageName == GewensteTaal) taalAanwezig = true;
                }
            }
            catch { }
            Tekst.Append("\r\n- ").Append(taalAanwezig
                ? Engels.T("Nederlandse toetsenbordtaal: aanwezig. Maatje zet hem zelf aan als je gaat praten. Goed.", "English keyboard language: installed. Maatje switches to it when you speak. Good.")
                : Engels.T("Nederlandse toetsenbordtaal: niet gevonden. Spraaktypen luistert dan naar een andere taal. Voeg Nederlands toe in Instellingen, Tijd en taal, Taal en regio.", "English keyboard language: not found. Voice typing will listen for another language. Add English in Settings, Time and language, Language and region."));

            Tekst.Append("\r\n- ").Append(WindowsToetsUit()
                ? Engels.T("Windows-toets: staat uit. Daardoor werkt Windows-toets + H niet.", "Windows key: turned off, so Windows key + H doesn't work.")
                : Engels.T("Windows-toets: werkt. Goed.", "Windows key: works. Good."));

            return Tekst.ToString();
        }

        // INPUT-structuur voor SendInput; de unie moet ook de muisvariant bevatten zodat de
        // grootte klopt.
        struct Invoer
        {
            /// <summary>
            /// Soort selects which union member Windows reads; only the keyboard value 1 is set in
            /// this class.
            /// </summary>
            public uint Soort;
            public InvoerUnie U;
        }

        /// <summary>
        /// Explicit layout puts both members at offset 0; the mouse member is the larger one, so
        /// the union takes its size and Marshal.SizeOf(Invoer) matches the native INPUT.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct InvoerUnie
        {
            [FieldOffset(0)] public MuisInvoer Muis;
            [FieldOffset(0)] public ToetsInvoer Toets;
        }

        struct MuisInvoer
        {
            public int Dx;
            public int Dy;
            public uint Data;
            public uint Vlaggen;
            public uint Tijd;
            public IntPtr Extra;
        }

        struct ToetsInvoer
        {
            /// <summary>
            /// Field order and types follow the native keyboard-input layout; reordering them
            /// changes the marshalled struct SendInput receives.
            /// </summary>
            public ushort Vk;
            public ushort Scan;
            public uint Vlaggen;
            public uint Tijd;
            public IntPtr Extra;
        }

        [DllImport("winmm.dll")]
        static extern uint waveInGetNumDevs();

        [DllImport("user32.dll")]
        static extern short GetAsyncKeyState(int toets);

        /// <summary>
        /// SetLastError keeps the Win32 error from a failed SendInput available through
        /// Marshal.GetLastWin32Error, though this class does not read it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern uint SendInput(uint aantal, Invoer[] invoer, int grootte);

        [DllImport("user32.dll")]
        static extern void keybd_event(byte vk, byte scan, uint flags, UIntPtr extra);
    }
}
