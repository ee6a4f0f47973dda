using System;

namespace BeldeRel
{
    /// <summary>Een Whisper-spraakmodel uit de lijst.</summary>
    class Spraakmodel
    {
        public string Naam = "";
        public long Grootte;
    }

    // Spraakherkenning met Whisper. Nog niet ingevuld (eigen stap).
    internal static class Spraakmodellen
    {
        public static bool Bezig { get { return false; } }
        public static int Procent { get { return 0; } }
        public static Spraakmodel InGebruik() { return null; }
        public static string Controle() { return ""; }
        public static void Stop() { }
        public static Spraakmodel Zoek(string naam) { return null; }
        public static string Pad(Spraakmodel m) { return null; }
        public static string Grootte(long bytes) { return ""; }
        public static void Download(Spraakmodel m, Action<string> melder) { }
        public static string Uitleg() { return ""; }
    }

    internal static class Herkenner
    {
        public static string Uitschrijven(string modelPad, float[] samples, string taal, string hint) { throw new NotSupportedException("Spraakherkenning is er nog niet."); }
    }

    internal static class WavLezer
    {
        public static float[] Lees16kMono(string pad) { throw new NotSupportedException("Het lezen van WAV is er nog niet."); }
    }

    internal static class Ruisfilter
    {
        public static float[] Toepassen(float[] monster) { return monster; }
    }
}
