/*
 * Plays a short two-tone beep for a right or wrong answer without blocking the caller. Speel
 * starts a background thread that builds the WAV bytes once for each kind, keeps them in a static
 * field and plays them synchronously on that thread, swallowing any error. Maak synthesises the
 * tones as 16-bit mono PCM at 22050 Hz and wraps them in a minimal RIFF header so SoundPlayer can
 * read them from a memory stream.
 */
using System;
using System.IO;
using System.Media;
using System.Text;
using System.Threading;

namespace BeldeRel
{
    /// <summary>A short sound in the games: rising when right, falling when wrong.</summary>
    static class Piepjes
    {
        /// <summary>
        /// Null until the first beep of that kind; after that the same bytes are reused.
        /// </summary>
        private static byte[] goedGeluid, foutGeluid;

        public static void Speel(bool goed)
        {
            try
            {
                var t = new Thread(() =>
                {
                    try
                    {
                        byte[] wav = goed ? (goedGeluid ?? (goedGeluid = Maak(new[] { 660.0, 880.0 }, 0.12)))
                                          : (foutGeluid ?? (foutGeluid = Maak(new[] { 330.0, 220.0 }, 0.2)));
                        using (var stroom = new MemoryStream(wav))
                        using (var speler = new SoundPlayer(stroom))
                            speler.PlaySync();
                    }
                    catch { }
                });
                // Background, so a beep that is still playing does not keep the process alive when
                // it exits.
                t.IsBackground = true;
                t.Start();
            }
            catch { }
        }

        /// <summary>A WAV (16 bit, mono) of the tones one after another, each faded in and out against clicks.</summary>
        private static byte[] Maak(double[] tonen, double seconden)
        {
            const int frequentie = 22050;
            // At 0.12 seconds this is 2646 samples per tone, so the right-answer beep holds 2 ×
            // 2646 × 2 = 10584 data bytes.
            int perToon = (int)(frequentie * seconden);
            int rand = frequentie / 200;
            var data = new byte[tonen.Length * perToon * 2];
            int n = 0;
            foreach (double toon in tonen)
                for (int i = 0; i < perToon; i++)
                {
                    // A linear ramp over rand = 110 samples (about 5 ms) at both ends of each
                    // tone: at i = 55 the level is 55 / 110 = 0.5, and in the middle it stays 1.
                    double sterkte = Math.Min(1.0, Math.Min(i, perToon - 1 - i) / (double)rand);
                    short s = (short)(Math.Sin(2 * Math.PI * toon * i / frequentie) * sterkte * 9000);
                    // Low byte first, then high byte: little-endian, as WAV requires.
                    data[n++] = (byte)s;
                    data[n++] = (byte)(s >> 8);
                }
            using (var uit = new MemoryStream())
            using (var w = new BinaryWriter(uit))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + data.Length); w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
                // Byte rate is the sample rate × 2, and block align is 2, for one 16-bit channel.
                w.Write(frequentie); w.Write(frequentie * 2); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(data.Length); w.Write(data);
                w.Flush();
                return uit.ToArray();
            }
        }
    }
}
