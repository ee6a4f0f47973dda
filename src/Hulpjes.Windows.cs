using System;

namespace BeldeRel
{
    // Windows-hulpjes: geluid, scherm, register, toetsen. Nog niet ingevuld (eigen stap van de bouw).
    internal static partial class Hulpjes
    {
        public static int LeesDword(string sleutel, string waarde, int standaard) { return standaard; }
        public static bool ZetDword(string sleutel, string waarde, int data) { return false; }
        public static bool ZetTekst(string sleutel, string waarde, string tekst) { return false; }
        public static bool LeesBool(uint actie, bool standaardJa) { return standaardJa; }
        public static bool ZetBool(uint actie, bool waarde) { return false; }
        public static int LeesGetal(uint actie, int standaard) { return standaard; }
        public static bool ZetGetalParam(uint actie, int waarde) { return false; }
        public static bool ZetGetalPv(uint actie, int waarde) { return false; }
        public static bool StartMetWindows() { return false; }
        public static bool ZetStartMetWindows(bool aan) { return false; }
        public static void VerversVerkenner() { }
        public static void MeldInstellingGewijzigd() { }
        public static int HuidigVolume() { return -1; }
        public static bool IsGedempt() { return false; }
        public static bool ZetVolume(int procent) { return false; }
        public static bool ZetDempen(bool dempen) { return false; }
        public static void MediaToets(byte toets) { }
        public static int HuidigeHelderheid() { return -1; }
        public static bool ZetHelderheid(int procent) { return false; }
        public static bool ZetThema(bool donker) { return false; }
        public static string MaakSchermafbeelding() { return "Het lukte niet om een schermafbeelding te maken."; }
        public static void Toetsen(params byte[] toetsen) { }
        public static bool NaarKlembord(string tekst) { return false; }
        public static string WifiTekst() { return "Ik zie geen internetverbinding. Typ wifi instellingen, dan open ik het wifi-scherm voor je."; }
    }

    static class Piepjes { public static void Speel(bool goed) { } }

    static class Geluidsapparaten
    {
        public static bool WachtOpNummer(Vraag v) { return false; }
        public static Antwoord Wissel(Vraag v) { return null; }
        public static string LijstTekst() { return ""; }
    }

    static class SpraakLog { public static void Schrijf(string onderdeel, string tekst) { } }

    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    class ApplicationActivationManagerCom { }

    internal static partial class InternetFuncties
    {
        [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLinkCom { }
    }
}
