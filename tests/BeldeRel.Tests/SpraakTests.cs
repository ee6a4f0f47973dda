/*
 * Checks the speech side of Maatje: turning WAV files of several layouts into 16 kHz mono samples,
 * the noise filter, the error report of the transcribe self-test and the answers about the speech
 * model. xUnit makes a fresh instance for each test, so the constructor creates a unique temporary
 * folder, the Wav helper writes its generated files there and Dispose removes it again. The model
 * test relies on the per-run settings folder starting without a model file. It deletes the file it
 * places, so later tests see no model either.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace BeldeRel.Tests
{
    // Speech: reading WAV files, the noise filter, the error path of --test-uitschrijven and Z17-Z19.
    public class SpraakTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own folder, so files of one test never meet those
        /// of another.
        /// </summary>
        private readonly string map = Path.Combine(Path.GetTempPath(), "spraaktest-" + Guid.NewGuid().ToString("N"));

        public SpraakTests()
        {
            Directory.CreateDirectory(map);
        }

        public void Dispose()
        {
            // Cleanup errors are swallowed, so a folder that can't be removed doesn't fail a test
            // that passed.
            try { Directory.Delete(map, true); } catch { }
        }

        // A WAV file: kind 1 = PCM 16 bit, 3 = float 32 bit; extra = an unknown chunk (of odd length) before the data.
        private string Wav(string naam, int soort, int kanalen, int snelheid, int frames, Func<int, int, float> monster, bool extra = false)
        {
            // The sample width follows the kind: 16 bits for PCM, 32 for float, which also sets
            // the byte rate and block align below.
            int bits = soort == 1 ? 16 : 32;
            var data = new MemoryStream();
            var d = new BinaryWriter(data);
            // Samples are written frame by frame with the channels interleaved; PCM scales with
            // Math.Round(v * 32767), so 0.5 becomes 16384 (the midpoint 16383.5 rounds to even),
            // while float writes the value unchanged.
            for (int i = 0; i < frames; i++)
                for (int k = 0; k < kanalen; k++)
                    if (soort == 1) d.Write((short)Math.Round(monster(i, k) * 32767)); else d.Write(monster(i, k));
            var uit = new MemoryStream();
            var w = new BinaryWriter(uit);
            // The RIFF header, then a 16-byte fmt chunk holding format kind, channels, sample
            // rate, byte rate, block align and bits per sample.
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(0); w.Write(Encoding.ASCII.GetBytes("WAVE"));
            w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)soort); w.Write((short)kanalen);
            // For 44100 Hz stereo PCM this gives a byte rate of 44100 * 2 * 16 / 8 = 176400 and a
            // block align of 4.
            w.Write(snelheid); w.Write(snelheid * kanalen * bits / 8); w.Write((short)(kanalen * bits / 8)); w.Write((short)bits);
            // The chunk declares 5 bytes and is followed by one zero pad byte, because RIFF chunks
            // are padded to an even size; a reader that ignores the pad lands one byte off at the
            // data header.
            if (extra) { w.Write(Encoding.ASCII.GetBytes("LIST")); w.Write(5); w.Write(Encoding.ASCII.GetBytes("INFOx")); w.Write((byte)0); }
            // The data length is the byte count of the interleaved samples, e.g. 1600 mono PCM
            // frames give 3200 bytes.
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write((int)data.Length); w.Write(data.ToArray());
            string pad = Path.Combine(map, naam);
            File.WriteAllBytes(pad, uit.ToArray());
            return pad;
        }

        [Fact]
        public void WavLezerGeeftZestienKMonoVoorPcmStereoFloatEnExtraStukken()
        {
            float[] mono = WavLezer.Lees16kMono(Wav("mono.wav", 1, 1, 16000, 1600, (i, k) => 0.5f));
            Assert.Equal(1600, mono.Length);
            // 0.5 stored as 16384 reads back close to 0.5, hence the small range instead of
            // equality.
            Assert.InRange(mono[800], 0.49f, 0.51f);

            // Stereo 44.1 kHz: the channels are averaged and 4410 frames become 1600 samples.
            float[] stereo = WavLezer.Lees16kMono(Wav("stereo.wav", 1, 2, 44100, 4410, (i, k) => k == 0 ? 0.5f : 0.25f));
            // 4410 frames at 44.1 kHz are 0.1 s, which is 1600 samples at 16 kHz; one sample
            // either way is allowed for rounding in the resampling.
            Assert.InRange(stereo.Length, 1599, 1601);
            // The average of 0.5 and 0.25 is 0.375.
            Assert.InRange(stereo[1000], 0.37f, 0.38f);

            // Float 32 bit with an unknown chunk of odd length before the data.
            float[] f = WavLezer.Lees16kMono(Wav("float.wav", 3, 1, 16000, 320, (i, k) => i % 2 == 0 ? -0.25f : 0.75f, true));
            Assert.Equal(320, f.Length);
            // Exact equality shows that float data already at 16 kHz mono comes through unscaled
            // and unresampled, and that the odd-length chunk and its pad byte were skipped.
            Assert.Equal(-0.25f, f[0]);
            Assert.Equal(0.75f, f[1]);

            string tekst = Path.Combine(map, "geen.wav");
            File.WriteAllText(tekst, "Dit is geen geluid, maar tekst.");
            // Plain text has no RIFF header, so reading must throw; any exception type is
            // accepted.
            Assert.ThrowsAny<Exception>(() => WavLezer.Lees16kMono(tekst));
        }

        [Fact]
        public void RuisfilterHoudtLengteEnSpraakMaarHaaltGelijkspanningWeg()
        {
            float[] invoer = new float[16000];
            // One second at 16 kHz of a 440 Hz sine with amplitude 0.2 on top of a constant offset
            // of 0.3.
            for (int i = 0; i < invoer.Length; i++) invoer[i] = 0.3f + 0.2f * (float)Math.Sin(2 * Math.PI * 440 * i / 16000);
            float[] uit = Ruisfilter.Toepassen(invoer);
            Assert.Equal(invoer.Length, uit.Length);
            double som = 0, piek = 0;
            // Only the second half is measured, giving the filter half a second to settle: the
            // mean must be near 0 (offset removed) and the peak near 0.2 (tone kept).
            for (int i = 8000; i < uit.Length; i++) { som += uit[i]; piek = Math.Max(piek, uit[i]); }
            Assert.InRange(som / 8000, -0.01, 0.01);
            Assert.InRange(piek, 0.18, 0.22);
            // A null input gives an empty array, not an exception.
            Assert.Empty(Ruisfilter.Toepassen(null));
        }

        [Fact]
        public void UitschrijvenZonderOfMetKapotModelSchrijftFout()
        {
            string wav = Wav("zin.wav", 1, 1, 16000, 1600, (i, k) => 0.1f);
            // TestUitschrijven is private and static, so it is reached by reflection; its one
            // parameter is the whole argument array, hence a string[] wrapped in the object[].
            MethodInfo test = typeof(Program).GetMethod("TestUitschrijven", BindingFlags.NonPublic | BindingFlags.Static);
            string uit = Path.Combine(map, "uit.txt");
            // A model path that doesn't exist must give exit value 1 and a report that starts with
            // the FileNotFoundException type.
            Assert.Equal(1, test.Invoke(null, new object[] { new[] { "--test-uitschrijven", wav, Path.Combine(map, "no-model.bin"), "nl", uit } }));
            Assert.StartsWith("FOUT: System.IO.FileNotFoundException", File.ReadAllText(uit));

            string kapot = Path.Combine(map, "kapot.bin");
            // The model file here is 4096 zero bytes and the language is auto; only the FOUT
            // prefix is checked, not which error occurred.
            File.WriteAllBytes(kapot, new byte[4096]);
            Assert.Equal(1, test.Invoke(null, new object[] { new[] { "--test-uitschrijven", wav, kapot, "auto", uit } }));
            Assert.StartsWith("FOUT: ", File.ReadAllText(uit));
        }

        [Fact]
        public void SpraakmodelVragenKomenUitDeEchteLijst()
        {
            // The per-run settings folder starts empty, so no model is in use and the answer
            // points to downloading.
            Assert.Null(Spraakmodellen.InGebruik());
            Assert.Contains("Zeg dan: spraakmodel downloaden.", TestHulp.Zeg("welk spraakmodel"));

            Antwoord a = Functies.Begrijp("spraaktypen controleren");
            string controle = a.Doe();
            Assert.StartsWith("Ik heb de spraakherkenning van Maatje gecontroleerd:", controle);
            Assert.Contains("Spraakmodel: staat er niet.", controle);
            Assert.Contains("Ik heb spraaktypen gecontroleerd:", controle);

            a = Functies.Begrijp("spraakmodel downloaden");
            // The download answer has AltijdVragen set, and its text names the default model with
            // its size.
            Assert.True(a.AltijdVragen);
            Assert.StartsWith("Ik download large-v3-turbo-q5_0 voor spraakherkenning. Dat is 547 MB.", a.Tekst);
            Assert.StartsWith("Ik download large-v3-turbo voor spraakherkenning. Dat is 1,5 GB.", TestHulp.Zeg("groot spraakmodel downloaden"));
            // With no download running, stopping only says so.
            Assert.Equal("Ik ben niets aan het downloaden.", TestHulp.Zeg("stop met downloaden"));

            // With the file in its place the model is in use and nothing is downloaded.
            string pad = Path.Combine(Hulpjes.MaatjeMap(), "spraakmodellen", "ggml-large-v3-turbo-q5_0.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(pad));
            // Sixteen bytes are enough: the model counts as present by its file name and place,
            // not by its content.
            File.WriteAllBytes(pad, new byte[16]);
            try
            {
                Assert.Equal("large-v3-turbo-q5_0", Spraakmodellen.InGebruik().Naam);
                Assert.StartsWith("Ik gebruik het spraakmodel large-v3-turbo-q5_0", TestHulp.Zeg("welk spraakmodel"));
                Assert.StartsWith("Dat spraakmodel staat al op je computer.", TestHulp.Zeg("spraakmodel downloaden"));
                // Once a model is present, the check leaves out the spraaktypen part.
                Assert.DoesNotContain("Ik heb spraaktypen gecontroleerd", Functies.Begrijp("spraaktypen controleren").Doe());
            }
            finally { File.Delete(pad); }
        }
    }
}
