/*
 * Plays an internet radio stream on Windows and keeps a small appointment list in a local file.
 * For the radio, Start runs Loop on a background thread. Loop opens the connection through Open,
 * which falls back to OpenIcy for stations HttpWebRequest rejects, then uses FrameLengte to find
 * MP3 frames, decodes them one at a time with the ACM codec and queues the PCM on waveOut. Status
 * fields shared with other threads report progress, and Stop ends playback by setting a flag and
 * closing the stream. For the agenda, EigenAgenda does every read-modify-write of its file under
 * one static lock. Herinnering marks each row once it is due, so an appointment is announced only
 * once unless it is saved again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace BeldeRel
{
    // Luistert een internetradio: van zender tot uitgang, ook over een https-adres.
    // De winmm-weergave van Windows speelt een mp3 wel na een bestand, maar niet als die van
    // een internetadres komt (de kopregels van een naar-vorengaand bestand ontbreken dan).
    // Daarom open je zelf de verbinding, zoek je zelf de mp3-frames in de stroom, laat je
    // de eigen ACM-codec van Windows ze zuiver draaien en giet je ze in waveOut.
    class RadioSpeler
    {
        /// <summary>
        /// The offsets follow the 64-bit stream header layout, where pointers take eight bytes and
        /// are aligned. The source pointer sits at 16 and the destination pointer at 40, and each
        /// pointer is followed by its length and then its used count.
        /// </summary>
        const int AcmKopGrootte = 128;     // ACMSTREAMHEADER64 op een 64-bits adres
        const int OfsStatus = 4;
        const int OfsSrc = 16, OfsSrcLen = 24, OfsSrcUsed = 28;
        const int OfsDst = 40, OfsDstLen = 48, OfsDstUsed = 52;
        /// <summary>
        /// These are conversion flags for acmStreamConvert. Block alignment converts only whole
        /// blocks, and the start flag goes with the very first frame only, as tracked by eerste in
        /// Loop.
        /// </summary>
        const uint AcmBlokUitlijnen = 0x0004;
        const uint AcmStart = 0x0010;
        /// <summary>
        /// In the 64-bit WAVEHDR, lpData is at 0, dwBufferLength at 8 and dwFlags at 24.
        /// </summary>
        const int WaveKopGrootte = 48;     // WAVEHDR op een 64-bits adres
        /// <summary>
        /// This is the dwFlags offset. waveOut sets the done bit when it has finished playing a
        /// buffer, and Loop reads that bit to tell whether a ring slot is free.
        /// </summary>
        const int OfsWaveVlaggen = 24;
        const int WhdrDone = 0x0000_0001;
        /// <summary>
        /// These are the Layer III bitrate tables in kbit/s, indexed by the 4-bit bitrate field of
        /// the frame header. Bitrate1 serves MPEG-1 and Bitrate2 serves MPEG-2 and 2.5. Indexes 0
        /// and 15 hold 0 and are rejected by FrameLengte before the lookup.
        /// </summary>
        static readonly int[] Bitrate1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        static readonly int[] Bitrate2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };

        /// <summary>
        /// The playback thread writes these and other threads poll them. Bezig stays true until
        /// Loop's cleanup has finished.
        /// </summary>
        public volatile bool Bezig, Klinkt;     // en: het toestel speelt / je hoort al muziek
        public long Frames;                      // en: hoeveel frames zijn omgezet
        /// <summary>
        /// Piek is the loudest sample magnitude seen so far, from 0 to 32768. SampleRate, Kanalen
        /// and Kbps are set once, from the first confirmed frame.
        /// </summary>
        public int Piek, SampleRate, Kanalen;
        public int Kbps;                         // the first frame's bitrate, to convert time into bytes
        public long Vanaf;                       // start this many bytes further on (seeking); 0 if the station doesn't allow it
        readonly bool zonderGeluid;             // zelftest: geen uitgang openen
        /// <summary>
        /// Stop sets this flag and every loop checks it. It also tells the catch in Loop that an
        /// exception came from the forced close rather than from the station.
        /// </summary>
        volatile bool stoppen;
        /// <summary>
        /// The stream is kept as a field so that Stop can close it from another thread and so
        /// release a Read that is blocked.
        /// </summary>
        Stream bron;
        Thread draad;

        [DllImport("msacm32.dll")] static extern int acmStreamOpen(out IntPtr stream, IntPtr driver, IntPtr bron, IntPtr doel, IntPtr filter, IntPtr callback, IntPtr instance, uint vlaggen);
        [DllImport("msacm32.dll")] static extern int acmStreamPrepareHeader(IntPtr stream, IntPtr kop, uint vlaggen);
        [DllImport("msacm32.dll")] static extern int acmStreamUnprepareHeader(IntPtr stream, IntPtr kop, uint vlaggen);
        [DllImport("msacm32.dll")] static extern int acmStreamConvert(IntPtr stream, IntPtr kop, uint vlaggen);
        [DllImport("msacm32.dll")] static extern int acmStreamClose(IntPtr stream, uint vlaggen);
        [DllImport("winmm.dll")] static extern int waveOutOpen(out IntPtr h, int apparaat, IntPtr formaat, IntPtr callback, IntPtr instance, int vlaggen);
        [DllImport("winmm.dll")] static extern int waveOutPrepareHeader(IntPtr h, IntPtr kop, int grootte);
        [DllImport("winmm.dll")] static extern int waveOutUnprepareHeader(IntPtr h, IntPtr kop, int grootte);
        [DllImport("winmm.dll")] static extern int waveOutWrite(IntPtr h, IntPtr kop, int grootte);
        [DllImport("winmm.dll")] static extern int waveOutReset(IntPtr h);
        [DllImport("winmm.dll")] static extern int waveOutClose(IntPtr h);
        [DllImport("winmm.dll")] static extern int waveOutSetVolume(IntPtr h, uint volume);

        /// <summary>
        /// With zonderGeluid true, frames are still decoded, but no output device is opened and the
        /// PCM is thrown away.
        /// </summary>
        public RadioSpeler(bool zonderGeluid) { this.zonderGeluid = zonderGeluid; }

        /// <summary>
        /// Clears the status fields and runs Loop on a background thread, so the call returns at
        /// once and the thread does not keep the process alive. Vanaf is left as the caller set it.
        /// </summary>
        public void Start(string url)
        {
            stoppen = false; Bezig = true; Klinkt = false; Fout = ""; Frames = 0; Piek = 0;
            draad = new Thread(() => Loop(url));
            draad.IsBackground = true;
            draad.Start();
        }

        /// <summary>
        /// The flag is set first so Loop's catch stays silent about the exception that closing
        /// causes. Closing bron breaks a blocking Read. waveOutReset hands every queued buffer back
        /// as done, so the wait for a free buffer can end. Join returns after at most three
        /// seconds, even if the thread is still cleaning up.
        /// </summary>
        public void Stop()
        {
            stoppen = true;
            try { if (bron != null) bron.Close(); } catch { }      // maakt het lezen los
            try { if (wave != IntPtr.Zero) waveOutReset(wave); } catch { }
            if (draad != null) draad.Join(3000);
        }

        /// <summary>
        /// Holds the last error message from Loop. It is empty while all goes well, and Start
        /// clears it.
        /// </summary>
        public string Fout = "";
        volatile int volume = 100;
        /// <summary>
        /// The value is clamped to 0..100 and applied at once if a device is open; otherwise Loop
        /// applies it after opening one. Example: 50 gives 50 * 0xFFFF / 100 = 32767 (0x7FFF), sent
        /// as 0x7FFF7FFF because the low word sets the left channel and the high word the right.
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set
            {
                volume = Math.Max(0, Math.Min(100, value));
                // The handle is read once into a local, so the test and the call use the same
                // value.
                IntPtr w = wave;
                if (w != IntPtr.Zero)
                {
                    uint v = (uint)(volume * 0xFFFF / 100);
                    try { waveOutSetVolume(w, v | (v << 16)); } catch { }
                }
            }
        }

        /// <summary>
        /// Handle of the output device, zero while none is open. Loop sets and clears it, while
        /// Stop and Volume read it from other threads.
        /// </summary>
        IntPtr wave = IntPtr.Zero;

        // De verbinding opbouwen; ook over https, en als de zender verwijst.
        static Stream Open(string url, long vanaf, out bool vanafGelukt)
        {
            // vanafGelukt is true only when a range request was answered with 206. The fallback
            // through OpenIcy never sends a range, so on that path it stays false.
            vanafGelukt = false;
            // Adds TLS 1.2 to the allowed protocols for the whole process; the |= keeps any
            // protocols already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // The request allows 15 seconds to get a response and 30 seconds for each read of
                // the body.
                req.Timeout = 15000;
                req.ReadWriteTimeout = 30000;
                req.UserAgent = "BeldeRel";
                // Seeking: only a station that answers 206 (partial content) really starts further on.
                if (vanaf > 0) req.AddRange(vanaf);
                HttpWebResponse antwoord = (HttpWebResponse)req.GetResponse();
                vanafGelukt = vanaf > 0 && antwoord.StatusCode == HttpStatusCode.PartialContent;
                return antwoord.GetResponseStream();
            }
            catch (WebException e)
            {
                // Sommige zenders spreken geen echt internetadres (HTTP/1.0): die neemt
                // Windows dan niet aan. Dan spreken we het zélf aan, met een lege kopregel.
                if (e.Status != WebExceptionStatus.ServerProtocolViolation) throw;
                // This path drops vanaf, so playback starts at the live point.
                return OpenIcy(new Uri(url));
            }
        }

        // Een eigen verbinding maken met lezen zelf: HTTP 1.0 met een verwijzing erbij,
        // dan TLS (https) voor de veilige zenders. Als de zender verwijst, het adres volgen.
        static Stream OpenIcy(Uri u)
        {
            // Each pass makes one request. A 3xx answer loops again with the new address, so at
            // most five requests are made before giving up.
            for (int pogingen = 0; pogingen < 5; pogingen++)
            {
                TcpClient cl = new TcpClient();
                cl.ReceiveTimeout = 30000;
                cl.SendTimeout = 15000;
                cl.Connect(u.Host, u.Port);
                Stream s = cl.GetStream();
                // For https the TCP stream is wrapped in SslStream, and the TLS handshake is done
                // against the host name before the request is sent.
                if (u.Scheme == "https")
                {
                    System.Net.Security.SslStream ss = new System.Net.Security.SslStream(s, false);
                    ss.AuthenticateAsClient(u.Host);
                    s = ss;
                }
                // A minimal HTTP/1.0 request. Icy-MetaData: 0 asks the station not to mix metadata
                // blocks into the audio bytes.
                byte[] verzoek = Encoding.ASCII.GetBytes("GET " + u.PathAndQuery + " HTTP/1.0\r\nHost: "
                    + u.Host + "\r\nUser-Agent: BeldeRel\r\nAccept: */*\r\nIcy-MetaData: 0\r\n\r\n");
                s.Write(verzoek, 0, verzoek.Length);

                // De kopregels van het antwoord lezen, tot de lege regel.
                StringBuilder kop = new StringBuilder();
                // vulling counts line feeds in a row, skipping carriage returns, so two in a row
                // mark the blank line that ends the headers; any other byte sets it back to 0. A
                // closed connection or more than 16384 header characters ends in an IOException.
                int vulling = 0;
                while (vulling < 2)
                {
                    int b = s.ReadByte();
                    if (b < 0 || kop.Length > 16384) { cl.Close(); throw new IOException("Geen goed antwoord van de zender."); }
                    if (b == 13) continue;
                    vulling = b == 10 ? vulling + 1 : 0;
                    kop.Append((char)b);
                }
                // The status code is the second word of the first line, so both "HTTP/1.0 200 OK"
                // and "ICY 200 OK" give 200. A code that cannot be read stays 0 and counts as a
                // failure.
                string[] regels = kop.ToString().Split(new char[] { '\n' });
                string[] eerste = regels[0].Split(new char[] { ' ' });
                int code = 0;
                if (eerste.Length > 1) int.TryParse(eerste[1], out code);
                if (code >= 300 && code < 400)
                {
                    // The Location header is matched case-insensitively, the nine characters of
                    // "location:" are cut off, and the last match wins. new Uri(u, loc) resolves a
                    // relative location against the current address.
                    string loc = null;
                    foreach (string regel in regels)
                        if (regel.StartsWith("location:", StringComparison.OrdinalIgnoreCase))
                            loc = regel.Substring(9).Trim();
                    cl.Close();
                    if (string.IsNullOrEmpty(loc)) throw new IOException("De zender verwees door zonder adres.");
                    u = new Uri(u, loc);
                    continue;
                }
                if (code != 200) { cl.Close(); throw new IOException("De zender antwoordde: " + regels[0].Trim()); }
                // The stream now stands at the first byte of the body, right after the blank line.
                return s;
            }
            throw new IOException("De zender verwees te vaak door.");
        }

        // De lengte van het mp3-frame op dit punt, of 0 als er geen frame staat.
        // Ook hoeveel samples per seconde en welke kanalen, dat melden ze daar voor zichzelf.
        static int FrameLengte(byte[] b, int i, out int rate, out int kanalen, out int kbps)
        {
            // Reads the four header bytes b[i] to b[i+3], so the caller must make sure i + 3 lies
            // inside the buffer. It returns 0 for anything other than Layer III of MPEG-1, 2 or
            // 2.5 with valid bitrate and sample rate indexes, and the free-format index 0 is
            // rejected too.
            rate = 0; kanalen = 0; kbps = 0;
            // This is the frame sync: eleven set bits, made of the whole first byte and the top
            // three bits of the second.
            if (b[i] != 0xFF || (b[i + 1] & 0xE0) != 0xE0) return 0;
            int versie = (b[i + 1] >> 3) & 3;       // 11 = versie 1, 10 = 2, 00 = 2.5
            int laag = (b[i + 1] >> 1) & 3;         // 01 = laag 3, de mp3
            // Version value 1 is reserved in the header.
            if (versie == 1 || laag != 1) return 0;
            int ix = b[i + 2] >> 4, sample = (b[i + 2] >> 2) & 3, pad = (b[i + 2] >> 1) & 1;
            if (ix == 0 || ix == 15 || sample == 3) return 0;
            // One table of sample rates per version. Example: MPEG-1 with sample index 0 gives
            // 44100.
            int[] rates = versie == 3 ? new int[] { 44100, 48000, 32000 } : versie == 2 ? new int[] { 22050, 24000, 16000 } : new int[] { 11025, 12000, 8000 };
            rate = rates[sample];
            kbps = versie == 3 ? Bitrate1[ix] : Bitrate2[ix];
            // Channel mode 3 is a single channel; every other mode decodes to two channels.
            kanalen = (b[i + 3] >> 6) == 3 ? 1 : 2;
            // The length includes the header: 144 * bitrate / rate for MPEG-1, or 72 * bitrate /
            // rate for MPEG-2 and 2.5, plus one padding byte. Example: 128 kbit/s at 44100 Hz
            // gives 144 * 128000 / 44100 = 417 after integer division, or 418 with padding. The
            // tables allow at most 1441, well inside the 8192-byte ACM input block.
            return (versie == 3 ? 144 : 72) * kbps * 1000 / rate + pad;
        }

        // Het gelezen en het omgezette deel van de stroom.
        void Loop(string url)
        {
            // Every handle and unmanaged block starts at zero, so the finally block frees only
            // what was created before any failure.
            IntPtr acm = IntPtr.Zero, kop = IntPtr.Zero, invoer = IntPtr.Zero, uitvoer = IntPtr.Zero;
            IntPtr geluidFormaat = IntPtr.Zero, mp3Formaat = IntPtr.Zero;
            List<IntPtr> geluid = new List<IntPtr>(), geluidData = new List<IntPtr>();
            try
            {
                bool vanafGelukt;
                bron = Open(url, Vanaf, out vanafGelukt);
                // Without a confirmed 206 the stream starts at the live point, so Vanaf is set to
                // 0 for callers that compute a position from it.
                if (!vanafGelukt) Vanaf = 0;
                // buf holds raw stream bytes and vol says how many of them are valid. Within a
                // pass, the bytes before p have already been used.
                byte[] buf = new byte[65536];
                int vol = 0;
                bool begin = false;
                int rate0 = 0, kanalen0 = 0, kbps = 0;
                // Decoded PCM waits here. Once it reaches 32768 bytes, it is handed to waveOut in
                // chunks of up to 65536 bytes.
                MemoryStream vuil = new MemoryStream();     // de omgezette muziek, nog niet gegeven
                // volgende is the ring index of the next of the eight output buffers to fill.
                int volgende = 0;
                bool eerste = true;
                while (!stoppen)
                {
                    int gelezen = bron.Read(buf, vol, buf.Length - vol);
                    // A read of 0 means the station closed the connection, and the exception ends
                    // Loop through the catch.
                    if (gelezen <= 0) throw new IOException("De zender stopte met sturen.");
                    vol += gelezen;
                    int p = 0;
                    // Reading a header takes four bytes. A frame is handled only when the four
                    // bytes after it are also in the buffer, both to check the next header at the
                    // start and so that a frame split across reads waits for the next read.
                    while (p + 4 <= vol)
                    {
                        int rate, kan, kb;
                        int lengte = FrameLengte(buf, p, out rate, out kan, out kb);
                        if (lengte <= 4) { p++; continue; }               // geen frame hier: zoek verder
                        if (p + lengte + 4 > vol) break;                  // volgende van het frame nog niet gelezen
                        if (!begin)
                        {   // eerst zeker zijn dát het een mp3 is: het volgende frame erbij kijken
                            // A sync-like byte pair can occur by chance inside other data.
                            // Requiring a second valid header right after the first, with the same
                            // sample rate, guards the start; on a mismatch the search moves on by
                            // one byte.
                            int r2, k2, b2; int l2 = FrameLengte(buf, p + lengte, out r2, out k2, out b2);
                            if (l2 == 0 || r2 != rate) { p++; continue; }
                            begin = true; rate0 = rate; kanalen0 = kan; kbps = kb;
                            // The formats are built from this first frame, and every later frame
                            // goes to the same converter.
                            SampleRate = rate0; Kanalen = kanalen0; Kbps = kbps;
                            // de eigen ACM-codec, en het geluid dat eruit komt
                            mp3Formaat = Marshal.AllocHGlobal(30);
                            Marshal.WriteInt16(mp3Formaat, 0, 0x0055);              // MPEGLAYER3
                            Marshal.WriteInt16(mp3Formaat, 2, (short)kanalen0);
                            Marshal.WriteInt32(mp3Formaat, 4, rate0);
                            Marshal.WriteInt32(mp3Formaat, 8, kbps * 1000 / 8);
                            Marshal.WriteInt16(mp3Formaat, 12, 1);                  // één rondje per bericht
                            Marshal.WriteInt16(mp3Formaat, 14, 0);
                            Marshal.WriteInt16(mp3Formaat, 16, 12);
                            Marshal.WriteInt16(mp3Formaat, 18, 1);
                            Marshal.WriteInt32(mp3Formaat, 20, 0);
                            Marshal.WriteInt16(mp3Formaat, 24, (short)lengte);      // de grootte van één frame
                            Marshal.WriteInt16(mp3Formaat, 26, 1);
                            Marshal.WriteInt16(mp3Formaat, 28, 0);
                            // 16-bit PCM with the stream's rate and channels. For 44100 Hz stereo
                            // that is 176400 bytes per second and 4 bytes per sample frame.
                            geluidFormaat = Marshal.AllocHGlobal(18);               // WAVEFORMATEX, pcm
                            Marshal.WriteInt16(geluidFormaat, 0, 1);
                            Marshal.WriteInt16(geluidFormaat, 2, (short)kanalen0);
                            Marshal.WriteInt32(geluidFormaat, 4, rate0);
                            Marshal.WriteInt32(geluidFormaat, 8, rate0 * kanalen0 * 2);
                            Marshal.WriteInt16(geluidFormaat, 12, (short)(kanalen0 * 2));
                            Marshal.WriteInt16(geluidFormaat, 14, 16);
                            Marshal.WriteInt16(geluidFormaat, 16, 0);
                            // Driver 0 lets ACM pick any codec that converts between the two
                            // formats. A non-zero result stops playback and reports the error
                            // number.
                            int fout = acmStreamOpen(out acm, IntPtr.Zero, mp3Formaat, geluidFormaat, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0);
                            if (fout != 0) throw new Exception("De MP3-omzetter van Windows kon niet starten (" + fout + ").");
                            // invoer takes one MP3 frame per call and uitvoer the PCM decoded from
                            // it. The one prepared header is reused for every conversion, with
                            // only the lengths rewritten.
                            invoer = Marshal.AllocHGlobal(8192);
                            uitvoer = Marshal.AllocHGlobal(65536);
                            kop = Marshal.AllocHGlobal(AcmKopGrootte);
                            // The header is zeroed so that the fields not written here, such as
                            // the status and the used counts, start at 0.
                            for (int i = 0; i < AcmKopGrootte; i++) Marshal.WriteByte(kop, i, 0);
                            Marshal.WriteInt32(kop, 0, AcmKopGrootte);             // cbStruct
                            Marshal.WriteIntPtr(kop, OfsSrc, invoer);
                            Marshal.WriteInt32(kop, OfsSrcLen, 8192);
                            Marshal.WriteIntPtr(kop, OfsDst, uitvoer);
                            Marshal.WriteInt32(kop, OfsDstLen, 65536);
                            fout = acmStreamPrepareHeader(acm, kop, 0);
                            if (fout != 0) throw new Exception("De MP3-omzetter van Windows gaf fout " + fout + ".");
                            if (!zonderGeluid)
                            {
                                // Device -1 is WAVE_MAPPER, the default output. No callback is
                                // given, so completion is polled through the header flags instead.
                                fout = waveOutOpen(out wave, -1, geluidFormaat, IntPtr.Zero, IntPtr.Zero, 0);
                                if (fout != 0) throw new Exception("Het geluid van Windows kon niet starten (" + fout + ").");
                                // Re-applies the stored volume now that a device handle exists,
                                // since the setter skips the device while none is open.
                                Volume = volume;
                                // Eight 64 KiB buffers form a ring. Each starts flagged as done,
                                // so the drain loop sees it as free the first time round.
                                for (int i = 0; i < 8; i++)
                                {
                                    IntPtr h = Marshal.AllocHGlobal(WaveKopGrootte);
                                    IntPtr b = Marshal.AllocHGlobal(65536);
                                    for (int j = 0; j < WaveKopGrootte; j++) Marshal.WriteByte(h, j, 0);
                                    Marshal.WriteIntPtr(h, 0, b);                  // lpData
                                    Marshal.WriteInt32(h, OfsWaveVlaggen, WhdrDone); // gedaan: nog te vullen
                                    geluid.Add(h); geluidData.Add(b);
                                }
                            }
                        }
                        // Each frame is converted on its own: the source length is this frame's
                        // length, and the destination space is reset to the full 65536 bytes.
                        Marshal.Copy(buf, p, invoer, lengte);
                        Marshal.WriteInt32(kop, OfsSrcLen, lengte);
                        Marshal.WriteInt32(kop, OfsDstLen, 65536);
                        int stat = acmStreamConvert(acm, kop, AcmBlokUitlijnen | (eerste ? AcmStart : 0));
                        eerste = false;
                        // Only a zero result counts. On failure the frame is neither counted nor
                        // played, and p still moves past it.
                        if (stat == 0)
                        {
                            int omgezet = Marshal.ReadInt32(kop, OfsDstUsed);
                            if (omgezet > 0)
                            {
                                byte[] uit = new byte[omgezet];
                                Marshal.Copy(uitvoer, uit, 0, omgezet);
                                vuil.Write(uit, 0, omgezet);
                                // Every 64th byte is taken as a little-endian 16-bit sample. Since
                                // 64 is a multiple of the block align (2 or 4), this always lands
                                // on the first channel, and Piek only grows.
                                for (int s = 0; s + 1 < omgezet; s += 64)       // de luidheid, om te kijken of het werkt
                                {
                                    int v = Math.Abs((int)(short)(uit[s] | (uit[s + 1] << 8)));
                                    if (v > Piek) Piek = v;
                                }
                            }
                            Frames++;
                        }
                        p += lengte;
                        // gegevens die klaar zijn, aan waveOut geven; heeft het eerste even tijd nodig, dan wacht dit rondje
                        while (vuil.Length >= 32768 && !stoppen)
                        {
                            // In silent mode the PCM is simply dropped.
                            if (zonderGeluid) { vuil.SetLength(0); break; }
                            IntPtr h = geluid[volgende];
                            if ((Marshal.ReadInt32(h, OfsWaveVlaggen) & WhdrDone) == 0)
                            { Thread.Sleep(20); continue; }
                            // Flag value 2 marks a header still prepared from its last round, so
                            // it is unprepared before its data is replaced.
                            if ((Marshal.ReadInt32(h, OfsWaveVlaggen) & 2) != 0)
                                waveOutUnprepareHeader(wave, h, WaveKopGrootte);
                            // Moves up to 65536 bytes into the buffer, then rebuilds vuil from the
                            // rest so that the next chunk starts at offset 0.
                            int om = (int)Math.Min(vuil.Length, 65536L);
                            Marshal.Copy(vuil.GetBuffer(), 0, geluidData[volgende], om);
                            byte[] rest = vuil.ToArray();
                            vuil.SetLength(0);
                            vuil.Write(rest, om, rest.Length - om);
                            // dwBufferLength lies at offset 8. The flags are cleared before
                            // prepare and write, and waveOut sets done again when playback of this
                            // buffer ends.
                            Marshal.WriteInt32(h, 8, om);                      // lpData-grootte
                            Marshal.WriteInt32(h, OfsWaveVlaggen, 0);          // vlaggen weg
                            waveOutPrepareHeader(wave, h, WaveKopGrootte);
                            waveOutWrite(wave, h, WaveKopGrootte);
                            Klinkt = true;
                            volgende = (volgende + 1) % 8;
                        }
                        // In silent mode, "sounding" means at least one frame has been decoded.
                        if (zonderGeluid && Frames > 0) Klinkt = true;
                    }
                    // wat nog niet een heel frame was, vooraan zetten voor de volgende ronde
                    Buffer.BlockCopy(buf, p, buf, 0, vol - p);
                    vol -= p;
                    // Keeps at least 1024 bytes free for the next Read. A zero-length request
                    // would return 0, which would end playback as if the station had stopped.
                    if (vol >= buf.Length - 1024) vol = 0;               // hopeloze stroom: opnieuw opbouwen
                }
            }
            catch (Exception e)
            {
                // Errors after Stop come from the forced close and are not reported. Any other
                // error is kept in Fout and logged.
                if (!stoppen) { Fout = e.Message; SpraakLog.Schrijf("Radio", "Reservespeler: " + e.Message); }
            }
            finally
            {
                // Cleanup runs in order: close the source, reset and unprepare every buffer, close
                // the device, then unprepare the ACM header and close the stream. Only after that
                // is the memory they pointed to freed. Bezig turns false last, so a caller polling
                // it knows everything has been released.
                try { if (bron != null) bron.Close(); } catch { }
                if (wave != IntPtr.Zero)
                {
                    try { waveOutReset(wave); foreach (IntPtr h in geluid) waveOutUnprepareHeader(wave, h, WaveKopGrootte); waveOutClose(wave); } catch { }
                    wave = IntPtr.Zero;
                }
                if (acm != IntPtr.Zero) { try { if (kop != IntPtr.Zero) acmStreamUnprepareHeader(acm, kop, 0); acmStreamClose(acm, 0); } catch { } }
                foreach (IntPtr h in geluid) Marshal.FreeHGlobal(h);
                foreach (IntPtr b in geluidData) Marshal.FreeHGlobal(b);
                foreach (IntPtr p in new IntPtr[] { kop, invoer, uitvoer, mp3Formaat, geluidFormaat })
                    if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
                Klinkt = false;
                Bezig = false;
            }
        }
    }

    // Een afspraak.
    class Afspraak
    {
        /// <summary>
        /// EigenAgenda sets Bron when it reads or creates an appointment, and sets Id in Maak.
        /// </summary>
        public AgendaBron Bron;
        public string Id = "";
        /// <summary>
        /// For the overlap test in EigenAgenda.Lees, Start is inclusive and Eind is exclusive.
        /// </summary>
        public DateTime Start, Eind;
        public bool HeleDag;
        public bool Herhaalt;
        public string Onderwerp = "", Plek = "";
        public dynamic Item;
    }

    // Een agenda waar Maatje uit leest.
    abstract class AgendaBron
    {
        public abstract string Sleutel { get; }        // hoe ze bewaard wordt, zoals "eigen"
        public abstract string Naam { get; }           // hoe Maatje hem noemt: 'je eigen agenda in Maatje'
        public abstract bool Klaar(out string fout);   // of de bron te gebruiken is, anders de reden
        public abstract bool Aanwezig { get; }         // of er wat te lezen valt

        public abstract List<Afspraak> Lees(DateTime van, DateTime tot);
        public abstract void Maak(Afspraak a);
        public abstract void Weg(Afspraak a);
        public abstract void Bewaar(Afspraak a);       // een afspraak die al bestaat, bijwerken
    }

    // De eigen agenda van Maatje: een bestand in de gegevensmap.
    class EigenAgenda : AgendaBron
    {
        const string Bestand = "agenda.txt";
        /// <summary>
        /// One static lock serves all instances, since they share one file. Monitor locks are
        /// re-entrant, so the public methods can hold Slot while LeesAlles and SchrijfAlles take it
        /// again, keeping the whole read-modify-write under one lock.
        /// </summary>
        static readonly object Slot = new object();

        public override string Sleutel { get { return "eigen"; } }
        public override string Naam { get { return Engels.T("je eigen agenda in Maatje", "your own calendar in Maatje"); } }
        /// <summary>
        /// Always true, so this source is always offered.
        /// </summary>
        public override bool Aanwezig { get { return true; } }

        public override bool Klaar(out string fout)
        {
            // Het bestand is er pas als er iets in gezet wordt: niet klaar is dat ook nog niet.
            fout = null;
            return true;
        }

        static List<string[]> LeesAlles()
        {
            lock (Slot) { return Hulpjes.LeesLijst(Bestand); }
        }

        static void SchrijfAlles(List<string[]> lijst)
        {
            lock (Slot) { Hulpjes.SchrijfLijst(Bestand, lijst); }
        }

        /// <summary>
        /// A row needs at least six fields. A row whose start will not parse gives null and is
        /// skipped, and an unreadable end becomes start plus one hour. The seventh field, the
        /// reminded flag, is not read here.
        /// </summary>
        static Afspraak Maak(string[] r, AgendaBron bron)
        {
            // id; Start; Eind; helde dag; Onderwerp; Plek; herinnerd
            if (r.Length < 6) return null;
            DateTime start, eind;
            if (!DateTime.TryParse(r[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out start)) return null;
            if (!DateTime.TryParse(r[2], CultureInfo.InvariantCulture, DateTimeStyles.None, out eind)) eind = start.AddHours(1);
            return new Afspraak
            {
                Bron = bron, Id = r[0], Start = start, Eind = eind,
                HeleDag = r[3] == "1", Onderwerp = r[4], Plek = r[5],
            };
        }

        /// <summary>
        /// Dates are written in the invariant sortable form yyyy-MM-ddTHH:mm:ss without a time
        /// zone, which the parse in Maak reads back.
        /// </summary>
        static string[] Regel(Afspraak a, bool herinnerd)
        {
            return new string[] {
                a.Id,
                a.Start.ToString("s", CultureInfo.InvariantCulture),
                a.Eind.ToString("s", CultureInfo.InvariantCulture),
                a.HeleDag ? "1" : "0",
                a.Onderwerp, a.Plek,
                herinnerd ? "1" : "0" };
        }

        /// <summary>
        /// An appointment is included if it starts before tot and ends after van. One that ends
        /// exactly at van, or starts exactly at tot, is left out. Rows that do not parse are
        /// skipped, and the result is sorted by start.
        /// </summary>
        public override List<Afspraak> Lees(DateTime van, DateTime tot)
        {
            List<Afspraak> uit = new List<Afspraak>();
            foreach (string[] r in LeesAlles())
            {
                Afspraak a = Maak(r, this);
                if (a != null && a.Start < tot && a.Eind > van) uit.Add(a);
            }
            uit.Sort((x, y) => x.Start.CompareTo(y.Start));
            return uit;
        }

        public override void Maak(Afspraak a)
        {
            // The new id is the first 12 hex digits of a GUID, and any Id the caller had set is
            // replaced. The row starts with the reminded flag off.
            a.Id = Guid.NewGuid().ToString("N").Substring(0, 12);
            a.Bron = this;
            lock (Slot)
            {
                List<string[]> lijst = LeesAlles();
                lijst.Add(Regel(a, false));
                SchrijfAlles(lijst);
            }
        }

        public override void Weg(Afspraak a)
        {
            lock (Slot)
            {
                List<string[]> lijst = LeesAlles();
                // Removes every row with this id.
                lijst.RemoveAll(r => r.Length > 0 && r[0] == a.Id);
                SchrijfAlles(lijst);
            }
        }

        /// <summary>
        /// Every row with the same id is replaced, and its reminded flag is reset to 0, so a
        /// changed appointment can be reminded again. An id not in the file changes nothing, though
        /// the file is still rewritten.
        /// </summary>
        public override void Bewaar(Afspraak a)
        {
            lock (Slot)
            {
                List<string[]> lijst = LeesAlles();
                for (int i = 0; i < lijst.Count; i++)
                    if (lijst[i].Length > 0 && lijst[i][0] == a.Id) lijst[i] = Regel(a, false);
                SchrijfAlles(lijst);
            }
        }

        // Komen er afspraken te dichtbij, een keer melden. Een uurafspraak een kwartier eerder,
        // een hele-dagafspraak vanaf de middag ervoor. Wat al voorbij is, wordt stil afgevinkt.
        // Geeft de zin om te zeggen, of niets.
        public static string Herinnering()
        {
            // The scan and the marking both happen under Slot, so no other change can fall between
            // the read and the write.
            lock (Slot)
            {
                List<string[]> lijst = LeesAlles();
                List<string> uit = new List<string>();
                bool gewijzigd = false;
                DateTime nu = DateTime.Now;
                for (int i = 0; i < lijst.Count; i++)
                {
                    string[] r = lijst[i];
                    // Rows already reminded are skipped. Rows that do not parse are skipped too,
                    // without being marked.
                    if (r.Length >= 7 && r[6] == "1") continue;
                    Afspraak a = Maak(r, null);
                    if (a == null) continue;
                    // A whole-day appointment is due from noon the day before, which is midnight
                    // of its date minus 12 hours. Any other appointment is due 15 minutes before
                    // its start.
                    DateTime melden = a.HeleDag ? a.Start.Date.AddHours(-12) : a.Start.AddMinutes(-15);
                    if (nu < melden) continue;
                    // The reminder is spoken only until a cut-off: the end of the start day for
                    // whole-day appointments, five minutes after the start for others. Example: a
                    // 14:00 start is spoken between 13:45 and 14:05, and if first checked at 14:10
                    // it is only marked. Since the window opens at noon the day before, "today"
                    // and "tomorrow" cover every case.
                    if (nu < (a.HeleDag ? a.Start.Date.AddDays(1) : a.Start.AddMinutes(5)))
                        uit.Add(a.HeleDag
                            ? Engels.T("Herinnering: " + (a.Start.Date == DateTime.Today ? "vandaag" : "morgen") + " de hele dag: " + a.Onderwerp + ".",
                                   "Reminder: " + (a.Start.Date == DateTime.Today ? "today" : "tomorrow") + " all day: " + a.Onderwerp + ".")
                            : Engels.T("Herinnering: om " + a.Start.ToString("HH:mm") + " " + a.Onderwerp + (a.Plek.Length > 0 ? ", in " + a.Plek : "") + ".",
                                   "Reminder: at " + a.Start.ToString("h:mm tt", Engels.EN) + " " + a.Onderwerp + (a.Plek.Length > 0 ? ", at " + a.Plek : "") + "."));
                    // The row is marked in both cases. It is rebuilt from the parsed appointment,
                    // so an end field that could not be read is stored as start plus one hour.
                    lijst[i] = Regel(a, true);
                    gewijzigd = true;
                }
                if (gewijzigd) SchrijfAlles(lijst);
                // Several due reminders are joined with spaces into one text to speak; the result
                // is null when none are due.
                return uit.Count == 0 ? null : string.Join(" ", uit.ToArray());
            }
        }
    }
}
