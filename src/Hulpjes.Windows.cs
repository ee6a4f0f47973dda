/*
 * Wraps Windows facilities behind calls that fall back to a default, -1 or false instead of
 * throwing. These cover current-user registry values, SystemParametersInfo settings, Core Audio
 * volume and mute, WMI monitor brightness, the light/dark theme, screenshots, synthesized key
 * presses, the clipboard and network status. Most setters read the current value first, apply the
 * new one and, only after that succeeds, hand a closure to Onthoud that puts the old value back,
 * so a later MaakOngedaan can revert the whole turn. Undo closures signal failure by throwing,
 * which MaakOngedaan counts as a failed step. The theme setter also broadcasts a settings change
 * after both applying and undoing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BeldeRel
{
    /// <summary>
    /// Each change remembers how to undo itself (Onthoud). Outside Windows nothing works, but
    /// nothing throws either: the value "not available" or false comes back.
    /// </summary>
    internal static partial class Hulpjes
    {
        // ---------------------------------------------------------------- registry

        public static int LeesDword(string sleutel, string waarde, int standaard)
        {
            try
            {
                // OpenSubKey returns null for a missing key, which falls through to standaard just
                // like a missing value.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(sleutel))
                {
                    object o = k == null ? null : k.GetValue(waarde);
                    // A REG_DWORD comes back as a boxed int; any other kind, such as a string or a
                    // QWORD (long), yields standaard.
                    return o is int ? (int)o : standaard;
                }
            }
            catch { return standaard; }
        }

        public static bool ZetDword(string sleutel, string waarde, int data)
        {
            Action terug;
            if (!ZetWaarde(sleutel, waarde, data, RegistryValueKind.DWord, out terug)) return false;
            // Onthoud ignores a null terug, so writing a value that was already there returns true
            // without recording an undo step.
            Onthoud(terug);
            return true;
        }

        public static bool ZetTekst(string sleutel, string waarde, string tekst)
        {
            Action terug;
            // A null text is stored as an empty string, and that empty string is also what the
            // unchanged-value check compares against.
            if (!ZetWaarde(sleutel, waarde, tekst ?? "", RegistryValueKind.String, out terug)) return false;
            Onthoud(terug);
            return true;
        }

        /// <summary>terug restores the old value (or its absence); it is null when nothing changed.</summary>
        private static bool ZetWaarde(string sleutel, string waarde, object data, RegistryValueKind soort, out Action terug)
        {
            terug = null;
            try
            {
                // CreateSubKey opens the key for writing and creates it when missing; the undo
                // below only touches the value, not the key.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(sleutel))
                {
                    if (k == null) return false;
                    // The raw, unexpanded form is read so that an expandable string is restored
                    // exactly as it was written.
                    object oud = k.GetValue(waarde, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    // The old kind is only read when a value exists; for a missing value, soort is
                    // a placeholder, because the undo deletes the value instead of rewriting it.
                    RegistryValueKind oudSoort = oud == null ? soort : k.GetValueKind(waarde);
                    k.SetValue(waarde, data, soort);
                    // The new value is already written at this point; an identical old value and
                    // kind (e.g. DWORD 1 replaced by DWORD 1) returns true with terug still null.
                    if (oud != null && oudSoort == soort && oud.Equals(data)) return true;
                    // The closure captures oud and oudSoort and reopens the key itself, because k
                    // is disposed by the time the undo runs.
                    terug = () =>
                    {
                        using (RegistryKey t = Registry.CurrentUser.CreateSubKey(sleutel))
                        {
                            // DeleteValue with false does not throw when the value has meanwhile
                            // disappeared.
                            if (oud == null) t.DeleteValue(waarde, false);
                            else t.SetValue(waarde, oud, oudSoort);
                        }
                    };
                    return true;
                }
            }
            catch { return false; }
        }

        // ---------------------------------------------------------------- system settings (SystemParametersInfo)

        private const uint SPIF_UPDATEINIFILE = 0x01, SPIF_SENDCHANGE = 0x02;

        /// <summary>
        /// This overload passes a pointer to an int, so a GET action can write its result into it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint actie, uint param, ref int pv, uint opslaan);

        /// <summary>
        /// This overload passes pvParam as a raw pointer-sized value, which lets a SET action
        /// receive the number itself instead of an address.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint actie, uint param, IntPtr pv, uint opslaan);

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        public static bool LeesBool(uint actie, bool standaardJa)
        {
            try
            {
                int b = 0;
                // fWinIni 0 only reads; any nonzero int counts as true, and a failed call returns
                // the caller's default.
                return SystemParametersInfo(actie, 0, ref b, 0) ? b != 0 : standaardJa;
            }
            catch { return standaardJa; }
        }

        public static int LeesGetal(uint actie, int standaard)
        {
            try
            {
                int g = 0;
                return SystemParametersInfo(actie, 0, ref g, 0) ? g : standaard;
            }
            catch { return standaard; }
        }

        public static bool ZetBool(uint actie, bool waarde)
        {
            // The bool travels as 0 or 1 in pvParam.
            return ZetSpi(actie, waarde ? 1 : 0, false);
        }

        public static bool ZetGetalParam(uint actie, int waarde)
        {
            // For actions that take their value in uiParam.
            return ZetSpi(actie, waarde, true);
        }

        public static bool ZetGetalPv(uint actie, int waarde)
        {
            // For actions that take their value directly in pvParam.
            return ZetSpi(actie, waarde, false);
        }

        private static bool ZetSpi(uint actie, int waarde, bool inParam)
        {
            try
            {
                int oud;
                // The old value is read before the change; when it can't be read, the change still
                // happens but no undo is recorded.
                bool oudBekend = LeesOud(actie, out oud);
                if (!Spi(actie, waarde, inParam)) return false;
                // An undo is only recorded for a real change; it throws on failure so MaakOngedaan
                // reports the undo as failed.
                if (oudBekend && oud != waarde)
                    Onthoud(() => { if (!Spi(actie, oud, inParam)) throw new InvalidOperationException(); });
                return true;
            }
            catch { return false; }
        }

        private static bool Spi(uint actie, int waarde, bool inParam)
        {
            // Both flags write the setting to the user profile and broadcast WM_SETTINGCHANGE so
            // running programs pick it up.
            return inParam ? SystemParametersInfo(actie, (uint)waarde, IntPtr.Zero, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE)
                           : SystemParametersInfo(actie, 0, new IntPtr(waarde), SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
        }

        /// <summary>
        /// The current value for an SPI_SET code: usually the code before reads it (SET = GET + 1);
        /// mouse trails read with the code after, double-click time has its own function.
        /// </summary>
        private static bool LeesOud(uint actie, out int oud)
        {
            oud = 0;
            try
            {
                if (actie == 0x20) { oud = (int)GetDoubleClickTime(); return true; } // SPI_SETDOUBLECLICKTIME
                uint lees = actie == 0x5D ? 0x5Eu : actie - 1;                      // SPI_SETMOUSETRAILS <- SPI_GETMOUSETRAILS
                // Every other code reads with the code one lower, into a single int, so only
                // settings returned as one int can be restored this way.
                return SystemParametersInfo(lees, 0, ref oud, 0);
            }
            catch { return false; }
        }

        // ---------------------------------------------------------------- start with Windows

        private const string StartSleutel = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The value name used in the Run key.
        /// </summary>
        private const string StartNaam = "Maatje";

        /// <summary>
        /// True only when the Run value exists and is a non-empty string; the stored path is not
        /// compared with the running program.
        /// </summary>
        public static bool StartMetWindows()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(StartSleutel))
                    return k != null && !string.IsNullOrEmpty(k.GetValue(StartNaam) as string);
            }
            catch { return false; }
        }

        /// <summary>Started with Windows, Maatje gets --klein: the window starts minimized in the taskbar.</summary>
        public static bool ZetStartMetWindows(bool aan)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(StartSleutel))
                {
                    if (k == null) return false;
                    // Turning it off deletes the value without error when it is absent; neither
                    // direction records an undo step.
                    if (!aan) { k.DeleteValue(StartNaam, false); return true; }
                    Assembly exe = Assembly.GetEntryAssembly();
                    // The entry assembly can be null, in which case the path of the process's main
                    // module is used.
                    string pad = exe != null ? exe.Location : Process.GetCurrentProcess().MainModule.FileName;
                    // The path is quoted so spaces in it survive; the result looks like
                    // "C:\...\x.exe" --klein.
                    k.SetValue(StartNaam, "\"" + pad + "\" --klein", RegistryValueKind.String);
                    return true;
                }
            }
            catch { return false; }
        }

        // ---------------------------------------------------------------- tell Windows that something changed

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int gebeurtenis, uint vlaggen, IntPtr a, IntPtr b);

        /// <summary>
        /// The string lParam is marshaled as a pointer to a Unicode string naming the changed area.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SendMessageTimeout(IntPtr venster, uint bericht, UIntPtr w, string l, uint vlaggen, uint wachttijd, out UIntPtr uitkomst);

        private const uint WM_SETTINGCHANGE = 0x001A, SMTO_ABORTIFHUNG = 0x0002;

        /// <summary>
        /// First tells the shell that file associations changed, then broadcasts the ShellState
        /// settings area.
        /// </summary>
        public static void VerversVerkenner()
        {
            try { SHChangeNotify(0x08000000 /* SHCNE_ASSOCCHANGED */, 0 /* SHCNF_IDLIST */, IntPtr.Zero, IntPtr.Zero); } catch { }
            Omroepen("ShellState");
        }

        public static void MeldInstellingGewijzigd()
        {
            // Broadcasts the ImmersiveColorSet area, which is used after the theme registry values
            // change.
            Omroepen("ImmersiveColorSet");
        }

        private static void Omroepen(string wat)
        {
            try
            {
                UIntPtr uitkomst;
                // Sent to every top-level window; SMTO_ABORTIFHUNG skips hung windows and each
                // window gets at most 1000 ms. The result is ignored.
                SendMessageTimeout(new IntPtr(0xFFFF) /* HWND_BROADCAST */, WM_SETTINGCHANGE, UIntPtr.Zero, wat, SMTO_ABORTIFHUNG, 1000, out uitkomst);
            }
            catch { }
        }

        // ---------------------------------------------------------------- sound (Core Audio)

        public static int HuidigVolume()
        {
            // -1 means the level could not be read, including when no default audio device is
            // available.
            try { return LeesVolume(); }
            catch { return -1; }
        }

        private static int LeesVolume()
        {
            float niveau;
            // An HRESULT of 0 is S_OK; the scalar 0..1 becomes a percentage, e.g. 0.456 × 100 =
            // 45.6 → 46.
            return Geluidsapparaten.StandaardVolume().GetMasterVolumeLevelScalar(out niveau) == 0 ? (int)Math.Round(niveau * 100) : -1;
        }

        public static bool IsGedempt()
        {
            try { return LeesGedempt(); }
            catch { return false; }
        }

        private static bool LeesGedempt()
        {
            bool stil;
            // Reports muted only when the call succeeds and the device says so; a failed call
            // counts as not muted.
            return Geluidsapparaten.StandaardVolume().GetMute(out stil) == 0 && stil;
        }

        public static bool ZetVolume(int procent)
        {
            // The percentage is clamped first: 150 becomes 100, -5 becomes 0.
            try { return ZetVolumeCom(Math.Max(0, Math.Min(100, procent))); }
            catch { return false; }
        }

        private static bool ZetVolumeCom(int procent)
        {
            IAudioEndpointVolume volume = Geluidsapparaten.StandaardVolume();
            float oud;
            // The old level is kept as a 0..1 scalar, so the undo restores it without percentage
            // rounding.
            bool oudBekend = volume.GetMasterVolumeLevelScalar(out oud) == 0;
            Guid context = Guid.Empty;
            // An empty event-context GUID is passed to SetMasterVolumeLevelScalar.
            if (volume.SetMasterVolumeLevelScalar(procent / 100f, ref context) != 0) return false;
            // Unlike mute, the undo is recorded whenever the old level was readable, even if it
            // equals the new one.
            if (oudBekend)
                Onthoud(() => { Guid c = Guid.Empty; Marshal.ThrowExceptionForHR(Geluidsapparaten.StandaardVolume().SetMasterVolumeLevelScalar(oud, ref c)); });
            return true;
        }

        public static bool ZetDempen(bool dempen)
        {
            try { return ZetDempenCom(dempen); }
            catch { return false; }
        }

        private static bool ZetDempenCom(bool dempen)
        {
            IAudioEndpointVolume volume = Geluidsapparaten.StandaardVolume();
            bool oud;
            bool oudBekend = volume.GetMute(out oud) == 0;
            Guid context = Guid.Empty;
            if (volume.SetMute(dempen, ref context) != 0) return false;
            // Only a real mute change records an undo.
            if (oudBekend && oud != dempen)
                Onthoud(() => { Guid c = Guid.Empty; Marshal.ThrowExceptionForHR(Geluidsapparaten.StandaardVolume().SetMute(oud, ref c)); });
            return true;
        }

        /// <summary>Play/pause 179, next 176, previous 177, stop 178.</summary>
        public static void MediaToets(byte toets)
        {
            // A single byte is a tap: key down then key up.
            Toetsen(toets);
        }

        // ---------------------------------------------------------------- screen

        public static int HuidigeHelderheid()
        {
            // -1 means no brightness could be read, including when WMI has no matching instance or
            // throws.
            try { return LeesHelderheid(); }
            catch { return -1; }
        }

        private static int LeesHelderheid()
        {
            // Only the first WmiMonitorBrightness instance is read.
            using (var zoeker = new ManagementObjectSearcher(@"root\WMI", "SELECT CurrentBrightness FROM WmiMonitorBrightness"))
            using (ManagementObjectCollection uitkomst = zoeker.Get())
                foreach (ManagementObject o in uitkomst)
                    using (o) return Convert.ToInt32(o["CurrentBrightness"]);
            // Reached when the query returns no instances.
            return -1;
        }

        public static bool ZetHelderheid(int procent)
        {
            try
            {
                // Clamped the same way as volume: 120 becomes 100.
                procent = Math.Max(0, Math.Min(100, procent));
                // A -1 from the read means the old brightness is unknown, so no undo is recorded.
                int oud = HuidigeHelderheid();
                if (!ZetHelderheidWmi(procent)) return false;
                if (oud >= 0 && oud != procent)
                    Onthoud(() => { if (!ZetHelderheidWmi(oud)) throw new InvalidOperationException(); });
                return true;
            }
            catch { return false; }
        }

        private static bool ZetHelderheidWmi(int procent)
        {
            try
            {
                bool gezet = false;
                using (var zoeker = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM WmiMonitorBrightnessMethods"))
                using (ManagementObjectCollection uitkomst = zoeker.Get())
                    foreach (ManagementObject o in uitkomst)
                        using (o)
                        {
                            // The first argument is the timeout and the second the brightness as a
                            // byte; every instance found gets the same value.
                            o.InvokeMethod("WmiSetBrightness", new object[] { (uint)1, (byte)procent });
                            gezet = true;
                        }
                // True when at least one monitor instance accepted the call.
                return gezet;
            }
            catch { return false; }
        }

        public static bool ZetThema(bool donker)
        {
            // Both values use 0 for dark and 1 for light.
            const string sleutel = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
            Action apps, systeem;
            bool a = ZetWaarde(sleutel, "AppsUseLightTheme", donker ? 0 : 1, RegistryValueKind.DWord, out apps);
            bool s = ZetWaarde(sleutel, "SystemUsesLightTheme", donker ? 0 : 1, RegistryValueKind.DWord, out systeem);
            // Only when both writes fail does nothing happen; one success still broadcasts and
            // records undo but returns false at the end.
            if (!a && !s) return false;
            MeldInstellingGewijzigd();
            // The undo restores whichever values changed (system first, then apps) and broadcasts
            // again so windows repaint.
            if (apps != null || systeem != null)
                Onthoud(() =>
                {
                    if (systeem != null) systeem();
                    if (apps != null) apps();
                    MeldInstellingGewijzigd();
                });
            return a && s;
        }

        public static string MaakSchermafbeelding()
        {
            try
            {
                // The virtual screen spans all monitors; Left and Top can be negative when a
                // monitor lies left of or above the primary one.
                Rectangle r = SystemInformation.VirtualScreen;
                string map = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                // A missing Pictures path or an empty screen gives the failure message without
                // touching the disk.
                if (r.Width <= 0 || r.Height <= 0 || string.IsNullOrEmpty(map)) return "Het lukte niet om een schermafbeelding te maken.";
                Directory.CreateDirectory(map);
                // Dots separate the time parts because ':' is not allowed in file names; two shots
                // in the same second get the same name.
                string naam = "Schermafbeelding " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ".png";
                using (var beeld = new Bitmap(r.Width, r.Height))
                {
                    using (Graphics g = Graphics.FromImage(beeld))
                        g.CopyFromScreen(r.Left, r.Top, 0, 0, r.Size);
                    beeld.Save(Path.Combine(map, naam), ImageFormat.Png);
                }
                return "Ik heb een schermafbeelding gemaakt. Je vindt hem in de map Afbeeldingen, met de naam: " + naam;
            }
            catch { return "Het lukte niet om een schermafbeelding te maken."; }
        }

        // ---------------------------------------------------------------- keys and clipboard

        private const uint KEYEVENTF_EXTENDEDKEY = 0x0001, KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// Mirrors the native INPUT layout: a type field followed by the union.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Invoer
        {
            /// <summary>
            /// 1 means keyboard input.
            /// </summary>
            public uint Soort;
            public InvoerUnie U;
        }

        /// <summary>The union also holds the mouse variant, or its size is wrong and SendInput refuses everything.</summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InvoerUnie
        {
            [FieldOffset(0)] public MuisInvoer Muis;
            [FieldOffset(0)] public ToetsInvoer Toets;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MuisInvoer
        {
            /// <summary>
            /// Present so the union gets the native mouse-input size.
            /// </summary>
            public int Dx, Dy;
            public uint Data, Vlaggen, Tijd;
            public IntPtr Extra;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ToetsInvoer
        {
            /// <summary>
            /// Virtual-key code and hardware scan code.
            /// </summary>
            public ushort Vk, Scan;
            public uint Vlaggen, Tijd;
            public IntPtr Extra;
        }

        /// <summary>
        /// Returns how many events were inserted; the size argument must equal the native INPUT
        /// size.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint aantal, Invoer[] invoer, int grootte);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte vk, byte scan, uint vlaggen, UIntPtr extra);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint code, uint soort);

        /// <summary>Keys Windows wants as "extended": Windows keys, arrows, Home/End, media and volume.</summary>
        private static bool Uitgebreid(byte vk)
        {
            return vk == 0x5B || vk == 0x5C || vk == 0x5D || (vk >= 0x21 && vk <= 0x2E) || vk == 0x6F || vk == 0x90
                || vk == 0xA3 || vk == 0xA5 || (vk >= 0xA6 && vk <= 0xB7);
        }

        /// <summary>
        /// Presses the keys together: all down in this order, then up in reverse order (a single key
        /// is a tap). Through SendInput, otherwise keybd_event.
        /// </summary>
        public static void Toetsen(params byte[] toetsen)
        {
            // A null or empty list presses nothing.
            if (toetsen == null || toetsen.Length == 0) return;
            int n = toetsen.Length;
            // Downs fill the front half in order and ups fill the back half from the end; for
            // {Ctrl, C}, i=0 writes slots 0 and 3 and i=1 writes slots 1 and 2, giving Ctrl↓ C↓ C↑
            // Ctrl↑.
            var reeks = new Invoer[n * 2];
            var scans = new byte[n];
            try
            {
                for (int i = 0; i < n; i++)
                {
                    // When the mapping fails the scan code stays 0.
                    try { scans[i] = (byte)MapVirtualKey(toetsen[i], 0 /* MAPVK_VK_TO_VSC */); } catch { }
                    uint uit = Uitgebreid(toetsen[i]) ? KEYEVENTF_EXTENDEDKEY : 0;
                    reeks[i] = Toets(toetsen[i], scans[i], uit);
                    reeks[2 * n - 1 - i] = Toets(toetsen[i], scans[i], uit | KEYEVENTF_KEYUP);
                }
            }
            catch { return; }
            uint verstuurd = 0;
            // Marshal.SizeOf gives the size of the union including the mouse variant.
            try { verstuurd = SendInput((uint)reeks.Length, reeks, Marshal.SizeOf(typeof(Invoer))); }
            catch { }
            // Only a full insertion counts; anything less sends the whole sequence again through
            // keybd_event.
            if (verstuurd == reeks.Length) return;
            try
            {
                for (int i = 0; i < n; i++)
                    keybd_event(toetsen[i], scans[i], Uitgebreid(toetsen[i]) ? KEYEVENTF_EXTENDEDKEY : 0, UIntPtr.Zero);
                for (int i = n - 1; i >= 0; i--)
                    keybd_event(toetsen[i], scans[i], (Uitgebreid(toetsen[i]) ? KEYEVENTF_EXTENDEDKEY : 0) | KEYEVENTF_KEYUP, UIntPtr.Zero);
            }
            catch { }
        }

        /// <summary>
        /// Builds one keyboard event; Tijd 0 lets the system supply the timestamp, and Extra stays
        /// zero.
        /// </summary>
        private static Invoer Toets(byte vk, byte scan, uint vlaggen)
        {
            Invoer k = default(Invoer);
            k.Soort = 1; // INPUT_KEYBOARD
            k.U.Toets.Vk = vk;
            k.U.Toets.Scan = scan;
            k.U.Toets.Vlaggen = vlaggen;
            return k;
        }

        public static bool NaarKlembord(string tekst)
        {
            // Empty or null text is refused with false.
            if (string.IsNullOrEmpty(tekst)) return false;
            // The clipboard needs an STA thread, so a caller already on one uses it directly.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) return Klembord(tekst);
            bool gelukt = false;
            try
            {
                // Otherwise the work runs on a new STA thread; gelukt is only read after Join
                // returns.
                var t = new Thread(() => gelukt = Klembord(tekst));
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                // After 10 seconds it gives up with false while that thread may still be running.
                if (!t.Join(10000)) return false;
            }
            catch { return false; }
            return gelukt;
        }

        private static bool Klembord(string tekst)
        {
            try
            {
                // If another program holds the clipboard for a moment, Windows retries 5 times.
                Clipboard.SetDataObject(tekst, true, 5, 100);
                return true;
            }
            catch { return false; }
        }

        // ---------------------------------------------------------------- wifi

        public static string WifiTekst()
        {
            try
            {
                // Only the first connected network's name is reported.
                System.Collections.Generic.List<string> netwerken = InternetFuncties.VerbondenNetwerken();
                bool verbonden = netwerken.Count > 0;
                string ssid = verbonden ? netwerken[0] : null;
                if (verbonden && !string.IsNullOrEmpty(ssid))
                    return "Je bent verbonden met het wifi-netwerk " + ssid + ". Typ wifi instellingen om het wifi-scherm te openen.";
                // Connected without a name, or a wireless adapter with a gateway, still counts as
                // wifi.
                if (verbonden || Verbinding(NetworkInterfaceType.Wireless80211))
                    return "Je bent verbonden met wifi. Typ wifi instellingen om het wifi-scherm te openen.";
                // Only checked when no wifi connection was found.
                if (Verbinding(NetworkInterfaceType.Ethernet) || Verbinding(NetworkInterfaceType.GigabitEthernet))
                    return "Je bent verbonden met internet via een kabel, niet via wifi.";
            }
            catch { }
            // Also the answer when any check above threw.
            return "Ik zie geen internetverbinding. Typ wifi instellingen, dan open ik het wifi-scherm voor je.";
        }

        /// <summary>
        /// True when an adapter of this type is up and has at least one gateway that is a real
        /// address.
        /// </summary>
        private static bool Verbinding(NetworkInterfaceType soort)
        {
            try
            {
                foreach (NetworkInterface kaart in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (kaart.NetworkInterfaceType != soort || kaart.OperationalStatus != OperationalStatus.Up) continue;
                    foreach (GatewayIPAddressInformation g in kaart.GetIPProperties().GatewayAddresses)
                        if (g.Address != null && !g.Address.Equals(System.Net.IPAddress.Any) && !g.Address.Equals(System.Net.IPAddress.IPv6Any))
                            return true;
                }
            }
            catch { }
            return false;
        }
    }

    /// <summary>
    /// A COM class declared only by its CLSID; creating it with new creates that COM object, which
    /// can then be cast to an interface.
    /// </summary>
    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    class ApplicationActivationManagerCom { }

    internal static partial class InternetFuncties
    {
        /// <summary>
        /// Declared the same way, by CLSID only.
        /// </summary>
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLinkCom { }
    }
}
