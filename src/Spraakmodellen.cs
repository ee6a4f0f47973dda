using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Whisper.net;
using Whisper.net.Ggml;

namespace BeldeRel
{
    class Spraakmodel
    {
        public string Naam = "";
        public long Grootte;
        // Which model and quantization Whisper.net downloads, and the file name it is kept under.
        public GgmlType Soort;
        public QuantizationType Verkleining;
        public string Bestand = "";
    }

    // Whisper's speech models: which there are, which is on this computer, and downloading.
    internal static class Spraakmodellen
    {
        // The full version first: it is used when both are there.
        static readonly Spraakmodel[] Lijst =
        {
            new Spraakmodel { Naam = "large-v3-turbo", Grootte = 1624555275L, Soort = GgmlType.LargeV3Turbo, Verkleining = QuantizationType.NoQuantization, Bestand = "ggml-large-v3-turbo.bin" },
            new Spraakmodel { Naam = "large-v3-turbo-q5_0", Grootte = 574041195L, Soort = GgmlType.LargeV3Turbo, Verkleining = QuantizationType.Q5_0, Bestand = "ggml-large-v3-turbo-q5_0.bin" },
        };

        static readonly Modeldownload download = new Modeldownload("Spraak");

        public static bool Bezig { get { return download.Model != null; } }

        public static int Procent { get { return download.Procent; } }

        static string Map() { return Path.Combine(Hulpjes.MaatjeMap(), "spraakmodellen"); }

        public static Spraakmodel InGebruik()
        {
            foreach (Spraakmodel m in Lijst) if (Pad(m) != null) return m;
            return null;
        }

        public static Spraakmodel Zoek(string naam)
        {
            foreach (Spraakmodel m in Lijst) if (m.Naam == naam) return m;
            return null;
        }

        /// <summary>The full path when the model is completely downloaded, otherwise null.</summary>
        public static string Pad(Spraakmodel m)
        {
            if (m == null) return null;
            string pad = Path.Combine(Map(), m.Bestand);
            try { return File.Exists(pad) && new FileInfo(pad).Length > 0 ? pad : null; }
            catch { return null; }
        }

        public static string Grootte(long bytes)
        {
            System.Globalization.CultureInfo c = System.Globalization.CultureInfo.GetCultureInfo(Engels.Aan ? "en-US" : "nl-NL");
            if (bytes >= 1024L * 1024 * 1024) return (bytes / (1024.0 * 1024 * 1024)).ToString("0.0", c) + " GB";
            if (bytes >= 1024L * 1024) return (bytes / (1024L * 1024)).ToString(c) + " MB";
            return Math.Max(1, bytes / 1024).ToString(c) + " kB";
        }

        /// <summary>
        /// Writes a download to a temporary file (deel) and moves it into place (doel) only when it is all in.
        /// erbij hears how many bytes came in after each chunk; stopping works between chunks.
        /// </summary>
        internal static void Bewaar(Stream bron, string deel, string doel, CancellationToken stop, Action<int> erbij)
        {
            using (FileStream uit = File.Create(deel))
            {
                byte[] buffer = new byte[1 << 16];
                int n;
                while ((n = bron.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stop.ThrowIfCancellationRequested();
                    uit.Write(buffer, 0, n);
                    erbij(n);
                }
            }
            stop.ThrowIfCancellationRequested();
            if (File.Exists(doel)) File.Delete(doel);
            File.Move(deel, doel);
        }

        public static void Download(Spraakmodel m, Action<string> melder)
        {
            if (m == null) return;
            download.Start(m, m.Naam, m.Grootte, Path.Combine(Map(), m.Bestand),
                (stop, lengte) => WhisperGgmlDownloader.Default.GetGgmlModelAsync(m.Soort, m.Verkleining, stop).GetAwaiter().GetResult(),
                gelukt => melder(gelukt
                    ? Engels.T("Het spraakmodel is binnen. Nu versta ik je zelf, ook zonder internet. Druk op F2 en zeg wat je wilt.",
                               "The speech model is ready. Now I can understand you myself, without internet. Press F2 and say what you want.")
                    : Engels.T("Het downloaden van het spraakmodel lukte niet. Kijk of er internet is, en zeg dan nog eens spraakmodel downloaden.",
                               "Downloading the speech model didn't work. Check the internet, then say download speech model again.")));
        }

        public static void Stop() { download.Stop(); }

        public static string Uitleg()
        {
            if (Bezig)
                return Engels.T("Ik ben het spraakmodel aan het downloaden. Het is voor " + Procent + " procent binnen. Ik zeg het als het klaar is.",
                                "I'm downloading the speech model. It's " + Procent + " percent done. I'll tell you when it's done.");
            Spraakmodel m = InGebruik();
            if (m != null)
                return Engels.T("Ik gebruik het spraakmodel " + m.Naam + " (" + Grootte(m.Grootte) + "). Het staat op je computer, dus ik versta je ook zonder internet. Druk op F2 en zeg wat je wilt.",
                                "I use the speech model " + m.Naam + " (" + Grootte(m.Grootte) + "). It's on your computer, so I understand you without internet too. Press F2 and say what you want.");
            return Engels.T("Er staat nog geen spraakmodel op je computer. Als je praat, gebruik ik spraaktypen van Windows. Wil je dat ik je zelf versta, ook zonder internet? Zeg dan: spraakmodel downloaden.",
                            "There's no speech model on your computer yet. When you speak, I use Windows voice typing. Want me to understand you myself, without internet? Then say: download speech model.");
        }

        public static string Controle()
        {
            StringBuilder tekst = new StringBuilder(Engels.T("Ik heb de spraakherkenning van Maatje gecontroleerd:", "I checked Maatje's own speech recognition:"));
            Spraakmodel m = InGebruik();
            tekst.Append("\r\n- ").Append(m != null
                ? Engels.T("Spraakmodel: " + m.Naam + " staat op je computer (" + Grootte(m.Grootte) + "). Goed.", "Speech model: " + m.Naam + " is on your computer (" + Grootte(m.Grootte) + "). Good.")
                : Bezig
                    ? Engels.T("Spraakmodel: ik ben het aan het downloaden, " + Procent + " procent is binnen.", "Speech model: I'm downloading it, " + Procent + " percent done.")
                    : Engels.T("Spraakmodel: staat er niet. Zeg spraakmodel downloaden.", "Speech model: not there. Say download speech model."));

            string fout = Herkenner.Werkt();
            tekst.Append("\r\n- ").Append(fout == null
                ? Engels.T("Het programma voor spraakherkenning: start goed. Goed.", "The speech recognition program: starts fine. Good.")
                : Engels.T("Het programma voor spraakherkenning: start niet. Installeer Maatje opnieuw.", "The speech recognition program: doesn't start. Reinstall Maatje."));

            tekst.Append("\r\n- ").Append(Opnemer.Microfoons() > 0
                ? Engels.T("Microfoon: gevonden. Goed.", "Microphone: found. Good.")
                : Engels.T("Microfoon: niet gevonden. Sluit er een aan.", "Microphone: not found. Connect one."));
            tekst.Append("\r\n- ").Append(Spraaktypen.MicrofoonGeweigerd()
                ? Engels.T("Toegang tot de microfoon: staat uit. Zeg microfoon privacy, of zet het aan in Instellingen, Privacy, Microfoon.", "Microphone access: off. Turn it on in Settings, Privacy, Microphone.")
                : Engels.T("Toegang tot de microfoon: staat aan. Goed.", "Microphone access: on. Good."));
            return tekst.ToString();
        }
    }

    // One model download at a time in the background, and how far it is; the speech models and the language model each have one.
    internal class Modeldownload
    {
        readonly string waar;
        readonly object slot = new object();
        CancellationTokenSource stopper;
        volatile object model;
        long binnen, totaal = 1;

        public Modeldownload(string waar) { this.waar = waar; }

        /// <summary>The model being downloaded, or null.</summary>
        public object Model { get { return model; } }

        public int Procent { get { return model != null ? (int)Math.Min(99, Interlocked.Read(ref binnen) * 100 / Math.Max(1, Interlocked.Read(ref totaal))) : 0; } }

        /// <summary>Stops the download; the half file is thrown away. Without a download it does nothing.</summary>
        public void Stop()
        {
            lock (slot) { if (stopper != null) stopper.Cancel(); }
        }

        /// <summary>
        /// Downloads in the background and returns at once; does nothing while a download runs. haal opens the download
        /// and may give its real length. The file gets its real name (doel) only at the end, so Pad never sees half a model.
        /// meld hears whether it worked, unless it was stopped (that has already been said).
        /// </summary>
        public void Start(object m, string naam, long grootte, string doel, Func<CancellationToken, Action<long>, Stream> haal, Action<bool> meld)
        {
            CancellationTokenSource cts;
            lock (slot)
            {
                if (model != null) return;
                model = m;
                Interlocked.Exchange(ref binnen, 0);
                Interlocked.Exchange(ref totaal, Math.Max(1, grootte));
                stopper = cts = new CancellationTokenSource();
            }
            Thread t = new Thread(() =>
            {
                string deel = doel + ".deel";
                bool? gelukt = null;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(doel));
                    using (Stream bron = haal(cts.Token, n => Interlocked.Exchange(ref totaal, n)))
                        Spraakmodellen.Bewaar(bron, deel, doel, cts.Token, n => Interlocked.Add(ref binnen, n));
                    gelukt = true;
                }
                catch (Exception e)
                {
                    try { File.Delete(deel); } catch { }
                    if (!cts.IsCancellationRequested)
                    {
                        SpraakLog.Schrijf(waar, "Downloaden van " + naam + ": " + e.Message);
                        gelukt = false;
                    }
                }
                finally
                {
                    lock (slot) { model = null; stopper = null; }
                }
                if (gelukt != null) { try { meld(gelukt.Value); } catch { } }
            });
            t.IsBackground = true;
            t.Start();
        }
    }

    // Transcribes speech with Whisper.
    internal static class Herkenner
    {
        static readonly object slot = new object();
        // Loading a model takes long: each path is loaded only once.
        static readonly Dictionary<string, WhisperFactory> geladen = new Dictionary<string, WhisperFactory>();

        /// <summary>
        /// taal "nl"/"en", or "auto" (or empty) to detect the language; hint (may be null) goes along as
        /// preceding text. Throws when it fails.
        /// </summary>
        public static string Uitschrijven(string modelPad, float[] samples, string taal, string hint)
        {
            if (samples == null) throw new ArgumentNullException("samples");
            if (string.IsNullOrEmpty(modelPad) || !File.Exists(modelPad))
                throw new FileNotFoundException("Het spraakmodel staat niet op deze computer: " + modelPad, modelPad);
            lock (slot)
            {
                WhisperFactory fabriek;
                string sleutel = Path.GetFullPath(modelPad);
                WhisperProcessorBuilder bouwer;
                if (geladen.TryGetValue(sleutel, out fabriek)) bouwer = fabriek.CreateBuilder();
                else
                {
                    // Whisper loads the model only at CreateBuilder; a model that doesn't load is not kept.
                    fabriek = WhisperFactory.FromPath(sleutel);
                    try { bouwer = fabriek.CreateBuilder(); }
                    catch { fabriek.Dispose(); throw; }
                    geladen[sleutel] = fabriek;
                }
                StringBuilder tekst = new StringBuilder();
                bouwer = bouwer.WithSegmentEventHandler(s => tekst.Append(s.Text));
                bouwer = string.IsNullOrEmpty(taal) || taal == "auto" ? bouwer.WithLanguageDetection() : bouwer.WithLanguage(taal);
                if (!string.IsNullOrEmpty(hint)) bouwer = bouwer.WithPrompt(hint);
                using (WhisperProcessor p = bouwer.Build()) p.Process(samples);
                return tekst.ToString().Trim();
            }
        }

        /// <summary>Null when Whisper's runtime starts on this computer, otherwise the error.</summary>
        public static string Werkt()
        {
            try { WhisperFactory.GetRuntimeInfo(); return null; }
            catch (Exception e) { SpraakLog.Schrijf("Spraak", "Whisper start niet: " + e.Message); return e.Message; }
        }
    }

    // Reads a WAV file as 16 kHz mono.
    internal static class WavLezer
    {
        /// <summary>
        /// PCM 16 bit or float 32 bit, any number of channels, as 16 kHz mono in [-1, 1]. Channels are averaged,
        /// other rates resampled, unknown chunks skipped. Throws when it isn't a WAV file it can read.
        /// </summary>
        public static float[] Lees16kMono(string pad)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(pad)))
            {
                long lengte = r.BaseStream.Length;
                if (lengte < 12 || Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new InvalidDataException("Dit is geen WAV-bestand: " + pad);
                r.ReadUInt32();
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE") throw new InvalidDataException("Dit is geen WAV-bestand: " + pad);

                int soort = 0, kanalen = 0, snelheid = 0, bits = 0;
                while (r.BaseStream.Position + 8 <= lengte)
                {
                    string naam = Encoding.ASCII.GetString(r.ReadBytes(4));
                    long grootte = r.ReadUInt32();
                    long begin = r.BaseStream.Position;
                    // A recording that was still running can state too large a length: take what is there.
                    grootte = Math.Min(grootte, lengte - begin);
                    if (naam == "fmt ")
                    {
                        soort = r.ReadUInt16();
                        kanalen = r.ReadUInt16();
                        snelheid = (int)r.ReadUInt32();
                        r.ReadUInt32();
                        r.ReadUInt16();
                        bits = r.ReadUInt16();
                        // WAVE_FORMAT_EXTENSIBLE: the real format is at the start of the SubFormat GUID.
                        if (soort == 0xFFFE && grootte >= 26) { r.ReadBytes(8); soort = r.ReadUInt16(); }
                    }
                    else if (naam == "data")
                    {
                        if (kanalen <= 0 || snelheid <= 0) throw new InvalidDataException("Het WAV-bestand heeft geen geldige indeling: " + pad);
                        float[] mono = LeesMonsters(r.ReadBytes((int)grootte), soort, kanalen, bits);
                        return NaarZestienK(mono, snelheid);
                    }
                    // Chunks have an even length: an odd one has a padding byte.
                    r.BaseStream.Position = begin + grootte + (grootte & 1);
                }
                throw new InvalidDataException("Het WAV-bestand heeft geen geluid: " + pad);
            }
        }

        // The samples of all channels, averaged into one channel.
        static float[] LeesMonsters(byte[] data, int soort, int kanalen, int bits)
        {
            int breedte;
            if (soort == 1 && bits == 16) breedte = 2;
            else if (soort == 3 && bits == 32) breedte = 4;
            else throw new InvalidDataException("Deze WAV-indeling ken ik niet (soort " + soort + ", " + bits + " bits).");
            int aantal = data.Length / (breedte * kanalen);
            float[] uit = new float[aantal];
            for (int i = 0; i < aantal; i++)
            {
                float som = 0;
                for (int k = 0; k < kanalen; k++)
                {
                    int plek = (i * kanalen + k) * breedte;
                    som += breedte == 2 ? BitConverter.ToInt16(data, plek) / 32768f : BitConverter.ToSingle(data, plek);
                }
                uit[i] = Math.Max(-1f, Math.Min(1f, som / kanalen));
            }
            return uit;
        }

        // Resamples to 16 kHz by linear interpolation between samples.
        static float[] NaarZestienK(float[] bron, int snelheid)
        {
            if (snelheid == 16000 || bron.Length == 0) return bron;
            double stap = snelheid / 16000.0;
            int aantal = (int)Math.Floor((bron.Length - 1) / stap) + 1;
            float[] uit = new float[aantal];
            for (int i = 0; i < aantal; i++)
            {
                double plek = i * stap;
                int links = (int)plek;
                int rechts = Math.Min(links + 1, bron.Length - 1);
                double deel = plek - links;
                uit[i] = (float)(bron[links] * (1 - deel) + bron[rechts] * deel);
            }
            return uit;
        }
    }

    // A light noise filter that leaves speech intact.
    internal static class Ruisfilter
    {
        /// <summary>
        /// Removes the DC offset (the mean) and the hum below about 80 Hz. Returns as many samples as go
        /// in (16 kHz); never null.
        /// </summary>
        public static float[] Toepassen(float[] monster)
        {
            if (monster == null || monster.Length == 0) return new float[0];
            double gemiddeld = 0;
            foreach (float m in monster) gemiddeld += m;
            gemiddeld /= monster.Length;

            // First-order high-pass at 80 Hz: y[n] = a * (y[n-1] + x[n] - x[n-1]).
            double rc = 1.0 / (2 * Math.PI * 80), dt = 1.0 / 16000;
            double a = rc / (rc + dt);
            float[] uit = new float[monster.Length];
            double vorigeX = 0, vorigeY = 0;
            for (int i = 0; i < monster.Length; i++)
            {
                double x = monster[i] - gemiddeld;
                double y = a * (vorigeY + x - vorigeX);
                uit[i] = (float)y;
                vorigeX = x;
                vorigeY = y;
            }
            return uit;
        }
    }
}
