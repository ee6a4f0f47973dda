/*
 * Records speech from the Windows input device through winmm and turns it into text with a local
 * speech model. Luister opens the device under a lock and starts a background thread that runs
 * Neem. Neem cycles four 100 ms buffers until Stop, 1.5 s of silence after speech, or 30 s. The
 * recorded PCM is written to a temporary WAV file, read back, filtered and passed to Herkenner.
 * The volatile flags luistert and stoppen are shared between callers and that thread, and luistert
 * keeps a second recording from starting until the thread ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace BeldeRel
{
    /// <summary>
    /// Records the microphone (winmm, 16 kHz mono) into a temporary WAV file and has Whisper transcribe it,
    /// with the places as a hint. For F2, the speak button and "praten" in the window.
    /// </summary>
    internal static class Opnemer
    {
        /// <summary>
        /// Sample rate in Hz. With 16-bit mono this gives 32000 bytes per second, the basis of the
        /// byte counts below.
        /// </summary>
        const int Snelheid = 16000;
        // Listen at most this long; this much silence after speaking means done.
        const int MaxSeconden = 30;
        const int StilteMs = 1500;
        /// <summary>
        /// Peak level, as a fraction of full scale, from which a chunk counts as speech: about 655
        /// out of 32768.
        /// </summary>
        const float StilteGrens = 0.02f;

        /// <summary>
        /// Guards the check of luistert together with the opening of the device.
        /// </summary>
        static readonly object slot = new object();
        /// <summary>
        /// Both flags are written and read on different threads, hence volatile.
        /// </summary>
        static volatile bool luistert;
        static volatile bool stoppen;

        public static bool Luistert { get { return luistert; } }

        public static int Microfoons()
        {
            // Any failure to call winmm counts as no microphones.
            try { return (int)waveInGetNumDevs(); } catch { return 0; }
        }

        /// <summary>
        /// Returns at once. Recording stops after silence, after 30 seconds or on Stop(); Whisper then
        /// transcribes in the background. klaar gets the text (on the window's thread when Hulpjes.UiContext
        /// is set), or "" when nothing was understood or it failed. False when there is no speech model,
        /// it is already listening or the microphone won't open.
        /// </summary>
        public static bool Luister(Action<string> klaar)
        {
            // The model, language and place hint are gathered before the lock. Without a model
            // there is no recording at all.
            Spraakmodel model = Spraakmodellen.InGebruik();
            if (model == null) return false;
            string modelPad = Spraakmodellen.Pad(model);
            string taal = Engels.Aan ? "en" : "nl";
            string hint = Plaatsen.VoorHint();
            IntPtr apparaat;
            lock (slot)
            {
                if (luistert) return false;
                // PCM format: one channel, 16 kHz, 16 bits, 2-byte blocks; Extra stays 0.
                WaveFormaat f = new WaveFormaat { Soort = 1, Kanalen = 1, Snelheid = Snelheid, BytesPerSeconde = Snelheid * 2, Blok = 2, Bits = 16 };
                try
                {
                    // WaveMapper lets Windows choose the input device. No callback is given, so
                    // Neem polls the buffer flags instead.
                    if (waveInOpen(out apparaat, WaveMapper, ref f, IntPtr.Zero, IntPtr.Zero, 0) != 0) return false;
                }
                catch (Exception e) { SpraakLog.Schrijf("Spraak", "Microfoon opent niet: " + e.Message); return false; }
                // Both flags are set inside the lock, so a second Luister sees luistert before the
                // first thread has even started.
                luistert = true;
                stoppen = false;
            }
            Thread t = new Thread(() =>
            {
                string tekst = "";
                string wav = null;
                try
                {
                    byte[] pcm = Neem(apparaat);
                    wav = Path.Combine(Path.GetTempPath(), "maatje-" + Guid.NewGuid().ToString("N") + ".wav");
                    SchrijfWav(wav, pcm);
                    float[] monster = Ruisfilter.Toepassen(WavLezer.Lees16kMono(wav));
                    tekst = Herkenner.Uitschrijven(modelPad, monster, taal, hint);
                }
                catch (Exception e) { SpraakLog.Schrijf("Spraak", e.Message); tekst = ""; }
                finally
                {
                    // luistert is cleared whether or not transcription worked. The temp file is
                    // then deleted, with errors ignored.
                    luistert = false;
                    if (wav != null) { try { File.Delete(wav); } catch { } }
                }
                string uit = tekst;
                // The callback runs on the UI context when one is set, otherwise on this thread;
                // exceptions from it are swallowed.
                if (Hulpjes.UiContext != null) Hulpjes.UiContext.Post(delegate { try { klaar(uit); } catch { } }, null);
                else { try { klaar(uit); } catch { } }
            });
            t.IsBackground = true;
            t.Start();
            return true;
        }

        /// <summary>What has been recorded so far is still transcribed.</summary>
        public static void Stop() { stoppen = true; }

        // Records with a few 100 ms buffers until Stop, silence or the maximum length.
        static byte[] Neem(IntPtr apparaat)
        {
            // Four buffers of 3200 bytes, each 100 ms at 32000 bytes per second.
            const int Buffers = 4, BufferBytes = Snelheid * 2 / 10;
            int kopGrootte = Marshal.SizeOf(typeof(WaveKop));
            List<IntPtr> koppen = new List<IntPtr>();
            MemoryStream opname = new MemoryStream();
            try
            {
                for (int i = 0; i < Buffers; i++)
                {
                    IntPtr kop = Marshal.AllocHGlobal(kopGrootte);
                    WaveKop k = new WaveKop { Data = Marshal.AllocHGlobal(BufferBytes), Lengte = (uint)BufferBytes };
                    Marshal.StructureToPtr(k, kop, false);
                    koppen.Add(kop);
                    waveInPrepareHeader(apparaat, kop, (uint)kopGrootte);
                    waveInAddBuffer(apparaat, kop, (uint)kopGrootte);
                }
                waveInStart(apparaat);
                bool gepraat = false;
                int stilte = 0, volgende = 0;
                byte[] stuk = new byte[BufferBytes];
                // Stops at 30 × 32000 = 960000 recorded bytes, or when Stop has set stoppen.
                while (!stoppen && opname.Length < (long)MaxSeconden * Snelheid * 2)
                {
                    IntPtr kop = koppen[volgende];
                    WaveKop k = (WaveKop)Marshal.PtrToStructure(kop, typeof(WaveKop));
                    // Buffers are used in the order they were queued. Until the next one has
                    // WhdrDone set, the loop waits 20 ms and checks again.
                    if ((k.Vlaggen & WhdrDone) == 0) { Thread.Sleep(20); continue; }
                    int n = (int)k.Opgenomen;
                    Marshal.Copy(k.Data, stuk, 0, n);
                    opname.Write(stuk, 0, n);
                    // The loudest sample of this chunk tells whether someone is speaking.
                    float piek = 0;
                    for (int i = 0; i + 1 < n; i += 2) piek = Math.Max(piek, Math.Abs(BitConverter.ToInt16(stuk, i) / 32768f));
                    // Each quiet full buffer adds 3200 × 1000 / 32000 = 100 ms, so 15 quiet
                    // buffers after speech end the recording. Silence before any speech never ends
                    // it, and a loud chunk resets the count.
                    if (piek >= StilteGrens) { gepraat = true; stilte = 0; }
                    else if (gepraat && (stilte += n * 1000 / (Snelheid * 2)) >= StilteMs) break;
                    // The header is unprepared, cleared and queued again, so the ring of four
                    // keeps the device supplied.
                    waveInUnprepareHeader(apparaat, kop, (uint)kopGrootte);
                    k.Vlaggen = 0;
                    k.Opgenomen = 0;
                    Marshal.StructureToPtr(k, kop, false);
                    waveInPrepareHeader(apparaat, kop, (uint)kopGrootte);
                    waveInAddBuffer(apparaat, kop, (uint)kopGrootte);
                    volgende = (volgende + 1) % Buffers;
                }
            }
            finally
            {
                try
                {
                    // waveInReset returns all queued buffers first, so they can be unprepared and
                    // freed with their data.
                    waveInReset(apparaat);
                    foreach (IntPtr kop in koppen)
                    {
                        waveInUnprepareHeader(apparaat, kop, (uint)kopGrootte);
                        WaveKop k = (WaveKop)Marshal.PtrToStructure(kop, typeof(WaveKop));
                        Marshal.FreeHGlobal(k.Data);
                        Marshal.FreeHGlobal(kop);
                    }
                    waveInClose(apparaat);
                }
                catch { }
            }
            return opname.ToArray();
        }

        // A WAV file with 16-bit PCM, 16 kHz mono.
        static void SchrijfWav(string pad, byte[] pcm)
        {
            // Writes a 44-byte header. The RIFF size is 36 plus the data length, and the fmt chunk
            // is 16 bytes: format 1, one channel, the rate, 32000 bytes per second, block 2 and 16
            // bits.
            using (BinaryWriter w = new BinaryWriter(File.Create(pad)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(Snelheid); w.Write(Snelheid * 2); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(pcm.Length); w.Write(pcm);
            }
        }

        /// <summary>
        /// The WAVE_MAPPER device id and the WHDR_DONE flag of the winmm API.
        /// </summary>
        const uint WaveMapper = 0xFFFFFFFF;
        const uint WhdrDone = 1;

        /// <summary>
        /// Laid out as WAVEFORMATEX; Extra is the size of extra format data, zero for PCM.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WaveFormaat
        {
            public ushort Soort, Kanalen;
            public uint Snelheid, BytesPerSeconde;
            public ushort Blok, Bits, Extra;
        }

        /// <summary>
        /// Laid out as WAVEHDR. Opgenomen is the number of bytes recorded, and Vlaggen gets
        /// WHDR_DONE once the device has filled the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WaveKop
        {
            public IntPtr Data;
            public uint Lengte, Opgenomen;
            public IntPtr Gebruiker;
            public uint Vlaggen, Lussen;
            public IntPtr Volgende, Gereserveerd;
        }

        [DllImport("winmm.dll")] static extern uint waveInGetNumDevs();
        [DllImport("winmm.dll")] static extern int waveInOpen(out IntPtr apparaat, uint id, ref WaveFormaat formaat, IntPtr terug, IntPtr gegeven, uint vlaggen);
        [DllImport("winmm.dll")] static extern int waveInPrepareHeader(IntPtr apparaat, IntPtr kop, uint grootte);
        [DllImport("winmm.dll")] static extern int waveInUnprepareHeader(IntPtr apparaat, IntPtr kop, uint grootte);
        [DllImport("winmm.dll")] static extern int waveInAddBuffer(IntPtr apparaat, IntPtr kop, uint grootte);
        [DllImport("winmm.dll")] static extern int waveInStart(IntPtr apparaat);
        [DllImport("winmm.dll")] static extern int waveInReset(IntPtr apparaat);
        [DllImport("winmm.dll")] static extern int waveInClose(IntPtr apparaat);
    }
}
